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
}
