/*
 * Tests the chart helpers that need no window. GalleryGridLayout's grid arithmetic is checked
 * first. DisplayListGeometry reads a draw list (save and restore around translations, the clip
 * taken as the plot, rowsLine rectangles) for strip hits and tooltip placement. LineBreaking's
 * wrap is driven by a character-count width. DisplayListReplayer and EmptyStateCanvas paint onto
 * in-memory SkiaSharp surfaces that are checked pixel by pixel, and Op builds DrawOp records
 * carrying only the fields each case uses.
 */
using SkiaSharp;
using StratumWin.Charts;
using StratumWin.Native;
using Xunit;

namespace StratumWin.Tests;

public class ChartsTests
{
    private static DrawOp Op(string op, double[] rect = null, double? x = null, double? y = null, double[] color = null) =>
        new() { Op = op, Rect = rect, X = x, Y = y, Color = color };

    [Fact]
    public void GalleryGridGeometry()
    {
        // 7 cells in 3 columns need ceil(7/3) = 3 rows, and zero cells with zero columns still
        // gives one row.
        Assert.Equal(3, GalleryGridLayout.Rows(7, 3));
        Assert.Equal(1, GalleryGridLayout.Rows(0, 0));
        // 600 tall, 3 rows, gap 12: (576 - 24) / 3; a cramped canvas clamps at zero.
        Assert.Equal(184, GalleryGridLayout.PanelHeight(600, 3, 12));
        Assert.Equal(0, GalleryGridLayout.PanelWidth(20, 4, 12));
        // Cell 4 of a 3-column grid is the second cell of the second row.
        var r = GalleryGridLayout.CellRect(4, 3, 100, 10, 20, 320, 8);
        Assert.Equal((122.0, 136.0, 96.0, 100.0), r);
        // Seven cells get 3 columns, and a very large count is capped at MaxColumns.
        Assert.Equal(3, GalleryGridLayout.SquareColumns(7));
        Assert.Equal(GalleryGridLayout.MaxColumns, GalleryGridLayout.SquareColumns(500));
        // An infinite height gives back the last argument, 320, while a finite 1000 yields a
        // derived 498.
        Assert.Equal(320, GalleryGridLayout.ScreenRowHeight(double.PositiveInfinity, 2, 0, 0, 4, 320));
        Assert.Equal(498, GalleryGridLayout.ScreenRowHeight(1000, 2, 0, 0, 4, 320));
        Assert.False(GalleryGridLayout.FitsInOnePicture(12, 6, 400, 2000, 12));
    }

    [Fact]
    public void RowsLineAndPlotComeFromTheDrawList()
    {
        var ops = new List<DrawOp>
        {
            Op("save"), Op("translate", x: 30, y: 5), Op("clip", [10, 10, 200, 100]), Op("restore"),
            Op("rowsLine", [0, 300, 120, 14]), Op("rowsLine", [0, 0, 1, 1]),
        };
        // The first rowsLine in the list is the one taken; the later one is ignored.
        Assert.Equal((0.0, 300.0, 120.0, 14.0), DisplayListGeometry.RowsLine(ops));
        // The plot is the clip moved by the translation in force at it, (10+30, 10+5), with the
        // clip's size unchanged.
        Assert.Equal((40.0, 15.0, 200.0, 100.0), DisplayListGeometry.Plot(ops));
        Assert.Equal((100.0, 40.0), DisplayListGeometry.PlotSpan(ops));
        // A list with no rowsLine gives null.
        Assert.Null(DisplayListGeometry.RowsLine([Op("fillRect", [0, 0, 5, 5])]));
        // Past a restore the translation no longer applies; past a rotation no plot is read.
        Assert.Equal((10.0, 10.0, 5.0, 5.0),
            DisplayListGeometry.Plot([Op("save"), Op("translate", x: 30), Op("restore"), Op("clip", [10, 10, 5, 5])]));
        Assert.Null(DisplayListGeometry.Plot([Op("rotate"), Op("clip", [10, 10, 5, 5])]));
    }

    [Fact]
    public void StripHitsFollowThePlot()
    {
        var ops = new List<DrawOp> { Op("clip", [50, 20, 200, 150]) };
        // With the plot spanning x 50 to 250, the point (100, 100) inside it reads as a column
        // strip, (20, 100) to its left as a row strip, and x 301 past the 300-wide view as none.
        Assert.Equal(DisplayListGeometry.Strip.Column, DisplayListGeometry.StripAt(ops, 300, 200, 100, 100));
        Assert.Equal(DisplayListGeometry.Strip.Row, DisplayListGeometry.StripAt(ops, 300, 200, 20, 100));
        Assert.Equal(DisplayListGeometry.Strip.None, DisplayListGeometry.StripAt(ops, 300, 200, 301, 100));
        // An empty list gives None, unlike the list with no clip below.
        Assert.Equal(DisplayListGeometry.Strip.None, DisplayListGeometry.StripAt([], 300, 200, 10, 10));
        // Without a plot the whole display is one column.
        Assert.Equal(DisplayListGeometry.Strip.Column,
            DisplayListGeometry.StripAt([Op("fillRect", [0, 0, 1, 1])], 300, 200, 5, 5));
    }

