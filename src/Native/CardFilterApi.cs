/*
 * Wraps the native bridge library's card filter, rows line, report pane and chooser entry points
 * for managed callers, each call taking a dataset handle. Most calls get back a native UTF-8 JSON
 * string that Take copies and frees, and Read then decodes into a state object, falling back to a
 * default instance on empty or malformed text. Integer results from setter calls become bools by
 * comparing with zero. The rows band and corner calls pass a shared measuring delegate into the
 * native layout and get back draw operations, which RowsBand replays onto a Skia canvas.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using SkiaSharp;
using StratumWin.Panels;

namespace StratumWin.Native;

public static class CardFilterApi
{
    private const string Dll = "StratumBridge";
    private const CallingConvention Cc = CallingConvention.Cdecl;

    /// <summary>The Commands taxonomy — text memberships beside Slots, no enums.
    /// Pinned foreign: filterThisCard, copyToAllCards.</summary>
    public const string FilterThisCard = "filterThisCard";
    public const string CopyToAllCards = "copyToAllCards";

    /// <summary>
    /// Case-insensitive reading lets JSON property names match the C# property names whatever their
    /// casing.
    /// </summary>
    private static readonly JsonSerializerOptions Opts = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Held in a static field so the delegate stays reachable for the process's lifetime and the
    /// function pointer marshalled to native layout code is not garbage collected between calls.
    /// </summary>
    private static readonly DisplayListReplayer.MeasureDelegate _measure = DisplayListReplayer.Measure;

    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_string_free")]
    private static extern void StringFree(IntPtr ptr);

    /// <summary>
    /// Turns a native string pointer into a managed string and gives the buffer back to the
    /// library. A null pointer yields an empty string and nothing is freed. Otherwise the finally
    /// block frees the buffer even if conversion throws.
    /// </summary>
    private static string Take(IntPtr p)
    {
        if (p == IntPtr.Zero) return "";
        try { return Marshal.PtrToStringUTF8(p) ?? ""; }
        finally { StringFree(p); }
    }

    /// <summary>
    /// Decoding never hands back null: empty text, a JsonException or a null result all produce a
    /// freshly constructed T with its default values.
    /// </summary>
    private static T Read<T>(string json) where T : new()
    {
        if (json.Length == 0) return new T();
        try { return JsonSerializer.Deserialize<T>(json, Opts) ?? new T(); }
        catch (JsonException) { return new T(); }
    }

    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_card_filter_panel_json")]
    private static extern IntPtr PanelJson(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card);

    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_card_filter_set")]
    private static extern int FilterSet(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_card_filter_commands_json")]
    private static extern IntPtr CommandsJson(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card);

    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_card_filter_command")]
    private static extern int Command(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string command);

    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_card_rows_json")]
    private static extern IntPtr RowsJson(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card);

    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_card_set_shows_filter_line")]
    private static extern void SetShowsFilterLineNative(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card, int shows);

    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_card_table")]
    private static extern IntPtr CardTableNative(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card);

    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_card_table_key")]
    private static extern long CardTableKeyNative(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card);

    /// <summary>One card's Report pane state; the WPF host paints nothing of its own.</summary>
    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_report_pane_json")]
    private static extern IntPtr ReportPaneJson(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card);

    /// <summary>The order the card presents the given report tables in, as JSON.</summary>
    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_report_tables_present")]
    private static extern IntPtr ReportTablesPresent(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string tablesJson);

    /// <summary>Set one preference of the card's Report pane.</summary>
    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_report_pane_set")]
    private static extern int ReportPaneSet(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string field,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

    /// <summary>The card's whole rows band, measured at the given width and text size.</summary>
    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_card_rows_band")]
    private static extern IntPtr RowsBandNative(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        double width, double fontSize, int leading,
        DisplayListReplayer.MeasureDelegate measure);
    /// <summary>The corner row: the measure delegate hands each part and gets its width back,
    /// so the layout counts current metrics.</summary>
    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_card_rows_corner")]
    private static extern IntPtr RowsCornerNative(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        double width, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>The card's effective text size: the card override else the preference.</summary>
    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_report_text_size")]
    private static extern double ReportTextSizeNative(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card, double preference);

    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_chooser_rows_value")]
    private static extern IntPtr ChooserRowsValueNative(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string askedJson);
    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_chooser_rows_draft")]
    private static extern IntPtr ChooserRowsDraftNative(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string mode,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string askedJson);
    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_chooser_rows_taken")]
    private static extern IntPtr ChooserRowsTakenNative(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string askedJson);

    [DllImport(Dll, CallingConvention = Cc, EntryPoint = "stratum_ask_take_table_rows")]
    private static extern int TakeTableRowsNative(IntPtr ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsJson);

    public static CardFilterPanelState Panel(IntPtr ds, string card) =>
        Read<CardFilterPanelState>(Take(PanelJson(ds, card)));

    /// <summary>
    /// The payload is an anonymous object serialized with default options, so its keys are enabled,
    /// compound, action and filters exactly as written. The native result counts as success when it
    /// is nonzero.
    /// </summary>
    public static bool SetFilter(IntPtr ds, string card, bool enabled, string compound, string action,
        IReadOnlyList<OrganizePanel.OrgFilter> filters) =>
        FilterSet(ds, card, JsonSerializer.Serialize(new { enabled, compound, action, filters })) != 0;

    public static IReadOnlyList<CardFilterCommandRow> Commands(IntPtr ds, string card)
    {
        // An empty card name short-circuits to an empty list without calling native code. A null
        // native pointer becomes empty text, which the deserializer rejects with a JsonException,
        // and the catch below also maps that to an empty list.
        if (card.Length == 0) return Array.Empty<CardFilterCommandRow>();
        try
        {
            return JsonSerializer.Deserialize<List<CardFilterCommandRow>>(Take(CommandsJson(ds, card)), Opts)
                   ?? new List<CardFilterCommandRow>();
        }
        catch (JsonException)
        {
            return Array.Empty<CardFilterCommandRow>();
        }
    }

    /// <summary>
    /// The &amp;&amp; short-circuit means an empty card name returns false without reaching native
    /// code.
    /// </summary>
    public static bool Run(IntPtr ds, string card, string command) =>
        card.Length > 0 && Command(ds, card, command) != 0;

    public static CardRows Rows(IntPtr ds, string card) =>
        card.Length == 0 ? new CardRows() : Read<CardRows>(Take(RowsJson(ds, card)));

    public static RowsBand RowsLineCorner(IntPtr ds, string card, double width)
    {
        // An empty card name or a zero or negative width yields an empty band with zero height and
        // no ops, so Draw does nothing.
        if (card.Length == 0 || width <= 0) return new RowsBand();
        return Read<RowsBand>(Take(RowsCornerNative(ds, card, width, _measure)));
    }

    public static RowsBand RowsLineBand(IntPtr ds, string card, double width, double fontSize = 0, bool leading = false)
    {
        if (card.Length == 0 || width <= 0) return new RowsBand();
        // The bool leading crosses the boundary as 1 or 0, and fontSize goes through unchanged,
        // including its default of 0.
        return Read<RowsBand>(Take(RowsBandNative(ds, card, width, fontSize, leading ? 1 : 0, _measure)));
    }

    public static void SetShowsFilterLine(IntPtr ds, string card, bool shows) =>
        SetShowsFilterLineNative(ds, card, shows ? 1 : 0);

    /// <summary>
    /// The returned pointer is passed straight through without Take, so no string free is applied
    /// here.
    /// </summary>
    public static IntPtr CardTable(IntPtr ds, string card) =>
        card.Length == 0 ? IntPtr.Zero : CardTableNative(ds, card);

    public static long CardTableKey(IntPtr ds, string card) =>
        card.Length == 0 ? 0L : CardTableKeyNative(ds, card);

    /// <summary>
    /// With no card, the caller's preference comes back unchanged and native code is never asked.
    /// </summary>
    public static double ReportTextSize(IntPtr ds, string card, double preference) =>
        card.Length == 0 ? preference : ReportTextSizeNative(ds, card, preference);

    /// <summary>
    /// These three chooser calls have no empty-input guard and return the raw native text, or an
    /// empty string when the pointer is null.
    /// </summary>
    public static string ChooserRowsValue(IntPtr ds, string askedJson) =>
        Take(ChooserRowsValueNative(ds, askedJson));

    public static string ChooserRowsDraft(IntPtr ds, string mode, string askedJson) =>
        Take(ChooserRowsDraftNative(ds, mode, askedJson));

    public static string ChooserRowsTaken(IntPtr ds, string askedJson) =>
        Take(ChooserRowsTakenNative(ds, askedJson));

    /// <summary>
    /// The order the card presents its freshly built report tables in: entry i is the given
    /// position of the table that goes to slot i. Null when there is no card or no usable answer.
    /// Each given table first takes the card's column labels, headers and notes from the answer.
    /// </summary>
    public static IReadOnlyList<int>? PresentReportTables(IntPtr ds, string card,
        IReadOnlyList<(string Key, ReportTable Table)> tables)
    {
        // Each table is materialized and sent with its key, using camelCase names. The answer's
        // lists are matched to the given tables by index.
        if (card.Length == 0) return null;
        var json = JsonSerializer.Serialize(
            tables.Select(t => new { key = t.Key, table = t.Table.Materialize() }), WriteOpts);
        var answer = Read<TablesAnswer>(Take(ReportTablesPresent(ds, card, json)));
        // Labels and headers apply only when both lists have an entry at this index, and notes
        // replace the table's footnotes. These changes stay on the given tables even when the
        // order below is rejected.
        for (var i = 0; i < tables.Count; i++)
        {
            if (i < answer.labels.Count && i < answer.headers.Count) Relabel(tables[i].Table, answer.labels[i], answer.headers[i]);
            if (i < answer.notes.Count) tables[i].Table.Footnotes = answer.notes[i];
        }
        var order = answer.order;
        // The order is accepted only if it has one entry per table and every entry is a valid
        // position. For example, with three tables, [2,0,1] puts the table given third into slot
        // 0. A two-entry answer, or one containing 3, yields null.
        return order.Count == tables.Count && order.All(i => i >= 0 && i < tables.Count) ? order : null;
    }

    private static readonly JsonSerializerOptions WriteOpts = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    public static bool TakeTableRows(IntPtr ds, string rowsJson) =>
        rowsJson.Length > 0 && TakeTableRowsNative(ds, rowsJson) != 0;

    /// <summary>
    /// The current Report pane state decoded — fresh per call. Null when the card has no
    /// memory.
    /// </summary>
    public static ReportPaneState? ReportPane(IntPtr ds, string card)
    {
        // An empty card name or an empty native answer gives null. Malformed JSON instead yields a
        // default ReportPaneState, because Read never returns null.
        if (card.Length == 0) return null;
        var json = Take(ReportPaneJson(ds, card));
        return json.Length == 0 ? null : Read<ReportPaneState>(json);
    }

    private static void Relabel(ReportTable table, List<string> labels, List<string> headers)
    {
        // A label or header list whose length differs from the column count is ignored as a whole,
        // leaving every column untouched.
        if (labels.Count != table.Columns.Count || headers.Count != table.Columns.Count) return;
        for (var i = 0; i < table.Columns.Count; i++)
        {
            var column = table.Columns[i];
            // The engine's own label survives repeated relabelling. For a column with Label "Sum"
            // and no EngineLabel, the answer "Total" sets Label "Total" and EngineLabel "Sum". A
            // later answer of "Sum" restores Label "Sum" and clears EngineLabel to null.
            var engine = column.EngineLabel ?? column.Label;
            column.Label = labels[i];
            column.EngineLabel = labels[i] == engine ? null : engine;
            // Every data column in the geometry facts that shares this column's key gets a single
            // header text, replacing any it had.
            foreach (var datum in table.GeometryFacts.DataColumns.Where(d => d.Key == column.Key))
                datum.HeaderTexts = new List<string> { headers[i] };
        }
    }

    /// <summary>
    /// No empty-card guard here. The value defaults to an empty string for fields set without one.
    /// </summary>
    public static bool SetReportPane(IntPtr ds, string card, string field, string value = "") =>
        ReportPaneSet(ds, card, field, value) != 0;

    public sealed class RowsBand
    {
        public double Height { get; set; }

        public List<DrawOp> Ops { get; set; } = new();

        /// <summary>
        /// Drawing is translated to (x, y) between Save and Restore, so the offset does not leak
        /// into later drawing on the same canvas. The note call runs only when something was
        /// replayed.
        /// </summary>
        public void Draw(SKCanvas canvas, float x, float y)
        {
            if (Ops.Count == 0) return;
            canvas.Save();
            canvas.Translate(x, y);
            DisplayListReplayer.Replay(canvas, Ops);
            canvas.Restore();
            DisplayListReplayer.NoteRowsLineSaid();
        }
    }

    /// <summary>
    /// Each list defaults to empty, so a field missing from the answer leaves the index checks in
    /// PresentReportTables simply skipping that step.
    /// </summary>
    private sealed class TablesAnswer
    {
        public List<int> order { get; set; } = new();

        public List<List<string>> notes { get; set; } = new();

        public List<List<string>> labels { get; set; } = new();

        public List<List<string>> headers { get; set; } = new();
    }
}
