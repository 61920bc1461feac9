/*
 * Immutable timestamp and price pair that also exposes X and Y views.
 */
namespace Tallatro.Charting.Core
{
    public readonly record struct PricePoint(long TimeUnixMs, double Price)
    {
        /// <summary>
        /// The long converts implicitly to double, so magnitudes above 2^53 lose precision.
        /// </summary>
        public double X => TimeUnixMs;
        public double Y => Price;
    }
}
