using SkiaSharp;
using StratumWin.Native;

namespace StratumWin.Charts;

// The text card's layout: a number card is its label, value and caption; a text card is its
// wrapped text. Both are set in the look's fonts, aligned as the look says, and shrunk to fit.
public static partial class TextCardPainter
{
    private const float DefaultValueSize = 48, DefaultLabelSize = 15, DefaultCaptionSize = 13,
        DefaultTextSize = 17;

    /// <summary>
    /// Draws the card <paramref name="c"/> into (<paramref name="x"/>, <paramref name="y"/>,
    /// <paramref name="w"/>, <paramref name="h"/>): background and border from the look, then the
    /// content inside the padding, shrunk (down to a fifth) to fit. A thumbnail keeps only the
    /// text lines that fit at that size; on screen the rest is clipped at the card's edge.
    /// </summary>
    public static void Draw(SKCanvas canvas, TextCardContentDto c, float x, float y, float w, float h,
        bool thumbnail)
    {
        var look = c.Look ?? new TextCardLookDto();
        canvas.Save();
        canvas.Translate(x, y);
        canvas.ClipRect(new SKRect(0, 0, w, h));
        if (look.Background is { Count: 4 })
        {
            using var back = new SKPaint { Color = Color(look.Background, SKColors.White) };
            canvas.DrawRect(new SKRect(0, 0, w, h), back);
        }
        if (look.BorderWidth > 0 && look.Border is { Count: 4 })
        {
            float half = (float)look.BorderWidth / 2;
            using var border = new SKPaint
            {
                Color = Color(look.Border, Primary), IsAntialias = true, IsStroke = true,
                StrokeWidth = (float)look.BorderWidth,
            };
            canvas.DrawRect(new SKRect(half, half, w - half, h - half), border);
        }
        float innerW = w - 2 * Padding, innerH = h - 2 * Padding;
        if (innerW > 0 && innerH > 0)
        {
            var lines = Layout(c, look, innerW, innerH, thumbnail);
            float total = lines.Sum(l => l.Paint.TextSize * (1 + LineGap));
            float top = look.VerticalAlignment switch
            {
                "top" => Padding,
                "bottom" => h - Padding - total,
                _ => (h - total) / 2,
            };
            foreach (var (text, paint) in lines)
            {
                float size = paint.TextSize;
                float tw = paint.MeasureText(text);
                float left = look.Alignment switch
                {
                    "left" => Padding,
                    "right" => w - Padding - tw,
                    _ => (w - tw) / 2,
                };
                canvas.DrawText(text, left, top + size, paint);
                top += size * (1 + LineGap);
            }
            foreach (var (_, paint) in lines) paint.Dispose();
        }
        canvas.Restore();
    }

    /// <summary>The card's lines with their paints, at the largest scale (down to
    /// <see cref="MinShrink"/>) at which they fit the inner box.</summary>
    private static List<(string Text, SKPaint Paint)> Layout(TextCardContentDto c, TextCardLookDto look,
        float innerW, float innerH, bool thumbnail)
    {
        List<(string, SKPaint)> lines = [];
        for (float scale = 1; ; scale *= 0.9f)
        {
            scale = Math.Max(MinShrink, scale);
            foreach (var (_, paint) in lines) paint.Dispose();
            lines = Lines(c, look, scale, innerW, int.MaxValue);
            float total = lines.Sum(l => l.Item2.TextSize * (1 + LineGap));
            float widest = lines.Count == 0 ? 0 : lines.Max(l => l.Item2.MeasureText(l.Item1));
            if ((total <= innerH && widest <= innerW) || scale <= MinShrink) break;
        }
        if (thumbnail)
        {
            // Only the lines that fit whole are kept.
            float used = 0;
            int keep = 0;
            foreach (var (_, paint) in lines)
            {
                used += paint.TextSize * (1 + LineGap);
                if (used > innerH) break;
                keep++;
            }
            foreach (var (_, paint) in lines.Skip(keep)) paint.Dispose();
            lines = lines.Take(keep).ToList();
        }
        return lines;
    }

    private static List<(string, SKPaint)> Lines(TextCardContentDto c, TextCardLookDto look, float scale,
        float width, int maxLines)
    {
        var weight = look.Bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal;
        var lines = new List<(string, SKPaint)>();
        void Add(string text, double size, double fallback, IList<double>? color, SKFontStyleWeight w)
        {
            if (string.IsNullOrEmpty(text)) return;
            var paint = Paint(look, (float)(size > 0 ? size : fallback) * scale, Color(color, Primary), w);
            foreach (var line in Wrap(text, paint, width, maxLines))
                lines.Add((line, Paint(look, paint.TextSize, paint.Color, w)));
            paint.Dispose();
        }
        if (c.Style == "text")
            Add(c.Text, look.Size, DefaultTextSize, look.TextColor, weight);
        else
        {
            Add(c.Label, look.LabelSize, DefaultLabelSize, look.LabelColor, SKFontStyleWeight.SemiBold);
            Add(c.Value, look.Size, DefaultValueSize, c.ValueColor ?? look.TextColor, weight);
            Add(c.Caption, look.CaptionSize, DefaultCaptionSize, look.CaptionColor, SKFontStyleWeight.Normal);
        }
        return lines;
    }
}
