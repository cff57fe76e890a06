/*
 * Wires zoom and pan for the chart. EnableZoom stores a dataset, an analysis id, a geometry getter
 * and a change callback. ZoomWired requires all of these together with EnableMarquee. When wired,
 * the mouse wheel pans a zoomed chart through the dataset using the current geometry string.
 * Escape or the reset adorner calls ResetZoom, and the change callback runs only when the dataset
 * reports that something changed. The file also declares the annotation drop format and the
 * marquee drag fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using StratumWin.Native;

namespace StratumWin.Charts;

public partial class DisplayListChartView
{
    private string _zoomId = "";
    private Dataset? _zoomDs;
    private Func<double, double, string>? _zoomGeometry;
    private Action? _zoomChanged;

    public void EnableZoom(Dataset ds, string analysisId, Func<double, double, string> geometry, Action changed)
    {
        _zoomDs = ds;
        _zoomId = analysisId;
        _zoomGeometry = geometry;
        _zoomChanged = changed;
    }

    /// <summary>
    /// An empty analysis id counts as not wired.
    /// </summary>
    private bool ZoomWired => EnableMarquee && _zoomGeometry is not null && _zoomDs is not null && _zoomId.Length > 0;

    // A throwing geometry getter means a bad frame: no pan.
    private string CurrentZoomGeometry()
    {
        // The geometry is read at the element's current actual size; a missing getter gives "" as
        // well, and OnMouseWheel treats "" as no pan.
        try { return _zoomGeometry?.Invoke(ActualWidth, ActualHeight) ?? ""; }
        catch { return ""; }
    }

    // The adorner is shown exactly while this chart is zoomed.
    private void ShowZoomReset(bool zoomed)
    {
        // The adorner is created lazily on the first zoomed call and only once an adorner layer
        // exists; if none exists, the next call tries again.
        if (zoomed && _zoomReset is null) {
            var layer = AdornerLayer.GetAdornerLayer(this);
            if (layer is not null) {
                _zoomReset = new ZoomResetAdorner(this, ResetZoom);
                layer.Add(_zoomReset);
            }
        }
        // Once created, the adorner is only toggled between Visible and Collapsed and is never
        // removed.
        if (_zoomReset is not null)
            _zoomReset.Visibility = zoomed ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ResetZoom()
    {
        // Also reached from Escape in the constructor, so it must be harmless when zoom is not
        // wired.
        if (!ZoomWired) return;
        _tooltipRepaint = false;
        if (_zoomDs!.ChartZoomReset(_zoomId)) _zoomChanged?.Invoke();
    }

    // Wheel with no modifier pans vertically; shift pans horizontally.
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        // An unwired or unzoomed chart passes the wheel to the base handler, so a containing
        // scroller still scrolls.
        if (!ZoomWired || !_zoomDs!.ChartIsZoomed(_zoomId)) { base.OnMouseWheel(e); return; }
        var geom = CurrentZoomGeometry();
        if (geom.Length == 0) { base.OnMouseWheel(e); return; }
        // One notch is a delta of 120; with 3 scroll lines that gives 120 / 120 × 3 × 16 = 48
        // pixels, and a negative delta gives −48.
        double pixels = e.Delta / 120.0 * SystemParameters.WheelScrollLines * 16.0;
        bool horizontal = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
        _tooltipRepaint = false;
        if (_zoomDs.ChartZoomPan(_zoomId, geom, horizontal ? pixels : 0, horizontal ? 0 : pixels))
            _zoomChanged?.Invoke();
        // Marked handled even when the pan changes nothing, so a containing scroller does not also
        // scroll while the chart is zoomed.
        e.Handled = true;
    }

    // ── Annotation drag target ──────────────────────────────────────
    public event Action<string, Point>? AnnotationDropped;
    /// <summary>
    /// The data format checked by the DragOver and Drop handlers in the constructor.
    /// </summary>
    private const string AnnotationDragFormat = "StratumAnnotationKind";

    private MouseButtonEventHandler? _marqueeUp;
    private bool _dragging;
    private double _dragStartX, _dragCurX, _dragStartY, _dragCurY;
    private string _pressGeometry = "";
    /// <summary>
    /// Reset to 0 by CancelActiveDrag.
    /// </summary>
    private int _pressRoute;
}
