/*
 * WPF control that draws chart series on a SkiaSharp surface. OnPaint handles a paint-surface
 * event: it clears the canvas, draws gray axes inside a 40-pixel left and 20-pixel bottom margin,
 * then draws each visible series according to its Type, skipping other types. Every point passes
 * through Map, which turns data coordinates into pixels from the shared View bounds, so changing
 * View or Series and repainting changes the picture.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using Tallatro.Charting.Abstractions;
using Tallatro.Charting.Core;

namespace Tallatro.Charting.Rendering.Skia;

public partial class SkiaChartView : UserControl
{
    public ObservableCollection<ISeries> Series { get; } = new();
    /// <summary>
    /// Starts at 0..100 on both axes; Map divides by each range, so XMax must differ from XMin and
    /// YMax from YMin.
    /// </summary>
    public ViewPort View { get; } = new() { XMin = 0, XMax = 100, YMin = 0, YMax = 100 };

    public SkiaChartView()
    {
        InitializeComponent();
    }

    private void OnPaint(object? sender, SKPaintSurfaceEventArgs e)
    {
        var canvas = e.Surface.Canvas;
        canvas.Clear(SKColors.Transparent);

        using var axisPaint = new SKPaint { Color = SKColors.Gray, IsAntialias = true, StrokeWidth = 1 };

        // Simple X/Y axes bottom-left
        canvas.DrawLine(40, e.Info.Height - 20, e.Info.Width, e.Info.Height - 20, axisPaint);
        canvas.DrawLine(40, 0, 40, e.Info.Height - 20, axisPaint);

        foreach (var s in Series)
        {
            if (!s.IsVisible) continue;

            switch (s.Type)
            {
                case SeriesType.Line:
                    // Type must match the concrete class: a Line-typed series that is not a
                    // LineSeries makes this cast throw.
                    DrawLineSeries(canvas, e.Info, (LineSeries)s);
                    break;
                case SeriesType.Candle:
                    DrawCandleSeries(canvas, e.Info, (CandleSeries)s);
                    break;
            }
        }
    }

    /// <summary>
    /// The plot area starts 40 px from the left and 20 px above the bottom, with 10 px spare at
    /// right and top, and Y is flipped. Example: a 500x300 surface with View 0..100 maps (50,50) to
    /// X 40+0.5*450=265 and Y 280-0.5*270=145.
    /// </summary>
    private SKPoint Map(SKImageInfo info, double x, double y)
    {
        // Map data space to pixel space (very simple linear mapping)
        float left = 40f, bottom = info.Height - 20;
        float width = info.Width - left - 10;
        float height = bottom - 10;

        float nx = (float)((x - View.XMin) / (View.XMax - View.XMin));
        float ny = (float)((y - View.YMin) / (View.YMax - View.YMin));

        return new SKPoint(left + nx * width, bottom - ny * height);
    }

    private void DrawLineSeries(SKCanvas canvas, SKImageInfo info, LineSeries series)
    {
        using var paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 1.5f, IsAntialias = true };

        using var path = new SKPath();
        var pts = series.TypedPoints;
        // An empty series draws nothing; otherwise the path joins points in list order, not sorted
        // by X.
        if (pts.Count == 0) return;

        var first = Map(info, pts[0].X, pts[0].Y);
        path.MoveTo(first);

        for (int i = 1; i < pts.Count; i++)
        {
            var mp = Map(info, pts[i].X, pts[i].Y);
            path.LineTo(mp);
        }

        canvas.DrawPath(path, paint);
    }

    private void DrawCandleSeries(SKCanvas canvas, SKImageInfo info, CandleSeries series)
    {
        var candles = series.TypedPoints;
        if (candles.Count == 0) return;

        // Body width is in pixels and ignores View: (Width-60) divided by the count, with the
        // count raised to at least 10 and the result to at least 1. Example: width 560 with 25
        // candles gives 20 px, and with 4 candles gives 50 px.
        int width = System.Math.Max(1, (info.Width - 60) / System.Math.Max(10, candles.Count));

        using var up = new SKPaint { Color = SKColors.ForestGreen, IsAntialias = true, StrokeWidth = 1 };
        using var down = new SKPaint { Color = SKColors.IndianRed, IsAntialias = true, StrokeWidth = 1 };

        for (int i = 0; i < candles.Count; i++)
        {
            var c = candles[i];
            double t = c.TimeUnixMs;
            double o = c.Open, h = c.High, l = c.Low, cl = c.Close;

            var O = Map(info, t, o);
            var C = Map(info, t, cl);
            var H = Map(info, t, h);
            var L = Map(info, t, l);

            // Wick
            var p = cl >= o ? up : down;
            // Green when Close is at least Open, red otherwise; the line runs between the mapped
            // High and Low at the candle's time.
            canvas.DrawLine(H.X, H.Y, L.X, L.Y, p);

            float xCenter = O.X;
            float x0 = xCenter - width * 0.5f;
            float x1 = xCenter + width * 0.5f;

            // The higher price maps to the smaller pixel Y, so Min/Max order the rectangle edges;
            // equal Open and Close give a zero-height body.
            float y0 = System.Math.Min(O.Y, C.Y);
            float y1 = System.Math.Max(O.Y, C.Y);

            canvas.DrawRect(new SKRect(x0, y0, x1, y1), p);
        }
    }
}
