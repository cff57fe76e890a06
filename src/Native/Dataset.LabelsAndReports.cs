namespace StratumWin.Native;

using System;
using System.Buffers;
using System.Collections.Generic;
using StratumWin.Model;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

// One open `.sdf` document in the host process. The engine is the single artefact owner (C03): the
// WorkingFile lives in the Rust Arc<Mutex<WorkingFile>> keyed by `handle`, and this object is a
// cheap handle + read-only facade. Every method calls into the engine — nothing mirrors engine
// state locally (C04/C05/C11).
public sealed partial class Dataset : IDisposable, IDisplayRowSource
{
    public void Release()
    {
        // A Dataset that is a view of a Document shares the owner's engine handle. Releasing
        // through the owner destroys that handle once, even while another view of it is still
        // open; disposing the view directly would act on a handle the owner still uses.
        if (Owner != null)
            Owner.Dispose();
        else
            Dispose();
    }

    /// <summary>
    /// The native call returns an int flag, where any nonzero value means the point has label
    /// offsets.
    /// </summary>
    public bool HasLabelOffsets(string id) =>
        RowMarkingNative.HasLabelOffsets(_handle, id) != 0;

    /// <summary>
    /// True when the engine accepted the undo entry; the style JSON is the state before the edit.
    /// </summary>
    public bool RegisterNotesUndo(string id, string panel, string beforeStyleJson) =>
        RowMarkingNative.RegisterNotesUndo(_handle, id, panel, beforeStyleJson) != 0;

    /// <summary>
    /// Chart Edit Label routing decision for the plotted rows of the scatter chart card identified
    /// by its card id (empty includes every open scatter card). WorkflowPanel routes Opened straight
    /// to the chart inline editor, Refused shows the single-block dialog, GroupEditor opens the
    /// dedicated Group label name editor, and ColumnChoice shows the picker first.
    /// </summary>
    public LabelEditPrompt ChartLabelEditPrompt(string id, IEnumerable<int> rows)
    {
        // Rows are sent as CSV text built by RowMarkingNative.Csv. The returned pointer is read
        // once through TakeString and then parsed.
        IntPtr ptr = RowMarkingNative.ChartLabelEditPromptPtr(_handle, id, RowMarkingNative.Csv(rows));
        return ParsePrompt(StratumNative.TakeString(ptr));
    }

    public LabelEditPrompt DatasheetLabelEditPrompt(long cursorRow, long clickedRow)
    {
        IntPtr ptr = RowMarkingNative.DatasheetLabelEditPromptPtr(_handle, cursorRow, clickedRow);
        return ParsePrompt(StratumNative.TakeString(ptr));
    }

    /// <summary>
    /// Null or empty JSON goes to LabelEditPromptJson.Parse unchanged; that method decides the
    /// fallback prompt.
    /// </summary>
    private static LabelEditPrompt ParsePrompt(string? json) => LabelEditPromptJson.Parse(json);

    public string LabelEditText(IEnumerable<int> rows, string column)
    {
        // A null column is sent as the empty string, so the native side never receives a null
        // pointer for it. A null result likewise becomes "".
        IntPtr ptr = RowMarkingNative.LabelEditTextPtr(_handle, RowMarkingNative.Csv(rows), column ?? "");
        return StratumNative.TakeString(ptr) ?? "";
    }

    /// <summary>
    /// Write a saved Group-label name back into the dataset cells, the destination the editor
    /// recorded. Returns the write failure message, or the empty string on success. Rust owns
    /// the destination decision and the cell write.
    /// </summary>
    public string WriteLabel(string chartId, IEnumerable<int> rows, string column, string text)
    {
        // Every string argument is coalesced to "" before crossing the boundary. An empty result
        // string means the write succeeded.
        IntPtr ptr = RowMarkingNative.LabelEditWritePtr(
            _handle, chartId ?? "", RowMarkingNative.Csv(rows), column ?? "", text ?? "");
        return StratumNative.TakeString(ptr) ?? "";
    }

    /// <summary>
    /// The sorted Parameter-role column names the `merge-dataset` operation's aggregate pickers
    /// offer (WPF/QT-03/034/029), decoded flat from `AggregateParameterColumnsJson` by
    /// <see cref="ColumnSet"/>. Empty when the engine call fails or the dataset has no Parameter
    /// column.
    /// </summary>
    public List<(string raw, int index)> AggregateParameterColumns() =>
        ColumnSet(StratumNative.AggregateParameterColumnsPtr(_handle));

