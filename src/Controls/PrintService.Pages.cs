using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace StratumWin.Controls;

public static partial class PrintService
{
    /// <summary>Show the print dialog in the given orientation, then print the pages
    /// <paramref name="render"/> makes for the sheet's imageable size. Returns true if the job
    /// was sent; false if cancelled or nothing to print.</summary>
    public static bool PrintPages(string jobName, bool landscape,
                                  Func<Size, IReadOnlyList<ImageSource>> render)
    {
        var pd = new System.Windows.Controls.PrintDialog();
        pd.PrintTicket.PageOrientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
        if (pd.ShowDialog() != true) return false;
        var sheet = new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
        var area = ImageableArea(pd, sheet);
        var pages = render(area.Size);
        if (pages.Count == 0) return false;
        pd.PrintDocument(new ImagePaginator(pages, sheet, area), jobName);
        return true;
    }

    private sealed partial class ImagePaginator
    {
        /// <summary>One sheet: its image fitted whole into the imageable area, centred across
        /// and set at the top.</summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            var image = _pages[pageNumber];
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                double fit = Math.Min(_area.Width / image.Width, _area.Height / image.Height);
                double w = image.Width * fit, h = image.Height * fit;
                dc.DrawImage(image, new Rect(_area.X + (_area.Width - w) / 2, _area.Y, w, h));
            }
            return new DocumentPage(visual, _size, new Rect(_size), _area);
        }
    }
}
