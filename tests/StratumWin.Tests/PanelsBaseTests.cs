using System.Text.Json.Nodes;
using StratumWin.Model;
using StratumWin.Panels;
using Xunit;

namespace StratumWin.Tests;

/// <summary>The rules under the panels' shared base: the primary column and what an inspector
/// commit writes.</summary>
public class PanelsBaseTests
{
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
