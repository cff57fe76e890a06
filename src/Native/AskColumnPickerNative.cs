using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>
/// The ask box's column picker (lat-008b), consulting the engine's own questions instead of
/// asking them again. A reading or a snapshot must say the same thing twice; so while a person
/// writes the `#` mention of an ask, the picker is offered the ask's measurements and its
/// readings. One picker and their words never drift apart.
/// </summary>
public static class AskColumnPickerNative
{
    private const string Dll = "StratumBridge";
    private const CallingConvention Cc = CallingConvention.Cdecl;

    /// <summary>
    /// Case-insensitive names let the engine's camelCase keys bind to these PascalCase properties.
    /// </summary>
    private static readonly JsonSerializerOptions Opts = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    // One row offered by the picker. `kind` is column, block, or reading; the rest are the words a
    // person reads, and the string spliced when the row is taken.
    public sealed class Entry
    {
        /// <summary>
        /// Defaults to column when the engine's JSON leaves the kind out.
        /// </summary>
        public string Kind { get; set; } = "column";

        // True for the measurement's whole-list block, by any toggle.
        public bool IsBlock => Kind == "block";

        public string Title { get; set; } = "";

        public string Detail { get; set; } = "";

        public List<string> Columns { get; set; } = new();

        /// <summary>
        /// The exact string spliced into the box when this row is taken, which may differ from the
        /// title shown.
        /// </summary>
        public string Insertion { get; set; } = "";
    }

    // A reading or a drawing already in the box, the stack strip's first group.
    public sealed class Chip
    {
        public string Words { get; set; } = "";

        public Entry Entry { get; set; } = new();
    }

    public sealed class ReadingResult
    {
        public List<Chip> Chips { get; set; } = new();

        /// <summary>
        /// How many readings were left out of the chips, so the strip can show a remainder count.
        /// </summary>
        public int More { get; set; }
    }

    public sealed class MentionResult
    {
        /// <summary>
        /// Start and End are caret positions in the text passed to Mention, so they only hold while
        /// that text is unchanged.
        /// </summary>
        public int Start { get; set; }

        public int End { get; set; }

        public string Query { get; set; } = "";
    }

    [DllImport(Dll, CallingConvention = Cc)]
    private static extern nint stratum_ask_column_list_json(nint handle,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string query);

    [DllImport(Dll, CallingConvention = Cc)]
    private static extern nint stratum_ask_column_reading_json(nint handle,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text, int hidesNames,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string answerer);

    [DllImport(Dll, CallingConvention = Cc)]
    private static extern nint stratum_ask_column_mention_json(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text, int cursor);

    [DllImport(Dll, CallingConvention = Cc)]
    private static extern nint stratum_ask_column_insert_json(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        int start, int end,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string entryJson);

    [DllImport(Dll, CallingConvention = Cc)]
    private static extern nint stratum_ask_column_open_mention_json(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text, int cursor);

    /// <summary>
    /// Every string the engine returns must be released here rather than by the .NET allocator.
    /// </summary>
    [DllImport(Dll, CallingConvention = Cc)]
    private static extern void stratum_string_free(nint p);

    /// <summary>
    /// Copies the native string and then always hands the pointer back to the engine to free, even
    /// when copying throws; a zero pointer means the engine returned nothing, and nothing is freed.
    /// </summary>
    private static string? Take(nint p)
    {
        if (p == nint.Zero) return null;
        try { return Marshal.PtrToStringUTF8(p); }
        finally { stratum_string_free(p); }
    }

    /// <summary>
    /// Any failure, whether a null pointer or malformed JSON, comes back as null, so callers choose
    /// their own empty fallback rather than catching.
    /// </summary>
    private static T? Decode<T>(nint p) where T : class
    {
        var json = Take(p);
        if (json is null) return null;
        try { return JsonSerializer.Deserialize<T>(json, Opts); }
        catch (JsonException) { return null; }
    }

    /// <summary>What the picker is offered: the measurements, then the readings.</summary>
    public static List<Entry> List(nint table, string query)
        => Decode<List<Entry>>(stratum_ask_column_list_json(table, query ?? "")) ?? new();

    /// <summary>The ask box's first group: its readings and drawings, each a pill and its words.</summary>
    public static ReadingResult Reading(nint table, string text, bool hidesNames, string? answerer)
        => Decode<ReadingResult>(stratum_ask_column_reading_json(
               table, text ?? "", hidesNames ? 1 : 0, answerer ?? "")) ?? new();

    /// <summary>The `#` mention under the caret, or null.</summary>
    public static MentionResult? Mention(string text, int cursor)
        => Decode<MentionResult>(stratum_ask_column_mention_json(text ?? "", cursor));

    /// <summary>Begins a `#` mention at a caret not already in one.</summary>
    public static (string Text, int Cursor) OpenMention(string text, int cursor)
    {
        var r = Decode<EditResult>(stratum_ask_column_open_mention_json(text ?? "", cursor));
        // When the engine gives no edit, the text and caret come back unchanged, so a failed call
        // never moves the caret.
        return r is null ? (text ?? "", cursor) : (r.Text, r.Cursor);
    }

    // A text edit and where the caret then stands.
    private sealed class EditResult
    {
        /// <summary>
        /// Cursor indexes into Text, the edited string, not the text that was sent.
        /// </summary>
        public string Text { get; set; } = "";
        public int Cursor { get; set; }
    }
}
