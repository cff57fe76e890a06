using System;
using System.Collections.Generic;
using SkiaSharp;

namespace StratumWin.Export;

/// <summary>
/// One scale for a stack of pages, so a report's pages keep a single
/// resolution, and the cap that keeps a long report rasterisable at all.
/// </summary>
public static class PageStack
{
    /// <summary>
    /// The pixel budget for a whole stack: room for a fine report.
    /// </summary>
    public const long MaxPixels = 64_000_000;

    /// <summary>
    /// No picture may be taller than this; height is the axis a stack grows.
    /// </summary>
    public const int MaxPixelHeight = 32000;

    /// <summary>
    /// The requested scale, tightened so the stack fits <see cref="MaxPixels"/>
    /// and <see cref="MaxPixelHeight"/> rather than failing or going blurry.
    /// </summary>
    public static float ScaleFor(IReadOnlyList<Page> pages, float requested)
    {
        double width = 0, height = 0;
        foreach (var page in pages)
        {
            width = Math.Max(width, page.Width);
            height += page.Height;
        }
        // Empty stacks or zero-sized pages would divide by zero, so the request passes through
        // unchanged.
        if (width <= 0 || height <= 0)
        {
            return requested;
        }

        // Square root because scale enlarges both axes: at width 1000 and height 16000 the budget
        // gives sqrt(64e6 / 16e6) = 2.
        var fit = Math.Sqrt(MaxPixels / (width * height));
        // Never raises the requested scale; the height cap then wins for tall stacks, e.g. height
        // 40000 limits scale to 0.8.
        return (float)Math.Min(Math.Min(requested, fit), MaxPixelHeight / height);
    }

    public static SKImage? Render(IReadOnlyList<Page> pages, float scale)
    {
        if (pages.Count == 0) return null;

        float widest = 0, tall = 0;
        foreach (var page in pages)
        {
            widest = Math.Max(widest, page.Width);
            tall += page.Height;
        }

        // Ceiling keeps the last fractional pixel row, and the floor of 1 keeps surface creation
        // from getting a zero size.
        using var surface = SKSurface.Create(new SKImageInfo(
            Math.Max(1, (int)Math.Ceiling((double)(widest * scale))),
            Math.Max(1, (int)Math.Ceiling((double)(tall * scale)))));
        if (surface is null) return null;

        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        // Scaled once for the whole stack, so page coordinates and offsets stay in page units.
        canvas.Scale(scale);

        float top = 0;
        foreach (var page in pages)
        {
            // Save and Restore undo each page's translate and clip before the next page.
            canvas.Save();
            canvas.Translate(0, top);
            // A page's drawing is cropped to its own bounds, never bled into
            // its neighbour.
            canvas.ClipRect(new SKRect(0, 0, page.Width, page.Height));
            page.Draw(canvas);
            canvas.Restore();
            top += page.Height;
        }

        canvas.Flush();
        return surface.Snapshot();
    }

    public static byte[]? EncodePng(IReadOnlyList<Page> pages, float requestedScale)
    {
        // Scale is tightened before rendering, and the same scale is passed on so the recorded
        // density matches the pixels.
        var scale = ScaleFor(pages, requestedScale);
        using var image = Render(pages, scale);
        return image is null ? null : RasterEncoder.Encode(image, "PNG", scale);
    }

    public readonly record struct Page(float Width, float Height, Action<SKCanvas> Draw);
}
