using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace StratumWin.Charts;

// The one appearance the native `ZoomResetView` gets from its host (H3, WARP_CHARTS_H3):
// "Reset Zoom", a top-trailing control shown only while the view is zoomed or panned. An
// adorner rather than a child or overlay: the chart WebView2's web content would paint over an
// overlay and eat its clicks; an adorner sits above the adorned element in the window's
// adorner layer and hit-tests at the element's layout position. The button is adorner-local
// DOM, outside `apply(commands:)`: resetting is the host's decision, never a display command.
// Shared by the standalone result window and every panel's chart host.
internal sealed class ZoomResetAdorner : Adorner
{
    private readonly Button _button;
    private readonly VisualCollection _children;

    public ZoomResetAdorner(UIElement chart, Action reset) : base(chart)
    {
        _button = new Button
        {
            Content = Loc.T("Reset Zoom"),
            Padding = new Thickness(8, 1, 8, 1),
            Cursor = Cursors.Arrow, // like a tab pill; the web init keeps the hand for the chart
        };
        _button.Click += (_, e) =>
        {
            reset();
            // Marking the click handled keeps it from bubbling on to the adorned chart, so a reset
            // click never also reaches the chart's own mouse handling.
            e.Handled = true;
        };
        // The button must be a visual child of the adorner, otherwise it is never rendered or
        // hit-tested; the collection and the two overrides below supply that.
        _children = new VisualCollection(this) { _button };
    }

    protected override int VisualChildrenCount => _children.Count;

    protected override Visual GetVisualChild(int index) => _children[index];

    // Top-trailing, with a small inset so the border strokes stay visible around it.
    protected override Size ArrangeOverride(Size finalSize)
    {
        // Measuring against the full adorned size lets the button take its natural size;
        // DesiredSize is only valid after Measure.
        _button.Measure(finalSize);
        var d = _button.DesiredSize;
        // X is the trailing edge less the button width and an 8px inset; the top inset is 6px. For
        // example, a 400-wide chart with an 80-wide button places it at x = 312.
        _button.Arrange(new Rect(finalSize.Width - d.Width - 8, 6, d.Width, d.Height));
        return finalSize;
    }
}
