using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>
/// File ▸ Export of the datasheet: the whole table as delimited text (written here, quoted only where
/// a field would be ambiguous, with the byte-order mark the format takes) or as a workbook or a
/// statistics file (written by the engine).
/// </summary>
internal static class DatasheetExport
{
    /// <summary>Asks where to save <paramref name="ds"/> — in <paramref name="presetToken"/>'s format
    /// when Export As named one, else in the format picked in the dialog — and writes it.</summary>
    public static void Run(Window owner, Dataset ds, string? presetToken)
    {
        var tokens = presetToken is { } t && DataExportFormats.DataTokens.Contains(t) ? new[] { t } : DataExportFormats.DataTokens;
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title = Loc.T("Export"),
            Filter = string.Join("|", tokens.Select(token =>
            {
                var ext = DataExportFormats.Data(token).Extension;
                return $"{Loc.T(token)} (*.{ext})|*.{ext}";
            })),
            FileName = ds.ExportFileNameWithSuffix(""),
            DefaultExt = DataExportFormats.Data(tokens[0]).Extension,
        };
        if (dlg.ShowDialog(owner) != true) return;
        var chosen = tokens[Math.Clamp(dlg.FilterIndex - 1, 0, tokens.Length - 1)];
        var (code, extension) = DataExportFormats.Data(chosen);
        string? error = null;
        List<string> notes = new();
        if (Delimiter(chosen) is char delimiter)
        {
            try { ExportEncoding.WriteText(dlg.FileName, Text(ds, delimiter), extension); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { error = ex.Message; }
        }
        else
        {
            var (ok, message, written) = ds.ExportDatasheetFile(code, dlg.FileName);
            if (!ok) error = message;
            else notes = written;
        }
        if (error != null)
        {
            MessageBox.Show(owner, Loc.T("Could not export") + "\n\n" + error, Loc.T("Export"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        LicenseManager.Shared?.NoteOutputProduced(LicenseManager.UnlockReason.Export, "." + extension,
            new LicenseManager.DataShape((int)Math.Min(ds.RowCount, int.MaxValue), ds.ColumnCount));
        if (notes.Count > 0)
            MessageBox.Show(owner, string.Join("\n", notes), Loc.T("Export"), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>The field separator of a delimited format token; null for the other formats.</summary>
    internal static char? Delimiter(string token) => token switch
    {
        "CSV" => ',',
        "TSV" => '\t',
        _ => null,
    };

    /// <summary>The table as delimited text: the column names, then every row's raw values.</summary>
    private static string Text(Dataset ds, char delimiter)
        => Delimited(ds.ColumnNames, Enumerable.Range(0, (int)Math.Min(ds.RowCount, int.MaxValue))
            .Select(r => (IReadOnlyList<string>)Enumerable.Range(0, ds.ColumnCount).Select(c => ds.RawCell(r, c)).ToList()), delimiter);

    /// <summary>A header line and one line per row, each ended by CRLF, fields joined by
    /// <paramref name="delimiter"/> and quoted only where a field would be ambiguous.</summary>
    internal static string Delimited(IReadOnlyList<string> header, IEnumerable<IReadOnlyList<string>> rows, char delimiter)
    {
        var sb = new StringBuilder();
        void Line(IEnumerable<string> fields)
        {
            sb.AppendJoin(delimiter, fields.Select(DelimitedText.CsvEscape));
            sb.Append("\r\n");
        }
        Line(header);
        foreach (var row in rows) Line(row);
        return sb.ToString();
    }
}
