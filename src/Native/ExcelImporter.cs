using System;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;

namespace StratumWin.Native;

/// <summary>Imports XLSX workbooks in managed .NET (DocumentFormat.OpenXml).</summary>
public static class ExcelImporter
{
    /// <summary>True if the extension of <paramref name="path"/> is one of the workbook extensions (case-insensitive).</summary>
    public static bool IsExcel(string path)
    {
        // GetExtension keeps the dot, so it is trimmed to match bare extensions such as "xlsx"; a
        // path with no extension yields "" and matches nothing.
        var ext = Path.GetExtension(path).TrimStart('.');
        return ImportFileFilter.WorkbookExtensions.Contains(ext, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Imports the workbook's first worksheet as the dataset <paramref name="name"/>: its cell text goes through a temporary file into the engine's sheet loader, which takes the last part of the progress.</summary>
    public static Dataset Import(string path, string name, ImportProgress? progress = null)
    {
        var cells = Path.GetTempFileName();
        try
        {
            long rows;
            using (var doc = OpenShared(path))
            using (var writer = new StreamWriter(cells, false, new UTF8Encoding(false)))
                rows = ExcelSheetCells.WriteFirstSheet(doc, writer, progress);
            progress?.Token.ThrowIfCancellationRequested();
            progress?.SetSpan(ExcelSheetCells.WriteShare, 1);
            return Dataset.LoadSheetCells(cells, name, rows, progress);
        }
        finally { File.Delete(cells); }
    }

    /// <summary>Opens a workbook with shared read, write and delete access, so a file another program holds open can still be read. An IOException becomes a message the user can act on.</summary>
    private static SpreadsheetDocument OpenShared(string xlsxPath)
    {
        try
        {
            // The read-only stream with full sharing lets a workbook already open elsewhere be
            // read; a narrower share mode would fail on files another program has open.
            var stream = new FileStream(xlsxPath, FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete);
            // False opens the package read-only, matching the read-only stream above.
            return SpreadsheetDocument.Open(stream, false);
        }
        catch (IOException)
        {
            // Only IOException is translated; other failures, such as a malformed package,
            // propagate unchanged.
            throw new InvalidOperationException(Loc.Fill(
                "“%@” could not be opened. Check that the file is still there, is not open in another program, and that you have permission to read it.",
                Path.GetFileName(xlsxPath)));
        }
    }
}