    /// <summary>
    /// The process-wide aggregate-menu catalog (WPF/QT-03/034/028): the nominal methods for the checkbox
    /// groups and the agreement/measure methods with their Dichotomies-derived dichotomize section,
    /// fixed order, always complete — Rust's `AggregateCatalog`.
    /// </summary>
    public AggregateCatalog AggregateCatalog()
    {
        IntPtr ptr = StratumNative.AggregateCatalogPtr();
        string? json = StratumNative.TakeString(ptr);
        // A null or empty engine string means the call produced nothing, and it is treated the
        // same as a parse failure.
        if (string.IsNullOrEmpty(json))
            return new AggregateCatalog();
        try
        {
            // A catalog that fails to parse degrades to an empty catalog instead of throwing into
            // the menu builder. The bare catch also swallows non-JSON exceptions.
            return JsonSerializer.Deserialize<AggregateCatalog>(json!, JsonOpts) ?? new AggregateCatalog();
        }
        catch
        {
            return new AggregateCatalog();
        }
    }

    /// <summary>
    /// Run the `merge-dataset` aggregate transform on the open working file (WPF/QT-03/034) — Rust's
    /// `aggregate_dataset`. Reports through <see cref="StratumNative.LastError"/> exactly like the
    /// transpose path, so callers surface a thrown engine error unchanged.
    /// </summary>
    /// <returns>0 on success.</returns>
    public int Aggregate(AggregateRequest req) =>
        StratumNative.AggregateData(_handle, JsonSerializer.Serialize(req, JsonOpts));

    // ---- Metadata -------------------------------------------------

    /// <summary>The display name of the dataset (the file stem, else the workbook title).</summary>
    public string Name =>
        StratumNative.TakeString(StratumNative.DatasetNamePtr(_handle)) ?? "";

    /// <summary>
    /// Remove later (or earlier) duplicates on the `keys` columns view-free (WPF/QT-03/036).
    /// Reports through <see cref="StratumNative.LastError"/> exactly like the
    /// transpose path, so callers surface a thrown engine error unchanged.
    /// </summary>
    /// <returns>0 on success.</returns>
    public int RemoveDuplicateRows(IEnumerable<int> keys, bool keepLast) =>
        StratumNative.RemoveDuplicateRows(_handle, string.Join(",", keys), keepLast ? 1 : 0);

    /// <summary>The engine dataset handle — for the record-editing reads.</summary>
    internal IntPtr Handle => _handle;

    /// <summary>The stable table identity, fetched once. Survives registry swap-outs (the engine never
    /// repoints a handle); the returned pointer is off-limits for Native.free_string.</summary>
    public string TableKey => _tableKey ??= Document.TableKeyOf(_handle);   // view/03, view/07

    // The owning Document, when this Dataset is one of its views — so Release() destroys the shared
    // handle ONCE via the owner even with a sub-window view still live (the engine never repoints).
    internal Document? Owner
    {
        // Null for a standalone dataset, which makes Release dispose this object itself.
        get => _document;
        set => _document = value;
    }

    public IReadOnlyList<MergeOperation> MergeOperations()
    {
        IntPtr ptr = StratumNative.MergeOperationsPtr();
        string? json = StratumNative.TakeString(ptr);
        if (string.IsNullOrEmpty(json))
            return Array.Empty<MergeOperation>();
        try
        {
            // A malformed operations list gives an empty sequence, never an exception. The List is
            // returned as IReadOnlyList, so callers can't add to it.
            return JsonSerializer.Deserialize<List<MergeOperation>>(json!, JsonOpts) ?? new List<MergeOperation>();
        }
        catch
        {
            // Both the empty and the failure paths share the Array.Empty singleton, so no
            // allocation happens on failure.
            return Array.Empty<MergeOperation>();
        }
    }

    /// <summary>
    /// Execute split-one-column into several columns (WPF/QT-03/034/032) — Rust's
    /// <c>split_columns</c>.
    /// </summary>
    public bool SplitColumns(SplitColumnsRequest req) =>
        StratumNative.SplitColumns(_handle, JsonSerializer.Serialize(req, JsonOpts)) != 0;

    /// <summary>
    /// The empty string is the fallback message handed to DecodeOpResult alongside the engine's
    /// verdict, for a dry run before SplitColumns.
    /// </summary>
    public (bool ok, string message) SplitColumnsCheck(SplitColumnsRequest req) =>
        DecodeOpResult(
            StratumNative.SplitColumnsCheckPtr(_handle, JsonSerializer.Serialize(req, JsonOpts)), "");

    /// <summary>
    /// Replay a plotted point's Ask sidecar follow-up (QT-03/064) against this dataset — a subset
    /// preview for a <c>Select</c> sidecar, or restored analyses with their new mappings for
    /// everything else. Successful applying outcomes carry the returned page patch in
    /// <see cref="AskFollowUpRun.PagePatch"/>, scoped to the <strong>receiving</strong>
    /// layout; the caller applies it to exactly that receiving dataset/page and nothing else.
    /// </summary>
    public AskFollowUpRun RunFollowUp(string followUp, string valueName, string descriptorName) =>
        AskFollowUpRun.Parse(StratumNative.TakeString(
            StratumNative.DatasetFollowUp(_handle, followUp, valueName, descriptorName)));

