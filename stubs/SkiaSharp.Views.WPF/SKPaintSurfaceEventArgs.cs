// Replacement for the unserved SkiaSharp.Views.WPF library: the paint event's arguments,
// written from the callers in this repository.
namespace SkiaSharp.Views.Desktop;

public class SKPaintSurfaceEventArgs : EventArgs
{
    public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
    {
        Surface = surface;
        Info = info;
    }

    public SKSurface Surface { get; }
    public SKImageInfo Info { get; }
}
