/*
 * A sorted dictionary that also offers lookup by position and enumeration over its keys only.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class OrderedMap<TKey, TValue> : SortedDictionary<TKey, TValue>, IEnumerable<TKey> where TKey : IComparable<TKey>
{
    public TKey KeyAt(int Index)
    {
        // Walks the entries from the start each time. For keys a, b, c and Index 1, the loop stops
        // on b.
        var enumerator = base.GetEnumerator();
        while (enumerator.MoveNext() && Index-- != 0);
        return enumerator.Current.Key;
    }

    public TValue ValueAt(int Index)
    {
        {
            var enumerator = base.GetEnumerator();
            while (enumerator.MoveNext() && Index-- != 0);
            return enumerator.Current.Value;
        }
    }

    /// <summary>
    /// An existing value is kept; only a missing key gets the default value.
    /// </summary>
    public void EnsureKey(TKey Key) {if (!ContainsKey(Key)) this[Key] = default(TValue);}

    /// <summary>
    /// Hides the pair enumerator, so `foreach` yields sorted keys.
    /// </summary>
    public new IEnumerator<TKey> GetEnumerator() => Keys.GetEnumerator();
}