    public AskFollowUpRun RunThen(string planJson, string plannedName, string actualName) =>
        AskFollowUpRun.Parse(StratumNative.TakeString(
            StratumNative.DatasetRunThen(_handle, planJson, plannedName, actualName)));

    /// <summary>Wrap an already-opened engine dataset handle — the transpose rebind swap, which
    /// re-opens the donor file through the engine and adopts its fresh handle.</summary>
    internal static Dataset FromHandle(IntPtr handle) => new(handle);

    /// <summary>A fresh in-engine blank page — the no-open start-page "new data set" sentinel.
    /// Also the read-only placeholder for a tab whose working file is a natural engine track
    /// (<c>Document::natural_open_unsupported</c>): it renders and refuses every edit.</summary>
    internal static Dataset Empty() => new(StratumNative.DatasetNewEmpty());

    // ---- Window-frame persistence (WPF/QT-03/042) ---------------------

    /// <summary>Persisted constructed-distribution subwindow frame from the engine, or null.</summary>
    public WindowFrame? GetWindowFrame()
    {
        string? json = StratumNative.TakeString(StratumNative.GetWindowFramePtr(_handle));
        if (string.IsNullOrEmpty(json)) return null;
        // Unlike the catalog readers, this method and the ones below have no try. Malformed JSON
        // surfaces as a JsonException to the caller, and only empty output maps to null.
        return JsonSerializer.Deserialize<WindowFrame>(json!, JsonOpts);
    }

    /// <summary>Persist the constructed-distribution subwindow frame into the engine/session.</summary>
    public void SetWindowFrame(double x, double y, double w, double h) =>
        StratumNative.SetWindowFrame(_handle, x, y, w, h);

    /// <summary>Read-modify-write one sdf's constructed-frame setting (WPF/QT-03/041), keyed by
    /// full path — the compare-distributions WINDOW row targets another dataset's file.</summary>
    public static bool UpdateWindowFrame(string path, double x, double y, double w, double h) =>
        StratumNative.UpdateWindowFrame(path, x, y, w, h) != 0;

    /// <summary>Histogram of column <paramref name="col"/> over the working-file rows matching
    /// the rule (WPF/QT-03/039), or null on failure.</summary>
    public Histogram? Histogram(int col, int ruleCode = 0, int binCount = 10, double binWidth = 1.0)
    {
        // With the defaults, the engine is asked for 10 bins of width 1.0 under rule 0.
        string? json =
            StratumNative.TakeString(StratumNative.HistogramJsonPtr(_handle, col, ruleCode, binCount, binWidth));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<Histogram>(json!, JsonOpts);
    }

    /// <summary>
    /// The Frequencies and Crosstabulations subwindow into a result table (WPF/QT-03/059) — Rust's
    /// <c>report_json</c>: <paramref name="mode"/> is "combine" (Type Columns in Rows) or
    /// "separate" (Type Columns in Columns); p-values 3-decimal strings.
    /// </summary>
    public ReportTable? Report(string mode)
    {
        string? json = StratumNative.TakeString(StratumNative.ReportJsonPtr(_handle, mode));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<ReportTable>(json!, JsonOpts);
    }

