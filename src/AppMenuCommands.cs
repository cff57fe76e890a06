using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin;

/// <summary>The shared menu commands every window adopts: one owner
/// per command.</summary>
internal static partial class AppMenuCommands
{
    public static void OpenHelp() => HelpWindow.Show("index");
    public static void OpenTutorial() => Web.Open("https://product.example/tutorial/");
    public static void OpenSampleDatasets() => Web.Open("https://product.example/datasets/");
    public static void ShowAbout(Window owner)
        => new AboutWindow { Owner = owner }.ShowDialog();
    public static void CheckForUpdates() => Updater.CheckForUpdates();

    /// <summary>The preferences window over <paramref name="owner"/>; no caller names a
    /// <paramref name="page"/>.</summary>
    public static void ShowPreferences(Window owner, string? page = null)
        => PreferencesWindow.Present(owner);

    /// <summary>Help ▸ Housing Dashboards: the installed demo document, opened as a sample in a
    /// window of its own.</summary>
    public static void OpenHousingDashboard(Window owner)
    {
        try
        {
            var ds = SampleDataset.Load(SampleDataset.HousingDashboards);
            var window = new MainWindow();
            window.OpenDataset(ds, SampleDataset.HousingDashboards);
            window.Show();
        }
        catch (Exception ex)
        {
            MessageBox.Show(owner, Loc.T(ex.Message), Loc.T("Could not open the dashboards"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>A message to support, in the user's mail program.</summary>
    public static void ContactSupport()
        => Web.Open("mailto:" + App.License?.SupportEmail);

    /// <summary>The Recent chooser, identical in every window: the most
    /// recently opened files, then the clear command. Rebuilt when the
    /// submenu opens so it reflects the work just done.</summary>
    public static void FillOpenRecent(MenuItem menu, Action<string> open)
    {
        // Cleared each time, because the submenu is rebuilt whenever it opens.
        menu.Items.Clear();
        var recent = RecentFiles.Load();
        if (recent.Count == 0)
        {
            // A disabled placeholder means an empty history still shows one line rather than an
            // empty submenu.
            menu.Items.Add(new MenuItem { Header = Loc.T("No Recent Files"), IsEnabled = false });
            return;
        }
        foreach (var path in recent)
        {
            // The header drops the folder and extension. The tooltip keeps the full path, to tell
            // same-named files apart.
            var item = new MenuItem
            {
                Header = Path.GetFileNameWithoutExtension(path),
                ToolTip = path,
            };
            string captured = path;
            item.Click += (_, _) => open(captured);
            menu.Items.Add(item);
        }
        // The separator and the Clear command appear only when there is at least one entry.
        menu.Items.Add(new Separator());
        var clear = new MenuItem { Header = Loc.T("Clear Recent Items") };
        clear.Click += (_, _) => RecentFiles.Clear();
        menu.Items.Add(clear);
    }

    /// <summary>Quit is an application-session act: the open document
    /// windows are closed first, and the application shuts down only
    /// when none cancels.</summary>
    public static void QuitApplication()
    {
        // A false result means some window cancelled its close, and the application keeps running.
        if (CloseDocumentWindows())
            Application.Current?.Shutdown();
    }

    /// <summary>Closes every document window, each asking about its unsaved work; false as soon
    /// as one stays open.</summary>
    public static bool CloseDocumentWindows()
    {
        if (Application.Current is not { } app) return true;
        foreach (var window in app.Windows.OfType<MainWindow>().ToList())
        {
            window.Close();
            if (!window.HasClosed) return false;
        }
        return true;
    }

    /// <summary>Whether any session window holds work the cascade would
    /// ask about.</summary>
    public static bool AnyUnsavedWork()
        => Application.Current is { } app
           && app.Windows.OfType<MainWindow>().Any(w => w.HoldsUnsavedWork);
}
