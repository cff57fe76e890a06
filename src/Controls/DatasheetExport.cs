using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>
/// File ▸ Export of the datasheet: the whole table as delimited text (the engine's text, written with
/// the byte-order mark the format takes) or as a workbook or a statistics file (written by the engine).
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
        if (chosen is "CSV" or "TSV")
        {
            try { ExportEncoding.WriteText(dlg.FileName, ds.ExportDatasheetText(code), extension); }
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
            new LicenseManager.DataShape(ds.RowCount, ds.ColumnCount));
        if (notes.Count > 0)
            MessageBox.Show(owner, string.Join("\n", notes), Loc.T("Export"), MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
