/*
 * Inlined numeric helpers: min and max for several primitive types, logarithm in any base, and
 * integer division with remainder or rounding. It also has pointer scans that return the index of
 * the first smallest or largest element. The Segment overloads pin the segment's storage and pass
 * a NativeBuffer over its elements to the buffer overloads, which walk from Start to End.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
 
public static class MathExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double LogBase(double @base, double number) => Math.Log(number) / Math.Log(@base);
 
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Abs(double number) => number > 0 ? number : -number;
 
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Min(int left, int right) => left < right ? left : right;
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint Min(uint left, uint right) => left < right ? left : right;
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long Min(long left, long right) => left < right ? left : right;
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Min(float left, float right) => left < right ? left : right;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Min(double left, double right) => left < right ? left : right;
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte Min(byte left, byte right) => left < right ? left : right;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Max(double left, double right) => left > right ? left : right;
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Max(float left, float right) => left > right ? left : right;
        
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Max(int left, int right) => left > right ? left : right;
        
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long Max(long left, long right) => left > right ? left : right;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint Max(uint left, uint right) => left > right ? left : right;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte Max(byte left, byte right) => left > right ? left : right;
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort Max(ushort left, ushort right) => left > right ? left : right;
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte Max(sbyte left, sbyte right) => left > right ? left : right;
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong DivRem(ulong left, ulong right, out ulong mod)
    {
        // Integer division throws DivideByZeroException when right is 0; the remainder is rebuilt
        // from the quotient.
        var quot = left / right;
        mod = left - (right * quot);
        return quot;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int DivRem(int left, int right, out int mod)
    {
        // Division truncates toward zero, so the remainder takes left's sign: -7 by 2 gives
        // quotient -3 and mod -7 - (2 * -3) = -1.
        var div = left/right;
        mod = left - (right*div);
        return div;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint DivideRounded(uint left, uint right)
    {
        // Rounds to nearest with exact halves going down: 7 by 2 gives quot 3 and mod 1, and 1 <=
        // 1 keeps 3; 8 by 3 gives quot 2 and mod 2, and 2 <= 1 fails, so 3 is returned.
        var quot = left / right;
        var mod = left - quot * right;
        // mod <= right - mod is mod * 2 <= right without doubling, which could overflow.
        if (mod <= right - mod) return quot;
        return quot + 1;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong DivideRounded(ulong left, ulong right)
    {
        // Same rounding as the uint overload; right - mod cannot underflow because mod is below
        // right.
        var quot = left / right;
        var mod = left - (quot * right);
        if (mod <= right - mod) return quot;
        return quot + 1;
    }
    
    /// <returns>Index of first of the smallest elements in the input argument (minimum), 0 if the array is empty. </returns>
    public static unsafe int IndexOfMin(int[] a)
    {
        if (a.Length == 0) return 0;
        // Walks raw addresses held as long values; ptr keeps the address of the current minimum
        // and starts at the first element.
        fixed (int* start = a)
        {
            int min = *start;
            var cursor = (long)start;
            var end = cursor + (long)a.Length * sizeof(int);
            var ptr = cursor;
            cursor += sizeof(int);
            while (cursor < end)
            {
                var value = *(int*)cursor;
                // Strict less-than keeps the earliest position among equal minima.
                if (value < min)       
                {                     
                    ptr = cursor;
                    min = value;
                }
                cursor += sizeof(int);
            }
            
            // The byte offset shifted right by 2 is divided by sizeof(int), which is 4, so an
            // offset of 12 bytes is index 3.
            return (int)((ptr - (long)start) >> 2);
        }
    }
    
    /// <returns>Index of first of the largest elements in the input argument (maximum). </returns>
    public static unsafe int IndexOfMax(in Segment<float> a)
    {
        // Pins the segment's current element and wraps Count() elements from there, so the index
        // is relative to that element.
        fixed (float* start = &a.RefCurrent())
        {
            var b = new NativeBuffer<float>(start, a.Count());
            return IndexOfMax(in b);
        }
    }
    
    public static unsafe int IndexOfMax(in NativeBuffer<float> b)
    {
        var ptr = b.Start;
        var best = ptr;
        // The first element is read before End is checked, so the buffer must hold at least one
        // element.
        var max = *ptr;
        while (++ptr < b.End)
        {
            var d = *ptr;
            // The negated test skips NaN values; if the first element is NaN no later value
            // exceeds it, and index 0 is returned.
            if (!(d > max)) continue;
            max = d;
            best = ptr;
        }
        // Pointer subtraction counts elements, not bytes.
        return (int)(best - b.Start);
    }

    public static unsafe int IndexOfMax(in Segment<double> a)
    {
        fixed (double* start = &a.RefCurrent())
        {
            var b = new NativeBuffer<double>(start, a.Count());
            return IndexOfMax(in b);
        }
    }
    
    public static unsafe int IndexOfMax(in NativeBuffer<double> b)
    {
        var ptr = b.Start;
        var best = ptr;
        var max = *ptr;
        while (++ptr < b.End)
        {
            var d = *ptr;
            if (!(d > max)) continue;
            max = d;
            best = ptr;
        }
        return (int)(best - b.Start);
    }
    
    public static unsafe int IndexOfMin(in NativeBuffer<uint> b)
    {
        var ptr = b.Start;
        var best = ptr;
        var min = *ptr;
        while (++ptr < b.End)
        {
            var d = *ptr;
            // Skipping values >= min keeps the first of equal minima; as with the other buffer
            // scans, the first element is read before End is checked.
            if (d >= min) continue;
            min = d;
            best = ptr;
        }
        return (int)(best - b.Start);
    }
}
