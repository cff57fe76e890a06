using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using StratumWin.Model;

namespace StratumWin.Native
{
    /// <summary>
    /// Wraps a native <c>Dataset</c>: load / save / edit, plus the analyses cached in the session.
    /// </summary>
    public sealed partial class Dataset : IDisposable, IDisplayRowSource
    {
        /// <summary>
        /// Handle of the native dataset; every call in this class passes it, so it must stay valid
        /// for the object's lifetime.
        /// </summary>
        private nint _handle;
        public IReadOnlyList<string> ColumnNames { get; private set; }
        public IReadOnlyList<string> ColumnIds { get; private set; }
        public IReadOnlyList<StratumColumnType> ColumnTypes { get; private set; }
        public IReadOnlyList<bool> ColumnIdentifiers { get; private set; }
        public IReadOnlyList<bool> ColumnLikelyIdentifiers { get; private set; }
        public IReadOnlyList<string> ColumnLabels { get; private set; }
        public int ColumnCount { get; private set; }
        public long RowCount { get; private set; }

        /// <summary>
        /// Lookup by column name; may stay null until first used.
        /// </summary>
        Dictionary<string, string>? _typeKeyByName;
        string _tableKey;
        private Document? _document;

        // Sample (starter) document state.
        public bool IsSample { get => StratumNative.DatasetIsSample(_handle) != 0; set => StratumNative.DatasetSetIsSample(_handle, value ? 1 : 0); }

        /// <summary>How this document's data was brought in — the import readout. Null
        /// when there is no readout for this document.</summary>
        internal ImportSummary.Readout? ImportReadout => ImportSummary.For(_handle);

        /// <summary>The user dismissed the import readout.</summary>
        internal void DismissImportReadout() => StratumNative.DatasetClearImportSummary(_handle);

        // Own-document claim.
        public void ClaimAsOwnDocument() => StratumNative.DatasetClaimAsOwnDocument(_handle);

        /// <summary>Stamp this dataset as just-saved. Call after every successful write to
        /// the dataset's file path.</summary>
        public void NoteSaved() => StratumNative.DatasetNoteSaved(_handle);

        /// <summary>The close prompt's question, live from the native dataset. Paths that
        /// rewrite a dataset wholesale do not report a value edit —
        /// those paths stamp <see cref="MarkEdited"/> themselves.</summary>
        public bool HasUnsavedChanges =>
            StratumNative.DatasetHasUnsavedChanges(_handle) != 0;

        /// <summary>
        /// Sets the native dirty flag for paths that rewrite the dataset wholesale and so report no
        /// value edit.
        /// </summary>
        public void MarkEdited() => StratumNative.DatasetSetDirty(_handle, 1);

        /// <summary>Declare the dataset clean after the edits that just ran are known to
        /// be bookkeeping, not document changes.</summary>
        public void DeclareClean() => StratumNative.DatasetSetDirty(_handle, 0);

        /// <summary>
        /// The constructor is private so a Dataset only comes from a load that has already checked
        /// for a zero handle.
        /// </summary>
        private Dataset(nint handle)
        {
            _handle = handle;
            // Every list starts empty so readers never see null, even if metadata loading finds no
            // columns.
            ColumnNames = Array.Empty<string>();
            ColumnIds = Array.Empty<string>();
            ColumnTypes = Array.Empty<StratumColumnType>();
            ColumnIdentifiers = Array.Empty<bool>();
            ColumnLikelyIdentifiers = Array.Empty<bool>();
            ColumnLabels = Array.Empty<string>();
            // Metadata loads last, after all lists are set, so it can replace any of them.
            LoadColumnMetadata();
        }

        /// <summary>Refresh column metadata, e.g. after a column was added or relabelled.</summary>
        public void RefreshColumns() => LoadColumnMetadata();

        /// <summary>Identity of the effective column set; moves when a column is added, dropped, or renamed.</summary>
        public long ColumnsHashKey => StratumNative.ColumnsHashKey(_handle);

