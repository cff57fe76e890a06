/*
 * Maps export format tokens to a numeric code and a file extension, with one table for data and
 * one for reports.
 */
namespace StratumWin.Model;

// Export format codes and file extensions, one set for data and one for report output.
public static class DataExportFormats
{
    public static readonly string[] DataTokens = { "CSV", "TSV", "Excel", "SPSS", "Stata" };

    /// <summary>
    /// Any token not listed, including "CSV", falls back to code 0 and "csv".
    /// </summary>
    public static (int Code, string Extension) Data(string token) => token switch
    {
        "TSV" => (1, "tsv"),
        "Excel" => (2, "xlsx"),
        "SPSS" => (3, "sav"),
        "Stata" => (4, "dta"),
        _ => (0, "csv"),
    };

    public const int SpreadsheetRowsCode = 6;

    public static readonly string[] ReportTokens =
        { "CSV", "TSV", "Markdown", "HTML", "RTF", "Excel", "PDF" };

    public static (int Code, string Extension) Report(string token)
    {
        // Report Excel uses code 6 rather than the data code 2.
        if (token == "Excel") return (SpreadsheetRowsCode, "xlsx");
        return ReportClipboardPayload.FileFormat(token);
    }
}
