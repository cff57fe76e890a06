using SkiaSharp;
using StratumWin.Export;
using StratumWin.Theme;

namespace StratumWin.Charts;

// The sketch-glyph empty state for the native display-list cells, ported from the mac Canvas
// backend's `drawGlyph` / `drawEmptyMessage` (StratumSKBackend.swift). The WebView cells get this
// in `boot.js`; the native cells previously showed the plain centred "No data" string instead, so
// the same no-data panel read as two different products (H6-14). Shared by `DisplayListChartView`
// (the in-window cell) and `GalleryChartView`'s page encode (which has no control to host the
// per-cell glyph, so its cells stay string-only).
public static class EmptyStateCanvas
{
    private static readonly SKColor TextInk = SKColor.Parse("#6B6B6B");
    private static readonly SKColor GlyphInk = SKColor.Parse("#A8A8A3");

    // Centred empty state: the sketch glyph, "No data", and the ribbon hint lines, with an
    // optional title above the glyph (the card titles of a gallery cell).
    public static void Draw(SKCanvas canvas, float width, float height, string message,
        string? title = null)
    {
        const float glyph = 34f;
        var titleSize = (float)StratumTheme.Title2Size;
        var subSize = (float)StratumTheme.SubheadlineSize;
        using var titlePaint = new SKPaint
        {
            Color = TextInk,
            IsAntialias = true,
            TextSize = titleSize,
            TextAlign = SKTextAlign.Center,
            Typeface = SKTypeface.FromFamilyName("Segoe UI", SKFontStyle.Bold),
        };
        using var paint = new SKPaint
        {
            Color = TextInk,
            IsAntialias = true,
            TextSize = subSize,
            TextAlign = SKTextAlign.Center,
            Typeface = SKTypeface.FromFamilyName("Segoe UI"),
        };
        // The wrap width is clamped to 80..420 with a 24px gutter on each side. A 300-wide cell
        // gives 252, a 1000-wide cell gives 420, and a 100-wide cell gives the floor of 80.
        var maxWidth = Math.Min(420, Math.Max(80, width - 48));
        var wrapped = WrapWords(message, paint, maxWidth);
        var titleBlock = glyph + 8 + titleSize * 1.3f;
        // Each message line advances by 1.45 × the subheadline size, and one 8px gap comes first.
        // An empty message adds no height, so the glyph and title block centre on their own.
        var messageBlock = wrapped.Count > 0 ? 8 + subSize * 1.45f * wrapped.Count : 0;
        var blockHeight = titleBlock + messageBlock;
        // The block is clamped at zero so a cell shorter than the block pins it to the top instead
        // of drawing above the canvas.
        var top = Math.Max(0, (height - blockHeight) / 2);
        var cx = width / 2;
        if (!string.IsNullOrEmpty(title))
        {
            using var titleBodyPaint = new SKPaint
            {
                Color = TextInk,
                IsAntialias = true,
                TextSize = (float)StratumTheme.SubheadlineSize,
                TextAlign = SKTextAlign.Center,
                Typeface = SKTypeface.FromFamilyName("Segoe UI", SKFontStyle.Bold),
            };
            // Only the first wrapped line of the title is drawn, at a fixed baseline near the top
            // and independent of the centred block.
            foreach (var line in WrapWords(title, titleBodyPaint, maxWidth)) // first line only
            {
                SvgEncoder.DrawText(canvas, line, cx, (float)StratumTheme.SubheadlineSize + 10, titleBodyPaint);
                break;
            }
        }
        DrawGlyph(canvas, cx - glyph / 2, top, glyph);
        // The "No data" baseline sits one title size below the glyph and its 8px gap, because text
        // is drawn from its baseline.
        var baseline = top + glyph + 8 + titleSize;
        SvgEncoder.DrawText(canvas, Loc.T("No data"), cx, baseline, titlePaint);
        if (wrapped.Count > 0)
        {
            // This adds the leading that remains of the 1.3× title line, then the 8px gap, then
            // one subheadline size to reach the first message baseline.
            var y = baseline + (titleSize * 1.3f - titleSize) + 8 + subSize;
            foreach (var line in wrapped)
            {
                SvgEncoder.DrawText(canvas, line, cx, y, paint);
                y += subSize * 1.45f;
            }
        }
    }

    // Word-wrap on spaces with the width test the WebView message uses.
    private static List<string> WrapWords(string text, SKPaint paint, float maxWidth)
    {
        var lines = new List<string>();
        // A null, empty or all-space message yields no lines, which collapses the message block to
        // zero.
        if (string.IsNullOrWhiteSpace(text)) return lines;
        var current = "";
        foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var trial = current.Length == 0 ? word : current + " " + word;
            // A single word wider than maxWidth is still placed alone on its own line, because a
            // break only happens once the current line has content.
            if (current.Length > 0 && paint.MeasureText(trial) > maxWidth)
            {
                lines.Add(current);
                current = word;
            }
            else
            {
                current = trial;
            }
        }
        if (current.Length > 0) lines.Add(current);
        return lines;
    }

    // The sketch glyph (`drawGlyph`): a gray ground, a curve clipped below it filling toward the
    // floor, and three small dots along the curve — geometry as percent of the glyph box.
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Structure", "MA0051:Method is too long", Justification = "single-use inline logic; the split adds no behavioural value")]
    internal static void DrawGlyph(SKCanvas canvas, float x, float y, float box)
    {
        float PX(float v) => x + Pct(v);
        // Y is measured from the bottom of the box, so PY(12) sits 88% of the way down.
        float PY(float v) => y + Pct(100 - v);
        float Pct(float v) => v / 100f * box;
        var radius = Pct(2.4f);
        var stroke = Pct(1.4f);
        using var ground = new SKPaint
        {
            Color = GlyphInk.WithAlpha((byte)(0.25f * 255)),
            IsAntialias = true,
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = stroke,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
        };
        // The ground bar spans 14%..86% horizontally and is centred on the 12% line, with a height
        // of two radii.
        canvas.DrawRoundRect(new SKRect(PX(14), PY(12) - radius, PX(86), PY(12) + radius), radius, radius, ground);

        using var area = new SKPath();
        area.MoveTo(PX(6), PY(62));
        area.CubicTo(PX(30), PY(78), PX(52), PY(32), PX(94), PY(24));
        area.LineTo(PX(94), PY(8));
        area.LineTo(PX(6), PY(8));
        area.Close();

        using var ink = new SKPaint { Color = GlyphInk, IsAntialias = true, Style = SKPaintStyle.Fill };
        canvas.Save();
        using var above = new SKRegion();
        using var boundsPath = new SKPath();
        // The clip starts at the glyph top and reaches one stroke past the box on every other
        // side, so the stroked edges are not cut off.
        boundsPath.AddRect(new SKRect(x - stroke, y, x + box + stroke, y + box + stroke));
        above.SetPath(boundsPath);
        using var groundPath = new SKPath();
        groundPath.AddRect(new SKRect(x - stroke, PY(12), x + box + stroke, y + box + stroke));
        // Removing everything below the ground line leaves the area above it, so the filled
        // curve rests on the ground bar.
        above.Op(groundPath, SKRegionOperation.Difference);
        canvas.ClipRegion(above);
        canvas.DrawPath(area, ink);
        canvas.Restore();

        foreach ((var px, var py) in new[] { (24f, 52f), (46f, 36f), (66f, 28f) })
            canvas.DrawCircle(PX(px), PY(py), radius, ink);
    }
}
