using System.Text.Json.Nodes;
using StratumWin.Model;
using StratumWin.Panels;
using Xunit;

namespace StratumWin.Tests;

/// <summary>The rule under the panels' shared base: what an inspector commit writes.</summary>
public class PanelsBaseTests
{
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
