/*
 * Wraps a native document handle and exposes its tables, save state and workflow operations to
 * managed code. Each member passes _handle to a native entry point. String results come back as
 * pointers that TakeString turns into managed strings, and JSON results are parsed into records
 * such as DocumentTabs, DeleteQuestion or WorkflowScriptResult. A document starts either from one
 * existing Dataset through Of or from a file through Load, and every later call relies on the
 * handle that start produced. Tab lists are read again from the native side on each access.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using StratumWin.Controls;
using static StratumWin.Native.StratumNative;

namespace StratumWin.Native;

public sealed partial class Document : IDisposable
{
    /// <summary>
    /// Library name shared by every DllImport below; all of them use the Cdecl calling convention.
    /// </summary>
    const string Dll = "StratumBridge";

    /// <summary>
    /// Managed Dataset objects by table key, matched without regard to case. Of is the only shown
    /// writer.
    /// </summary>
    readonly Dictionary<string, Dataset> _tables = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Timestamped lists of operation names for workflow runs.
    /// </summary>
    internal List<(DateTime At, IReadOnlyList<string> Ops)> WorkflowLog { get; } = new();
    /// <summary>
    /// Native document pointer, passed as the first argument to most native calls.
    /// </summary>
    IntPtr _handle;

    Document(IntPtr handle) => _handle = handle;

    [DllImport(Dll, EntryPoint = "stratum_document_new", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentNew(IntPtr table);

    [DllImport(Dll, EntryPoint = "stratum_document_load", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentLoad([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    [DllImport(Dll, EntryPoint = "stratum_document_free", CallingConvention = CallingConvention.Cdecl)]
    static extern void DocumentFree(IntPtr doc);

    [DllImport(Dll, EntryPoint = "stratum_document_save", CallingConvention = CallingConvention.Cdecl)]
    static extern int DocumentSave(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    [DllImport(Dll, EntryPoint = "stratum_document_has_unsaved_changes", CallingConvention = CallingConvention.Cdecl)]
    static extern int DocumentHasUnsavedChanges(IntPtr doc);

    [DllImport(Dll, EntryPoint = "stratum_document_tables_json", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentTablesJson(IntPtr doc);

    [DllImport(Dll, EntryPoint = "stratum_document_table_handle", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentTableHandle(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    [DllImport(Dll, EntryPoint = "stratum_dataset_table_key", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DatasetTableKey(IntPtr table);

    [DllImport(Dll, EntryPoint = "stratum_document_set_current", CallingConvention = CallingConvention.Cdecl)]
    static extern int DocumentSetCurrent(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    [DllImport(Dll, EntryPoint = "stratum_document_card_table", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentCardTable(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string cardId);

    [DllImport(Dll, EntryPoint = "stratum_document_alias_groups_json", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentAliasGroupsJson(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    [DllImport(Dll, EntryPoint = "stratum_document_about_json", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentAboutJson(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    [DllImport(Dll, EntryPoint = "stratum_document_rename_table", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentRenameTable(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string key, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    [DllImport(Dll, EntryPoint = "stratum_document_move_table", CallingConvention = CallingConvention.Cdecl)]
    static extern int DocumentMoveTable(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string key, int index);

    [DllImport(Dll, EntryPoint = "stratum_document_delete_question_json", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentDeleteQuestionJson(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    [DllImport(Dll, EntryPoint = "stratum_document_delete_table", CallingConvention = CallingConvention.Cdecl)]
    static extern int DocumentDeleteTable(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    [DllImport(Dll, EntryPoint = "stratum_document_detach_table", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentDetachTable(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    [DllImport(Dll, EntryPoint = "stratum_document_rebuild_question_json", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentRebuildQuestionJson(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    [DllImport(Dll, EntryPoint = "stratum_document_rebuild_table", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentRebuildTable(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string key, int useCurrentFilter);

    [DllImport(Dll, EntryPoint = "stratum_document_add_derived", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentAddDerived(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string sourceKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string kind, [MarshalAs(UnmanagedType.LPUTF8Str)] string json, IntPtr right);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_text", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentWorkflowText(IntPtr doc);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_set_text", CallingConvention = CallingConvention.Cdecl)]
    static extern void DocumentWorkflowSetText(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_is_recording", CallingConvention = CallingConvention.Cdecl)]
    static extern int DocumentWorkflowIsRecording(IntPtr doc);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_record", CallingConvention = CallingConvention.Cdecl)]
    static extern void DocumentWorkflowRecord(IntPtr doc, int on);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_tables_changed", CallingConvention = CallingConvention.Cdecl)]
    static extern void DocumentWorkflowTablesChanged(IntPtr doc);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_new", CallingConvention = CallingConvention.Cdecl)]
    static extern void DocumentWorkflowNew(IntPtr doc);

    [DllImport(Dll, EntryPoint = "stratum_document_last_runs", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentLastRuns(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string table);

    [DllImport(Dll, EntryPoint = "stratum_document_prepare_rerun", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentPrepareRerun(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string table, [MarshalAs(UnmanagedType.LPUTF8Str)] string workflow);

    [DllImport(Dll, EntryPoint = "stratum_dataset_montage_stale_run", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DatasetMontageStaleRun(IntPtr dataset, [MarshalAs(UnmanagedType.LPUTF8Str)] string card);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_start_example", CallingConvention = CallingConvention.Cdecl)]
    static extern void DocumentWorkflowStartExample(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string script);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_open", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentWorkflowOpen(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_file", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentWorkflowFile(IntPtr doc, IntPtr table);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_note_saved", CallingConvention = CallingConvention.Cdecl)]
    static extern void DocumentWorkflowNoteSaved(IntPtr doc, [MarshalAs(UnmanagedType.LPUTF8Str)] string path, [MarshalAs(UnmanagedType.LPUTF8Str)] string script);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_path", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentWorkflowPath(IntPtr doc);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_is_edited", CallingConvention = CallingConvention.Cdecl)]
    static extern int DocumentWorkflowIsEdited(IntPtr doc);

    [DllImport(Dll, EntryPoint = "stratum_document_workflow_needs_saving", CallingConvention = CallingConvention.Cdecl)]
    static extern int DocumentWorkflowNeedsSaving(IntPtr doc);

    public static Document Of(Dataset table)
    {
        // The native side builds the document around the table's own handle; a zero pointer means
        // it refused, and LastError supplies the message.
        IntPtr handle = DocumentNew(table.Handle);
        if (handle == IntPtr.Zero) throw new InvalidOperationException(LastError() ?? "unknown error");
        Document document = new(handle);
        // Registers the table under its key and points its Owner back at this document, so the
        // document and the table can find each other.
        document._tables[table.TableKey] = table;
        table.Owner = document;
        return document;
    }

    public static Document Load(string path)
    {
        // Unlike Of, this registers no Dataset in _tables.
        IntPtr handle = DocumentLoad(path);
        if (handle == IntPtr.Zero) throw new InvalidOperationException(LastError() ?? "unknown error");
        return new Document(handle);
    }

    // Every table, in display order.
    public DocumentTabs Tabs => DocumentTabs.Parse(TakeString(DocumentTablesJson(_handle)));

    /// <summary>
    /// Keys for which Table yields nothing are dropped by OfType, so the count can be lower than
    /// Tabs.Tables.
    /// </summary>
    public IEnumerable<Dataset> AllTables() => Tabs.Tables.Select(t => Table(t.Key)).OfType<Dataset>();

    /// <summary>
    /// Throws when the current key does not resolve to a table.
    /// </summary>
    public Dataset Current => Table(Tabs.Current) ?? throw new InvalidOperationException("a document holds at least one table");

    public static string KeyOf(Dataset table) => table.TableKey;

    /// <summary>
    /// A null key string from the native side becomes "".
    /// </summary>
    internal static string TableKeyOf(IntPtr table) => TakeString(DatasetTableKey(table)) ?? "";

    /// <summary>
    /// Nonzero from the native call means the current table changed.
    /// </summary>
    public bool SetCurrent(string key) => DocumentSetCurrent(_handle, key) != 0;

    /// <summary>
    /// Gives "" when the native side returns no table key for the card.
    /// </summary>
    public string TableOfCard(string cardId) => TakeString(DocumentCardTable(_handle, cardId)) ?? "";

    public IReadOnlyList<AliasGroup> AliasGroups(string key) =>
        AliasGroup.ParseList(TakeString(DocumentAliasGroupsJson(_handle, key)));

    public IReadOnlyList<string> About(string key)
    {
        // An empty string, malformed JSON or a null deserialization result all yield an empty list
        // rather than an error.
        string json = TakeString(DocumentAboutJson(_handle, key));
        try { return string.IsNullOrEmpty(json) ? [] : JsonSerializer.Deserialize<List<string>>(json) ?? []; }
        catch (JsonException) { return []; }
    }

    public bool HasUnsavedChanges => DocumentHasUnsavedChanges(_handle) != 0;

    public void Save(string path)
    {
        // The native save reports failure as 0; the error text then comes from LastError.
        if (DocumentSave(_handle, path) == 0) throw new InvalidOperationException(LastError() ?? "unknown error");
    }

    // Applied to every table of the document.
    public void SetWindowFrame(double x, double y, double w, double h)
    {
        // Tabs is fetched once here, then each key is resolved; keys that resolve to null are
        // skipped.
        foreach (DocumentTab t in Tabs.Tables)
            Table(t.Key)?.SetWindowFrame(x, y, w, h);
    }

    /// <summary>
    /// The native result pointer is read as a string, which the string overload of OpResult turns
    /// into the success flag and error text.
    /// </summary>
    public (bool Ok, string? Error) Rename(string key, string name) => OpResult(DocumentRenameTable(_handle, key, name));

    /// <summary>
    /// Nonzero means the table was moved to the given index.
    /// </summary>
    public bool Move(string key, int index) => DocumentMoveTable(_handle, key, index) != 0;

    // The delete question this document would put, gathered before consent.
    public DeleteQuestion DeleteQuestionFor(string key) =>
        DeleteQuestion.Parse(TakeString(DocumentDeleteQuestionJson(_handle, key)));

    /// <summary>
    /// Nonzero means the table was deleted; callers can use DeleteQuestionFor first to get the
    /// question to ask.
    /// </summary>
    public bool Delete(string key) => DocumentDeleteTable(_handle, key) != 0;

    // The question a rebuild would put, asked before the rebuild runs.
    public RebuildQuestion RebuildQuestionFor(string key) =>
        RebuildQuestion.Parse(TakeString(DocumentRebuildQuestionJson(_handle, key)));

    #region Workflows

    /// <summary>
    /// Matches JSON property names regardless of case when reading workflow script and save
    /// results.
    /// </summary>
    static readonly JsonSerializerOptions WorkflowJson = new() { PropertyNameCaseInsensitive = true };

    // The active workflow's edited text.
    public string WorkflowText
    {
        // A null text from the native side is returned as "".
        get => TakeString(DocumentWorkflowText(_handle)) ?? "";
        set => DocumentWorkflowSetText(_handle, value);
    }

    public bool IsRecordingWorkflow => DocumentWorkflowIsRecording(_handle) != 0;

    /// <summary>
    /// The native call takes 1 for on and 0 for off.
    /// </summary>
    public void RecordWorkflow(bool on) => DocumentWorkflowRecord(_handle, on ? 1 : 0);

    public void WorkflowTablesChanged() => DocumentWorkflowTablesChanged(_handle);

    static List<WorkflowRunResult.File> RebuildFiles(string? json)
    {
        // Empty input or malformed JSON gives an empty list. Parsing uses Dataset.JsonOpts, not
        // WorkflowJson.
        if (string.IsNullOrEmpty(json)) return [];
        try { return JsonSerializer.Deserialize<WorkflowRunResult>(json, Dataset.JsonOpts)?.Files ?? []; }
        catch (JsonException) { return []; }
    }

    #endregion

    /// <summary>
    /// Both a null and an empty path come back as null, so callers test for null only.
    /// </summary>
    public string? WorkflowPath => TakeString(DocumentWorkflowPath(_handle)) is { Length: > 0 } p ? p : null;
    public bool IsWorkflowEdited => DocumentWorkflowIsEdited(_handle) != 0;
    public bool WorkflowNeedsSaving => DocumentWorkflowNeedsSaving(_handle) != 0;

    public void NewWorkflow() => DocumentWorkflowNew(_handle);

    public void StartExampleWorkflow(string script) => DocumentWorkflowStartExample(_handle, script);

    /// <summary>
    /// Falls back to "[]", so callers always receive JSON array text.
    /// </summary>
    public string LastRunsJson(string tableKey) => TakeString(DocumentLastRuns(_handle, tableKey)) ?? "[]";

    public int RunSwaps => DocumentRunSwaps(_handle);

    // Each run's legacy answers do not outlive the run that used them.
    public Dictionary<string, List<string>> TakeRunAnswers()
    {
        // Any exception while parsing, not only JsonException, gives an empty dictionary.
        string json = TakeString(DocumentTakeRunAnswers(_handle));
        if (string.IsNullOrEmpty(json)) return [];
        try { return JsonSerializer.Deserialize<Dictionary<string, List<string>>>(json) ?? []; }
        catch { return []; }
    }

    public (bool Ok, string Error) PrepareRerun(string tableKey, string workflowId)
    {
        // An empty result gives a fixed failure message.
        string json = TakeString(DocumentPrepareRerun(_handle, tableKey, workflowId));
        if (string.IsNullOrEmpty(json)) return (false, "Rerun failed.");
        try
        {
            var r = JsonSerializer.Deserialize<WorkflowScriptResult>(json, WorkflowJson) ?? new();
            // On failure the message rendered by BridgeError through Loc.T is preferred; r.Error
            // is used only when that rendering yields null.
            return (r.Ok, r.Ok ? "" : BridgeError.RenderOpMessage(json, Loc.T) ?? r.Error);
        }
        catch { return (false, "Rerun failed."); }
    }

    public static WorkflowLastRunRow? MontageStaleRun(Dataset table, string cardId)
    {
        // Static because it asks the table's own handle, not a document; empty or unparsable
        // output gives null.
        string json = TakeString(DatasetMontageStaleRun(table.Handle, cardId));
        if (string.IsNullOrEmpty(json)) return null;
        try { return JsonSerializer.Deserialize<WorkflowLastRunRow>(json, WorkflowLastRunRow.Json); }
        catch { return null; }
    }

    public (bool Ok, string Error) OpenWorkflow(string path)
    {
        // Same result handling as PrepareRerun: an empty reply or a parse failure gives a fixed
        // message, and otherwise a rendered message is preferred over r.Error.
        string json = TakeString(DocumentWorkflowOpen(_handle, path));
        if (string.IsNullOrEmpty(json)) return (false, "Open Workflow failed.");
        try
        {
            var r = JsonSerializer.Deserialize<WorkflowScriptResult>(json, WorkflowJson) ?? new();
            return (r.Ok, r.Ok ? "" : BridgeError.RenderOpMessage(json, Loc.T) ?? r.Error);
        }
        catch { return (false, "Open Workflow failed."); }
    }

    public (bool Ok, string Error, List<string> Notes) SaveWorkflow(string path, Dataset table)
    {
        // The native side builds the workflow file contents for this table; the managed side
        // writes them to disk.
        string json = TakeString(DocumentWorkflowFile(_handle, table.Handle));
        if (string.IsNullOrEmpty(json)) return (false, "Save Workflow failed.", []);
        try
        {
            var r = JsonSerializer.Deserialize<WorkflowSaveResult>(json, WorkflowJson) ?? new();
            // A failed build stops before anything is written.
            if (!r.Ok) return (false, BridgeError.RenderOpMessage(json, Loc.T) ?? r.Error, []);

            // r.File holds base64 bytes; a bad encoding throws and lands in the catch as the
            // generic failure. WriteExportFile returns an error string, or null on success.
            if (Dataset.WriteExportFile(path, Convert.FromBase64String(r.File)) is { } err)
                return (false, err, []);
            // The native document is told the path and script only after the write has succeeded,
            // so a failed write leaves that record untouched.
            DocumentWorkflowNoteSaved(_handle, path, r.Script);
            // Notes rendered from the same reply are returned alongside success.
            return (true, "", BridgeError.RenderNotes(json, Loc.T));
        }
        catch { return (false, "Save Workflow failed.", []); }
    }

    /// <summary>
    /// Forwards to the key overload using the tab's Key.
    /// </summary>
    Dataset Table(DocumentTab t) => Table(t.Key);
    /// <summary>
    /// Reads the native pointer as a string, then defers to the string overload.
    /// </summary>
    static (bool Ok, string? Error) OpResult(IntPtr ptr) => OpResult(TakeString(ptr));
}
