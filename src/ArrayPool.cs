/// <summary>
/// Rents and returns arrays through the shared System.Buffers pool.
/// </summary>
public static class ArrayPool<T>
{
    /// <summary>
    /// The array may be longer than minLength.
    /// </summary>
    public static T[] Rent(int minLength) => System.Buffers.ArrayPool<T>.Shared.Rent(minLength);

    public static void Return(T[] array, bool clear) => System.Buffers.ArrayPool<T>.Shared.Return(array, clear);

    /// <summary>
    /// Puts one array of each pool size from 16 up to capacity into the pool, so that later rents
    /// up to that length find one ready instead of allocating.
    /// </summary>
    public static void Reserve(ulong capacity)
    {
        for (ulong n = 16; n <= capacity; n *= 2)
            Return(Rent((int)n), false);
    }
}
