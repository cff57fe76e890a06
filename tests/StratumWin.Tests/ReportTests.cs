using StratumWin.Controls;
using StratumWin.Native;
using Xunit;

namespace StratumWin.Tests;

/// <summary>The report rules under the view and the exports: which columns a report shows and
/// in what order, where its notes go, and how its pages divide.</summary>
public class ReportTests
{
    private static string Q(string section, string key) => ReportColumnKey.Qualified(section, key);

    private static ReportTable Table() => new()
    {
        SectionKey = "S",
        Columns = { new() { Key = "a" }, new() { Key = "b" }, new() { Key = "c" } },
        CellTexts = { new() { "1", "2", "3" }, new() { "4", "5" } },
        RawValues = { new() { 1, 2, 3 }, new() { 4, 5 } },
        ColumnHeaderRows = { new() { "A", "B", "C" } },
        GeometryFacts = new() { DataColumns = { new() { Key = "a" }, new() { Key = "b" }, new() { Key = "c" } } },
    };

    [Fact]
    public void Export_ProjectsEveryColumnListThroughTheSectionsHiddenSetAndOrder()
    {
        // Only this section's keys count: "a" is hidden in another section, "b" in this one;
        // the saved order puts "c" first and the unmentioned columns follow in table order.
        var shown = ReportColumnKey.ForExport(Table(), new HashSet<string> { Q("T", "a"), Q("S", "b") }, new[] { Q("S", "c") });

        Assert.Equal(new[] { "c", "a" }, shown.Columns.Select(c => c.Key));
        Assert.Equal(new[] { new[] { "3", "1" }, new[] { "", "4" } }, shown.CellTexts.Select(r => r.ToArray()));
        Assert.Equal(new double?[] { null, 4 }, shown.RawValues[1]);
        Assert.Equal(new[] { "C", "A" }, shown.ColumnHeaderRows[0]);
        Assert.Equal(new[] { "c", "a" }, shown.GeometryFacts.DataColumns.Select(d => d.Key));

        // A section never loses every column.
        var all = ReportColumnKey.ForExport(Table(), new HashSet<string> { Q("S", "a"), Q("S", "b"), Q("S", "c") }, new string[0]);
        Assert.Equal(new[] { "a", "b", "c" }, all.Columns.Select(c => c.Key));
    }

    [Fact]
    public void ColumnDrag_MovesAmongVisibleColumnsAndKeepsHiddenOnesInPlace()
    {
        var all = new[] { "a", "h", "b", "c" };
        var visible = new[] { "a", "b", "c" };

        Assert.Equal(new[] { "c", "a", "h", "b" }, ReportColumnKey.Moving(all, visible, "c", 0));
        Assert.Equal(new[] { "h", "b", "c", "a" }, ReportColumnKey.Moving(all, visible, "a", 3));
        // Dropping on either edge of its own place moves nothing.
        Assert.Equal(all, ReportColumnKey.Moving(all, visible, "b", 1));
        Assert.Equal(all, ReportColumnKey.Moving(all, visible, "b", 2));
    }

    [Fact]
    public void Footnotes_WrapAtTheTableWidthAndStackBelowIt()
    {
        var block = ReportFootnoteLayout.Measure(new[] { "aa bb cc", "dddddd", " " }, 5f, 12f, s => s.Length);

        Assert.Equal(new[] { "aa bb", "cc" }, block.Notes[0]);
        // A word wider than the line is cut, and a blank note keeps one empty line.
        Assert.Equal(new[] { "ddddd", "d" }, block.Notes[1]);
        Assert.Equal(new[] { "" }, block.Notes[2]);
        Assert.Equal(5, block.LineCount);
        Assert.Equal(block.GapAbove + 5 * block.LineHeight + 2 * block.NoteSpacing, block.Height, 3);

        var none = ReportFootnoteLayout.Measure(null, 100f, 12f, null);
        Assert.True(none.IsEmpty);
        Assert.Equal(0f, none.Height);
    }

    [Fact]
    public void PageFlow_SplitsRowsBelowTheFirstPageReserveAndMovesASectionRatherThanStrandIt()
    {
        var split = ReportPageFlow.Flow(new[]
        {
            new ReportPageFlow.SectionMetrics { RowCount = 10, RowHeight = 10, HeaderHeight = 20 },
        }, contentHeight: 100, firstPageReserve: 30);
        Assert.Equal(2, split.Count);
        Assert.Equal((0, 5, 30f, false), (split[0][0].Start, split[0][0].Count, split[0][0].Y, split[0][0].Footnotes));
        Assert.Equal((5, 5, 0f, true), (split[1][0].Start, split[1][0].Count, split[1][0].Y, split[1][0].Footnotes));

        // Two rows would fit below the first section, fewer than the three worth leaving, and
        // the second section fits whole on a fresh page.
        var moved = ReportPageFlow.Flow(new[]
        {
            new ReportPageFlow.SectionMetrics { RowCount = 6, RowHeight = 10, HeaderHeight = 10 },
            new ReportPageFlow.SectionMetrics { RowCount = 5, RowHeight = 10, HeaderHeight = 10 },
        }, contentHeight: 100);
        Assert.Equal(2, moved.Count);
        Assert.Equal((1, 0, 5), (moved[1][0].Section, moved[1][0].Start, moved[1][0].Count));
    }

    [Fact]
    public void PageFlow_HoldsBackARowSoNotesNeverStandAloneAndPlacesThemUnderTheLastRow()
    {
        var pages = ReportPageFlow.Flow(new[]
        {
            new ReportPageFlow.SectionMetrics { RowCount = 5, RowHeight = 10, HeaderHeight = 10, FootnoteHeight = 60 },
        }, contentHeight: 100);

        Assert.Equal(2, pages.Count);
        Assert.Equal((0, 3, false), (pages[0][0].Start, pages[0][0].Count, pages[0][0].Footnotes));
        var last = pages[1][0];
        Assert.Equal((3, 2, true), (last.Start, last.Count, last.Footnotes));
        Assert.Equal(30f, last.NotesTop);
        Assert.Equal(90f, last.Bottom);
    }
}
