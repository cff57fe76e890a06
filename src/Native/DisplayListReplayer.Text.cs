using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using SkiaSharp;

namespace StratumWin.Native;

public static partial class DisplayListReplayer
{
    /// <summary>The native layout's text measure: the origin at the baseline, the ascent above it
    /// (negative y), the advance width and the line height, in the faces the replay draws with.</summary>
    public static void Measure(nint textUtf8, double size, int weight, int mono,
        out double x, out double y, out double w, out double h)
    {
        var text = Marshal.PtrToStringUTF8(textUtf8) ?? "";
        using var paint = TextPaint(size, weight, mono != 0, SKColors.Black);
        var metrics = paint.FontMetrics;
        x = 0;
        y = metrics.Ascent;
        w = 0;
        foreach (var (run, face) in Runs(text, paint.Typeface))
        {
            paint.Typeface = face;
            w += paint.MeasureText(run);
        }
        h = metrics.Descent - metrics.Ascent;
    }

    /// <summary>A point from its (x, y) pair.</summary>
    private static SKPoint Pt(double[] p) => new((float)p[0], (float)p[1]);

    /// <summary>Draws a text op with its baseline at (X, Y); a centred op is centred on X.
    /// Characters the face lacks are drawn in a fallback face.</summary>
    private static void DrawText(SKCanvas canvas, DrawOp op, bool centered)
    {
        if (string.IsNullOrEmpty(op.Text)) return;
        using var paint = TextPaint(op.FontSize ?? 12, WeightCode(op.FontWeight), op.Mono == true,
            Color(op.Color), op.Italic == true);
        var runs = Runs(op.Text, paint.Typeface);
        var widths = new List<float>(runs.Count);
        foreach (var (run, face) in runs)
        {
            paint.Typeface = face;
            widths.Add(paint.MeasureText(run));
        }
        float x = (float)(op.X ?? 0), y = (float)(op.Y ?? 0);
        if (centered)
        {
            float total = 0;
            foreach (var width in widths) total += width;
            x -= total / 2;
        }
        for (int i = 0; i < runs.Count; i++)
        {
            paint.Typeface = runs[i].Face;
            canvas.DrawText(runs[i].Text, x, y, paint);
            x += widths[i];
        }
    }

    /// <summary>Splits text into runs that one face can draw: the given face where it has the
    /// glyph, else the system's fallback for that character.</summary>
    private static List<(string Text, SKTypeface Face)> Runs(string text, SKTypeface primary)
    {
        var runs = new List<(string Text, SKTypeface Face)>();
        var current = new StringBuilder();
        SKTypeface? face = null;
        foreach (var rune in text.EnumerateRunes())
        {
            var runeFace = FaceFor(rune, primary);
            if (face != null && runeFace != face)
            {
                runs.Add((current.ToString(), face));
                current.Clear();
            }
            face = runeFace;
            current.Append(rune.ToString());
        }
        if (face != null) runs.Add((current.ToString(), face));
        return runs;
    }

    private static SKTypeface FaceFor(Rune rune, SKTypeface primary)
    {
        if (Rune.IsWhiteSpace(rune) || primary.ContainsGlyph(rune.Value)) return primary;
        lock (_glyphFallback)
        {
            if (!_glyphFallback.TryGetValue(rune.Value, out var fallback))
                _glyphFallback[rune.Value] = fallback = SKFontManager.Default.MatchCharacter(rune.Value) ?? primary;
            return fallback;
        }
    }
}
