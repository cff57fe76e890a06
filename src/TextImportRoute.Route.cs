using System.IO;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin;

/// <summary>Which way a file is opened, decided from the file before any importer runs.</summary>
internal static partial class TextImportRoute
{
    /// <summary>
    /// A Stratum document by its extension first; then a file the engine called unreadable; then
    /// labelled, workbook, and everything else as text.
    /// </summary>
    internal static ImportRouteKind For(string path, bool unreadable,
        Func<string, bool> isLabelled, Func<string, bool> isExcel)
    {
        var route = ExternalFileRouting.For(path, isLabelled, isExcel);
        if (route == ExternalFileRoute.Document) return ImportRouteKind.Document;
        if (unreadable) return ImportRouteKind.Unreadable;
        return route switch
        {
            ExternalFileRoute.Labelled => ImportRouteKind.Labelled,
            ExternalFileRoute.Excel => ImportRouteKind.Workbook,
            _ => ImportRouteKind.Text,
        };
    }

    /// <summary>
    /// A fixed-width text file goes through the wizard, where its column breaks are placed; other
    /// text opens directly and reaches the wizard only when the engine asks for a review.
    /// </summary>
    internal static bool NeedsWizard(string path) =>
        ImportFileFilter.FixedWidthExtensions.Contains(Path.GetExtension(path).TrimStart('.'),
            StringComparer.OrdinalIgnoreCase);
}
