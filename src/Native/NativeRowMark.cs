/*
 * Declares the callback shape for one chart gesture and the op codes passed to it.
 */
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>One gesture on a chart.</summary>
public delegate RowMarkReply RowMarkGesture(double width, double height,
    int op, double x0, double y0, double x1, double y1);

/// <summary>
/// Op codes for a RowMarkGesture; the values are sparse, and ContextSelect is SelectBase + 3.
/// </summary>
public static class RowMarkOp
{
    public const int Query = 0;
    public const int LabelAt = 3;
    public const int LabelForMenu = 4;
    public const int SelectBase = 10;
    public const int ContextSelect = 13;
}
