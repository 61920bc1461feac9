/*
 * Mutable data-space rectangle: Zoom divides width and height by the factor and recentres on the
 * anchor, and Pan shifts both bounds of each axis by one offset.
 */
using Tallatro.Charting.Abstractions;

namespace Tallatro.Charting.Core;

public sealed class ViewPort : IViewPort
{
    public double XMin { get; set; }
    public double XMax { get; set; }
    public double YMin { get; set; }
    public double YMax { get; set; }

    public void Zoom(double factor, double anchorX, double anchorY)
    {
        // Example: X 0..100, factor 2 and anchorX 30 give width 50 and X 5..55, so the anchor
        // becomes the new centre.
        var width  = (XMax - XMin) / factor;
        var height = (YMax - YMin) / factor;

        XMin = anchorX - width * 0.5;
        XMax = anchorX + width * 0.5;
        YMin = anchorY - height * 0.5;
        YMax = anchorY + height * 0.5;
    }

    public void Pan(double dx, double dy)
    {
        XMin += dx; XMax += dx;
        YMin += dy; YMax += dy;
    }
}
