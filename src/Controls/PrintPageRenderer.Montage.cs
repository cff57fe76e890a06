using StratumWin.Panels;
using SkiaSharp;

namespace StratumWin.Controls;

/// <summary>How a printed panel's colours are filtered; <see cref="None"/> keeps them.</summary>
public enum PrintFilterStyle
{
    None,
}

public static partial class PrintPageRenderer
{
    /// <summary>The drawer for one montage page's panes. With a
    /// <paramref name="renderScale"/> above 1 the panes are drawn that many times finer off
    /// screen and set into the content rectangle, so raster pages keep fine detail.</summary>
    public static ContentDrawer PanelDrawer(MontageImageSource montage, int page, double renderScale,
                                            PrintFilterStyle colors)
    {
        var source = montage.ForPage(page);
        return (canvas, rect) =>
        {
            if (renderScale <= 1)
            {
                source.RenderInto(canvas, rect.Left, rect.Top, rect.Width, rect.Height);
                return;
            }
            var info = new SKImageInfo(Math.Max(1, (int)Math.Round(rect.Width * renderScale)),
                                       Math.Max(1, (int)Math.Round(rect.Height * renderScale)));
            using var surface = SKSurface.Create(info);
            // Without an off-screen surface the panes draw directly.
            if (surface is null)
            {
                source.RenderInto(canvas, rect.Left, rect.Top, rect.Width, rect.Height);
                return;
            }
            surface.Canvas.Clear(SKColors.White);
            surface.Canvas.Scale((float)renderScale);
            source.RenderInto(surface.Canvas, 0, 0, rect.Width, rect.Height);
            using var image = surface.Snapshot();
            canvas.DrawImage(image, rect, new SKSamplingOptions(SKCubicResampler.Mitchell));
        };
    }
}
