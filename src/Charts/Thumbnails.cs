/*
 * Turns an analysis saved in a Dataset into PNG thumbnail bytes and WPF ImageSources. RenderPng
 * picks a renderer from the mode key. Most renderers ask the Dataset for a list of DrawOps and
 * replay it onto a white SkiaSharp surface through OpsToPng. Charts that support galleries first
 * try GalleryOrNull, which composes one tile per gallery key. Report modes draw tables, and the
 * datasheet draws raw cells. A null means there is nothing to show: RenderPng turns a null from a
 * known mode into the "No data" card and turns exceptions into null. Render applies a card filter
 * table first, and ToBitmap wraps the bytes as a frozen BitmapImage.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Charts;

public static partial class Thumbnails
{
    /// <summary>Chart thumbnail modes: FullChart = the whole chart,
    /// GalleryCell = one tile cell, PreviewCell = the analysis preview card.</summary>
    public const int FullChart = 0;
    /// <summary>
    /// These values are passed unchanged as the cellMode argument of the Dataset display-list
    /// calls. PreviewCell is the default cell mode of RenderPng and of every chart renderer.
    /// Gallery cell callbacks pass GalleryCell, except Histogram, which passes the literal 1.
    /// </summary>
    public const int GalleryCell = 1;
    public const int PreviewCell = 2;

    /// <summary>Charts that pad their own cell, so no extra inset is added
    /// around them when a margin is requested.</summary>
    private static bool RendererAppliesHostInset(string modeKey) =>
        modeKey is "imrChart" or "xbarChart" or "pChart" or "cChart"
                or "cusumChart" or "ewmaChart";

    /// Shared gallery prologue: null for a PreviewCell or without gallery keys;
    /// otherwise the titled gallery surface.
    // keys: the full gallery key list; cell draws one cell's ops for a (key, w, h);
    // strip supplies the legend.
    private static byte[] GalleryOrNull(Dataset ds, string id, int w, int h, int cellMode,
        List<(string Key, string Display)> keys, Func<string, int, int, List<DrawOp>> cell,
        Func<GalleryLegend>? strip = null)
    {
        // A preview card never gets a gallery, even when gallery keys exist. Returning null rather
        // than an image is the signal each caller uses to fall back to its single-chart display
        // list.
        if (cellMode == PreviewCell || keys.Count == 0) return null;
        // The chrome is read for this dataset and analysis id. The title font size comes from
        // preferences loaded on every call, so a changed preference applies to the next render.
        var ch = GalleryComposer.ReadChrome(
            ds, id, Preferences.Load().GalleryTitleFontSize);
        // Only the Key half of each pair reaches the composer, which calls cell back with a key
        // and a cell size. The legend callback runs once here and only when one is given; a null
        // strip passes a null legend.
        return GalleryComposer.Png(w, h, ch, keys.ConvertAll(k => k.Key),
            cell, strip?.Invoke());
    }

    /// Curve gallery cells: the label carriers, the per-key arg closure and the
    /// representative columns as CSV.
    private static (List<(string Key, string Display)> Cells, Func<string, (int, string, string, string)> Args, string Representative) CurveCells(
        Dataset ds, string id, int fallbackCol, string galleryCsv)
    {
        // Cells for this analysis come from the dataset; gallery.Gallery decides whether the
        // analysis is shown as a gallery at all.
        var gallery = ds.CurveGalleryCells(id);
        // When Gallery is false the cell list is empty, so GalleryOrNull returns null and the
        // caller draws a single chart.
        var cells = gallery.Gallery
            ? gallery.Cells.ConvertAll(c => (c.Key, c.Display))
            : new List<(string Key, string Display)>();
        // The lookup is built from every cell whether or not the gallery flag is set; a repeated
        // key keeps its last cell.
        var byKey = new Dictionary<string, Dataset.CurveGalleryCell>();
        foreach (var cell in gallery.Cells) byKey[cell.Key] = cell;
        // The Args closure captures byKey. A known key delegates to that cell's Args with the
        // fallback column and gallery CSV; an unknown key yields the fallback column and three
        // empty strings. Representative is joined with commas, so entries 2 and 5 become "2,5".
        return (
            cells,
            key => byKey.TryGetValue(key, out var cell)
                ? cell.Args(fallbackCol, galleryCsv)
                : (fallbackCol, "", "", ""),
            string.Join(",", gallery.Representative));
    }

    /// <summary>
    /// Unlike CurveCells there is no gallery flag here, so any cell the dataset returns turns the
    /// gallery on. Args maps a key to the column, params CSV, gallery CSV and group key to draw
    /// with.
    /// </summary>
    private static (List<(string Key, string Display)> Cells, Func<string, (int ChartCol, string ChartParams, string ChartGalleryCsv, string GroupKey)> Args) DistCells(
        Dataset ds, string id, int col, string paramsCsv, string galleryCsv)
    {
        var catGallery = ds.DistGalleryCells(id);
        // A repeated key keeps its last cell.
        var byKey = new Dictionary<string, Dataset.DistGalleryCell>();
        foreach (var c in catGallery) byKey[c.Key] = c;
        // A cell whose Param is 3 maps to (3, "3", "", ""): that parameter alone, with no gallery
        // CSV and no group. A cell with a negative Param, or a key that is not in the list, keeps
        // the configured column, params CSV and gallery CSV, and uses the key itself as the group
        // key.
        return (
            catGallery.ConvertAll(c => (c.Key, c.Display)),
            key => byKey.TryGetValue(key, out var c) && c.Param >= 0
                ? (c.Param, c.Param.ToString(), "", "")
                : (col, paramsCsv, galleryCsv, key)
        );
    }

    /// <summary>
    /// Returns null when the mode has no thumbnail, when a renderer throws, or when the margin path
    /// gets no inner image. A known mode with nothing to draw gets the empty-state card instead.
    /// </summary>
    public static byte[] RenderPng(Dataset ds, string modeKey, string analysisId,
        int w = 480, int h = 480, int cellMode = PreviewCell,
        // A positive margin renders the image inset by that many points on a
        // white backing.
        float margin = 0,
        // null entitles every pane.
        Func<string, bool> paneEntitled = null)
    {
        // The margin path renders the chart smaller through a call without a margin, then pastes
        // that image onto a full-size white surface. Example: w = h = 480, margin 10 and a
        // histogram that is not a preview cell. The extra inset is 16, so m = 26, iw = 480 - 52 =
        // 428 and ih = 480 - 36 = 444, and the inner image is drawn at (26, 10).
        if (margin > 0)
        {
            // Extra padding inside the margin: none for charts that pad
            // themselves, 4 for a preview cell, 16 otherwise.
            float gallery = RendererAppliesHostInset(modeKey)
                ? 0f : cellMode == PreviewCell ? 4f : 16f;

            // m is used only as the horizontal offset. The vertical offset is margin alone, and ih
            // subtracts the extra inset once rather than twice.
            float m = margin + gallery;
            int iw = w - (int)Math.Round(2 * margin + 2 * gallery);
            int ih = h - (int)Math.Round(2 * margin + gallery);

            // Both sizes are clamped to at least 1, so a large margin cannot ask for a zero or
            // negative surface. This call leaves margin at 0, so it goes straight to the switch
            // below instead of recursing again.
            byte[] png = RenderPng(ds, modeKey, analysisId, Math.Max(1, iw),
                Math.Max(1, ih), cellMode, paneEntitled: paneEntitled);
            // A null inner image, from an unknown mode or a failed render, stays null rather than
            // becoming a blank white card.
            if (png == null) return null;

            using var surface = SKSurface.Create(new SKImageInfo(w, h));
            // If the full-size surface cannot be created, the smaller inner PNG is returned
            // without its white border.
            if (surface == null) return png;
            surface.Canvas.Clear(SKColors.White);
            using (var inner = SKBitmap.Decode(png))
            {
                // An inner PNG that does not decode leaves only the white backing.
                if (inner != null)
                    surface.Canvas.DrawBitmap(inner, m, margin);
            }
            // If encoding fails, the unpadded inner PNG is returned instead.
            using (var snap = surface.Snapshot())
            using (var img = snap.Encode(SKEncodedImageFormat.Png, 100))
                return img?.ToArray() ?? png;
        }
        // Only the switch is inside the try: an exception from any renderer becomes null, so a
        // broken analysis shows no thumbnail instead of failing the caller. The margin path above
        // is not covered.
        try
        {
            // Several keys share a renderer. barChart, dotPlot and dumbbell use Bar; the six
            // control chart kinds use ControlChart; randomForest and boostedTrees use Ensemble.
            // text, grid and the report modes ignore cellMode, and grid also ignores the analysis
            // id. montage is the only mode that receives paneEntitled.
            byte[] png2 = modeKey switch
            {
                "histogram" => Histogram(ds, analysisId, w, h, cellMode),
                "boxWhisker" => BoxWhisker(ds, analysisId, w, h, cellMode),
                "violin" => Violin(ds, analysisId, w, h, cellMode),
                "density" => Density(ds, analysisId, w, h, cellMode),
                "ecdf" => Ecdf(ds, analysisId, w, h, cellMode),
                "dotStrip" => DotStrip(ds, analysisId, w, h, cellMode),
                "scatter" => Scatter(ds, analysisId, w, h, cellMode),
                "bubble" => Bubble(ds, analysisId, w, h, cellMode),
                "qqPlot" => QQ(ds, analysisId, w, h, cellMode),
                "barChart" => Bar(ds, analysisId, w, h, cellMode),
                "dotPlot" => Bar(ds, analysisId, w, h, cellMode),
                "dumbbell" => Bar(ds, analysisId, w, h, cellMode),
                "slopegraph" => Slopegraph(ds, analysisId, w, h, cellMode),
                "parallelPlot" => ParallelPlot(ds, analysisId, w, h, cellMode),
                "heatmap" => Heatmap(ds, analysisId, w, h, cellMode),
                "contourPlot" => ContourPlot(ds, analysisId, w, h, cellMode),
                "trend" => Trend(ds, analysisId, w, h, cellMode),
                "mosaic" => Mosaic(ds, analysisId, w, h, cellMode),
                "pie" => Pie(ds, analysisId, w, h, cellMode),
                "treemap" => Treemap(ds, analysisId, w, h, cellMode),
                "pareto" => Pareto(ds, analysisId, w, h, cellMode),
                "scree" => Scree(ds, analysisId, w, h, cellMode),
                "reliabilityPlot" => ReliabilityPlot(ds, analysisId, w, h, cellMode),
                "biplot" => Biplot(ds, analysisId, w, h, cellMode),
                "correspondenceMap" => CorrespondenceMap(ds, analysisId, w, h, cellMode),
                "regressionPlot" => RegressionPlot(ds, analysisId, w, h, cellMode),
                "decisionTree" => DecisionTree(ds, analysisId, w, h, cellMode),
                "clustering" => Clustering(ds, analysisId, w, h, cellMode),
                "xbarChart" or "ewmaChart" or "cusumChart"
                    or "pChart" or "cChart" or "imrChart" => ControlChart(ds, analysisId, w, h, cellMode),
                "montage" => Montage(ds, analysisId, w, h, cellMode, paneEntitled),
                "text" => TextCardPainter.Png(ds, analysisId, w, h),
                "randomForest" => Ensemble(ds, analysisId, w, h, cellMode),
                "boostedTrees" => Ensemble(ds, analysisId, w, h, cellMode),
                "grid" => Datasheet(ds, w, h),
                "processCapability" => ProcessCapability(ds, analysisId, w, h, cellMode),
                // The report modes render their tables.
                "twoSample" or "regression" or "anova" or "anova2"
                    or "manova" or "summary" or "results" or "frequencies" or "missingData"
                    or "reliability" or "correlation" or "differences"
                    or "pca" or "modelComparison"
                    or "correspondence" or "clusterCenters" or "contingencyTable"
                    or "repeatedMeasures"
                    => ReportSections(ReportContentFor(ds, modeKey, analysisId, true), w, h),
                _ => UnsupportedMode,
            };
            // UnsupportedMode yields no thumbnail; an empty result gets the
            // empty-state card.
            if (ReferenceEquals(png2, UnsupportedMode)) return null;
            // Only a null from a known mode becomes the empty-state card; the identity test above
            // has already turned UnsupportedMode into null.
            return png2 ?? EmptyStateCard(w, h);
        }
        catch
        {
            // Every exception is swallowed, so callers get the same null for a failed render as
            // for an unknown mode.
            return null;
        }
    }

    /// <summary>
    /// Draws a dashed outline around one montage slot. A slot with zero or negative width or height
    /// draws nothing.
    /// </summary>
    internal static void DrawSlotSketch(SKCanvas canvas, MontageSlot s)
    {
        if (s.Width <= 0 || s.Height <= 0) return;
        // The dash draws 5 units and skips 4, starting at phase 0. The effect is disposed when the
        // method ends, after the paint that refers to it, since using variables dispose in reverse
        // order.
        using var path = SKPathEffect.CreateDash([5, 4], 0);
        // Mid gray at alpha round(0.35 * 255) = 89, drawn as a 1-point antialiased stroke.
        using var p = new SKPaint
        {
            Color = new SKColor(0x88, 0x88, 0x88, (byte)Math.Round(0.35 * 255)),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1f,
            PathEffect = path,
        };
        const float radius = 8f;
        // The rectangle is pulled in half a point on every side. The 1-point stroke is centred on
        // the edge, so this keeps it inside the slot instead of half outside.
        canvas.DrawRoundRect(new SKRect((float)s.X + 0.5f, (float)s.Y + 0.5f,
            (float)(s.X + s.Width) - 0.5f, (float)(s.Y + s.Height) - 0.5f), radius, radius, p);
    }

    /// <summary>
    /// Draws a centred glyph and a localized caption on white. If the surface cannot be created, an
    /// empty array is returned.
    /// </summary>
    private static byte[] EmptyStateCard(int w, int h)
    {
        using var surface = SKSurface.Create(new SKImageInfo(w, h));
        if (surface == null) return Array.Empty<byte>();
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);

        // Sizes scale with the width only. At 480 x 480 the glyph is 96 wide, left is 192, and top
        // is 172.8 - 48 = 124.8, so the glyph is centred horizontally on 36% of the height.
        float glyphSize = w * 0.20f;
        float left = (w - glyphSize) / 2f, top = h * 0.36f - glyphSize / 2f;
        EmptyStateCanvas.DrawGlyph(canvas, left, top, glyphSize);

        using var textPaint = new SKPaint
        {
            Color = new SKColor(128, 128, 128), IsAntialias = true,
            TextSize = w * 0.075f, TextAlign = SKTextAlign.Center,
            Typeface = SKTypeface.FromFamilyName("Segoe UI", SKFontStyle.Bold),
        };
        // The caption baseline is at 52% of the height, and the text size is 7.5% of the width (36
        // at w = 480). The paint's Center alignment centres it on w / 2.
        canvas.DrawText(Loc.T("No data"), w / 2f, h * 0.52f, textPaint);
        using var snap = surface.Snapshot();
        using var img = snap.Encode(SKEncodedImageFormat.Png, 100);
        return img.ToArray();
    }

    /// <summary>
    /// Returns null when there is no config or no column. Gallery cells come from CurveCells, and
    /// each cell's display list gets the representative columns and the cell key. Otherwise the
    /// whole chart is drawn with empty representative and key strings and the caller's cellMode.
    /// </summary>
    private static byte[] Histogram(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var cfg = ds.GetHistogram(id);
        if (cfg == null || cfg.Col < 0) return null;
        var cells = CurveCells(ds, id, cfg.Col, cfg.GalleryCsv);
        var pngGallery = GalleryOrNull(ds, id, w, h, cellMode, cells.Cells,
            (c, cw, ch) => ds.HistogramDisplayList(cfg.Col, cfg.Rule, cfg.Bins, cfg.BinWidth, cfg.Flags,
                cfg.StatsMask, cfg.ShowStats != 0, cfg.NormalityCode, cw, ch, cfg.PartitionsCsv,
                cells.Representative, c, 1, id, ""),
            () => ds.HistogramGalleryLegend(cfg.Col, cfg.Flags, cfg.PartitionsCsv, id));
        if (pngGallery != null) return pngGallery;
        return OpsToPng(ds.HistogramDisplayList(cfg.Col, cfg.Rule, cfg.Bins, cfg.BinWidth, cfg.Flags, cfg.StatsMask,
            cfg.ShowStats != 0, cfg.NormalityCode, w, h, cfg.PartitionsCsv,
            "", "", cellMode, id, ""), w, h);
    }

    /// <summary>
    /// Gallery cells come from DistCells. Each cell still draws from the configured column and
    /// params CSV, with the cell key passed alongside. The legend also gets the gallery CSV and the
    /// ParamGallery flag.
    /// </summary>
    private static byte[] BoxWhisker(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var cfg = ds.GetBoxWhisker(id);
        if (cfg == null || cfg.Col < 0) return null;
        var cells = DistCells(ds, id, cfg.Col, cfg.ParamsCsv, cfg.GalleryCsv);
        var bwPng = GalleryOrNull(ds, id, w, h, cellMode, cells.Cells,
            (c, cw, ch) => ds.BoxWhiskerDisplayList(cfg.Col, cfg.WhiskerType, cfg.Flags,
                cfg.TrendType, cfg.StatsMask, cfg.PartitionsCsv, "", cfg.ParamsCsv, cfg.DataGroupsCsv,
                c, id, "", GalleryCell, cw, ch),
            () => ds.BoxWhiskerGalleryLegend(cfg.Col, cfg.WhiskerType, cfg.Flags, cfg.TrendType, cfg.PartitionsCsv,
                cfg.GalleryCsv, cfg.ParamsCsv, cfg.DataGroupsCsv, cfg.ParamGallery != 0, id));
        if (bwPng != null) return bwPng;
        return OpsToPng(ds.BoxWhiskerDisplayList(cfg.Col, cfg.WhiskerType, cfg.Flags, cfg.TrendType, cfg.StatsMask,
            cfg.PartitionsCsv, "", cfg.ParamsCsv, cfg.DataGroupsCsv, "", id, "", cellMode, w, h), w, h);
    }

    // ---- Control charts ----

    // Gallery cells render in GalleryCell mode; otherwise the chart draws
    // whole at the requested mode.
    private static byte[] ControlChart(Dataset ds, string id, int w, int h,
        int cellMode = PreviewCell)
    {
        // A negative ValueCol yields null, which RenderPng shows as the empty-state card.
        var cfg = ds.GetControlChart(id);
        if (cfg == null || cfg.ValueCol < 0) return null;
        // The gallery keys come straight from the dataset, and each key is passed to the display
        // list with GalleryCell. The whole-chart call uses an empty key.
        var ccPng = GalleryOrNull(ds, id, w, h, cellMode, ds.ControlChartGalleryKeys(id),
            (key, cw, ch) => ds.ControlChartDisplayList(id, key, GalleryCell, cw, ch),
            () => ds.ControlChartGalleryLegend(id));
        if (ccPng != null) return ccPng;
        return OpsToPng(ds.ControlChartDisplayList(id, "", cellMode, w, h), w, h);
    }

    // Draws SkiaSharp directly rather than through OpsToPng.
    private static byte[] ProcessCapability(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        // The surface is created before anything is drawn. If DrawProcessCapability returns false,
        // the surface is discarded and null is returned, which RenderPng turns into the
        // empty-state card.
        using var surface = SKSurface.Create(new SKImageInfo(w, h));
        if (surface == null) return null;
        surface.Canvas.Clear(SKColors.White);
        if (!DrawProcessCapability(surface.Canvas, ds, id, w, h, cellMode)) return null;
        using var snap = surface.Snapshot();
        using var img = snap.Encode(SKEncodedImageFormat.Png, 90);
        return img?.ToArray();
    }

    // The process capability tables in report order: Indices, then
    // Performance, then Fit; empty tables are skipped.
    private static IEnumerable<(string, ReportTable)> Sections(ProcessCapabilityReport rep)
    {
        // Indices is yielded even when it has no cells. Performance needs at least one cell text.
        // Fit may be null, and the property pattern rejects both a null and an empty table.
        yield return (Loc.T("Capability Indices"), rep.Indices);
        if (rep.Performance.CellTexts.Count > 0)
            yield return (Loc.T("Nonconforming (PPM)"), rep.Performance);
        if (rep.Fit is { CellTexts.Count: > 0 } fit)
            yield return (Loc.T("Fit"), fit);
    }

    /// <summary>
    /// Follows the box-and-whisker path, adding the inner, scale, bandwidth rule and bandwidth
    /// settings to both the cell call and the whole-chart call.
    /// </summary>
    private static byte[] Violin(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var cfg = ds.GetViolin(id);
        if (cfg == null || cfg.Col < 0) return null;
        var cells = DistCells(ds, id, cfg.Col, cfg.ParamsCsv, cfg.GalleryCsv);
        var violinPng = GalleryOrNull(ds, id, w, h, cellMode, cells.Cells,
            (c, cw, ch) => ds.ViolinDisplayList(cfg.Col, cfg.Flags, cfg.TrendType, cfg.StatsMask, cfg.Inner, cfg.Scale,
                cfg.BandwidthRule, cfg.Bandwidth, cfg.PartitionsCsv,
                "", cfg.ParamsCsv, cfg.DataGroupsCsv, c,
                id, "", GalleryCell, cw, ch),
            () => ds.ViolinGalleryLegend(cfg.Col, cfg.Flags, cfg.TrendType, cfg.PartitionsCsv,
                cfg.GalleryCsv, cfg.ParamsCsv, cfg.DataGroupsCsv, cfg.ParamGallery != 0, id));
        if (violinPng != null) return violinPng;
        return OpsToPng(ds.ViolinDisplayList(cfg.Col, cfg.Flags, cfg.TrendType, cfg.StatsMask, cfg.Inner, cfg.Scale,
            cfg.BandwidthRule, cfg.Bandwidth, cfg.PartitionsCsv, "", cfg.ParamsCsv, cfg.DataGroupsCsv,
            "", id, "", cellMode, w, h), w, h);
    }

    /// <summary>
    /// Uses CurveCells. The cell callback passes an empty string in the representative slot, while
    /// the legend gets cells.Representative.
    /// </summary>
    private static byte[] Density(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var cfg = ds.GetDensity(id);
        if (cfg == null || cfg.Col < 0) return null;
        var cells = CurveCells(ds, id, cfg.Col, cfg.GalleryCsv);
        var densityPng = GalleryOrNull(ds, id, w, h, cellMode, cells.Cells,
            (c, cw, ch) => ds.DensityDisplayList(cfg.Col, cfg.Flags, cfg.BandwidthRule,
                cfg.Bandwidth, cfg.PartitionsCsv, "", cfg.ParamsCsv,
                c, id, "", GalleryCell, cw, ch),
            () => ds.DensityGalleryLegend(cfg.Col, cfg.Flags, cfg.BandwidthRule, cfg.Bandwidth,
                cfg.PartitionsCsv, cells.Representative, id));
        if (densityPng != null) return densityPng;
        return OpsToPng(ds.DensityDisplayList(cfg.Col, cfg.Flags, cfg.BandwidthRule,
            cfg.Bandwidth, cfg.PartitionsCsv, "", cfg.ParamsCsv,
            "", id, "", cellMode, w, h), w, h);
    }

    /// <summary>
    /// Unlike Density, ECDF cells get cells.Representative in the display list as well as in the
    /// legend.
    /// </summary>
    private static byte[] Ecdf(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var cfg = ds.GetEcdf(id);
        if (cfg == null || cfg.Col < 0) return null;
        var cells = CurveCells(ds, id, cfg.Col, cfg.GalleryCsv);
        var ecdfPng = GalleryOrNull(ds, id, w, h, cellMode, cells.Cells,
            (c, cw, ch) => ds.EcdfDisplayList(cfg.Col, cfg.Flags, cfg.PartitionsCsv, cells.Representative,
                cfg.ParamsCsv, c, id, "", GalleryCell, cw, ch),
            () => ds.EcdfGalleryLegend(cfg.Col, cfg.Flags, cfg.PartitionsCsv, cells.Representative, id));
        if (ecdfPng != null) return ecdfPng;
        return OpsToPng(ds.EcdfDisplayList(cfg.Col, cfg.Flags, cfg.PartitionsCsv, "",
            cfg.ParamsCsv, "", id, "", cellMode, w, h), w, h);
    }

    /// <summary>
    /// Adds the layout and data groups. As with ECDF, both the cells and the legend get the
    /// representative columns.
    /// </summary>
    private static byte[] DotStrip(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var cfg = ds.GetDotStrip(id);
        if (cfg == null || cfg.Col < 0) return null;
        var cells = CurveCells(ds, id, cfg.Col, cfg.GalleryCsv);
        var dotStripPng = GalleryOrNull(ds, id, w, h, cellMode, cells.Cells,
            (c, cw, ch) => ds.DotStripDisplayList(cfg.Col, cfg.Flags, cfg.Layout, cfg.PartitionsCsv,
                cells.Representative, cfg.ParamsCsv, cfg.DataGroupsCsv,
                c, id, "", GalleryCell, cw, ch),
            () => ds.DotStripGalleryLegend(cfg.Col, cfg.Flags, cfg.Layout, cfg.PartitionsCsv, cells.Representative,
                cfg.DataGroupsCsv, id));
        if (dotStripPng != null) return dotStripPng;
        return OpsToPng(ds.DotStripDisplayList(cfg.Col, cfg.Flags, cfg.Layout, cfg.PartitionsCsv,
            "", cfg.ParamsCsv, cfg.DataGroupsCsv,
            "", id, "", cellMode, w, h), w, h);
    }

    /// <summary>
    /// There is no config check and no early null. Whether anything draws is left to the dataset
    /// calls, and an empty op list ends as the empty-state card through OpsToPng's null. In gallery
    /// mode each key is passed twice.
    /// </summary>
    private static byte[] Bar(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var kinds = ds.BarGalleryKeys(id);
        var barPng = GalleryOrNull(ds, id, w, h, cellMode, kinds,
            (key, cw, ch) => ds.BarDisplayList(cw, ch, id, key, key, GalleryCell),
            () => ds.BarGalleryLegend(id));
        if (barPng != null) return barPng;
        return OpsToPng(ds.BarDisplayList(w, h, id, "", "", cellMode), w, h);
    }

    /// <summary>
    /// A trend with no dependent variables returns null before any gallery work is done.
    /// </summary>
    private static byte[] Trend(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var cfg = ds.GetTrend(id);
        if (cfg == null || cfg.DepVars.Count == 0) return null;
        var kinds = ds.TrendGalleryKeys(id);
        var trendPng = GalleryOrNull(ds, id, w, h, cellMode, kinds,
            (key, cw, ch) => ds.TrendDisplayList(cw, ch, id, key, key, GalleryCell),
            () => ds.TrendGalleryLegend(id));
        if (trendPng != null) return trendPng;
        return OpsToPng(ds.TrendDisplayList(w, h, id, "", "", cellMode), w, h);
    }

    /// <summary>
    /// Has no gallery path; the caller's cell mode goes straight to the display list.
    /// </summary>
    private static byte[] Slopegraph(Dataset ds, string id, int w, int h, int cellMode = PreviewCell) =>
        OpsToPng(ds.SlopegraphDisplayList(w, h, id, cellMode), w, h);

    /// <summary>
    /// Has no gallery path, like Slopegraph.
    /// </summary>
    private static byte[] ParallelPlot(Dataset ds, string id, int w, int h, int cellMode = PreviewCell) =>
        OpsToPng(ds.ParallelPlotDisplayList(w, h, id, cellMode), w, h);

    /// <summary>
    /// Passes no legend callback, so the gallery composer receives a null legend.
    /// </summary>
    private static byte[] Heatmap(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var kinds = ds.HeatmapGalleryKeys(id);
        var heatmapPng = GalleryOrNull(ds, id, w, h, cellMode, kinds,
            (key, cw, ch) => ds.HeatmapDisplayList(cw, ch, id, key, key, GalleryCell));
        if (heatmapPng != null) return heatmapPng;
        return OpsToPng(ds.HeatmapDisplayList(w, h, id, "", "", cellMode), w, h);
    }

    /// <summary>
    /// Like Heatmap, the gallery has no legend.
    /// </summary>
    private static byte[] ContourPlot(Dataset ds, string id, int w, int h,
        int cellMode = PreviewCell)
    {
        var kinds = ds.ContourPlotGalleryKeys(id);
        var contourPng = GalleryOrNull(ds, id, w, h, cellMode, kinds,
            (key, cw, ch) => ds.ContourPlotDisplayList(cw, ch, id, key, key,
                GalleryCell));
        if (contourPng != null) return contourPng;
        return OpsToPng(ds.ContourPlotDisplayList(w, h, id, "", "", cellMode), w, h);
    }

    /// <summary>
    /// Single-chart only, with no gallery keys.
    /// </summary>
    private static byte[] Scree(Dataset ds, string id, int w, int h,
        int cellMode = PreviewCell) =>
        OpsToPng(ds.ScreeDisplayList(w, h, id, "", cellMode), w, h);

    private static byte[] ReliabilityPlot(Dataset ds, string id, int w, int h,
        int cellMode = PreviewCell) =>
        OpsToPng(ds.ReliabilityPlotDisplayList(w, h, id, "", cellMode), w, h);

    private static byte[] Biplot(Dataset ds, string id, int w, int h, int cellMode = PreviewCell) =>
        OpsToPng(ds.BiplotDisplayList(w, h, id, "", cellMode), w, h);

    private static byte[] CorrespondenceMap(Dataset ds, string id, int w, int h,
        int cellMode = PreviewCell) =>
        OpsToPng(ds.CorrespondenceMapDisplayList(w, h, id, "", cellMode), w, h);

    private static byte[] Clustering(Dataset ds, string id, int w, int h, int cellMode = PreviewCell) =>
        OpsToPng(ds.ClusteringDisplayList(w, h, id, "", cellMode), w, h);

    /// <summary>
    /// Same gallery-then-whole-chart pattern as Pie, Treemap and Pareto, with a legend strip.
    /// </summary>
    private static byte[] Mosaic(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var kinds = ds.MosaicGalleryKeys(id);
        var mosaicPng = GalleryOrNull(ds, id, w, h, cellMode, kinds,
            (key, cw, ch) => ds.MosaicDisplayList(cw, ch, id, key, key, GalleryCell),
            () => ds.MosaicGalleryLegend(id));
        if (mosaicPng != null) return mosaicPng;
        return OpsToPng(ds.MosaicDisplayList(w, h, id, "", "", cellMode), w, h);
    }

    private static byte[] Pie(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var kinds = ds.PieGalleryKeys(id);
        var piePng = GalleryOrNull(ds, id, w, h, cellMode, kinds,
            (key, cw, ch) => ds.PieDisplayList(cw, ch, id, key, key, GalleryCell),
            () => ds.PieGalleryLegend(id));
        if (piePng != null) return piePng;
        return OpsToPng(ds.PieDisplayList(w, h, id, "", "", cellMode), w, h);
    }

    private static byte[] Treemap(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var kinds = ds.TreemapGalleryKeys(id);
        var treemapPng = GalleryOrNull(ds, id, w, h, cellMode, kinds,
            (key, cw, ch) => ds.TreemapDisplayList(cw, ch, id, key, key, GalleryCell),
            () => ds.TreemapGalleryLegend(id));
        if (treemapPng != null) return treemapPng;
        return OpsToPng(ds.TreemapDisplayList(w, h, id, "", "", cellMode), w, h);
    }

    private static byte[] Pareto(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var kinds = ds.ParetoGalleryKeys(id);
        var paretoPng = GalleryOrNull(ds, id, w, h, cellMode, kinds,
            (key, cw, ch) => ds.ParetoDisplayList(cw, ch, id, key, key, GalleryCell),
            () => ds.ParetoGalleryLegend(id));
        if (paretoPng != null) return paretoPng;
        return OpsToPng(ds.ParetoDisplayList(w, h, id, "", "", cellMode), w, h);
    }

    /// <summary>
    /// Single-chart only; the caller's cell mode is passed through.
    /// </summary>
    private static byte[] DecisionTree(Dataset ds, string id, int w, int h, int cellMode = PreviewCell) =>
        OpsToPng(ds.DecisionTreeDisplayList(w, h, id, cellMode), w, h);

    /// <summary>
    /// Shared by randomForest and boostedTrees. The mode key is not passed on, so both draw from
    /// the analysis id alone.
    /// </summary>
    private static byte[] Ensemble(Dataset ds, string id, int w, int h, int cellMode = PreviewCell) =>
        OpsToPng(ds.EnsembleDisplayList(w, h, id, cellMode), w, h);

    // Datasheet: data-source default card, a header band over striped rows of
    // the first columns. Paints the pane white first.
    private static byte[] Datasheet(Dataset ds, int w, int h)
    {
        // A dataset with no columns yields null, which RenderPng shows as the empty-state card. At
        // most five columns are shown, each an equal share of the width: at w = 480 each column is
        // 96 points wide.
        if (ds.ColumnCount == 0) return null;
        int showCols = Math.Min(5, ds.ColumnCount);
        float colW = (float)w / showCols;
        using var surface = SKSurface.Create(new SKImageInfo(w, h));
        if (surface == null) return null;
        var c = surface.Canvas;
        c.Clear(SKColors.White);

        using var headerBg = new SKPaint { Color = new SKColor(0xEC, 0xEC, 0xEC) };
        using var oddBg = new SKPaint { Color = new SKColor(245, 245, 245) };
        using var line = new SKPaint { Color = new SKColor(204, 204, 204), StrokeWidth = 1 };
        using var hbMain = new SKPaint { Color = SKColors.Black, TextSize = 9,
            IsAntialias = true, Typeface = SKTypeface.FromFamilyName("Segoe UI", SKFontStyle.Bold) };
        using var txt = new SKPaint { Color = new SKColor(0x33, 0x33, 0x33), TextSize = 9,
            IsAntialias = true, Typeface = SKTypeface.FromFamilyName("Segoe UI") };

        // The header band is 16 points tall, and column names sit on baseline 11.
        c.DrawRect(0, 0, w, 16, headerBg);
        for (int col = 0; col < showCols; col++)
            Txt(ds.ColumnNames[col], col, 11, hbMain);
        c.DrawLine(0, 16, w, 16, line);

        // Rows are 12 points tall below the header. At h = 480, (480 - 16) / 12 = 38.67 truncates
        // to 38 rows, or fewer if the dataset has fewer rows.
        int rows = (int)((h - 16) / 12f);
        long n = Math.Min(ds.RowCount, rows);
        for (int r = 0; r < n; r++)
        {
            float y = 16 + r * 12;
            // Every second row gets the light stripe, starting with the second row.
            if (r % 2 == 1) c.DrawRect(0, y, w, 12, oddBg);
            // Each cell's baseline sits 3 points above the bottom edge of its row.
            for (int col = 0; col < showCols; col++)
                Txt(ds.Cell(r, col), col, y + 12 - 3, txt);
        }
        using var snap = surface.Snapshot();
        using var img = snap.Encode(SKEncodedImageFormat.Png, 90);
        return img?.ToArray();

        // A column counts as CatText only when its type is listed; columns past the end of
        // ColumnTypes count as not CatText.
        bool IsQual(int col) => col < ds.ColumnTypes.Count && ds.ColumnTypes[col] == StratumColumnType.CatText;
        // Each text is clipped to its column, stopping 4 points short of the next one, so long
        // values are cut off instead of overlapping. CatText columns are right-aligned 8 points in
        // from the column's right edge; other columns are left-aligned 4 points in. Save and
        // Restore limit the clip to one cell. The paint is shared across calls, so its alignment
        // is set again on each call.
        void Txt(string text, int col, float baseline, SKPaint paint)
        {
            float x = col * colW;
            c.Save();
            c.ClipRect(new SKRect(x, baseline - 12, x + colW - 4, baseline + 3));
            bool q = IsQual(col);
            paint.TextAlign = q ? SKTextAlign.Right : SKTextAlign.Left;
            c.DrawText(text ?? "", q ? x + colW - 8 : x + 4, baseline, paint);
            c.Restore();
        }
    }

    /// <summary>
    /// Maps the modes that produce a full report bundle; every other key gives null.
    /// </summary>
    private static ReportBundle ReportBundleFor(Dataset ds, string modeKey, string analysisId) =>
        modeKey switch
        {
            "differences" => DefaultDifferences(ds, analysisId),
            "modelComparison" => ds.ModelComparison(analysisId),
            "manova" => DefaultManova(ds, analysisId),
            "twoSample" => DefaultTwoSample(ds, analysisId),
            _ => null,
        };

    /// <summary>
    /// Gives one table per mode. summary and correlation are built directly, the bundle modes
    /// contribute their Table, a null bundle gives null, and unknown keys give null.
    /// </summary>
    private static ReportTable ReportTableFor(Dataset ds, string modeKey, string analysisId) =>
        modeKey switch
        {
            "summary" => DefaultSummary(ds, analysisId),
            "correlation" => DefaultCorrelation(ds, analysisId),
            "differences" => DefaultDifferences(ds, analysisId)?.Table,
            "modelComparison" => ds.ModelComparison(analysisId)?.Table,
            "clusterCenters" => ds.ClusterCenters(analysisId)?.Table,
            "twoSample" => DefaultTwoSample(ds, analysisId)?.Table,
            "manova" => DefaultManova(ds, analysisId)?.Table,
            _ => null,
        };

    // The saved two-sample config, or the defaults; parameter, group and pair
    // columns are resolved by name.
    private static ReportBundle DefaultTwoSample(Dataset ds, string analysisId = "")
    {
        // An empty analysis id skips the saved config, and a lookup that returns null also falls
        // back to the defaults.
        var d = (analysisId.Length > 0 ? ds.TwoSampleConfig(analysisId) : null)
                ?? ds.TwoSampleDefaults();
        var paramCols = new List<int>();
        // Each parameter name is matched to the first column with exactly that name, and names
        // that match nothing are dropped. Parameters named A and B found at columns 0 and 3 become
        // "0,3".
        foreach (var n in d.Params)
            for (int i = 0; i < ds.ColumnNames.Count; i++)
                if (ds.ColumnNames[i] == n) { paramCols.Add(i); break; }
        int gc = -1;
        for (int i = 0; i < ds.ColumnNames.Count; i++) if (ds.ColumnNames[i] == d.GroupColumn) { gc = i; break; }
        // Without at least one parameter column and the group column no test is run, and null is
        // returned.
        if (paramCols.Count == 0 || gc < 0) return null;
        int pc = -1;
        // The pair column is optional: an empty name, or a name that is not found, leaves it at
        // -1.
        for (int i = 0; i < ds.ColumnNames.Count; i++) if (d.PairColumn.Length > 0 && ds.ColumnNames[i] == d.PairColumn) { pc = i; break; }
        return ds.TwoSample(string.Join(",", paramCols), gc,
            d.GroupLevelI, d.GroupLevelII, d.AltHyp, d.NormTest, d.VarianceMode,
            d.PairData, pc, d.SwapGroups, d.ConfidencePercent, d.TestValue, d.ShowStudent, d.ShowWilcoxon,
            d.ShowVarianceTest, d.ShowDifference, d.ShowCohenD, d.ShowHedgesG, d.ShowTOST,
            d.EquivalenceLower, d.EquivalenceUpper, d.ShowCount, d.ShowMean,
            d.ShowMedian, d.ShowStdDev, d.ShowSEM, d.ShowVariance, d.ShowNorm, d.Transposed);
    }

    private static ReportBundle DefaultDifferences(Dataset ds, string analysisId = "")
    {
        // Subgroup and parameter names are converted with the discrete column list.
        var disc = ds.DiscreteColumns();
        var d = (analysisId.Length > 0 ? ds.DifferencesConfig(analysisId) : null)
                ?? ds.DifferencesDefaults();
        return ds.Differences(d.InclMissing, d.ShowSparse, NamesToCsv(d.SubGroups, disc), NamesToCsv(d.Parameters, disc));
    }

    private static AnovaReport DefaultFrequencies(Dataset ds, string analysisId = "")
    {
        // Parameters and subgroups are converted with the discrete column list; the mode, the
        // goodness-of-fit setting and the expected values pass through as saved.
        var disc = ds.DiscreteColumns();
        var d = (analysisId.Length > 0 ? ds.FrequenciesConfig(analysisId) : null)
                ?? ds.FrequenciesDefaults();
        return ds.FrequenciesSections(d.Mode, d.GoodnessOfFit,
            NamesToCsv(d.Parameters, disc), NamesToCsv(d.Subgroups, disc), d.Expected);
    }

    private static AnovaReport DefaultCorrespondence(Dataset ds, string analysisId = "")
    {
        var d = (analysisId.Length > 0 ? ds.CorrespondenceConfig(analysisId) : null)
                ?? ds.CorrespondenceDefaults();
        // The row and column variables are passed as saved, and the fifth argument is passed as
        // null.
        return ds.CorrespondenceSections(d.RowVar, d.ColVar, d.InclMissing,
            d.Frequency, null, d.Dims);
    }

    private static byte[] RegressionPlot(Dataset ds, string id, int w, int h, int cellMode = PreviewCell) =>
        OpsToPng(ds.RegressionPlotDisplayList(w, h, id, "", cellMode), w, h);

    private static AnovaReport DefaultAnova2Report(Dataset ds, string analysisId = "")
    {
        // Responses and covariates are resolved against the numeric columns. Factors go through
        // IndicesInPickOrder against the discrete columns, unlike the other names here, which use
        // NamesToCsv.
        var num = ds.NumericColumns();
        var disc = ds.DiscreteColumns();
        var d = (analysisId.Length > 0 ? ds.Anova2Config(analysisId) : null)
                ?? ds.Anova2Defaults();
        return ds.Anova2Sections(NamesToCsv(d.Responses, num),
            IndicesInPickOrder(d.Factors, disc), d.Interaction, d.MinGroupSize,
            d.Robust, d.SsType, d.ShowCellMeans, NamesToCsv(d.Covariates, num),
            d.LsMeansAdjustment);
    }

    // The manova arguments: responses, factors, min_group_size, robust, tests,
    // transposed.
    private static ReportBundle DefaultManova(Dataset ds, string analysisId = "")
    {
        var num = ds.NumericColumns();
        var disc = ds.DiscreteColumns();
        var d = (analysisId.Length > 0 ? ds.ManovaConfig(analysisId) : null)
                ?? ds.ManovaDefaults();
        // Responses use the numeric columns, subgroups use the discrete columns, and the tests are
        // joined with commas.
        return ds.Manova(NamesToCsv(d.Responses, num), NamesToCsv(d.SubGroups, disc),
            d.MinGroupSize, d.Robust, string.Join(",", d.Tests), d.Transposed);
    }

    // Frequency and layer are optional columns; a named column that no longer
    // exists drops the table.
    private static ReportBundle DefaultContingency(Dataset ds, string analysisId = "")
    {
        var disc = ds.DiscreteColumns();
        var d = (analysisId.Length > 0 ? ds.ContingencyConfig(analysisId) : null)
                ?? ds.ContingencyDefaults();
        // An empty frequency or layer name means none, which is passed as -1. A non-empty name
        // that ColumnIndex cannot find returns null instead of building the table without it.
        int freq = d.Frequency.Length > 0 ? ds.ColumnIndex(d.Frequency) : -1;
        if (d.Frequency.Length > 0 && freq < 0) return null;
        int layer = d.Layer.Length > 0 ? ds.ColumnIndex(d.Layer) : -1;
        if (d.Layer.Length > 0 && layer < 0) return null;
        return ds.Contingency(NamesToCsv(d.SubGroup, disc), NamesToCsv(d.Parameter, disc),
            d.InclMissing, d.Cells, d.ShowSparse, d.ShowStatistics, freq, layer);
    }

    // Single report table on a white card.
    private static byte[] Report(ReportTable rt, int w, int h)
    {
        // A null table, or one with no rows, returns null. RenderReport then returns null, while
        // RenderReportCard shows the empty-state card.
        if (rt == null || rt.Rows == 0) return null;
        using var surface = SKSurface.Create(new SKImageInfo(w, h));
        if (surface == null) return null;
        var c = surface.Canvas;
        c.Clear(SKColors.White);
        DrawTable(c, rt, 0, w, h);
        using var snap = surface.Snapshot();
        using var img = snap.Encode(SKEncodedImageFormat.Png, 90);
        return img?.ToArray();
    }

    // Multi-section report: one titled table per section.
    private static byte[] ReportSections(ReportContent content, int w, int h) =>
        content is null ? null : Report(content.Sections, w, h);

    /// <summary>
    /// Shared last step of the display-list renderers. A null or empty op list returns null, which
    /// RenderPng replaces with the empty-state card; otherwise the ops are replayed onto a white w
    /// x h surface.
    /// </summary>
    private static byte[] OpsToPng(List<DrawOp> ops, int w, int h)
    {
        if (ops == null || ops.Count == 0) return null;
        using var surface = SKSurface.Create(new SKImageInfo(w, h));
        if (surface == null) return null;
        surface.Canvas.Clear(SKColors.White);
        DisplayListReplayer.Replay(surface.Canvas, ops);
        using var snap = surface.Snapshot();
        using var img = snap.Encode(SKEncodedImageFormat.Png, 90);
        return img?.ToArray();
    }

    /// <summary>
    /// Asks for a card filter table for this analysis. A non-zero handle is wrapped as a temporary
    /// Dataset and used instead of ds. It is disposed when the method returns, after the PNG bytes
    /// already exist.
    /// </summary>
    public static ImageSource Render(Dataset ds, string modeKey, string analysisId,
        Func<string, bool> paneEntitled, int w = 480, int h = 480)
    {
        nint tablePtr = CardFilterApi.CardTable(ds.Handle, analysisId);
        using var filtered = tablePtr != IntPtr.Zero ? Dataset.FromHandle(tablePtr) : null;
        var renderDs = filtered ?? ds;
        byte[] png = RenderPng(renderDs, modeKey, analysisId, w, h,
            paneEntitled: paneEntitled);
        // RenderPng already turns renderer exceptions into null, so a null here covers unknown
        // modes, failures and missing margin output alike.
        return png == null ? null : ToBitmap(png);
    }

    /// <summary>
    /// Renders one table; an exception and an empty table both give null.
    /// </summary>
    public static ImageSource RenderReport(ReportTable rt, int w = 480, int h = 480)
    {
        try
        {
            byte[] png = Report(rt, w, h);
            return png == null ? null : ToBitmap(png);
        }
        catch
        {
            return null;
        }
    }

    public static ImageSource RenderReportCard(ReportTable rt, int w = 480, int h = 480)
    {
        // A null or empty table shows the empty-state card instead of nothing; only an exception
        // gives null.
        try { return ToBitmap(Report(rt, w, h) ?? EmptyStateCard(w, h)); }
        catch { return null; }
    }

    /// <summary>
    /// Passes each titled table on to the multi-section Report. A null result or an exception gives
    /// null.
    /// </summary>
    public static ImageSource RenderReport(
        IReadOnlyList<(string Title, ReportTable Table)> sections, int w = 480, int h = 480)
    {
        try
        {
            byte[] png = Report(sections, w, h);
            return png == null ? null : ToBitmap(png);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// With OnLoad, WPF reads the whole stream during EndInit, so the MemoryStream can be disposed
    /// when the method ends. Freeze lets the image be used on threads other than the one that
    /// created it.
    /// </summary>
    internal static ImageSource ToBitmap(byte[] png)
    {
        using var ms = new MemoryStream(png);
        var bmp = new BitmapImage();
        bmp.BeginInit();
        bmp.CacheOption = BitmapCacheOption.OnLoad;
        bmp.StreamSource = ms;
        bmp.EndInit(); bmp.Freeze();
        return bmp;
    }

    // Flattens line breaks to spaces for single-line cells.
    internal static string SingleLine(string s) =>
        (s ?? "").Replace('\n', ' ').Replace('\r', ' ');

    /// <summary>A thumbnail's report sections, with an optional banner and
    /// heading.</summary>
    public sealed class ReportContent
    {
        /// <summary>
        /// The list is get-only and starts empty, so builders add sections to it in place.
        /// </summary>
        public List<(string Title, ReportTable Table)> Sections { get; } = [];
        public string Banner { get; set; }
        public string Heading { get; set; }
    }

    // Returned (not thrown) for a mode without a thumbnail; callers check
    // identity.
    private static readonly byte[] UnsupportedMode = [];
}
