/*
 * Wraps bridge calls for checking find patterns, listing label formula functions, building Export
 * As menus and checking saved window frames. Strings come back as bridge-owned UTF-8 pointers that
 * Take copies and then frees, and JSON arrays among them are parsed into records. The label
 * function list is parsed once and kept in a static field, while Export As entries are fetched and
 * parsed anew on each call. Integer results from the bridge count as true when nonzero.
 */
using System.Runtime.InteropServices;

namespace StratumWin.Native;

/// <summary>A window's outer frame, as saved and checked before it is restored.</summary>
public sealed class WindowFrame
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
}

public static class WindowsParityNative
{
    private const string Dll = "StratumBridge";

    /// <summary>
    /// Null until the first LabelFunctions call stores its parsed list; later calls return that
    /// same list without asking the bridge again.
    /// </summary>
    private static IReadOnlyList<LabelFunction>? _labelFunctions;

    [DllImport(Dll, EntryPoint = "stratum_find_pattern_is_valid", CallingConvention = CallingConvention.Cdecl)]
    private static extern int FindPatternIsValidNative(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string find, int caseSensitive, int useRegex);

    [DllImport(Dll, EntryPoint = "stratum_label_formula_functions_json", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint LabelFormulaFunctionsJsonPtr();

    [DllImport(Dll, EntryPoint = "stratum_export_as_menu_json", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint ExportAsMenuJsonPtr(int kind);

    [DllImport(Dll, EntryPoint = "stratum_export_as_kind_for_mode", CallingConvention = CallingConvention.Cdecl)]
    private static extern int ExportAsKindForModeNative(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modeRaw);

    [DllImport(Dll, EntryPoint = "stratum_window_frame_is_restorable", CallingConvention = CallingConvention.Cdecl)]
    private static extern int WindowFrameIsRestorableNative(
        double x, double y, double w, double h);

    [DllImport(Dll, EntryPoint = "stratum_string_free", CallingConvention = CallingConvention.Cdecl)]
    private static extern void StringFree(nint p);

    /// <summary>
    /// Copies a bridge-owned UTF-8 string, then releases it with stratum_string_free in finally, so
    /// it is freed once even if copying throws; a null pointer gives an empty string and nothing is
    /// freed.
    /// </summary>
    private static string Take(nint p)
    {
        if (p == nint.Zero) return "";
        try { return Marshal.PtrToStringUTF8(p) ?? ""; }
        finally { StringFree(p); }
    }

    /// <summary>
    /// A null find is sent as an empty string, and each flag crosses as 1 or 0.
    /// </summary>
    public static bool FindPatternIsValid(string find, bool caseSensitive, bool useRegex)
        => FindPatternIsValidNative(find ?? "", caseSensitive ? 1 : 0, useRegex ? 1 : 0) != 0;

    // ------------------------------------------------------------
    // Label formula's function list, for the editor's help tip
    // ------------------------------------------------------------

    public sealed record LabelFunction(string Signature, string Snippet, string Summary);

    public static IReadOnlyList<LabelFunction> LabelFunctions()
    {
        if (_labelFunctions != null) return _labelFunctions;
        var json = Take(LabelFormulaFunctionsJsonPtr());
        var raw = System.Text.Json.JsonSerializer.Deserialize<List<System.Text.Json.JsonElement>>(json) ?? new();
        var list = new List<LabelFunction>(raw.Count);
        foreach (var r in raw)
        {
            // GetProperty throws if an element lacks signature, snippet or summary, whereas a JSON
            // null value in one of them becomes an empty string.
            list.Add(new LabelFunction(
                r.GetProperty("signature").GetString() ?? "",
                r.GetProperty("snippet").GetString() ?? "",
                r.GetProperty("summary").GetString() ?? ""));
        }
        _labelFunctions = list;
        return list;
    }

    // ------------------------------------------------------------
    // Export As submenu
    // ------------------------------------------------------------

    public enum ExportAsKind { Datasheet = 0, Report = 1, Chart = 2 }

    // One entry of an Export As submenu: its token, its title, and whether it needs the PDF entitlement.
    public sealed record ExportAsEntry(string Token, string Title, bool NeedsPdfEntitlement);

    public static IReadOnlyList<ExportAsEntry> ExportAsEntries(ExportAsKind kind)
    {
        // The kind crosses as its enum number, for example Chart as 2.
        var json = Take(ExportAsMenuJsonPtr((int)kind));
        var raw = System.Text.Json.JsonSerializer.Deserialize<List<System.Text.Json.JsonElement>>(json) ?? new();
        var list = new List<ExportAsEntry>(raw.Count);
        foreach (var r in raw)
        {
            // Unlike LabelFunctions, a missing token or title falls back to an empty string, and
            // only a kind of exactly needs_pdf_entitlement sets the flag; any other or absent kind
            // leaves it false.
            var entryKind = r.TryGetProperty("kind", out var k) ? k.GetString() : null;
            list.Add(new ExportAsEntry(
                r.TryGetProperty("token", out var t) ? t.GetString() ?? "" : "",
                r.TryGetProperty("title", out var ti) ? ti.GetString() ?? "" : "",
                entryKind == "needs_pdf_entitlement"));
        }
        return list;
    }

    /// <summary>
    /// The bridge's integer is cast straight to the enum, so 0, 1 and 2 map to Datasheet, Report
    /// and Chart, and any other value becomes an unnamed ExportAsKind.
    /// </summary>
    public static ExportAsKind ExportAsKindForMode(string modeRaw)
        => (ExportAsKind)ExportAsKindForModeNative(modeRaw);

    // ------------------------------------------------------------
    // Window-frame validation
    // ------------------------------------------------------------

    public static bool WindowFrameIsRestorable(double x, double y, double w, double h)
        => WindowFrameIsRestorableNative(x, y, w, h) != 0;
}
