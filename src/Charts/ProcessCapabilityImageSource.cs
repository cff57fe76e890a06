using System.IO;
using SkiaSharp;
using StratumWin.Native;

namespace StratumWin.Charts;

/// <summary>
/// The process capability sheet as a gallery panel, drawn by
/// <c>Thumbnails.DrawProcessCapability</c>.
/// </summary>
public sealed class ProcessCapabilityImageSource(Dataset ds, string id) : IChartImageSource
{
    public void RenderInto(SKCanvas canvas, float x, float y, float w, float h)
    {
        // The translation and clip are undone by restoring to the saved count, so the caller's
        // canvas state survives whatever the drawing call leaves on the stack.
        int saved = canvas.Save();
        canvas.Translate(x, y);
        // The clip is applied after the translation, so it is in panel-local coordinates and keeps
        // the sheet inside its cell.
        canvas.ClipRect(new SKRect(0, 0, w, h));
        // Sizes are truncated to whole pixels, with at least 1, because the drawing call takes
        // integer dimensions.
        Thumbnails.DrawProcessCapability(canvas, ds, id, Math.Max(1, (int)w),
            Math.Max(1, (int)h), 0);
        canvas.RestoreToCount(saved);
    }

    /// <summary>The panel as an image of the given size and scale, on
    /// white.</summary>
    public byte[]? EncodeBitmap(double w, double h, float scale, SKEncodedImageFormat format,
        int quality)
    {
        using var surface = SKSurface.Create(new SKImageInfo(
            Math.Max(1, (int)Math.Round(w * scale)),
            Math.Max(1, (int)Math.Round(h * scale))));
        if (surface == null)
        {
            return null;
        }
        surface.Canvas.Clear(SKColors.White);
        surface.Canvas.Scale(scale);
        RenderInto(surface.Canvas, 0, 0, (float)w, (float)h);
        using var img = surface.Snapshot();
        using var data = img.Encode(format, quality);
        return data?.ToArray();
    }

    /// <summary>The panel as a one-page PDF, 1200×1500 points or 1500×1200
    /// in landscape.</summary>
    public byte[]? EncodePdf(bool landscape)
    {
        float pw = landscape ? 1500f : 1200f, ph = landscape ? 1200f : 1500f;
        using var ms = new MemoryStream();
        // The document is disposed before the bytes are read, so that the page is completed into
        // the stream.
        using (var doc = SKDocument.CreatePdf(ms))
        {
            var canvas = doc.BeginPage(pw, ph);
            canvas.Clear(SKColors.White);
            RenderInto(canvas, 0, 0, pw, ph);
            doc.EndPage();
        }
        return ms.ToArray();
    }
}
