using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Charts;

public partial class DisplayListChartView
{
    /// <summary>A hit on the display in a column strip. The members carry, in the order the
    /// engine's reveal reads them, the display's width and height and the point.</summary>
    public sealed record ColumnStripDisplayHit(double Left, double Top, double Right, double Bottom);

    /// <summary>A hit on a placed label in a column strip: the row and column it shows.</summary>
    public sealed record ColumnStripColumnHit((int, string) Column);

    /// <summary>A hit on the display in a row strip; members as in <see cref="ColumnStripDisplayHit"/>.</summary>
    public sealed record RowStripDisplayHit(double Left, double Top, double Right, double Bottom);

    /// <summary>A hit on a placed label in a row strip: the row and column it shows.</summary>
    public sealed record RowStripColumnHit((int, string) Column);

    /// <summary>Raised when the plot's span on the display changes.</summary>
    public event Action? PlotSpanChanged
    {
        add => _plotSpanChanged += value;
        remove => _plotSpanChanged -= value;
    }

    /// <summary>Raised, as a release would be, when the mouse capture is lost mid-gesture.</summary>
    public event MouseButtonEventHandler? DragCaptureLost
    {
        add => _marqueeUp += value;
        remove => _marqueeUp -= value;
    }

    private const float TipFontSize = 12, TipPad = 6;

    private static Rect? RowsLineOf(List<DrawOp> ops) =>
        DisplayListGeometry.RowsLine(ops) is { } r ? new Rect(r.X, r.Y, r.W, r.H) : null;

    private bool OverRowsLine(Point p) => RowsLineRect is { } r && r.Contains(p);

    /// <summary>
    /// What the drawn chart shows under <paramref name="p"/>: a placed label gives the row and
    /// column it shows, any other point on the display gives the display hit the engine's reveal
    /// reads. False off the display or when nothing is drawn.
    /// </summary>
    public bool TryHit(Point p, [NotNullWhen(true)] out object? hit)
    {
        hit = null;
        double w = ActualWidth, h = ActualHeight;
        if (_cachedOps is not { Count: > 0 } ops) return false;
        var strip = DisplayListGeometry.StripAt(ops, w, h, p.X, p.Y);
        if (strip == DisplayListGeometry.Strip.None) return false;
        bool column = strip == DisplayListGeometry.Strip.Column;
        var reply = Gesture(RowMarkOp.LabelAt, p.X, p.Y, p.X, p.Y);
        if (reply.Label is { } label && reply.Rows.Count > 0)
            hit = column ? new ColumnStripColumnHit((reply.Rows[0], label.Key))
                         : new RowStripColumnHit((reply.Rows[0], label.Key));
        else
            hit = column ? new ColumnStripDisplayHit(w, h, p.X, p.Y) : new RowStripDisplayHit(w, h, p.X, p.Y);
        return true;
    }

    /// <summary>
    /// Replays the draw list at the element's logical size (the canvas scaled to the device
    /// pixels), then the overlays: note grip, marquee and tooltip. No list draws the empty state;
    /// a failure draws its message.
    /// </summary>
    protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
    {
        base.OnPaintSurface(e);
        double w = ActualWidth, h = ActualHeight;
        if (w <= 0 || h <= 0) return;
        var canvas = e.Surface.Canvas;
        canvas.Save();
        canvas.Scale((float)(e.Info.Width / w), (float)(e.Info.Height / h));
        try
        {
            var ops = OpsFor(w, h);
            if (ops is { Count: > 0 })
            {
                DisplayListReplayer.Replay(canvas, ops);
                NoteRowsLine(ops);
                NotePlotSpan(DisplayListGeometry.PlotSpan(ops));
            }
            else
            {
                NoteRowsLine(new List<DrawOp>());
                NotePlotSpan(null);
                // Without a builder nothing has been asked for yet, so no empty state shows.
                if (_builder is not null)
                    EmptyStateCanvas.Draw(canvas, (float)w, (float)h, EmptyMessage ?? "", EmptyTitle);
            }
            DrawNoteHandle(canvas);
            DrawMarquee(canvas);
            DrawTooltip(canvas, w, h);
        }
        catch (Exception ex)
        {
            _cachedOps = null;
            DrawMessage(canvas, ex.Message);
        }
        finally
        {
            canvas.Restore();
        }
        bool zoomed = false;
        if (ZoomWired)
        {
            try { zoomed = _zoomDs!.ChartIsZoomed(_zoomId); }
            catch { /* no reset button when the state can't be read */ }
        }
        ShowZoomReset(zoomed);
    }

    /// <summary>The cached list when this paint is only for the overlays at the cached size,
    /// else a fresh one from the builder.</summary>
    private List<DrawOp>? OpsFor(double w, double h)
    {
        bool reuse = _tooltipRepaint && _cachedOps is not null && w == _cachedOpsW && h == _cachedOpsH;
        _tooltipRepaint = false;
        if (!reuse)
        {
            _cachedOps = null;
            _cachedOpsW = w;
            _cachedOpsH = h;
            // Loupe rects follow the drawn list.
            _loupeRectCache = null;
            _cachedOps = _builder?.Invoke(w, h);
        }
        return _cachedOps;
    }

