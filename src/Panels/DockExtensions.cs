/*
 * Sets DockPanel.Dock to Top on any UIElement and returns that element for chaining.
 */
using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Panels;

internal static class DockExtensions
{
    public static T DockTop<T>(this T e) where T : UIElement
    {
        DockPanel.SetDock(e, Dock.Top);
        return e;
    }
}
