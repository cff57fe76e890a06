using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Theme;

namespace StratumWin;

/// <summary>
/// The click-to-explain layer over a card: a numbered pin on every visible element that names a
/// catalogued hint (<see cref="Hints.IdProperty"/>) and at every plot pin a surface carries
/// (<see cref="Hints.PlotHintsProperty"/>). Clicking a pin shows its label and help.
/// </summary>
internal sealed class HintsAdorner : Adorner
{
    private const double PinRadius = 9;
    private readonly List<(string Id, Point At)> _pins = new();
    private readonly Popup _popup = new() { StaysOpen = false, Placement = PlacementMode.MousePoint, AllowsTransparency = true };
    private int _lastCount = -1;

    /// <summary>The number the first pin is offset by (the pins of another layer come first).</summary>
    public Func<int>? StartOffset { get; set; }

    /// <summary>Raised when the number of live pins changes.</summary>
    public Action? CountChanged { get; set; }

    public HintsAdorner(UIElement adorned) : base(adorned)
    {
        _popup.PlacementTarget = this;
        // The pins follow the card's own layout.
        adorned.LayoutUpdated += OnLayoutUpdated;
    }

    /// <summary>The pins drawn now.</summary>
    public int LivePinCount()
    {
        CollectPins();
        return _pins.Count;
    }

    /// <summary>Stops following the card and closes an open explanation.</summary>
    public void Detach()
    {
        AdornedElement.LayoutUpdated -= OnLayoutUpdated;
        _popup.IsOpen = false;
    }

    private void OnLayoutUpdated(object? sender, EventArgs e)
    {
        var before = _pins.ToArray();
        CollectPins();
        if (!before.SequenceEqual(_pins)) InvalidateVisual();
    }

    /// <summary>Walks the card's visual tree for named elements and plot pins, in tree order.</summary>
    private void CollectPins()
    {
        _pins.Clear();
        Walk(AdornedElement);
    }

    private void Walk(DependencyObject node)
    {
        if (node is FrameworkElement fe && fe.IsVisible && fe.ActualWidth > 0)
        {
            if (Hints.GetId(fe) is { Length: > 0 } id && HintCatalog.TryGet(id, out _))
            {
                var at = Hints.GetAt(fe) ?? new Point(fe.ActualWidth / 2, fe.ActualHeight / 2);
                if (Place(fe, at) is { } p) _pins.Add((id, p));
            }
            if (Hints.GetPlotHints(fe) is { } plot)
                foreach (var (pinId, x, y) in plot)
                    if (HintCatalog.TryGet(pinId, out _) && Place(fe, new Point(x * fe.ActualWidth, y * fe.ActualHeight)) is { } p)
                        _pins.Add((pinId, p));
        }
        else if (node is UIElement { IsVisible: false })
            return;
        int n = VisualTreeHelper.GetChildrenCount(node);
        for (int i = 0; i < n; i++) Walk(VisualTreeHelper.GetChild(node, i));
    }

    private Point? Place(FrameworkElement fe, Point local)
    {
        if (!AdornedElement.IsAncestorOf(fe) && !ReferenceEquals(fe, AdornedElement)) return null;
        return fe.TransformToAncestor(AdornedElement).Transform(local);
    }

    protected override void OnRender(DrawingContext dc)
    {
        CollectPins();
        int offset = StartOffset?.Invoke() ?? 0;
        var fill = StratumTheme.AccentFill;
        var typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
        double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        for (int i = 0; i < _pins.Count; i++)
        {
            var at = _pins[i].At;
            dc.DrawEllipse(fill, new Pen(Brushes.White, 1.5), at, PinRadius, PinRadius);
            var text = new FormattedText((offset + i + 1).ToString(CultureInfo.CurrentCulture), CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, typeface, 11, StratumTheme.OnAccentText, dpi);
            dc.DrawText(text, new Point(at.X - text.Width / 2, at.Y - text.Height / 2));
        }
        if (_pins.Count != _lastCount)
        {
            _lastCount = _pins.Count;
            CountChanged?.Invoke();
        }
    }

    // Only the pins are drawn, so only a press on a pin reaches here.
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        var p = e.GetPosition(this);
        foreach (var (id, at) in _pins)
        {
            if ((p - at).Length > PinRadius || !HintCatalog.TryGet(id, out var hint)) continue;
            ShowHint(hint.Label, hint.Help);
            e.Handled = true;
            return;
        }
    }

    private void ShowHint(string label, string help)
    {
        var body = new StackPanel { Margin = new Thickness(10), MaxWidth = 320 };
        if (label.Length > 0)
            body.Children.Add(new TextBlock { Text = label, FontWeight = FontWeights.SemiBold, FontSize = StratumTheme.BodySize, TextWrapping = TextWrapping.Wrap });
        body.Children.Add(new TextBlock { Text = help, FontSize = StratumTheme.CalloutSize, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, label.Length > 0 ? 4 : 0, 0, 0) });
        _popup.Child = new Border
        {
            Background = SystemColors.InfoBrush,
            BorderBrush = SystemColors.ActiveBorderBrush,
            BorderThickness = new Thickness(1),
            Child = body,
        };
        _popup.IsOpen = true;
    }
}
