using System;

namespace StratumWin.Model;

/// <summary>
/// Pure horizontal-scroll geometry for revealing a column, testable without a real WPF grid.
/// </summary>
internal static class ColumnScrollGeometry
{
    /// <summary>
    /// The horizontal offset that brings the column at 'left'/'width' into the viewport, moving as little
    /// as possible; the current offset when it is already visible or the viewport is empty.
    /// </summary>
    internal static double HorizontalOffsetFor(double left, double width,
                                               double viewport, double current)
    {
        if (viewport <= 0) return current;
        // A column left of the view aligns its left edge, clamped so the offset is never negative.
        if (left < current) return Math.Max(0, left);
        if (left + width > current + viewport)
            return Math.Max(0, Math.Min(left, left + width - viewport));
        return current;
    }
}
