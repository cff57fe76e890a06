using System.Windows;
using System.Windows.Media;
using StratumWin.Theme;

namespace StratumWin.Controls;

internal static partial class DataDialogUi
{
    /// <summary>Gives a data dialog the shell's look: the title, a fixed width, the height of its
    /// content, centred on its owner.</summary>
    public static void Dress(Window w, string title, double width)
    {
        w.Title = Loc.T(title);
        w.Width = width;
        w.SizeToContent = SizeToContent.Height;
        w.ResizeMode = ResizeMode.NoResize;
        w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        w.ShowInTaskbar = false;
        w.FontFamily = new FontFamily("Segoe UI");
        w.FontSize = 13 * StratumTheme.InterfaceScale;
        w.Background = Brushes.White;
    }

    /// <summary>Runs <paramref name="changed"/> whenever a check box inside <paramref name="host"/>
    /// is checked or cleared.</summary>
    public static void OnChecks(UIElement host, Action changed)
    {
        host.AddHandler(System.Windows.Controls.Primitives.ToggleButton.CheckedEvent, new RoutedEventHandler((_, _) => changed()));
        host.AddHandler(System.Windows.Controls.Primitives.ToggleButton.UncheckedEvent, new RoutedEventHandler((_, _) => changed()));
    }
}
