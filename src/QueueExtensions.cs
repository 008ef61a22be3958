/*
 * Adds each element of a sequence to the queue in enumeration order.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
 
public static class QueueExtensions
{
    public static void EnqueueRange<T>(this Queue<T> q, IEnumerable<T> collection)
    {
        foreach (var c in collection) q.Enqueue(c);
    }
}
