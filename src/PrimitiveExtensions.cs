/*
 * Extension methods that write and read ushort values as raw two-byte copies or as a
 * variable-length encoding. The encoding stores 7 bits per byte, lowest group first, and marks the
 * last byte by setting its high bit 0x80. The pointer overloads do the work and move the pointer
 * past what they touched, while the SegmentBuffer and NativeBuffer overloads reserve or consume
 * room and then advance the buffer by the bytes used.
 */
using System;

public static class PrimitiveExtensions
{
    public static unsafe void WriteVarInt(this ushort n, ref byte* ptr)
    {
        byte* target = null;

        var sevenBits = (byte)(n & 0x7F);
        // A value under 128 fits in one terminating byte, so 5 is written as 0x85.
        if ((n & 0xFF80) == 0)
        {
            target = ptr;
            ptr = target + 1;
            target[0] = (byte)(sevenBits | 0x80);
            return;
        }
        target = ptr;
        ptr = target + 1;
        target[0] = sevenBits;
        // Example: 300 (0x12C) writes 0x2C without the flag, leaves 2 here, then writes 0x82, two
        // bytes in all.
        n = (ushort)(n >> 7);

        sevenBits = (byte)(n & 0x7F);
        if ((n & 0xFF80) == 0)
        {
            target = ptr;
            ptr = target + 1;
            target[0] = (byte)(sevenBits | 0x80);
        }
        else
        {
            // Values of 16384 and up need a third byte, which holds the top two bits (at most 3)
            // and carries the end flag.
            target = ptr;
            ptr = target + 1;
            target[0] = sevenBits;

            target = ptr;
            ptr = target + 1;
            target[0] = (byte)(((byte)(n >> 7)) | 0x80);
        }
    }

    public static unsafe void WriteVarInt(this ushort n, SegmentBuffer<byte> stream)
    {
        // Three bytes is the longest encoding a ushort can take; the buffer is then advanced by
        // only the bytes actually written.
        var segment = stream.Claim(3);
        fixed (byte* start = &segment.RefCurrent())
        {
            var ptr = start;
            WriteVarInt(n, ref ptr);
            stream.Advance((int)(ptr - start));
        }
    }

    public static ushort ToLowerAscii(this ushort character)
    {
        // Only 'A' to 'Z' change, by adding 0x20, so 'A' (0x41) becomes 'a' (0x61).
        if (character >= 'A' && character <= 'Z')
            return (ushort)(character + 0x20);

        return character;
    }

    // Reads VLE ushort
    public static unsafe ushort ReadVarInt<E>(ref NativeBuffer<byte> source)
        where E : Exception, new()
    {
        if (source.Start >= source.End)
            throw new E();

        var ptr = source.Start;
        source.Start = ptr + 1;

        int b = *ptr;
        var value = (ushort)(b & 0x7F);
        if ((b & 0x80) != 0)
            return value;

        // Running out of input before a byte with the end flag throws E, as does a third byte
        // without it.
        if (source.Start >= source.End)
            throw new E();

        b = *(source.Start++);
        // Reading 0x2C then 0x82 gives 0x2C plus 2 shifted left 7, which is 300.
        value += (ushort)((b & 0x7F) << 7);
        if ((b & 0x80) != 0)
            return value;

        if (source.Start >= source.End)
            throw new E();

        b = *(source.Start++);
        if ((b & 0x80) == 0)
            throw new E();

        value += (ushort)((b & 0x7F) << 14);
        return value;
    }

    //Little endian encoding. LSB first.
    public static unsafe void WriteUShort(this ushort value, SegmentBuffer<byte> stream)
    {
        var segment = stream.Claim(2);
        fixed (byte* ptr = &segment.RefCurrent())
            WriteUShort(value, ptr);

        stream.Advance(2);
    }

    public static unsafe void WriteUShort(this ushort value, ref NativeBuffer<byte> stream)
    {
        WriteUShort(value, stream.Start);
        stream.Start += 2;
    }

    public static unsafe void WriteUShort(this ushort value, byte* ptr)
    {
        // Copies the two bytes of the value as they sit in memory.
        Buffer.MemoryCopy(&value, ptr, long.MaxValue, sizeof(ushort));
    }

    public static unsafe ushort ReadUShort<E>(SegmentBuffer<byte> stream) where E : Exception, new()
    {
        var segment = stream.Take<E>(2);
        fixed (byte* ptr = &segment.RefCurrent())
            return ReadUShort(ptr);
    }

    public static unsafe ushort ReadUShort(ref NativeBuffer<byte> stream)
    {
        var result = ReadUShort(stream.Start);
        stream.Start += 2;
        return result;
    }

    public static unsafe ushort ReadUShort(byte* ptr)
    {
        ushort value;
        Buffer.MemoryCopy(ptr, &value, sizeof(ushort), sizeof(ushort));
        return value;
    }

    /// <summary>
    /// Cast this ushort to a byte without triggering an overflow exception, saturates to 255 if the ushort is out of range for a byte.
    /// </summary>
    /// <param name="value">The value to cast</param>
    /// <returns>If the ushort is zero to 255 then a byte of that value, if it's greater than 255 then 255</returns>
    public static byte ClampToByte(this ushort value)
    {
        if (value > 0xFF)
            return 0xFF;

        return (byte)value;
    }
}