    private void NotePlotSpan((double Height, double Padding)? span)
    {
        if (span == PlotSpan) return;
        PlotSpan = span;
        _plotSpanChanged?.Invoke();
    }

    private void DrawNoteHandle(SKCanvas canvas)
    {
        if (_noteHandle is not { } pt) return;
        using var fill = new SKPaint { Color = SKColors.White, IsAntialias = true };
        using var ring = new SKPaint { Color = StratumTheme.AccentSk(), IsAntialias = true, IsStroke = true, StrokeWidth = 1.5f };
        const float r = 4;
        if (_noteHandleIsArrow)
        {
            canvas.DrawCircle(pt, r, fill);
            canvas.DrawCircle(pt, r, ring);
        }
        else
        {
            var box = new SKRect(pt.X - r, pt.Y - r, pt.X + r, pt.Y + r);
            canvas.DrawRect(box, fill);
            canvas.DrawRect(box, ring);
        }
    }

    private void DrawMarquee(SKCanvas canvas)
    {
        if (!_dragging) return;
        var rect = new SKRect((float)Math.Min(_dragStartX, _dragCurX), (float)Math.Min(_dragStartY, _dragCurY),
            (float)Math.Max(_dragStartX, _dragCurX), (float)Math.Max(_dragStartY, _dragCurY));
        // A selection is drawn in the accent; a zoom box is a grey dashed frame.
        bool select = ChartPressRoute.DrawsSelectionRectangle(_pressRoute);
        using var fill = new SKPaint
        {
            Color = select ? StratumTheme.AccentSk(30) : new SKColor(0, 0, 0, 18), IsAntialias = true,
        };
        using var dash = select ? null : SKPathEffect.CreateDash([4, 3], 0);
        using var edge = new SKPaint
        {
            Color = select ? StratumTheme.AccentSk() : new SKColor(96, 96, 96), IsAntialias = true,
            IsStroke = true, StrokeWidth = 1, PathEffect = dash,
        };
        canvas.DrawRect(rect, fill);
        canvas.DrawRect(rect, edge);
    }

    /// <summary>
    /// The shown tooltip rows in a box beside the pointer; a box larger than the display goes to
    /// a native tooltip instead.
    /// </summary>
    private void DrawTooltip(SKCanvas canvas, double w, double h)
    {
        if (_hoverRows is not { Count: > 0 } rows) return;
        using var label = new SKPaint { Color = new SKColor(96, 96, 96), IsAntialias = true, TextSize = TipFontSize, Typeface = StratumTheme.Semibold };
        using var value = new SKPaint { Color = SKColors.Black, IsAntialias = true, TextSize = TipFontSize, Typeface = StratumTheme.Regular };
        float labelW = rows.Max(r => label.MeasureText(r.Label));
        float valueW = rows.Max(r => value.MeasureText(r.Value));
        float gap = labelW > 0 && valueW > 0 ? 8 : 0;
        float lineH = TipFontSize * 1.35f;
        float boxW = TipPad * 2 + labelW + gap + valueW, boxH = TipPad * 2 + lineH * rows.Count;
        if (!DisplayListGeometry.TooltipFits(boxW, boxH, w, h))
        {
            Dispatcher.BeginInvoke(() => ShowNativeTip(rows));
            return;
        }
        var (x, y) = DisplayListGeometry.TooltipOrigin(boxW, boxH, _hoverPos.X, _hoverPos.Y, w, h);
        var box = SKRect.Create((float)x, (float)y, boxW, boxH);
        using var back = new SKPaint { Color = new SKColor(255, 255, 255, 242), IsAntialias = true };
        using var frame = new SKPaint { Color = new SKColor(0, 0, 0, 64), IsAntialias = true, IsStroke = true, StrokeWidth = 1 };
        canvas.DrawRoundRect(box, 4, 4, back);
        canvas.DrawRoundRect(box, 4, 4, frame);
        float baseline = box.Top + TipPad + TipFontSize;
        foreach (var row in rows)
        {
            canvas.DrawText(row.Label, box.Left + TipPad, baseline, label);
            canvas.DrawText(row.Value, box.Left + TipPad + labelW + gap, baseline, value);
            baseline += lineH;
        }
    }

    private void ShowNativeTip(List<TooltipRow> rows)
    {
        // The rows may have been replaced or cleared by the time this runs.
        if (!ReferenceEquals(rows, _hoverRows)) return;
        _nativeTip ??= new ToolTip { Placement = PlacementMode.Mouse };
        _nativeTip.Content = string.Join(Environment.NewLine,
            rows.Select(r => r.Label.Length > 0 ? r.Label + ": " + r.Value : r.Value));
        ToolTip = _nativeTip;
        _nativeTip.IsOpen = true;
    }
}
