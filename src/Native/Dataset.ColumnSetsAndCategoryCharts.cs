/*
 * Exposes Core dataset queries and settings for report column order, titles, galleries, inspector
 * metadata, column role sets, starter suggestions and the bar, dot, dumbbell, pie, treemap and
 * mosaic charts. Nearly every member passes the wrapped _handle to a StratumNative call, reads the
 * returned pointer with TakeString, and deserializes that JSON into a list, tuple or config
 * object; an empty reply becomes an empty result or null. The column-set queries share ColumnSet,
 * which turns Core's index arrays into (name, index) pairs against ColumnNames and drops
 * out-of-range indices. Calls that lay out or hit-test charts also pass _measure to Core, and
 * GC.KeepAlive keeps that object reachable until the reply has been read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Native;

/// <summary>RAII wrapper around a Core dataset handle.</summary>
public sealed partial class Dataset : IDisposable, IDisplayRowSource
{
    /// <summary>The analysis report's saved column order (column keys), or an empty list
    /// when none is stored or the stored value cannot be read.</summary>
    public List<string> GetReportColumnOrder(string analysisId)
    {
        // Core replies with a JSON array of column keys. A null or empty reply means no order is
        // stored.
        var json = StratumNative.TakeString(StratumNative.GetReportColumnOrderPtr(_handle, analysisId));
        if (string.IsNullOrEmpty(json)) return new List<string>();
        try
        {
            // Uses default serializer options, not JsonOpts, so the read matches the writer in
            // SetReportColumnOrder. A literal JSON null also falls back to an empty list.
            return JsonSerializer.Deserialize<List<string>>(json, (JsonSerializerOptions?)null) ?? new List<string>();
        }
        catch
        {
            // Any failure, such as malformed JSON or a non-string element, is swallowed. The
            // caller then sees the same empty list as when nothing is stored.
            return new List<string>();
        }
    }

    /// <summary>
    /// Materializes the keys once and sends them to Core as a JSON string array, for example
    /// ["a","b"]. This is the shape GetReportColumnOrder reads back.
    /// </summary>
    public void SetReportColumnOrder(string analysisId, IEnumerable<string> keys)
    {
        var json = JsonSerializer.Serialize(keys.ToList(), (JsonSerializerOptions?)null);
        StratumNative.SetReportColumnOrder(_handle, analysisId, json);
    }

    /// <summary>
    /// A null reply becomes an empty string, so callers never receive null.
    /// </summary>
    public string AnalysisAutoTitle(string analysisId)
        => StratumNative.TakeString(StratumNative.AnalysisAutoTitlePtr(_handle, analysisId)) ?? "";

    /// <summary>
    /// Same null-to-empty rule as AnalysisAutoTitle, applied to the control-chart title query.
    /// </summary>
    public string ControlChartAutoTitle(string analysisId)
        => StratumNative.TakeString(StratumNative.ControlChartAutoTitlePtr(_handle, analysisId)) ?? "";

    /// <summary>
    /// Unlike the title queries, this keeps null so a caller can tell that no gallery JSON came
    /// back.
    /// </summary>
    public string? GetGalleryJson(string analysisId)
        => StratumNative.TakeString(StratumNative.GetGalleryPtr(_handle, analysisId));

    /// <summary>
    /// Core signals success with any nonzero return value.
    /// </summary>
    public bool SetGalleryJson(string analysisId, string json)
        => StratumNative.SetGallery(_handle, analysisId, json) != 0;

    /// <summary>
    /// An empty id returns false at once, without calling Core. Otherwise any nonzero reply counts
    /// as supported.
    /// </summary>
    public bool SupportsInspectorDock(string id)
        => id.Length > 0 && StratumNative.SupportsInspectorDock(_handle, id) != 0;

    /// <summary>The analysis's inspector axis kinds; <paramref name="classification"/> is passed
    /// to Core as -1 (unspecified), 1 (true) or 0 (false). Null for an empty id or no reply.</summary>
    public InspectorAxisKinds? AxisKinds(string id, bool? classification = null)
    {
        // An empty id short-circuits to null before any native call is made.
        if (id.Length == 0) return null;
        // Maps the tri-state to Core's integer code: null gives -1, true gives 1, false gives 0.
        int classificationCode = !classification.HasValue ? -1 : classification.Value ? 1 : 0;
        var json = StratumNative.TakeString(StratumNative.AxisKindsJson(_handle, id, classificationCode));
        if (string.IsNullOrEmpty(json)) return null;
        // This can still return null if the reply is the JSON literal null. Malformed JSON is not
        // caught here.
        return JsonSerializer.Deserialize<InspectorAxisKinds>(json, JsonOpts);
    }

    /// <summary>
    /// Static because no dataset handle is involved; the keys depend only on the distribution code.
    /// </summary>
    public static List<string> QQOverlayKeys(int dist)
    {
        // Core replies with comma-separated keys rather than JSON. For example, "a,b" becomes
        // ["a","b"]. Split keeps empty entries, so "a,,b" yields three items, one of them empty.
        var csv = StratumNative.TakeString(StratumNative.QQOverlayKeys(dist));
        if (!string.IsNullOrEmpty(csv)) return new List<string>(csv.Split(','));
        return new List<string>();
    }

    /// <summary>
    /// Empty ids give false without a native call; otherwise any nonzero reply means the legend tab
    /// shows.
    /// </summary>
    public bool LegendTabShows(string id)
        => id.Length > 0 && StratumNative.LegendTabShows(_handle, id) != 0;

    public CurveGalleryLayout CurveGalleryCells(string id)
    {
        // This non-gallery layout with empty lists is returned for both an empty reply and a JSON
        // null.
        var empty = new CurveGalleryLayout(false, new List<int>(), new List<CurveGalleryCell>());
        var json = StratumNative.TakeString(StratumNative.CurveGalleryCellsPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return empty;
        var dto = JsonSerializer.Deserialize<CurveLayoutDto>(json, JsonOpts);
        if (dto is null) return empty;
        // Missing arrays in the DTO are replaced with empty lists, so CurveGalleryLayout never
        // holds a null list.
        var representative = dto.Representative ?? new List<int>();
        var cells = dto.Cells ?? new List<CurveCellDto>();
        // Each cell DTO is copied into a CurveGalleryCell, with a missing Params array becoming an
        // empty list.
        return new CurveGalleryLayout(dto.Gallery, representative,
            cells.ConvertAll(c => new CurveGalleryCell(c.Key, c.Display, c.Facet, c.Params ?? new List<int>())));
    }

    public List<DistGalleryCell> DistGalleryCells(string id)
    {
        // Returns an empty list on an empty reply. Each DTO keeps only Key, Display and Param.
        var json = StratumNative.TakeString(StratumNative.DistGalleryCellsPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return new List<DistGalleryCell>();
        var dtos = JsonSerializer.Deserialize<List<DistCellDto>>(json, JsonOpts) ?? new List<DistCellDto>();
        return dtos.ConvertAll(d => new DistGalleryCell(d.Key, d.Display, d.Param));
    }

    public List<TooltipRow> HistogramHitTest(int col, int ruleCode, int binCount, double binWidth,
        int flags, int statsMask, bool showStats, int normalityCode, double width, double height,
        double px, double py, string partitionColsCsv = "", string galleryColsCsv = "",
        string galleryRawKey = "", int cellMode = 0, string analysisId = "", string panelLabel = "")
    {
        // The try has no catch: it exists only so the finally runs. Serialization errors still
        // propagate to the caller.
        try
        {
            // Core takes the arguments in a different order from this method: the CSV and label
            // strings come before cellMode and the geometry. showStats is passed as 1 or 0.
            // _measure goes along for Core's layout.
            var ptr = StratumNative.HistogramHitTestPtr(_handle, col, ruleCode, binCount, binWidth,
                flags, statsMask, showStats ? 1 : 0, normalityCode, partitionColsCsv, galleryColsCsv,
                galleryRawKey, analysisId, panelLabel, cellMode, width, height, px, py, _measure);
            // The reply is read before the finally runs, so _measure stays reachable for the whole
            // native exchange.
            var json = StratumNative.TakeString(ptr);
            // An empty reply and a JSON null both yield an empty list, never null, so hover code
            // can iterate the result directly.
            return string.IsNullOrEmpty(json) ? new List<TooltipRow>()
                : (JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>());
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Columns assigned to each analysis role, as (name, index) pairs. The index
    /// addresses <see cref="ColumnNames"/> reliably where a name string does not
    /// (a name need not be unique). Each list is already restricted to valid columns.</summary>
    public List<(string Name, int Index)> NumericColumns()
        => ColumnSet(StratumNative.NumericColumnsPtr(_handle));

    /// <summary>
    /// Each of these role queries differs only in the native pointer it passes to ColumnSet, so
    /// they all share its index validation.
    /// </summary>
    public List<(string Name, int Index)> CorrelationColumns()
        => ColumnSet(StratumNative.CorrelationColumnsPtr(_handle));

    public List<(string Name, int Index)> FrequencyColumns()
        => ColumnSet(StratumNative.FrequencyColumnsPtr(_handle));

    public List<(string Name, int Index)> PCAColumns()
        => ColumnSet(StratumNative.PCAColumnsPtr(_handle));

    public List<(string Name, int Index)> MissingDataColumns()
        => ColumnSet(StratumNative.MissingDataColumnsPtr(_handle));

    public List<(string Name, int Index)> MeasurementColumns()
        => ColumnSet(StratumNative.MeasurementColumnsPtr(_handle));

    /// <summary>The column name Core reports as the scatter axis's revert target, or null
    /// when it reports none.</summary>
    public string? ScatterAxisRevertColumn()
    {
        // Core replies with a bare column name, not JSON.
        string? json = StratumNative.TakeString(StratumNative.ScatterAxisRevertColumnPtr(_handle));
        // Only a non-empty string is kept; both null and "" become null.
        return json is { Length: > 0 } ? json : null;
    }

    /// <summary>
    /// Same ColumnSet pattern as the role queries above.
    /// </summary>
    public List<(string Name, int Index)> MeasurementCandidates()
        => ColumnSet(StratumNative.MeasurementCandidatesPtr(_handle));
    public List<(string Name, int Index)> AxisColumns()
        => ColumnSet(StratumNative.AxisColumnsPtr(_handle));
    public List<(string Name, int Index)> DiscreteColumns()
        => ColumnSet(StratumNative.DiscreteColumnsPtr(_handle));
    public List<(string Name, int Index)> SubgroupColumns()
        => ColumnSet(StratumNative.SubgroupColumnsPtr(_handle));
    public List<(string Name, int Index)> StageColumns()
        => ColumnSet(StratumNative.StageColumnsPtr(_handle));

    /// <summary>Like <see cref="DiscreteColumns"/>, but prefers the discrete columns worth
    /// viewing -- falling back to the full discrete list when none qualify.</summary>
    public List<(string Name, int Index)> DiscreteColumnsForDefault()
    {
        // The indices in this list are already bounds-checked by ColumnSet, which is what makes
        // the Columns[c.Index] lookup below valid.
        var all = DiscreteColumns();
        // A column qualifies with at most 20 distinct values. For example, counts 3 and 50 keep
        // only the first column; counts 50 and 80 keep neither, so the full list is returned.
        var worthy = all.FindAll(c => Columns[c.Index].DistinctValueCount <= 20);
        return worthy.Count > 0 ? worthy : all;
    }

    /// <summary>The column's 0-based index by its exact name, or -1 when there is no
    /// such column. On a name that is not unique the first match wins.</summary>
    public int ColumnIndex(string name)
    {
        // A linear scan over ColumnNames, so the lowest index wins when names repeat. An absent
        // name gives -1.
        for (int i = 0; i < ColumnNames.Count; i++)
            if (ColumnNames[i] == name) return i;
        return -1;
    }

    /// <summary>
    /// Returns three column names as Core reports them. Missing fields become empty strings.
    /// </summary>
    public (string measure, string measure2, string category) StarterColumns()
    {
        IntPtr ptr = StratumNative.StarterColumnsJsonPtr(_handle);
        string? json = StratumNative.TakeString(ptr);
        // An empty reply means no suggestion; all three names are returned as empty strings.
        if (string.IsNullOrEmpty(json)) return ("", "", "");
        var dto = JsonSerializer.Deserialize<StarterColumnsDto>(json, JsonOpts);
        // A JSON null or an absent field also yields "", so callers test for emptiness rather than
        // null.
        return (dto?.Measure ?? "", dto?.Measure2 ?? "", dto?.Category ?? "");
    }

    /// <summary>The layout's best (X, Y) column pair for the scatter exploration.
    /// Both halves are empty strings when Core reports no pair.</summary>
    public (string x, string y) BestScatterPair()
    {
        // Same reply handling as StarterColumns, with two names instead of three.
        IntPtr ptr = StratumNative.BestScatterPairJsonPtr(_handle);
        string? json = StratumNative.TakeString(ptr);
        if (string.IsNullOrEmpty(json)) return ("", "");
        var dto = JsonSerializer.Deserialize<ScatterPairDto>(json, JsonOpts);
        // Each missing half becomes "" on its own, so one axis can be empty while the other is
        // set.
        return (dto?.X ?? "", dto?.Y ?? "");
    }

    /// <summary>The layout's single best (analysis type, role assignment) for the
    /// exploration. Null means no role assignment scored a defensible starter or the
    /// reported mode is unknown.</summary>
    public FirstAnalysisDecision? BestFirstAnalysis()
    {
        // Core replies with one decision object, or nothing.
        IntPtr ptr = StratumNative.BestFirstAnalysisJsonPtr(_handle);
        string? json = StratumNative.TakeString(ptr);
        if (string.IsNullOrEmpty(json)) return null;
        var dto = JsonSerializer.Deserialize<FirstAnalysisDto>(json, JsonOpts);
        // A missing mode name makes the decision unusable, so null is returned.
        if (dto is null || string.IsNullOrEmpty(dto.Mode)) return null;
        // The raw mode name is resolved to a model analysis. A name with no match yields null
        // rather than a partial decision.
        var mode = Model.Analyses.ByName(dto.Mode);
        if (mode is null) return null;
        // Both the raw mode string and its resolved analysis are stored, followed by the role
        // columns, score and reason exactly as Core sent them.
        return new FirstAnalysisDecision(
            dto.Mode,
            mode,
            dto.X, dto.Y, dto.Measure, dto.Category, dto.ColorGroup,
            dto.Score, dto.Reason);
    }

    /// <summary>The ranked first-analysis options for the starter layer, skipping any
    /// with an unknown mode. Empty when no starter qualifies.</summary>
    public List<FirstAnalysisDecision> Starters()
    {
        // The list is built in Core's order, so the ranking survives the filtering below.
        var outList = new List<FirstAnalysisDecision>();
        IntPtr ptr = StratumNative.StartersJsonPtr(_handle);
        string? json = StratumNative.TakeString(ptr);
        if (string.IsNullOrEmpty(json)) return outList;
        // A JSON null here also yields the empty list.
        var dtos = JsonSerializer.Deserialize<List<FirstAnalysisDto>>(json, JsonOpts);
        if (dtos is null) return outList;
        foreach (var dto in dtos)
        {
            // Entries without a mode, or whose mode does not resolve, are skipped one by one. The
            // rest keep their relative order, so two valid entries around one unknown entry come
            // back as two.
            if (string.IsNullOrEmpty(dto.Mode)) continue;
            var mode = Model.Analyses.ByName(dto.Mode);
            if (mode is null) continue;
            outList.Add(new FirstAnalysisDecision(
                dto.Mode, mode,
                dto.X, dto.Y, dto.Measure, dto.Category, dto.ColorGroup,
                dto.Score, dto.Reason));
        }
        // Empty when Core had nothing or every entry was skipped.
        return outList;
    }

    /// <summary>Applies one starter option to the given analysis.</summary>
    public void ApplyStarter(string analysisId, string modeRawValue)
        => StratumNative.ApplyStarter(_handle, analysisId, modeRawValue);

    /// <summary>Independent categorical columns (<see cref="DiscreteColumns"/> minus any
    /// subgroup/stage column).</summary>
    public List<(string Name, int Index)> CategoricalColumns()
        => ColumnSet(StratumNative.CategoricalColumnsPtr(_handle));

    /// <summary><see cref="NumericColumns"/> plus every Identifier column (an identifier is
    /// numeric storage with a text face), deduped -- a superset for the picker dropdowns.</summary>
    public List<(string Name, int Index)> NumericColumnsWithIdentifiers()
        => ColumnSet(StratumNative.NumericColumnsWithIdentifiersPtr(_handle));

    /// <summary><see cref="CategoricalColumns"/> plus every Identifier column -- see
    /// <see cref="NumericColumnsWithIdentifiers"/>.</summary>
    public List<(string Name, int Index)> CategoricalColumnsWithIdentifiers()
        => ColumnSet(StratumNative.CategoricalColumnsWithIdentifiersPtr(_handle));

    /// <summary>Parses a Core-returned <c>[int]</c> of column indices, resolved to
    /// (name, index) -- the shared shape of the column-set queries above.</summary>
    private List<(string Name, int Index)> ColumnSet(IntPtr ptr)
    {
        // The list is filled only with indices that address a real column.
        var outList = new List<(string Name, int Index)>();
        var json = StratumNative.TakeString(ptr);
        // An empty reply gives an empty set, not null.
        if (string.IsNullOrEmpty(json)) return outList;
        // Core replies with a JSON array of column indices, for example [0,5,-1,2].
        var indices = JsonSerializer.Deserialize<List<int>>(json, JsonOpts) ?? new List<int>();
        foreach (var idx in indices)
        {
            // Negative or too-large indices are dropped. With ColumnCount 4, the reply [0,5,-1,2]
            // yields (ColumnNames[0],0) and (ColumnNames[2],2).
            if (idx < 0 || idx >= ColumnCount) continue;
            // The index is kept beside the name because names may repeat, so callers should
            // address columns by index.
            outList.Add((ColumnNames[idx], idx));
        }
        return outList;
    }

    /// <summary>
    /// Returns null when Core gives no scatter reply; otherwise the points are deserialized with
    /// JsonOpts.
    /// </summary>
    public ScatterData? Scatter(int xcol, int ycol)
    {
        // The x and y column indices go straight to Core without a local bounds check.
        IntPtr ptr = StratumNative.ScatterJsonPtr(_handle, xcol, ycol);
        string? json = StratumNative.TakeString(ptr);
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<ScatterData>(json, JsonOpts);
    }

    /// <summary>
    /// A pass-through to Core with the arguments in the same order. The optional CSV strings
    /// default to "", not null.
    /// </summary>
    public void SetBar(string id, int statCode, int seriesType, int sort, int flags,
        int barMark, int errorBars, double qPercent, double confidencePercent,
        string paramsCsv = "", string partitionColsCsv = "", string galleryCsv = "")
        => StratumNative.SetBar(_handle, id, statCode, seriesType, sort, flags,
            barMark, errorBars, qPercent, confidencePercent, paramsCsv, partitionColsCsv, galleryCsv);

    /// <summary>
    /// lollipop is sent as 1 or 0. rawLabelIdx defaults to -1.
    /// </summary>
    public void SetDot(string id, bool lollipop, string groupByCsv = "", int rawLabelIdx = -1)
        => StratumNative.SetDot(_handle, id, lollipop ? 1 : 0, groupByCsv, rawLabelIdx);

    /// <summary>
    /// The index parameters default to -1, and inputForm defaults to 0; all are forwarded
    /// unchanged.
    /// </summary>
    public void SetDumbbell(string id, string endpointsCsv, int rawLabelIdx = -1,
        int inputForm = 0, int endpointColIdx = -1, int valueIdx = -1)
        => StratumNative.SetDumbbell(_handle, id, endpointsCsv, rawLabelIdx,
            inputForm, endpointColIdx, valueIdx);

    /// <summary>
    /// Null on an empty reply; otherwise the stored bar settings are deserialized.
    /// </summary>
    public BarConfig? GetBar(string id)
    {
        var json = StratumNative.TakeString(StratumNative.GetBarPtr(_handle, id));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<BarConfig>(json, JsonOpts);
    }

    /// <summary>
    /// An empty reply and a JSON null both give an empty list of statistics.
    /// </summary>
    public List<BarStatInfo> BarStats(string id)
    {
        var json = StratumNative.TakeString(StratumNative.BarStatsJsonPtr(_handle, id));
        return string.IsNullOrEmpty(json) ? new List<BarStatInfo>()
            : (JsonSerializer.Deserialize<List<BarStatInfo>>(json, JsonOpts) ?? new List<BarStatInfo>());
    }

    /// <summary>
    /// Unlike the hit tests, an empty reply returns null rather than an empty list, so painters
    /// must handle null as nothing to draw.
    /// </summary>
    public List<DrawOp>? BarDisplayList(double width, double height, string analysisId,
        string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        try
        {
            // Core receives the analysis id, gallery cell key, panel label and cell mode before
            // the size and _measure.
            var ptr = StratumNative.BarDisplayListPtr(_handle, analysisId, galleryRawKey, panelLabel,
                cellMode, width, height, _measure);
            var json = StratumNative.TakeString(ptr);
            // The reply is read inside the try, so the finally's KeepAlive covers the native call
            // and the read.
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Hit-tests a point against a painted bar chart (this view's own analysis id)
    /// and returns the hover readout rows.</summary>
    public List<TooltipRow> BarHitTest(double width, double height, double px, double py,
        string analysisId, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        // The try exists only so the finally runs; there is no catch.
        try
        {
            // Uses the same argument order as BarDisplayList, with the point (px, py) added before
            // _measure, so it hit-tests the layout that call painted.
            var ptr = StratumNative.BarHitTestPtr(_handle, analysisId, galleryRawKey, panelLabel,
                cellMode, width, height, px, py, _measure);
            var json = StratumNative.TakeString(ptr);
            // An empty reply or a JSON null means nothing was hit and yields an empty list.
            return string.IsNullOrEmpty(json) ? new List<TooltipRow>() :
                (JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>());
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Every gallery cell's raw/display key pair, in the order Core reports them.</summary>
    public List<(string Raw, string Display)> BarGalleryKeys(string id)
    {
        // Empty reply gives an empty list; otherwise each DTO becomes a (Raw, Display) tuple in
        // reply order.
        var json = StratumNative.TakeString(StratumNative.BarGalleryKeysPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return new List<(string, string)>();
        var dtos = JsonSerializer.Deserialize<List<GalleryKeyDto>>(json, JsonOpts) ?? new List<GalleryKeyDto>();
        return dtos.ConvertAll(d => (d.Raw, d.Display));
    }

    /// <summary>
    /// The reply string goes to GalleryLegend.Parse unchecked, even when it is null or empty.
    /// </summary>
    public GalleryLegend BarGalleryLegend(string id)
        => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.BarGalleryLegendPtr(_handle, id)));

    /// <summary>
    /// Forwards the pie settings in the same order Core takes them; galleryCsv defaults to "".
    /// </summary>
    public void SetPie(string id, int categoryCol, int measureCol, int sort, int sliceLabels,
        int legendDetail, int flags, double otherPct, string galleryCsv = "")
        => StratumNative.SetPie(_handle, id, categoryCol, measureCol, sort, sliceLabels,
            legendDetail, flags, otherPct, galleryCsv);

    /// <summary>
    /// clockwise is sent as 1 or 0. The angle and hole size pass through unchanged.
    /// </summary>
    public void SetPieGeometry(string id, double startAngle, bool clockwise, double holeSize)
        => StratumNative.SetPieGeometry(_handle, id, startAngle, clockwise ? 1 : 0, holeSize);

    /// <summary>
    /// Null on an empty reply, matching GetBar.
    /// </summary>
    public PieConfig? GetPie(string id)
    {
        var json = StratumNative.TakeString(StratumNative.GetPiePtr(_handle, id));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<PieConfig>(json, JsonOpts);
    }

    /// <summary>
    /// Follows BarDisplayList: a null reply means nothing to paint.
    /// </summary>
    public List<DrawOp>? PieDisplayList(double width, double height, string analysisId,
        string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        try
        {
            // Uses the same argument order as the bar display call.
            var ptr = StratumNative.PieDisplayListPtr(_handle, analysisId, galleryRawKey, panelLabel,
                cellMode, width, height, _measure);
            var json = StratumNative.TakeString(ptr);
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Hit-tests a point against a painted pie (this view's own analysis id).
    /// Mirrors <see cref="BarHitTest"/>.</summary>
    public List<TooltipRow> PieHitTest(double width, double height, double px, double py,
        string analysisId, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        // As with BarHitTest, the finally keeps _measure reachable.
        try
        {
            // The point is tested against the pie layout built from the same size and gallery
            // arguments.
            var ptr = StratumNative.PieHitTestPtr(_handle, analysisId, galleryRawKey, panelLabel,
                cellMode, width, height, px, py, _measure);
            var json = StratumNative.TakeString(ptr);
            // No hit gives an empty list, never null.
            return string.IsNullOrEmpty(json) ? new List<TooltipRow>() :
                (JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>());
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// Uses the same (Raw, Display) mapping as BarGalleryKeys.
    /// </summary>
    public List<(string Raw, string Display)> PieGalleryKeys(string id)
    {
        var json = StratumNative.TakeString(StratumNative.PieGalleryKeysPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return new List<(string, string)>();
        var dtos = JsonSerializer.Deserialize<List<GalleryKeyDto>>(json, JsonOpts) ?? new List<GalleryKeyDto>();
        return dtos.ConvertAll(d => (d.Raw, d.Display));
    }

    /// <summary>
    /// The reply goes straight to GalleryLegend.Parse, as with the bar legend.
    /// </summary>
    public GalleryLegend PieGalleryLegend(string id)
        => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.PieGalleryLegendPtr(_handle, id)));

    /// <summary>
    /// levelsCsv comes after galleryCsv, and both default to "".
    /// </summary>
    public void SetTreemap(string id, int categoryCol, int measureCol, int tileLabels,
        int legendDetail, int flags, double otherPct, string galleryCsv = "",
        string levelsCsv = "")
        => StratumNative.SetTreemap(_handle, id, categoryCol, measureCol, tileLabels,
            legendDetail, flags, otherPct, galleryCsv, levelsCsv);

    /// <summary>
    /// Null when Core has no treemap settings for the id.
    /// </summary>
    public TreemapConfig? GetTreemap(string id)
    {
        var json = StratumNative.TakeString(StratumNative.GetTreemapPtr(_handle, id));
        return string.IsNullOrEmpty(json)
            ? null : JsonSerializer.Deserialize<TreemapConfig>(json, JsonOpts);
    }

    /// <summary>
    /// Null on an empty reply, like the other display lists.
    /// </summary>
    public List<DrawOp>? TreemapDisplayList(double width, double height, string analysisId,
        string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        // Only the finally matters here; errors still reach the caller.
        try
        {
            // Uses the same argument order as the bar and pie display calls.
            var ptr = StratumNative.TreemapDisplayListPtr(_handle, analysisId, galleryRawKey, panelLabel,
                cellMode, width, height, _measure);
            var json = StratumNative.TakeString(ptr);
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Hit-tests a point against a painted treemap.
    /// Mirrors <see cref="PieHitTest"/>.</summary>
    public List<TooltipRow> TreemapHitTest(double width, double height, double px, double py,
        string analysisId, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        // Follows PieHitTest, with the finally keeping _measure alive.
        try
        {
            // The point is passed after the size and before _measure, as in the other hit tests.
            var ptr = StratumNative.TreemapHitTestPtr(_handle, analysisId, galleryRawKey, panelLabel,
                cellMode, width, height, px, py, _measure);
            var json = StratumNative.TakeString(ptr);
            // An empty reply or a JSON null yields an empty list.
            return string.IsNullOrEmpty(json) ? new List<TooltipRow>()
                : (JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>());
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// Uses the same raw/display mapping as the bar and pie key queries.
    /// </summary>
    public List<(string Raw, string Display)> TreemapGalleryKeys(string id)
    {
        var json = StratumNative.TakeString(StratumNative.TreemapGalleryKeysPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return new List<(string, string)>();
        var dtos = JsonSerializer.Deserialize<List<GalleryKeyDto>>(json, JsonOpts) ?? new List<GalleryKeyDto>();
        return dtos.ConvertAll(d => (d.Raw, d.Display));
    }

    /// <summary>
    /// Passes the reply to GalleryLegend.Parse unchecked.
    /// </summary>
    public GalleryLegend TreemapGalleryLegend(string id)
        => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.TreemapGalleryLegendPtr(_handle, id)));

    /// <summary>
    /// galleryCsv has no default here, unlike the other chart setters, and frequency comes last.
    /// </summary>
    public void SetMosaic(string id, int xCol, int yCol, int colorMode, int label,
        int flags, string galleryCsv, int frequency)
        => StratumNative.SetMosaic(_handle, id, xCol, yCol, colorMode, label,
            flags, galleryCsv, frequency);

    /// <summary>
    /// Null on an empty reply.
    /// </summary>
    public MosaicConfig? GetMosaic(string id)
    {
        var json = StratumNative.TakeString(StratumNative.GetMosaicPtr(_handle, id));
        return string.IsNullOrEmpty(json)
            ? null : JsonSerializer.Deserialize<MosaicConfig>(json, JsonOpts);
    }

    /// <summary>
    /// Null when Core returns nothing to paint.
    /// </summary>
    public List<DrawOp>? MosaicDisplayList(double width, double height, string analysisId,
        string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        // The try exists only for the finally that keeps _measure alive.
        try
        {
            // Takes the same arguments as MosaicPlotRect, so the rectangle matches what this
            // paints.
            var ptr = StratumNative.MosaicDisplayListPtr(_handle, analysisId, galleryRawKey,
                panelLabel, cellMode, width, height, _measure);
            var json = StratumNative.TakeString(ptr);
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>The mosaic plot area's rectangle (x, y, w, h), in the same layout
    /// <c>MosaicDisplayList</c> paints. Null when no rect is reported.</summary>
    public (double X, double Y, double W, double H)? MosaicPlotRect(double width, double height,
        string analysisId, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        // The finally keeps _measure reachable while Core computes the layout.
        try
        {
            // Core lays out the plot with the same size, gallery key, panel label and cell mode as
            // the mosaic paint call.
            var ptr = StratumNative.MosaicPlotRectPtr(_handle, analysisId, galleryRawKey,
                panelLabel, cellMode, width, height, _measure);
            // ParsePlotRect turns the reply into the (X, Y, W, H) tuple or null.
            return ParsePlotRect(StratumNative.TakeString(ptr));
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Hit-tests a point against a painted mosaic. Mirrors <see cref="PieHitTest"/>.</summary>
    public List<TooltipRow> MosaicHitTest(double width, double height, double px, double py,
        string analysisId, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
    {
        // Only the finally matters; there is no catch.
        try
        {
            // The point is tested against the mosaic layout from the same arguments as
            // MosaicDisplayList.
            var ptr = StratumNative.MosaicHitTestPtr(_handle, analysisId, galleryRawKey, panelLabel,
                cellMode, width, height, px, py, _measure);
            var json = StratumNative.TakeString(ptr);
            // No hit, or a JSON null, yields an empty list.
            return string.IsNullOrEmpty(json) ? new List<TooltipRow>()
                : (JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>());
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// Uses the same raw/display mapping as the other gallery key queries.
    /// </summary>
    public List<(string Raw, string Display)> MosaicGalleryKeys(string id)
    {
        var json = StratumNative.TakeString(StratumNative.MosaicGalleryKeysPtr(_handle, id));
        // An empty reply gives an empty list of keys.
        if (string.IsNullOrEmpty(json)) return new List<(string, string)>();
        var dtos = JsonSerializer.Deserialize<List<GalleryKeyDto>>(json, JsonOpts) ?? new List<GalleryKeyDto>();
        return dtos.ConvertAll(d => (d.Raw, d.Display));
    }

    /// <summary>
    /// Passes the reply to GalleryLegend.Parse, as for the other chart legends.
    /// </summary>
    public GalleryLegend MosaicGalleryLegend(string id)
        => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.MosaicGalleryLegendPtr(_handle, id)));
}
