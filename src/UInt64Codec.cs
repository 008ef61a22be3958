using System;

/// <summary>
/// The ulong counterpart of RadixCodec: fixed 8-byte words in native byte order and base-128
/// varints in the same form (low group first, high bit set on the last byte), so that a value
/// below 2^32 is written and read the same way by both.
/// </summary>
public static class UInt64Codec
{
    public unsafe static void WriteUInt64(ulong value, ref byte* destination)
    {
        WriteUInt64(value, destination);
        destination += 8;
    }

    /// <summary>
    /// Writes the value's 8 bytes in native byte order. The destination must have room for 8 bytes.
    /// </summary>
    public unsafe static void WriteUInt64(ulong value, byte* destination)
    {
        Buffer.MemoryCopy(&value, destination, long.MaxValue, 8L);
    }

    public unsafe static void WriteUInt64(ulong value, SegmentBuffer<byte> destination)
    {
        Segment<byte> segment = destination.Claim(8);
        fixed (byte* ptr = &segment.RefCurrent())
        {
            WriteUInt64(value, ptr);
        }
        destination.Advance(8);
    }

    /// <summary>
    /// Swaps the byte order. Applied twice it gives the value back.
    /// </summary>
    public static ulong ReverseByteOrder(ulong value)
    {
        return System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(value);
    }

    public unsafe static ulong ReadUInt64<E>(ref NativeBuffer<byte> source) where E : Exception, new()
    {
        if (source.ByteLength() < 8L)
        {
            throw Activator.CreateInstance<E>();
        }
        ulong result = ReadUInt64(source.Start);
        source.Start += 8;
        return result;
    }

    public unsafe static ulong ReadUInt64<E>(SegmentBuffer<byte> source) where E : Exception, new()
    {
        Segment<byte> segment = source.Take<E>(8);
        fixed (byte* ptr = &segment.RefCurrent())
        {
            return ReadUInt64(ptr);
        }
    }

    /// <summary>
    /// The source may be unaligned, so the bytes are copied rather than dereferenced as a ulong.
    /// </summary>
    public unsafe static ulong ReadUInt64(byte* source)
    {
        ulong result;
        Buffer.MemoryCopy(source, &result, long.MaxValue, 8L);
        return result;
    }

    /// <summary>
    /// Seven bits go into each byte, low group first, and the high bit marks the last byte, as in
    /// RadixCodec.WriteVarUInt32. A ulong takes one to ten bytes.
    /// </summary>
    public unsafe static void WriteVarint(ulong value, ref byte* destination)
    {
        while ((value & ~127ul) != 0)
        {
            *destination++ = (byte)(value & 127);
            value >>= 7;
        }
        *destination++ = (byte)(value | 128);
    }

    public unsafe static void WriteVarint(ulong value, SegmentBuffer<byte> destination)
    {
        // Claims 10 bytes, the worst case for a 64-bit varint. Only the bytes actually written are
        // committed.
        Segment<byte> segment = destination.Claim(10);
        fixed (byte* ptr = &segment.RefCurrent())
        {
            byte* cursor = ptr;
            WriteVarint(value, ref cursor);
            destination.Advance((int)(cursor - ptr));
        }
    }

    /// <summary>
    /// Throws E when the buffer ends before the last byte, or when a tenth byte does not end the
    /// value (no ulong is written that way).
    /// </summary>
    public unsafe static ulong ReadVarint<E>(ref NativeBuffer<byte> source) where E : Exception, new()
    {
        ulong result = 0;
        for (int shift = 0; ; shift += 7)
        {
            if (source.Start >= source.End)
            {
                throw Activator.CreateInstance<E>();
            }
            byte b = *source.Start++;
            result |= (ulong)(b & 127) << shift;
            if ((b & 128) != 0)
            {
                return result;
            }
            if (shift == 63)
            {
                throw Activator.CreateInstance<E>();
            }
        }
    }

    public unsafe static ulong ReadVarint<E>(SegmentBuffer<byte> source) where E : Exception, new()
    {
        // Peeks at up to 10 bytes without consuming them. The position then moves by exactly the
        // varint's length, so any trailing bytes stay unread.
        Segment<byte> peeked = source.PeekUpTo<E>(10);
        fixed (byte* ptr = &peeked.RefCurrent())
        {
            NativeBuffer<byte> buffer = new NativeBuffer<byte>(ptr, peeked.Count());
            ulong result = ReadVarint<E>(ref buffer);
            source.Position += (int)(buffer.Start - ptr);
            return result;
        }
    }

    public static ulong DivideWithRemainder(ulong value, ulong divisor, out ulong remainder)
    {
        ulong quotient = value / divisor;
        remainder = value - quotient * divisor;
        return quotient;
    }
}
