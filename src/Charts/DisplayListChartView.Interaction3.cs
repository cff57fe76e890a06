/*
 * Label drag start, the note-undo snapshot, the loupe rectangle cache, note-resize wiring and
 * chart export. Note undo works in two steps. A preview press stores the style JSON, and a later
 * mouse-up or capture loss passes that snapshot to RegisterNotesUndo exactly once. Bitmap,
 * shared-canvas and PDF export each call _builder at the target size and replay the returned ops
 * with DisplayListReplayer. All three produce nothing when there is no builder or the op list is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SkiaSharp;
using StratumWin.Native;
using JsonObject = System.Text.Json.Nodes.JsonObject;

namespace StratumWin.Charts;

public partial class DisplayListChartView
{
    // ── Labels layer move + undo ────────────────────────────────────
    private PlacedLabel? _labelDrag;
    private Point _labelGrab;
    /// <summary>
    /// Phase values passed to FinishLabelDrag; CancelActiveDrag uses the cancel phase.
    /// </summary>
    private const int LabelPhaseLive = 0, LabelPhaseCommit = 1, LabelPhaseCancel = 2;
    private Dataset? _noteUndoDs;
    private string _noteUndoId = "";
    private string? _notesAtPress;

    /// <summary>
    /// Takes focus so keys reach the chart and hides any tooltip; capturing the mouse ties the drag
    /// to LostMouseCapture, which cancels it.
    /// </summary>
    private void BeginLabelDrag(PlacedLabel label, Point p)
    {
        Focus();
        ClearHover();
        _labelDrag = label;
        _labelGrab = p;
        CaptureMouse();
    }

    public void EnableNoteUndo(Dataset ds, string analysisId)
    {
        _noteUndoDs = ds;
        _noteUndoId = analysisId;
    }

    /// <summary>
    /// The snapshot is taken on every left press once undo is wired; a read failure leaves it null,
    /// so no undo is registered.
    /// </summary>
    private void OnNoteUndoPress(object sender, MouseButtonEventArgs e)
    {
        if (_noteUndoDs is null) return;
        try { _notesAtPress = _noteUndoDs.GetStyleJson(_noteUndoId, ""); }
        catch { _notesAtPress = null; }
    }

    /// <summary>
    /// The snapshot is consumed before use, so the mouse-up handler and CancelActiveDrag together
    /// register at most one undo per press.
    /// </summary>
    private void CommitNoteUndo()
    {
        var before = _notesAtPress;
        _notesAtPress = null;
        if (before is null || _noteUndoDs is null) return;
        // Commands are re-queried only when the dataset reports that an undo was registered.
        try { if (_noteUndoDs.RegisterNotesUndo(_noteUndoId, "", before)) CommandManager.InvalidateRequerySuggested(); }
        catch { /* best-effort: the moves themselves already committed */ }
    }

    // ── Loupe panel drag ────────────────────────────────────────────
    private Func<double, double, List<Dataset.LoupeRect>>? _loupeRects;
    private List<Dataset.LoupeRect>? _loupeRectCache;
    private const double LoupeCornerHit = 11, LoupeMinPanel = 40;
    private JsonObject? _loupeNote;
    private Point _loupeGrab, _loupeFixed;
    private Rect _loupeOrig;

    public void EnableLoupePanelDrag(Func<double, double, List<Dataset.LoupeRect>> loupeRects) =>
        _loupeRects = loupeRects;

    /// <summary>
    /// The first successful result is cached and reused while the cache is set; a missing callback
    /// or a throw returns an empty list without caching, so the next call retries.
    /// </summary>
    private List<Dataset.LoupeRect> LoupeRectsForHover()
    {
        if (_loupeRects is null) return [];
        if (_loupeRectCache is null)
        {
            try { _loupeRectCache = _loupeRects(ActualWidth, ActualHeight); }
            catch { return []; }
        }
        return _loupeRectCache;
    }

    private ToolTip? _nativeTip;

    public void EnableNoteResize(Func<(double, double, double, double)?> plot, Func<string> readStyle,
        Action<string> writeStyle, Action finalize)
    {
        _notePlot = plot;
        _noteReadStyle = readStyle;
        _noteWriteStyle = writeStyle;
        _noteFinalize = finalize;
    }

    /// <summary>
    /// Rectangles and ellipses are always resizable, loupes only when loupe dragging is wired, and
    /// a missing shape gives false.
    /// </summary>
    private bool IsResizable(JsonObject n)
    {
        var shape = n["shape"]?.GetValue<string>();
        return shape == "rectangle" || shape == "ellipse" ||
            (shape == "loupe" && _loupeRects is not null);
    }

    /// <summary>
    /// Closes an open tooltip and also detaches the element's ToolTip.
    /// </summary>
    private void ClearNativeTip()
    {
        if (_nativeTip is { IsOpen: true }) _nativeTip.IsOpen = false;
        if (ToolTip is not null) ToolTip = null;
    }

    // ── Bitmap export ───────────────────────────────────────────────────
    public byte[]? EncodeBitmap(double w, double h, float scale, SKEncodedImageFormat format,
        int quality)
    {
        // Ops are built at the logical size, and the surface is that size times scale, rounded, at
        // least 1 pixel; for example 400×300 at scale 2 gives an 800×600 surface.
        var ops = _builder?.Invoke(w, h);
        if (ops is null || ops.Count == 0) return null;
        var info = new SKImageInfo(Math.Max(1, (int)Math.Round(w * scale)), Math.Max(1, (int)Math.Round(h * scale)));
        var surface = SKSurface.Create(info);
        // Returns null when there is no builder, no ops, no surface, or the encoder yields
        // nothing.
        if (surface is null) return null;
        using var _ = surface;
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        // The scale lets ops built in logical units fill the enlarged surface.
        canvas.Scale(scale);
        DisplayListReplayer.Replay(canvas, ops);
        canvas.Flush();
        using var image = surface.Snapshot();
        using var data = image.Encode(format, quality);
        return data?.ToArray();
    }

    // Draws into a shared canvas, clipped to this element's slot; the caller owns the transform.
    public void RenderInto(SKCanvas canvas, float x, float y, float w, float h)
    {
        // Ops are built at the slot size; translating then clipping lets them draw in local
        // coordinates, and Save/Restore hands the caller its canvas state back unchanged.
        var ops = _builder?.Invoke(w, h);
        if (ops is null || ops.Count == 0) return;
        canvas.Save();
        canvas.Translate(x, y);
        canvas.ClipRect(new SKRect(0, 0, w, h));
        DisplayListReplayer.Replay(canvas, ops);
        canvas.Restore();
    }

    public byte[]? EncodePdf(bool landscape)
    {
        // Fixed page sizes: 1500×1200 in landscape and 1200×1500 in portrait, with ops built at
        // that size.
        float pw = landscape ? 1500 : 1200, ph = landscape ? 1200 : 1500;
        var ops = _builder?.Invoke(pw, ph);
        if (ops is null || ops.Count == 0) return null;
        using var ms = new MemoryStream();
        using (var doc = SKDocument.CreatePdf(ms))
        {
            var canvas = doc.BeginPage(pw, ph)!;
            canvas.Clear(SKColors.White);
            DisplayListReplayer.Replay(canvas, ops);
            // EndPage only — SKDocument.Dispose writes the PDF trailer.
            doc.EndPage();
        }
        // Read only after the document is disposed, so the bytes include the finished PDF.
        return ms.ToArray();
    }

    private static void DrawMessage(SKCanvas canvas, string message)
    {
        using var paint = new SKPaint { Color = SKColors.Red, TextSize = 13, IsAntialias = true };
        float y = 24;
        foreach (var line in Wrap(message, 90))
        {
            canvas.DrawText(line, 12, y, paint);
            y += 18;
        }
    }

    private static IEnumerable<string> Wrap(string s, int width) => TextElements.Chunks(s, width);
}
