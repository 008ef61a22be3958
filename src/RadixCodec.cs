/*
 * Extension methods on uint for mirroring byte positions, a variable-length byte encoding, a fixed
 * four-byte encoding, and positional text in bases 57, 62, 64 and 36. The varint and fixed-width
 * codecs work on raw pointers. The Segment and SegmentBuffer overloads pin memory, delegate to the
 * pointer versions and then move their own position by the bytes used. Readers throw a new E or Ex
 * when input runs out. Of the text formats, only base 64 has a parser.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

public static class RadixCodec {
    /// <summary>
    /// Omits 0, 1, I, O and l, leaving 57 symbols, with '2' at index 0.
    /// </summary>
    private static readonly char[] Base57Alphabet = "23456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz".ToCharArray();
    public static readonly char[] Base62Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
    /// <summary>
    /// Used as digit values 0–63 for positional numbers, not for the RFC 4648 byte-to-text
    /// encoding; 100 becomes "Bk".
    /// </summary>
    private static readonly char[] Base64Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/".ToCharArray();
    // Indexed by the characters up to 'z' that ParseBase64 looks up; -1 marks one outside the alphabet.
    private static sbyte[] Base64Lookup = Enumerable.Range(0, 'z' + 1).Select(c => (sbyte)Array.IndexOf(Base64Alphabet, (char)c)).ToArray();
    private static readonly char[] Base36Alphabet = "0123456789abcdefghijklmnopqrstuvwxyz".ToCharArray();

    public static uint ReverseBits(this uint value)
    {
        // Each byte goes through ByteExtensions.ReverseBits and lands in the mirrored byte slot:
        // bits 24–31 move to 0–7, bits 16–23 to 8–15, and so on. value << 8 >> 24 isolates bits
        // 16–23.
        return (uint)(ByteExtensions.ReverseBits((byte)(value >> 24)) + (ByteExtensions.ReverseBits((byte)(value << 8 >> 24)) << 8) + (ByteExtensions.ReverseBits((byte)(value << 16 >> 24)) << 16) + (ByteExtensions.ReverseBits((byte)(value << 24 >> 24)) << 24));
    }

    public unsafe static uint DivideWithRemainder(uint value, uint divisor, out uint remainder)
    {
        uint quotient = value / divisor;
        // Multiply-and-subtract gives the remainder without a second division; 100 / 7 gives 14
        // with remainder 2. A zero divisor throws DivideByZeroException at the division.
        remainder = value - quotient * divisor;
        return quotient;
    }

    /// <summary>
    /// Writes seven bits per byte, lowest group first. The byte holding the last group has bit 7
    /// set and earlier bytes have it clear. Example: 300 = 2 × 128 + 44, so it becomes 44 then 130
    /// (2 | 128).
    /// </summary>
    public unsafe static void WriteVarUInt32(this uint value, ref byte* destination)
    {
        byte* ptr;
        byte b = (byte)(value & 127);
        // The mask 0xFFFFFF80 tests for any bit above the low seven; when none remain, this is the
        // final byte.
        if ((value & 4294967168u) == 0)
        {
            ptr = destination;
            destination = ptr + 1;
            *ptr = (byte)(b | 128u);
        }
        else
        {
            ptr = destination;
            destination = ptr + 1;
            *ptr = b;
            value >>= 7;
            b = (byte)(value & 127);
            if ((value & 4294967168u) == 0)
            {
                ptr = destination;
                destination = ptr + 1;
                *ptr = (byte)(b | 128u);
            }
            else
            {
                ptr = destination;
                destination = ptr + 1;
                *ptr = b;
                value >>= 7;
                b = (byte)(value & 127);
                if ((value & 4294967168u) == 0)
                {
                    ptr = destination;
                    destination = ptr + 1;
                    *ptr = (byte)(b | 128u);
                }
                else
                {
                    ptr = destination;
                    destination = ptr + 1;
                    *ptr = b;
                    // value has been shifted by 14 here, so value >> 7 holds the original bits
                    // 21–31. That is at most 11 bits, which fits a ushort.
                    PrimitiveExtensions.WriteVarInt((ushort)(value >> 7), ref destination);
                }
            }
        }
    }

    public unsafe static void WriteVarUInt32(this uint value, SegmentBuffer<byte> destination)
    {
        Segment<byte> segment = destination.Claim(5);
        fixed (byte* ptr = &segment.RefCurrent())
        {
            byte* cursor = ptr;
            WriteVarUInt32(value, ref cursor);
            // Five bytes are claimed, but the buffer advances only by the bytes actually written.
            destination.Advance((int)(cursor - ptr));
        }
    }

    public unsafe static uint ReadVarUInt32<E>(ref Segment<byte> source) where E : Exception, new()
    {
        fixed (byte* ptr = &source.RefCurrent())
        {
            NativeBuffer<byte> buffer = new NativeBuffer<byte>(ptr, source.Count());
            uint result = ReadVarUInt32<E>(ref buffer);
            // Moves the segment start by exactly the bytes the pointer reader consumed.
            source.Start += (int)(buffer.Start - ptr);
            return result;
        }
    }

    public unsafe static uint ReadVarUInt32<E>(SegmentBuffer<byte> source) where E : Exception, new()
    {
        // Peeks at most five bytes, then advances Position by the bytes decoded. The peek uses
        // IOException as its type argument, while E applies to truncation inside the peeked bytes.
        Segment<byte> peeked = source.PeekUpTo<System.IO.IOException>(5);
        Segment<byte> cursor = peeked;
        uint result = RadixCodec.ReadVarUInt32<E>(ref cursor);
        source.Position += cursor.Start - peeked.Start;
        return result;
    }

    /// <summary>
    /// Reverses the writer: each byte adds its low seven bits at the next 7-bit offset, and a set
    /// bit 7 ends the value. An End check before every read throws a new E, which the new()
    /// constraint lets Activator create. Example: 44, 130 gives 44 + (2 &lt;&lt; 7) = 300.
    /// </summary>
    public unsafe static uint ReadVarUInt32<E>(ref NativeBuffer<byte> source) where E : Exception, new()
    {
        if (source.Start >= source.End)
        {
            throw Activator.CreateInstance<E>();
        }
        byte* ptr = source.Start;
        source.Start = ptr + 1;
        byte b = *ptr;
        uint result = (uint)(b & 127);
        if ((b & 128) != 0)
        {
            return result;
        }
        if (source.Start >= source.End)
        {
            throw Activator.CreateInstance<E>();
        }
        byte* ptr2 = source.Start;
        source.Start = ptr2 + 1;
        b = *ptr2;
        result += (uint)((b & 127) << 7);
        if ((b & 128) != 0)
        {
            return result;
        }
        if (source.Start >= source.End)
        {
            throw Activator.CreateInstance<E>();
        }
        byte* ptr3 = source.Start;
        source.Start = ptr3 + 1;
        b = *ptr3;
        result += (uint)((b & 127) << 14);
        if ((b & 128) != 0)
        {
            return result;
        }
        // Bits from 21 up come from PrimitiveExtensions.ReadVarInt, matching the writer's
        // WriteVarInt tail.
        return result + ((uint)PrimitiveExtensions.ReadVarInt<E>(ref source) << 21);
    }

    /// <summary>
    /// Writes at the segment's current position but does not advance the segment.
    /// </summary>
    public unsafe static void WriteUInt32(this uint value, in Segment<byte> destination)
    {
        fixed (byte* ptr = &destination.RefCurrent())
        {
            value.WriteUInt32(ptr);
        }
    }

    public unsafe static void WriteUInt32(this uint value, ref NativeBuffer<byte> destination)
    {
        value.WriteUInt32(destination.Start);
        // Advances by four with no room check, so the caller must ensure four bytes remain.
        destination.Start += 4;
    }

    public unsafe static void WriteUInt32(this uint value, SegmentBuffer<byte> destination)
    {
        Segment<byte> segment = destination.Claim(4);
        fixed (byte* ptr = &segment.RefCurrent())
        {
            value.WriteUInt32(ptr);
        }
        destination.Advance(4);
    }

    public unsafe static void WriteUInt32(this uint value, byte* destination)
    {
        // Copies the value's in-memory bytes, so byte order is the host's. Passing long.MaxValue
        // as the destination size means the copy never rejects the target, so four writable bytes
        // are a precondition.
        Buffer.MemoryCopy(&value, destination, long.MaxValue, 4L);
    }

    public unsafe static uint ReadUInt32<Ex>(SegmentBuffer<byte> source) where Ex : Exception, new()
    {
        Segment<byte> segment = source.Take<Ex>(4);
        fixed (byte* ptr = &segment.RefCurrent())
        {
            return RadixCodec.ReadUInt32(ptr);
        }
    }

    public unsafe static uint ReadUInt32<Ex>(ref NativeBuffer<byte> source) where Ex : Exception, new()
    {
        // The length is checked first, so a short buffer throws Ex and leaves Start unchanged.
        if (source.ByteLength() < 4L)
        {
            throw Activator.CreateInstance<Ex>();
        }
        uint result = RadixCodec.ReadUInt32(source.Start);
        source.Start += 4;
        return result;
    }

    public unsafe static uint ReadUInt32(byte* source)
    {
        uint result;
        // Host byte order, matching WriteUInt32.
        Buffer.MemoryCopy(source, &result, long.MaxValue, 4L);
        return result;
    }

    public unsafe static uint ReadUInt32(in Segment<byte> source)
    {
        fixed (byte* ptr = &source.RefCurrent())
        {
            return RadixCodec.ReadUInt32(ptr);
        }
    }

    public static string ToBase57String(this uint value)
    {
        StringBuilder stringBuilder = new StringBuilder();
        value.AppendBase57(stringBuilder);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Recursion on the quotient emits the most significant digit first. Example: 100 gives
    /// quotient 1, which appends '3', then remainder 43 appends 'm', giving "3m". Zero gives the
    /// single digit '2'.
    /// </summary>
    public static void AppendBase57(this uint value, StringBuilder builder)
    {
        uint quotient = value / 57;
        if (quotient > 0)
        {
            quotient.AppendBase57(builder);
            builder.Append(RadixCodec.Base57Alphabet[(int)value - (int)quotient * 57]);
        }
        else
        {
            builder.Append(RadixCodec.Base57Alphabet[(int)value]);
        }
    }

    public static string ToBase62String(this uint value)
    {
        StringBuilder stringBuilder = new StringBuilder();
        value.AppendBase62(stringBuilder);
        return stringBuilder.ToString();
    }

    public static void AppendBase62(this uint value, StringBuilder builder)
    {
        uint quotient = value / 62;
        if (quotient > 0)
        {
            quotient.AppendBase62(builder);
            // Example: 100 = 1 × 62 + 38 gives "1c".
            builder.Append(RadixCodec.Base62Alphabet[(int)value - (int)quotient * 62]);
        }
        else
        {
            builder.Append(RadixCodec.Base62Alphabet[(int)value]);
        }
    }

    public static string ToBase64String(this uint value)
    {
        StringBuilder stringBuilder = new StringBuilder();
        value.AppendBase64(stringBuilder);
        return stringBuilder.ToString();
    }

    public static void AppendBase64(this uint value, StringBuilder builder)
    {
        uint quotient = value / 64;
        if (quotient > 0)
        {
            quotient.AppendBase64(builder);
            builder.Append(RadixCodec.Base64Alphabet[(int)value - (int)quotient * 64]);
        }
        else
        {
            builder.Append(RadixCodec.Base64Alphabet[(int)value]);
        }
    }

    /// <summary>
    /// Accepts only characters up to 'z' that map to a non-negative lookup entry. Any other
    /// character throws FormatException. An empty string returns 0.
    /// </summary>
    public static uint ParseBase64(string text)
    {
        uint result = 0u;
        foreach (char c in text)
        {
            // Characters above 'z' are rejected before indexing, because the lookup table ends at
            // 'z'.
            if (c <= 'z')
            {
                // 0xFC000000 covers the top six bits; if any is set, the next shift by 6 would
                // lose bits, so the text is rejected. Leading 'A' digits keep the result at 0 and
                // never trip this. A sixth significant digit is accepted only when the first
                // significant one is B, C or D.
                if ((result & 4227858432u) > 0)
                {
                    throw new FormatException();
                }
                sbyte b = RadixCodec.Base64Lookup[c];
                if (b >= 0)
                {
                    // Example: "Bk" gives 1, then 1 × 64 + 36 = 100.
                    result = (result << 6) + (uint)b;
                    continue;
                }
            }
            throw new FormatException();
        }
        return result;
    }

    public static string ToBase36String(this uint value)
    {
        StringBuilder stringBuilder = new StringBuilder();
        value.AppendBase36(stringBuilder);
        return stringBuilder.ToString();
    }

    public static void AppendBase36(this uint value, StringBuilder builder)
    {
        uint quotient = value / 36;
        if (quotient > 0)
        {
            quotient.AppendBase36(builder);
            // Example: 100 = 2 × 36 + 28 gives "2s".
            builder.Append(RadixCodec.Base36Alphabet[(int)value - (int)quotient * 36]);
        }
        else
        {
            builder.Append(RadixCodec.Base36Alphabet[(int)value]);
        }
    }
}
