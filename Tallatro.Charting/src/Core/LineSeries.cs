/*
 * Line series: a SeriesBase holding PricePoint values whose Type is always Line.
 */
using Tallatro.Charting.Abstractions;

namespace Tallatro.Charting.Core;

public sealed class LineSeries : SeriesBase<PricePoint>
{
    public LineSeries(string key) : base(key) { }

    public override SeriesType Type => SeriesType.Line;
}
