using SkiaSharp;

namespace StratumWin.Controls;

/// <summary>
/// Where the parts of a printed page go, given the engine's margins: the content rectangle
/// and the baselines of the header, title and footer.
/// </summary>
public static class PrintPageGeometry
{
    /// <summary>The page inside a side margin on the left and right, and the top and bottom
    /// margins.</summary>
    public static SKRect ContentRect(float side, float top, float bottom, float pageW, float pageH)
        => new(side, top, pageW - side, pageH - bottom);

    /// <summary>Baselines of the chrome: the title just above the content, the header centred
    /// in the top margin above the title's room (never above one line from the page top), the
    /// footer centred in the bottom margin.</summary>
    public static (float Header, float Title, float Footer) Baselines(
        float top, float bottom, float pageH, bool hasTitle, float titleSize, float chromeSize)
    {
        float title = top - titleSize * 0.6f;
        float band = hasTitle ? top - titleSize * 1.6f : top;
        float header = Math.Max(chromeSize, band / 2f + chromeSize / 3f);
        float footer = pageH - bottom / 2f + chromeSize / 3f;
        return (header, title, footer);
    }
}
