/*
 * Renderer contract: Render receives a viewport, a series list and a style; Invalidate takes no
 * arguments.
 */
using System.Collections.Generic;
using Tallatro.Charting.Core;

namespace Tallatro.Charting.Abstractions;

public interface IChartRenderer
{
    void Invalidate();
    void Render(IViewPort viewPort, IReadOnlyList<ISeries> series, ChartStyle style);
}
