using StratumWin.Panels;
using Xunit;

namespace StratumWin.Tests;

public class ChartPanelsBTests
{
    [Fact]
    public void ControlChartRunLengthMap()
    {
        // An empty map starts afresh; other rules are kept and the same rule is overwritten.
        Assert.Equal("{\"2\":9}", ControlChartRules.WithRunLength("", 2, 9));
        Assert.Equal("{\"2\":9,\"5\":4}", ControlChartRules.WithRunLength("{\"2\":9,\"5\":6}", 5, 4));
        // A map that is not a JSON object is dropped rather than failing the edit.
        Assert.Equal("{\"1\":3}", ControlChartRules.WithRunLength("2:9", 1, 3));
        Assert.Equal("{\"1\":3}", ControlChartRules.WithRunLength("[7]", 1, 3));
    }
}
