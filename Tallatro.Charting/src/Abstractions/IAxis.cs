/*
 * Declares an axis contract with an adjustable Min/Max range and value formatting.
 */
namespace Tallatro.Charting.Abstractions;

public interface IAxis
{
    double Min { get; set; }
    double Max { get; set; }

    string Format(double value);
}