        /// <summary>
        /// Imports a CSV/text file. When <paramref name="progress"/> is given, the load
        /// reports into it, so the UI polling the report sees real numbers.
        /// </summary>
        public static Dataset LoadCsv(string path, string name, ImportProgress? progress = null)
        {
            // The progress variant is used only when a report object exists; both paths produce
            // the same kind of handle.
            var handle = progress is null
                ? StratumNative.DatasetLoadCsv(path, name)
                : StratumNative.DatasetLoadCsvWithProgress(path, name, progress.Handle);
            // A zero handle means the native load failed; the native last error is surfaced, with
            // "unknown error" when none is set.
            if (handle == nint.Zero) throw new InvalidOperationException(StratumNative.LastError() ?? "unknown error");
            return new Dataset(handle);
        }

        /// <summary>
        /// Imports a worksheet from <paramref name="path"/> over its used rows.
        /// </summary>
        public static Dataset LoadSheetCells(
            string path,
            string name,
            long usedRows,
            ImportProgress? progress = null)
        {
            // A missing progress object is passed as a zero handle, which this entry point takes
            // as "no reporting".
            var handle = StratumNative.DatasetLoadSheetCellsInRange(
                path, name, usedRows, progress?.Handle ?? nint.Zero);
            // Loads signal failure only by a zero handle, so this check is the sole error path.
            if (handle == nint.Zero)
                throw new InvalidOperationException(StratumNative.LastError() ?? "unknown error");
            return new Dataset(handle);
        }

        /// <summary>Loads a .stratum file.</summary>
        public static Dataset LoadStratum(string path)
        {
            // Same failure rule as the other loads: zero handle means the native error is thrown.
            var handle = StratumNative.DatasetLoadStratum(path);
            if (handle == nint.Zero) throw new InvalidOperationException(StratumNative.LastError() ?? "unknown error");
            return new Dataset(handle);
        }

        /// <summary>Save to a .stratum path.</summary>
        public void SaveStratum(string path)
        {
            // The native save returns 0 on failure; no exception means the write succeeded, after
            // which callers are expected to call NoteSaved.
            if (StratumNative.DatasetSaveAs(_handle, path) == 0) throw new InvalidOperationException(StratumNative.LastError() ?? "unknown error");
        }

        /// <summary>Adds an analysis; returns the new id, or "" on failure.</summary>
        public string AddAnalysis(string modeRawValue) => StratumNative.TakeString(StratumNative.AddAnalysisPtr(_handle, modeRawValue)) ?? "";

        /// <summary>Remove an analysis card by id.</summary>
        public void RemoveAnalysis(string id) => StratumNative.RemoveAnalysis(_handle, id);

        /// <summary>Mark an analysis for the showcase.</summary>
        public void CurateForShowcase(string id) => StratumNative.CurateShowcase(_handle, id);

        /// <summary>Duplicates an analysis; returns the copy's id, or "" on failure.</summary>
        public string DuplicateAnalysis(string id) => StratumNative.TakeString(StratumNative.DuplicateAnalysisPtr(_handle, id)) ?? "";

        /// <summary>Sets an analysis card's display title.</summary>
        public void SetAnalysisTitle(string id, string title) => StratumNative.SetAnalysisTitle(_handle, id, title);

        /// <summary>The follow-the-task default title.</summary>
        public string? FollowCardTitle(string id) => StratumNative.TakeString(StratumNative.FollowCardTitlePtr(_handle, id));

        /// <summary>Shared title display policy; falls back to the raw title.</summary>
        public static string CardDisplayTitle(string mode, string title) => StratumNative.TakeString(StratumNative.CardDisplayTitlePtr(mode, title)) ?? title;

        /// <summary>The Correspondence defaults. Fresh instance per call.</summary>
        public CorrespondenceDefaults CorrespondenceDefaults()
        {
            // No JSON means no stored defaults, so a new default instance is returned instead of
            // null.
            var json = StratumNative.TakeString(StratumNative.CorrespondenceDefaultsJsonPtr(_handle));
            if (string.IsNullOrEmpty(json)) return new CorrespondenceDefaults();
            // A JSON null literal also falls back to a fresh default instance, so this method
            // never returns null.
            return JsonSerializer.Deserialize<CorrespondenceDefaults?>(json, JsonOpts) ?? new CorrespondenceDefaults();
        }

