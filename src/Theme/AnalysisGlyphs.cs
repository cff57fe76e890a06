using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace StratumWin.Theme;

/// <summary>Small line glyphs for analysis modes, menu families, Guide me intents and the empty state.</summary>
public static class AnalysisGlyphs
{
    // Outlines in a 16 × 16 box.
    private const string Bars = "M2,15 V9 M6,15 V4 M10,15 V6 M14,15 V11";
    private const string Box = "M8,1 V4 M8,12 V15 M6,1 H10 M6,15 H10 M4,4 H12 V12 H4 Z M4,8 H12";
    private const string Histogram = "M1,15 V10 H4 V5 H7 V2 H10 V6 H13 V11 H15 V15 Z";
    private const string Curve = "M1,14 C5,14 5,3 8,3 C11,3 11,14 15,14";
    private const string Dots = "M3,12 h0.1 M5,7 h0.1 M7,10 h0.1 M9,5 h0.1 M11,8 h0.1 M13,3 h0.1 M12,12 h0.1";
    private const string Line = "M1,13 L5,8 L9,10 L15,3";
    private const string Pie = "M8,1 A7,7 0 1 1 7.99,1 Z M8,8 V1 M8,8 L14,11";
    private const string Tiles = "M1,1 H15 V15 H1 Z M7,1 V15 M1,9 H7 M7,5 H15";
    private const string Axes = "M8,8 L14,3 M8,8 L2,5 M8,8 L11,15 M1,8 H15 M8,1 V15";
    private const string Limits = "M1,3 H15 M1,13 H15 M1,8 L4,6 L7,10 L10,6 L13,9 L15,8";
    private const string Tree = "M8,1 V5 M3,5 H13 M3,5 V9 M13,5 V9 M1,9 H5 M11,9 H15 M1,9 V13 M5,9 V13";
    private const string Table = "M1,2 H15 V14 H1 Z M1,6 H15 M1,10 H15 M6,2 V14 M11,2 V14";
    private const string Report = "M2,3 H14 M2,6.5 H14 M2,10 H14 M2,13.5 H9";
    private const string Panes = "M1,1 H7 V7 H1 Z M9,1 H15 V7 H9 Z M1,9 H7 V15 H1 Z M9,9 H15 V15 H9 Z";
    private const string Letter = "M3,3 H13 M8,3 V14";
    private const string Rising = "M1,14 L6,9 L9,11 L15,4 M11,4 H15 V8";
    private const string Tray = "M1,9 L4,3 H12 L15,9 V14 H1 Z M1,9 H5 L6,11 H10 L11,9 H15";

    private static string Outline(string key) => key switch
    {
        "familyComparison" or "intentCompare" or "boxWhisker" => Box,
        "familyDistribution" or "intentDescribe" or "histogram" => Histogram,
        "familyRelationship" or "intentRelate" or "scatter" or "bubble" or "dotStrip" or "qqPlot" or "clustering" => Dots,
        "familyComposition" or "pie" => Pie,
        "familyMultivariate" or "biplot" or "correspondenceMap" => Axes,
        "familyControlChart" or "xbarChart" or "imrChart" or "pChart" or "cChart" or "ewmaChart" or "cusumChart" => Limits,
        "intentPredict" => Rising,
        "barChart" or "dotPlot" or "dumbbell" or "pareto" => Bars,
        "density" or "violin" or "ecdf" => Curve,
        "trend" or "regressionPlot" or "slopegraph" or "parallelPlot" or "scree" or "reliabilityPlot" => Line,
        "mosaic" or "treemap" or "heatmap" or "contourPlot" => Tiles,
        "decisionTree" or "randomForest" or "boostedTrees" => Tree,
        "grid" => Table,
        "montage" => Panes,
        "text" => Letter,
        "emptyState" => Tray,
        _ => Report,
    };

    /// <summary>The glyph for a mode key or glyph key, <paramref name="size"/> units square.</summary>
    public static FrameworkElement Icon(string key, double size)
    {
        var path = new Path
        {
            Data = Geometry.Parse(Outline(key)),
            Stroke = SystemColors.ControlTextBrush,
            StrokeThickness = 1.3,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round,
        };
        return new Viewbox
        {
            Width = size,
            Height = size,
            Child = new Canvas { Width = 16, Height = 16, Children = { path } },
        };
    }
}
