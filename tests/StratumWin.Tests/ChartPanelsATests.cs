using StratumWin.Panels;
using Xunit;

namespace StratumWin.Tests;

public class ChartPanelsATests
{
    private const string Token = "\u0001parameters";

    [Fact]
    public void GalleryPickerCarriesTheParameterGalleryAsAnEntry()
    {
        // The entry shows only while parameters are offered and the parameter gallery is on.
        Assert.True(ChartPanelRules.GalleryProxy(new[] { "Lot" }, Token, true, true).SetEquals(new[] { "Lot", Token }));
        Assert.True(ChartPanelRules.GalleryProxy(new[] { "Lot" }, Token, true, false).SetEquals(new[] { "Lot" }));
        Assert.True(ChartPanelRules.GalleryProxy(new[] { "Lot" }, Token, false, true).SetEquals(new[] { "Lot" }));

        // Committing splits the entry back into the flag; the columns never hold it.
        var (columns, flag) = ChartPanelRules.CommitGalleryProxy(new[] { Token, "Lot" }, Token, true);
        Assert.Equal(new[] { "Lot" }, columns);
        Assert.True(flag);
        Assert.False(ChartPanelRules.CommitGalleryProxy(new[] { "Lot" }, Token, true).ParamGallery);
        // Without parameters on offer the flag is left as it was.
        Assert.Null(ChartPanelRules.CommitGalleryProxy(new[] { Token, "Lot" }, Token, false).ParamGallery);
    }

    [Fact]
    public void SectionsStartWhereThePreviousOnesEnd()
    {
        Assert.Equal(new[] { ("A", 0), ("B", 3), ("C", 7) },
            ChartPanelRules.SectionStarts(new[] { ("A", 3), ("B", 4), ("C", 2) }));
        Assert.Empty(ChartPanelRules.SectionStarts(System.Array.Empty<(string, int)>()));
    }
}