        /// <summary>A Correspondence card's config (null for an unknown id). Fresh instance per call.</summary>
        public CorrespondenceDefaults? CorrespondenceConfig(string analysisId)
        {
            // Empty text means the id is unknown or not a Correspondence card, and the caller gets
            // null.
            var json = StratumNative.TakeString(StratumNative.CorrespondenceConfigJsonPtr(_handle, analysisId));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<CorrespondenceDefaults?>(json, JsonOpts);
        }

        /// <summary>Sets a Correspondence card's config.</summary>
        public void SetCorrespondence(string id, int rowVar, int colVar, bool inclMissing, int frequency,
            int dims = 0) => StratumNative.SetCorrespondence(
                _handle, id, rowVar, colVar, inclMissing ? 1 : 0, frequency, dims);

        /// <summary>The structured Correspondence report over an arbitrary config/display state. Null on a bad config. Fresh instance per call.</summary>
        public AnovaReport? CorrespondenceSections(int rowVar, int colVar, bool inclMissing, int frequency,
            IReadOnlyCollection<string>? hidden = null, int dims = 0)
        {
            // The hidden set rides as a JSON string array.
            var json = StratumNative.TakeString(StratumNative.CorrespondenceSectionsJsonPtr(
                _handle, rowVar, colVar, inclMissing ? 1 : 0, frequency, dims,
                JsonSerializer.Serialize(hidden ?? (IReadOnlyCollection<string>)Array.Empty<string>())));
            // Null is the only signal of a rejected config; callers must handle it before reading
            // sections.
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<AnovaReport?>(json, JsonOpts);
        }

        /// <summary>A Correspondence table's text export in format <paramref name="fmt"/>; "" on failure.</summary>
        public string ExportCorrespondenceText(int rowVar, int colVar, bool inclMissing, int frequency,
            int dims, int fmt, string analysisId = "") => StratumNative.TakeString(
                StratumNative.CorrespondenceExportTextPtr(_handle, rowVar, colVar, inclMissing ? 1 : 0,
                    frequency, dims, fmt, analysisId)) ?? "";

        /// <summary>Sets a Correspondence map card's config.</summary>
        public void SetCorrespondenceMap(string id, int rowVar, int colVar, int dim1, int dim2,
            bool inclMissing, int frequency, bool ellipses, double ellipsePercent) => StratumNative.SetCorrespondenceMap(
                _handle, id, rowVar, colVar, dim1, dim2, inclMissing ? 1 : 0, frequency,
                ellipses ? 1 : 0, ellipsePercent);

