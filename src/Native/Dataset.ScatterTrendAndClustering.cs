/*
 * Carries a dataset's visual analyses (scatter, trend, slopegraph, parallel plot, contour plot,
 * clustering and PCA defaults) across the native boundary identified by _handle. Setters forward
 * flat numbers and CSV or JSON strings unchanged. Readers call a StratumNative function that
 * returns a pointer, read it into a string with TakeString and deserialize that string with the
 * shared JsonOpts. An empty answer becomes null for a single object and an empty list for a
 * collection. Draw, layout, hit-test and reveal calls also pass the _measure callback and hold it
 * with GC.KeepAlive until the native call has returned.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>Visual-analysis marshaling (scatter, trend, slopegraph, parallel plot, contour plot, clustering, PCA defaults).</summary>
public sealed partial class Dataset : IDisposable, IDisplayRowSource
{
    // ----- Scatter -----------------------------------------------------------------------

    public void SetScatter(string id, int fitCode, int flags, double smooth, string refLines,
        string xsCsv = "", string ysCsv = "", string groupsCsv = "", string galleryCsv = "",
        int orderByCol = -1, int corrMask = 0)
        => StratumNative.SetScatter(_handle, id, fitCode, flags, smooth, refLines, xsCsv, ysCsv, groupsCsv, galleryCsv, orderByCol, corrMask);

    /// <summary>
    /// Returns null when the engine sends back no JSON for this id, so a caller treats a missing
    /// scatter as a null check rather than an exception.
    /// </summary>
    public ScatterConfig? GetScatter(string id)
    {
        var p = StratumNative.GetScatterPtr(_handle, id);
        var json = StratumNative.TakeString(p);
        // An empty string short-circuits to null, and the JSON literal null also ends as null
        // because Deserialize returns null for it.
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ScatterConfig>(json, JsonOpts);
    }

    /// <summary>The drawn points' variable-label state (item 1) — resolved columns, format pref, assign scope.</summary>
    public PointLabelsState? GetPointLabels(string id)
    {
        var p = StratumNative.GetPointLabelsPtr(_handle, id);
        var json = StratumNative.TakeString(p);
        // Same null-on-empty rule as GetScatter, so callers must check for null before reading the
        // label state.
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<PointLabelsState>(json, JsonOpts);
    }

    /// <summary>Set the point label columns; "" scope = the surface's Rows, else Gallery/Trend/Scatter.
    /// Returns the state so the caller can surface a "no label variables" notice.</summary>
    public PointLabelsState? SetPointLabels(string id, IEnumerable<int> columns, string scope = "")
    {
        // Column indices are joined with commas, so [2, 5] is sent as "2,5" and an empty sequence
        // is sent as an empty string; the scope string is forwarded unchanged.
        var p = StratumNative.SetPointLabelsPtr(_handle, id, string.Join(",", columns), scope);
        var json = StratumNative.TakeString(p);
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<PointLabelsState>(json, JsonOpts);
    }

    /// <summary>The scatter's line-fit palette for <b>Select Lines</b> — exclusive "none"(0) and
    /// "smoothed"(1) rows, then one row per fit line of ALL groups pooled.</summary>
    public List<ScatterFitInfo> ScatterFits()
    {
        // Takes no analysis id, so which scatter's fits come back is decided on the native side
        // from the dataset handle alone.
        var p = StratumNative.ScatterFitsJsonPtr(_handle);
        var json = StratumNative.TakeString(p);
        // Never returns null: an empty string gives a new list, and the `??` covers a JSON null
        // that Deserialize would turn into a null list.
        return string.IsNullOrEmpty(json) ? new List<ScatterFitInfo>() : JsonSerializer.Deserialize<List<ScatterFitInfo>>(json, JsonOpts) ?? new List<ScatterFitInfo>();
    }

    /// <summary>The trend's fit-line palette for <b>Select Lines</b> — per dep, rows in draw order,
    /// "dep — name" labels (the cell the rows describe rides alongside internally).</summary>
    public List<ScatterFitInfo> TrendFits()
    {
        // Like ScatterFits, this has no id parameter and relies on the native side to pick the
        // trend whose fit lines it reports.
        var p = StratumNative.TrendFitsJsonPtr(_handle);
        var json = StratumNative.TakeString(p);
        return string.IsNullOrEmpty(json) ? new List<ScatterFitInfo>() : JsonSerializer.Deserialize<List<ScatterFitInfo>>(json, JsonOpts) ?? new List<ScatterFitInfo>();
    }

    /// <summary>
    /// Returns null rather than an empty list when the engine produces nothing, so callers can tell
    /// "nothing drawn" from a list that deserialized with zero ops.
    /// </summary>
    public List<DrawOp>? ScatterDisplayList(double width, double height, string analysisId,
        string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        // The native side is handed _measure and may call back through it during the call; the
        // finally keeps the delegate reachable until after the call, even if TakeString or
        // Deserialize throws.
        try
        {
            // settings + galleryRawKey + panelLabel select which cell draws; the measure
            // closure stays alive across the synchronous P/Invoke.
            var p = StratumNative.ScatterDisplayListPtr(_handle, analysisId, galleryRawKey, panelLabel, cellMode, width, height, _measure);
            var json = StratumNative.TakeString(p);
            // The galleryRawKey, panelLabel and cellMode arguments only travel to the engine; this
            // method applies no filtering of its own to the returned ops.
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// Takes the same width, height, analysis id and cell selectors as ScatterDisplayList, so the
    /// point (px, py) is tested against a layout built from the same inputs that drew the plot.
    /// </summary>
    public List<TooltipRow> ScatterHitTest(double width, double height, double px, double py,
        string analysisId, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        try
        {
            var p = StratumNative.ScatterHitTestPtr(_handle, analysisId, galleryRawKey, panelLabel, cellMode, width, height, px, py, _measure);
            var json = StratumNative.TakeString(p);
            // A miss and an empty answer look the same here: both give an empty list, never null,
            // so tooltip code can iterate without a check.
            return string.IsNullOrEmpty(json) ? new List<TooltipRow>() : JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    // ----- Scatter trellis gallery (plan item 8) -----------------------------------------

    // (raw, display) per gallery cell; ScatterGalleryCells also carries the panel-header value.
    public List<(string, string)> ScatterGalleryKeys(string analysisId)
        => ScatterGalleryCells(analysisId).ConvertAll(d => (d.Raw, d.Display));

    /// <summary>
    /// The native function answers with an int; any nonzero value counts as drawn, so 1 and -1 both
    /// give true.
    /// </summary>
    public bool ScatterCorrelationsAreDrawn(string analysisId)
        => StratumNative.ScatterCorrelationsAreDrawn(_handle, analysisId) != 0;

    /// <summary>
    /// Each cell arrives as a ScatterCellDto and is flattened into a tuple; Panel stays nullable
    /// because a cell may carry no panel-header value.
    /// </summary>
    public List<(string Raw, string Display, string? Panel)> ScatterGalleryCells(string analysisId)
    {
        var p = StratumNative.ScatterGalleryKeysPtr(_handle, analysisId);
        var json = StratumNative.TakeString(p);
        // An empty string gives an empty list, and a JSON null gives an empty DTO list before the
        // conversion, so the result is never null.
        return string.IsNullOrEmpty(json) ? new List<(string, string, string?)>()
            : (JsonSerializer.Deserialize<List<ScatterCellDto>>(json, JsonOpts) ?? new List<ScatterCellDto>())
                .ConvertAll(d => (d.Raw, d.Display, d.Panel));
    }

    /// <summary>
    /// The raw string goes to GalleryLegend.Parse without an emptiness check, so that parser alone
    /// decides what a null or empty answer becomes.
    /// </summary>
    public GalleryLegend? ScatterGalleryLegend(string id, string partitionColsCsv)
        => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.ScatterGalleryLegendPtr(_handle, id, partitionColsCsv)));

    // ----- Series tab (scatter / trend) — editable-textbox series-label extremes (item 9) ---

    // (key, display, r, g, b, a, fields, default style) per series row.
    public List<(string Key, string Display, double R, double G, double B, double A, int Fields, System.Text.Json.Nodes.JsonObject? DefaultStyle)> SeriesTabRows(string id)
        => ParseSeriesTabRows(StratumNative.TakeString(StratumNative.SeriesTabRowsPtr(_handle, id)));

    /// <summary>
    /// Each row keeps its DefaultStyle object as a live JsonObject rather than a typed value, so
    /// fields the DTO does not model still reach the Series tab.
    /// </summary>
    private static List<(string Key, string Display, double R, double G, double B, double A, int Fields, System.Text.Json.Nodes.JsonObject? DefaultStyle)> ParseSeriesTabRows(string? json)
        => string.IsNullOrEmpty(json) ? new()
            : (JsonSerializer.Deserialize<List<SeriesTabRowDto>>(json, JsonOpts) ?? new()).ConvertAll(d => (d.Key, d.Display, d.R, d.G, d.B, d.A, d.Fields, d.DefaultStyle));

    /// <summary>Scatter gallery sections: (label, cell count) per section, in order.</summary>
    public List<(string Label, int Count)> ScatterGallerySections(string analysisId)
    {
        // Sections keep the order the engine sends them in; an empty or null answer gives an empty
        // list instead of null.
        var json = StratumNative.TakeString(StratumNative.ScatterGallerySectionsPtr(_handle, analysisId));
        return string.IsNullOrEmpty(json) ? new List<(string, int)>()
            : (JsonSerializer.Deserialize<List<SectionDto>>(json, JsonOpts) ?? new List<SectionDto>())
                .ConvertAll(d => (d.Label, d.Count));
    }

    // ----- Trend ----------------------------------------------------------------------------

    public void SetTrend(string id, string depVarsJson, string indepCsv, string partitionCsv, string galleryCsv,
        int fitCode, int flags, double fitSmooth, int maWindow)
        => StratumNative.SetTrend(_handle, id, depVarsJson, indepCsv, partitionCsv, galleryCsv, fitCode, flags, fitSmooth, maWindow);

    /// <summary>
    /// Null when the engine has no JSON for this id, matching the other Get* readers in this class.
    /// </summary>
    public TrendConfig? GetTrend(string id)
    {
        var json = StratumNative.TakeString(StratumNative.GetTrendPtr(_handle, id));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<TrendConfig>(json, JsonOpts);
    }

    /// <summary>A fresh dependent-variable entry with the engine's defaults.</summary>
    public static TrendDepVarInfo NewTrendDepVar()
    {
        // Static, because it passes no dataset handle: the default entry comes from the engine
        // without any Dataset instance.
        var json = StratumNative.TakeString(StratumNative.TrendNewDepVarJsonPtr());
        // Never returns null: if the engine answers with nothing, the fallback is a
        // default-constructed TrendDepVarInfo, whose values are the C# defaults rather than the
        // engine's.
        return (string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<TrendDepVarInfo>(json, JsonOpts)) ?? new TrendDepVarInfo();
    }

    /// <summary>
    /// The three inputs are forwarded unchanged, and the `?? ""` guarantees a non-null label even
    /// when the engine returns nothing.
    /// </summary>
    public static string TrendStatLabel(int code, double qPercent, double confidence)
        => StratumNative.TakeString(StratumNative.TrendStatLabelPtr(code, qPercent, confidence)) ?? "";

    public List<TrendStatInfo> TrendStats(string id)
    {
        var json = StratumNative.TakeString(StratumNative.TrendStatsJsonPtr(_handle, id));
        // Empty or JSON-null answers give an empty list, so a trend with no stats reads as zero
        // rows.
        return string.IsNullOrEmpty(json) ? new List<TrendStatInfo>() : JsonSerializer.Deserialize<List<TrendStatInfo>>(json, JsonOpts) ?? new List<TrendStatInfo>();
    }

    /// <summary>
    /// Mirrors ScatterDisplayList: null on an empty answer and the same cell selectors, only routed
    /// to the trend's native entry point.
    /// </summary>
    public List<DrawOp>? TrendDisplayList(double width, double height, string analysisId,
        string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        try
        {
            // _measure is passed in and held by the finally below, for the same reason as in the
            // scatter display list.
            var p = StratumNative.TrendDisplayListPtr(_handle, analysisId, galleryRawKey, panelLabel, cellMode, width, height, _measure);
            var json = StratumNative.TakeString(p);
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    public List<TooltipRow> TrendHitTest(double width, double height, double px, double py,
        string analysisId, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        try
        {
            var p = StratumNative.TrendHitTestPtr(_handle, analysisId, galleryRawKey, panelLabel, cellMode, width, height, px, py, _measure);
            var json = StratumNative.TakeString(p);
            // Empty answer or JSON null gives an empty tooltip list, never null.
            return string.IsNullOrEmpty(json) ? new List<TooltipRow>() : JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// Always passes an empty gallery key, an empty panel label and cellMode 0, so only the trend's
    /// default ungalleried cell is hit-tested; the row index comes straight from the native int.
    /// </summary>
    public int TrendHitRow(double width, double height, double px, double py, string analysisId)
    {
        try { return StratumNative.TrendHitRow(_handle, analysisId, "", "", 0, width, height, px, py, _measure); }
        finally { GC.KeepAlive(_measure); }
    }

    public (int Row, string Column)? TrendHitReveal(double width, double height, double px, double py,
        string analysisId, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        // ParseReveal turns the JSON answer into the row and column to reveal, or null when there
        // is nothing to reveal at (px, py).
        try { return ParseReveal(StratumNative.TakeString(StratumNative.TrendHitRevealPtr(_handle, analysisId, galleryRawKey, panelLabel, cellMode, width, height, px, py, _measure))); }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// Unlike the trend reveal, the analysis id comes first and there is no panel label; only a
    /// gallery key and a cellMode choose the cell.
    /// </summary>
    public (int Row, string Column)? ControlChartHitReveal(string id, double width, double height, double px, double py,
        string galleryRawKey = "", int cellMode = 0)
    {
        try { return ParseReveal(StratumNative.TakeString(StratumNative.ControlChartHitRevealPtr(_handle, id, galleryRawKey, cellMode, width, height, px, py, _measure))); }
        finally { GC.KeepAlive(_measure); }
    }

    public (int Row, string Column)? ParallelPlotHitReveal(double width, double height, double px, double py, string analysisId)
    {
        // cellMode is fixed at 0 here, so only the default parallel-plot cell can answer a reveal
        // request.
        try { return ParseReveal(StratumNative.TakeString(StratumNative.ParallelPlotHitRevealPtr(_handle, analysisId, 0, width, height, px, py, _measure))); }
        finally { GC.KeepAlive(_measure); }
    }

    public List<LoupeRect> TrendLoupeRects(double width, double height, string analysisId)
    {
        // Uses the same width, height and _measure as TrendDisplayList, so the loupe rectangles
        // come from the same layout; ParseLoupeRects turns the string into the list.
        try { return ParseLoupeRects(StratumNative.TakeString(StratumNative.TrendLoupeRectsPtr(_handle, analysisId, width, height, _measure))); }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Gallery tab row 0: one (raw, display) per distinct value of
    /// the partition variable (or per trigger row for a control chart) — drill-in checkboxes.</summary>
    public List<(string, string)> TrendGalleryKeys(string id)
    {
        var p = StratumNative.TrendGalleryKeysPtr(_handle, id);
        var json = StratumNative.TakeString(p);
        // Each key arrives as a GalleryKeyDto and is reduced to a (raw, display) pair; empty or
        // JSON-null answers give an empty list.
        return string.IsNullOrEmpty(json) ? new List<(string, string)>()
            : (JsonSerializer.Deserialize<List<GalleryKeyDto>>(json, JsonOpts) ?? new List<GalleryKeyDto>())
                .ConvertAll(d => (d.Raw, d.Display));
    }

    /// <summary>Shared Series-tab "Grid Settings…" surface (item 5): the Gallery tab's
    /// cells-per-row seed when none of the Trend panels carries a stored GridCols, and the
    /// availability gate for the Corner Key Layout radio.</summary>
    public GalleryLegend? TrendGalleryLegend(string id)
        => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.TrendGalleryLegendPtr(_handle, id)));

    // ----- Slopegraph ---------------------------------------------------------------------

    public void SetSlopegraph(string id, int inputForm, string stagesCsv, int labelIdx, int entityIdx, int stageColIdx, int valueIdx, int statCode, int colorMode, bool showYAxis, int wideLines)
        => StratumNative.SetSlopegraph(_handle, id, inputForm, stagesCsv, labelIdx, entityIdx, stageColIdx, valueIdx, statCode, colorMode, showYAxis, wideLines);

    public SlopegraphConfig? GetSlopegraph(string id)
    {
        var json = StratumNative.TakeString(StratumNative.GetSlopegraphPtr(_handle, id));
        // Null when the engine sends nothing for this id.
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<SlopegraphConfig>(json, JsonOpts);
    }

    public List<DrawOp>? SlopegraphDisplayList(double width, double height, string analysisId, int cellMode = 0)
    {
        try
        {
            // A slopegraph has no gallery key or panel label, so cellMode and the surface size are
            // the only per-call selectors.
            var p = StratumNative.SlopegraphDisplayListPtr(_handle, analysisId, cellMode, width, height, _measure);
            var json = StratumNative.TakeString(p);
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>The slopegraph plot rect (x, y, width, height) — for the Label Point Fit popover anchor.</summary>
    public (double X, double Y, double W, double H)? SlopegraphPlotRect(double width, double height, string analysisId, int cellMode = 0)
    {
        // ParsePlotRect gives null when the engine returns no rectangle, so a popover anchor must
        // be skipped in that case.
        try { return ParsePlotRect(StratumNative.TakeString(StratumNative.SlopegraphPlotRectPtr(_handle, analysisId, cellMode, width, height, _measure))); }
        finally { GC.KeepAlive(_measure); }
    }

    public List<TooltipRow> SlopegraphHitTest(double width, double height, double px, double py, string analysisId, int cellMode = 0)
    {
        try
        {
            var p = StratumNative.SlopegraphHitTestPtr(_handle, analysisId, cellMode, width, height, px, py, _measure);
            var json = StratumNative.TakeString(p);
            // The empty-list fallback also covers a JSON null from Deserialize.
            return string.IsNullOrEmpty(json) ? new List<TooltipRow>() : JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    // ----- Parallel plot --------------------------------------------------------------------

    public void SetParallelPlot(string id, string varsCsv, int colorByIdx, int normalization, string invertedCsv, int rampIdx)
        => StratumNative.SetParallelPlot(_handle, id, varsCsv, colorByIdx, normalization, invertedCsv, rampIdx);

    public ParallelPlotConfig? GetParallelPlot(string id)
    {
        var json = StratumNative.TakeString(StratumNative.GetParallelPlotPtr(_handle, id));
        // Null when the engine has no JSON for this id.
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ParallelPlotConfig>(json, JsonOpts);
    }

    public List<DrawOp>? ParallelPlotDisplayList(double width, double height, string analysisId, int cellMode = 0)
    {
        try
        {
            // A parallel plot takes no gallery key or panel label; cellMode picks the cell.
            var p = StratumNative.ParallelPlotDisplayListPtr(_handle, analysisId, cellMode, width, height, _measure);
            var json = StratumNative.TakeString(p);
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>The plot-area rect as (x, y, width, height) — what the renderer's
    /// local-normalize redraw pass and the hit-tester's geometry offset both need.</summary>
    public (double X, double Y, double W, double H)? ParallelPlotPlotRect(double width, double height, string analysisId, int cellMode = 0)
    {
        try
        {
            // Passing the same size, cellMode and _measure as the display-list call gives a
            // rectangle that matches the drawn layout.
            return ParsePlotRect(StratumNative.TakeString(
                StratumNative.ParallelPlotPlotRectPtr(_handle, analysisId, cellMode, width, height, _measure)));
        }
        finally { GC.KeepAlive(_measure); }
    }

    public List<TooltipRow> ParallelPlotHitTest(double width, double height, double px, double py, string analysisId, int cellMode = 0)
    {
        try
        {
            var p = StratumNative.ParallelPlotHitTestPtr(_handle, analysisId, cellMode, width, height, px, py, _measure);
            var json = StratumNative.TakeString(p);
            // No hit or no answer gives an empty list rather than null.
            return string.IsNullOrEmpty(json) ? new List<TooltipRow>() : JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// Any nonzero native answer means the color mapping is continuous; zero means it is not.
    /// </summary>
    public bool ParallelPlotColorContinuous(string id) => StratumNative.ParallelPlotColorContinuous(_handle, id) != 0;

    // ----- Contour plot (item 6 — one tab, two drawing surfaces; CONTOURS.md) -----

    public void SetContourPlot(string id, int xIdx, int yIdx, int zIdx, int aggIdx, int levels,
        int filled, int showPoints, int paletteIdx, double bandwidth, string galleryCsv = "")
        => StratumNative.SetContourPlot(_handle, id, xIdx, yIdx, zIdx, aggIdx, levels, filled,
            showPoints, paletteIdx, bandwidth, galleryCsv);

    public ContourPlotConfig? GetContourPlot(string id)
    {
        var json = StratumNative.TakeString(StratumNative.GetContourPlotPtr(_handle, id));
        // Null when the engine has no JSON for this id.
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ContourPlotConfig>(json, JsonOpts);
    }

    /// <summary>
    /// No fallback string: a null or empty result goes back to the caller as is, so callers must
    /// allow for both.
    /// </summary>
    public string? ContourPlotEmptyMessage(string analysisId)
        => StratumNative.TakeString(StratumNative.ContourPlotEmptyMessagePtr(_handle, analysisId));

    public List<DrawOp>? ContourPlotDisplayList(double width, double height, string analysisId,
        string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        try
        {
            // Same cell selection as the scatter: galleryRawKey, panelLabel and cellMode choose
            // which lattice panel is drawn.
            var p = StratumNative.ContourPlotDisplayListPtr(_handle, analysisId, galleryRawKey, panelLabel, cellMode, width, height, _measure);
            var json = StratumNative.TakeString(p);
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>The plot-area rect as (x, y, width, height) — the in-plot Gallery legend's
    /// order-independent frame anchor and the PaletteEditor's popover anchor.</summary>
    public (double X, double Y, double W, double H)? ContourPlotPlotRect(double width, double height, string analysisId, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        // Must get the same gallery key, panel label and cellMode as the drawing call, or the
        // rectangle describes a different panel.
        try { return ParsePlotRect(StratumNative.TakeString(StratumNative.ContourPlotPlotRectPtr(_handle, analysisId, galleryRawKey, panelLabel, cellMode, width, height, _measure))); }
        finally { GC.KeepAlive(_measure); }
    }

    public List<TooltipRow> ContourPlotHitTest(double width, double height, double px, double py, string analysisId, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        try
        {
            var p = StratumNative.ContourPlotHitTestPtr(_handle, analysisId, galleryRawKey, panelLabel, cellMode, width, height, px, py, _measure);
            var json = StratumNative.TakeString(p);
            // An empty or JSON-null answer gives an empty tooltip list.
            return string.IsNullOrEmpty(json) ? new List<TooltipRow>() : JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Gallery (Series) selector rows: (rawKey, display) per lattice panel, in order.</summary>
    public List<(string Raw, string Display)> ContourPlotGalleryKeys(string analysisId)
    {
        var json = StratumNative.TakeString(StratumNative.ContourPlotGalleryKeysPtr(_handle, analysisId));
        // Panels keep the engine's order; each GalleryKeyDto becomes a (Raw, Display) pair.
        return string.IsNullOrEmpty(json) ? new List<(string, string)>()
            : (JsonSerializer.Deserialize<List<GalleryKeyDto>>(json, JsonOpts) ?? new List<GalleryKeyDto>())
                .ConvertAll(d => (d.Raw, d.Display));
    }

    // ----- Clustering -------------------------------------------------------------------

    /// <summary><paramref name="variablesCsv"/>: the analyzed columns ("" = all readable numeric);
    /// <paramref name="restarts"/>: multi-start count; <paramref name="algorithm"/>: 0 Lloyd / 1 MacQueen;
    /// <paramref name="tolerance"/>: Lloyd relative-SSE stopping tolerance.</summary>
    public void SetClustering(string id, int method, int distance, int linkage, int view,
        int axisMode, int flags, int k, int restarts, int seed, int elbowKMax,
        int dendroLeaves, string variablesCsv, int axisXIdx, int axisYIdx, int algorithm, double tolerance)
        => StratumNative.SetClustering(_handle, id, method, distance, linkage, view, axisMode, flags, k, restarts, seed,
            elbowKMax, dendroLeaves, variablesCsv, axisXIdx, axisYIdx, algorithm, tolerance);

    public ClusteringConfig? GetClustering(string id)
    {
        var json = StratumNative.TakeString(StratumNative.GetClusteringPtr(_handle, id));
        // Null when the engine has no JSON for this id.
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ClusteringConfig>(json, JsonOpts);
    }

    public List<DrawOp>? ClusteringDisplayList(double width, double height, string analysisId, string panelLabel = "", int cellMode = 0)
    {
        try
        {
            // Clustering takes a panel label but no gallery key; panelLabel and cellMode select
            // what is drawn.
            var p = StratumNative.ClusteringDisplayListPtr(_handle, analysisId, panelLabel, cellMode, width, height, _measure);
            var json = StratumNative.TakeString(p);
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    public List<TooltipRow> ClusteringHitTest(double width, double height, double px, double py, string analysisId, string panelLabel = "", int cellMode = 0)
    {
        try
        {
            var p = StratumNative.ClusteringHitTestPtr(_handle, analysisId, panelLabel, cellMode, width, height, px, py, _measure);
            var json = StratumNative.TakeString(p);
            // Never null: a miss, an empty answer and a JSON null all give an empty list.
            return string.IsNullOrEmpty(json) ? new List<TooltipRow>() : JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    public (int Row, string Column)? ClusteringHitReveal(double width, double height, double px, double py, string analysisId, int cellMode = 0)
    {
        // Always passes an empty panel label, so the reveal runs against the default panel
        // whatever panel the display list drew.
        try { return ParseReveal(StratumNative.TakeString(StratumNative.ClusteringHitRevealPtr(_handle, analysisId, "", cellMode, width, height, px, py, _measure))); }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Append the cluster assignments as a new categorical column.
    /// Returns (ok, message) for the UI alert.</summary>
    public (bool Ok, string Message) ClusteringAddColumn(string id, string name)
    {
        // There are three outcomes: no answer, an answer that cannot be parsed, or a parsed result
        // whose Ok flag and error text go back to the caller.
        var p = StratumNative.ClusteringAddColumnPtr(_handle, id, name);
        var json = StratumNative.TakeString(p);
        // With no JSON at all, the fixed failure text is returned without attempting a parse.
        if (string.IsNullOrEmpty(json)) return (false, "Add Cluster Column failed.");
        // Any exception from parsing or from building the message is caught below and turned into
        // the same fixed failure, so a malformed answer never throws out of this method.
        try
        {
            // A JSON null falls back to a default-constructed AddColumnResult instead of a null
            // reference.
            var r = JsonSerializer.Deserialize<AddColumnResult>(json, JsonOpts) ?? new AddColumnResult();
            // The raw JSON and the parsed Error both go to LocalizedOpError, which builds the
            // message shown to the user.
            return (r.Ok, LocalizedOpError(json, r.Error));
        }
        catch { return (false, "Add Cluster Column failed."); }
    }

    /// <summary>The per-column cluster centers as a ReportBundle (for a sheet or the Centers popover).</summary>
    public ReportBundle? ClusterCenters(string analysisId)
    {
        var p = StratumNative.ClusterCentersJsonPtr(_handle, analysisId);
        var json = StratumNative.TakeString(p);
        // Null when the engine returns no centers, so a sheet or popover must handle a missing
        // bundle.
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ReportBundle>(json, JsonOpts);
    }

    // ----- PCA ------------------------------------------------------------------------

    /// <summary>Default variable set + correlation flag for the Analyze wizard.</summary>
    public PCADefaults PCADefaults()
    {
        var ptr = StratumNative.PCADefaultsJsonPtr(_handle);
        var json = StratumNative.TakeString(ptr);
        // Never returns null: an empty string or a JSON null falls back to a default-constructed
        // PCADefaults with the C# defaults.
        return string.IsNullOrEmpty(json) ? new PCADefaults() : JsonSerializer.Deserialize<PCADefaults>(json, JsonOpts) ?? new PCADefaults();
    }
}
