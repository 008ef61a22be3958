/*
 * Extension helpers over ArraySegment that index, copy and compare through the segment's Offset
 * into its underlying Array. Concat and TransferTo build on that copy logic: Concat joins several
 * segments into one array, and TransferTo moves items between two segments and updates both by
 * ref.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;


public static class ArraySegmentExtensions
{
public static T[] ToArray<T>(this System.ArraySegment<T> this_)
{
var len=this_.Count;
T[] result = new T[len];
System.Array.Copy(
	this_.Array, 
	this_.Offset, 
	result, 0, len);
return(result);
}

/// <summary>
/// index is relative to Offset and is checked only against the underlying array's bounds, not
/// against Count.
/// </summary>
public static T GetItem<T>(this System.ArraySegment<T> this_, int index)
{
return (this_.Array[this_.Offset + index]);
}

public static void SetItem<T>(this System.ArraySegment<T> this_, int index, T value)
{
this_.Array[this_.Offset + index] = value;
}
    
    
public static bool ContentEquals<T>(this System.ArraySegment<T> this_, System.ArraySegment<T> other)
    where T : System.IEquatable<T>
{
    if (this_.Count != other.Count )
    {
        return false;
    }
    // Counts are equal here, so the spans are compared item by item through IEquatable.
    return this_.AsSpan().SequenceEqual(other);
}
    
    
    
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
public static void CopyTo<T>(this System.ArraySegment<T> this_, byte[] dest, int pos)
{
System.Array.Copy(this_.Array, this_.Offset, dest, pos, this_.Count);
}

/// <summary>
/// A Count equal to the array length implies Offset 0, so the segment spans the whole array.
/// </summary>
public static bool IsFullArray<T>(this System.ArraySegment<T> this_)
{
return (this_.Count == this_.Array.Length);}



/// <summary>
/// The method makes two passes over segments: the first sums the Counts to size the result, and the
/// second copies each segment at the running position. For example, segments of 3 and 2 bytes give
/// a 5-byte array, with the second segment copied at index 3.
/// </summary>
public static System.Byte[] Concat(IEnumerable<System.ArraySegment<System.Byte>> segments)
{
	int totalLength=0;
	foreach(var segment in segments){
		totalLength+=(segment.Count);
	}

	var result=new Byte[totalLength];
	
	int pos=0;
	foreach(var segment in segments){
		segment.CopyTo(result, pos);
		pos+=(segment.Count);
	}

return result;
}


/// <summary>
/// Copies min(src.Count, dest.Count) items and returns that count. For example, with src 10 and
/// dest 4, it copies 4 items, dest becomes empty, and src keeps its last 6 items starting at
/// Offset+4. An emptied segment gets offset 0 over the same array.
/// </summary>
public static int TransferTo<T>(ref System.ArraySegment<T> src, ref System.ArraySegment<T> dest)
{
	if(src.Count>dest.Count)
	{
		var copied=dest.Count;
		System.Array.Copy(src.Array,src.Offset , dest.Array,dest.Offset, copied);
		
		dest=new System.ArraySegment<T>(dest.Array,0,0);
		src=new System.ArraySegment<T>(src.Array,src.Offset+copied,src.Count-copied);
		
		return(copied);
	}
	else
	{
		var copied=src.Count;
		System.Array.Copy(src.Array,src.Offset , dest.Array,dest.Offset, copied);
		
		dest=new System.ArraySegment<T>(dest.Array,dest.Offset+copied,dest.Count-copied);
		src=new System.ArraySegment<T>(src.Array,0,0);
		
		return(copied);
	}
}
}