    /// <summary>The Correlation setup defaults (all parameter columns, method 1 Pearson,
    /// Include Missing off).</summary>
    public CorrelationDefaults CorrelationDefaults()
    {
        string? json = StratumNative.TakeString(StratumNative.CorrelationDefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new CorrelationDefaults();
        // Defaults never return null: an empty answer, or JSON that deserializes to null, gives a
        // fresh default-constructed object.
        return JsonSerializer.Deserialize<CorrelationDefaults>(json!, JsonOpts) ?? new CorrelationDefaults();
    }

    /// <summary>The Correlation configuration stored under `analysisId`, or null when none is
    /// stored.</summary>
    public CorrelationDefaults? CorrelationConfig(string analysisId)
    {
        string? json = StratumNative.TakeString(StratumNative.CorrelationConfigJsonPtr(_handle, analysisId));
        if (string.IsNullOrEmpty(json)) return null;
        // Here null means no stored configuration, which is distinct from the defaults returned by
        // CorrelationDefaults.
        return JsonSerializer.Deserialize<CorrelationDefaults>(json!, JsonOpts);
    }

    /// <summary>Store the configuration dialog's settings under `id` (the analysis and chart
    /// share one key).</summary>
    public void SetCorrelationConfig(string id, int method, bool highlightP, int correction,
        int cellContents, int deletion, string columnsCsv) =>
        StratumNative.CorrelationSetConfigPtr(_handle, id, method, highlightP ? 1 : 0,
            correction, cellContents, deletion, columnsCsv);

    /// <summary>The Correlation table (number of rows = number of Parameter columns for all
    /// three methods) with a configuration; `columnsCsv` empty means every Parameter column.
    /// Deletion modes: 0 none, 1/2 listwise, 3/4 pairwise (QT-03/083).</summary>
    public ReportTable? Correlation(int method, bool highlightP, int correction,
        int cellContents, int deletion, string columnsCsv = "")
    {
        // highlightP crosses as 1 or 0, and an empty columnsCsv selects every Parameter column.
        string? json = StratumNative.TakeString(
            StratumNative.CorrelationJsonPtr(_handle, method, highlightP ? 1 : 0,
                correction, cellContents, deletion, columnsCsv));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<ReportTable>(json!, JsonOpts);
    }

    /// <summary>Prepare a Correlation fit job for the given configuration, or null when the engine
    /// refused it.</summary>
    public CorrelationFitJob? PrepareCorrelation(int method, bool highlightP, int correction,
        int cellContents, int deletion, string columnsCsv = "")
    {
        IntPtr job = StratumNative.CorrelationPrepare(_handle, method, highlightP ? 1 : 0,
            correction, cellContents, deletion, columnsCsv);
        // A zero pointer means the engine refused the configuration. Otherwise the new job wraps
        // and owns the native pointer, and the caller must dispose it.
        return job != IntPtr.Zero ? new CorrelationFitJob(job) : null;
    }

    // ---- Differences (WPF/QT-03/080) ---------------------------------

    /// <summary>The Differences setup defaults-and-state (Parameters and Subgroups everything
    /// highlighted, Due to Sample, Include Missing off, Show Sparse Cells off).</summary>
    public DifferencesDefaults DifferencesDefaults()
    {
        string? json = StratumNative.TakeString(StratumNative.DifferencesDefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new DifferencesDefaults();
        // As with the other defaults readers, an empty answer falls back to a new object instead
        // of null.
        return JsonSerializer.Deserialize<DifferencesDefaults>(json!, JsonOpts) ?? new DifferencesDefaults();
    }

    /// <summary>The Differences configuration stored under `analysisId`, or null when none is
    /// stored.</summary>
    public DifferencesDefaults? DifferencesConfig(string analysisId)
    {
        string? json = StratumNative.TakeString(StratumNative.DifferencesConfigJsonPtr(_handle, analysisId));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<DifferencesDefaults>(json!, JsonOpts);
    }

    /// <summary>Store the dialog's settings under `id` (the analysis and chart share one key).
    /// <paramref name="inclMissing"/> is the <strong>Treat Empty as Group</strong> flag stored under the
    /// engine's historical key (WPF/QT-03/036).</summary>
    public void SetDifferencesConfig(string id, bool inclMissing, bool showSparse,
        string subGroupsCsv, string parametersCsv) =>
        StratumNative.DifferencesSetConfigPtr(_handle, id, inclMissing ? 1 : 0, showSparse ? 1 : 0, subGroupsCsv,
            parametersCsv);

    // ---- Model comparison and results ----------------------------------

    /// <summary>The analyses the model comparison `id` may include; empty when the engine's seam
    /// carried nothing.</summary>
    public List<ModelComparisonCandidate> ModelComparisonCandidates(string id)
    {
        string? json = StratumNative.TakeString(StratumNative.ModelComparisonCandidatesPtr(_handle, id));
        // An empty answer yields an empty list, never null, so callers can iterate without
        // checking.
        if (string.IsNullOrEmpty(json)) return new List<ModelComparisonCandidate>();
        return JsonSerializer.Deserialize<List<ModelComparisonCandidate>>(json!, JsonOpts)
            ?? new List<ModelComparisonCandidate>();
    }

    /// <summary>Store the comma-separated model ids the comparison `id` compares.</summary>
    public void SetModelComparisonModels(string id, string idsCsv) =>
        StratumNative.SetModelComparisonModels(_handle, id, idsCsv);

    /// <summary>
    /// The engine's key for the comparison's current inputs, returned as-is without caching.
    /// </summary>
    public long ModelComparisonInputKey(string id) =>
        StratumNative.ModelComparisonInputKey(_handle, id);

    public ReportBundle? ModelComparison(string id)
    {
        string? json = StratumNative.TakeString(StratumNative.ModelComparisonJsonPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<ReportBundle>(json!, JsonOpts);
    }

    /// <summary>
    /// A null export becomes "", so callers can't tell a failed export from an empty one.
    /// </summary>
    public string ExportModelComparisonText(string id, int fmt) =>
        StratumNative.TakeString(StratumNative.ModelComparisonExportTextPtr(_handle, id, fmt)) ?? "";

    public ResultsReport? Results(string id)
    {
        string? json = StratumNative.TakeString(StratumNative.ResultsJsonPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<ResultsReport>(json!, JsonOpts);
    }

    /// <summary>
    /// Same convention as ExportModelComparisonText: a missing result becomes "".
    /// </summary>
    public string ExportResultsText(string id, int fmt) =>
        StratumNative.TakeString(StratumNative.ResultsExportTextPtr(_handle, id, fmt)) ?? "";

    public TextCardContentDto? TextCardContent(string id)
    {
        string? json = StratumNative.TakeString(StratumNative.TextCardContentJsonPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<TextCardContentDto>(json!, JsonOpts);
    }

    /// <summary>
    /// Only an exact 1 counts as success here, whereas the other boolean results in this class
    /// accept any nonzero value.
    /// </summary>
    public bool SetTextCardSettings(string id, JsonObject settings) =>
        StratumNative.TextCardSetSettings(_handle, id, settings.ToJsonString()) == 1;

    public List<WorkflowValueCardDto> TextCardSources()
    {
        string? json = StratumNative.TakeString(StratumNative.TextCardSourcesJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new List<WorkflowValueCardDto>();
        return JsonSerializer.Deserialize<List<WorkflowValueCardDto>>(json!, JsonOpts)
            ?? new List<WorkflowValueCardDto>();
    }

    public List<WorkflowValueTableDto> TextCardTables(string card)
    {
        string? json = StratumNative.TakeString(StratumNative.TextCardTablesJsonPtr(_handle, card));
        if (string.IsNullOrEmpty(json)) return new List<WorkflowValueTableDto>();
        return JsonSerializer.Deserialize<List<WorkflowValueTableDto>>(json!, JsonOpts)
            ?? new List<WorkflowValueTableDto>();
    }

    /// <summary>
    /// Unlike the export methods, this returns the engine's string uncoalesced, so it can be null.
    /// </summary>
    public string? AddNumberCard(string id, string sectionKey, int row, string columnKey) =>
        StratumNative.TakeString(StratumNative.TextCardAddNumberCardPtr(_handle, id, sectionKey, row, columnKey));

    /// <summary>
    /// A missing message becomes "".
    /// </summary>
    public string ModelComparisonEmptyMessage(string id) =>
        StratumNative.TakeString(StratumNative.ModelComparisonEmptyMessagePtr(_handle, id)) ?? "";

    /// <summary>The model comparisons that include the model `modelId`.</summary>
    public IReadOnlyList<string> ModelComparisonsIncluding(string modelId) =>
        (StratumNative.TakeString(StratumNative.ModelComparisonIncludingCsvPtr(_handle, modelId)) ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// This uses the same CSV decoding as ModelComparisonsIncluding, so an id containing a comma
    /// would be split apart.
    /// </summary>
    public IReadOnlyList<string> PairedReaders(string id) =>
        (StratumNative.TakeString(StratumNative.AnalysisPairedReadersCsvPtr(_handle, id)) ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries);

    public ModelComparisonFitJob? PrepareModelComparison(string id)
    {
        // Same contract as PrepareCorrelation: IntPtr.Zero maps to null, and a non-null job must
        // be disposed by whoever holds it.
        IntPtr job = StratumNative.ModelComparisonPrepare(_handle, id);
        return job != IntPtr.Zero ? new ModelComparisonFitJob(job) : null;
    }

    /// <summary>Fit the model comparison `id` on a worker thread and hand the report to
    /// <paramref name="landed"/> on the caller's context, unless the dataset was disposed or the
    /// result is no longer wanted. False when no fit job could be prepared.</summary>
    public bool ComputeModelComparisonInBackground(string id, Func<bool> stillWanted, Action<ReportBundle?> landed)
    {
        // Preparation happens synchronously on the caller's thread, so a refused job is reported
        // as false before any worker starts.
        ModelComparisonFitJob? job = PrepareModelComparison(id);
        if (job == null) return false;
        // The fit and the report read both run off the calling thread. Only the job object crosses
        // over; the dataset handle is not touched on the worker.
        Task.Run(() =>
        {
            job.Run();
            return job.Report();
        }).ContinueWith(t =>
        {
            try
            {
                // This continuation runs on the captured synchronization context, so the disposed
                // check and the stillWanted call happen on the caller's thread. Nothing is handed
                // over after the dataset is disposed or the result is dropped.
                if (IsDisposed || !stillWanted()) return;
                // A faulted or cancelled fit reaches landed as null. Reading t.Result on those
                // states would rethrow, so only RanToCompletion passes the report through.
                landed(t.Status == TaskStatus.RanToCompletion ? t.Result : null);
            }
            finally
            {
                // The job is disposed on every path, including a faulted fit and an unwanted
                // result, and only after landed has returned, so the report is never read from a
                // freed job.
                job.Dispose();
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
        // True only means the job was prepared and queued. The report arrives later through
        // landed, or never if it is no longer wanted.
        return true;
    }

    /// <summary>The Differences results (WPF/QT-03/083) as an all-text report bundle — mean
    /// difference (absolute and percent), standard error, test, df, sig and lower/upper CI columns;
    /// `subGroupsCsv`/`parametersCsv` empty means every sub-group/Parameter column.</summary>
    public ReportBundle? Differences(bool inclMissing, bool showSparse,
        string subGroupsCsv, string parametersCsv)
    {
        // The two flags are sent as 1 or 0. Empty CSV strings select every sub-group and Parameter
        // column.
        string? json = StratumNative.TakeString(
            StratumNative.DifferencesJsonPtr(_handle, inclMissing ? 1 : 0, showSparse ? 1 : 0, subGroupsCsv,
                parametersCsv));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<ReportBundle>(json!, JsonOpts);
    }

    // ---- Frequencies (WPF/QT-03/060) ------------------------------------

    /// <summary>The Frequencies setup defaults (no parameters, method-2 level ordering, no
    /// goodness of fit).</summary>
    public FrequenciesDefaults FrequenciesDefaults()
    {
        string? json = StratumNative.TakeString(StratumNative.FrequenciesDefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new FrequenciesDefaults();
        return JsonSerializer.Deserialize<FrequenciesDefaults>(json!, JsonOpts) ?? new FrequenciesDefaults();
    }

    /// <summary>The Frequencies configuration stored under `analysisId`, or null when none is
    /// stored.</summary>
    public FrequenciesDefaults? FrequenciesConfig(string analysisId)
    {
        string? json = StratumNative.TakeString(StratumNative.FrequenciesConfigJsonPtr(_handle, analysisId));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<FrequenciesDefaults>(json!, JsonOpts);
    }

    /// <summary>
    /// Store the configuration dialog's settings under `id` (the analysis and chart share one
    /// key): level order, goodness of fit, the parameter and sub-group column sets, and the
    /// expected counts (the stored parameter -> level -> count nested map).
    /// </summary>
    public void SetFrequenciesConfig(string id, FrequencyOrder order, bool goodnessOfFit,
        string parametersCsv, string subgroupsCsv,
        IReadOnlyDictionary<string, Dictionary<string, double>> expected) =>
        StratumNative.FrequenciesSetConfigPtr(_handle, id, (int)order, goodnessOfFit ? 1 : 0,
            parametersCsv, subgroupsCsv, JsonSerializer.Serialize(expected));

    /// <summary>
    /// The ", "-re-joined readout text of an expected-counts map for the dialog's readout box
    /// (parameter -> "level, count" entries in ascending-key order, parameter groups joined by
    /// ", ") — Rust's levels.rs `expected_summary_json`.
    /// </summary>
    public static string FrequenciesExpectedSummary(
        IReadOnlyDictionary<string, Dictionary<string, double>> expected) =>
        StratumNative.TakeString(StratumNative.FrequenciesExpectedSummaryPtr(JsonSerializer.Serialize(expected)))
        ?? "";

    /// <summary>
    /// The Levels cell's per-parameter editable view of a candidate selection (WPF/QT-03/036): every
    /// level of every column with its count, least-to-most or most-to-least by
    /// <paramref name="order"/> — Rust's levels.rs <c>levels_for</c>. A broken seam degrades to an
    /// empty list, never a thrown error.
    /// </summary>
    public List<FrequencyEditableLevels> FrequenciesLevels(FrequencyOrder order, string parametersCsv, string subgroupsCsv)
    {
        // The order enum crosses as its int value, so the engine's numbering must match
        // FrequencyOrder.
        string? json = StratumNative.TakeString(StratumNative.FrequenciesLevelsJsonPtr(_handle, (int)order, parametersCsv, subgroupsCsv));
        if (string.IsNullOrEmpty(json)) return new List<FrequencyEditableLevels>();
        return JsonSerializer.Deserialize<List<FrequencyEditableLevels>>(json!, JsonOpts) ?? new List<FrequencyEditableLevels>();
    }

    /// <summary>
    /// The Frequencies paired pair (the Statistics/Chart card reports tab, WPF/QT-03/036):
    /// <paramref name="order"/> is the server level order (0 figure, 1 ascending, 2 descending —
    /// QT-03/065); <paramref name="expected"/> the level -> count expected counts (null
    /// means an empty map). Null when the engine's seam carried nothing.
    /// </summary>
    public AnovaReport? FrequenciesSections(FrequencyOrder order, bool goodnessOfFit,
        string parametersCsv, string subgroupsCsv,
        IReadOnlyDictionary<string, Dictionary<string, double>>? expected,
        // Levels cell (WPF/QT-03/036): the levels unchecked there — their rows carry $STATUS_x while
        // blank, predicted counts and observed percent.
        IReadOnlyCollection<string>? hidden = null)
    {
        // A null expected map serializes as the JSON literal null, not {}. A null hidden set is
        // sent as an empty JSON array, so the engine always receives an array there.
        string json = StratumNative.TakeString(StratumNative.FrequenciesSectionsJsonPtr(_handle, (int)order,
            goodnessOfFit ? 1 : 0, parametersCsv, subgroupsCsv,
            JsonSerializer.Serialize(expected), JsonSerializer.Serialize(hidden ?? Array.Empty<string>())));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<AnovaReport>(json!, JsonOpts);
    }

    // ---- Crosstabulations (WPF/QT-03/061) --------------------------------

    /// <summary>The Crosstabulations setup defaults (first sub-group versus last Parameter
    /// level, every cell, Sparse marked, statistics on).</summary>
    public ContingencyDefaults ContingencyDefaults()
    {
        string? json = StratumNative.TakeString(StratumNative.ContingencyDefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new ContingencyDefaults();
        return JsonSerializer.Deserialize<ContingencyDefaults>(json!, JsonOpts) ?? new ContingencyDefaults();
    }

    /// <summary>The Crosstabulations configuration stored under `analysisId`, or null when none is
    /// stored.</summary>
    public ContingencyDefaults? ContingencyConfig(string analysisId)
    {
        string? json = StratumNative.TakeString(StratumNative.ContingencyConfigJsonPtr(_handle, analysisId));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<ContingencyDefaults>(json!, JsonOpts);
    }

    /// <summary>Store the Crosstabulations dialog's settings under `id` (the analysis and chart
    /// share one key).</summary>
    public void SetContingencyConfig(string id, int subGroupIdx, int parameterIdx, bool inclMissing,
        int cells, bool showSparse, bool showStatistics, int frequencyIdx, int layerIdx) =>
        StratumNative.SetContingencyConfig(_handle, id, subGroupIdx, parameterIdx, inclMissing ? 1 : 0,
            cells, showSparse ? 1 : 0, showStatistics ? 1 : 0, frequencyIdx, layerIdx);

    /// <summary>The Crosstabulations table as an all-text report bundle, or null when the engine's
    /// seam carried nothing.</summary>
    public ReportBundle? Contingency(int subGroupIdx, int parameterIdx, bool inclMissing,
        int cells, bool showSparse, bool showStatistics, int frequencyIdx, int layerIdx)
    {
        // inclMissing, showSparse and showStatistics cross as 1 or 0, in the same positions as
        // SetContingencyConfig.
        string? json = StratumNative.TakeString(
            StratumNative.ContingencyJsonPtr(_handle, subGroupIdx, parameterIdx, inclMissing ? 1 : 0,
                cells, showSparse ? 1 : 0, showStatistics ? 1 : 0, frequencyIdx, layerIdx));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<ReportBundle>(json!, JsonOpts);
    }

    // ---- Two-Sample (mean/median comparison, WPF/QT-03/063) -------------

    /// <summary>The Two-Sample setup defaults (d3 axes, confidence 95, test value 0, Show Student
    /// and Show Norm on, every other toggle off, rows still orientation).</summary>
    public TwoSampleDefaults TwoSampleDefaults()
    {
        // The string is declared non-nullable but still checked for empty, so a missing answer
        // gives the defaults.
        string json = StratumNative.TakeString(StratumNative.TwoSampleDefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new TwoSampleDefaults();
        return JsonSerializer.Deserialize<TwoSampleDefaults>(json!, JsonOpts) ?? new TwoSampleDefaults();
    }

    /// <summary>The Two-Sample configuration stored under `analysisId`, or null when none is
    /// stored.</summary>
    public TwoSampleDefaults? TwoSampleConfig(string analysisId)
    {
        string json = StratumNative.TakeString(StratumNative.TwoSampleConfigJsonPtr(_handle, analysisId));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<TwoSampleDefaults>(json!, JsonOpts);
    }

    /// <summary>The sub-group axis candidates for the chosen parameter (the parameter and its
    /// dichotomy parents, excluded).</summary>
    public List<string> TwoSamplePairChoices(int groupIdx, string paramsCsv)
    {
        // An empty answer gives an empty list of choices, not null.
        string json = StratumNative.TakeString(StratumNative.TwoSamplePairChoicesJsonPtr(_handle, groupIdx, paramsCsv));
        if (string.IsNullOrEmpty(json)) return new List<string>();
        return JsonSerializer.Deserialize<List<string>>(json!, JsonOpts) ?? new List<string>();
    }

    /// <summary>The sub-group's levels in the column's order (template present else ascending),
    /// missing included — the D3 tree's column-level rows (WPF/QT-03/063).</summary>
    public List<string> TwoSampleGroupLevels(int groupIdx)
    {
        // Same fallback rule as TwoSamplePairChoices: an empty answer gives an empty list.
        string json = StratumNative.TakeString(StratumNative.TwoSampleGroupLevelsJsonPtr(_handle, groupIdx));
        if (string.IsNullOrEmpty(json)) return new List<string>();
        return JsonSerializer.Deserialize<List<string>>(json!, JsonOpts) ?? new List<string>();
    }

    /// <summary>Store the course-of-action dialog's settings under `id` (the analysis and chart
    /// share one key): the five parameters' Two-Sample settings (the engine's fixed parameter
    /// order with WPF/QT-03/063). Empty confidence text seeds 95; the strings are exact level
    /// names.</summary>
    public void SetTwoSampleConfig(string id,
        string paramsCsv, int groupIdx, string levelI, string levelII,
        int altHyp, int normTest, int varianceMode,
        bool pairData, int pairIdx, bool swapGroups,
        double confidencePercent, double testValue,
        bool showStudent, bool showWilcoxon, bool showVarianceTest, bool showDifference,
        bool showCohenD, bool showHedgesG, bool showTOST,
        double equivalenceLower, double equivalenceUpper,
        bool showCount, bool showMean, bool showMedian, bool showStdDev, bool showSEM, bool showVariance,
        bool showNorm, bool transposed) =>
        StratumNative.TwoSampleSetConfigPtr(_handle, id, paramsCsv, groupIdx, levelI, levelII,
            altHyp, normTest, varianceMode,
            pairData ? 1 : 0, pairIdx, swapGroups ? 1 : 0,
            confidencePercent, testValue,
            showStudent ? 1 : 0, showWilcoxon ? 1 : 0, showVarianceTest ? 1 : 0, showDifference ? 1 : 0,
            showCohenD ? 1 : 0, showHedgesG ? 1 : 0, showTOST ? 1 : 0,
            equivalenceLower, equivalenceUpper,
            showCount ? 1 : 0, showMean ? 1 : 0, showMedian ? 1 : 0, showStdDev ? 1 : 0, showSEM ? 1 : 0, showVariance ? 1 : 0,
            showNorm ? 1 : 0, transposed ? 1 : 0);

    /// <summary>The Two-Sample table (mean or median comparison, 30 rows) as an all-text
    /// <see cref="ReportBundle"/> — Rust's two_sample.rs build_table{,_median}, just rendered.
    /// `paramsCsv` carries up to five parameter columns; `levelI`/`levelII` are exact level names
    /// (empty = none); `groupIdx` is -1 for none. Returns null when the engine's seam carried
    /// nothing.</summary>
    public ReportBundle? TwoSample(string paramsCsv,
        int groupIdx, string levelI, string levelII,
        int altHyp, int normTest, int varianceMode,
        bool pairData, int pairIdx, bool swapGroups,
        double confidencePercent, double testValue,
        bool showStudent, bool showWilcoxon, bool showVarianceTest, bool showDifference,
        bool showCohenD, bool showHedgesG, bool showTOST,
        double equivalenceLower, double equivalenceUpper,
        bool showCount, bool showMean, bool showMedian, bool showStdDev, bool showSEM, bool showVariance,
        bool showNorm, bool transposed,
        IReadOnlyCollection<string>? hidden = null)
    {
        // Despite its name, this is a JSON array of level names, not comma-separated text: for
        // example, hidden {"a","b"} becomes ["a","b"]. Null becomes [].
        string hiddenCsv = JsonSerializer.Serialize(hidden ?? Array.Empty<string>());
        // Every bool crosses the native boundary as 1 or 0, and the argument order must match the
        // native signature exactly. A swapped pair of same-typed int or double arguments would
        // compile silently and send the wrong setting.
        string json = StratumNative.TakeString(StratumNative.TwoSampleJsonPtr(_handle, paramsCsv,
            groupIdx, levelI, levelII,
            altHyp, normTest, varianceMode,
            pairData ? 1 : 0, pairIdx, swapGroups ? 1 : 0,
            confidencePercent, testValue,
            showStudent ? 1 : 0, showWilcoxon ? 1 : 0, showVarianceTest ? 1 : 0, showDifference ? 1 : 0,
            showCohenD ? 1 : 0, showHedgesG ? 1 : 0, showTOST ? 1 : 0,
            equivalenceLower, equivalenceUpper,
            showCount ? 1 : 0, showMean ? 1 : 0, showMedian ? 1 : 0, showStdDev ? 1 : 0, showSEM ? 1 : 0, showVariance ? 1 : 0,
            showNorm ? 1 : 0, transposed ? 1 : 0, hiddenCsv));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<ReportBundle>(json!, JsonOpts);
    }
}
