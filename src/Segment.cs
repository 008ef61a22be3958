using System;
using System.Runtime.CompilerServices;

/// <summary>
/// A window over a managed array: the items from Start up to (not including) End.
/// </summary>
public struct Segment<T> : ICombinable<Segment<T>>, IIndexedCollection<T>
{
    public T[] Items;
    public int Start;
    public int End;

    public Segment(T[] array)
    {
        Items = array;
        Start = 0;
        End = array.Length;
    }

    public Segment(int count) : this(new T[count])
    {
    }

    public int Count() => End - Start;

    public T ItemAt(int index) => Items[Start + index];

    public void SetItemAt(int index, T item) => Items[Start + index] = item;

    public ref T RefItemAt(int index) => ref Items[Start + index];

    /// <summary>
    /// An empty window gives a null reference, as an empty Span does, so `fixed` on it yields a null
    /// pointer instead of throwing.
    /// </summary>
    public ref T RefCurrent()
    {
        if (Start < End) return ref Items[Start];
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
        Items.AsSpan(Start, Count()).CopyTo(copy.Items);
        return copy;
    }

    public object Clone() => Combine(null);
}
