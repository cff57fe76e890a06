using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using StratumWin.Model;

namespace StratumWin;

/// <summary>
/// Marks parts of the interface with the area they belong to, and finds the area a gesture landed in,
/// for the licence's interaction notes.
/// </summary>
public static class InteractionTargets
{
    /// <summary>The area an element and everything under it belong to; unset on unmarked elements.</summary>
    public static readonly DependencyProperty AreaProperty = DependencyProperty.RegisterAttached(
        "Area", typeof(InteractionArea?), typeof(InteractionTargets), new PropertyMetadata(null));

    /// <summary>Marks <paramref name="element"/> as <paramref name="area"/>.</summary>
    public static void SetArea(DependencyObject element, InteractionArea area) =>
        element.SetValue(AreaProperty, area);

    /// <summary>The mark set on <paramref name="element"/> itself, if any.</summary>
    public static InteractionArea? GetArea(DependencyObject element) =>
        (InteractionArea?)element.GetValue(AreaProperty);

    /// <summary>
    /// The nearest marked area at or above the gesture's source, walking up through popups to the
    /// element that opened them; failing that, the window's own mark; null when neither is marked.
    /// </summary>
    public static InteractionArea? Of(object originalSource, Window? window)
    {
        for (var node = originalSource as DependencyObject; node != null; node = Parent(node))
        {
            if (GetArea(node) is { } area) return area;
        }
        return window is null ? null : GetArea(window);
    }

    private static DependencyObject? Parent(DependencyObject node)
    {
        if (node is Popup popup) return popup.Parent ?? popup.PlacementTarget;
        if (node is FrameworkElement { Parent: { } logical }) return logical;
        if (node is Visual or Visual3D)
            return VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node);
        return LogicalTreeHelper.GetParent(node);
    }
}
