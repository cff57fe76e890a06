/*
 * Replays a list of decoded draw operations onto a SkiaSharp canvas by matching each op name to a
 * canvas call. Helpers turn the op's raw double arrays into Skia rectangles, paths and paints, and
 * fall back to fixed defaults when values are missing. Each paint is created for a single op and
 * disposed right after its draw. A rowsLine op draws nothing and only bumps a per-thread counter.
 * A separate static class maps a dataset row to its display row and returns -1 when there is none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SkiaSharp;
using StratumWin.Theme;

namespace StratumWin.Native;

/// <summary>Replays a <see cref="DrawOp"/> list into a SkiaSharp canvas.
///
/// <para><see cref="RowsLinesSaid"/> is incremented each time a <c>rowsLine</c>
/// op is hit.</para>
/// </summary>
public static partial class DisplayListReplayer
{
    /// <summary>
    /// ThreadStatic gives every thread its own count, so replays on different threads do not add to
    /// each other's total.
    /// </summary>
    [ThreadStatic]
    private static int _rowsLinesSaid;
    public static int RowsLinesSaid => _rowsLinesSaid;

    /// <summary>Counts one <c>rowsLine</c> op.</summary>
    public static void NoteRowsLineSaid() { _rowsLinesSaid++; }

    public static void Replay(SKCanvas canvas, IReadOnlyList<DrawOp> ops)
    {
        foreach (var op in ops)
        {
            // This check runs before the switch, so rowsLine is counted and skipped without
            // touching the canvas, and it never reaches the switch.
            if (op.Op == "rowsLine") { NoteRowsLineSaid(); continue; }
            switch (op.Op)
            {
                case "save": canvas.Save(); break;
                case "restore": canvas.Restore(); break;
                // The clip intersects the current clip, so it stays in force until a restore
                // matches an earlier save.
                case "clip":
                    // Hard clip edge: no antialiasing.
                    canvas.ClipRect(Rect(op.Rect!), SKClipOperation.Intersect);
                    break;
                // A missing offset defaults to 0 and a missing scale factor to 1, so an op without
                // values leaves the canvas matrix unchanged.
                case "translate": canvas.Translate((float)(op.X ?? 0), (float)(op.Y ?? 0)); break;
                case "rotate": canvas.RotateRadians((float)(op.Rotation ?? 0)); break;
                case "scale": canvas.Scale((float)(op.X ?? 1), (float)(op.Y ?? 1)); break;
                case "fillRect":
                    // Each paint is built for this op alone and disposed by the using block once
                    // the draw returns.
                    using (var p = Fill(op.Color)) canvas.DrawRect(Rect(op.Rect!), p);
                    break;
                case "strokeRect":
                    using (var p = Stroke(op.Color, op.Width, op.Dash)) canvas.DrawRect(Rect(op.Rect!), p);
                    break;
                case "fillRoundRect":
                    using (var p = Fill(op.Color)) canvas.DrawRoundRect(Rect(op.Rect!), (float)(op.Radius ?? 0), (float)(op.Radius ?? 0), p);
                    break;
                case "strokeRoundRect":
                    using (var p = Stroke(op.Color, op.Width, op.Dash)) canvas.DrawRoundRect(Rect(op.Rect!), (float)(op.Radius ?? 0), (float)(op.Radius ?? 0), p);
                    break;
                case "line":
                    using (var p = Stroke(op.Color, op.Width, op.Dash)) canvas.DrawLine(Pt(op.A!), Pt(op.B!), p);
                    break;
                case "polygon":
                    using (var p = Fill(op.Color)) canvas.DrawPath(Path(op.Points!, true), p);
                    break;
                case "polyline":
                    using (var p = Stroke(op.Color, op.Width, op.Dash)) canvas.DrawPath(Path(op.Points!, false), p);
                    break;
                case "fillEllipse":
                    using (var p = Fill(op.Color)) canvas.DrawOval(Rect(op.Rect!), p);
                    break;
                case "strokeEllipse":
                    // Null is passed for the dash here, so any Dash on an ellipse op is ignored
                    // and the outline is always solid.
                    using (var p = Stroke(op.Color, op.Width, null)) canvas.DrawOval(Rect(op.Rect!), p);
                    break;
                case "text": DrawText(canvas, op, centered: false); break;
                case "textCentered": DrawText(canvas, op, centered: true); break;
            }
        }
    }

    // MARK: - Paint helpers

    private static SKColor Color(double[]? c) => c is { Length: >= 4 }
        ? new SKColor((byte)(c[0] * 255 + 0.5), (byte)(c[1] * 255 + 0.5), (byte)(c[2] * 255 + 0.5), (byte)(c[3] * 255 + 0.5))
        : SKColors.Black;

    /// <summary>
    /// Converts (x, y, w, h) to left, top, right, bottom. For example, [10, 20, 30, 40] becomes
    /// (10, 20, 40, 60). A null array or one with fewer than four values gives SKRect.Empty.
    /// </summary>
    private static SKRect Rect(double[] r) => r is { Length: >= 4 }
        ? new SKRect((float)r[0], (float)r[1], (float)(r[0] + r[2]), (float)(r[1] + r[3]))
        : SKRect.Empty;

    /// <summary>
    /// The path starts at the first point and draws lines to each later point using its first two
    /// values. A null or empty array gives an empty path. With close set, a final segment joins the
    /// last point back to the first.
    /// </summary>
    private static SKPath Path(double[][] pts, bool close)
    {
        var p = new SKPath();
        if (pts is null || pts.Length == 0) return p;
        p.MoveTo((float)pts[0][0], (float)pts[0][1]);
        for (int i = 1; i < pts.Length; i++) p.LineTo((float)pts[i][0], (float)pts[i][1]);
        if (close) p.Close();
        return p;
    }

    /// <summary>
    /// The color is rounded from 0…1 to bytes (0.5 × 255 + 0.5 = 128) and falls back to black when
    /// fewer than four components are given.
    /// </summary>
    private static SKPaint Fill(double[]? color) => new()
    {
        Color = Color(color), IsAntialias = true, IsStroke = false,
    };

    /// <summary>
    /// Width defaults to 1. A non-empty dash array becomes a dash effect with phase 0, while a null
    /// or empty one leaves the stroke solid.
    /// </summary>
    private static SKPaint Stroke(double[]? color, double? width, double[]? dash)
    {
        var p = new SKPaint
        {
            Color = Color(color), IsAntialias = true, IsStroke = true,
            StrokeWidth = (float)(width ?? 1),
        };
        if (dash is { Length: > 0 })
        {
            p.PathEffect = SKPathEffect.CreateDash(dash.Select(d => (float)d).ToArray(), 0);
        }
        return p;
    }

    /// <summary>
    /// Unknown or null weight names map to 0. The codes match the weight switches in TextPaint.
    /// </summary>
    private static int WeightCode(string? weight) => weight switch
    {
        "medium" => 1,
        "semibold" => 2,
        "bold" => 3,
        _ => 0,
    };

    /// <summary>Fallback typefaces keyed by code point.</summary>
    private static readonly Dictionary<int, SKTypeface> _glyphFallback = [];

    /// <summary>
    /// Mono always wins. In upright text, weight 1 (medium) falls through to Regular, and only the
    /// italic branch picks a distinct medium face.
    /// </summary>
    private static SKPaint TextPaint(double size, int weight, bool mono, SKColor color, bool italic = false) => new()
    {
        Color = color, IsAntialias = true, TextSize = (float)size,
        Typeface = mono
            ? StratumTheme.MonoDigit
            : (italic
                ? StratumTheme.TypefaceFor(weight switch { 1 => "medium", 2 => "semibold", 3 => "bold", _ => "regular" }, true)
                : weight switch { 2 => StratumTheme.Semibold, 3 => StratumTheme.Bold, _ => StratumTheme.Regular }),
    };

    /// <summary>
    /// The attribute marshals the delegate as a cdecl function pointer. Text arrives as a pointer
    /// to UTF-8 bytes, and the four results come back through out parameters.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void MeasureDelegate(
        nint textUtf8, double size, int weight, int mono,
        out double x, out double y, out double w, out double h);
}

/// <summary>Pure row-index resolution for revealRow — no native library
/// needed.</summary>
public static class RevealRowLookup
{
    /// <summary>Display position for a dataset row, or -1 when the row is hidden
    /// or outside this table's row count. Delegates to the table's display-row
    /// source.</summary>
    public static int DisplayRow(IDisplayRowSource source, int datasetRow, int rowCount)
    {
        // For example, with rowCount 10, datasetRow 10 returns -1 without querying the source.
        if (source is null || datasetRow < 0 || rowCount <= 0 || datasetRow >= rowCount)
            return -1;
        var row = source.GridDisplayRow(datasetRow);
        // The source's answer is also range-checked, so a negative or too-large display row
        // becomes -1 before the cast to int.
        return row < 0 || row >= rowCount ? -1 : (int)row;
    }
}
