using System;

/// <summary>
/// A growable list whose items are those of Window; the array behind it may be longer than the
/// list.
/// </summary>
public class CallbackList<T>
{
    public Segment<T> Window;

    public int Count() => Window.Count();

    public T ItemAt(int index) => Window.ItemAt(index);

    public void SetItemAt(int index, T item) => Window.SetItemAt(index, item);

    public void Append(T item)
    {
        Grow(1);
        Window.SetItemAt(Window.Count() - 1, item);
    }

    /// <summary>
    /// Grows the list by n items.
    /// </summary>
    public void Grow(int n) => EnsureLength(Window.Count() + n);

    /// <summary>
    /// Makes the list at least length items long; it never shrinks. When the array is too short
    /// the items move to a new array of twice the length, so repeated growth copies rarely.
    /// </summary>
    public void EnsureLength(int length)
    {
        if (length <= Window.Count()) return;
        if (Window.Items == null || Window.Start + length > Window.Items.Length)
        {
            var items = new T[length * 2];
            Window.Items.AsSpan(Window.Start, Window.Count()).CopyTo(items);
            Window = new Segment<T>(items);
        }
        Window.End = Window.Start + length;
    }

    /// <summary>
    /// The list becomes the given items; the array is used, not copied.
    /// </summary>
    public void SetContents(ListContents value) => Window = new Segment<T>((T[])value.Items);
}
