/// <summary>
/// Converts unsigned 16-, 32- and 64-bit integers to and from byte arrays, in big-endian order
/// (most significant byte first) and little-endian order (names with LittleEndian). Methods without
/// an offset use index 0, and the At variants start at a given offset. Array and Range variants
/// call the At method for each value and move the offset by the element size. The 64-bit methods
/// are built from two 32-bit halves. Nothing checks lengths, so a buffer that is too short throws
/// IndexOutOfRangeException, possibly after some bytes were already written.
/// </summary>
internal sealed class ByteOrderConverter
{
    /// <summary>
    /// Writes the high byte first, so 0x1234 gives buffer[0] = 0x12 and buffer[1] = 0x34; the cast
    /// to byte keeps only the low 8 bits of each shifted value.
    /// </summary>
    internal static void WriteUInt16(ushort value, byte[] buffer)
    {
        buffer[0] = (byte)(value >> 8);
        buffer[1] = (byte)value;
    }

    internal static void WriteUInt16At(ushort value, byte[] buffer, int offset)
    {
        buffer[offset] = (byte)(value >> 8);
        buffer[offset + 1] = (byte)value;
    }

    internal static ushort ReadUInt16(byte[] buffer)
    {
        // Both bytes are promoted to int before the shift, so buffer[0] << 8 keeps its bits; bytes
        // 0x12, 0x34 give 0x1200 | 0x34 = 0x1234.
        return (ushort)(buffer[0] << 8 | buffer[1]);
    }

    internal static ushort ReadUInt16At(byte[] buffer, int offset)
    {
        return (ushort)(buffer[offset] << 8 | buffer[offset + 1]);
    }

    /// <summary>
    /// Returns a new 4-byte big-endian array, for example 0x01020304 becomes 01 02 03 04.
    /// </summary>
    internal static byte[] GetBytesUInt32(uint value)
    {
        byte[] buffer = new byte[4];
        WriteUInt32At(value, buffer, 0);
        return buffer;
    }

    internal static void WriteUInt32(uint value, byte[] buffer)
    {
        buffer[0] = (byte)(value >> 24);
        buffer[1] = (byte)(value >> 16);
        buffer[2] = (byte)(value >> 8);
        buffer[3] = (byte)value;
    }

