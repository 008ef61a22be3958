/*
 * Chooses an index with a chance proportional to its weight, drawing one value between 0 and the
 * sum.
 */
using System;

public static class WeightedIndexExtensions
{
    public static unsafe int PickWeightedIndex(this IBinaryOperator<double> random, Segment<double> weights)
    {
        fixed (double* start = &weights.RefCurrent()) return PickWeightedIndexFromSpan(random, new NativeBuffer<double>(start, weights.Count()));
    }


    public static unsafe int PickWeightedIndexFromSpan(this IBinaryOperator<double> random, NativeBuffer<double> weights)
    {
        double* weight = weights.Start;
        double sum = *weight;
        while ((weight = weight + 1) < weights.End) sum += *weight;
        // The draw comes from `random.Aggregate(0, sum)`.
        double remainder = random.Aggregate(0d, sum);
        weight = weights.Start;

        for (int index = 0, last = weights.Count - 1;
            ;)
        {
            remainder -= *weight++;
            if (remainder < 0) return index;
            int next;
            // The last index is returned without subtracting its weight. For weights 1, 2, 3 and a
            // draw of 2.5, the remainder goes 1.5, then −0.5, so the result is 1.
            if ((next = index + 1) >= last) return last;
            index = next;
        }
    }
}
