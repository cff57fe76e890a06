using System.IO;
using SkiaSharp;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Charts;

/// <summary>
/// The paint of a text-card thumbnail, drawn from the engine's text card
/// content.
/// </summary>
public static partial class TextCardPainter
{
    private const float LineGap = 0.08f;
    private const float Padding = 12f;
    private const float MinShrink = 0.2f;
    // The family used when the look names none.
    private const string SystemFamily = "Segoe UI";

    /// <summary>A text paint in the look's font family (or the system
    /// default), weight and slant.</summary>
    private static SKPaint Paint(TextCardLookDto look, float size, SKColor color,
        SKFontStyleWeight weight)
    {
        var p = new SKPaint
        {
            IsAntialias = true,
            TextSize = size,
            Color = color,
        };
        string requested = look.FontFamily;
        // An empty family name is treated like a missing one and falls back to the system family.
        string family = requested != null && requested.Length > 0
            ? requested
            : SystemFamily;
        p.Typeface = SKTypeface.FromFamilyName(family,
            new SKFontStyle(weight, SKFontStyleWidth.Normal,
                look.Italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright));
        return p;
    }

    /// <summary>The theme's foreground colour.</summary>
    private static SKColor Primary => StratumTheme.Foreground;

    /// <summary>An RGBA colour from four components in 0–1, or
    /// <paramref name="fallback"/> when there are not exactly four.</summary>
    internal static SKColor Color(IList<double>? c, SKColor fallback)
    {
        if (c is not { Count: 4 })
        {
            return fallback;
        }
        // Components are expected in the range 0 to 1. The cast to byte does not clamp, so values
        // outside that range wrap around.
        return new SKColor(
            (byte)Math.Round(c[0] * 255),
            (byte)Math.Round(c[1] * 255),
            (byte)Math.Round(c[2] * 255),
            (byte)Math.Round(c[3] * 255));
    }

    private static List<string> Wrap(string text, SKPaint p, float width,
        int maxLines = int.MaxValue)
    {
        var lines = LineBreaking.Wrap(text, p.MeasureText, width);
        if (lines.Count > maxLines)
        {
            // Surplus lines are dropped, with no ellipsis added.
            lines.RemoveRange(maxLines, lines.Count - maxLines);
        }
        return lines;
    }

    /// <summary>The PNG bytes of <paramref name="ds"/>'s text card, the panel
    /// at (0,0)-(w,h) on white; null when the card is missing or reports a
    /// problem.</summary>
    public static byte[]? Png(Dataset ds, string id, int w, int h)
    {
        var c = ds.TextCardContent(id);
        // A card that reports any non-empty problem produces no image, even though its content
        // exists.
        if (c == null || (c.Problem?.Length ?? 0) > 0)
        {
            return null;
        }
        // Zero or negative sizes become a 1×1 surface, because SKSurface.Create can return null
        // for an empty image. Drawing still uses the unclamped w and h.
        using var surface = SKSurface.Create(new SKImageInfo(Math.Max(1, w),
            Math.Max(1, h)));
        if (surface == null)
        {
            return null;
        }
        surface.Canvas.Clear(SKColors.White);
        // The final true argument is the only difference from the on-screen path in RenderInto,
        // which passes false.
        Draw(surface.Canvas, c, 0, 0, w, h, true);
        using var img = surface.Snapshot();
        using var data = img.Encode(SKEncodedImageFormat.Png, 100);
        return data?.ToArray();
    }
}

/// <summary>A text card as a gallery panel.</summary>
public sealed class TextCardImageSource(Dataset ds, string id) : IChartImageSource
{
    public void RenderInto(SKCanvas canvas, float x, float y, float w, float h)
    {
        // A card that has gone missing draws nothing, leaving the panel's background as it is.
        if (ds.TextCardContent(id) is { } c)
        {
            TextCardPainter.Draw(canvas, c, x, y, w, h, false);
        }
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
        // The scale is applied before drawing, so RenderInto works in the unscaled w×h units while
        // the pixels come out at w·scale by h·scale.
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
        // The document must be disposed before ms.ToArray() is called, so that the PDF is
        // completed into the stream. Hence the inner using block.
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
