/*
 * Extension methods over ICollection for bulk adding, ordering keys by their values, cloning
 * items, pairwise content comparison and copying to an array. Most of them size their output from
 * Count first and then walk the collection's enumerator, so they rely on Count matching what the
 * enumerator yields.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;


public static class CollectionExtensions{
#region mutators
	
	/// <summary>
	/// Consumes the enumerator from its current position and does not reset or dispose it.
	/// </summary>
	public static void AddRange<T> (this ICollection<T> collection, IEnumerator<T> items)
	{
	while(items.MoveNext())
	{
	collection.Add(items.Current);
	}
	}
	/// <summary>
	/// Wraps each pair as a SortableEntry keyed by its value, sorts the entries, then reads the
	/// keys back. For example, {a:3, b:1, c:2} gives [b, c, a]. Array.Sort is not stable, so keys
	/// with equal values may come out in either order.
	/// </summary>
	public static TKey[]  ToKeysSortedByValue<TKey,TValue>(this ICollection<KeyValuePair<TKey,TValue>> collection)where TValue:System.IComparable
	{
	var len=collection.Count;
	var entries=new SortableEntry<TValue,TKey>[len];
	int i=0;

	{
	var enumerator=collection.GetEnumerator();
	i=-1;
	// Reads exactly Count items, and the result of MoveNext is not checked.
	while((++i)<len)
	{
	enumerator.MoveNext();
	var entry=enumerator.Current;
	entries[i]=new SortableEntry<TValue,TKey>(entry.Value,entry.Key);
	
	}}
	
	System.Array.Sort(entries);
	
	var ret=new TKey[len];
	i=-1;
	while((++i<len))
	{
	ret[i]=entries[i].Value;
	}
	
	return ret;
	}
	
	public static void AddRange<T> (this ICollection<T> collection, IEnumerable<T> items)
	{
	AddRange((collection),items.GetEnumerator());
	}
	#endregion
	
	
	/// <summary>
	/// Only SortKey takes part in CompareTo, so Array.Sort orders entries by value and the stored
	/// key never affects the order.
	/// </summary>
	private struct SortableEntry<TSortKey,TValue>:System.IComparable<SortableEntry<TSortKey,TValue>>  where TSortKey:System.IComparable
	{
	public readonly TSortKey SortKey;
	public readonly TValue Value;
	
	public SortableEntry(TSortKey sortKey,TValue value)
	{
	SortKey=(sortKey);
	Value=(value);
	}
	
	#region interfaces
	public int CompareTo(SortableEntry<TSortKey,TValue> other)
	{
	return SortKey.CompareTo(other.SortKey);
	}
	#endregion
	}
	#region projector
	/// <summary>
	/// Fills an array of Count items with Combine(null) applied to each item, in enumeration order.
	/// </summary>
	public static T[]  CloneEach<T>(this ICollection<T> collection)where T:ICombinable<T>
	{
	var len=collection.Count;
	var ret=new T[len];
	int i=0;

	foreach(var item in collection)
	{
	ret[i++]= item.Combine(null);
	}
	return ret;
	}
	#endregion
	
	#region comparator
	
	/// <summary>
	/// Collections with different Counts return false without being enumerated.
	/// </summary>
	public static bool ContentEquals<T>(this ICollection<T> collection, ICollection<T> other) 
	{
	var len=collection.Count;
	if(other.Count!=len)return false;

	var enumerator=collection.GetEnumerator();
	var otherEnumerator=other.GetEnumerator();

	// Compares items pairwise in enumeration order, so for unordered collections the result
	// follows their enumeration order; a null item in collection throws.
	while((len--)>0)
	{
	enumerator.MoveNext();
	otherEnumerator.MoveNext();
	if(!enumerator.Current.Equals(otherEnumerator.Current))return false;
	}
	return true;
	}
	
	#endregion
	
	#region copy items into array
	public static T[] ToArray<T>(this ICollection<T> collection)
	{
	var len=collection.Count;
	var ret=new T[len];
	// Relies on the collection's own CopyTo to fill an array of exactly Count items.
	collection.CopyTo(ret, 0);
	
	return ret;
	}
	#endregion
}
