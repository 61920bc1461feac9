/*
 * Candle series: a SeriesBase holding OhlcPoint values whose Type is always Candle.
 */
using Tallatro.Charting.Abstractions;

namespace Tallatro.Charting.Core;

public sealed class CandleSeries : SeriesBase<OhlcPoint>
{
    public CandleSeries(string key) : base(key) { }

    public override SeriesType Type => SeriesType.Candle;
}
