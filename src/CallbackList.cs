using System;

/// <summary>
/// A growable list whose items are the window bgz; the array behind it may be longer than the
/// list.
/// </summary>
public class CallbackList<T>
{
    public Segment<T> bgz;

    public int Count() => bgz.Count();

    public T ItemAt(int index) => bgz.ItemAt(index);

    public void SetItemAt(int index, T item) => bgz.SetItemAt(index, item);

    public void Append(T item)
    {
        bha(1);
        bgz.SetItemAt(bgz.Count() - 1, item);
    }

    /// <summary>
    /// Grows the list by n items.
    /// </summary>
    public void bha(int n) => bhg(bgz.Count() + n);

    /// <summary>
    /// Makes the list at least length items long; it never shrinks. When the array is too short
    /// the items move to a new array of twice the length, so repeated growth copies rarely.
    /// </summary>
    public void bhg(int length)
    {
        if (length <= bgz.Count()) return;
        if (bgz.Items == null || bgz.Start + length > bgz.Items.Length)
        {
            var items = new T[length * 2];
            bgz.Items.AsSpan(bgz.Start, bgz.Count()).CopyTo(items);
            bgz = new Segment<T>(items);
        }
        bgz.End = bgz.Start + length;
    }

    /// <summary>
    /// The list becomes the given items; the array is used, not copied.
    /// </summary>
    public void bhj(x.y value) => bgz = new Segment<T>((T[])value.Items);
}
