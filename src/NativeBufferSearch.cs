public static class NativeBufferSearch
{
    /// <summary>
    /// Index of the first item equal to value, or -1 when there is none.
    /// </summary>
    public static long IndexOf(NativeBuffer<ushort> buffer, ushort value)
    {
        return System.MemoryExtensions.IndexOf(buffer.AsSpan(), value);
    }
}
