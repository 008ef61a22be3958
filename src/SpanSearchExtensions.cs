using System.Runtime.CompilerServices;


public static class SpanSearchExtensions{
/// <summary>
/// Sentinel index meaning there is no item on that side.
/// </summary>
const int NotFound=-93;

/// <summary>
/// Scans in order for the first item that compares greater than key. before receives the index before
/// it, after the index of it, and either is NotFound when that side does not exist. An empty segment
/// sets both to NotFound.
/// </summary>
public static void FindRange<T,TKey> (this Segment<T> segment, TKey key, out int before, out int after) where T:IKeyComparer<TKey>
{
var len=segment.Count();
if(len<=0){after=before=NotFound;return;}


int i=0;
var item=segment.ItemAt(0);
while(item.Compare(key)<=0 )
{
i++;
if(i>=len){
before=i-1;
after=NotFound;
return;
}
item=segment.ItemAt(i);
}

//check for 0 as index
if(i<=0){before=NotFound;after=i;return;}

before=i-1;after=i;
}

public unsafe static long IndexOfUInt16(this in Segment<ushort> segment, ushort value)
{
  fixed (ushort * start = &segment.RefCurrent() )
  {
    return NativeBufferSearch.IndexOf(new NativeBuffer<ushort>(start, segment.Count()), value);
  }
}}
