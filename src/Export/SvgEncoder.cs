using System;
using System.IO;
using SkiaSharp;

namespace StratumWin.Export;

/// <summary>
/// SVG export: the picture's vectors, with its text outlined, via SkiaSharp's SVG canvas.
/// </summary>
public static class SvgEncoder
{
    public const string Token = "SVG";

    /// <summary>
    /// While > 0, <see cref="DrawText"/> outlines glyphs instead of emitting
    /// <c>&lt;text&gt;</c>; <see cref="Render"/> holds it for the whole drawing.
    /// </summary>
    [ThreadStatic] private static int _outlining;

    public static bool Handles(string format) => format == Token;

    public static byte[]? Render(float width, float height, Action<SKCanvas> draw)
    {
        // Negated comparisons also reject NaN sizes.
        if (!(width > 0) || !(height > 0))
        {
            return null;
        }

        using var stream = new MemoryStream();
        using (var canvas = SKSvgCanvas.Create(new SKRect(0, 0, width, height), stream))
        {
            if (canvas == null)
            {
                return null;
            }

            canvas.Clear(SKColors.White);
            _outlining++;
            // The finally restores the counter even if the drawing callback throws, so later text
            // is not left outlined.
            try
            {
                draw(canvas);
            }
            finally
            {
                _outlining--;
            }
        }

        // Read after the canvas is disposed, since the SVG canvas finishes writing its document on
        // dispose.
        var svg = stream.ToArray();
        return svg.Length == 0 ? null : WithViewBox(svg, width, height);
    }

    /// <summary>
    /// Vector text runs through here instead of <c>canvas.DrawText</c>.
    /// Device-independent SVG text <c>&lt;text&gt;</c> replays through
    /// whichever serif/sans family the reading device resolves; while
    /// outlining, the glyphs are converted to their outline geometry instead.
    /// </summary>
    public static void DrawText(SKCanvas canvas, string text, float x, float y, SKPaint paint)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        if (_outlining <= 0)
        {
            canvas.DrawText(text, x, y, paint);
            return;
        }

        using var path = TextPath(text, x, y, paint);
        canvas.DrawPath(path, paint);
    }

    // The glyph outline, aligned the way SKCanvas.DrawText aligns the text:
    // the advance is measured through the paint, so the outlines sit where
    // the text they replace would have.
    internal static SKPath TextPath(string text, float x, float y, SKPaint paint)
    {
        var align = paint.TextAlign;
        // Measured before the alignment is reset, with the paint's own font and size.
        var width = align == SKTextAlign.Left ? 0 : paint.MeasureText(text);
        var shift = align switch
        {
            SKTextAlign.Center => -width / 2,
            SKTextAlign.Right => -width,
            _ => 0f,
        };

        // GetTextPath is given the left edge, so the paint's alignment is switched off to avoid
        // applying the shift twice.
        paint.TextAlign = SKTextAlign.Left;
        try
        {
            return paint.GetTextPath(text, x + shift, y);
        }
        finally
        {
            // The caller's paint is handed back with its alignment unchanged.
            paint.TextAlign = align;
        }
    }

    // SkiaSharp's SVG canvas writes the size on the root element but no `viewBox`, so an
    // embedder that scales the picture cannot map its coordinates. A `viewBox` is added
    // unless one is already there; `width`/`height` stay.
    internal static byte[] WithViewBox(byte[] svg, float width, float height)
    {
        var xml = System.Text.Encoding.UTF8.GetString(svg);
        var root = xml.IndexOf("<svg", StringComparison.Ordinal);
        if (root < 0) return svg;
        var end = xml.IndexOf('>', root);
        // Only the root start tag is searched, so a viewBox on a nested element does not suppress
        // this one.
        if (end < 0 || xml.IndexOf("viewBox", root, end - root, StringComparison.Ordinal) >= 0)
            return svg;

        // Invariant culture keeps a decimal point, not a comma, in the numbers.
        var attribute = string.Create(
            System.Globalization.CultureInfo.InvariantCulture,
            $" viewBox=\"0 0 {width} {height}\"");
        // Inserted right after "<svg", before the existing attributes.
        return System.Text.Encoding.UTF8.GetBytes(xml.Insert(root + 4, attribute));
    }
}
