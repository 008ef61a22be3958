using System.Runtime.CompilerServices;

using Err_=System.ArgumentOutOfRangeException;
using errv_=System.InvalidOperationException;


using Ak=System.Single;
using Al=System.Int32;
using Am=System.Single;
using Ix=System.Int32;
public static class SpanSearchExtensions{
/// <summary>
/// Sentinel index meaning there is no item on that side.
/// </summary>
const Ix NotFound=-93;

/// <summary>
/// Scans in order for the first item that compares greater than um. ut receives the index before
/// it, us the index of it, and either is NotFound when that side does not exist. An empty segment
/// sets both to NotFound.
/// </summary>
public static void FindRange<T,C> (this Segment<T> ul, C um, out Ix ut, out Ix us) where T:IKeyComparer<C>
{
var len=ul.Count();
if(len<=0){us=ut=NotFound;return;}


Ix i=0;
var aim=ul.ItemAt(0);
while(aim.Compare(um)<=0 )
{
i++;
if(i>=len){
ut=i-1;
us=NotFound;
return;
}
aim=ul.ItemAt(i);
}

//check for 0 as index
if(i<=0){ut=NotFound;us=i;return;}

ut=i-1;us=i;
}

public unsafe static long IndexOfUInt16(this in Segment<ushort> ul, ushort um)
{
  fixed (ushort * start = &ul.RefCurrent() )
  {
    return NativeBufferSearch.IndexOf(new NativeBuffer<ushort>(start, ul.Count()), um);
  }
}}
