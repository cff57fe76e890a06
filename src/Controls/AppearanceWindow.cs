/*
 * Helpers that find the first visible ChartInspectorPanel or TextCardInspector under a root by a
 * depth-first walk of the logical tree, take it out of its parent and put it back, and add or
 * remove a handler on its CloseRequested event. Detach and Attach know three kinds of parent
 * (Panel, ContentControl, Decorator) and do nothing for any other. Removing a handler only works
 * when Subscribe gets the same delegate instance that was added.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Panels;

namespace StratumWin.Controls;

/// <summary>
/// The picture's inspector in a window of its own. The panel is one set of controls
/// wherever it lives: it is detached from its host, framed, and handed back when the
/// window closes.
/// </summary>
internal static class AppearanceWindow
{
    static FrameworkElement? Find(DependencyObject root)
    {
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
        {
            // A hidden inspector is not returned, but the walk still goes on into its children
            // below.
            if (child is FrameworkElement el && el.Visibility == Visibility.Visible &&
                el is ChartInspectorPanel or TextCardInspector)
                return el;
            // Children are searched before later siblings, so the hit is the first match in
            // logical order.
            if (Find(child) is { } hit) return hit;
        }

        return null;
    }

    static void Detach(FrameworkElement inspector, DependencyObject home)
    {
        switch (home)
        {
            case Panel p:
                p.Children.Remove(inspector);
                break;
            case ContentControl c:
                c.Content = null;
                break;
            case Decorator d:
                d.Child = null;
                break;
        }
    }

    static void Attach(FrameworkElement inspector, DependencyObject home, int index)
    {
        switch (home)
        {
            case Panel p:
                // The clamp keeps the index in range: index 5 with 3 children inserts at 3, the
                // end, and a negative index inserts at 0.
                p.Children.Insert(Math.Clamp(index, 0, p.Children.Count), inspector);
                break;
            case ContentControl c:
                c.Content = inspector;
                break;
            case Decorator d:
                d.Child = inspector;
                break;
        }
    }

    /// <summary>
    /// Passing on as true adds the handler and false removes it; any other element type is ignored.
    /// </summary>
    static void Subscribe(FrameworkElement inspector, System.Action close, bool on)
    {
        switch (inspector)
        {
            case ChartInspectorPanel charts:
                if (on) charts.CloseRequested += close;
                else charts.CloseRequested -= close;
                break;
            case TextCardInspector { } text:
                if (on) text.CloseRequested += close;
                else text.CloseRequested -= close;
                break;
        }
    }
}
