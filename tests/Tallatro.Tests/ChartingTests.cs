/*
 * Checks the charting helpers: the simple moving average over price points, zooming and panning a
 * view port, and draining a realtime buffer in arrival order.
 */
using Tallatro.Charting.Core;
using Tallatro.Charting.Indicators;
using Tallatro.Charting.Realtime;
using Xunit;

namespace Tallatro.Tests;

public class ChartingTests
{
    private static readonly PricePoint[] Prices = [new(1000, 1), new(2000, 2), new(3000, 3), new(4000, 4)];

    [Fact]
    public void Sma_AveragesEachWindow_AtTimeOfItsLastPoint()
    {
        var sma = Prices.Sma(3).ToList();

        // Window 1,2,3 averages to 2 and is stamped 3000, and window 2,3,4 gives 3 at 4000; a
        // period of 5 over four points yields nothing.
        Assert.Equal([new PricePoint(3000, 2), new PricePoint(4000, 3)], sma);
        Assert.Empty(Prices.Sma(5));
    }

    [Fact]
    public void Sma_PeriodOneOrLess_ReturnsInput()
    {
        Assert.Equal(Prices, Prices.Sma(1));
        Assert.Equal(Prices, Prices.Sma(0));
    }

    [Fact]
    public void ViewPort_ZoomsAboutAnchor_PanKeepsSpan()
    {
        var view = new ViewPort { XMin = 0, XMax = 100, YMin = 0, YMax = 50 };

        view.Zoom(2, 30, 20);
        // Factor 2 halves each span and centres it on (30, 20): x width 100 becomes 50 around 30,
        // so 5..55, and y height 50 becomes 25 around 20, so 7.5..32.5.
        Assert.Equal((5d, 55d, 7.5, 32.5), (view.XMin, view.XMax, view.YMin, view.YMax));

        view.Pan(10, -5);
        // Pan adds the offsets to both edges, so the spans stay 50 and 25.
        Assert.Equal((15d, 65d, 2.5, 27.5), (view.XMin, view.XMax, view.YMin, view.YMax));
    }

    [Fact]
    public void RealtimeBuffer_DrainsInArrivalOrder()
    {
        var buffer = new RealtimeSeriesBuffer<int>();
        buffer.Append(1);
        buffer.AppendRange([2, 3]);
        buffer.Append(4);

        var drained = new List<int>();
        while (buffer.TryDequeue(out var item)) drained.Add(item);

        Assert.Equal([1, 2, 3, 4], drained);
    }
}
