using System;
using System.Collections;
using System.Collections.Generic;

public sealed class OrderedMap<T0, T1> : SortedDictionary<T0, T1>, IEnumerable<T0> where T0 : IComparable<T0>
{
    /// <summary>
    /// Walks the sorted keys, taking O(n) per call; an index past the end yields the last entry, or
    /// the default on an empty map.
    /// </summary>
    public T0 KeyAt(int Index)
    {
        var enumerator = base.GetEnumerator();
        while (enumerator.MoveNext() && Index-- != 0);
        return enumerator.Current.Key;
    }

    public T1 ValueAt(int Index)
    {
        {
            var enumerator = base.GetEnumerator();
            while (enumerator.MoveNext() && Index-- != 0);
            return enumerator.Current.Value;
        }
    }

    /// <summary>
    /// A missing key is added with the default value; an existing value is kept.
    /// </summary>
    public void EnsureKey(T0 Key) {if (!ContainsKey(Key)) this[Key] = default(T1);}

    public new IEnumerator<T0> GetEnumerator() => (IEnumerator<T0>) Keys.GetEnumerator();
}
