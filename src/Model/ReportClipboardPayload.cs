using System;

namespace StratumWin.Model;

/// <summary>The pure core of report copying: the format vocabulary and
/// the population of the clipboard's flavour slots, isolated from the
/// clipboard shim that writes the slots.</summary>
/// <remarks>Flavour rule: TSV/Markdown raw text is NOT HTML. RTF fills its
/// own slot when its generator yields text.</remarks>
public static class ReportClipboardPayload
{
    /// <summary>The format vocabulary's identity codes.</summary>
    public const int FormatCsv = 0;
    /// <summary>
    /// These codes are passed to the exporter as format identities, so their values must stay in
    /// step with it.
    /// </summary>
    public const int FormatTsv = 1;
    public const int FormatMarkdown = 2;
    public const int FormatHtml = 3;
    /// <summary>
    /// Plain has no name in Code or FileFormat, so it cannot be chosen by name.
    /// </summary>
    public const int FormatPlain = 4;

    /// <summary>Further identities of the same vocabulary, named so no
    /// caller re-declares the table.</summary>
    public const int FormatRtf = 5;
    /// <summary>
    /// Like Plain, this code has no name in Code or FileFormat.
    /// </summary>
    public const int FormatSpreadsheetRows = 6;

    /// <summary>The clipboard's format name to its identity code; unknown
    /// names are CSV.</summary>
    public static int Code(string formatName) => formatName switch
    {
        "TSV" => FormatTsv,
        "Markdown" => FormatMarkdown,
        "HTML" => FormatHtml,
        "RTF" => FormatRtf,
        _ => FormatCsv,
    };

    /// <summary>The per-format save mapping: the format's code and file
    /// extension; unknown names save as CSV.</summary>
    public static (int Format, string Extension) FileFormat(string formatName) => formatName switch
    {
        "TSV" => (FormatTsv, "tsv"),
        "Markdown" => (FormatMarkdown, "md"),
        "HTML" => (FormatHtml, "html"),
        "RTF" => (FormatRtf, "rtf"),
        _ => (FormatCsv, "csv"),
    };

    /// <summary>Populates the HTML and plain-text slots from a
    /// format-addressable text generator.</summary>
    public static (string? Html, string Plain) Build(Func<int, string> exporter) =>
        (Safe(exporter, FormatHtml), Safe(exporter, FormatPlain));

    /// <summary>Invokes the exporter for one format alone; the text fills
    /// the HTML slot only when that format is HTML.</summary>
    public static (string? Html, string Text) BuildAs(Func<int, string> exporter, int format)
    {
        // A throwing or null-returning exporter yields an empty string here, not an exception.
        var text = Safe(exporter, format);
        // TSV, Markdown and the other text formats never fill the HTML slot.
        return (format == FormatHtml ? text : null, text);
    }

    /// <summary>An RTF payload travels in its own slot and is never copied
    /// into the HTML slot. Symmetric with the HTML branch's
    /// <c>null</c> when this format is not HTML.</summary>
    public static string? RtfSlot(int format, string text) =>
        format == FormatRtf && text.Length > 0 ? text : null;

    /// <summary>
    /// Catches everything, so one failing format leaves the other slots filled.
    /// </summary>
    private static string Safe(Func<int, string> exporter, int format)
    {
        // A null result is treated the same as a failure and becomes an empty string.
        try { return exporter(format) ?? string.Empty; } catch { return string.Empty; /* degrade this one format, keep the others */ }
    }
}
