/*
 * Checks the numeric codecs and number types against known byte layouts, ordinary double
 * arithmetic, and repeatability from a seed. Writers fill a 32-byte array through a moving
 * pointer. Readers walk a NativeBuffer over the pinned bytes, so each round trip compares both the
 * value and the count of bytes consumed with the count written. Varint, zig-zag, fixed-width and
 * big- and little-endian forms come first. Then come radix text and the serialization, arithmetic,
 * logarithms and casts of BinaryFloat. Last come RandomSource's repeatability and bounds.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace FileMill.Tests
{
    public unsafe class NumbersTests
    {
        /// <summary>
        /// The cursor is passed by ref so that Write sees how far the codec moved it, and measures
        /// the output from that.
        /// </summary>
        private delegate void PointerWriter(ref byte* cursor);

        /// <summary>
        /// The buffer is passed by ref so that Read can see how far Start moved during the read.
        /// </summary>
        private delegate T BufferReader<T>(ref NativeBuffer<byte> buffer);

        private static byte[] Write(PointerWriter write)
        {
            // 32 bytes holds any single value written here: the longest is a ulong varint at 10
            // bytes, and a nonzero BinaryFloat takes 12.
            byte[] bytes = new byte[32];
            fixed (byte* start = bytes)
            {
                byte* cursor = start;
                write(ref cursor);
                // The pointer difference is the number of bytes written, and only that prefix is
                // returned; for the varint 300 it is 2 bytes.
                return bytes.AsSpan(0, (int)(cursor - start)).ToArray();
            }
        }

        private static T Read<T>(byte[] bytes, BufferReader<T> read, out int used)
        {
            fixed (byte* start = bytes)
            {
                // The buffer spans exactly the array, so a reader that needs more bytes than are
                // left throws the exception type it was given, as the short-input tests expect.
                NativeBuffer<byte> buffer = new NativeBuffer<byte>(start, start + bytes.Length);
                T value = read(ref buffer);
                // Start moves forward as bytes are taken, so its offset from the array start is
                // the count consumed.
                used = (int)(buffer.Start - start);
                return value;
            }
        }

        // BinaryFloat division uses only the top 32 bits of the divisor, so results are held to
        // 1e-9 relative (plus 1e-12 absolute for results near zero).
        private static void Close(double expected, BinaryFloat actual)
        {
            double value = actual.ToDouble();
            // For an expected 1000 the allowed error is 1e-6 + 1e-12; for an expected 0 it is only
            // 1e-12.
            Assert.True(Math.Abs(value - expected) <= 1e-9 * Math.Abs(expected) + 1e-12, $"{value} vs {expected}");
        }

        [Fact]
        public void Varint_RoundTripsInRadixCodecForm()
        {
            // The values sit on both sides of the 7-bit group edges: 127 fits one byte, 128 needs
            // two, and the two maximums need the most.
            foreach (ulong value in new[] { 0ul, 127ul, 128ul, 300ul, uint.MaxValue, ulong.MaxValue })
            {
                byte[] bytes = Write((ref byte* c) => UInt64Codec.WriteVarint(value, ref c));
                Assert.Equal(value, Read(bytes, (ref NativeBuffer<byte> b) => UInt64Codec.ReadVarint<IOException>(ref b), out int used));
                Assert.Equal(bytes.Length, used);
                if (value <= uint.MaxValue)
                {
                    // For values that fit in 32 bits, both codecs must give identical bytes, so
                    // either can read what the other wrote.
                    Assert.Equal(Write((ref byte* c) => RadixCodec.WriteVarUInt32((uint)value, ref c)), bytes);
                    Assert.Equal((uint)value, Read(bytes, (ref NativeBuffer<byte> b) => RadixCodec.ReadVarUInt32<IOException>(ref b), out _));
                }
            }
            // 300 is 0b100101100: its low seven bits, 0x2C, come first, and the remaining 2 gets
            // the high bit, giving 0x82. The high bit here marks the final byte.
            Assert.Equal(new byte[] { 0x2C, 0x82 }, Write((ref byte* c) => UInt64Codec.WriteVarint(300, ref c)));
            // 64 bits in 7-bit groups need ceil(64/7) = 10 bytes.
            Assert.Equal(10, Write((ref byte* c) => UInt64Codec.WriteVarint(ulong.MaxValue, ref c)).Length);
        }

        [Fact]
        public void Varint_ShortOrUnterminatedInputThrowsGivenType()
        {
            BufferReader<ulong> read = (ref NativeBuffer<byte> b) => UInt64Codec.ReadVarint<EndOfStreamException>(ref b);
            // 0x2C lacks the end bit, so the reader asks for another byte and the one-byte array
            // runs out.
            Assert.Throws<EndOfStreamException>(() => Read(new byte[] { 0x2C }, read, out _));
            // Ten bytes without the end bit: no ulong is written that way, so the eleventh is not read.
            Assert.Throws<EndOfStreamException>(() => Read(new byte[10].Append((byte)0x80).ToArray(), read, out _));
        }

        [Fact]
        public void ZigZag_RoundTripsEveryLong()
        {
            foreach (long value in new[] { long.MinValue, -1L, 0L, 3L, long.MaxValue })
            {
                byte[] bytes = Write((ref byte* c) => VarintExtensions.WriteZigZag(value, ref c));
                Assert.Equal(value, Read(bytes, (ref NativeBuffer<byte> b) => VarintExtensions.ReadZigZag(ref b), out int used));
                Assert.Equal(bytes.Length, used);
            }
            // Zig-zag maps 3 to 6, which fits in one group and becomes 0x86 once the end bit is
            // added.
            Assert.Equal(new byte[] { 0x86 }, Write((ref byte* c) => VarintExtensions.WriteZigZag(3L, ref c)));
        }

        [Fact]
        public void FixedWords_NativeOrderAndReverseByteOrder()
        {
            const ulong value = 0x0102030405060708;
            byte[] bytes = Write((ref byte* c) => UInt64Codec.WriteUInt64(value, ref c));
            // WriteUInt64 uses machine byte order, so it matches BitConverter on either
            // endianness.
            Assert.Equal(BitConverter.GetBytes(value), bytes);
            Assert.Equal(value, Read(bytes, (ref NativeBuffer<byte> b) => UInt64Codec.ReadUInt64<IOException>(ref b), out int used));
            Assert.Equal(8, used);
            fixed (byte* start = bytes)
            {
                Assert.Equal(value, UInt64Codec.ReadUInt64(start));
                // A 32-bit read from the same start gives the low half on a little-endian machine
                // and the high half on a big-endian one.
                Assert.Equal(BitConverter.IsLittleEndian ? 0x05060708u : 0x01020304u, RadixCodec.ReadUInt32(start));
            }
            Assert.Equal(0x0807060504030201ul, UInt64Codec.ReverseByteOrder(value));
            Assert.Equal(value, UInt64Codec.ReverseByteOrder(UInt64Codec.ReverseByteOrder(value)));
            // ReverseBits reverses the bit order, so bit 0 moves to bit 31.
            Assert.Equal(0x80000000u, 1u.ReverseBits());
            // Seven bytes are one short of a 64-bit word.
            Assert.Throws<EndOfStreamException>(() => Read(new byte[7], (ref NativeBuffer<byte> b) => UInt64Codec.ReadUInt64<EndOfStreamException>(ref b), out _));
        }

        [Fact]
        public void ByteOrderConverter_BigAndLittleEndianArrays()
        {
            ulong[] values = { 0x0102030405060708, ulong.MaxValue };
            // The plain array form writes the most significant byte first, so 0x0102030405060708
            // becomes the bytes 1 through 8.
            byte[] big = ByteOrderConverter.GetBytesUInt64Array(values);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, big.Take(8));
            ulong[] back = new ulong[3];
            // Two values are read from byte offset 0 into back from index 1 on, so back[0] stays
            // zero.
            ByteOrderConverter.ReadUInt64ArrayRange(big, 0, back, 1, 2);
            Assert.Equal(new[] { 0ul, values[0], values[1] }, back);
            byte[] little = ByteOrderConverter.GetBytesUInt64LittleEndianArray(values);
            Assert.Equal(new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 }, little.Take(8));
            ulong[] backLittle = new ulong[2];
            ByteOrderConverter.ReadUInt64LittleEndianArray(little, 0, backLittle);
            Assert.Equal(values, backLittle);
            // ReadUInt32 is big-endian, so the first byte 0xFF lands in the top byte.
            Assert.Equal(0xFF000000u, ByteOrderConverter.ReadUInt32(new byte[] { 0xFF, 0, 0, 0 }));
            // The little-endian read takes 0x34 as the low byte and 0x12 as the high byte.
            Assert.Equal(0x1234, ByteOrderConverter.ReadUInt16LittleEndian(new byte[] { 0x34, 0x12 }));
        }

        [Fact]
        public void SegmentBuffer_CodecsRoundTrip()
        {
            SegmentBuffer<byte> buffer = new SegmentBuffer<byte>();
            UInt64Codec.WriteVarint(300, buffer);
            VarintExtensions.WriteZigZag(-5L, buffer);
            VarintExtensions.WriteInt64(-2L, buffer);
            // Position goes back to 0 so that the reads start at the first byte written.
            buffer.Position = 0;
            Assert.Equal(300ul, UInt64Codec.ReadVarint<IOException>(buffer));
            Assert.Equal(-5L, VarintExtensions.ReadZigZag(buffer));
            Assert.Equal(-2L, VarintExtensions.ReadInt64(buffer));
            // The three writes took 20 bytes. The varint 300 takes 2 and the zig-zag -5, mapped to
            // 9, takes 1, which leaves 17 for the form WriteInt64 gives -2.
            Assert.Equal(20, buffer.Position);
        }

        [Fact]
        public void RadixText_AlphabetsAndBase64RoundTrip()
        {
            // uint.MaxValue is 32 one-bits: a leading 2-bit group of value 3, written 'D', then
            // five full 6-bit groups, each '/'.
            Assert.Equal("D/////", uint.MaxValue.ToBase64String());
            foreach (uint value in new[] { 0u, 51u, 63u, 64u, 123456789u, uint.MaxValue })
            {
                Assert.Equal(value, RadixCodec.ParseBase64(value.ToBase64String()));
            }
            // 61 is the highest digit in base 62 and prints as 'z'.
            Assert.Equal("z", 61u.ToBase62String());
            // 36 in base 36 is one 36 and no units, so it prints '10'.
            Assert.Equal("10", 36u.ToBase36String());
            Assert.Equal("z", 35u.ToBase36String());
            // 57 is one 57 and no units. The output '32' shows that this alphabet's digits 0 and 1
            // are '2' and '3'.
            Assert.Equal("32", 57u.ToBase57String());
            Assert.Equal("z", 56u.ToBase57String());
            // '!' is not a Base64 digit.
            Assert.Throws<FormatException>(() => RadixCodec.ParseBase64("A!"));
            // 'EAAAAA' is 4 followed by five zero groups, which is 4 << 30 = 2^32, one past
            // uint.MaxValue.
            Assert.Throws<FormatException>(() => RadixCodec.ParseBase64("EAAAAA"));
        }

        [Fact]
        public void BinaryFloat_SerializeRoundTripsAndRejectsBadMantissa()
        {
            foreach (double value in new[] { 0.0, 1.0, -2.5, Math.PI, 1e-10, 123456.789 })
            {
                BinaryFloat number = BinaryFloat.FromDouble(value);
                byte[] bytes = Write((ref byte* c) => number.SerializeTo(ref c));
                // Zero serializes as a single byte; each other value here takes 12 bytes.
                Assert.Equal(value == 0.0 ? 1 : 12, bytes.Length);
                Assert.Equal(value, Read(bytes, (ref NativeBuffer<byte> b) => BinaryFloat.Deserialize(ref b), out int used).ToDouble());
                Assert.Equal(bytes.Length, used);
            }
            byte[] bad = Write((ref byte* c) => BinaryFloat.One.SerializeTo(ref c));
            // Setting the lowest bit of the last byte of One's 12-byte form gives a mantissa that
            // Deserialize rejects with FileDropException.
            bad[11] |= 1;
            Assert.Throws<FileDropException>(() => Read(bad, (ref NativeBuffer<byte> b) => BinaryFloat.Deserialize(ref b), out _));
        }

        [Fact]
        public void BinaryFloat_ArithmeticMatchesDouble()
        {
            double[] values = { 3.75, -1234.5, 0.001, 1e6 };
            foreach (double a in values)
            {
                foreach (double b in values)
                {
                    BinaryFloat x = BinaryFloat.FromDouble(a), y = BinaryFloat.FromDouble(b);
                    Close(a + b, x + y);
                    Close(a - b, x - y);
                    Close(a * b, x * y);
                    Close(a / b, x / y);
                    Assert.Equal(a < b, x < y);
                }
            }
            // -2.5 rounds to -3, not to -2.
            Assert.Equal(-3, BinaryFloat.FromDouble(-2.5).ToIntegerRounded());
            // Both operands are above long.MaxValue and still fit in a ulong; their quotient is
            // 1e19 / 1.5e19 = 2/3.
            Close(2.0 / 3.0, BinaryFloat.DivideUnsigned(10_000_000_000_000_000_000, 15_000_000_000_000_000_000));
        }

        [Fact]
        public void BinaryFloat_Log2AndExp2MatchDouble()
        {
            foreach (double x in new[] { 0.001, 0.5, 1.0, 3.0, 1000.0, 123456.789 })
            {
                Close(Math.Log2(x), BinaryFloat.FromDouble(x).Log2());
            }
            foreach (double p in new[] { -20.5, -1.0, 0.0, 0.3, 10.0, 30.75 })
            {
                Close(Math.Pow(2.0, p), BinaryFloat.Exp2(BinaryFloat.FromDouble(p)));
            }
            Close(Math.Pow(2.5, 3.2), BinaryFloat.FromDouble(2.5).Pow(BinaryFloat.FromDouble(3.2)));
            Close(Math.Exp(1.5), BinaryFloat.Exp(BinaryFloat.FromDouble(1.5)));
            // The logarithm of zero, here default(BinaryFloat), throws OverflowException.
            Assert.Throws<OverflowException>(() => default(BinaryFloat).Log2());
            // 2 to the power -3e9 is far below any representable size, and it comes out as exactly
            // zero rather than throwing.
            Assert.Equal(0.0, BinaryFloat.Exp2(BinaryFloat.FromDouble(-3e9)).ToDouble());
        }

        [Fact]
        public void BinaryFloat_CastsThrowTheirOwnErrors()
        {
            Assert.Throws<NegativeValueException>(() => (uint)BinaryFloat.FromDouble(-1.0));
            // 4294967296 is 2^32, one more than uint.MaxValue.
            Assert.Throws<UnsignedOverflowException>(() => (uint)BinaryFloat.FromDouble(4294967296.0));
            Assert.Equal(uint.MaxValue, (uint)BinaryFloat.MaxUInt32);
            ScaledInteger scaled = (ScaledInteger)BinaryFloat.FromDouble(-1.5);
            // -98304 is -1.5 × 65536, so the raw value carries 16 fractional bits.
            Assert.Equal(-98304, scaled.Raw);
            Assert.Equal(-1.5, new BinaryFloat(scaled).ToDouble());
        }

        [Fact]
        public void RandomSource_RepeatsFromSeed()
        {
            RandomSource a = new RandomSource(42ul), b = new RandomSource(42ul), c = new RandomSource(43ul);
            uint[] first = Enumerable.Range(0, 8).Select(_ => a.NextUInt()).ToArray();
            Assert.Equal(first, Enumerable.Range(0, 8).Select(_ => b.NextUInt()).ToArray());
            Assert.NotEqual(first, Enumerable.Range(0, 8).Select(_ => c.NextUInt()).ToArray());
            // Aggregate on two sources with the same seed and the same state gives child sources
            // that also draw the same values, and each child is a new object.
            RandomSource childA = a.Aggregate(a, a), childB = b.Aggregate(b, b);
            Assert.Equal(childA.NextUInt(), childB.NextUInt());
            Assert.NotSame(a, childA);
        }

        [Fact]
        public void RandomSource_UInt64CoversTheFullSpan()
        {
            RandomSource random = new RandomSource(7ul);
            // With 64 draws over the full range, the results must include values both with and
            // without the top bit set.
            ulong[] draws = Enumerable.Range(0, 64).Select(_ => random.Aggregate(0ul, ulong.MaxValue)).ToArray();
            Assert.Contains(draws, d => d >= 1ul << 63);
            Assert.Contains(draws, d => d < 1ul << 63);
        }

        [Fact]
        public void RandomSource_AggregateStaysInBounds()
        {
            RandomSource random = new RandomSource(7ul);
            for (int i = 0; i < 2000; i++)
            {
                // Signed, unsigned, above-2^32 and double bounds are each drawn 2000 times, and
                // every result must lie within both ends inclusive.
                Assert.InRange(random.Aggregate(-5, 5), -5, 5);
                Assert.InRange(random.Aggregate(10u, 20u), 10u, 20u);
                Assert.InRange(random.Aggregate(1ul << 40, (1ul << 40) + 9), 1ul << 40, (1ul << 40) + 9);
                Assert.InRange(random.Aggregate(2.0, 3.0), 2.0, 3.0);
            }
        }
    }
}
