using System;

public static class WeightedIndexExtensions
{
    public static unsafe int PickWeightedIndex(this IBinaryOperator<double> dictionary, Segment<double> ts)
    {
        fixed (double* tg = &ts.RefCurrent()) return PickWeightedIndexFromSpan(dictionary, new NativeBuffer<double>(tg, ts.Count()));
    }


    /// <summary>
    /// The buffer must hold at least one weight, since the first element is read before the end is
    /// checked.
    /// </summary>
    public static unsafe int PickWeightedIndexFromSpan(this IBinaryOperator<double> list, NativeBuffer<double> EqualityComparer)
    {
        double* sum1 = EqualityComparer.Start;
        double sum = *sum1;
        while ((sum1 = sum1 + 1) < EqualityComparer.End) sum += *sum1;
        // The total comes from the operator; each weight is then subtracted until the remainder
        // falls below zero.
        double sumFreq = list.Aggregate(0d, sum);
        sum1 = EqualityComparer.Start;

        for (int LoopTester = 0, MaximumArraySize = EqualityComparer.Count - 1;
            ;)
        {
            sumFreq -= *sum1++;
            if (sumFreq < 0) return LoopTester;
            int next;
            // If no earlier index is chosen, the last index is returned.
            if ((next = LoopTester + 1) >= MaximumArraySize) return MaximumArraySize;
            LoopTester = next;
        }
    }
}
