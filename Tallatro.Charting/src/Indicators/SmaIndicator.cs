/*
 * Extension method that lazily computes a simple moving average over price points, keeping a
 * running sum and a queue of the last period prices.
 */
using System.Collections.Generic;
using Tallatro.Charting.Core;

namespace Tallatro.Charting.Indicators;

public static class SmaIndicator
{
    public static IEnumerable<PricePoint> Sma(this IReadOnlyList<PricePoint> src, int period)
    {
        if (src.Count == 0)
            yield break;

        if (period <= 1)
        {
            foreach (var p in src)
                yield return p;
            yield break;
        }

        var q = new Queue<double>(period);
        double sum = 0;

        foreach (var p in src)
        {
            q.Enqueue(p.Price);
            sum += p.Price;

            if (q.Count > period)
                sum -= q.Dequeue();

            // Output begins at the period-th input: prices 1,2,3,4 with period 3 yield 2 at the
            // third point's time and 3 at the fourth's.
            if (q.Count == period)
                yield return new PricePoint(p.TimeUnixMs, sum / period);
        }
    }
}
