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
}
