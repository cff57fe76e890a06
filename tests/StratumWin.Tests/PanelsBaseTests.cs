using System.Text.Json.Nodes;
using StratumWin.Model;
using StratumWin.Panels;
using Xunit;

namespace StratumWin.Tests;

/// <summary>The rules under the panels' shared base: saved selections, the primary column, the
/// report sections' order, and what an inspector commit writes.</summary>
public class PanelsBaseTests
{
    // Columns 0..3 are a, b, c, d; anything else is out of range.
    private static string Name(int i) => i >= 0 && i < 4 ? "abcd"[i].ToString() : "";

    private static readonly List<(string, int)> Axis = new() { ("b", 1), ("c", 2), ("d", 3) };

    [Fact]
    public void PrimaryPick_KeepsAPickedCurrentElseTakesTheFirstPickedAxisEntry()
    {
        Assert.Equal(3, AnalysisPanelRules.PrimaryPick(Axis, new HashSet<string> { "c", "d" }, 3));
        // The current column dropped out: the first picked entry in axis order wins.
        Assert.Equal(2, AnalysisPanelRules.PrimaryPick(Axis, new HashSet<string> { "d", "c" }, 1));
        // A picked name with no axis entry can't be primary.
        Assert.Equal(-1, AnalysisPanelRules.PrimaryPick(Axis, new HashSet<string> { "a" }, 0));
    }

    [Fact]
    public void SavedSelection_ResolvesIndicesAndReconcilesThePrimaryIntoTheSet()
    {
        // Unparsable and out-of-range fields drop; order and repeats are the list's own.
        Assert.Equal(new[] { "c", "a", "c" }, AnalysisPanelRules.SavedNames("2,x,9,0,,2", Name));
        Assert.Empty(AnalysisPanelRules.SavedNames(null, Name));

        // An empty saved set takes the saved primary as its one member.
        var (primary, set) = AnalysisPanelRules.RestoreDistribution(Axis, 2, "", Name);
        Assert.Equal(2, primary);
        Assert.Equal(new[] { "c" }, set);

        // A saved primary outside the saved set moves to the set's first axis column.
        (primary, set) = AnalysisPanelRules.RestoreDistribution(Axis, 1, "3,2", Name);
        Assert.Equal(2, primary);
        Assert.Equal(new HashSet<string> { "c", "d" }, set);

        // An out-of-range saved primary with nothing saved restores nothing.
        (primary, set) = AnalysisPanelRules.RestoreDistribution(Axis, 7, "", Name);
        Assert.Equal(-1, primary);
        Assert.Empty(set);
    }

    [Fact]
    public void Present_PutsEachSectionInTheSlotTheEngineGivesIt()
    {
        var sections = new List<string> { "A", "B", "C" };
        AnalysisPanelRules.Present(sections, new[] { 2, 0, 1 });
        Assert.Equal(new[] { "C", "A", "B" }, sections);
    }

    [Fact]
    public void InspectorCommit_DropsOnlyNewEmptyObjectsAndLeavesTheEditedStyleWhole()
    {
        var loaded = JsonNode.Parse("""{"legend":{}}""")!.AsObject();
        var edited = JsonNode.Parse("""{"legend":{},"title":{},"xAxis":{"title":{"font":{}},"min":2}}""")!.AsObject();

        var outgoing = InspectorEditRules.Outgoing(edited, loaded);

        Assert.Equal("""{"legend":{},"xAxis":{"min":2}}""", outgoing.ToJsonString());
        // The rows still write into the placeholders, so the edited style keeps them.
        Assert.NotNull(edited["title"]);
        Assert.NotNull(edited["xAxis"]!["title"]);
    }
}
