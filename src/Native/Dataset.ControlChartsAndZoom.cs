/*
 * Thin wrappers that forward chart and analysis requests to the native library through a
 * per-dataset handle, covering density and ECDF legends, ECDF and dot-strip plots, control charts,
 * process capability, histograms, per-analysis style and interaction settings, zoom/pan, and
 * hidden report columns. Set* methods send a configuration keyed by an analysis id, and the
 * matching Get* methods read it back as JSON, deserialized with the shared JsonOpts. Drawing,
 * hit-test, plot-rect, loupe and zoom-geometry calls also pass the shared `_measure` object, and
 * each ends with `GC.KeepAlive(_measure)` in a finally block so that object stays reachable until
 * the native call has returned. Native strings are always read through `StratumNative.TakeString`.
 * An empty result usually becomes null for configs and display lists, and an empty collection for
 * tooltips, keys, panels and rule data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StratumWin.Native
{
    public sealed partial class Dataset : IDisposable, IDisplayRowSource
    {
        /// <summary>
        /// Returns whatever `GalleryLegend.Parse` makes of the native string. Unlike the drawing
        /// calls, it passes no `_measure`, so it needs no try/finally.
        /// </summary>
        public GalleryLegend DensityGalleryLegend(int col, int flags, int bandwidthRule, double bandwidth,
            string partitionColsCsv, string paramsCsv, string id)
        {
            var legend = GalleryLegend.Parse(StratumNative.TakeString(
                StratumNative.DensityGalleryLegendPtr(_handle, col, flags, bandwidthRule, bandwidth,
                    partitionColsCsv, paramsCsv, id)));
            return legend;
        }

        // ── ECDF / CDF ──────
        public void SetEcdf(string id, int col, int flags, int paramGallery,
                            string partitionColsCsv = "", string galleryColsCsv = "", string paramsCsv = "")
        {
            // The optional CSV arguments default to empty strings, not null, so a caller with no
            // partitions, gallery columns or parameters can leave them out.
            StratumNative.SetEcdf(_handle, id, col, flags, paramGallery,
                                  partitionColsCsv, galleryColsCsv, paramsCsv);
        }

        /// <summary>
        /// Yields null when the native string is null or empty. Otherwise the JSON is deserialized
        /// with no try/catch, so malformed JSON throws to the caller instead of being swallowed as
        /// in the control-chart list readers.
        /// </summary>
        public EcdfConfig GetEcdf(string id)
        {
            var json = StratumNative.TakeString(StratumNative.GetEcdfPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<EcdfConfig>(json, JsonOpts);
        }

        /// <summary>
        /// Takes the same arguments, in the same order, as EcdfHitTest, EcdfPlotRect and
        /// EcdfLoupeRects, apart from the hit point. Keeping those calls in step keeps drawing,
        /// hit-testing and rectangles in agreement. An empty native result gives null rather than
        /// an empty list.
        /// </summary>
        public List<DrawOp> EcdfDisplayList(
            int col, int flags,
            string partitionColsCsv, string galleryColsCsv, string paramsCsv,
            string galleryRawKey, string id, string panelLabel,
            int cellMode, double width, double height)
        {
            // The finally block runs after the native call and after deserialization. `_measure`
            // therefore stays reachable for the whole call, even when Deserialize throws.
            try
            {
                var raw = StratumNative.TakeString(StratumNative.EcdfDisplayListPtr(_handle,
                    col, flags, partitionColsCsv, galleryColsCsv, paramsCsv,
                    galleryRawKey, id, panelLabel, cellMode, width, height, _measure));
                return string.IsNullOrEmpty(raw) ? null
                     : JsonSerializer.Deserialize<List<DrawOp>>(raw, JsonOpts);
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// px and py are a point in the same width × height cell that EcdfDisplayList draws into.
        /// The result is never null: an empty string, or a JSON `null` that deserializes to null,
        /// both become a new empty list.
        /// </summary>
        public List<TooltipRow> EcdfHitTest(
            int col, int flags,
            string partitionColsCsv, string galleryColsCsv, string paramsCsv,
            string galleryRawKey, string id, string panelLabel,
            int cellMode, double width, double height, double px, double py)
        {
            try
            {
                var raw = StratumNative.TakeString(StratumNative.EcdfHitTestPtr(_handle,
                    col, flags, partitionColsCsv, galleryColsCsv, paramsCsv,
                    galleryRawKey, id, panelLabel, cellMode, width, height, px, py, _measure));
                if (string.IsNullOrEmpty(raw)) return new List<TooltipRow>();
                return JsonSerializer.Deserialize<List<TooltipRow>>(raw, JsonOpts) ?? new List<TooltipRow>();
            }
            finally { GC.KeepAlive(_measure); }
        }

    /// <summary>
    /// The nullable tuple comes straight from ParsePlotRect applied to the native string, so the
    /// null case is whatever that parser returns for the native output.
    /// </summary>
    public (double OriginX, double OriginY, double Width, double Height)? EcdfPlotRect(
            int col, int flags,
            string partitionColsCsv, string galleryColsCsv, string paramsCsv,
            string galleryRawKey, string id, string panelLabel,
            int cellMode, double width, double height)
        {
            try
            {
                return ParsePlotRect(StratumNative.TakeString(StratumNative.EcdfPlotRectPtr(_handle,
                    col, flags, partitionColsCsv, galleryColsCsv, paramsCsv,
                    galleryRawKey, id, panelLabel, cellMode, width, height, _measure)));
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// Same argument list as EcdfDisplayList. The native string is handed unchanged to
        /// ParseLoupeRects.
        /// </summary>
        public List<LoupeRect> EcdfLoupeRects(
            int col, int flags,
            string partitionColsCsv, string galleryColsCsv, string paramsCsv,
            string galleryRawKey, string id, string panelLabel,
            int cellMode, double width, double height)
        {
            try
            {
                return ParseLoupeRects(StratumNative.TakeString(StratumNative.EcdfLoupeRectsPtr(_handle,
                    col, flags, partitionColsCsv, galleryColsCsv, paramsCsv,
                    galleryRawKey, id, panelLabel, cellMode, width, height, _measure)));
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// Takes only the column, flags, partition CSV, params CSV and id. Gallery columns, gallery
        /// key, panel label, cell size and `_measure` are not passed, unlike the drawing calls.
        /// </summary>
        public GalleryLegend EcdfGalleryLegend(
            int col, int flags, string partitionColsCsv, string paramsCsv, string id)
        {
            return GalleryLegend.Parse(StratumNative.TakeString(StratumNative.EcdfGalleryLegendPtr(_handle,
                col, flags, partitionColsCsv, paramsCsv, id)));
        }

        // ── Dot Strip / Swarm ──────
        public void SetDotStrip(string id, int col, int flags, int layout, int paramGallery,
                                string partitionColsCsv = "", string galleryColsCsv = "", string paramsCsv = "",
                                string dataGroupColsCsv = "")
        {
            // Argument order on the native side is layout, then paramGallery, then the three CSVs,
            // with dataGroupColsCsv last. That order mirrors this method's own parameters and must
            // stay in step with the native signature.
            StratumNative.SetDotStrip(_handle, id, col, flags, layout, paramGallery,
                                      partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv);
        }

        /// <summary>
        /// Null or empty native output gives null. Otherwise the JSON deserializes into a
        /// DotStripConfig, and a parse error propagates.
        /// </summary>
        public DotStripConfig GetDotStrip(string id)
        {
            var json = StratumNative.TakeString(StratumNative.GetDotStripPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<DotStripConfig>(json, JsonOpts);
        }

        /// <summary>
        /// Unlike the ECDF version, this passes `layout` and `dataGroupColsCsv`. dataGroupColsCsv
        /// sits between paramsCsv and galleryRawKey in the native call, while its position in this
        /// method's parameter list differs.
        /// </summary>
        public List<DrawOp> DotStripDisplayList(
            int col, int flags, int layout,
            string partitionColsCsv, string galleryColsCsv, string paramsCsv,
            string dataGroupColsCsv, string galleryRawKey, string id, string panelLabel,
            int cellMode, double width, double height)
        {
            try
            {
                var raw = StratumNative.TakeString(StratumNative.DotStripDisplayListPtr(_handle,
                    col, flags, layout, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv,
                    galleryRawKey, id, panelLabel, cellMode, width, height, _measure));
                return string.IsNullOrEmpty(raw) ? null
                     : JsonSerializer.Deserialize<List<DrawOp>>(raw, JsonOpts);
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// In the parameter list here, dataGroupColsCsv comes straight after paramsCsv, unlike
        /// DotStripDisplayList. The native argument order is the same in both. An empty or
        /// JSON-null result becomes an empty list.
        /// </summary>
        public List<TooltipRow> DotStripHitTest(
            int col, int flags, int layout,
            string partitionColsCsv, string galleryColsCsv, string paramsCsv, string dataGroupColsCsv,
            string galleryRawKey, string id, string panelLabel,
            int cellMode, double width, double height, double px, double py)
        {
            try
            {
                var raw = StratumNative.TakeString(StratumNative.DotStripHitTestPtr(_handle,
                    col, flags, layout, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv,
                    galleryRawKey, id, panelLabel, cellMode, width, height, px, py, _measure));
                if (string.IsNullOrEmpty(raw)) return new List<TooltipRow>();
                return JsonSerializer.Deserialize<List<TooltipRow>>(raw, JsonOpts) ?? new List<TooltipRow>();
            }
            finally { GC.KeepAlive(_measure); }
        }

    /// <summary>
    /// Must receive the same column, layout, CSVs, key, label, cell mode and size as the matching
    /// DotStripDisplayList call for the returned rectangle to describe the drawn plot.
    /// </summary>
    public (double OriginX, double OriginY, double Width, double Height)? DotStripPlotRect(
            int col, int flags, int layout,
            string partitionColsCsv, string galleryColsCsv, string paramsCsv, string dataGroupColsCsv,
            string galleryRawKey, string id, string panelLabel,
            int cellMode, double width, double height)
        {
            try
            {
                return ParsePlotRect(StratumNative.TakeString(StratumNative.DotStripPlotRectPtr(_handle,
                    col, flags, layout, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv,
                    galleryRawKey, id, panelLabel, cellMode, width, height, _measure)));
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// Passes no gallery columns, gallery key, panel label, size or `_measure`, so no KeepAlive
        /// is needed.
        /// </summary>
        public GalleryLegend DotStripGalleryLegend(
            int col, int flags, int layout,
            string partitionColsCsv, string paramsCsv, string dataGroupColsCsv, string id)
        {
            return GalleryLegend.Parse(StratumNative.TakeString(StratumNative.DotStripGalleryLegendPtr(_handle,
                col, flags, layout, partitionColsCsv, paramsCsv, dataGroupColsCsv, id)));
        }

        // ── Control Charts (SPC) ──────
        public void SetControlChart(string id, int valueCol, int subgroupCol, int sampleSizeCol, int orderCol,
                                    int subgroupSize, int dispersionMode, int limitsSource, int rulesMask, int flags,
                                    double customCenter, double customSigma, double cusumK, double cusumH,
                                    double ewmaLambda, double ewmaL, string galleryColsCsv = "",
                                    int phaseCol = -1, int phaseMode = 0, string baselinePhase = "",
                                    double kSigma = 3.0, int mrSpan = 2, int mrMethod = 0,
                                    string ruleRunLengthsCsv = "")
        {
            // Forwards every argument positionally, 24 after the handle. A new parameter has to be
            // added at the same position here and in the StratumNative declaration. The optional
            // ones default to phaseCol -1, phaseMode 0, an empty baselinePhase, kSigma 3.0, mrSpan
            // 2, mrMethod 0 and an empty ruleRunLengthsCsv.
            StratumNative.SetControlChart(_handle, id, valueCol, subgroupCol, sampleSizeCol, orderCol,
                subgroupSize, dispersionMode, limitsSource, rulesMask, flags,
                customCenter, customSigma, cusumK, cusumH, ewmaLambda, ewmaL, galleryColsCsv,
                phaseCol, phaseMode, baselinePhase,
                kSigma, mrSpan, mrMethod, ruleRunLengthsCsv);
        }

        /// <summary>
        /// Per-rule run lengths for the control chart at <paramref name="id"/>.
        /// Empty when the native side returns nothing or the payload can't be parsed.
        /// </summary>
        public IReadOnlyList<ControlRuleRunLength> ControlChartRuleRunLengths(string id)
        {
            // Three outcomes: null or empty native text gives the shared empty array; a JSON
            // `null` gives a new empty list; any exception thrown while parsing is caught, and the
            // shared empty array is returned.
            var json = StratumNative.TakeString(StratumNative.ControlChartRuleRunLengthsPtr(_handle, id));
            if (string.IsNullOrEmpty(json)) return Array.Empty<ControlRuleRunLength>();
            try
            {
                return JsonSerializer.Deserialize<List<ControlRuleRunLength>>(json, JsonOpts)
                       ?? new List<ControlRuleRunLength>();
            }
            catch
            {
                return Array.Empty<ControlRuleRunLength>();
            }
        }

        /// <summary>
        /// Any nonzero native return counts as true. The value `v` is only checked here and not
        /// stored.
        /// </summary>
        public bool ControlChartAcceptsCustomCenter(string id, double v)
            => StratumNative.ControlChartAcceptsCustomCenter(_handle, id, v) != 0;

        public IReadOnlyList<string> ControlChartRuleDetails(string id)
        {
            // Same guarded pattern as ControlChartRuleRunLengths. Failures and empty output both
            // give an empty list of strings rather than an exception.
            var json = StratumNative.TakeString(StratumNative.ControlChartRuleDetailsPtr(_handle, id));
            if (string.IsNullOrEmpty(json)) return Array.Empty<string>();
            try
            {
                return JsonSerializer.Deserialize<List<string>>(json, JsonOpts)
                       ?? new List<string>();
            }
            catch
            {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Exclusion status for the chart point under (<paramref name="px"/>, <paramref name="py"/>).
        /// </summary>
        public int ControlChartExclusionState(string id, double width, double height, double px, double py)
        {
            // The native int is returned unchanged rather than turned into a bool, so callers see
            // every state the native side reports. The point is picked with the same width, height
            // and `_measure` as the other control-chart hit calls.
            try { return StratumNative.ControlChartExclusionState(_handle, id, width, height, px, py, _measure); }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>Toggle exclusion of the point under (<paramref name="px"/>, <paramref name="py"/>).</summary>
        public bool ControlChartToggleExclusion(string id, double width, double height, double px, double py)
        {
            // Nonzero from native means true. The point is found from px and py in a width ×
            // height cell, as in ExclusionState.
            try { return StratumNative.ControlChartToggleExclusion(_handle, id, width, height, px, py, _measure) != 0; }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// The count and the clear call need no size or measurer because they work on the id alone.
        /// </summary>
        public int ControlChartExcludedCount(string id)
            => StratumNative.ControlChartExcludedCount(_handle, id);

        public void ControlChartClearExclusions(string id)
            => StratumNative.ControlChartClearExclusions(_handle, id);

        public IReadOnlyList<string> ControlChartPhaseValues(string id)
        {
            // Empty output, JSON `null` and parse errors all give an empty list. No exception
            // reaches the caller.
            var json = StratumNative.TakeString(StratumNative.ControlChartPhaseValuesPtr(_handle, id));
            if (string.IsNullOrEmpty(json)) return Array.Empty<string>();
            try
            {
                return JsonSerializer.Deserialize<List<string>>(json, JsonOpts)
                       ?? new List<string>();
            }
            catch
            {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Fetch the per-bar summaries for the control chart at
        /// <paramref name="id"/>. Empty wrapper on error.
        /// </summary>
        public ControlBarSummaries GetControlBarSummaries(string id)
        {
            // ControlBarSummaries is always built, with a null dictionary when the native text is
            // empty, when parsing fails, or when the JSON is the literal `null`. Callers get a
            // wrapper, never a null reference.
            var json = StratumNative.TakeString(StratumNative.ControlBarSummariesPtr(_handle, id));
            if (string.IsNullOrEmpty(json)) return new ControlBarSummaries(null);
            try
            {
                var d = JsonSerializer.Deserialize<Dictionary<string, string>>(json, JsonOpts);
                return new ControlBarSummaries(d);
            }
            catch { return new ControlBarSummaries(null); }
        }

        /// <summary>
        /// Null when nothing is stored under the id. Otherwise deserialized with JsonOpts, and a
        /// parse error propagates.
        /// </summary>
        public ControlChartConfig GetControlChart(string id)
        {
            var json = StratumNative.TakeString(StratumNative.GetControlChartPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ControlChartConfig>(json, JsonOpts);
        }

        /// <summary>
        /// Only the id, gallery key, cell mode and size are passed. ECDF and dot strip send their
        /// full settings on every call, but here the rest comes from what SetControlChart stored
        /// under the id.
        /// </summary>
        public List<DrawOp> ControlChartDisplayList(string id, string galleryRawKey,
                                                    int cellMode, double width, double height)
        {
            try
            {
                var raw = StratumNative.TakeString(StratumNative.ControlChartDisplayListPtr(_handle,
                    id, galleryRawKey, cellMode, width, height, _measure));
                return string.IsNullOrEmpty(raw) ? null
                     : JsonSerializer.Deserialize<List<DrawOp>>(raw, JsonOpts);
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// Uses the same id, gallery key, cell mode and size as ControlChartDisplayList, plus the
        /// point. An empty or JSON-null result becomes an empty list.
        /// </summary>
        public List<TooltipRow> ControlChartHitTest(string id, string galleryRawKey, int cellMode,
            double width, double height, double px, double py)
        {
            try
            {
                var raw = StratumNative.TakeString(StratumNative.ControlChartHitTestPtr(_handle,
                    id, galleryRawKey, cellMode, width, height, px, py, _measure));
                if (string.IsNullOrEmpty(raw)) return new List<TooltipRow>();
                return JsonSerializer.Deserialize<List<TooltipRow>>(raw, JsonOpts) ?? new List<TooltipRow>();
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// Nonzero native result means true.
        /// </summary>
        public bool ControlChartIsGallery(string id) => StratumNative.ControlChartIsGallery(_handle, id) != 0;

        /// <summary>
        /// Each GalleryKeyDto becomes a (Raw, Display) tuple. Empty native output or a JSON `null`
        /// gives an empty list, while malformed JSON throws.
        /// </summary>
        public List<(string Raw, string Display)> ControlChartGalleryKeys(string id)
        {
            var raw = StratumNative.TakeString(StratumNative.ControlChartGalleryKeysPtr(_handle, id));
            if (string.IsNullOrEmpty(raw)) return new();
            var items = JsonSerializer.Deserialize<List<GalleryKeyDto>>(raw, JsonOpts) ?? new();
            return items.ConvertAll(d => (d.Raw, d.Display));
        }

        /// <summary>
        /// The native string is passed straight to GalleryLegend.Parse, with no null check here.
        /// </summary>
        public GalleryLegend ControlChartGalleryLegend(string id)
            => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.ControlChartGalleryLegendPtr(_handle, id)));

        /// <summary>
        /// Per-panel descriptors for the control chart at <paramref name="id"/>.
        /// Empty list when the native side returns nothing.
        /// </summary>
        public List<ControlPanelInfo> ControlChartPanels(string id)
        {
            // Parse errors are not caught here, unlike the string-list readers above.
            var raw = StratumNative.TakeString(StratumNative.ControlChartPanelsPtr(_handle, id));
            if (string.IsNullOrEmpty(raw)) return new();
            return JsonSerializer.Deserialize<List<ControlPanelInfo>>(raw, JsonOpts) ?? new();
        }

        /// <summary>
        /// Configure the process capability analysis at <paramref name="id"/>.
        /// </summary>
        public void SetProcessCapability(string id, int valueCol, int subgroupCol, int orderCol,
                                         int subgroupSize, int dispersionMode, bool unbiasWithin, bool unbiasOverall,
                                         int distribution, bool hasLSL, bool hasUSL, bool hasTarget,
                                         double lsl, double usl, double target, int binRule, int binCount,
                                         double binWidth, bool showIntervals, double confidencePercent,
                                         bool showSigmaShift)
        {
            // Each bool is sent as 1 or 0, because the native function takes ints. The positional
            // order must match the native declaration exactly.
            StratumNative.SetProcessCapability(
                _handle, id, valueCol, subgroupCol, orderCol, subgroupSize, dispersionMode,
                unbiasWithin ? 1 : 0, unbiasOverall ? 1 : 0, distribution,
                hasLSL ? 1 : 0, hasUSL ? 1 : 0, hasTarget ? 1 : 0,
                lsl, usl, target, binRule, binCount, binWidth,
                showIntervals ? 1 : 0, confidencePercent, showSigmaShift ? 1 : 0);
        }

        /// <summary>
        /// Returns the stored settings. Compare ProcessCapability below, which returns the computed
        /// report for the same id.
        /// </summary>
        public ProcessCapabilityConfig GetProcessCapability(string id)
        {
            var json = StratumNative.TakeString(StratumNative.GetProcessCapabilityPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ProcessCapabilityConfig>(json, JsonOpts);
        }

        /// <summary>
        /// Null when native returns nothing. Otherwise the JSON deserializes into a
        /// ProcessCapabilityReport.
        /// </summary>
        public ProcessCapabilityReport ProcessCapability(string id)
        {
            var json = StratumNative.TakeString(StratumNative.ProcessCapabilityJsonPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ProcessCapabilityReport>(json, JsonOpts);
        }

        /// <summary>
        /// `fmt` is passed through unchecked. A null native string becomes "", so callers always
        /// get a string.
        /// </summary>
        public string ExportProcessCapabilityText(string id, int fmt)
            => StratumNative.TakeString(StratumNative.ProcessCapabilityExportTextPtr(_handle, id, fmt)) ?? "";

        /// <summary>
        /// Only id, cell mode and size are sent, and the rest comes from SetProcessCapability. Null
        /// when empty.
        /// </summary>
        public List<DrawOp> ProcessCapabilityDisplayList(string id, int cellMode, double width, double height)
        {
            try
            {
                var raw = StratumNative.TakeString(StratumNative.ProcessCapabilityDisplayListPtr(
                    _handle, id, cellMode, width, height, _measure));
                return string.IsNullOrEmpty(raw) ? null
                     : JsonSerializer.Deserialize<List<DrawOp>>(raw, JsonOpts);
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// The native argument order differs from this signature: analysisId and panelLabel come
        /// before cellMode, width and height. showStats goes over as 1 or 0. HistogramZoomGeometry
        /// sends the same layout with fixed gallery, label and cell-mode values.
        /// </summary>
        public List<DrawOp> HistogramDisplayList(
            int col,
            int ruleCode, int binCount, double binWidth,
            int flags, int statsMask, bool showStats, int normalityCode,
            double width, double height,
            string partitionColsCsv = "", string galleryColsCsv = "", string galleryRawKey = "",
            int cellMode = 0, string analysisId = "", string panelLabel = "")
        {
            try
            {
                var raw = StratumNative.TakeString(StratumNative.HistogramDisplayListPtr(_handle, col,
                              ruleCode, binCount, binWidth,
                              flags, statsMask, showStats ? 1 : 0, normalityCode,
                              partitionColsCsv, galleryColsCsv, galleryRawKey,
                              analysisId, panelLabel, cellMode, width, height, _measure));
                return string.IsNullOrEmpty(raw) ? null
                     : JsonSerializer.Deserialize<List<DrawOp>>(raw, JsonOpts);
            }
            finally { GC.KeepAlive(_measure); }
        }

        // ── Per-analysis visual style ───────────────────────────────────

        public string GetStyleJson(string analysisId, string panelLabel = "")
        {
            // The TakeString result is returned as it is, with no `?? ""` fallback as in
            // ExportProcessCapabilityText.
            return StratumNative.TakeString(StratumNative.GetStylePtr(_handle, analysisId, panelLabel));
        }

        /// <summary>
        /// Nonzero from native means the style JSON was accepted. The JSON text is not checked on
        /// this side.
        /// </summary>
        public bool SetStyleJson(string analysisId, string panelLabel, string json)
        {
            return StratumNative.SetStyle(_handle, analysisId, panelLabel, json) != 0;
        }

        /// <summary>
        /// Both this and HasPanelOverride take the analysis id and panel label as a pair, the same
        /// key SetStyleJson writes under.
        /// </summary>
        public void ResetPanel(string analysisId, string panelLabel)
        {
            StratumNative.ResetPanel(_handle, analysisId, panelLabel);
        }

        public bool HasPanelOverride(string analysisId, string panelLabel)
        {
            // Nonzero means true.
            return StratumNative.HasPanelOverride(_handle, analysisId, panelLabel) != 0;
        }

        public (bool Zoom, bool Tooltips) GetInteraction(string analysisId)
        {
            // Both flags come back through out ints, and each nonzero value maps to true.
            StratumNative.GetInteraction(_handle, analysisId, out int z, out int t);
            return (z != 0, t != 0);
        }

        public void SetInteraction(string analysisId, bool zoom, bool tooltips)
            => StratumNative.SetInteraction(_handle, analysisId, zoom ? 1 : 0, tooltips ? 1 : 0);

        // ── Chart zoom / pan ─────────────────────────────────────────────────

        public int ChartZoomAxes(string analysisId)
            => StratumNative.ChartZoomAxes(_handle, analysisId);

    /// <summary>
    /// Nonzero means true. Like the other zoom calls here, it passes no `_measure`.
    /// </summary>
    public bool ChartIsZoomed(string analysisId)
            => StratumNative.ChartIsZoomed(_handle, analysisId) != 0;

        /// <summary>
        /// The two corner points (px0, py0) and (px1, py1) go to native unchanged, in no required
        /// order. The bool is true for a nonzero native result.
        /// </summary>
        public bool ChartZoomTo(string analysisId, string geometryJson, double px0, double py0, double px1, double py1)
            => StratumNative.ChartZoomTo(_handle, analysisId, geometryJson, px0, py0, px1, py1) != 0;

        /// <summary>
        /// dx and dy are sent unchanged together with the same kind of geometry string ZoomTo
        /// takes.
        /// </summary>
        public bool ChartZoomPan(string analysisId, string geometryJson, double dx, double dy)
            => StratumNative.ChartZoomPan(_handle, analysisId, geometryJson, dx, dy) != 0;

        /// <summary>
        /// Nonzero means true.
        /// </summary>
        public bool ChartZoomReset(string analysisId)
            => StratumNative.ChartZoomReset(_handle, analysisId) != 0;

        /// <summary>
        /// The delegate runs inside the try, so KeepAlive runs after the native call the lambda
        /// makes with `_measure`. A null native string becomes "", so every *ZoomGeometry method
        /// returns a non-null string.
        /// </summary>
        private string ZoomGeometry(Func<IntPtr> call)
        {
            try { return StratumNative.TakeString(call()) ?? ""; }
            finally { GC.KeepAlive(_measure); }
        }

        // Per-analysis zoom-geometry calls pass the shared measurer too,
        // mirroring the DisplayList/HitTest calls.
        public string ScatterZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.ScatterZoomGeometryPtr(_handle, id, w, h, _measure));

        /// <summary>
        /// Each simple zoom-geometry wrapper passes id, w, h and `_measure` in that order. Only the
        /// native entry point changes.
        /// </summary>
        public string BubbleZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.BubbleZoomGeometryPtr(_handle, id, w, h, _measure));

        public string BiplotZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.BiplotZoomGeometryPtr(_handle, id, w, h, _measure));

        public string CorrespondenceMapZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.CorrespondenceMapZoomGeometryPtr(_handle, id, w, h, _measure));

        public string RegressionPlotZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.RegressionPlotZoomGeometryPtr(_handle, id, w, h, _measure));

        public string ClusteringZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.ClusteringZoomGeometryPtr(_handle, id, w, h, _measure));

        public string QQZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.QQZoomGeometryPtr(_handle, id, w, h, _measure));

        public string TrendZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.TrendZoomGeometryPtr(_handle, id, w, h, _measure));

        public string DecisionTreeZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.DecisionTreeZoomGeometryPtr(_handle, id, w, h, _measure));

        public string EnsembleZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.EnsembleZoomGeometryPtr(_handle, id, w, h, _measure));

        /// <summary>
        /// Unlike the other id-only wrappers, this sends galleryRawKey and cellMode before w and h.
        /// Their defaults, "" and 0, pick the non-gallery case.
        /// </summary>
        public string ControlChartZoomGeometry(string id, double w, double h, string galleryRawKey = "", int cellMode = 0)
            => ZoomGeometry(() => StratumNative.ControlChartZoomGeometryPtr(_handle, id, galleryRawKey, cellMode, w, h, _measure));

        public string ProcessCapabilityZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.ProcessCapabilityZoomGeometryPtr(_handle, id, w, h, _measure));

        /// <summary>
        /// Sends gallery columns and a gallery key, which DensityGalleryLegend does not take, and
        /// ends with w, h and `_measure` like the other wrappers.
        /// </summary>
        public string DensityZoomGeometry(int col, int flags, int bandwidthRule, double bandwidth,
            string partitionColsCsv, string galleryColsCsv, string paramsCsv, string galleryRawKey,
            string id, double w, double h)
            => ZoomGeometry(() => StratumNative.DensityZoomGeometryPtr(_handle, col, flags, bandwidthRule, bandwidth,
                partitionColsCsv, galleryColsCsv, paramsCsv, galleryRawKey, id, w, h, _measure));

        /// <summary>
        /// The violin settings are forwarded in the order of this method's parameters, with
        /// dataGroupColsCsv just before id.
        /// </summary>
        public string ViolinZoomGeometry(int col, int flags,int trendType, int statsMask, int inner, int scale,
            int bandwidthRule, double bandwidth, string partitionColsCsv,
            string galleryColsCsv, string paramsCsv, string dataGroupColsCsv, string id, double w, double h)
            => ZoomGeometry(() => StratumNative.ViolinZoomGeometryPtr(_handle, col, flags, trendType, statsMask, inner, scale,
                bandwidthRule, bandwidth, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv, id, w, h, _measure));

        public string BarZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.BarZoomGeometryPtr(_handle, id, w, h, _measure));

        public string HeatmapZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.HeatmapZoomGeometryPtr(_handle, id, w, h, _measure));

        public string ContourZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.ContourZoomGeometryPtr(_handle, id, w, h, _measure));

        public string ScreeZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.ScreeZoomGeometryPtr(_handle, id, w, h, _measure));

        public string SlopegraphZoomGeometry(string id, double w, double h)
            => ZoomGeometry(() => StratumNative.SlopegraphZoomGeometryPtr(_handle, id, w, h, _measure));

        /// <summary>
        /// Takes dataGroupColsCsv but no galleryRawKey, unlike DotStripZoomGeometry.
        /// </summary>
        public string BoxWhiskerZoomGeometry(int col, int whiskerType, int flags, int trendType, int statsMask,
            string partitionColsCsv, string galleryColsCsv, string paramsCsv, string dataGroupColsCsv,
            string id, double w, double h)
            => ZoomGeometry(() => StratumNative.BoxWhiskerZoomGeometryPtr(_handle, col, whiskerType, flags, trendType, statsMask,
                partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv, id, w, h, _measure));

        /// <summary>
        /// Passes the same column, layout, CSVs and gallery key as DotStripDisplayList, so the
        /// geometry matches the drawn panel.
        /// </summary>
        public string DotStripZoomGeometry(int col, int flags, int layout,
            string partitionColsCsv, string galleryColsCsv, string paramsCsv, string dataGroupColsCsv,
            string galleryRawKey, string id, double w, double h)
            => ZoomGeometry(() => StratumNative.DotStripZoomGeometryPtr(_handle, col, flags, layout,
                partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv, galleryRawKey, id, w, h, _measure));

        /// <summary>
        /// Sends only the partition and params CSVs. Gallery columns and gallery key, which
        /// EcdfDisplayList takes, are not passed.
        /// </summary>
        public string EcdfZoomGeometry(int col, int flags, string partitionColsCsv,
            string paramsCsv, string id, double w, double h)
            => ZoomGeometry(() => StratumNative.EcdfZoomGeometryPtr(_handle, col, flags,
                partitionColsCsv, paramsCsv, id, w, h, _measure));

        /// <summary>
        /// Fills the native histogram argument list with fixed values: "" for gallery columns,
        /// gallery key and panel label, and 0 for cell mode, in the same positions
        /// HistogramDisplayList uses for the caller's values.
        /// </summary>
        public string HistogramZoomGeometry(int col,
            int ruleCode, int binCount, double binWidth,
            int flags, int statsMask, bool showStats, int normalityCode,
            double w, double h,
            string partitionColsCsv = "", string analysisId = "")
            => ZoomGeometry(() => StratumNative.HistogramZoomGeometryPtr(
                _handle, col, ruleCode, binCount, binWidth,
                flags, statsMask, showStats ? 1 : 0, normalityCode,
                partitionColsCsv, "", "", analysisId, "", 0, w, h, _measure));

        // ── Per-column hide ──────────────────────────────────

        public HashSet<string> GetReportHiddenColumns(string analysisId)
        {
            // Parsed with default JsonSerializer options, not JsonOpts. Empty output, JSON `null`
            // and parse errors all give an empty set, and duplicate names collapse into one entry.
            var json = StratumNative.TakeString(StratumNative.GetReportHiddenColumnsPtr(_handle, analysisId));
            if (string.IsNullOrEmpty(json)) return new();
            try { return new HashSet<string>(JsonSerializer.Deserialize<List<string>>(json) ?? new()); }
            catch { return new(); }
        }

        /// <summary>
        /// ToList materializes the keys once, so a lazy sequence is enumerated only a single time.
        /// It throws if `keys` is null. Duplicates are kept and serialized as a plain JSON array
        /// with default options.
        /// </summary>
        public void SetReportHiddenColumns(string analysisId, IEnumerable<string> keys)
        {
            var array  = keys.ToList();
            var json   = JsonSerializer.Serialize(array);
            StratumNative.SetReportHiddenColumns(_handle, analysisId, json);
        }
    }
}
