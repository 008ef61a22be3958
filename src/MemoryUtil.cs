public static class MemoryUtil
{
    /// <summary>
    /// Copies byteCount bytes from source to destination; the destination must have room.
    /// </summary>
    public static unsafe void Copy(void* source, void* destination, int byteCount)
    {
        System.Buffer.MemoryCopy(source, destination, byteCount, byteCount);
    }
}
