using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace StratumWin.Native;

/// <summary>
/// Column search, column picker and select-all helpers marshalled to the native core.
/// </summary>
public static class ColumnSearchNative
{
    private const string Dll = "StratumBridge";
    /// <summary>
    /// This must match the calling convention the core's exports use. A mismatch corrupts the stack
    /// on each call.
    /// </summary>
    private const CallingConvention Cc = CallingConvention.Cdecl;

    /// <summary>
    /// Row fields go out in camelCase (name, type, label, level, markers), and replies are read
    /// without regard to case. Properties that are null are left out when writing.
    /// </summary>
    private static readonly JsonSerializerOptions Opts = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>One column's fields as sent to the native filter.</summary>
    public sealed record Row(string Name, string Type, string Label, string Level, List<string> Markers)
    {
        public List<string> Markers { get; set; } = Markers;
    }

    /// <summary>The query's decomposition as returned by the native core.</summary>
    public sealed class Parsed
    {
        public List<string> Types { get; set; }
        public List<string> Levels { get; set; }
        public List<string> Markers { get; set; }
        public string NameFilter { get; set; } = "";
        public bool Negated { get; set; }
    }

    /// <summary>The filter syntax's letters, each bound to the characters that answer to it.</summary>
    public sealed class LetterTable
    {
        public Dictionary<string, string> Types { get; set; } = new();
        public Dictionary<string, string> Levels { get; set; } = new();
        public Dictionary<string, string> Markers { get; set; } = new();
    }

    // ──────────────────── picker decoration

    /// <summary>Marshal a name list to the core and back; the labels on a rejected call.</summary>
    /// <remarks>
    /// The decorated list must be equal in length to the names, so a count that disagrees means the
    /// core rejected the call.
    /// </remarks>
    public static List<string> PickerDisplay(IReadOnlyList<string> names, IReadOnlyList<string> labels)
    {
        List<string> decorated = Names(PickerDisplayNative(Json(names), Json(labels)));
        // When names is empty, an empty reply also has a count of 0, so an empty list comes back
        // rather than the labels.
        return decorated.Count == names.Count ? decorated : [.. labels];
    }

    /// <summary>
    /// Null arguments are sent as empty strings. A null reply yields "".
    /// </summary>
    public static string PickerTooltip(string label, string name) =>
        Take(PickerTooltipNative(label ?? "", name ?? ""));

    /// <summary>
    /// This returns the core's integer unchanged, and the bool is sent as 1 or 0.
    /// </summary>
    public static int PickerSummaryKind(int count, bool showsCount) =>
        PickerSummaryKindNative(count, showsCount ? 1 : 0);

    // ──────────────────── columns search

    /// <summary>Names of the rows that match the query; empty on a rejected call.</summary>
    public static List<string> Filter(
        IReadOnlyList<Row> rows, string query, bool hasLabel, bool hasLevel, bool hasMarkers, bool matchNames) =>
        Names(FilterNative(JsonSerializer.Serialize(rows, Opts), query ?? "", hasLabel ? 1 : 0, hasLevel ? 1 : 0, hasMarkers ? 1 : 0, matchNames ? 1 : 0));

    /// <summary>The query's wildcard forms and the filter that remains once the syntax is gone.</summary>
    /// <returns>The query itself as the name filter when the core rejects the call.</returns>
    public static Parsed Parse(string query)
    {
        // An empty reply throws JsonException, like malformed JSON, so both fall back to the raw
        // query as the name filter.
        try
        {
            return JsonSerializer.Deserialize<Parsed>(Take(ParseNative(query ?? "")), Opts) ?? new Parsed { NameFilter = query ?? "" };
        }
        catch (JsonException)
        {
            return new Parsed { NameFilter = query ?? "" };
        }
    }

    /// <summary>Built once per process.</summary>
    /// <returns>Empty bindings on a malformed read.</returns>
    public static LetterTable Letters()
    {
        // Only the first call reaches the core. Whatever it yields, including the empty fallback,
        // is cached and returned on every later call, so a malformed read is never retried.
        if (_letters is not null)
        {
            return _letters;
        }
        try
        {
            return _letters = JsonSerializer.Deserialize<LetterTable>(Take(LettersNative()), Opts) ?? new LetterTable();
        }
        catch (JsonException)
        {
            // The empty table is cached here as well.
            return _letters = new LetterTable();
        }
    }

    private static LetterTable? _letters;

    // ──────────────────── select-all acceptance

    /// <summary>
    /// The visible columns a select-all adds, given those already chosen and those excluded; a missing
    /// <paramref name="cap"/> is passed as -1.
    /// </summary>
    public static List<string> SelectAllAdditions(
        IReadOnlyList<string> visible, IReadOnlyList<string> chosen, IReadOnlyList<string> excluded, int? cap) =>
        Names(SelectAllNative(Json(visible), Json(chosen), Json(excluded ?? []), cap ?? -1));

