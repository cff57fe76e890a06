// Stand-in for SkiaSharp.Views.WPF.SKElement (the package is not served here): a FrameworkElement
// that paints through a WriteableBitmap whose pixels an SKSurface draws into.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp.Views.Desktop;

namespace SkiaSharp.Views.WPF
{
    public class SKElement : FrameworkElement
    {
        private WriteableBitmap? _bitmap;

        /// <summary>Paints the surface; the subclass draws on <see cref="SKPaintSurfaceEventArgs.Surface"/>.</summary>
        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) { }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (Visibility != Visibility.Visible || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            // This stub always paints at device pixels scaled by the DPI; the library's SKElement
            // also has an IgnorePixelScaling property for painting at logical size.
            var dpi = VisualTreeHelper.GetDpi(this);
            double scaleX = dpi.DpiScaleX;
            double scaleY = dpi.DpiScaleY;
            int width = (int)Math.Ceiling(ActualWidth * scaleX);
            int height = (int)Math.Ceiling(ActualHeight * scaleY);
            if (width <= 0 || height <= 0)
                return;
            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            if (_bitmap == null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
                _bitmap = new WriteableBitmap(width, height, 96 * scaleX, 96 * scaleY, PixelFormats.Pbgra32, null);
            _bitmap.Lock();
            try
            {
                using (var surface = SKSurface.Create(info, _bitmap.BackBuffer, _bitmap.BackBufferStride))
                {
                    surface.Canvas.Clear(SKColors.Transparent);
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                }
                _bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            }
            finally
            {
                _bitmap.Unlock();
            }
            drawingContext.DrawImage(_bitmap, new Rect(0, 0, ActualWidth, ActualHeight));
        }
    }
}
