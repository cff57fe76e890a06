using SkiaSharp;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Charts;

/// <summary>
/// A gallery drawn as one page with no window behind it (thumbnails, exports): the heading, the
/// rows line and the legend strip across the top, then the cells in an equal grid.
/// </summary>
public static class GalleryComposer
{
    /// <summary>The gap around and between the cells of a page.</summary>
    internal const float CellSpacing = 8;

    /// <summary>What a gallery page shows above its cells: the heading and, for a page width,
    /// the card's rows line.</summary>
    public sealed record Chrome(GalleryHeading Heading, Func<float, CardFilterApi.RowsBand> RowsBand);

    /// <summary>The card's page chrome: its title as the heading at
    /// <paramref name="titleFontSize"/>, and its rows line.</summary>
    public static Chrome ReadChrome(Dataset ds, string id, double titleFontSize)
    {
        var title = ds.AnalysisTitle(id);
        if (title.Length == 0) title = ds.AnalysisAutoTitle(id);
        return new Chrome(new GalleryHeading { Text = title, FontSize = titleFontSize },
            w => CardFilterApi.RowsLineBand(ds.Handle, id, w));
    }

    /// <summary>
    /// The PNG of a gallery page <paramref name="w"/> × <paramref name="h"/> on white: the chrome,
    /// the legend, and one cell per key drawn by <paramref name="cell"/> in a square grid.
    /// </summary>
    public static byte[]? Png(int w, int h, Chrome chrome, List<string> keys,
        Func<string, int, int, List<DrawOp>> cell, GalleryLegend? legend)
    {
        using var surface = SKSurface.Create(new SKImageInfo(Math.Max(1, w), Math.Max(1, h)));
        if (surface == null) return null;
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        float top = DrawChrome(canvas, w, chrome.Heading, chrome.RowsBand(w), legend);
        int columns = GalleryGridLayout.SquareColumns(keys.Count);
        DrawCells(canvas, 0, top, w, h - top, keys.Count, columns, GalleryGridLayout.Rows(keys.Count, columns),
            true, (i, cw, ch) => cell(keys[i], (int)cw, (int)ch));
        using var snap = surface.Snapshot();
        using var img = snap.Encode(SKEncodedImageFormat.Png, 90);
        return img?.ToArray();
    }

    /// <summary>Draws the heading, the rows band and the legend strip down from the top of a
    /// page <paramref name="width"/> wide; returns the height they take.</summary>
    internal static float DrawChrome(SKCanvas canvas, float width, GalleryHeading? heading,
        CardFilterApi.RowsBand? band, GalleryLegend? legend)
    {
        float y = heading?.Draw(canvas, width) ?? 0;
        if (band is { Height: > 0 })
        {
            band.Draw(canvas, 0, y);
            y += (float)band.Height;
        }
        if (legend is { IsShown: true })
        {
            var ops = legend.DisplayList(width);
            if (ops.Count > 0)
            {
                canvas.Save();
                canvas.Translate(0, y);
                DisplayListReplayer.Replay(canvas, ops);
                canvas.Restore();
            }
            y += (float)legend.Height(width);
        }
        return y;
    }

    /// <summary>
    /// Draws <paramref name="count"/> cells, <paramref name="columns"/> to a row, into the area
    /// (<paramref name="x"/>, <paramref name="y"/>, <paramref name="w"/>, <paramref name="h"/>):
    /// fitted, the rows share its height; otherwise a row is no taller than a cell is wide. Each
    /// cell draws clipped to its rect; a cell with nothing to draw says so.
    /// </summary>
    internal static void DrawCells(SKCanvas canvas, float x, float y, float w, float h, int count,
        int columns, int rows, bool fit, Func<int, float, float, List<DrawOp>?> ops)
    {
        double rowHeight = GalleryGridLayout.PanelHeight(h, rows, CellSpacing);
        if (!fit) rowHeight = Math.Min(rowHeight, GalleryGridLayout.PanelWidth(w, columns, CellSpacing));
        for (int i = 0; i < count; i++)
        {
            var r = GalleryGridLayout.CellRect(i, columns, rowHeight, x, y, w, CellSpacing);
            if (r.W <= 0 || r.H <= 0) continue;
            canvas.Save();
            canvas.Translate((float)r.X, (float)r.Y);
            canvas.ClipRect(new SKRect(0, 0, (float)r.W, (float)r.H));
            List<DrawOp>? list = null;
            try { list = ops(i, (float)r.W, (float)r.H); }
            catch { /* a failing cell draws as empty, the others still draw */ }
            if (list is { Count: > 0 }) DisplayListReplayer.Replay(canvas, list);
            else DrawNoData(canvas, (float)r.W, (float)r.H);
            canvas.Restore();
        }
    }

    // A page has no control to host the empty-state glyph, so an empty cell is the string alone.
    private static void DrawNoData(SKCanvas canvas, float w, float h)
    {
        using var paint = new SKPaint
        {
            Color = new SKColor(128, 128, 128), IsAntialias = true, TextAlign = SKTextAlign.Center,
            TextSize = (float)StratumTheme.SubheadlineSize, Typeface = StratumTheme.Regular,
        };
        canvas.DrawText(Loc.T("No data"), w / 2, h / 2, paint);
    }
}
