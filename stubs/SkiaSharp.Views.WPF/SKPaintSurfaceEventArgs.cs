// Stand-in for SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs (the SkiaSharp.Views.WPF package is
// not served here): the surface an element paints on and the size of its pixels.
using System;

namespace SkiaSharp.Views.Desktop
{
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
}
