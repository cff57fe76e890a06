using StratumWin.Controls;
using Xunit;

namespace StratumWin.Tests;

/// <summary>The rules under the shared controls that run without a window or the engine.</summary>
public class ControlsTests
{
    static readonly ControlBarRowLayout.Item C = new(false), Break = new(true);

    static List<ControlBarRowLayout.Row> Lay(double maxWidth, params ControlBarRowLayout.Item[] items) =>
        ControlBarRowLayout.Rows(items, maxWidth, 10, 30, (i, _) => (40, 20 + i));

    [Fact]
    public void RowLayout_WrapsAtTheWidthAndSpacesControlsAndGroups()
    {
        // 40 + 10 + 40 = 90 fits in 100; a third control would need 140.
        var rows = Lay(100, C, C, C);
        Assert.Equal(2, rows.Count);
        Assert.Equal(new[] { 0.0, 50.0 }, rows[0].Items.Select(p => p.X));
        Assert.Equal(90, rows[0].Width);
        Assert.Equal(21, rows[0].Height);
        Assert.Equal(2, rows[1].Items.Single().Index);
        Assert.Equal(0, rows[1].Items.Single().X);

        // A break puts the group spacing before the next control instead of the control spacing.
        rows = Lay(500, C, Break, C, C);
        Assert.Equal(new[] { 0.0, 70.0, 120.0 }, rows.Single().Items.Select(p => p.X));
        Assert.Equal(new[] { 0, 2, 3 }, rows.Single().Items.Select(p => p.Index));

        // A break that opens a row, or a control wider than a row, changes nothing but its own place.
        rows = Lay(30, Break, C, Break, C);
        Assert.Equal(2, rows.Count);
        Assert.All(rows, r => Assert.Equal(0, r.Items.Single().X));
        Assert.Empty(Lay(100, Break));
    }

    [Fact]
    public void FilterLetter_IsTheFirstLetterOfTheTableEntry()
    {
        var table = new Dictionary<string, string> { ["numeric"] = "N", ["date"] = "" };
        Assert.Equal('N', ColumnFilterQuery.Letter(table, "numeric"));
        Assert.Null(ColumnFilterQuery.Letter(table, "date"));
        Assert.Null(ColumnFilterQuery.Letter(table, "text"));
    }

    [Fact]
    public void StoredDate_IsTheUtcDayAndBack()
    {
        Assert.Equal(new DateTime(1970, 1, 2), StoredDate.Day(86_400 + 3_600));
        Assert.Equal(86_400, StoredDate.Seconds(new DateTime(1970, 1, 2, 15, 30, 0)));
    }
}
