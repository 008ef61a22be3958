/*
 * Caches per type T its managed size, a long copy and marshalled size.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public static class TypeSize<T>
{
    public static readonly int Size = Unsafe.SizeOf<T>();
    public static readonly long SizeLong = Size;
    public static readonly int MarshalSize = Marshal.SizeOf<T>();
}
