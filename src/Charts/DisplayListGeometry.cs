using StratumWin.Native;

namespace StratumWin.Charts;

/// <summary>
/// What a chart view reads back from the draw list it replayed: the rows line, the plot, which
/// strip of the display a point falls in, and where the tooltip box goes. Sizes are logical.
/// </summary>
internal static class DisplayListGeometry
{
    /// <summary>Which strip of the display a point falls in: the plot's columns (the plot and
    /// the bands above and below it) or its rows (the bands left and right of it).</summary>
    public enum Strip { None, Column, Row }

    /// <summary>The rect (x, y, w, h) of the first <c>rowsLine</c> op; null when there is none.</summary>
    public static (double X, double Y, double W, double H)? RowsLine(IReadOnlyList<DrawOp> ops)
    {
        foreach (var op in ops)
            if (op.Op == "rowsLine" && op.Rect is { Length: >= 4 } r)
                return (r[0], r[1], Math.Max(0, r[2]), Math.Max(0, r[3]));
        return null;
    }

    /// <summary>
    /// The plot: the first clip the list sets, moved by the translations in force where it is
    /// set. Null when the list clips nothing.
    /// </summary>
    public static (double X, double Y, double W, double H)? Plot(IReadOnlyList<DrawOp> ops)
    {
        var saved = new Stack<(double, double)>();
        double dx = 0, dy = 0;
        foreach (var op in ops)
        {
            switch (op.Op)
            {
                case "save": saved.Push((dx, dy)); break;
                case "restore": if (saved.Count > 0) (dx, dy) = saved.Pop(); break;
                case "translate": dx += op.X ?? 0; dy += op.Y ?? 0; break;
                // Past a rotation or a scale the offsets no longer map to the display.
                case "rotate" or "scale": return null;
                case "clip" when op.Rect is { Length: >= 4 } r && r[2] > 0 && r[3] > 0:
                    return (r[0] + dx, r[1] + dy, r[2], r[3]);
            }
        }
        return null;
    }

    /// <summary>The plot's height and its inset from the display's left edge.</summary>
    public static (double Height, double Padding)? PlotSpan(IReadOnlyList<DrawOp> ops)
        => Plot(ops) is { } p ? (p.H, Math.Max(0, p.X)) : null;

    /// <summary>
    /// The strip a point falls in on a display of <paramref name="width"/> × <paramref name="height"/>:
    /// none off the display; a column within the plot's horizontal span (the whole width when
    /// the list sets no plot); a row beside it.
    /// </summary>
    public static Strip StripAt(IReadOnlyList<DrawOp> ops, double width, double height, double x, double y)
    {
        if (ops.Count == 0 || x < 0 || y < 0 || x > width || y > height) return Strip.None;
        var plot = Plot(ops) ?? (0, 0, width, height);
        return x >= plot.X && x <= plot.X + plot.W ? Strip.Column : Strip.Row;
    }

    /// <summary>
    /// The top-left corner of a tooltip box: below and right of the pointer by
    /// <paramref name="offset"/>, turned to the other side of the pointer on an axis where it
    /// would run past the display, and kept on the display where it can be.
    /// </summary>
    public static (double X, double Y) TooltipOrigin(double boxW, double boxH, double px, double py,
        double width, double height, double offset = 12)
    {
        double x = px + offset, y = py + offset;
        if (x + boxW > width) x = px - offset - boxW;
        if (y + boxH > height) y = py - offset - boxH;
        return (Math.Max(0, x), Math.Max(0, y));
    }

    /// <summary>Whether a tooltip box fits on the display at all.</summary>
    public static bool TooltipFits(double boxW, double boxH, double width, double height)
        => boxW <= width && boxH <= height;
}
