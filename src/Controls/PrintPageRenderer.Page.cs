using StratumWin.Export;
using SkiaSharp;

namespace StratumWin.Controls;

public static partial class PrintPageRenderer
{
    /// <summary>Draw one page: the header row and the title in the top margin, the content
    /// clipped to <see cref="ContentRect(ResolvedChrome, float, float)"/>, the footer row in the
    /// bottom margin.</summary>
    public static void Render(SKCanvas canvas, float pageW, float pageH, ResolvedChrome chrome,
                              ContentDrawer draw, float titleSize)
    {
        var (side, top, bottom) = Margins(chrome);
        var content = ContentRect(side, top, bottom, pageW, pageH);
        var (header, title, footer) = Baselines(top, bottom, pageH, chrome.HasTitle, titleSize);
        if (chrome.HasHeader)
            DrawZoneRow(canvas, chrome.headerLeft, chrome.headerCenter, chrome.headerRight, pageW, side, header);
        if (chrome.HasTitle)
            DrawTitle(canvas, chrome.title, pageW / 2f, title, titleSize);
        canvas.Save();
        canvas.ClipRect(content);
        draw?.Invoke(canvas, content);
        canvas.Restore();
        if (chrome.HasFooter)
            DrawZoneRow(canvas, chrome.footerLeft, chrome.footerCenter, chrome.footerRight, pageW, side, footer);
    }

    /// <summary>The page's content rectangle: the page inside the engine's margins for this
    /// chrome's title and body.</summary>
    public static SKRect ContentRect(ResolvedChrome chrome, float pageW, float pageH)
    {
        var (side, top, bottom) = Margins(chrome);
        return ContentRect(side, top, bottom, pageW, pageH);
    }

    /// <summary>The page inside a side margin on the left and right, and the top and bottom
    /// margins.</summary>
    internal static SKRect ContentRect(float side, float top, float bottom, float pageW, float pageH)
        => new(side, top, pageW - side, pageH - bottom);

    /// <summary>Baselines of the chrome: the title just above the content, the header centred
    /// in the top margin above the title's room, the footer centred in the bottom margin.</summary>
    internal static (float Header, float Title, float Footer) Baselines(
        float top, float bottom, float pageH, bool hasTitle, float titleSize)
    {
        float title = top - titleSize * 0.6f;
        float band = hasTitle ? top - titleSize * 1.6f : top;
        float header = Math.Max(ChromeSize, band / 2f + ChromeSize / 3f);
        float footer = pageH - bottom / 2f + ChromeSize / 3f;
        return (header, title, footer);
    }
}
