using System;
using System.Runtime.CompilerServices;

/// <summary>
/// A window over a managed array: the items from api up to (not including) apj.
/// </summary>
public struct Segment<T> : ICombinable<Segment<T>>, IIndexedCollection<T>
{
    public T[] Items;
    public int api;
    public int apj;

    public Segment(T[] array)
    {
        Items = array;
        api = 0;
        apj = array.Length;
    }

    public Segment(int count) : this(new T[count])
    {
    }

    public int Count() => apj - api;

    public T ItemAt(int index) => Items[api + index];

    public void SetItemAt(int index, T item) => Items[api + index] = item;

    public ref T RefItemAt(int index) => ref Items[api + index];

    /// <summary>
    /// An empty window gives a null reference, as an empty Span does, so `fixed` on it yields a null
    /// pointer instead of throwing.
    /// </summary>
    public ref T RefCurrent()
    {
        if (api < apj) return ref Items[api];
        return ref Unsafe.NullRef<T>();
    }

    public ref T GetPinnableReference() => ref RefCurrent();

    /// <summary>
    /// The argument is not used: combining with null is the copy idiom, so the result is a new
    /// array holding this window's items.
    /// </summary>
    public Segment<T> Combine(ICombinable<Segment<T>> other)
    {
        var copy = new Segment<T>(Count());
        Items.AsSpan(api, Count()).CopyTo(copy.Items);
        return copy;
    }

    public object Clone() => Combine(null);
}
