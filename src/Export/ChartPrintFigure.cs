using System;
using System.Linq;
using System.Runtime.InteropServices;
using StratumWin.Native;

namespace StratumWin.Export;

/// <summary>
/// The mapping from an author's typed width to the figure a journal gets,
/// and the readback of what a written file says about itself.
/// </summary>
public static partial class ChartPrintFigure
{
    /// <summary>
    /// Unit tokens compared by exact string; any unit other than "mm" is treated as inches by the
    /// conversions below.
    /// </summary>
    public const string UnitInch = "in";
    public const string UnitMillimeter = "mm";

    public const string WidthSingleColumn = "singleColumn";
    public const string WidthDoubleColumn = "doubleColumn";
    public const string WidthCustom = "custom";

    [DllImport("StratumBridge", EntryPoint = "stratum_chart_print_clamped_width", CallingConvention = CallingConvention.Cdecl)]
    private static extern int ClampedWidthNative(
        double typed,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string unit,
        out double width);

    [DllImport("StratumBridge", EntryPoint = "stratum_chart_print_clamped_resolution", CallingConvention = CallingConvention.Cdecl)]
    private static extern int ClampedResolutionNative(double typed, out double dpi);

    private static EngineConstants.PrintFigurePayload P => EngineConstants.PrintFigure;

    /// <summary>Width in inches.</summary>
    public static double Inches(double width, string unit) =>
        unit == UnitMillimeter ? width / P.MillimetersPerInch : width;

    /// <summary>Width in the author's unit.</summary>
    public static double Width(double inches, string unit) =>
        unit == UnitMillimeter ? inches * P.MillimetersPerInch : inches;

    /// <summary>
    /// Names the preset a width matches, so a typed width equal to a column width shows as that
    /// preset rather than as custom.
    /// </summary>
    public static string WidthPreset(double width, string unit)
    {
        foreach (var c in new[] { WidthSingleColumn, WidthDoubleColumn })
        {
            var presetValue = PresetWidth(c, unit);
            // A 1e-6 tolerance absorbs rounding from the inch and millimetre round trip; a preset
            // with no value for the unit never matches.
            if (presetValue is double d && Math.Abs(d - width) < 1e-6)
            {
                return c;
            }
        }

        return WidthCustom;
    }

    /// <summary>
    /// The width a named preset selects in the unit; null for "custom", an unknown name, or a
    /// preset with no value for the unit.
    /// </summary>
    public static double? PresetWidth(string preset, string unit)
    {
        double width = preset switch
        {
            WidthSingleColumn => unit == UnitMillimeter ? P.SingleColumnMillimeters : P.SingleColumnInches,
            WidthDoubleColumn => unit == UnitMillimeter ? P.DoubleColumnMillimeters : P.DoubleColumnInches,
            _ => 0,
        };
        return width > 0 ? width : null;
    }

    /// <summary>A typed width in its unit, clamped by the engine; null when it rejects the entry.</summary>
    public static double? ClampWidth(double typed, string unit) =>
        ClampedWidthNative(typed, unit, out var width) != 0 ? width : null;

    /// <summary>A typed resolution, clamped by the engine; null when it rejects the entry.</summary>
    public static double? ClampResolution(double typed) =>
        ClampedResolutionNative(typed, out var dpi) != 0 ? dpi : null;

    /// <summary>
    /// The figure the aspect's canvas makes at a width in inches and a resolution; null when
    /// either side comes to no whole pixel or more pixels than an int holds.
    /// </summary>
    public static Resolved? Resolve(string aspect, double widthInches, double dpi)
    {
        var (canvasWidth, canvasHeight) = EngineConstants.ChartCanvas(aspect);
        double wide = Math.Round(widthInches * dpi);
        double scale = wide / canvasWidth;
        double high = Math.Round(canvasHeight * scale);
        if (!(wide >= 1 && high >= 1 && wide <= int.MaxValue && high <= int.MaxValue)) return null;
        return new Resolved(canvasWidth, canvasHeight, scale, (int)wide, (int)high, dpi);
    }

    public static double[] ResolutionPresets => P.ResolutionPresets.ToArray();

    /// <summary>
    /// What a figure will actually be.
    /// </summary>
    public readonly record struct Resolved(
        double CanvasWidth, double CanvasHeight,
        double Scale, int PixelsWide, int PixelsHigh, double TaggedDpi)
    {
        /// <summary>
        /// Multiplied as long because two int pixel counts above about 46341 each would overflow
        /// int.
        /// </summary>
        public bool FitsCeiling =>
            (long)PixelsWide * PixelsHigh <= EngineConstants.PrintFigure.MaximumPixels;

        /// <summary>The scale content is drawn at to fill the figure's pixels, never below 1.</summary>
        public float SuperSampling => (float)Math.Max(1, Scale);
    }
}
