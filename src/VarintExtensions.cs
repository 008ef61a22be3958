/// <summary>
/// Writes and reads signed 64-bit integers on top of UInt64Codec, either as a sign-tagged varint or
/// as a plain 64-bit value, with overloads for raw pointers, NativeBuffer and SegmentBuffer. It
/// also offers a long division that returns the remainder, used by RandomSource to fold values into
/// a range.
/// </summary>
public static class VarintExtensions
{
    public static unsafe void WriteZigZag(this long value, ref byte* destination)
    {
        if (value < 0L)
        {
            // The value is shifted left one bit and the low bit is set for negatives; 3 becomes 6,
            // while -1 becomes ulong.MaxValue because its sign bits stay set.
            UInt64Codec.WriteVarint((ulong)(value << 1 | 1L), ref destination);
            return;
        }
        UInt64Codec.WriteVarint((ulong)(value << 1), ref destination);
    }

    public static void WriteZigZag(this long value, SegmentBuffer<byte> destination)
    {
        if (value < 0L)
        {
            UInt64Codec.WriteVarint((ulong)(value << 1 | 1L), destination);
            return;
        }
        UInt64Codec.WriteVarint((ulong)(value << 1), destination);
    }

    public static long DivideWithRemainder(long dividend, long divisor, out long remainder)
    {
        long quotient = dividend / divisor;
        // The remainder takes the dividend's sign because C# division truncates toward zero: -7
        // and 2 give quotient -3, remainder -1. A zero divisor throws DivideByZeroException.
        remainder = dividend - quotient * divisor;
        return quotient;
    }

    public static long ReadZigZag(ref NativeBuffer<byte> source)
    {
        return DecodeZigZag(UInt64Codec.ReadVarint<System.IO.IOException>(ref source));
    }

    public static long ReadZigZag(SegmentBuffer<byte> source)
    {
        return DecodeZigZag(UInt64Codec.ReadVarint<System.IO.IOException>(source));
    }

    private static long DecodeZigZag(ulong encoded)
    {
        // Reverses the write: a set low bit marks a negative, so the top bit is set again after
        // the shift; 6 gives 3, and ulong.MaxValue gives -1.
        if ((encoded & 1ul) != 0ul)
        {
            return (long)(encoded >> 1 | 9223372036854775808ul);
        }
        return (long)(encoded >> 1);
    }

    /// <summary>
    /// The value's bits are written as a plain 64-bit value, not a varint. The cast back on
    /// read restores negatives.
    /// </summary>
    public static void WriteInt64(this long value, SegmentBuffer<byte> destination)
    {
        UInt64Codec.WriteUInt64((ulong)value, destination);
    }

    public static unsafe void WriteInt64(this long value, byte* destination)
    {
        UInt64Codec.WriteUInt64((ulong)value, destination);
    }

    public static long ReadInt64(SegmentBuffer<byte> source)
    {
        return (long)UInt64Codec.ReadUInt64<System.IO.IOException>(source);
    }

    public static long ReadInt64(ref NativeBuffer<byte> source)
    {
        return (long)UInt64Codec.ReadUInt64<System.IO.IOException>(ref source);
    }

    public static unsafe long ReadInt64(byte* source)
    {
        return (long)UInt64Codec.ReadUInt64(source);
    }
}
