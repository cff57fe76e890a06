using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Wpf;

namespace StratumWin;

/// <summary>The manual installed beside the program (its Help folder, one page per topic), in one
/// window that each Help command brings forward on its topic.</summary>
internal sealed class HelpWindow : Window
{
    private static HelpWindow? _open;
    private readonly WebView2 _view = new();

    /// <summary>Where the help pages are installed.</summary>
    public static string Folder => Path.Combine(AppContext.BaseDirectory, "Help");

    private HelpWindow()
    {
        Title = Loc.T("Stratum Help");
        Width = 900;
        Height = 700;
        Content = _view;
        Closed += (_, _) => _open = null;
    }

    /// <summary>Shows the page of <paramref name="topic"/>; says so when the pages are not installed.</summary>
    public static void Show(string topic)
    {
        var page = Path.Combine(Folder, topic + ".html");
        if (!File.Exists(page))
        {
            MessageBox.Show(Loc.Fill("The help pages are not installed (they belong in %@).", Folder),
                Loc.T("Stratum Help"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        _open ??= new HelpWindow();
        _open._view.Source = new Uri(page);
        _open.Show();
        _open.Activate();
    }
}
