using System;
using System.Collections;

/// <summary>
/// Helpers for the non-generic IEnumerable.
/// </summary>
public static class EnumerableExtensions
{
    public static bool ContainsValue(IEnumerable collection, object value)
    {
        foreach (var item in collection)
            if (Equals(item, value)) return true;
        return false;
    }

    /// <summary>
    /// Walks the items up to index; an index past the end throws ArgumentOutOfRangeException.
    /// </summary>
    public static object ElementAt(IEnumerable collection, int index)
    {
        foreach (var item in collection)
            if (index-- == 0) return item;
        throw new ArgumentOutOfRangeException(nameof(index));
    }
}
