/*
 * Turns one decision tree, taken from a Dataset by chart id, into SkiaSharp drawing in two forms:
 * bands that each fit one page, or one continuous surface. Both classes get DrawOp display lists
 * from the dataset, sized to the width and height they are given, and replay them through
 * DisplayListReplayer. They can draw into a caller's canvas, encode a raster image, or write a
 * vector PDF. The paginated source builds its canvas counterpart only on first use and keeps it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using CoreWebView2ContextMenuRequestedEventArgs = Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuRequestedEventArgs;
using CoreWebView2WebMessageReceivedEventArgs = Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using StratumWin.Native;
using SkiaSharp;
using System.Windows.Interop;
using Clipboard = System.Windows.Clipboard;

namespace StratumWin.Charts;

/// <summary>
/// Decision tree chart as a paginated surface. The display list is split
/// into bands that each fit one page.
/// </summary>
public sealed class DecisionTreePageSource : IChartImageSource
{
    private readonly Dataset _ds;
    private readonly string _id;
    public DecisionTreePageSource(Dataset ds, string id) { _ds = ds; _id = id; }
    private DecisionTreeCanvasSource? _canvas;
    /// <summary>
    /// Built on first access and reused after that, with the same dataset and id as this source.
    /// </summary>
    public DecisionTreeCanvasSource Canvas => _canvas ??= new DecisionTreeCanvasSource(_ds, _id);

    public int PageCount(double contentW, double contentH)
        => Math.Max(1, _ds.DecisionTreePageCount(contentW, contentH, _id));

    public void RenderPageInto(SKCanvas canvas, float x, float y, float w, float h, int pageIndex)
    {
        // This band is laid out for the target size, so a different w or h can give different
        // content for the same pageIndex.
        var ops = _ds.DecisionTreePageDisplayList(w, h, pageIndex, _id);
        if (ops == null || ops.Count == 0) return;
        // Ops are drawn from a local origin of 0,0. Translating moves them to the target rectangle
        // and the clip keeps them inside it. Restore leaves the caller's canvas state as it was.
        canvas.Save();
        canvas.Translate(x, y);
        canvas.ClipRect(new SKRect(0, 0, w, h));
        DisplayListReplayer.Replay(canvas, ops);
        canvas.Restore();
    }

    /// <summary>
    /// Only the first band is drawn here.
    /// </summary>
    public void RenderInto(SKCanvas canvas, float x, float y, float w, float h)
        => RenderPageInto(canvas, x, y, w, h, 0);

    public byte[]? EncodeBitmap(double w, double h, float scale, SKEncodedImageFormat format, int quality)
    {
        var ops = _ds.DecisionTreePageDisplayList(w, h, 0, _id);
        if (ops == null || ops.Count == 0) return null;
        // The pixel size is the logical size times scale, rounded, with a minimum of 1. For
        // example, w=400 and scale=2.5 give 1000 px. The canvas Scale below stretches ops laid out
        // for w×h to fill that bitmap.
        int pw = Math.Max(1, (int)Math.Round(w * scale));
        int ph = Math.Max(1, (int)Math.Round(h * scale));
        using var surface = SKSurface.Create(new SKImageInfo(pw, ph));
        if (surface == null) return null;
        surface.Canvas.Clear(SKColors.White);
        surface.Canvas.Scale(scale);
        DisplayListReplayer.Replay(surface.Canvas, ops);
        surface.Canvas.Flush();
        using var image = surface.Snapshot();
        using var data = image.Encode(format, quality);
        // This returns null if encoding produced no data.
        return data?.ToArray();
    }

    public byte[] EncodePdf(bool landscape)
    {
        // Landscape swaps the two sides. The same size is given to PageCount and to each page's
        // display list, so the bands line up with the PDF pages.
        float w = landscape ? 1500 : 1200, h = landscape ? 1200 : 1500;
        // One vector PDF page per band.
        int pages = PageCount(w, h);
        using var ms = new MemoryStream();
        using (var doc = SKDocument.CreatePdf(ms))
        {
            for (int i = 0; i < pages; i++)
            {
                var canvas = doc.BeginPage(w, h);
                canvas.Clear(SKColors.White);
                var ops = _ds.DecisionTreePageDisplayList(w, h, i, _id);
                // A band with no ops still produces a blank white page, so the page count stays
                // the same.
                if (ops != null) DisplayListReplayer.Replay(canvas, ops);
                doc.EndPage();
            }
        }
        return ms.ToArray();
    }
}

/// <summary>
/// Decision tree chart as one continuous surface (print / non-paginated
/// contexts), rendered onto a single page.
/// </summary>
public sealed class DecisionTreeCanvasSource : IChartImageSource
{
    private readonly Dataset _ds;
    private readonly string _id;
    public DecisionTreeCanvasSource(Dataset ds, string id) { _ds = ds; _id = id; }

    /// <summary>
    /// The whole tree comes back as one display list laid out for w×h. The two numeric arguments
    /// are passed through as they are.
    /// </summary>
    private List<DrawOp>? Ops(double w, double h)
        => _ds.DecisionTreeDisplayList(w, h, _id, 3, -1);

    public void RenderInto(SKCanvas canvas, float x, float y, float w, float h)
    {
        var ops = Ops(w, h);
        if (ops == null || ops.Count == 0) return;
        canvas.Save();
        canvas.Translate(x, y);
        canvas.ClipRect(new SKRect(0, 0, w, h));
        DisplayListReplayer.Replay(canvas, ops);
        canvas.Restore();
    }

    public byte[]? EncodeBitmap(double w, double h, float scale, SKEncodedImageFormat format, int quality)
    {
        var ops = Ops(w, h);
        if (ops == null || ops.Count == 0) return null;
        int pw = Math.Max(1, (int)Math.Round(w * scale));
        int ph = Math.Max(1, (int)Math.Round(h * scale));
        using var surface = SKSurface.Create(new SKImageInfo(pw, ph));
        if (surface == null) return null;
        surface.Canvas.Clear(SKColors.White);
        surface.Canvas.Scale(scale);
        DisplayListReplayer.Replay(surface.Canvas, ops);
        surface.Canvas.Flush();
        using var image = surface.Snapshot();
        using var data = image.Encode(format, quality);
        return data?.ToArray();
    }

    public byte[]? EncodePdf(bool landscape)
    {
        float w = landscape ? 1500 : 1200, h = landscape ? 1200 : 1500;
        var ops = Ops(w, h);
        // Unlike the paginated source, an empty tree gives null here rather than a PDF with a
        // blank page.
        if (ops == null || ops.Count == 0) return null;
        using var ms = new MemoryStream();
        using (var doc = SKDocument.CreatePdf(ms))
        {
            var canvas = doc.BeginPage(w, h);
            canvas.Clear(SKColors.White);
            DisplayListReplayer.Replay(canvas, ops);
            doc.EndPage();
        }
        return ms.ToArray();
    }
}
