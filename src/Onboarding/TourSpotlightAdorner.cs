using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace StratumWin.Onboarding;

/// <summary>
/// The walk-through's spotlight over the window: a ring around the element that names the hint the
/// current cue spotlights (<see cref="WalkThroughView.SpotlightAnchor"/>). Draws nothing while no
/// such element is on screen, and never takes the pointer.
/// </summary>
public sealed class TourSpotlightAdorner : Adorner
{
    private readonly Window _window;
    private readonly WalkThroughView _view;

    public TourSpotlightAdorner(Window window, WalkThroughView view) : base((UIElement)window.Content)
    {
        _window = window;
        _view = view;
        IsHitTestVisible = false;
        _view.SpotlightChanged += InvalidateVisual;
        _window.LayoutUpdated += OnLayoutUpdated;
    }

    /// <summary>Stops following the walk-through and the window.</summary>
    public void Detach()
    {
        _view.SpotlightChanged -= InvalidateVisual;
        _window.LayoutUpdated -= OnLayoutUpdated;
    }

    private Rect? _drawn;

    private void OnLayoutUpdated(object? sender, EventArgs e)
    {
        if (Target() != _drawn) InvalidateVisual();
    }

    /// <summary>The spotlighted element's box in this adorner's space; null when none shows.</summary>
    private Rect? Target()
    {
        string anchor = _view.SpotlightAnchor;
        if (anchor.Length == 0 || Find(AdornedElement, anchor) is not { } element) return null;
        if (!AdornedElement.IsAncestorOf(element)) return null;
        return element.TransformToAncestor(AdornedElement)
            .TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
    }

    private static FrameworkElement? Find(DependencyObject node, string anchor)
    {
        if (node is UIElement { IsVisible: false }) return null;
        if (node is FrameworkElement fe && Hints.GetId(fe) == anchor && fe.ActualWidth > 0) return fe;
        int n = VisualTreeHelper.GetChildrenCount(node);
        for (int i = 0; i < n; i++)
            if (Find(VisualTreeHelper.GetChild(node, i), anchor) is { } found) return found;
        return null;
    }

    protected override void OnRender(DrawingContext dc)
    {
        _drawn = Target();
        if (_drawn is not { } box) return;
        box.Inflate(6, 6);
        var size = AdornedElement.RenderSize;
        // The window dims around the element, which stays clear inside an accent ring.
        var dim = new CombinedGeometry(GeometryCombineMode.Exclude,
            new RectangleGeometry(new Rect(size)), new RectangleGeometry(box, 6, 6));
        dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(0x55, 0, 0, 0)), null, dim);
        dc.DrawRoundedRectangle(null, new Pen(Theme.StratumTheme.AccentFill, 3), box, 6, 6);
    }
}
