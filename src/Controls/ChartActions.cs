using System;
using System.Windows.Controls;
using SkiaSharp;
using StratumWin.Charts;
using StratumWin.Export;
using StratumWin.Native;
using StratumWin.Theme;
using WpfControl = System.Windows.Controls.Control;
using WpfOrientation = System.Windows.Controls.Orientation;

namespace StratumWin.Controls;

public static class ChartActions
{
    public const float SingleArtifactMargin = 24f;

    public static readonly (string Tag, string Label)[] AspectChoices =
    [
        ("wide",   "Wide (2 : 1)"),
        ("square", "Square / phone page"),
        ("tall",   "Tall (1 : 2)"),
    ];

    /// <summary>Canvas dimensions for one-off artifacts as a flat image.</summary>
    public static (float W, float H) SingleArtifactCanvas(StratumWin.Model.Preferences prefs)
        => prefs.ChartCanvasSize();

    /// <summary>
    /// One-off artifacts (copy, save a single image) render a decision tree's
    /// whole canvas rather than a single page.
    /// </summary>
    public static IChartImageSource SingleArtifactSource(IChartImageSource chart)
        => chart is DecisionTreePageSource dt ? dt.Canvas : chart;

    /// <param name="w">Logical width in canvas units; pixels at w × scale
    /// when no figure resolution is present.</param>
    /// <param name="figure">Print figure resolution: if present the
    /// artifact is produced at exactly PixelsWide × PixelsHigh.</param>
    /// <param name="card">Card drawn over the finished image.</param>
    public static byte[]? RenderSingleArtifact(
        IChartImageSource chart,
        float w, float h, float scale, string format,
        ChartPrintFigure.Resolved? figure = null,
        (Dataset Dataset, string Text) card = default)
    {
        // Vector formats draw in logical units and ignore scale and figure resolution.
        if (SvgEncoder.Handles(format))
            return SvgEncoder.Render(w, h, c => { chart.Draw(c, w, h); OverlayCard.Draw(c, w, h, card); });

        // Rounding is clamped to at least one pixel because a zero-sized surface cannot be
        // created; for example w 600 at scale 2 gives 1200 px.
        var pxW = figure?.PixelsWide ?? Math.Max(1, (int)Math.Round(w * scale));
        var pxH = figure?.PixelsHigh ?? Math.Max(1, (int)Math.Round(h * scale));
        using var surface = SKSurface.Create(new SKImageInfo(pxW, pxH));
        // Null is returned when Skia cannot allocate the surface, for example when it is too
        // large.
        if (surface is null) return null;
        var sk = surface.Canvas;
        sk.Clear(SKColors.White);
        // With a figure, each axis scales on its own so the logical canvas fills the exact pixel
        // size: 600 wide at 3000 px gives 5, even if this distorts the aspect.
        if (figure is not null) sk.Scale(pxW / w, pxH / h);
        else sk.Scale(scale);
        chart.Draw(sk, w, h);
        OverlayCard.Draw(sk, w, h, card);
        using var image = surface.Snapshot();
        // Figure output is tagged with the figure's DPI. Otherwise the scale is passed on to the
        // encoder.
        return figure is { } f
            ? RasterEncoder.Encode(image, format, f.TaggedDpi, f.TaggedDpi)
            : RasterEncoder.Encode(image, format, scale);
    }

}
