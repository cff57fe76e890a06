/*
 * Checks when a montage pane command is enabled, and that Pick reports no change for anything
 * except a split that has an edge.
 */
using StratumWin.Native;
using StratumWin.Panels;
using Xunit;

namespace StratumWin.Tests;

public class MontageTests
{
    [Fact]
    public void PaneSplitRowsNeedACardAndOnlySplitsPick()
    {
        var empty = new MontagePaneCommand(MontagePaneCommandKind.Split, "Split above", "top", []);
        Assert.False(empty.Enabled);
        // The with copy changes only Cards, so a single card is what enables a split row; a move
        // row needs none.
        Assert.True(empty with { Cards = [("c1", "Histogram")] } is { Enabled: true });
        var move = new MontagePaneCommand(MontagePaneCommandKind.MoveToTab, "Move", null, []);
        Assert.True(move.Enabled);
        // Anything but a split changes nothing, and never reaches the engine.
        Assert.False(MontagePaneCommands.Pick(0, "m", "p", move, "c1", "4:3"));
        Assert.False(MontagePaneCommands.Pick(0, "m", "p", empty with { Edge = null }, "c1", "4:3"));
    }
}
