/*
 * Immutable pair of double coordinates that compares by value.
 */
namespace Tallatro.Charting.Core
{
    public readonly record struct DataPoint(double X, double Y);
}
