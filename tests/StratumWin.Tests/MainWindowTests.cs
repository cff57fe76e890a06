using StratumWin.Model;
using Xunit;

namespace StratumWin.Tests;

public class MainWindowTests
{
    [Fact]
    public void SidebarDropLandsBeforeOrAfterTheRowByItsMiddle()
    {
        // A row 40 high whose top is at 100: the upper half inserts above it, the lower half below.
        Assert.Equal((false, 100.0), SidebarRules.DropAt(100, 40, 120));
        Assert.Equal((true, 140.0), SidebarRules.DropAt(100, 40, 121));
    }

    [Fact]
    public void CardRowsFollowTheEngineOrderKeepingHeldRows()
    {
        var a = new object[] { "a" };
        var b = new object[] { "b" };
        var gone = new object[] { "gone" };
        var made = new List<string>();
        var order = SidebarRules.InEngineOrder(new[] { a, gone, b }, r => (string)r[0], new[] { "b", "new", "unknown", "a" },
            id =>
            {
                made.Add(id);
                return id == "new" ? new object[] { id } : null;
            });
        Assert.Equal(new[] { "b", "new", "a" }, order.Select(r => (string)r[0]));
        // Held rows stay the same objects; only the missing ids are asked for, and one nothing is made for is left out.
        Assert.Same(b, order[0]);
        Assert.Same(a, order[2]);
        Assert.Equal(new[] { "new", "unknown" }, made);
    }
}
