/*
 * Wraps one montage so it can be encoded as a bitmap or a one-page PDF, and checks whether the
 * tables in its panes still fit their panes. Each instance is bound to one page: ForPage makes a
 * copy that differs only in its page number, and the EveryPage checks walk these copies in page
 * order. Both the table checks and PageCount query MontageApi live on each call rather than
 * caching a result. Both encoders clear to white and then hand the actual drawing to RenderInto.
 */
using System;
using System.IO;
using StratumWin.Charts;
using StratumWin.Native;
using SkiaSharp;

namespace StratumWin.Panels;

/// <summary>
/// A montage as something the Export and Print planes can save and print: the whole page of panes,
/// with every pane drawn the way its card draws it.
/// </summary>
public sealed partial class MontageImageSource : IChartImageSource
{
    private readonly Dataset _ds;
    private readonly string _id;
    private readonly Func<string, IChartImageSource?> _paneChart;
    private readonly GalleryHeading? _title;
    private readonly string _prefAspect;
    private readonly int _page;

    public MontageImageSource(Dataset ds, string id, Func<string, IChartImageSource?> paneChart,
                              GalleryHeading? title = null, string? prefAspect = null,
                              int page = -1)
    {
        _ds = ds;
        _id = id;
        _paneChart = paneChart;
        _title = title;
        // The preferred aspect is read once, here, so a preference changed later does not reach
        // this instance or the copies ForPage makes from it.
        _prefAspect = prefAspect ?? Model.Preferences.Load().ChartExportAspect;
        _page = page;
    }

    public int PageCount => MontageApi.PageCount(_ds.Handle, _id);

    public MontageImageSource ForPage(int page) =>
        new(_ds, _id, _paneChart, _title, _prefAspect, page);

    public string? EveryPageTableRefusal(string? aspect = null)
    {
        // PageCount calls MontageApi again on every pass. With zero pages the loop never runs and
        // the result is null.
        for (int p = 0; p < PageCount; p++)
        {
            // The first page that refuses decides the message, so a later page's overflow is
            // reported only once the earlier pages fit.
            var r = ForPage(p).TableRefusal(aspect);
            if (r != null) return r;
        }
        return null;
    }

    public string? EveryPageTableRefusalIn(double width, double height)
    {
        for (int p = 0; p < PageCount; p++)
        {
            var r = ForPage(p).TableRefusalIn(width, height);
            if (r != null) return r;
        }
        return null;
    }

    /// <inheritdoc/>
    public string? TableRefusal(string? aspect = null) =>
        Refusal(MontageApi.PageTableOverflow(_ds.Handle, _id, _page, aspect ?? _prefAspect));

    /// <inheritdoc/>
    public string? TableRefusalIn(double width, double height) =>
        Refusal(MontageApi.PageTableOverflowIn(_ds.Handle, _id, _page, width, height));

    /// <summary>
    /// A null card name means nothing overflows. Otherwise the name is filled into the %@ slot of
    /// the message.
    /// </summary>
    private static string? Refusal(string? card) =>
        card is null ? null
        : Loc.Fill("The table in “%@” no longer fits its pane. Choose a smaller table with Table, " +
                   "or take the card out of the montage.", card);

    /// <inheritdoc/>
    public byte[]? EncodeBitmap(double w, double h, float scale,
                                SKEncodedImageFormat format, int quality)
    {
        // Rounds to whole pixels and never goes below 1. For example, w = 300.4 at scale 2 gives
        // 600.8, which rounds to 601.
        var bitmapW = Math.Max(1, (int)Math.Round(w * scale));
        var bitmapH = Math.Max(1, (int)Math.Round(h * scale));
        using var surface = SKSurface.Create(new SKImageInfo(bitmapW, bitmapH));
        if (surface is null) return null;
        surface.Canvas.Clear(SKColors.White);
        // The canvas is scaled so RenderInto can lay out in unscaled w × h units while the bitmap
        // gets scale times as many pixels.
        surface.Canvas.Scale(scale);
        RenderInto(surface.Canvas, 0, 0, (float)w, (float)h);
        using var image = surface.Snapshot();
        using var data = image.Encode(format, quality);
        // Null here means encoding failed, just as the null return above means the surface could
        // not be made.
        return data?.ToArray();
    }

    /// <inheritdoc/>
    public byte[]? EncodePdf(bool landscape)
    {
        // Fixed page sizes, with width and height swapped between landscape and portrait.
        float pw = landscape ? 1500f : 1200f;
        float ph = landscape ? 1200f : 1500f;
        using var stream = new MemoryStream();
        using (var doc = SKDocument.CreatePdf(stream))
        {
            var page = doc.BeginPage(pw, ph);
            page.Clear(SKColors.White);
            RenderInto(page, 0, 0, pw, ph);
            doc.EndPage();
        }
        // This read happens after the document's using block, so the stream is copied only once
        // the document has been disposed.
        return stream.ToArray();
    }
}
