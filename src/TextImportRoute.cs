using System.IO;
using System.Windows;
using StratumWin.Native;

namespace StratumWin;

/// <summary>
/// Opens a file from outside (a drop, another copy, a picker) by its route: a Stratum document
/// directly, labelled and workbook files through their importers, and text directly or through
/// the import wizard. Failures are shown under the caller's title and noted for the licence.
/// </summary>
internal static partial class TextImportRoute
{
    /// <summary>The dataset read from <paramref name="path"/>, or null when nothing was opened.
    /// <paramref name="origin"/> ("drop", "button") names where the file came from.</summary>
    public static Dataset? Import(Window? owner, string path, string origin, string failTitle)
    {
        var name = Path.GetFileNameWithoutExtension(path);
        var unreadable = ImportFormatSupport.UnreadableMessage(path, Loc.T);
        switch (For(path, unreadable is not null, LabelledImporter.Handles, ExcelImporter.IsExcel))
        {
            case ImportRouteKind.Document:
                try { return DatasetIO.Open(path); }
                catch (Exception ex)
                {
                    App.License?.NoteImportAbandoned(origin, "error");
                    ImportProgressWindow.Warn(owner, Loc.T(ex.Message), Loc.T(failTitle));
                    return null;
                }
            case ImportRouteKind.Unreadable:
                App.License?.NoteImportFileUnreadable(Path.GetExtension(path));
                ImportProgressWindow.Warn(owner, unreadable!, Loc.T(failTitle));
                return null;
            case ImportRouteKind.Labelled:
                return ImportProgressWindow.Import(owner, path,
                    progress => LabelledImporter.Import(path, name, progress), "labelled", failTitle);
            case ImportRouteKind.Workbook:
                return ImportProgressWindow.Import(owner, path,
                    progress => ExcelImporter.Import(path, name, progress), "excel", failTitle);
            default:
                return ImportText(owner, path, name, origin, failTitle);
        }
    }

    private static Dataset? ImportText(Window? owner, string path, string name, string origin, string failTitle)
    {
        if (!NeedsWizard(path))
        {
            ImportReviewReason? review = null;
            var ds = ImportProgressWindow.Run(owner, path, progress =>
            {
                try { return Dataset.LoadCsv(path, name, progress); }
                catch
                {
                    // Read on the worker, right after the failing call, while its error is the last one.
                    review = ImportSummary.ReviewForLastError();
                    throw;
                }
            }, out var error);
            if (ds is not null) return ds;
            if (error is null)
            {
                App.License?.NoteImportAbandoned(origin, "cancel");
                return null;
            }
            // A failure the engine cannot review ends here; one it can goes to the wizard.
            if (review is null)
            {
                App.License?.NoteImportAbandoned(origin, "error");
                ImportProgressWindow.Warn(owner, Loc.T(error.Message), Loc.T(failTitle));
                return null;
            }
        }
        var wizard = new ImportWizardWindow(path);
        if (owner is { IsVisible: true }) wizard.Owner = owner;
        if (wizard.ShowDialog() is true && wizard.Result is { } imported) return imported;
        App.License?.NoteImportAbandoned("wizard", "cancel");
        return null;
    }
}
