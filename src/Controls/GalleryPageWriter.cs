using System.IO;

namespace StratumWin.Controls;

/// <summary>
/// Names and writes the per-page image set for the pages the gallery rasterises one at a time.
/// Kept apart from the window so the export path is testable without standing one up.
/// </summary>
public static class GalleryPageWriter
{
    public sealed class Result
    {
        /// <param name="failedPages">1-based page numbers that produced no image.</param>
        public Result(int written, IReadOnlyList<int> failedPages)
        {
            Written = written;
            FailedPages = failedPages;
        }

        public int Written { get; }

        /// <summary>The 1-based page numbers whose encode produced no bytes.</summary>
        public IReadOnlyList<int> FailedPages { get; }

        public bool AllWritten => FailedPages.Count == 0;

        /// <summary>Formatted page-number list for the warning, e.g. <c>12, 14, 20</c>.</summary>
        public string FailedPageList => string.Join(", ", FailedPages);
    }

    /// <summary>File name for one page of <c>pageCount</c>.</summary>
    public static string PageFileName(string stem, int pageNumber, int pageCount, string ext)
        => StratumWin.Native.ExportNamingNative.PageFileName(stem, pageNumber, pageCount, ext);

    /// <summary>The stem to use, renumbered if any of <paramref name="existingNames"/> would collide.</summary>
    public static string AvailableStem(string stem, int pageCount, string ext, IEnumerable<string> existingNames)
        => StratumWin.Native.ExportNamingNative.AvailableStem(stem, pageCount, ext, existingNames);

    /// <summary>The stem to use, renumbered if any file in <paramref name="dir"/> would collide.</summary>
    public static string AvailableStem(string dir, string stem, int pageCount, string ext)
        => StratumWin.Native.ExportNamingNative.AvailableStem(dir, stem, pageCount, ext);

    /// <summary>Writes every page that produces bytes and reports how many were written and which
    /// pages produced none.</summary>
    public static Result Write(
        int pageCount,
        string dir,
        string stem,
        string ext,
        Func<int, byte[]?> encode,
        Action<string, byte[]> write)
    {
        // The stem is settled once before the loop so every page of one export shares it and none
        // overwrites an existing file.
        stem = AvailableStem(dir, stem, pageCount, ext);

        var failed = new List<int>();
        var written = 0;
        // Pages are encoded 0-based but named and reported 1-based, so encode(0) writes page 1 of
        // pageCount.
        for (var page = 0; page < pageCount; page++)
        {
            byte[]? data = encode(page);
            // A null or empty result counts as a failure and writes no file, so Written plus
            // FailedPages.Count always equals pageCount.
            if (data is not { Length: > 0 }) { failed.Add(page + 1); continue; }
            // pageCount is passed so the native naming can size the page number to the whole set.
            write(Path.Combine(dir, PageFileName(stem, page + 1, pageCount, ext)), data);
            written++;
        }
        return new Result(written, failed);
    }

    /// <summary>The warning to show when not every page was written, or null when all were.</summary>
    /// <param name="translate">Lookup for the caller's localization layer.</param>
    public static string? WarningFor(Result result, int pageCount, Func<string, object[], string> translate)
        => result.AllWritten
            ? null
            : result.Written == 0
                ? translate("None of the {0} pages could be created.", [pageCount])
                : translate("Saved {0} of {1} pages. Page numbers {2} could not be created and are missing from the sequence.",
                            [result.Written, pageCount, result.FailedPageList]);
}