        /// <summary>A Correspondence map card's config; null unless it is one (or its id is unknown).</summary>
        public CorrespondenceMapConfig? GetCorrespondenceMap(string id)
        {
            // Empty text means the id is unknown or not a map card.
            var json = StratumNative.TakeString(StratumNative.GetCorrespondenceMapPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<CorrespondenceMapConfig?>(json, JsonOpts);
        }

        /// <summary>A Correspondence map panel's dimension availability; null when there is none.</summary>
        public CorrespondenceMapDimensions? GetCorrespondenceMapDimensions(string id)
        {
            // Empty text means no dimension availability exists for this id.
            var json = StratumNative.TakeString(StratumNative.CorrespondenceMapDimensionsPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<CorrespondenceMapDimensions?>(json, JsonOpts);
        }

        /// <summary>A Correspondence map card's drawing ops for the panel labeled <paramref name="panelLabel"/> at <paramref name="width"/> × <paramref name="height"/>; null when nothing can be drawn. Fresh instance per call.</summary>
        public List<DrawOp>? CorrespondenceMapDisplayList(
            double width, double height, string analysisId, string panelLabel = "", int cellMode = 0)
        {
            try
            {
                // Width and height are the panel's pixel size; the native side lays out the map at
                // that size, so the drawing ops only fit a surface of the same dimensions.
                var json = StratumNative.TakeString(StratumNative.CorrespondenceMapDisplayListPtr(
                    _handle, analysisId, panelLabel, cellMode, width, height, _measure));
                return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<DrawOp>?>(json, JsonOpts);
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>The map panel's marks under the cursor; empty when there are none. Fresh instance per call.</summary>
        public List<TooltipRow> CorrespondenceMapHitTest(
            double width, double height, double px, double py, string analysisId, string panelLabel = "",
            int cellMode = 0)
        {
            try
            {
                // px and py are in the same coordinate space as width and height; passing a
                // different size than the one drawn gives hits that do not line up with the marks.
                var json = StratumNative.TakeString(StratumNative.CorrespondenceMapHitTestPtr(
                    _handle, analysisId, panelLabel, cellMode, width, height, px, py, _measure));
                if (string.IsNullOrEmpty(json)) return new List<TooltipRow>();
                return JsonSerializer.Deserialize<List<TooltipRow>?>(json, JsonOpts) ?? new List<TooltipRow>();
            }
            finally { GC.KeepAlive(_measure); }
        }

        /// <summary>Add the chosen components as scores columns. Returns the new columns' names; empty when nothing added. Fresh instance per call.</summary>
        public List<string> AddPrincipalComponents(string analysisId, string paramsCsv, bool standardise, int count,
            string prefix, bool standardizedScores)
        {
            // The booleans cross the native boundary as 1 or 0.
            var json = StratumNative.TakeString(StratumNative.PCAAddComponentsPtr(
                _handle, analysisId, paramsCsv, standardise ? 1 : 0, count, prefix, standardizedScores ? 1 : 0));
            // Empty text means no columns were added, so the caller gets an empty list rather than
            // null.
            if (string.IsNullOrEmpty(json)) return new List<string>();
            return JsonSerializer.Deserialize<List<string>?>(json, JsonOpts) ?? new List<string>();
        }

        /// <summary>How many components an Add Scores pass with this shape would add.</summary>
        public int PCAExtractedCount(string paramsCsv, bool standardise, int retain) =>
            StratumNative.PCAExtractedCount(_handle, paramsCsv, standardise ? 1 : 0, retain);

        /// <summary>The analyses cached in this session. Fresh instance per call; empty when none.</summary>
        public List<AnalysisRow> Analyses()
        {
            // The list is rebuilt from native JSON on each call, so edits to it do not reach the
            // session.
            var json = StratumNative.TakeString(StratumNative.AnalysesJsonPtr(_handle));
            // Empty text means no cached analyses.
            if (string.IsNullOrEmpty(json)) return new List<AnalysisRow>();
            return JsonSerializer.Deserialize<List<AnalysisRow>?>(json, JsonOpts) ?? new List<AnalysisRow>();
        }

        /// <summary>The native title for an analysis id; "" when unknown.</summary>
        public string AnalysisTitle(string id) =>
            Analyses().FirstOrDefault(a => a.Id == id)?.Title ?? "";

        /// <summary>Reorder a results card (drag-and-drop: "Move Before" with after=0, "Move After" with after=1). false on no-op.</summary>
        public bool ReorderAnalyses(string draggedId, string targetId, bool after) =>
            StratumNative.ReorderAnalyses(_handle, draggedId, targetId, after ? 1 : 0) != 0;

        /// <summary>Whether the same reorder would be accepted.</summary>
        public bool CanReorderAnalyses(string draggedId, string targetId, bool after) =>
            StratumNative.CanReorderAnalyses(_handle, draggedId, targetId, after ? 1 : 0) != 0;

        /// <summary>Sets a histogram card's config — a test/automation seam onto the same store the UI writes.</summary>
        public void SetHistogram(
            string id,
            int col,
            int rule,
            int bins,
            double binWidth,
            int flags,
            int statsMask,
            bool showStats,
            int normalityCode,
            string partitionColsCsv = "",
            string paramsCsv = "",
            string galleryCsv = "") =>
            StratumNative.SetHistogram(
                _handle,
                id,
                col,
                rule,
                bins,
                binWidth,
                flags,
                statsMask,
                showStats ? 1 : 0,
                normalityCode,
                partitionColsCsv,
                paramsCsv,
                galleryCsv);

        /// <summary>Sets a Pareto card's threshold percent.</summary>
        public void SetParetoThreshold(string id, double percent) =>
            StratumNative.SetParetoThreshold(_handle, id, percent);

        /// <summary>Sets a histogram card's anchor value, or clears it (null).</summary>
        public void SetHistogramAnchor(string id, double? anchor) =>
            StratumNative.SetHistogramAnchor(_handle, id, anchor.HasValue ? 1 : 0, anchor ?? 0);

        /// <summary>The analysis histogram config, or null if <paramref name="id"/> is not a histogram.</summary>
        public HistogramConfig? GetHistogram(string id)
        {
            // Empty text means the id is not a histogram card.
            var json = StratumNative.TakeString(StratumNative.GetHistogramPtr(_handle, id));
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<HistogramConfig?>(json, JsonOpts);
        }

        /// <summary>The display text of one cell.</summary>
        public string Cell(long row, int col) => StratumNative.TakeString(StratumNative.CellPtr(_handle, row, col)) ?? "";

        /// <summary>The raw text of one cell.</summary>
        public string RawCell(long row, int col) => StratumNative.TakeString(StratumNative.RawCellPtr(_handle, row, col)) ?? "";

        /// <summary>Edit one cell (native cell vocabulary: missing = "").</summary>
        public Dataset.CellEditResult SetCell(long row, int col, string value) =>
            StratumNative.SetCell(_handle, row, col, NativeText.NulFree(value)) switch
            {
                -1 => Dataset.CellEditResult.Rejected,
                1 => Dataset.CellEditResult.Applied,
                _ => Dataset.CellEditResult.Unchanged,
            };

        /// <summary>
        /// Undo state lives in the native dataset; these flags are read fresh on each access.
        /// </summary>
        public bool CanUndo => StratumNative.CanUndo(_handle) != 0;
        public bool CanRedo => StratumNative.CanRedo(_handle) != 0;

        /// <summary>"" when there is nothing to undo</summary>
        public string UndoActionName => StratumNative.TakeString(StratumNative.UndoActionNamePtr(_handle)) ?? "";

        /// <summary>"" when there is nothing to redo</summary>
        public string RedoActionName => StratumNative.TakeString(StratumNative.RedoActionNamePtr(_handle)) ?? "";

        /// <summary>Undo the last edit. true if something was undone.</summary>
        public bool Undo() => StratumNative.Undo(_handle) != 0;

        /// <summary>Redo the last undone edit. true if something was redone.</summary>
        public bool Redo() => StratumNative.Redo(_handle) != 0;

        /// <summary>Column operation: rename. Returns whether it applied, and the
        /// displayable error when it did not.</summary>
        public (bool ok, string? error) RenameColumn(int col, string name) =>
            DecodeOpResult(StratumNative.RenameColumnPtr(_handle, col, name),
                "Rename failed.");

        /// <summary>Column operation: set a formula column's expression.</summary>
        public (bool ok, string? error) UpdateFormula(int col, string expr) =>
            DecodeOpResult(StratumNative.UpdateFormulaPtr(_handle, col, expr),
                "Edit Formula failed.");

        /// <summary>A formula column's expression ("" for any other column).</summary>
        public string ColumnFormula(int col) =>
            StratumNative.TakeString(StratumNative.ColumnFormulaPtr(_handle, col)) ?? "";

        /// <summary>Formula source reference for a column name; "[name]" when the native side gives none.</summary>
        public static string FormulaColumnReference(string name) =>
            StratumNative.TakeString(StratumNative.FormulaColumnReferencePtr(name)) ?? $"[{name}]";

        /// <summary>Text to append when a chooser formula action targets the draft expression.</summary>
        public static string FormulaInsertText(string signature, string column) =>
            StratumNative.TakeString(StratumNative.FormulaInsertTextPtr(signature, column)) ?? "";

        /// <summary>Whether a paged export counts as having produced output.</summary>
        public static bool PagedExportCountsAsOutput(int pageCount, int failedCount) =>
            StratumNative.PagedExportCountsAsOutput(pageCount, failedCount) == 1;

        /// <summary>Decodes a native op result to (ok, displayable error); <paramref name="fallback"/> when nothing decodes.</summary>
        private (bool ok, string? error) DecodeOpResult(nint ptr, string fallback)
        {
            // TakeString takes the native pointer and returns its text; the pointer must not be
            // used again after this call.
            var json = StratumNative.TakeString(ptr);
            // An empty or null reply is treated as a failed op with the caller's fallback message
            // rather than as success.
            if (string.IsNullOrEmpty(json)) return (false, fallback);
            // Any malformed JSON is reported as a failure with the fallback message instead of
            // escaping to the UI.
            try
            {
                // A JSON null literal decodes to a default result, which is read as not ok.
                var r = JsonSerializer.Deserialize<ColumnOpResult?>(json, JsonOpts) ?? new ColumnOpResult();
                // The error text is rendered through the localiser from the raw JSON; the English
                // field is only used when that yields nothing.
                return (r.Ok, LocalizedOpError(json, r.Error));
            }
            catch { return (false, fallback); }
        }

        private static string? LocalizedOpError(string json, string? english)
        {
            // RenderOpMessage returns null when it cannot build a message, which sends the caller
            // to the English text.
            var parsed = BridgeError.RenderOpMessage(json, Loc.T);
            return parsed ?? english;
        }

        /// <summary>The dataset's descriptor-row names in display order; empty when none or undecodable.</summary>
        public IReadOnlyList<string> DescriptorRowNames()
        {
            // Descriptor names come back in display order, so index positions here match the index
            // arguments of the row edits below.
            var json = StratumNative.TakeString(StratumNative.DescriptorRowNamesPtr(_handle));
            if (string.IsNullOrEmpty(json)) return Array.Empty<string>();
            // Undecodable JSON yields an empty list rather than an exception.
            try { return JsonSerializer.Deserialize<List<string>?>(json, JsonOpts) ?? new List<string>(); }
            catch { return Array.Empty<string>(); }
        }

        /// <summary>Append a new descriptor row of blanks.</summary>
        public bool AddDescriptorRow(string name) => StratumNative.AddDescriptorRow(_handle, name) != 0;

        /// <summary>Remove the descriptor row at <paramref name="index"/>.</summary>
        public bool RemoveDescriptorRow(int index) => StratumNative.RemoveDescriptorRow(_handle, index) != 0;

        /// <summary>Move a descriptor row to a new index.</summary>
        public bool MoveDescriptorRow(int from, int to) => StratumNative.MoveDescriptorRow(_handle, from, to) != 0;

        /// <summary>Rename the descriptor row at <paramref name="index"/>.</summary>
        public bool RenameDescriptorRow(int index, string name) => StratumNative.RenameDescriptorRow(_handle, index, name) != 0;

        /// <summary>A column's cells at the descriptor rows; empty when none or undecodable.</summary>
        public IReadOnlyList<string> ColumnDescriptors(int col)
        {
            // The cells follow descriptor row order, the same order DescriptorRowNames returns.
            var json = StratumNative.TakeString(StratumNative.ColumnDescriptorsPtr(_handle, col));
            if (string.IsNullOrEmpty(json)) return Array.Empty<string>();
            // Undecodable JSON yields an empty list rather than an exception.
            try { return JsonSerializer.Deserialize<List<string>?>(json, JsonOpts) ?? new List<string>(); }
            catch { return Array.Empty<string>(); }
        }

        /// <summary>Edit one descriptor cell. false if the column/row is out of range.</summary>
        public bool UpdateColumnDescriptor(int col, int rowIndex, string value) => StratumNative.UpdateColumnDescriptor(_handle, col, rowIndex, value) != 0;

        /// <summary>Whether a column's categories can be ordered.</summary>
        public bool ColumnIsOrderable(int col) => StratumNative.ColumnIsOrderable(_handle, col) != 0;

        /// <summary>Set a column's category order; false when it did not apply. The order crosses the boundary as a JSON string array.</summary>
        public bool SetColumnCategoryOrder(int col, IReadOnlyList<string> order) => StratumNative.SetCategoryOrder(_handle, col, JsonSerializer.Serialize(order ?? Array.Empty<string>(), JsonOpts)) != 0;

        /// <summary>Set the dataset's parameter-label formula ("" clears). false when it did not apply.</summary>
        public bool SetParameterLabelFormula(string expr) => StratumNative.SetParameterLabelFormula(_handle, expr) != 0;

        /// <summary>Current parameter-label formula text ("" when none).</summary>
        public string GetParameterLabelFormula() => StratumNative.TakeString(StratumNative.GetParameterLabelFormulaPtr(_handle)) ?? "";

        /// <summary>true when a parameter label is present.</summary>
        public bool HasParameterLabel => StratumNative.HasParameterLabel(_handle) != 0;

        public bool ShowsDerivedLabelRow => StratumNative.ShowsDerivedLabelRow(_handle) != 0;

        /// <summary>Parse a column's value-labels JSON; always a fresh list.</summary>
        public List<ValueLabelDto> ValueLabels(int col) =>
            JsonSerializer.Deserialize<List<ValueLabelDto>>(
                StratumNative.TakeString(StratumNative.ValueLabelsPtr(_handle, col)) ?? "[]", JsonOpts) ?? new List<ValueLabelDto>();

        /// <summary>Parse a column's missing-values spec JSON. null when there is none.</summary>
        public MissingSpecDto? MissingSpec(int col)
        {
            // A null native string and an empty one both mean no spec.
            var json = StratumNative.TakeString(StratumNative.MissingSpecPtr(_handle, col)) ?? "";
            // Deserialising the JSON null literal also gives null here.
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<MissingSpecDto>(json, JsonOpts);
        }

        /// <summary>Apply a missing-values spec to several columns; 0 ok, 2 over the safety cap (spec not stored).</summary>
        public int SetMissingSpec(IEnumerable<int> cols, MissingSpecDto? spec) =>
            StratumNative.SetMissingSpec(_handle, string.Join(",", cols), spec is null ? "" : JsonSerializer.Serialize(spec, JsonOpts));

        /// <summary>The dataset-level default missing spec (null = none).</summary>
        public MissingSpecDto? MissingDefault()
        {
            // Same rule as a column spec: empty text means no default.
            var json = StratumNative.TakeString(StratumNative.MissingDefaultPtr(_handle)) ?? "";
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<MissingSpecDto>(json, JsonOpts);
        }

        /// <summary>Set the dataset-level default; 0 ok, 2 over the safety cap.</summary>
        public int SetMissingDefault(MissingSpecDto? spec) =>
            StratumNative.SetMissingDefault(_handle, spec is null ? "" : JsonSerializer.Serialize(spec, JsonOpts));

        /// <summary>What-if count for an unapplied default spec — never stores it.</summary>
        public (int excluded, int present) MissingDefaultPreview(MissingSpecDto? spec)
        {
            // A null spec is sent as empty text, the same form used to clear a default, so the
            // preview shows the effect of having no default.
            var specText = spec is null ? "" : JsonSerializer.Serialize(spec, JsonOpts);
            // When the native side returns nothing the text "0,0" is parsed, giving zero excluded
            // and zero present.
            return ParseExcludedPresent(
                StratumNative.TakeString(StratumNative.MissingDefaultPreviewPtr(_handle, specText)) ?? "0,0");
        }

        /// <summary>Dataset-wide missing-reason summary.</summary>
        public string MissingReasonSummary() =>
            StratumNative.TakeString(StratumNative.MissingReasonSummaryPtr(_handle)) ?? "";

        /// <summary>A column's value-labels summary; "" when there is none.</summary>
        public string ValueLabelsSummary(int col) => StratumNative.TakeString(StratumNative.ValueLabelsSummaryPtr(_handle, col)) ?? "";

        /// <summary>A column's missing-values summary; "" when there is none.</summary>
        public string MissingSummary(int col) => StratumNative.TakeString(StratumNative.MissingSummaryPtr(_handle, col)) ?? "";

        /// <summary>A column's order state as its stable wire word; "notApplicable" when there is none.</summary>
        public string ColumnOrderState(int col) => StratumNative.TakeString(StratumNative.ColumnOrderStatePtr(_handle, col)) ?? "notApplicable";

        /// <summary>A column's provenance for missing values as a stable wire word; "none" when there is none.</summary>
        public string ColumnMissingProvenance(int col) => StratumNative.TakeString(StratumNative.ColumnMissingProvenancePtr(_handle, col)) ?? "none";

        /// <summary>A column's stats scope as a stable wire word; "countOnly" when there is none.</summary>
        public string ColumnStatsScope(int col) => StratumNative.TakeString(StratumNative.ColumnStatsScopePtr(_handle, col)) ?? "countOnly";

        /// <summary>
        /// Only the "full" scope shows spread; every other wire word, including the "countOnly"
        /// fallback, does not.
        /// </summary>
        public bool ColumnShowsSpread(int col) => ColumnStatsScope(col) == "full";

        /// <summary>A column's measurement level as its stable wire word; "continuous" when there is none.</summary>
        public string ColumnMeasurementLevel(int col) => StratumNative.TakeString(StratumNative.ColumnMeasurementLevelPtr(_handle, col)) ?? "continuous";

        /// <summary>The chooser's starting seed for <paramref name="intent"/>, owned natively.</summary>
        public ChooserSeed ChooserSeed(string intent) =>
            StratumWin.Model.ChooserSeed.Parse(StratumNative.TakeString(StratumNative.ChooserSeedPtr(_handle, intent)));

        /// <summary>Pruned chooser seed.</summary>
        public ChooserSeed ChooserPrunedSeed(string intent, ChooserSeed seed) =>
            StratumWin.Model.ChooserSeed.Parse(StratumNative.TakeString(StratumNative.ChooserPrunedSeedPtr(
                _handle, intent, seed.Outcome, seed.Split, seed.SecondFactor, seed.Partner, seed.MeasuresJson)));

        /// <summary>The columns the chooser's seed asks to prepare.</summary>
        public List<string> ChooserPreparationColumns(string intent, ChooserSeed seed) =>
            StratumWin.Model.ChooserSeed.NamesFromJson(StratumNative.TakeString(
                StratumNative.ChooserPreparationColumnsPtr(
                    _handle, intent, seed.Outcome, seed.Split, seed.SecondFactor, seed.Partner,
                    seed.MeasuresJson)));

        /// <summary>The current picks ordered by the chosen names.</summary>
        public List<string> ChooserOrderedPicks(IReadOnlyList<string> current, IEnumerable<string> chosen) =>
            StratumWin.Model.ChooserSeed.NamesFromJson(StratumNative.TakeString(StratumNative.ChooserOrderedPicksPtr(
                _handle, JsonSerializer.Serialize(current), JsonSerializer.Serialize(chosen.ToList()))));

        /// <summary>The chooser's Compare-Models line for an analysis and its seed; "" when there is none.</summary>
        public string ChooserCompareModelsLine(
            string intent,
            ChooserSeed seed,
            string analysis) => StratumNative.TakeString(StratumNative.ChooserCompareModelsLinePtr(
                _handle, intent, seed.Outcome, seed.Split, seed.SecondFactor, seed.Partner,
                seed.MeasuresJson, analysis)) ?? "";

        /// <summary>The chooser's next step for a seed; <paramref name="fork"/> is "" for none.</summary>
        public ChooserStep ChooserStep(
            string intent,
            ChooserSeed seed,
            string fork) => StratumWin.Model.ChooserStep.Parse(StratumNative.TakeString(StratumNative.ChooserStepPtr(
                _handle, intent, seed.Outcome, seed.Split, seed.SecondFactor, seed.Partner,
                seed.MeasuresJson, fork)));

        /// <summary>The request payload for a typed question, built natively.</summary>
        public string AskRequestJson(string typed, string place, string depth, string historyJson = "",
            string onScreenAnalysis = "", string onScreenTitle = "", string language = "en") =>
            StratumNative.TakeString(StratumNative.AskRequestPtr(
                _handle, typed, place, depth, historyJson ?? "", onScreenAnalysis ?? "", onScreenTitle ?? "",
                language ?? "en"));

        /// <summary>The payload behind a thumbs-down report. The native side owns the wire payload; the
        /// platform supplies typed comment text and operating-system name.</summary>
        public string AskFeedbackJson(string comment, string platform, string historyJson,
            string onScreenAnalysis = "", string onScreenTitle = "", string language = "en") =>
            StratumNative.TakeString(StratumNative.AskFeedbackPtr(
                _handle, comment ?? "", platform ?? "", historyJson ?? "", onScreenAnalysis ?? "", onScreenTitle ?? "",
                language ?? "en"));

        /// <summary>Decodes the reply to a pending question. locked null = no stance stored yet.</summary>
        public AskAnswer AskReply(string pendingJson, string typed, bool buildOutright = false, string? locked = null) =>
            StratumWin.Model.AskAnswer.Parse(StratumNative.TakeString(StratumNative.AskReplyBuildingPtr(_handle,
                pendingJson ?? "", typed ?? "", buildOutright ? 1 : 0, locked)));
    }
}