    [Fact]
    public void TooltipTurnsAtTheEdges()
    {
        // An 80x40 tooltip at (100, 50) in a 400x300 view sits 12 right of and below the point:
        // (112, 62).
        Assert.Equal((112.0, 62.0), DisplayListGeometry.TooltipOrigin(80, 40, 100, 50, 400, 300));
        // Near the edges of a 190x140 view it flips to the other side: 100-12-80 = 8 across and
        // 100-12-40 = 48 down.
        Assert.Equal((8.0, 48.0), DisplayListGeometry.TooltipOrigin(80, 40, 100, 100, 190, 140));
        // When it fits on neither side it is clamped to the view's origin.
        Assert.Equal((0.0, 0.0), DisplayListGeometry.TooltipOrigin(80, 40, 10, 10, 50, 30));
        Assert.False(DisplayListGeometry.TooltipFits(80, 40, 50, 300));
    }

    [Fact]
    public void LinesWrapAtSpacesAndCutLongWords()
    {
        // Width counts characters, so each limit below is a character count.
        Func<string, float> width = s => s.Length;
        // "one two" is 7 characters, within 8, and adding " three" would exceed it.
        Assert.Equal(new List<string> { "one two", "three" }, LineBreaking.Wrap("one two three", width, 8));
        // A word longer than 4 is cut into 4-character pieces, and the blank line between
        // paragraphs stays as an empty entry.
        Assert.Equal(new List<string> { "abcd", "efgh", "ij", "", "k" }, LineBreaking.Wrap("abcdefghij\n\nk", width, 4));
        Assert.Empty(LineBreaking.Wrap("", width, 4));
    }

    [Fact]
    public void ReplayedOpsLandAtTheScaledLogicalPlaces()
    {
        var ops = new List<DrawOp>
        {
            Op("fillRect", [0, 0, 50, 50], color: [1, 1, 1, 1]),
            Op("save"), Op("translate", x: 10, y: 10), Op("clip", [0, 0, 10, 10]),
            Op("fillRect", [0, 0, 50, 50], color: [1, 0, 0, 1]),
            Op("restore"),
            Op("fillRect", [30, 30, 5, 5], color: [0, 0, 1, 1]),
            Op("rowsLine", [0, 0, 50, 50]),
        };
        using var surface = SKSurface.Create(new SKImageInfo(100, 100));
        surface.Canvas.Clear(SKColors.Transparent);
        // A view twice as dense as its logical size scales the canvas before the replay.
        surface.Canvas.Scale(2);
        // RowsLinesSaid is a static counter, so it is compared with its value before the replay;
        // the single rowsLine op raises it by one.
        int said = DisplayListReplayer.RowsLinesSaid;
        DisplayListReplayer.Replay(surface.Canvas, ops);
        Assert.Equal(said + 1, DisplayListReplayer.RowsLinesSaid);
        using var image = surface.Snapshot();
        using var pixels = SKBitmap.FromImage(image);
        // Red is clipped to logical 10 to 20, which is device 20 to 40 at scale 2. Device 45 lies
        // outside that clip and keeps the first white fill. The blue square, drawn after the
        // restore drops the translation, lands at device 60 to 70.
        Assert.Equal(SKColors.Red, pixels.GetPixel(25, 25));
        Assert.Equal(SKColors.White, pixels.GetPixel(45, 45));
        Assert.Equal(SKColors.Blue, pixels.GetPixel(65, 65));
    }

    [Fact]
    public void EmptyStateGlyph_FillsUnderItsCurveDownToTheGroundBar()
    {
        using var surface = SKSurface.Create(new SKImageInfo(100, 100));
        surface.Canvas.Clear(SKColors.Transparent);
        // The glyph is drawn at (0, 0) with size 100 on a 100-pixel surface, so percentages of the
        // glyph map directly to pixels.
        EmptyStateCanvas.DrawGlyph(surface.Canvas, 0, 0, 100);
        using var image = surface.Snapshot();
        using var pixels = SKBitmap.FromImage(image);
        // 80% across and 20% up lies under the curve and above the ground bar at 12%.
        Assert.Equal(SKColor.Parse("#A8A8A3"), pixels.GetPixel(80, 80));
    }
}
