using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Controls;

/// <summary>Dock helpers so panel code reads declaratively instead of threading
/// attached properties through nested initializers.</summary>
internal static class DockExt
{
    /// <summary>
    /// Returns the same element so the dock can be set inline inside a Children.Add call or
    /// initializer.
    /// </summary>
    public static T Top<T>(this T el) where T : UIElement
    {
        DockPanel.SetDock(el, Dock.Top);
        return el;
    }

    public static T Bottom<T>(this T el) where T : UIElement
    {
        DockPanel.SetDock(el, Dock.Bottom);
        return el;
    }
}