    internal static void WriteUInt32At(uint value, byte[] buffer, int offset)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }

    internal static byte[] GetBytesUInt32Array(uint[] values)
    {
        // The buffer holds exactly 4 bytes per value, so an empty input array gives an empty
        // buffer.
        byte[] buffer = new byte[4 * values.Length];
        WriteUInt32Array(values, buffer, 0);
        return buffer;
    }

    /// <summary>
    /// The offset parameter is a local copy, so the caller's variable is unchanged; value i lands
    /// at offset + 4 * i, and the buffer needs 4 * values.Length bytes from offset.
    /// </summary>
    internal static void WriteUInt32Array(uint[] values, byte[] buffer, int offset)
    {
        for (int index = 0; index < values.Length; index++)
        {
            WriteUInt32At(values[index], buffer, offset);
            offset += 4;
        }
    }

    /// <summary>
    /// Writes values[start] through values[start + count - 1]; a count of 0 or less writes nothing.
    /// </summary>
    public static void WriteUInt32ArrayRange(uint[] values, int start, int count, byte[] buffer, int offset)
    {
        for (int index = 0; index < count; index++)
        {
            WriteUInt32At(values[start + index], buffer, offset);
            offset += 4;
        }
    }

    internal static uint ReadUInt32(byte[] buffer)
    {
        // The shifts work on int, so a first byte of 0x80 or more makes a negative int; the cast
        // to uint, in the default unchecked context, keeps the bit pattern, so FF 00 00 01 reads
        // as 0xFF000001.
        return (uint)(buffer[0] << 24 | buffer[1] << 16 | buffer[2] << 8 | buffer[3]);
    }

    internal static uint ReadUInt32At(byte[] buffer, int offset)
    {
        return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
    }

    /// <summary>
    /// The length of values decides how much is read: 4 * values.Length bytes starting at offset.
    /// </summary>
    internal static void ReadUInt32Array(byte[] buffer, int offset, uint[] values)
    {
        for (int index = 0; index < values.Length; index++)
        {
            values[index] = ReadUInt32At(buffer, offset);
            offset += 4;
        }
    }

    public static void ReadUInt32ArrayRange(byte[] buffer, int offset, uint[] values, int start, int count)
    {
        for (int index = 0; index < count; index++)
        {
            values[start + index] = ReadUInt32At(buffer, offset);
            offset += 4;
        }
    }

    internal static byte[] GetBytesUInt64(ulong value)
    {
        byte[] buffer = new byte[8];
        WriteUInt64At(value, buffer, 0);
        return buffer;
    }

    /// <summary>
    /// The high 32 bits go to bytes 0-3 and the low 32 bits to bytes 4-7, so 0x0102030405060708
    /// becomes 01 02 03 04 05 06 07 08.
    /// </summary>
    internal static void WriteUInt64(ulong value, byte[] buffer)
    {
        WriteUInt32((uint)(value >> 32), buffer);
        WriteUInt32At((uint)value, buffer, 4);
    }

    internal static void WriteUInt64At(ulong value, byte[] buffer, int offset)
    {
        WriteUInt32At((uint)(value >> 32), buffer, offset);
        WriteUInt32At((uint)value, buffer, offset + 4);
    }

    internal static byte[] GetBytesUInt64Array(ulong[] values)
    {
        // The buffer holds 8 bytes per value.
        byte[] buffer = new byte[8 * values.Length];
        WriteUInt64Array(values, buffer, 0);
        return buffer;
    }

    internal static void WriteUInt64Array(ulong[] values, byte[] buffer, int offset)
    {
        for (int index = 0; index < values.Length; index++)
        {
            WriteUInt64At(values[index], buffer, offset);
            offset += 8;
        }
    }

    public static void WriteUInt64ArrayRange(ulong[] values, int start, int count, byte[] buffer, int offset)
    {
        for (int index = 0; index < count; index++)
        {
            WriteUInt64At(values[start + index], buffer, offset);
            offset += 8;
        }
    }

    internal static ulong ReadUInt64(byte[] buffer)
    {
        uint high = ReadUInt32(buffer);
        uint low = ReadUInt32At(buffer, 4);
        // high is widened to ulong before the shift; a shift of a uint by 32 would use a shift
        // count of 0 and lose the upper half.
        return (ulong)high << 32 | low;
    }

    internal static ulong ReadUInt64At(byte[] buffer, int offset)
    {
        uint high = ReadUInt32At(buffer, offset);
        uint low = ReadUInt32At(buffer, offset + 4);
        return (ulong)high << 32 | low;
    }

    internal static void ReadUInt64Array(byte[] buffer, int offset, ulong[] values)
    {
        for (int index = 0; index < values.Length; index++)
        {
            values[index] = ReadUInt64At(buffer, offset);
            offset += 8;
        }
    }

    public static void ReadUInt64ArrayRange(byte[] buffer, int offset, ulong[] values, int start, int count)
    {
        // Fills values[start] up to values[start + count - 1] from consecutive 8-byte groups.
        for (int index = 0; index < count; index++)
        {
            values[start + index] = ReadUInt64At(buffer, offset);
            offset += 8;
        }
    }

    /// <summary>
    /// The little-endian methods reverse the byte order, so 0x1234 gives buffer[0] = 0x34 and
    /// buffer[1] = 0x12.
    /// </summary>
    internal static void WriteUInt16LittleEndian(ushort value, byte[] buffer)
    {
        buffer[0] = (byte)value;
        buffer[1] = (byte)(value >> 8);
    }

    internal static void WriteUInt16LittleEndianAt(ushort value, byte[] buffer, int offset)
    {
        buffer[offset] = (byte)value;
        buffer[offset + 1] = (byte)(value >> 8);
    }

    internal static ushort ReadUInt16LittleEndian(byte[] buffer)
    {
        return (ushort)(buffer[0] | buffer[1] << 8);
    }

    internal static ushort ReadUInt16LittleEndianAt(byte[] buffer, int offset)
    {
        return (ushort)(buffer[offset] | buffer[offset + 1] << 8);
    }

    internal static byte[] GetBytesUInt32LittleEndian(uint value)
    {
        byte[] buffer = new byte[4];
        WriteUInt32LittleEndianAt(value, buffer, 0);
        return buffer;
    }

    /// <summary>
    /// The low byte comes first, so 0x01020304 becomes 04 03 02 01.
    /// </summary>
    internal static void WriteUInt32LittleEndian(uint value, byte[] buffer)
    {
        buffer[0] = (byte)value;
        buffer[1] = (byte)(value >> 8);
        buffer[2] = (byte)(value >> 16);
        buffer[3] = (byte)(value >> 24);
    }

    internal static void WriteUInt32LittleEndianAt(uint value, byte[] buffer, int offset)
    {
        buffer[offset] = (byte)value;
        buffer[offset + 1] = (byte)(value >> 8);
        buffer[offset + 2] = (byte)(value >> 16);
        buffer[offset + 3] = (byte)(value >> 24);
    }

    internal static byte[] GetBytesUInt32LittleEndianArray(uint[] values)
    {
        byte[] buffer = new byte[4 * values.Length];
        WriteUInt32LittleEndianArray(values, buffer, 0);
        return buffer;
    }

    internal static void WriteUInt32LittleEndianArray(uint[] values, byte[] buffer, int offset)
    {
        for (int index = 0; index < values.Length; index++)
        {
            WriteUInt32LittleEndianAt(values[index], buffer, offset);
            offset += 4;
        }
    }

    internal static void WriteUInt32LittleEndianArrayRange(uint[] values, int start, int count, byte[] buffer, int offset)
    {
        for (int index = 0; index < count; index++)
        {
            WriteUInt32LittleEndianAt(values[start + index], buffer, offset);
            offset += 4;
        }
    }

    internal static uint ReadUInt32LittleEndian(byte[] buffer)
    {
        // buffer[3] is shifted by 24 and may make a negative int, which the uint cast reads back
        // as the same bits; 04 03 02 01 gives 0x01020304.
        return (uint)(buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24);
    }

    internal static uint ReadUInt32LittleEndianAt(byte[] buffer, int offset)
    {
        return (uint)(buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24);
    }

    internal static void ReadUInt32LittleEndianArray(byte[] buffer, int offset, uint[] values)
    {
        for (int index = 0; index < values.Length; index++)
        {
            values[index] = ReadUInt32LittleEndianAt(buffer, offset);
            offset += 4;
        }
    }

    internal static void ReadUInt32LittleEndianArrayRange(byte[] buffer, int offset, uint[] values, int start, int count)
    {
        for (int index = 0; index < count; index++)
        {
            values[start + index] = ReadUInt32LittleEndianAt(buffer, offset);
            offset += 4;
        }
    }

    /// <summary>
    /// Allocates exactly count values and reads 4 * count bytes; a count of 0 gives an empty array,
    /// and a negative count throws when the array is allocated.
    /// </summary>
    internal static uint[] ReadUInt32LittleEndianArrayCount(byte[] buffer, int offset, int count)
    {
        uint[] values = new uint[count];
        for (int index = 0; index < values.Length; index++)
        {
            values[index] = ReadUInt32LittleEndianAt(buffer, offset);
            offset += 4;
        }
        return values;
    }

    internal static byte[] GetBytesUInt64LittleEndian(ulong value)
    {
        byte[] buffer = new byte[8];
        WriteUInt64LittleEndianAt(value, buffer, 0);
        return buffer;
    }

    internal static void WriteUInt64LittleEndian(ulong value, byte[] buffer)
    {
        // The low half is written first, at bytes 0-3, and the high half at bytes 4-7, so
        // 0x0102030405060708 becomes 08 07 06 05 04 03 02 01.
        WriteUInt32LittleEndian((uint)value, buffer);
        WriteUInt32LittleEndianAt((uint)(value >> 32), buffer, 4);
    }

    internal static void WriteUInt64LittleEndianAt(ulong value, byte[] buffer, int offset)
    {
        WriteUInt32LittleEndianAt((uint)value, buffer, offset);
        WriteUInt32LittleEndianAt((uint)(value >> 32), buffer, offset + 4);
    }

    internal static byte[] GetBytesUInt64LittleEndianArray(ulong[] values)
    {
        byte[] buffer = new byte[8 * values.Length];
        WriteUInt64LittleEndianArray(values, buffer, 0);
        return buffer;
    }

    internal static void WriteUInt64LittleEndianArray(ulong[] values, byte[] buffer, int offset)
    {
        for (int index = 0; index < values.Length; index++)
        {
            WriteUInt64LittleEndianAt(values[index], buffer, offset);
            offset += 8;
        }
    }

    internal static void WriteUInt64LittleEndianArrayRange(ulong[] values, int start, int count, byte[] buffer, int offset)
    {
        for (int index = 0; index < count; index++)
        {
            WriteUInt64LittleEndianAt(values[start + index], buffer, offset);
            offset += 8;
        }
    }

    internal static ulong ReadUInt64LittleEndian(byte[] buffer)
    {
        uint low = ReadUInt32LittleEndian(buffer);
        // The high half from bytes 4-7 is widened to ulong before the shift by 32 and then
        // combined with the low half from bytes 0-3.
        return (ulong)ReadUInt32LittleEndianAt(buffer, 4) << 32 | low;
    }

    internal static ulong ReadUInt64LittleEndianAt(byte[] buffer, int offset)
    {
        uint low = ReadUInt32LittleEndianAt(buffer, offset);
        return (ulong)ReadUInt32LittleEndianAt(buffer, offset + 4) << 32 | low;
    }

    internal static void ReadUInt64LittleEndianArray(byte[] buffer, int offset, ulong[] values)
    {
        for (int index = 0; index < values.Length; index++)
        {
            values[index] = ReadUInt64LittleEndianAt(buffer, offset);
            offset += 8;
        }
    }

    /// <summary>
    /// Reads count values into values starting at index start, 8 bytes each.
    /// </summary>
    internal static void ReadUInt64LittleEndianArrayRange(byte[] buffer, int offset, ulong[] values, int start, int count)
    {
        for (int index = 0; index < count; index++)
        {
            values[start + index] = ReadUInt64LittleEndianAt(buffer, offset);
            offset += 8;
        }
    }
}
