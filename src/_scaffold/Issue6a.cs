// THROWAWAY scaffold for issue 6a: replaced by the real code, then deleted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

public struct Segment<T>
{
	public int api;
	public int apj;
	public Segment(T[] array) { throw null; }
	public Segment(int count) { throw null; }
	public ref T RefCurrent() { throw null; }
	public ref T GetPinnableReference() { throw null; }
	public int Count() { throw null; }
	public T ItemAt(int index) { throw null; }
	public Segment<T> Combine(ICombinable<Segment<T>> other) { throw null; }
}

public class CallbackList<T>
{
	public Segment<T> bgz;
	public int Count() { throw null; }
	public T ItemAt(int index) { throw null; }
	public void SetItemAt(int index, T item) { throw null; }
	public void Append(T item) { throw null; }
	public void bha(int n) { throw null; }
	public void bhg(int length) { throw null; }
	public void bhj(x.y value) { throw null; }
}

public static class ArrayPool<T>
{
	public static T[] Rent(int minLength) { throw null; }
	public static void Return(T[] array, bool clear) { throw null; }
	public static void Reserve(ulong capacity) { throw null; }
}

public static class MemoryUtil
{
	public static unsafe void Copy(void* source, void* destination, int byteCount) { throw null; }
}

public class ItemCollection<T> : IEnumerable<T>
{
	public void Add(T item) { throw null; }
	public IEnumerator<T> GetEnumerator() { throw null; }
	IEnumerator IEnumerable.GetEnumerator() { throw null; }
}

[AttributeUsage(AttributeTargets.GenericParameter)]
public sealed class bgAttribute : Attribute { }

namespace x { public sealed class y { } }

public static class er
{
	public static long ano(NativeBuffer<ushort> buffer, ushort value) { throw null; }
}

public static class EnumerableExtensions
{
	public static bool ContainsValue(IEnumerable collection, object value) { throw null; }
	public static object ElementAt(IEnumerable collection, int index) { throw null; }
}

public static class GeometryHelpers
{
	public static double wx(Point a, Point b) { throw null; }
}

public unsafe partial struct NativeBuffer<T>
{
	public NativeBuffer(T* start, int count) { throw null; }
	int IIndexedCollection<T>.Count() { throw null; }
	public T ItemAt(int index) { throw null; }
	public void SetItemAt(int index, T item) { throw null; }
	public ref T RefItemAt(int index) { throw null; }
	public ref T RefCurrent() { throw null; }
	public readonly long LongCount() { throw null; }
}

public unsafe partial struct NativeBuffer<T>
{
	public partial struct NativeBufferEnumerator
	{
		public void Close() { throw null; }
		bool IDisposableCursor.TryAdvance() { throw null; }
	}
}
