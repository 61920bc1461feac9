using System.Collections.Generic;

namespace Tallatro.Charting.Abstractions;

public enum SeriesType { Line, Candle, Signal }

/// <summary>
/// Abstract chart series: a collection of points, with a type and a key.
/// </summary>
public interface ISeries
{
    /// <summary>
    /// Identifies the series, for example as a source key for signals.
    /// </summary>
    string Key { get; }
    SeriesType Type { get; }
    IReadOnlyList<object> Points { get; }
    bool IsVisible { get; set; }
}
