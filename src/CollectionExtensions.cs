using System.Runtime.CompilerServices;
using System.Collections.Generic;


public static class CollectionExtensions{
#region p3 T4 mutators
	
	public static void AddRange<_T> (this ICollection<_T> collection, IEnumerator<_T> items)
	{
	while(items.MoveNext())
	{
	collection.Add(items.Current);
	}
	}
	public static Ka[]  ToKeysSortedByValue<Ka,Va>(this ICollection<KeyValuePair<Ka,Va>> collection)where Va:System.IComparable
	{
	// Pairs each value with its key and sorts by value, so keys come out ordered by their values;
	// the order of equal values is not kept stable.
	var len=collection.Count;
	var n0=new SortableEntry<Va,Ka>[len];
	int i=0;

	{
	var x=collection.GetEnumerator();
	i=-1;
	// Reads exactly Count entries, relying on the enumerator to yield that many.
	while((++i)<len)
	{
	x.MoveNext();
	var cer=x.Current;
	n0[i]=new SortableEntry<Va,Ka>(cer.Value,cer.Key);
	
	}}
	
	System.Array.Sort(n0);
	
	var ret=new Ka[len];
	i=-1;
	while((++i<len))
	{
	ret[i]=n0[i].Value;
	}
	
	return ret;
	}
	
	public static void AddRange<_T> (this ICollection<_T> collection, IEnumerable<_T> items)
	{
	AddRange((collection),items.GetEnumerator());
	}
	#endregion
	
	
	private struct SortableEntry<T0,T1>:System.IComparable<SortableEntry<T0,T1>>  where T0:System.IComparable
	{
	public readonly T0 SortKey;
	public readonly T1 Value;
	
	public SortableEntry(T0 sortKey,T1 value)
	{
	SortKey=(sortKey);
	Value=(value);
	}
	
	#region p3 cinterfaces
	public int CompareTo(SortableEntry<T0,T1> am)
	{
	var x=SortKey;
	return x.CompareTo(am.SortKey);
	}
	#endregion
	}
	#region m<o> projector
	/// <summary>
	/// Fills the array by enumeration; the collection's Count must match what it yields.
	/// </summary>
	public static _T[]  CloneEach<_T>(this ICollection<_T> ul)where _T:ICombinable<_T>
	{
	var len=ul.Count;
	var ret=new _T[len];
	int i=0;

	foreach(var item in ul)
	{
	ret[i++]= item.Combine(null);
	}
	return ret;
	}
	#endregion
	
	#region comparator
	
	public static bool ContentEquals<_t>(this ICollection<_t> ul, ICollection<_t> um) 
	{
	var len=ul.Count;
	if(um.Count!=len)return false;

	var e0=ul.GetEnumerator();
	var e1=um.GetEnumerator();

	// Compares items pairwise in enumeration order, so for unordered collections the result
	// follows their enumeration order; a null item in ul throws.
	while((len--)>0)
	{
	e0.MoveNext();
	e1.MoveNext();
	if(!e0.Current.Equals(e1.Current))return false;
	}
	return true;
	}
	
	#endregion
	
	#region p3 copy items into aray segment
	public static _T[] ToArray<_T>(this ICollection<_T> ul)
	{
	var len=ul.Count;
	var ret=new _T[len];
	ul.CopyTo(ret, 0);
	
	return ret;
	}
	#endregion
}
