using StratumWin.Controls;
using StratumWin.Model;
using Xunit;

namespace StratumWin.Tests;

/// <summary>The rules under the datasheet that run without a window or the engine.</summary>
public class DatasheetTests
{
    [Fact]
    public void FreezeRules_PutIdentifiersFirstOnlyWhenFrozen()
    {
        bool[] identifiers = [false, true, false, true];

        var open = DatasheetFreezeRules.Compute(false, identifiers);
        Assert.Equal(new[] { 0, 1, 2, 3 }, open.Order);
        Assert.Equal(0, open.FrozenCount);

        // Identifiers keep their own order ahead of the others, and only they are frozen.
        var frozen = DatasheetFreezeRules.Compute(true, identifiers);
        Assert.Equal(new[] { 1, 3, 0, 2 }, frozen.Order);
        Assert.Equal(2, frozen.FrozenCount);

        Assert.Empty(DatasheetFreezeRules.Compute(true, null).Order);
    }

    [Fact]
    public void DelimitedExport_QuotesOnlyAmbiguousFieldsOnCrlfLines()
    {
        string[] header = ["name", "note"];
        IReadOnlyList<string>[] rows = [["a", "x,y"], ["b", "z"]];

        Assert.Equal("name,note\r\na,\"x,y\"\r\nb,z\r\n", DatasheetExport.Delimited(header, rows, ','));
        // Under a tab delimiter a comma is still quoted, so the field reads the same in either format.
        Assert.Equal("name\tnote\r\na\t\"x,y\"\r\n", DatasheetExport.Delimited(header, [rows[0]], '\t'));
    }

    [Fact]
    public void DelimitedExport_OnlyCsvAndTsvAreWrittenAsText()
    {
        Assert.Equal(',', DatasheetExport.Delimiter("CSV"));
        Assert.Equal('\t', DatasheetExport.Delimiter("TSV"));
        Assert.Null(DatasheetExport.Delimiter("Excel"));
    }
}
