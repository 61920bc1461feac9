/*
 * Contract exposing a single SourceKey string; it does not itself extend ISeries.
 */
using Tallatro.Charting.Abstractions;

namespace Tallatro.Charting.Indicators;

public interface ISignalSeries
{
    string SourceKey { get; }
}
