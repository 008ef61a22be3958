/// <summary>
/// A generic empty array.
/// </summary>
public static class EmptyArrays<T>
{
    /// <summary>
    /// One shared zero-length array per element type; callers get the same instance, so they can
    /// return it without allocating.
    /// </summary>
    public static readonly T[] Empty = new T[0];
}
