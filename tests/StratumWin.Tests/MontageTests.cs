using StratumWin.Native;
using StratumWin.Panels;
using Xunit;

namespace StratumWin.Tests;

public class MontageTests
{
    [Fact]
    public void LayoutSketchSlotsFallOnThePageApartByTheGap()
    {
        var halves = new MontageLayoutChoice("two", "", "Two", "shape", 2,
            [(0, 0, 0.5, 1), (0.5, 0, 0.5, 1), (0, 0, 0.01, 0.01)]);
        var cells = MontageSketchGeometry.Cells(halves, 64, 40, 2);
        Assert.Equal((1, 1, 30, 38), cells[0]);
        Assert.Equal((33, 1, 30, 38), cells[1]);
        // A slot smaller than the gap keeps no size rather than a negative one.
        Assert.Equal(0, cells[2].W);
        Assert.Equal(0, cells[2].H);
    }

    [Fact]
    public void PaneSplitRowsNeedACardAndOnlySplitsPick()
    {
        var empty = new MontagePaneCommand(MontagePaneCommandKind.Split, "Split above", "top", []);
        Assert.False(empty.Enabled);
        Assert.True(empty with { Cards = [("c1", "Histogram")] } is { Enabled: true });
        var move = new MontagePaneCommand(MontagePaneCommandKind.MoveToTab, "Move", null, []);
        Assert.True(move.Enabled);
        // Anything but a split changes nothing, and never reaches the engine.
        Assert.False(MontagePaneCommands.Pick(0, "m", "p", move, "c1", "4:3"));
        Assert.False(MontagePaneCommands.Pick(0, "m", "p", empty with { Edge = null }, "c1", "4:3"));
    }
}
