using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>
/// Which files the import pickers offer. The workbook and labelled formats come from
/// the native bridge; the delimited and fixed-width ones are fixed here.
/// </summary>
internal static partial class ImportFileFilter
{
    private const string Dll = "StratumBridge";

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_import_workbook_extensions();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_import_labelled_extensions();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void stratum_string_free(nint ptr);

    private static string? TakeString(nint ptr)
    {
        if (ptr == nint.Zero) return null;
        // The finally frees the native string even if decoding throws.
        try { return Marshal.PtrToStringUTF8(ptr); }
        finally { stratum_string_free(ptr); }
    }

    private static string[]? _workbooks;

    internal static string[] WorkbookExtensions =>
        _workbooks ??= ReadExtensions(stratum_import_workbook_extensions);

    private static string[]? _labelled;

    internal static string[] LabelledExtensions =>
        _labelled ??= ReadExtensions(stratum_import_labelled_extensions);

    private static string[] ReadExtensions(System.Func<nint> export)
    {
        // Any failure, native or JSON, yields no extensions, so the picker still opens with the
        // fixed formats.
        try
        {
            var json = TakeString(export());
            if (string.IsNullOrEmpty(json)) return Array.Empty<string>();
            return JsonSerializer.Deserialize<string[]>(json!) ?? Array.Empty<string>();
        }
        catch { return Array.Empty<string>(); }
    }

    internal static readonly string[] DelimitedExtensions = { "csv", "tsv", "txt" };
    internal static readonly string[] FixedWidthExtensions = { "dat", "prn" };

    /// <summary>
    /// The filter for a dialog that opens any kind of file.
    /// </summary>
    internal static string Value => _value ??= Build(
        DelimitedExtensions.Concat(WorkbookExtensions)
            .Concat(FixedWidthExtensions)
            .Concat(LabelledExtensions));

    private static string? _value;

    /// <summary>
    /// A dialog filter over the given extensions (with or without the dot, any case): one entry
    /// for all of them, then "All files", which is the last entry.
    /// </summary>
    internal static string Build(IEnumerable<string> extensions)
    {
        var patterns = string.Join(";", extensions
            .Select(e => e.Trim().TrimStart('.').ToLowerInvariant())
            .Where(e => e.Length > 0)
            .Distinct()
            .Select(e => "*." + e));
        return Loc.T("Supported files") + $" ({patterns})|{patterns}|" + Loc.T("All files") + " (*.*)|*.*";
    }

    /// <summary>
    /// The position of the last entry in the filter.
    /// </summary>
    internal static int AllFilesIndex(string filter) =>
        Math.Max(1, filter.Split('|').Length / 2);
}
