using System.IO;
using Microsoft.Win32;
using StratumWin.Model;

namespace StratumWin.Native;

/// <summary>
/// Dataset file I/O: opens <c>.stratum</c> documents, statistics-package files, Excel workbooks
/// and delimited text, and provides the file-dialog filters.
/// </summary>
public static class DatasetIO
{
    /// <summary>File extension of saved workflows.</summary>
    public const string WorkflowExtension = ".stratumflow";

    public static string StratumFilter => Loc.T("Stratum documents") + " (*.stratum)|*.stratum";
    public static string WorkflowFilter => Loc.T("Stratum workflows") + " (*.stratumflow)|*.stratumflow";
    public static string OpenDialogTitle => Loc.T("Open a Stratum dataset");

    /// <summary>Filter string of a dialog that opens a Stratum document or any importable file.</summary>
    public static string LoadableFilter => StratumFilter + "|" + ImportFilter;

    /// <summary>Filter string of the import file dialog.</summary>
    public static string ImportFilter => ImportFileFilter.Value;

    /// <summary>Import-dialog factory; the filter index is derived from the given filter string.</summary>
    public static OpenFileDialog ImportDialog(string filter, string title) => new OpenFileDialog
    {
        Filter = filter,
        FilterIndex = ImportFileFilter.AllFilesIndex(filter),
        Title = title,
    };

    /// <param name="progress">Optional row-progress reporting; null = no progress.</param>
    public static Dataset Open(string path, ImportProgress? progress = null)
    {
        // The route is decided from the path alone, using the importers' own recognisers, before
        // the file is opened.
        ExternalFileRoute route = ExternalFileRouting.For(path, LabelledImporter.Handles, ExcelImporter.IsExcel);
        // The file name without its extension becomes the frame name, so "sales.csv" gives
        // "sales".
        var frame = Path.GetFileNameWithoutExtension(path);
        // Anything not recognised as a document, labelled file or workbook is read as delimited
        // text.
        var ds = route switch
        {
            ExternalFileRoute.Document => StratumFile.Load(path),
            ExternalFileRoute.Labelled => LabelledImporter.Import(path, frame, progress),
            ExternalFileRoute.Excel => ExcelImporter.Import(path, frame, progress),
            _ => Dataset.LoadCsv(path, frame, progress),
        };
        // Only native documents go on the recent-files list; imported formats are never added.
        if (route == ExternalFileRoute.Document) RecentFiles.Add(path);
        return ds;
    }
}
