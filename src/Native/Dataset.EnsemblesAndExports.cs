using System;
using System.Collections.Generic;
using System.Text.Json;

namespace StratumWin.Native
{
    /// <summary>
    /// RAII wrapper over a Stratum Dataset handle. Results cross the native
    /// boundary as JSON strings.
    /// </summary>
    public sealed partial class Dataset : IDisposable, IDisplayRowSource
    {
        // Shared by every artifact-replay path that returns display-row JSON.
        private static readonly DisplayListReplayer.MeasureDelegate _measure =
            DisplayListReplayer.Measure;

        private static readonly StratumWin.Controls.HeldOutRowsControls.State NoHeldOut =
            new StratumWin.Controls.HeldOutRowsControls.State();

        /// <summary>
        /// Fitted-tree tooltip: the rows under the hit point.
        /// </summary>
        public List<TooltipRow> DecisionTreeHitTest(double width, double height,
            double px, double py, string id, int cellMode = 0)
        {
            try
            {
                // The measure delegate is handed to native code, which can call back into it while
                // laying out the chart. GC.KeepAlive in the finally keeps it reachable until the
                // native call has returned, on every exit path.
                string json = StratumNative.TakeString(
                    StratumNative.DecisionTreeHitTestPtr(_handle, id, cellMode, width, height, px, py, _measure));
                // A null or empty reply means no hit. Callers always get a list back, never null.
                if (string.IsNullOrEmpty(json)) return new List<TooltipRow>();
                // A JSON body of "null" deserializes to null and is also turned into an empty
                // list.
                return JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts)
                    ?? new List<TooltipRow>();
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// Node id under a point on the fitted tree's chart.
        /// </summary>
        public int DecisionTreeNodeAt(double width, double height, double px, double py, string id)
        {
            try
            {
                // The measure delegate must stay alive through this call for the same reason as in
                // the hit test above.
                return StratumNative.DecisionTreeNodeAt(_handle, id, width, height, px, py, _measure);
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// Appends the fitted tree's prediction column(s); true on success.
        /// </summary>
        public bool DecisionTreeAddPredictionColumn(string id, string name, bool asFormula)
        {
            // Success is only the exact reply "ok". Any other text, including an empty reply,
            // returns false.
            return StratumNative.TakeString(
                StratumNative.DecisionTreeAddPredictionColumnPtr(
                    _handle,
                    id,
                    name,
                    asFormula ? 1 : 0)) == "ok";
        }

        /// <summary>
        /// Sets the fitted tree's export-fit mode.
        /// </summary>
        public void DecisionTreeSetExportFit(string id, int fit)
        {
            StratumNative.DecisionTreeSetExportFit(_handle, id, fit);
        }

        /// <summary>
        /// Page count of the fitted tree paginated to the content area.
        /// </summary>
        public int DecisionTreePageCount(double contentW, double contentH,
            string id)
        {
            return StratumNative.DecisionTreePageCount(_handle, id, contentW, contentH);
        }

        /// <summary>
        /// Op stream of one fitted-tree page. Null when the native side returns
        /// nothing.
        /// </summary>
        public List<DrawOp>? DecisionTreePageDisplayList(
            double contentW, double contentH, int pageIndex, string id)
        {
            try
            {
                string json = StratumNative.TakeString(
                    StratumNative.DecisionTreePageDisplayListPtr(
                        _handle, id, pageIndex, contentW, contentH, _measure));
                // An empty reply gives null rather than an empty list, so callers can tell
                // "nothing returned" from "a page with no ops".
                return string.IsNullOrEmpty(json)
                    ? null
                    : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>Fitted-tree text export.</summary>
        public string DecisionTreeExportText(string id, int fmt)
        {
            return StratumNative.TakeString(
                StratumNative.DecisionTreeExportTextPtr(_handle, id, fmt));
        }

        // ----- Random Forest -----

        /// <summary>
        /// Registers the forest settings for an id and runs it.
        /// </summary>
        public void SetRandomForest(string id, int responseIdx, string predictorsCsv,
            int responseKind, int view, int diagnostic, int importanceMode, int numTrees,
            int mtry, int maxDepth, int minNodeSize, double sampleFraction,
            int pdpPredictorIdx, int treeIndex,
            double validationFraction, double testFraction,
            int heldOutFlags, string validationColumn)
        {
            // The arguments are passed positionally and must stay in the order of the native
            // declaration.
            StratumNative.SetRandomForest(_handle, id, responseIdx, predictorsCsv, responseKind,
                view, diagnostic, importanceMode, numTrees, mtry, maxDepth, minNodeSize,
                sampleFraction, pdpPredictorIdx, treeIndex,
                validationFraction, testFraction, heldOutFlags, validationColumn);
        }

        /// <summary>
        /// The stored forest settings for an id, or null.
        /// </summary>
        public RandomForestConfig? GetRandomForest(string id)
        {
            string json = StratumNative.TakeString(StratumNative.GetRandomForestPtr(_handle, id));
            // An empty reply means no settings are stored under this id.
            return string.IsNullOrEmpty(json)
                ? null
                : JsonSerializer.Deserialize<RandomForestConfig>(json, JsonOpts);
        }

        // ----- Boosted Trees -----

        /// <summary>
        /// Registers the boosted-trees settings for an id and runs it.
        /// </summary>
        public void SetBoostedTrees(string id, int responseIdx, string predictorsCsv,
            int responseKind, int view, int diagnostic, int numTrees, double learningRate,
            int maxDepth, int minNodeSize, double subsample, int pdpPredictorIdx,
            int treeIndex, double validationFraction, double testFraction,
            int heldOutFlags, string validationColumn)
        {
            // The arguments are passed positionally and must stay in the native declaration's
            // order. Note that this one has no importanceMode or mtry, unlike the forest.
            StratumNative.SetBoostedTrees(_handle, id, responseIdx, predictorsCsv, responseKind,
                view, diagnostic, numTrees, learningRate, maxDepth, minNodeSize, subsample,
                pdpPredictorIdx, treeIndex, validationFraction, testFraction, heldOutFlags,
                validationColumn);
        }

        /// <summary>
        /// Sets the boosted trees' loss function.
        /// </summary>
        public void SetBoostedTreesLoss(string id, int loss)
        {
            StratumNative.SetBoostedTreesLoss(_handle, id, loss);
        }

        /// <summary>The stored boosted-trees settings for an id, or null.</summary>
        public BoostedTreesConfig? GetBoostedTrees(string id)
        {
            string json = StratumNative.TakeString(StratumNative.GetBoostedTreesPtr(_handle, id));
            // An empty reply means no settings are stored under this id.
            return string.IsNullOrEmpty(json)
                ? null
                : JsonSerializer.Deserialize<BoostedTreesConfig>(json, JsonOpts);
        }

        /// <summary>
        /// Ensemble metadata for an id, or null when the id holds no ensemble.
        /// </summary>
        public EnsembleMeta? GetEnsembleMeta(string id)
        {
            string json = StratumNative.TakeString(StratumNative.EnsembleMetaPtr(_handle, id));
            // An empty reply means the id holds no ensemble.
            return string.IsNullOrEmpty(json)
                ? null
                : JsonSerializer.Deserialize<EnsembleMeta>(json, JsonOpts);
        }

        /// <summary>
        /// Sets the ensemble's display toggles.
        /// </summary>
        public void SetEnsembleDisplay(string id, int flags)
        {
            StratumNative.SetEnsembleDisplay(_handle, id, flags);
        }

        public (double X, double Y, double W, double H)? EnsemblePlotRect(
            double width, double height, string analysisId)
        {
            try
            {
                // The measure delegate stays alive until the native rect computation returns.
                return ParsePlotRect(StratumNative.TakeString(
                    StratumNative.EnsemblePlotRectPtr(
                        _handle, analysisId, width, height, _measure)));
            }
            finally { GC.KeepAlive(_measure); }
        }

        public (double Width, double Height) EnsembleNaturalSize(string id)
        {
            try
            {
                string json = StratumNative.TakeString(
                    StratumNative.EnsembleNaturalSizePtr(_handle, id, _measure));
                // An empty reply is reported as a zero size, (0, 0), rather than as an error.
                return string.IsNullOrEmpty(json) ? (0, 0) : ParseNaturalSize(json);
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// Forest/boosted ensemble display list, or null.
        /// </summary>
        public List<DrawOp>? EnsembleDisplayList(double width, double height,
            string id, int cellMode = 0,
            int selectedNodeId = -1)
        {
            try
            {
                string json = StratumNative.TakeString(
                    StratumNative.EnsembleDisplayListPtr(
                        _handle, id, cellMode, selectedNodeId, width, height, _measure));
                // An empty reply gives null, not an empty list, in the same way as the tree page
                // display list.
                return string.IsNullOrEmpty(json)
                    ? null
                    : JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
            }
            finally { GC.KeepAlive(_measure); }
        }

        public List<TooltipRow> EnsembleHitTest(double width, double height,
            double px, double py, string id,
            int cellMode = 0)
        {
            try
            {
                string json = StratumNative.TakeString(
                    StratumNative.EnsembleHitTestPtr(_handle, id, cellMode, width, height, px, py, _measure));
                // A null or empty reply means no hit. The result is always a list, never null.
                if (string.IsNullOrEmpty(json)) return new List<TooltipRow>();
                return JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts)
                    ?? new List<TooltipRow>();
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// Tree index under a canvas point on the ensemble's chart.
        /// </summary>
        public int EnsembleNodeAt(double width, double height, double px, double py, string id)
        {
            try
            {
                // The measure delegate stays alive for the duration of the native call.
                return StratumNative.EnsembleNodeAt(_handle, id, width, height, px, py, _measure);
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>
        /// Appends the ensemble's prediction column(s); true on success.
        /// </summary>
        public bool EnsembleAddPredictionColumn(string id, string name)
        {
            return StratumNative.TakeString(
                StratumNative.EnsembleAddPredictionColumnPtr(_handle, id, name)) == "ok";
        }

        /// <summary>
        /// Datasheet text export in the given format.
        /// </summary>
        public string ExportDatasheetText(int fmt)
            => StratumNative.TakeString(
                StratumNative.DatasetExportTextPtr(_handle, fmt)) ?? "";

        /// <summary>
        /// Datasheet file export: writes the exported bytes to <paramref name="path"/>
        /// and returns the notes the export raised.
        /// </summary>
        public (bool Ok, string Error, List<string> Notes) ExportDatasheetFile(int fmt, string path)
        {
            // The call returns the JSON envelope and passes the exported bytes through the out
            // pointer and length.
            string envelope = StratumNative.TakeString(
                StratumNative.DatasetExportBytesPtr(_handle, fmt, out IntPtr dataPtr, out long dataLen));
            // The bytes are taken straight after the call, before any early return, so every path
            // claims the native buffer, including the failure paths.
            byte[]? bytes = StratumNative.TakeBytes(dataPtr, dataLen);
            // An empty envelope means the native side reported nothing. This path returns a
            // generic message and no notes.
            if (string.IsNullOrEmpty(envelope))
                return (false, Loc.T("Could not export"), new List<string>());
            ColumnOpResult r;
            try
            {
                // A JSON body of "null" falls back to a default result instead of failing.
                r = JsonSerializer.Deserialize<ColumnOpResult>(envelope, JsonOpts) ?? new ColumnOpResult();
            }
            catch
            {
                // Malformed envelope JSON is not rethrown. It is reported as the generic export
                // failure.
                return (false, Loc.T("Could not export"), new List<string>());
            }
            // Both conditions must hold before writing: the envelope says Ok and a byte buffer
            // actually arrived.
            if (!r.Ok || bytes == null)
                return (false, LocalizedOpError(envelope, r.Error), new List<string>());

            // A null result means the file was written. Any other value is the error text to show.
            string? writeError = WriteExportFile(path, bytes);
            if (writeError != null) return (false, writeError, new List<string>());
            // Notes are only rendered after a successful write. Every failure path returns an
            // empty notes list.
            return (true, "", BridgeError.RenderNotes(envelope, Loc.T));
        }

        /// <summary>
        /// Writes a report's workbook export to a file, under the given worksheet name.
        /// </summary>
        public static (bool Ok, string Error) WriteReportWorkbook(Func<int, string> exporter,
            string sheetName, string path)
        {
            // The exporter callback produces the report content that is converted into workbook
            // bytes under sheetName. This method has no dataset handle, so it is static.
            string envelope = StratumNative.TakeString(
                StratumNative.SpreadsheetXlsxBytesPtr(exporter(6), sheetName, out IntPtr dataPtr, out long dataLen));
            // The bytes are taken before any early return, as in ExportDatasheetFile.
            byte[]? bytes = StratumNative.TakeBytes(dataPtr, dataLen);
            if (string.IsNullOrEmpty(envelope))
                return (false, Loc.T("Could not export"));
            ColumnOpResult r;
            try
            {
                r = JsonSerializer.Deserialize<ColumnOpResult>(envelope, JsonOpts) ?? new ColumnOpResult();
            }
            catch
            {
                // Malformed envelope JSON is reported as the generic export failure.
                return (false, Loc.T("Could not export"));
            }
            // Writing requires both an Ok envelope and a non-null byte buffer.
            if (!r.Ok || bytes == null)
                return (false, LocalizedOpError(envelope, r.Error));

            string? writeError = WriteExportFile(path, bytes);
            return writeError == null ? (true, "") : (false, writeError);
        }

        /// <summary>
        /// Report text export in the given format.
        /// </summary>
        public string ExportReportText(string mode, int fmt)
            => StratumNative.TakeString(
                StratumNative.ReportExportTextPtr(_handle, mode, fmt)) ?? "";

        /// <summary>
        /// Export of a single analysis in the given format.
        /// </summary>
        public string ExportAnalysisText(string analysisId, int fmt)
            => StratumNative.TakeString(
                StratumNative.AnalysisExportTextPtr(_handle, analysisId, fmt)) ?? "";

        /// <summary>
        /// The report heading of an analysis, or null when it has none.
        /// </summary>
        public string? ReportHeading(string analysisId)
        {
            // An empty id short-circuits without calling native code.
            if (string.IsNullOrEmpty(analysisId)) return null;
            // An empty heading is mapped to null, so callers only have to test for null.
            var h = StratumNative.TakeString(StratumNative.ReportHeadingPtr(_handle, analysisId));
            return h is { Length: > 0 } ? h : null;
        }

        /// <summary>
        /// Whether the analysis's bar chart is transposed.
        /// </summary>
        public bool BarIsTransposed(string analysisId)
            => StratumNative.BarIsTransposed(_handle, analysisId) != 0;

        /// <summary>
        /// Whether the analysis has nothing to export.
        /// </summary>
        public bool AnalysisExportIsEmpty(string analysisId)
            => StratumNative.AnalysisExportIsEmpty(_handle, analysisId) != 0;

        /// <summary>
        /// Correlation matrix text export with the panel's column selection and
        /// display toggles.
        /// </summary>
        public string ExportCorrelationText(int method, bool highlightP, int correction, int cellContents,
            int deletion, int fmt, string columnsCsv = "", string analysisId = "")
            => StratumNative.TakeString(
                StratumNative.CorrelationExportTextPtr(
                    _handle, method, highlightP ? 1 : 0, correction, cellContents, deletion, fmt, columnsCsv,
                    analysisId)) ?? "";

        /// <summary>
        /// Frequencies text export with the panel's parameters, subgroups and
        /// expected frequencies.
        /// </summary>
        public string ExportFrequenciesText(FrequencyOrder order, bool goodnessOfFit,
            string parametersCsv, string subgroupsCsv,
            IReadOnlyDictionary<string, Dictionary<string, double>> expected, int fmt, string analysisId)
            => StratumNative.TakeString(
                StratumNative.FrequenciesExportTextPtr(
                    _handle, (int)order, goodnessOfFit ? 1 : 0, fmt,
                    parametersCsv, subgroupsCsv,
                    JsonSerializer.Serialize(expected), analysisId)) ?? "";

        /// <summary>
        /// Differences (compare subgroups) text export.
        /// </summary>
        public string ExportDifferencesText(bool inclMissing, bool showSparse,
            string subGroupsCsv, string parametersCsv, int fmt, string analysisId = "")
            => StratumNative.TakeString(
                StratumNative.DifferencesExportTextPtr(
                    _handle, inclMissing ? 1 : 0, showSparse ? 1 : 0, fmt,
                    subGroupsCsv, parametersCsv, analysisId)) ?? "";

        /// <summary>
        /// Contingency table text export with the panel's display choices.
        /// </summary>
        public string ExportContingencyText(int subGroupIdx, int parameterIdx, bool inclMissing, int cells,
            bool showSparse, bool showStatistics, int frequencyIdx, int layerIdx,
            int fmt, string analysisId = "")
            => StratumNative.TakeString(
                StratumNative.ContingencyExportTextPtr(
                    _handle, subGroupIdx, parameterIdx, inclMissing ? 1 : 0, cells,
                    showSparse ? 1 : 0, showStatistics ? 1 : 0, frequencyIdx, layerIdx, fmt, analysisId)) ?? "";

        /// <summary>
        /// Two Sample Comparison text export with the panel's variables, test
        /// settings and display options.
        /// </summary>
        public string ExportTwoSampleText(string paramsCsv, int groupIdx, string levelI, string levelII,
            int altHyp, int normTest, int varianceMode, bool pairData, int pairIdx, bool swapGroups,
            double confidencePercent, double testValue,
            bool showStudent, bool showWilcoxon, bool showVarianceTest,
            bool showDifference, bool showCohenD, bool showHedgesG, bool showTOST,
            double equivalenceLower, double equivalenceUpper,
            bool showCount, bool showMean, bool showMedian, bool showStdDev, bool showSEM,
            bool showVariance, bool showNorm, bool transposed,
            int fmt, string analysisId = "")
            => StratumNative.TakeString(
                StratumNative.TwoSampleExportTextPtr(
                    _handle, paramsCsv, groupIdx, levelI, levelII, altHyp, normTest, varianceMode,
                    pairData ? 1 : 0, pairIdx, swapGroups ? 1 : 0,
                    confidencePercent, testValue,
                    showStudent ? 1 : 0, showWilcoxon ? 1 : 0, showVarianceTest ? 1 : 0,
                    showDifference ? 1 : 0, showCohenD ? 1 : 0, showHedgesG ? 1 : 0, showTOST ? 1 : 0,
                    equivalenceLower, equivalenceUpper,
                    showCount ? 1 : 0, showMean ? 1 : 0, showMedian ? 1 : 0,
                    showStdDev ? 1 : 0, showSEM ? 1 : 0, showVariance ? 1 : 0, showNorm ? 1 : 0,
                    transposed ? 1 : 0, fmt, analysisId)) ?? "";

        /// <summary>
        /// ANOVA (One-Factor) text export with the panel's variables and options.
        /// </summary>
        public string ExportAnovaText(string responsesCsv, string groupingsCsv, int byVarIdx,
            int minGroupSize, bool robust, bool transposed, string effectSizesCsv,
            bool showMeans, bool showLevene, string leveneCenter,
            bool showTukey, bool showWelch, bool showGamesHowell, bool showDunn,
            double postHocConfidence, string covariatesCsv, string lsMeansAdjustment,
            int fmt, string analysisId = "")
            => StratumNative.TakeString(
                StratumNative.AnovaExportTextPtr(
                    _handle, responsesCsv, groupingsCsv, byVarIdx, minGroupSize,
                    robust ? 1 : 0, transposed ? 1 : 0, effectSizesCsv,
                    showMeans ? 1 : 0, showLevene ? 1 : 0, leveneCenter,
                    showTukey ? 1 : 0, showWelch ? 1 : 0, showGamesHowell ? 1 : 0, showDunn ? 1 : 0,
                    postHocConfidence, fmt, analysisId,
                    covariatesCsv, lsMeansAdjustment)) ?? "";

        /// <summary>
        /// ANOVA (Two-Factor) text export with the panel's variables and options.
        /// </summary>
        public string ExportAnova2Text(string responsesCsv, string factorsCsv, bool interaction,
            int minGroupSize, bool robust, string ssType, bool showCellMeans,
            string covariatesCsv, string lsMeansAdjustment,
            int fmt, string analysisId = "")
            => StratumNative.TakeString(
                StratumNative.Anova2ExportTextPtr(
                    _handle, responsesCsv, factorsCsv, interaction ? 1 : 0, minGroupSize,
                    robust ? 1 : 0, ssType, showCellMeans ? 1 : 0,
                    fmt, analysisId, covariatesCsv, lsMeansAdjustment)) ?? "";

        /// <summary>
        /// MANOVA text export with the panel's variables and options.
        /// </summary>
        public string ExportManovaText(string responsesCsv, string subGroupsCsv, int minGroupSize,
            bool robust, string testsCsv, bool transposed, int fmt, string analysisId = "")
            => StratumNative.TakeString(
                StratumNative.ManovaExportTextPtr(
                    _handle, responsesCsv, subGroupsCsv, minGroupSize, robust ? 1 : 0,
                    testsCsv, transposed ? 1 : 0, fmt, analysisId)) ?? "";

        /// <summary>
        /// True once the native handle has been freed.
        /// </summary>
        public bool IsDisposed => _handle == IntPtr.Zero;

        /// <summary>
        /// Dispose can be called any number of times. Zeroing the handle makes later calls no-ops
        /// and makes IsDisposed report true.
        /// </summary>
        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                // The handle is freed first and cleared right after, so the same pointer is never
                // freed twice by this method.
                StratumNative.DatasetFree(_handle);
                _handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// CamelCase governs property names when writing. Case-insensitive reading lets both the
        /// PascalCase DTOs and the lowercase ones (id, title, key) bind to the same JSON.
        /// </summary>
        internal static readonly JsonSerializerOptions JsonOpts = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
        };

        // ----- Wire DTOs -----
        private sealed class ChildAnalysisDto
        {
            public string id { get; set; } = "";
            public string title { get; set; } = "";
        }

        public sealed class ValueLabelDto
        {
            public double Code { get; set; }
            public string Label { get; set; } = "";
        }

        // The missing-value specification. Doubles travel as JSON numbers except
        // the two range bounds can be ±Infinity, which JSON cannot carry, so those
        // ride as the strings "LOWEST"/"HIGHEST".
        internal sealed partial class MissingBoundConverter : System.Text.Json.Serialization.JsonConverter<double?>
        {
            /// <summary>
            /// Example: RangeLow = -Infinity is written as "LOWEST", +Infinity as "HIGHEST", 3.5 as
            /// the number 3.5, and null as JSON null.
            /// </summary>
            public override void Write(
                Utf8JsonWriter writer, double? value, JsonSerializerOptions options)
            {
                if (value == null) writer.WriteNullValue();
                else if (double.IsNegativeInfinity(value.Value)) writer.WriteStringValue("LOWEST");
                else if (double.IsPositiveInfinity(value.Value)) writer.WriteStringValue("HIGHEST");
                else writer.WriteNumberValue(value.Value);
            }
        }

        public sealed class MissingSpecDto
        {
            public List<double> Discrete { get; set; } = new();
            /// <summary>
            /// Only the two range bounds use the converter. Discrete values are plain numbers and
            /// cannot be infinite on the wire.
            /// </summary>
            [System.Text.Json.Serialization.JsonConverter(typeof(MissingBoundConverter))]
            public double? RangeLow { get; set; }

            [System.Text.Json.Serialization.JsonConverter(typeof(MissingBoundConverter))]
            public double? RangeHigh { get; set; }
            public List<string> StringCodes { get; set; } = new();
        }

        public sealed class ColumnDefinitionMissingDto
        {
            public bool AppliesToFile { get; set; }
            public bool Inherits { get; set; }
            public MissingSpecDto Spec { get; set; }
            public bool InheritWasOffered { get; set; }
            public bool TextForm { get; set; }
        }

        private sealed class ColumnTypeInfoDto
        {
            public string key { get; set; } = "";
            public bool isFormula { get; set; }
        }

        public sealed class SortRowKey
        {
            public string Name { get; set; } = "";   // column name
            public string Title { get; set; } = "";
            public string Ascending { get; set; } = "";
            public string Descending { get; set; } = "";
        }

        private sealed class TagTitleKey
        {
            public string Name { get; set; } = "";
            public string Title { get; set; } = "";
        }

        // One gallery menu entry: Raw is the native key, Display its label.
        private sealed class GalleryKeyDto
        {
            public string Raw { get; set; } = "";
            public string Display { get; set; } = "";
        }

        // One scatter-matrix cell: its native key, label and panel entry.
        private sealed class ScatterCellDto
        {
            public string Raw { get; set; } = "";
            public string Display { get; set; } = "";
            public string Panel { get; set; } = "";
        }

        // Section-header entry on results windows with its entry count.
        private sealed class SectionDto
        {
            public string Label { get; set; } = "";
            public int Count { get; set; }
        }

        // One entry of a plot grid's hit map.
        private sealed class BoxHitRow
        {
            public string? Column { get; set; }
            /// <summary>
            /// The row stays at -1 when the JSON entry carries no row.
            /// </summary>
            public int Row { get; set; } = -1;
        }


        // ---------------------------------------------------------------- per-value plot gallery --
        public sealed record CurveGalleryCell(
            string Key,
            string Display,
            string Facet,
            List<int> Params)
        {
            /// <summary>
            /// Example: Params [4, 7] with Facet "" gives (4, "4,7", "", ""). With Params empty and
            /// fallbackCol 2 it gives (2, "", ...). The gallery CSV is passed only when Facet is
            /// non-empty.
            /// </summary>
            public (int, string, string, string) Args(int fallbackCol, string galleryCsv)
                => (Params.Count > 0 ? Params[0] : fallbackCol,
                    string.Join(",", Params),
                    Facet.Length > 0 ? galleryCsv : "",
                    Facet);
        }

    }

    public sealed partial class Dataset
    {
        public sealed partial record CurveGalleryLayout;
    }
}
