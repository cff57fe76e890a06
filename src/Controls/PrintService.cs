using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using StratumWin.Licensing;
using StratumWin.Model;
using SkiaSharp;

namespace StratumWin.Controls;

/// <summary>
/// Native Windows print dialog with one image page per sheet — landscape when the content is
/// wider than tall.
/// </summary>
public static partial class PrintService
{
    /// <summary>Returns true if the job was sent; false if cancelled or nothing to print.</summary>
    public static bool PrintPages(string jobName, IReadOnlyList<ImageSource> pages)
        => pages.Count > 0 && PrintPages(jobName, pages[0].Width > pages[0].Height,
               _ => pages);

    /// <summary>Physically-imageable area of the sheet in WPF units (96/in), falling back to
    /// the whole sheet.</summary>
    private static Rect ImageableArea(System.Windows.Controls.PrintDialog pd, Size sheet)
    {
        try
        {
            // The query uses the current print ticket, so the result follows the chosen paper and
            // orientation.
            var area = pd.PrintQueue.GetPrintCapabilities(pd.PrintTicket).PageImageableArea;
            if (area is not null && area.ExtentWidth > 0 && area.ExtentHeight > 0)
                return new Rect(area.OriginWidth, area.OriginHeight, area.ExtentWidth, area.ExtentHeight);
        }
        catch (Exception)
        {
            // PageImageableArea can throw depending on the driver; use the whole sheet.
        }
        return new Rect(sheet);
    }

    /// <summary>Stacks pre-rendered image pages with no scaling and no tiling of its own —
    /// each source is exactly one output page.</summary>
    private sealed partial class ImagePaginator : DocumentPaginator
    {
        private readonly IReadOnlyList<ImageSource> _pages;
        private Size _size;
        private readonly Rect _area;
        public ImagePaginator(IReadOnlyList<ImageSource> pages, Size size, Rect area)
        { _pages = pages; _size = size; _area = area; }

        /// <summary>
        /// Every page is already rendered, so the count is final from the start.
        /// </summary>
        public override bool IsPageCountValid => true;
        public override int PageCount => _pages.Count;
        /// <summary>
        /// The setter lets the print system change the page size after construction.
        /// </summary>
        public override Size PageSize { get => _size; set => _size = value; }
        public override IDocumentPaginatorSource? Source => null;
    }
}
