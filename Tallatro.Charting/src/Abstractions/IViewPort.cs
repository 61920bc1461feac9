/*
 * Declares a data rectangle bounded by X/Y minimum and maximum, changed by zooming around an
 * anchor or panning by offsets.
 */
namespace Tallatro.Charting.Abstractions;

public interface IViewPort
{
    double XMin { get; set; }
    double XMax { get; set; }
    double YMin { get; set; }
    double YMax { get; set; }

    void Zoom(double factor, double anchorX, double anchorY);
    void Pan(double dx, double dy);
}
