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

    /// <summary>The export canvas for <paramref name="aspect"/>: the analysis's own layout
    /// from the engine, else the preference canvas for that aspect.</summary>
    public static ChartExportLayout Layout(StratumWin.Model.Preferences prefs, Dataset ds, string analysisId, string aspect)
    {
        if (analysisId.Length > 0 && ds.ChartExportLayout(analysisId, prefs.ChartExportAspect, aspect) is { } layout)
            return layout;
        var (w, h) = StratumWin.Model.Preferences.ChartCanvas(aspect);
        return new ChartExportLayout(aspect, w, h);
    }

    /// <summary>Copy the chart to the clipboard as an image in <paramref name="format"/>,
    /// or in the format the preferences remember when null. Nothing is copied when the licence refuses.</summary>
    public static void Copy(IChartImageSource chart, string? format, Dataset ds, string analysisId)
    {
        if (!ReportClipboard.AllowedOut()) return;
        var prefs = StratumWin.Model.Preferences.Load();
        var fmt = format ?? StratumWin.Model.ChartCopyMenu.HintRow(prefs.ChartExportFormat);
        var layout = Layout(prefs, ds, analysisId, prefs.ChartExportAspect);
        var bytes = RenderSingleArtifact(SingleArtifactSource(chart), layout.CanvasWidth, layout.CanvasHeight,
                                         prefs.ChartExportScale, fmt);
        if (bytes is null) return;
        var data = new System.Windows.DataObject();
        using (var decode = new System.IO.MemoryStream(bytes))
        {
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmap.StreamSource = decode;
            bitmap.EndInit();
            bitmap.Freeze();
            data.SetImage(bitmap);
        }
        // The encoded file travels too, so a paste keeps the format's own bytes.
        data.SetData(fmt == "TIFF" ? System.Windows.DataFormats.Tiff : fmt, new System.IO.MemoryStream(bytes));
        System.Windows.Clipboard.SetDataObject(data, true);
    }
}

/// <summary>Drawing an image source onto a canvas.</summary>
public static class ChartImageSourceDrawing
{
    /// <summary>Draw the source over the whole <paramref name="w"/> × <paramref name="h"/>
    /// canvas.</summary>
    public static void Draw(this IChartImageSource chart, SKCanvas canvas, float w, float h)
        => chart.RenderInto(canvas, 0, 0, w, h);
}

/// <summary>A caption card drawn over a finished artifact.</summary>
public static class OverlayCard
{
    private const float Inset = 12f;
    private const float Pad = 8f;
    private const float TextSize = 12f;

    /// <summary>Draw <paramref name="card"/>'s text in a white card at the top-left corner;
    /// an empty card draws nothing.</summary>
    public static void Draw(SKCanvas canvas, float w, float h, (Dataset Dataset, string Text) card)
    {
        if (card.Dataset is null || string.IsNullOrEmpty(card.Text)) return;
        using var paint = new SKPaint { Typeface = StratumTheme.Regular, TextSize = TextSize,
                                        IsAntialias = true, Color = SKColors.Black };
        var lines = card.Text.Replace("\r\n", "\n").Split('\n');
        float width = 0;
        foreach (var line in lines) width = Math.Max(width, paint.MeasureText(line));
        float lineH = TextSize * 1.3f;
        var box = new SKRect(Inset, Inset, Math.Min(w - Inset, Inset + width + 2 * Pad),
                             Math.Min(h - Inset, Inset + lines.Length * lineH + 2 * Pad));
        using var fill = new SKPaint { Color = new SKColor(255, 255, 255, 235), IsAntialias = true };
        using var edge = new SKPaint { Color = new SKColor(0, 0, 0, 60), IsAntialias = true,
                                       Style = SKPaintStyle.Stroke, StrokeWidth = 1 };
        canvas.DrawRoundRect(box, 6, 6, fill);
        canvas.DrawRoundRect(box, 6, 6, edge);
        canvas.Save();
        canvas.ClipRect(box);
        for (int i = 0; i < lines.Length; i++)
            SvgEncoder.DrawText(canvas, lines[i], box.Left + Pad, box.Top + Pad + TextSize + i * lineH, paint);
        canvas.Restore();
    }
}
