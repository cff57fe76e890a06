/*
 * Managed wrappers that forward regression, scatter, bubble, QQ, heatmap, Pareto and decision-tree
 * requests to the native engine through StratumNative, always passing the shared _handle. Setters
 * send scalar codes and CSV or JSON strings straight through. Getters turn the native reply into a
 * string with TakeString and deserialize it with JsonOpts. They return null for an absent config
 * or display list, and an empty list for tooltips, gallery keys, loupe rects and annotation
 * defaults. Every call that hands _measure to native code wraps it in try/finally with
 * GC.KeepAlive. Hit tests take the display list's parameters plus a point, so a caller hit-testing
 * a drawn cell passes the values it drew with.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace StratumWin.Native
{
    public sealed partial class Dataset
    {
        /// <summary>
        /// Toggles one named observation column for the analysis, then parses the engine's reply
        /// string with RegressionDisplay.Parse, so the caller gets the refreshed display state in
        /// the same call.
        /// </summary>
        public RegressionDisplay ToggleRegressionObservationColumn(string id, string name)
            => RegressionDisplay.Parse(StratumNative.TakeString(
                StratumNative.RegressionToggleObservationColumnPtr(_handle, id, name)));
        /// <summary>
        /// Sets several columns at once. The names travel as a JSON array, for example
        /// ["Age","Dose"], and the bool becomes 1 or 0 because the native entry point takes an int.
        /// </summary>
        public RegressionDisplay SetRegressionObservationColumns(string id, IReadOnlyList<string> names, bool shown)
            => RegressionDisplay.Parse(StratumNative.TakeString(
                StratumNative.RegressionSetObservationColumnsPtr(
                    _handle, id, JsonSerializer.Serialize(names), shown ? 1 : 0)));
        /// <summary>
        /// Two fallbacks give a non-null list: a null reply from TakeString becomes "[]", and a
        /// JSON literal null deserializes to null, which is replaced by a new empty list.
        /// </summary>
        public List<string> RegressionGlmPredictionNames(string id)
            => JsonSerializer.Deserialize<List<string>>(StratumNative.TakeString(
                StratumNative.RegressionGlmPredictionNamesPtr(_handle, id)) ?? "[]", JsonOpts) ?? new List<string>();
        /// <summary>
        /// Reply handling matches RegressionGlmPredictionNames; the list is whatever names the
        /// engine reports back from the add call.
        /// </summary>
        public List<string> AddRegressionGlmPredictions(string id)
            => JsonSerializer.Deserialize<List<string>>(StratumNative.TakeString(
                StratumNative.RegressionAddGlmPredictionsPtr(_handle, id)) ?? "[]", JsonOpts) ?? new List<string>();
        /// <summary>
        /// The empty-id guard keeps the call from reaching the native layer.
        /// UsesGeneralizedRegression, UsesAncova and RemoveCovariates make the same check; the
        /// other methods here pass any id through unchanged.
        /// </summary>
        public void SetRegressionModel(string id, string model)
        {
            if (id.Length == 0) return; // null/none analysis: no handle call
            StratumNative.SetRegressionModel(_handle, id, model);
        }
        /// <summary>
        /// Short-circuits to false for an empty id without calling the engine; otherwise any
        /// nonzero native result counts as true.
        /// </summary>
        public bool UsesGeneralizedRegression(string id)
            => id.Length > 0 && StratumNative.AnalysisUsesGeneralizedRegression(_handle, id) != 0;
        /// <summary>
        /// Same shape as UsesGeneralizedRegression: an empty id is false with no native call, and a
        /// nonzero native answer is true.
        /// </summary>
        public bool UsesAncova(string id)
            => id.Length > 0 && StratumNative.AnalysisUsesAncova(_handle, id) != 0;
        public void RemoveCovariates(string id)
        {
            if (id.Length == 0) return; // null/none analysis: no handle call
            StratumNative.RemoveCovariates(_handle, id);
        }
        /// <summary>
        /// Returns null when the engine replies with a null or empty string; otherwise it returns
        /// the stored regression as deserialized with JsonOpts.
        /// </summary>
        public RegressionStored? GetRegression(string id)
        {
            var json = StratumNative.TakeString(StratumNative.GetRegressionPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null
                : JsonSerializer.Deserialize<RegressionStored>(json, JsonOpts);
        }
        // ── Regression plot cell ────────────────────
        public void SetRegressionPlot(string id, string plotKind, int predictorIdx)
            => StratumNative.SetRegressionPlot(_handle, id, plotKind, predictorIdx);
        /// <summary>
        /// Reads back the plot kind and predictor index stored by SetRegressionPlot, or null on an
        /// empty reply.
        /// </summary>
        public RegressionPlotConfig? GetRegressionPlot(string id)
        {
            var json = StratumNative.TakeString(StratumNative.GetRegressionPlotPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null
                : JsonSerializer.Deserialize<RegressionPlotConfig>(json, JsonOpts);
        }
        /// <summary>
        /// An empty reply yields null, not an empty list, so callers must null-check before
        /// drawing. panelLabel and cellMode default to "" and 0 and are forwarded as given.
        /// </summary>
        public List<DrawOp>? RegressionPlotDisplayList(double width, double height,
                                                       string analysisId,
                                                       string panelLabel = "", int cellMode = 0)
        {
            // The finally block keeps _measure reachable until the native call has returned, so
            // the garbage collector cannot reclaim it while native code may still be using it.
            try
            {
                // The argument order differs between the two layers: the managed signature puts
                // width and height first, while the native call expects analysis id, panel label
                // and cell mode before the size.
                var json = StratumNative.TakeString(
                    StratumNative.RegressionPlotDisplayListPtr(_handle, analysisId,
                        panelLabel, cellMode, width, height, _measure));
                return string.IsNullOrEmpty(json) ? null
                    : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
            }
            finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Takes the same parameters as RegressionPlotDisplayList plus the point px, py. It never
        /// returns null, so callers can iterate the tooltip rows directly.
        /// </summary>
        public List<TooltipRow> RegressionPlotHitTest(double width, double height, double px, double py,
                                                      string analysisId,
                                                      string panelLabel = "", int cellMode = 0)
        {
            try
            {
                var json = StratumNative.TakeString(
                    StratumNative.RegressionPlotHitTestPtr(_handle, analysisId,
                        panelLabel, cellMode, width, height, px, py, _measure));
                // Both an empty reply and a JSON null collapse to an empty list of tooltip rows.
                return string.IsNullOrEmpty(json)
                    ? new List<TooltipRow>()
                    : JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts)
                        ?? new List<TooltipRow>();
            }
            finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Unlike the other hit tests, the native call returns a plain int that is passed back
        /// unchanged, with no JSON step in between.
        /// </summary>
        public int RegressionPlotHitRow(double width, double height, double px, double py,
                                        string analysisId,
                                        string panelLabel = "", int cellMode = 0)
        {
            try { return StratumNative.RegressionPlotHitRow(_handle, analysisId,
                panelLabel, cellMode, width, height, px, py, _measure); }
            finally { GC.KeepAlive(_measure); }
        }

        // ── Graph kinds ─────────────────────
        public (int index, string raw)? ScatterHitReveal(double width, double height, double px, double py,
                                                         string analysisId, string galleryRawKey = "",
                                                         string panelLabel = "", int cellMode = 0)
        {
            // The gallery key is forwarded before the panel label; the reply string goes to
            // ParseReveal, which produces the nullable (index, raw) result.
            try
            {
                return ParseReveal(StratumNative.TakeString(
                    StratumNative.ScatterHitRevealPtr(_handle, analysisId, galleryRawKey,
                        panelLabel, cellMode, width, height, px, py, _measure)));
            }
            finally { GC.KeepAlive(_measure); }
        }

        // ── LOUPE ───────────────────────────
        /// <summary>Per-point source (data position + panel-local frame)
        /// rects for the LOUPE editing board; empty = no loupe-able layer.</summary>
        public List<LoupeRect> ScatterLoupeRects(double width, double height, string analysisId)
        {
            // Goes through ParseLoupeRects, so an empty reply gives an empty list rather than
            // null.
            try { return ParseLoupeRects(StratumNative.TakeString(
                StratumNative.ScatterLoupeRectsPtr(_handle, analysisId, width, height, _measure))); }
            finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Shared by the scatter, bubble and QQ loupe calls. Each DTO is flattened into two
        /// rectangle tuples, keeping the reply's order. Worked example: a DTO with index 3, sx 10,
        /// sy 20, sw 4, sh 4, px 100, py 50, pw 4, ph 4 becomes LoupeRect(3, (10,20,4,4),
        /// (100,50,4,4)).
        /// </summary>
        private static List<LoupeRect> ParseLoupeRects(string json)
        {
            // A null or empty reply means there is no loupe-able layer, so an empty list is
            // returned without touching the deserializer.
            if (string.IsNullOrEmpty(json)) return new List<LoupeRect>();
            // A JSON null is treated like an empty array.
            var dtos = JsonSerializer.Deserialize<List<LoupeRectDto>>(json, JsonOpts) ?? new List<LoupeRectDto>();
            // Presizing to the DTO count avoids regrowth, because exactly one LoupeRect is added
            // per DTO.
            var list = new List<LoupeRect>(dtos.Count);
            foreach (var d in dtos) list.Add(new LoupeRect(d.index, (d.sx, d.sy, d.sw, d.sh), (d.px, d.py, d.pw, d.ph)));
            return list;
        }
        /// <summary>
        /// Forwards every option positionally to the native setter. Several neighbouring parameters
        /// share a type (int codes, double diameters), so a reordering here would still compile but
        /// store the wrong values.
        /// </summary>
        public void SetBubble(string id, int fitCode, int flags, double smooth, int sizeModeCode,
                              double minDiameter, double maxDiameter, string refLines,
                              int xCol, int yCol, int sizeCol, string groupsCsv = "", string galleryCsv = "")
            => StratumNative.SetBubble(_handle, id, fitCode, flags, smooth, sizeModeCode,
                minDiameter, maxDiameter, refLines, xCol, yCol, sizeCol, groupsCsv, galleryCsv);
        /// <summary>
        /// Returns null on an empty reply; otherwise it returns the bubble settings as
        /// deserialized.
        /// </summary>
        public BubbleConfig? GetBubble(string id)
        {
            var json = StratumNative.TakeString(StratumNative.GetBubblePtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<BubbleConfig>(json, JsonOpts);
        }
        /// <summary>
        /// Same contract as the other display lists: null on an empty reply. The optional gallery
        /// key is forwarded ahead of the panel label.
        /// </summary>
        public List<DrawOp>? BubbleDisplayList(double width, double height, string analysisId,
                                               string galleryRawKey = "", string panelLabel = "",
                                               int cellMode = 0)
        {
            try
            {
                var json = StratumNative.TakeString(
                    StratumNative.BubbleDisplayListPtr(_handle, analysisId, galleryRawKey,
                        panelLabel, cellMode, width, height, _measure));
                return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
            } finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Mirrors BubbleDisplayList's parameters plus px, py; it returns an empty list for an
        /// empty reply or a JSON null.
        /// </summary>
        public List<TooltipRow> BubbleHitTest(double width, double height, double px, double py, string analysisId,
                                              string galleryRawKey = "", string panelLabel = "",
                                              int cellMode = 0)
        {
            try
            {
                var json = StratumNative.TakeString(
                    StratumNative.BubbleHitTestPtr(_handle, analysisId, galleryRawKey, panelLabel,
                        cellMode, width, height, px, py, _measure));
                return string.IsNullOrEmpty(json)
                    ? new List<TooltipRow>()
                    : JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
            }
            finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// The bubble counterpart of ScatterHitReveal: the reply string is handed to ParseReveal to
        /// produce the nullable (index, raw) pair.
        /// </summary>
        public (int index, string raw)? BubbleHitReveal(double width, double height, double px, double py,
                                                       string analysisId, string galleryRawKey = "",
                                                       string panelLabel = "", int cellMode = 0)
        {
            try
            {
                return ParseReveal(StratumNative.TakeString(
                    StratumNative.BubbleHitRevealPtr(_handle, analysisId, galleryRawKey,
                        panelLabel, cellMode, width, height, px, py, _measure)));
            } finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Each DTO becomes a (Raw, Display) tuple in reply order. Both an empty reply and a JSON
        /// null give an empty list.
        /// </summary>
        public List<(string raw, string display)> BubbleGalleryKeys(string analysisId)
        {
            var json = StratumNative.TakeString(StratumNative.BubbleGalleryKeysPtr(_handle, analysisId));
            if (string.IsNullOrEmpty(json)) return new List<(string, string)>();
            var dtos = JsonSerializer.Deserialize<List<GalleryKeyDto>>(json, JsonOpts) ?? new List<GalleryKeyDto>();
            return dtos.ConvertAll(d => (d.Raw, d.Display));
        }
        /// <summary>
        /// GalleryLegend.Parse receives whatever TakeString returns, including null or empty;
        /// handling of those cases lives in Parse.
        /// </summary>
        public GalleryLegend BubbleGalleryLegend(string id)
            => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.BubbleGalleryLegendPtr(_handle, id)));
        /// <summary>
        /// Bubble variant of the loupe query; like the scatter and QQ variants it does not take a
        /// panel label or cell mode.
        /// </summary>
        public List<LoupeRect> BubbleLoupeRects(double width, double height, string analysisId)
        {
            try { return ParseLoupeRects(StratumNative.TakeString(
                StratumNative.BubbleLoupeRectsPtr(_handle, analysisId, width, height, _measure))); }
            finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// The distribution code and flags go to the engine as ints; parameters, partitions and
        /// gallery columns go as CSV strings that default to "".
        /// </summary>
        public void SetQQ(string id, int dist, int flags, string paramsCsv = "", string partitionsCsv = "",
                          string galleryCsv = "")
            => StratumNative.SetQQ(_handle, id, dist, flags, paramsCsv, partitionsCsv, galleryCsv);
        /// <summary>
        /// Returns null on an empty reply; otherwise it returns the QQ settings as deserialized.
        /// </summary>
        public QQConfig? GetQQ(string id)
        {
            var json = StratumNative.TakeString(StratumNative.GetQQPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<QQConfig>(json, JsonOpts);
        }
        /// <summary>
        /// Takes no analysis id, only the handle. An empty reply or a JSON null gives an empty
        /// list.
        /// </summary>
        public List<QQDistInfo> QQDistributions()
        {
            var json = StratumNative.TakeString(StratumNative.QQDistributionsJsonPtr(_handle));
            if (string.IsNullOrEmpty(json)) return new List<QQDistInfo>();
            return JsonSerializer.Deserialize<List<QQDistInfo>>(json, JsonOpts) ?? new List<QQDistInfo>();
        }
        /// <summary>
        /// Null on an empty reply, with the gallery key forwarded before the panel label, as in
        /// BubbleDisplayList.
        /// </summary>
        public List<DrawOp>? QQDisplayList(double width, double height, string analysisId,
                                           string galleryRawKey = "", string panelLabel = "",
                                           int cellMode = 0)
        {
            try
            {
                var json = StratumNative.TakeString(
                    StratumNative.QQDisplayListPtr(_handle, analysisId, galleryRawKey,
                        panelLabel, cellMode, width, height, _measure));
                return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
            } finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Tooltip rows for the point px, py in a cell of the given size; it is never null.
        /// </summary>
        public List<TooltipRow> QQHitTest(double width, double height, double px, double py, string analysisId,
                                          string galleryRawKey = "", string panelLabel = "",
                                          int cellMode = 0)
        {
            try
            {
                var json = StratumNative.TakeString(
                    StratumNative.QQHitTestPtr(_handle, analysisId, galleryRawKey, panelLabel,
                        cellMode, width, height, px, py, _measure));
                return string.IsNullOrEmpty(json)
                    ? new List<TooltipRow>()
                    : JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
            }
            finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Loupe rects for the QQ layer, converted by ParseLoupeRects.
        /// </summary>
        public List<LoupeRect> QQLoupeRects(double width, double height, string analysisId)
        {
            try { return ParseLoupeRects(StratumNative.TakeString(
                StratumNative.QQLoupeRectsPtr(_handle, analysisId, width, height, _measure))); }
            finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Same conversion as BubbleGalleryKeys: DTOs become (Raw, Display) tuples, and an empty
        /// reply gives an empty list.
        /// </summary>
        public List<(string raw, string display)> QQGalleryKeys(string analysisId)
        {
            var json = StratumNative.TakeString(StratumNative.QQGalleryKeysPtr(_handle, analysisId));
            if (string.IsNullOrEmpty(json)) return new List<(string, string)>();
            var dtos = JsonSerializer.Deserialize<List<GalleryKeyDto>>(json, JsonOpts) ?? new List<GalleryKeyDto>();
            return dtos.ConvertAll(d => (d.Raw, d.Display));
        }
        /// <summary>
        /// Forwards the raw reply to GalleryLegend.Parse without any empty-string check of its own.
        /// </summary>
        public GalleryLegend QQGalleryLegend(string analysisId)
            => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.QQGalleryLegendPtr(_handle, analysisId)));
        /// <summary>
        /// This method and the two below share one pattern, each reading its own native entry
        /// point. An empty reply or a JSON null gives an empty list, never null.
        /// </summary>
        public List<AnnotationDefault> AnnotationDefaults(string analysisId)
        {
            var json = StratumNative.TakeString(StratumNative.AnnotationDefaultsPtr(_handle, analysisId));
            if (string.IsNullOrEmpty(json)) return new List<AnnotationDefault>();
            return JsonSerializer.Deserialize<List<AnnotationDefault>>(json, JsonOpts) ?? new List<AnnotationDefault>();
        }
        /// <summary>
        /// Dash defaults come from the AnnotationDefaultDashes entry point; the method name and the
        /// native name are ordered differently.
        /// </summary>
        public List<AnnotationDashDefault> AnnotationDashDefaults(string analysisId)
        {
            var json = StratumNative.TakeString(StratumNative.AnnotationDefaultDashesPtr(_handle, analysisId));
            if (string.IsNullOrEmpty(json)) return new List<AnnotationDashDefault>();
            return JsonSerializer.Deserialize<List<AnnotationDashDefault>>(json, JsonOpts) ?? new List<AnnotationDashDefault>();
        }
        /// <summary>
        /// Width defaults follow the same empty-to-empty-list rule.
        /// </summary>
        public List<AnnotationWidthDefault> AnnotationWidthDefaults(string analysisId)
        {
            var json = StratumNative.TakeString(StratumNative.AnnotationDefaultWidthsPtr(_handle, analysisId));
            if (string.IsNullOrEmpty(json)) return new List<AnnotationWidthDefault>();
            return JsonSerializer.Deserialize<List<AnnotationWidthDefault>>(json, JsonOpts) ?? new List<AnnotationWidthDefault>();
        }
        /// <summary>
        /// Forwards the column indices, codes, bin count and aspect positionally. The gallery CSV
        /// defaults to "".
        /// </summary>
        public void SetHeatmap(string id, int xIndex, int yIndex, int zIndex, int aggCode, int shapeCode,
                               int paletteCode, int binsX, double aspect, string galleryCsv = "")
            => StratumNative.SetHeatmap(_handle, id, xIndex, yIndex, zIndex, aggCode, shapeCode,
                paletteCode, binsX, aspect, galleryCsv);
        /// <summary>
        /// Returns null on an empty reply; otherwise it returns the heatmap settings as
        /// deserialized.
        /// </summary>
        public HeatmapConfig? GetHeatmap(string id)
        {
            var json = StratumNative.TakeString(StratumNative.GetHeatmapPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<HeatmapConfig>(json, JsonOpts);
        }
        /// <summary>
        /// Null on an empty reply; the argument order follows the bubble and QQ display lists.
        /// </summary>
        public List<DrawOp>? HeatmapDisplayList(double width, double height, string analysisId,
                                                string galleryRawKey = "", string panelLabel = "",
                                                int cellMode = 0)
        {
            try
            {
                var json = StratumNative.TakeString(
                    StratumNative.HeatmapDisplayListPtr(_handle, analysisId, galleryRawKey,
                        panelLabel, cellMode, width, height, _measure));
                return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
            } finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Tooltip rows for a point in the heatmap cell. An empty reply or a JSON null gives an
        /// empty list.
        /// </summary>
        public List<TooltipRow> HeatmapHitTest(double width, double height, double px, double py, string analysisId,
                                               string galleryRawKey = "", string panelLabel = "",
                                               int cellMode = 0)
        {
            try
            {
                var json = StratumNative.TakeString(
                    StratumNative.HeatmapHitTestPtr(_handle, analysisId, galleryRawKey, panelLabel,
                        cellMode, width, height, px, py, _measure));
                return string.IsNullOrEmpty(json)
                    ? new List<TooltipRow>()
                    : JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
            }
            finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Same (Raw, Display) conversion as the other gallery-key methods.
        /// </summary>
        public List<(string raw, string display)> HeatmapGalleryKeys(string analysisId)
        {
            var json = StratumNative.TakeString(StratumNative.HeatmapGalleryKeysPtr(_handle, analysisId));
            if (string.IsNullOrEmpty(json)) return new List<(string, string)>();
            var dtos = JsonSerializer.Deserialize<List<GalleryKeyDto>>(json, JsonOpts) ?? new List<GalleryKeyDto>();
            return dtos.ConvertAll(d => (d.Raw, d.Display));
        }
        /// <summary>
        /// Forwards topN, the sort, series and bar-mark codes and the flags as ints, and the three
        /// CSV strings, which default to "".
        /// </summary>
        public void SetPareto(string id, int topN, int sort, int seriesType, int barMark, int flags,
                              string paramsCsv = "", string partitionColsCsv = "", string galleryCsv = "")
            => StratumNative.SetPareto(_handle, id, topN, sort, seriesType, barMark, flags,
                paramsCsv, partitionColsCsv, galleryCsv);
        /// <summary>
        /// Returns null on an empty reply; otherwise it returns the Pareto settings as
        /// deserialized.
        /// </summary>
        public ParetoConfig? GetPareto(string id)
        {
            var json = StratumNative.TakeString(StratumNative.GetParetoPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ParetoConfig>(json, JsonOpts);
        }
        /// <summary>
        /// Null on an empty reply, following the same calling pattern as the other graph kinds.
        /// </summary>
        public List<DrawOp>? ParetoDisplayList(double width, double height, string analysisId,
                                               string galleryRawKey = "", string panelLabel = "",
                                               int cellMode = 0)
        {
            try
            {
                var json = StratumNative.TakeString(
                    StratumNative.ParetoDisplayListPtr(_handle, analysisId, galleryRawKey,
                        panelLabel, cellMode, width, height, _measure));
                return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
            } finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Tooltip rows for a point in the Pareto cell; the result is never null.
        /// </summary>
        public List<TooltipRow> ParetoHitTest(double width, double height, double px, double py, string analysisId,
                                              string galleryRawKey = "", string panelLabel = "",
                                              int cellMode = 0)
        {
            try
            {
                var json = StratumNative.TakeString(
                    StratumNative.ParetoHitTestPtr(_handle, analysisId, galleryRawKey, panelLabel,
                        cellMode, width, height, px, py, _measure));
                return string.IsNullOrEmpty(json)
                    ? new List<TooltipRow>()
                    : JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
            }
            finally { GC.KeepAlive(_measure); }
        }
        /// <summary>
        /// Same (Raw, Display) conversion as the other gallery-key methods.
        /// </summary>
        public List<(string raw, string display)> ParetoGalleryKeys(string id)
        {
            var json = StratumNative.TakeString(StratumNative.ParetoGalleryKeysPtr(_handle, id));
            if (string.IsNullOrEmpty(json)) return new List<(string, string)>();
            var dtos = JsonSerializer.Deserialize<List<GalleryKeyDto>>(json, JsonOpts) ?? new List<GalleryKeyDto>();
            return dtos.ConvertAll(d => (d.Raw, d.Display));
        }
        /// <summary>
        /// Forwards the raw reply to GalleryLegend.Parse.
        /// </summary>
        public GalleryLegend ParetoGalleryLegend(string id)
            => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.ParetoGalleryLegendPtr(_handle, id)));
        /// <summary>
        /// Sends all seventeen settings, id included, in one positional call in the same order as
        /// the native setter. Many neighbours share int or double types, so a swapped argument
        /// would compile and silently store the wrong setting.
        /// </summary>
        public void SetDecisionTree(string id, int responseIdx, string predictorsCsv, int responseKind,
                                    int criterion, int view, int diagnostic,
                                    int minNodeSize, int maxDepth, int maxBranches,
                                    double preferSimple, double minPurity, double holdback,
                                    double testFraction, int flags, string focusClass, string validationColumn)
            => StratumNative.SetDecisionTree(_handle, id, responseIdx, predictorsCsv, responseKind,
                criterion, view, diagnostic, minNodeSize, maxDepth, maxBranches,
                preferSimple, minPurity, holdback, testFraction, flags, focusClass, validationColumn);

        /// <summary>
        /// Unlike ModelValidationColumn, a null reply is returned as null rather than replaced by
        /// "".
        /// </summary>
        public string? ModelSaveValidationColumn(string id)
            => StratumNative.TakeString(StratumNative.ModelSaveValidationColumnPtr(_handle, id));
        /// <summary>
        /// Delegates to EngineConstants with this dataset's handle, passing the column name and
        /// both fractions through unchanged.
        /// </summary>
        public EngineConstants.HeldOutEnablement HeldOutControlsEnablement(string id, string column,
            double validation, double test)
            => EngineConstants.HeldOutControlsEnablement(_handle, id, column, validation, test);
        /// <summary>Current Validation-column name ("" none).</summary>
        public string ModelValidationColumn(string id)
            => StratumNative.TakeString(StratumNative.ModelValidationColumnPtr(_handle, id)) ?? "";

        // --- DecisionTree prior weighting ---------------

        /// <summary>The analysis's current class weighting, or null if unavailable.</summary>
        public TreeClassWeights? TreeClassWeights(string id)
        {
            // Reads the current class weighting as JSON from the engine.
            var json = StratumNative.TakeString(StratumNative.TreeClassWeightsPtr(_handle, id));
            // Null on an empty reply, which covers the case where no weighting is available.
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<TreeClassWeights>(json, JsonOpts);
        }
        /// <summary>Apply the priors choice: the mode code plus the edited per-class
        /// table ("" when the table is empty).</summary>
        public void SetTreeClassWeights(string id, int mode, IReadOnlyDictionary<string, double> weights)
            => StratumNative.TreeSetClassWeights(_handle, id, mode,
                weights.Count == 0 ? "" : JsonSerializer.Serialize(weights));
        /// <summary>
        /// Forwards the value as given, without a range check.
        /// </summary>
        public void SetDecisionTreeCp(string id, double cp)
            => StratumNative.SetDecisionTreeCp(_handle, id, cp);

        /// <summary>
        /// Returns null on an empty reply; otherwise it returns the tree settings as deserialized.
        /// </summary>
        public DecisionTreeConfig? GetDecisionTree(string id)
        {
            var json = StratumNative.TakeString(StratumNative.GetDecisionTreePtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null
                : JsonSerializer.Deserialize<DecisionTreeConfig>(json, JsonOpts);
        }

        /// <summary>Pruned-tree structural metadata. Null on a stale id.</summary>
        public DecisionTreeMeta? GetDecisionTreeMeta(string id)
        {
            // An empty reply yields null, which the summary ties to a stale id.
            var json = StratumNative.TakeString(StratumNative.DecisionTreeMetaPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null
                : JsonSerializer.Deserialize<DecisionTreeMeta>(json, JsonOpts);
        }

        /// <summary>Engine-derived tree title; "" disables the auto-title.</summary>
        public string DecisionTreeAutoTitle(string id)
            => StratumNative.TakeString(StratumNative.DecisionTreeAutoTitlePtr(_handle, id)) ?? "";
        /// <summary>Engine-derived ensemble title; "" disables it.</summary>
        public string EnsembleTreeAutoTitle(string id)
            => StratumNative.TakeString(StratumNative.EnsembleTreeAutoTitlePtr(_handle, id)) ?? "";

        /// <summary>Parses a "width,height" natural-size string; 0,0 when it
        /// cannot be parsed.</summary>
        private static (double W, double H) ParseNaturalSize(string s)
        {
            // Splitting on ',' means the string must hold exactly two fields: "640,480" gives
            // (640, 480), while "640" or "1,2,3" falls through to (0, 0).
            var p = s.Split(',');
            // Invariant culture fixes '.' as the decimal separator, so "12.5,40" parses to (12.5,
            // 40) under any user locale.
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            // If either TryParse fails, the whole result is (0, 0), never a half-parsed pair.
            return p.Length == 2
                   && double.TryParse(p[0], System.Globalization.NumberStyles.Any, inv, out var w)
                   && double.TryParse(p[1], System.Globalization.NumberStyles.Any, inv, out var h)
                ? (w, h) : (0, 0);
        }
        /// <summary>
        /// Returns (0, 0) on an empty reply or an unparseable one; it needs _measure, presumably
        /// because the size depends on measured text.
        /// </summary>
        public (double W, double H) DecisionTreeNaturalSize(string id)
        {
            try
            {
                var s = StratumNative.TakeString(
                    StratumNative.DecisionTreeNaturalSizePtr(_handle, id, _measure));
                // Checking for an empty string first avoids calling Split on null, since
                // ParseNaturalSize assumes a non-null string.
                return string.IsNullOrEmpty(s) ? (0, 0) : ParseNaturalSize(s);
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// It has no gallery key or panel label, unlike the graph display lists. selectedNodeId
        /// defaults to -1 and goes to the engine unchanged; an empty reply yields null.
        /// </summary>
        public List<DrawOp>? DecisionTreeDisplayList(double width, double height, string id,
                                                     int cellMode = 0, int selectedNodeId = -1)
        {
            try
            {
                // The native call expects the id, cell mode and selected node before the size,
                // which is a different order from the managed signature.
                var json = StratumNative.TakeString(
                    StratumNative.DecisionTreeDisplayListPtr(_handle, id, cellMode,
                        selectedNodeId, width, height, _measure));
                return string.IsNullOrEmpty(json) ? null
                    : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
            }
            finally { GC.KeepAlive(_measure); }
        }
    }
}
