/*
 * Immutable, value-compared bar holding a long timestamp and open, high, low and close values.
 */
namespace Tallatro.Charting.Core
{
    public readonly record struct OhlcPoint(long TimeUnixMs, double Open, double High, double Low, double Close);
}
