using System.Collections.Generic;
using System.IO;
using StratumWin.Export;
using StratumWin.Native;
using StratumWin.Theme;
using SkiaSharp;

namespace StratumWin.Controls;

/// <summary>
/// Renders report pages (chrome + content) for export: a raster image or SVG per page, a
/// multi-page PDF, or a vertical PNG stack.
/// </summary>
public static partial class PrintPageRenderer
{
    /// <summary>
    /// Inset of the header and footer text from the side margins, on each side.
    /// </summary>
    private const float ZonePad = 18f;

    /// <summary>The report title font size from the current preferences.</summary>
    private static float TitleSizeNow() =>
        ReportHeadingMetrics.TitleFontSize(
            (float)StratumWin.Model.Preferences.Load().ReportFontSize);
    /// <summary>
    /// Point size for header and footer text; the title size comes from preferences instead.
    /// </summary>
    private const float ChromeSize = 15f;

    public delegate void ContentDrawer(SKCanvas canvas, SKRect rect);

    /// <summary>
    /// One PDF page: its size, its chrome, and the deferred content drawer, which runs when
    /// the page is encoded.
    /// </summary>
    public sealed record PdfPage(float Width, float Height, ResolvedChrome Chrome,
                                 ContentDrawer Draw);

    /// <summary>
    /// Build the PDF page list — one entry per page, at least one.
    /// </summary>
    public static List<PdfPage> Pages(int pageCount, float pageW, float pageH,
        Func<int, ResolvedChrome> chromeForPage, Func<int, ContentDrawer> drawForPage)
    {
        var pages = new List<PdfPage>();
        // A page count of zero or less still gives one page, so the PDF is never empty.
        for (int p = 0; p < Math.Max(1, pageCount); p++)
            pages.Add(new PdfPage(pageW, pageH, chromeForPage(p), drawForPage(p)));
        return pages;
    }

    public static byte[] EncodeBitmap(ResolvedChrome chrome, float pageW, float pageH, float scale, string format, ContentDrawer draw, double? dpi = null)
    {
        // SVG output is vector and ignores scale; only raster formats use the surface below.
        if (SvgEncoder.Handles(format))
        {
            // Preferences are read once per page here, before drawing, so one page never mixes
            // title sizes.
            float svgTitleSize = TitleSizeNow();
            return SvgEncoder.Render(pageW, pageH,
                canvas => Render(canvas, pageW, pageH, chrome, draw, svgTitleSize));
        }
        // The pixel size is truncated and kept at least 1. For example, a 612×792 page at scale
        // 1.5 gives 918×1188.
        using var surface = SKSurface.Create(new SKImageInfo(
            Math.Max(1, (int)(pageW * scale)), Math.Max(1, (int)(pageH * scale))));
        // Callers must be ready for a null result when the surface cannot be created.
        if (surface is null) return null!;
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        // Drawing then uses page units, so Render does not need to know the scale.
        canvas.Scale(scale);
        Render(canvas, pageW, pageH, chrome, draw, TitleSizeNow());
        canvas.Flush();   // GPU surfaces draw lazily; the pixels aren't there until flushed
        using var image = surface.Snapshot();
        return dpi is { } d ? RasterEncoder.Encode(image, format, d, d) : RasterEncoder.Encode(image, format, scale);
    }

    /// <summary>Multi-page PDF via SkDocument (vector — no rasterization). One page per entry
    /// of the deferred page list (<see cref="Pages"/>).</summary>
    public static byte[] EncodePdf(System.Collections.Generic.IEnumerable<PdfPage> pages)
    {
        using var stream = new MemoryStream();
        // The title size is read once, so every page in the document uses the same size even if
        // preferences change during encoding.
        float titleSize = TitleSizeNow();
        using (var doc = SKDocument.CreatePdf(stream))
        {
            foreach (var p in pages)
            {
                var canvas = doc.BeginPage(p.Width, p.Height);
                canvas.Clear(SKColors.White);
                Render(canvas, p.Width, p.Height, p.Chrome, p.Draw, titleSize);
                doc.EndPage();
            }
        }
        // The document has to be disposed first so the PDF is completed before its bytes are read.
        return stream.ToArray();
    }

    public static byte[] EncodePdf(int pageCount, float pageW, float pageH, Func<int, ResolvedChrome> chromeForPage, Func<int, ContentDrawer> drawForPage)
        => EncodePdf(Pages(pageCount, pageW, pageH, chromeForPage, drawForPage));

    /// <summary>Vertical PNG stack of report pages — one continuous image, each page rendered
    /// through the same <see cref="Render"/> path as the PDF, at the given
    /// <paramref name="scale"/> (<see cref="PageStack"/>).</summary>
    public static byte[] EncodeStackedPng(
        System.Collections.Generic.IEnumerable<PdfPage> pages, float scale)
    {
        float titleSize = TitleSizeNow();
        var encodedPages = new List<PageStack.Page>();
        foreach (var d in pages)
        {
            // Copied per iteration because the lambda runs later, inside PageStack.
            var p = d;
            encodedPages.Add(new PageStack.Page(p.Width, p.Height,
                canvas => Render(canvas, p.Width, p.Height, p.Chrome, p.Draw, titleSize)));
        }
        return PageStack.EncodePng(encodedPages, scale);
    }

    /// <summary>
    /// Outer page margins for <paramref name="c"/>, owned by the engine: they depend on
    /// whether the page has a title and whether its body is a montage.
    /// </summary>
    private static (float side, float top, float bottom) Margins(ResolvedChrome c)
    {
        // The engine takes 0 or 1 flags; header and footer text does not affect the margins.
        EngineConstants.PrintPageMargins(c.HasTitle ? 1 : 0, c.BodyIsMontage ? 1 : 0,
            out double side, out double top, out double bottom);
        return ((float)side, (float)top, (float)bottom);
    }

    /// <summary>Content rectangle that does not depend on the page's header/footer choices:
    /// derived from empty chrome.</summary>
    public static SKRect ChromeIndependentContentRect(float pageW, float pageH)
        => ContentRect(new ResolvedChrome(), pageW, pageH);

    private static void DrawTitle(SKCanvas canvas, string title, float centerX, float baseline, float titleSize)
    {
        using var paint = new SKPaint { TextSize = titleSize, IsAntialias = true,
            Typeface = StratumTheme.Bold, Color = SKColors.Black, TextAlign = SKTextAlign.Center };
        SvgEncoder.DrawText(canvas, title, centerX, baseline, paint);
    }

    private static void DrawZoneRow(SKCanvas canvas, string left, string center, string right, float pageW, float side, float baseline)
    {
        using var paint = new SKPaint { TextSize = ChromeSize, IsAntialias = true,
            Typeface = StratumTheme.Regular, Color = new SKColor(22, 22, 22) };
        float colLeft = side + ZonePad, colRight = pageW - side - ZonePad;
        // The row is split into thirds. The center text is anchored at 1.5 thirds, which is the
        // middle; for example, colLeft 50 and third 100 give 200.
        float third = (colRight - colLeft) / 3f;
        if (left.Length > 0)   { paint.TextAlign = SKTextAlign.Left;  SvgEncoder.DrawText(canvas, left, colLeft, baseline, paint); }
        if (center.Length > 0) { paint.TextAlign = SKTextAlign.Center; SvgEncoder.DrawText(canvas, center, colLeft + third * 1.5f, baseline, paint); }
        if (right.Length > 0)  { paint.TextAlign = SKTextAlign.Right; SvgEncoder.DrawText(canvas, right, colRight, baseline, paint); }
    }
}
