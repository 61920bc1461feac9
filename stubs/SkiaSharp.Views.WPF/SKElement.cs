// Replacement for the unserved SkiaSharp.Views.WPF library: an element that lets its PaintSurface
// handlers draw with SkiaSharp, written from the callers in this repository.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp.Views.Desktop;

namespace SkiaSharp.Views.WPF;

public class SKElement : FrameworkElement
{
    private WriteableBitmap? _bitmap;

    public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;

    /// <summary>
    /// Paints a surface of the element's size in device pixels over a bitmap, then draws the bitmap.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        var toDevice = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
        var width = (int)(ActualWidth * toDevice.M11);
        var height = (int)(ActualHeight * toDevice.M22);
        if (width <= 0 || height <= 0) return;

        if (_bitmap is null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
            _bitmap = new WriteableBitmap(width, height, 96 * toDevice.M11, 96 * toDevice.M22, PixelFormats.Pbgra32, null);

        var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
        _bitmap.Lock();
        try
        {
            using var surface = SKSurface.Create(info, _bitmap.BackBuffer, _bitmap.BackBufferStride);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            surface.Flush();
            _bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
        }
        finally
        {
            _bitmap.Unlock();
        }

        drawingContext.DrawImage(_bitmap, new Rect(0, 0, ActualWidth, ActualHeight));
    }
}
