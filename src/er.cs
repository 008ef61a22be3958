public static class er
{
    /// <summary>
    /// Index of the first item equal to value, or -1 when there is none.
    /// </summary>
    public static long ano(NativeBuffer<ushort> buffer, ushort value)
    {
        return System.MemoryExtensions.IndexOf(buffer.AsSpan(), value);
    }
}
