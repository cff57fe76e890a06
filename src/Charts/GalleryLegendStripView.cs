using System.Windows;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using StratumWin.Native;

namespace StratumWin.Charts;

/// <summary>
/// The gallery's legend strip, drawn beside a panel. It is shown only when
/// its legend says so.
/// </summary>
public sealed class GalleryLegendStripView : SKElement
{
    private GalleryLegend _legend;

    public GalleryLegend Legend
    {
        get => _legend;
        set
        {
            _legend = value;
            // A null legend hides the strip, the same as a legend that is not shown.
            Visibility = value?.IsShown == true ? Visibility.Visible
                : Visibility.Collapsed;
            // Collapsing or showing the strip changes the layout, so a new measure is needed, not
            // only a redraw.
            InvalidateMeasure();
            InvalidateVisual();
        }
    }

    /// <summary>The legend's height at the offered width, as the engine lays it out; none while
    /// hidden.</summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        double w = double.IsInfinity(availableSize.Width) ? ActualWidth : availableSize.Width;
        if (_legend?.IsShown != true || w <= 0) return new Size(0, 0);
        return new Size(0, Math.Ceiling(_legend.Height(w)));
    }

    /// <summary>Replays the engine's legend list at the element's logical width.</summary>
    protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
    {
        base.OnPaintSurface(e);
        double w = ActualWidth, h = ActualHeight;
        if (_legend?.IsShown != true || w <= 0 || h <= 0) return;
        var canvas = e.Surface.Canvas;
        canvas.Save();
        canvas.Scale((float)(e.Info.Width / w), (float)(e.Info.Height / h));
        DisplayListReplayer.Replay(canvas, _legend.DisplayList(w));
        canvas.Restore();
    }
}
