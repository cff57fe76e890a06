using System.Text.Json.Serialization;

namespace StratumWin.Native;

/// <summary>One native graph draw operation, decoded from JSON.
/// <para><see cref="DisplayListReplayer"/> replays a list of these into a
/// SkiaSharp canvas.</para>
/// </summary>
public sealed class DrawOp
{
    /// <summary>"save" | "restore" | "translate" | "rotate" | "scale" | "clip" | "fillRect" |
    /// "strokeRect" | "fillRoundRect" | "strokeRoundRect" | "line" |
    /// "polygon" | "polyline" | "fillEllipse" | "strokeEllipse" | "text" |
    /// "textCentered" | "rowsLine".</summary>
    public string Op { get; set; } = "";

    /// <summary>rect — (x, y, w, h) in device px.</summary>
    public double[]? Rect { get; set; }
    /// <summary>line endpoints — (x1, y1) and (x2, y2).</summary>
    public double[]? A { get; set; }
    /// <summary>
    /// Only read by "line"; both must hold at least two values, since the replayer takes [0] and
    /// [1] without a length check.
    /// </summary>
    public double[]? B { get; set; }
    /// <summary>polygon / polyline vertices.</summary>
    public double[][]? Points { get; set; }
    /// <summary>RGBA components, each in 0…1 — SkiaSharp's SKColor takes bytes, so
    /// the replayer converts per-component at draw time.</summary>
    public double[]? Color { get; set; }
    /// <summary>
    /// Stroke width in px; a missing value draws a 1 px stroke. strokeEllipse ignores Dash.
    /// </summary>
    public double? Width { get; set; }
    /// <summary>Dash pattern for strokes.</summary>
    public double[]? Dash { get; set; }
    /// <summary>fillRoundRect / strokeRoundRect corner radius.</summary>
    public double? Radius { get; set; }
    /// <summary>text / textCentered position + content + font state.</summary>
    public string? Text { get; set; }
    /// <summary>
    /// Also carries the dx/dy of "translate" (missing means 0) and the sx/sy of "scale" (missing
    /// means 1).
    /// </summary>
    public double? X { get; set; }
    public double? Y { get; set; }
    public double? FontSize { get; set; }
    public string? FontWeight { get; set; }
    public bool? Mono { get; set; }
    public bool? Italic { get; set; }
    public string? FontFamily { get; set; }
    /// <summary>
    /// Not read in the shown replay code.
    /// </summary>
    public int? Align { get; set; }
    /// <summary>Rotation, in radians.</summary>
    public double? Rotation { get; set; }
}