    /// <summary>
    /// The columns the picker may offer, given the ones already selected.
    /// </summary>
    public static List<string> Offerable(IReadOnlyList<string> columns, IReadOnlyList<string> selected) =>
        Names(OfferableNative(Json(columns), Json(selected)));

    /// <summary>
    /// These are plain string lists, so they use default options because naming policy does not
    /// affect them.
    /// </summary>
    private static string Json<T>(IReadOnlyList<T> value) => JsonSerializer.Serialize(value);

    /// <summary>A name list read from the core; empty on a null or malformed reply.</summary>
    private static List<string> Names(IntPtr p)
    {
        // A null reply becomes "" in Take, and deserializing "" throws JsonException. The catch
        // therefore covers both null and malformed replies and returns an empty list.
        try
        {
            return JsonSerializer.Deserialize<List<string>>(Take(p), Opts) ?? new List<string>();
        }
        catch (JsonException)
        {
            return new List<string>();
        }
    }

    [DllImport(Dll, EntryPoint = "stratum_column_picker_display_json", CallingConvention = Cc)]
    private static extern IntPtr PickerDisplayNative(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string namesJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string labelsJson);

    [DllImport(Dll, EntryPoint = "stratum_column_picker_tooltip", CallingConvention = Cc)]
    private static extern IntPtr PickerTooltipNative(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string label,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    [DllImport(Dll, EntryPoint = "stratum_column_picker_summary_kind", CallingConvention = Cc)]
    private static extern int PickerSummaryKindNative(int count, int showsCount);

    [DllImport(Dll, EntryPoint = "stratum_column_filter_json", CallingConvention = Cc)]
    private static extern IntPtr FilterNative(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string query,
        int hasLabel,
        int hasLevel,
        int hasMarkers,
        int matchNames);

    [DllImport(Dll, EntryPoint = "stratum_column_filter_parse_json", CallingConvention = Cc)]
    private static extern IntPtr ParseNative([MarshalAs(UnmanagedType.LPUTF8Str)] string query);

    [DllImport(Dll, EntryPoint = "stratum_column_filter_letters_json", CallingConvention = Cc)]
    private static extern IntPtr LettersNative();

    [DllImport(Dll, EntryPoint = "stratum_column_select_all_additions_json", CallingConvention = Cc)]
    private static extern IntPtr SelectAllNative(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string visibleJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string chosenJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string excludedJson,
        int cap);

    [DllImport(Dll, EntryPoint = "stratum_column_offerable_json", CallingConvention = Cc)]
    private static extern IntPtr OfferableNative(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string columnsJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string selectedJson);

    [DllImport(Dll, EntryPoint = "stratum_column_search_contains", CallingConvention = Cc)]
    private static extern int ContainsNative(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string value,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    [DllImport(Dll, EntryPoint = "stratum_column_search_mask", CallingConvention = Cc)]
    private static extern IntPtr MaskNative(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string valuesJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    [DllImport(Dll, EntryPoint = "stratum_string_free", CallingConvention = Cc)]
    private static extern void StringFree(IntPtr p);

    /// <summary>
    /// Every pointer the core returns must pass through here exactly once. The string is copied to
    /// managed memory before the finally block frees the native buffer, so the pointer must not be
    /// used again afterward. A null pointer yields "" and is never freed.
    /// </summary>
    private static string Take(IntPtr p)
    {
        if (p == IntPtr.Zero)
        {
            return "";
        }
        try
        {
            return Marshal.PtrToStringUTF8(p) ?? "";
        }
        finally
        {
            StringFree(p);
        }
    }

    /// <summary>
    /// Containment test done by the native core; null arguments count as empty.
    /// </summary>
    public static bool Contains(string value, string text)
        => ContainsNative(value ?? "", text ?? "") != 0;

    /// <summary>
    /// <see cref="Contains"/> across a whole column in one native call.
    /// </summary>
    public static bool[] Matches(IReadOnlyList<string> values, string text)
    {
        var mask = new bool[values.Count];
        // An empty column returns without crossing into the core.
        if (values.Count == 0)
        {
            return mask;
        }
        // The reply packs one character per value, where '1' is a match. For example, three values
        // and the reply "101" give [true, false, true].
        string packed = Take(MaskNative(JsonSerializer.Serialize(values), text ?? ""));
        // A null reply reads as "", so it also takes this path and is tested one value at a time.
        if (packed.Length != values.Count)
        {
            // The mask's length disagrees; test each value on its own.
            for (int i = 0; i < values.Count; i++)
            {
                // This is one native call per value, which is slower than the mask but does not
                // depend on its length.
                mask[i] = Contains(values[i], text ?? "");
            }
            return mask;
        }
        for (int i = 0; i < packed.Length; i++)
        {
            // Any character other than '1' counts as no match.
            mask[i] = packed[i] == '1';
        }
        return mask;
    }
}
