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
        var content = new SKRect(side, top, pageW - side, pageH - bottom);
        // Baselines: the title just above the content, the header centred in the top margin above
        // the title's room (never above one line from the page top), the footer centred in the
        // bottom margin.
        float title = top - titleSize * 0.6f;
        float band = chrome.HasTitle ? top - titleSize * 1.6f : top;
        float header = Math.Max(ChromeSize, band / 2f + ChromeSize / 3f);
        float footer = pageH - bottom / 2f + ChromeSize / 3f;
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
        return new SKRect(side, top, pageW - side, pageH - bottom);
    }
}
