/*
 * Style settings fixed after initialization: stroke width defaults to 1.5 and antialiasing to on.
 */
namespace Tallatro.Charting.Core;

public sealed class ChartStyle
{
    public double StrokeWidth { get; init; } = 1.5;
    public bool Antialias { get; init; } = true;
}
