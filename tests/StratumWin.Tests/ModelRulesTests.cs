/*
 * Checks small pure Model rules on literal inputs. They cover CSV escaping, the
 * consecutive-delimiter rule, pixel-to-DIP conversion, minimal column scrolling, path identity and
 * benign dispatcher exceptions.
 */
using StratumWin.Model;
using Xunit;

namespace StratumWin.Tests;

/// <summary>The pure Model rules that exports, imports and the datasheet rest on.</summary>
public class ModelRulesTests
{
    [Theory]
    [InlineData(null, "")]
    [InlineData("plain", "plain")]
    [InlineData("a\"b", "\"a\"\"b\"")]
    public void CsvEscape_QuotesOnlyAmbiguousFields(string input, string expected)
        => Assert.Equal(expected, DelimitedText.CsvEscape(input));

    [Fact]
    public void ImportDelimiter_SpaceImpliesConsecutiveAndAnExplicitChoiceSurvives()
    {
        // Moving to a space delimiter turns consecutive delimiters on unless space was already
        // chosen. Leaving space turns the option off only if it had been implied.
        Assert.True(ImportDelimiterRules.ShouldTurnOnConsecutiveDelimiters(",", " "));
        Assert.False(ImportDelimiterRules.ShouldTurnOnConsecutiveDelimiters(" ", " "));
        Assert.True(ImportDelimiterRules.ShouldTurnOffConsecutiveDelimiters(" ", ",", wasImplied: true));
        Assert.False(ImportDelimiterRules.ShouldTurnOffConsecutiveDelimiters(" ", ",", wasImplied: false));
    }

    [Fact]
    public void DisplayGeometry_ScalesByMonitorDpiAndClampsInvertedRects()
    {
        // Pixels are divided by dpi/96, so at 144 dpi a 150 by 75 area becomes 100 by 50. Edges
        // lying before their origin clamp to a zero size.
        Assert.Equal((0.0, 0.0, 100.0, 50.0), DisplayGeometry.ToDips(0, 0, 150, 75, 144));
        Assert.Equal((10.0, 20.0, 0.0, 0.0), DisplayGeometry.ToDips(10, 20, 5, 10, 0));
    }

    /// <summary>
    /// Offscreen left aligns the column's left edge. Offscreen right scrolls by 150+40−100 to 90. A
    /// visible column or a zero-width view keeps 80.
    /// </summary>
    [Theory]
    [InlineData(50, 20, 100, 80, 50)]    // left of the view: align its left edge
    [InlineData(150, 40, 100, 80, 90)]  // right of the view: scroll just enough
    [InlineData(90, 10, 100, 80, 80)]   // visible: stay
    [InlineData(500, 10, 0, 80, 80)]    // empty viewport: stay
    public void ColumnScroll_MovesAsLittleAsPossible(double left, double width, double viewport, double current, double expected)
        => Assert.Equal(expected, ColumnScrollGeometry.HorizontalOffsetFor(left, width, viewport, current));

    [Fact]
    public void DocumentPath_ComparesFullPathsAndNeverMatchesEmpty()
    {
        // Paths are resolved to full form and compared ignoring case. Empty or null never match,
        // not even each other.
        Assert.True(DocumentPath.Same("/tmp/a/../b.stratum", "/tmp/B.stratum"));
        Assert.False(DocumentPath.Same("", ""));
        Assert.False(DocumentPath.Same(null, "/tmp/b"));
    }

    [Fact]
    public void DispatcherFilter_AcceptsOnlyTheGeneratorReentrancy()
    {
        // Only an InvalidOperationException with this message counts. The same words in another
        // exception type do not.
        Assert.True(DispatcherExceptionFilter.IsBenignContainerGeneratorReentrancy(
            new InvalidOperationException("Cannot change while content generation is in progress.")));
        Assert.False(DispatcherExceptionFilter.IsBenignContainerGeneratorReentrancy(
            new ArgumentException("content generation is in progress")));
        Assert.Equal("at A.B()", DispatcherExceptionFilter.DeepestFrame("\r\n  at A.B()\r\n  at C.D()"));
    }
}
