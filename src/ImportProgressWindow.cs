using System.IO;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;

namespace StratumWin;

/// <summary>
/// The modal wait while an importer reads a file on a worker: the file's name, a running bar and
/// Cancel, which asks the engine to stop. The window closes itself when the import returns.
/// </summary>
internal sealed class ImportProgressWindow : Window
{
    private readonly ImportProgress _progress = new();
    private bool _done;

    private ImportProgressWindow(string path)
    {
        Title = Loc.T("Importing");
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var cancel = new Button
        {
            Content = Loc.T("Cancel"), MinWidth = 80, IsCancel = true,
            HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0),
        };
        // The work notices the request and returns; the window closes then.
        cancel.Click += (_, _) => _progress.Cancel();
        Content = new StackPanel
        {
            Margin = new Thickness(20),
            Width = 360,
            Children =
            {
                new TextBlock
                {
                    Text = Loc.Fill("Importing “%@”…", Path.GetFileName(path)),
                    TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(0, 0, 0, 10),
                },
                new ProgressBar { IsIndeterminate = true, Height = 8 },
                cancel,
            },
        };
        // Closing the window before the work returns counts as Cancel; it closes once the work is done.
        Closing += (_, e) =>
        {
            if (_done) return;
            e.Cancel = true;
            _progress.Cancel();
        };
    }

    /// <summary>
    /// Runs <paramref name="work"/> with the window up. Null when the user cancelled or the import
    /// failed; a failure is shown under <paramref name="failTitle"/>. Both are noted for the licence
    /// under <paramref name="kind"/>.
    /// </summary>
    public static Dataset? Import(Window? owner, string path, Func<ImportProgress, Dataset> work,
        string kind, string failTitle)
    {
        var ds = Run(owner, path, work, out var error);
        if (ds is not null) return ds;
        App.License?.NoteImportAbandoned(kind, error is null ? "cancel" : "error");
        if (error is not null) Warn(owner, Loc.T(error.Message), Loc.T(failTitle));
        return null;
    }

    /// <summary>
    /// Runs <paramref name="work"/> with the window up and reports nothing: the dataset, or null
    /// with the failure in <paramref name="error"/> (null when the user cancelled).
    /// </summary>
    internal static Dataset? Run(Window? owner, string path, Func<ImportProgress, Dataset> work, out Exception? error)
    {
        var window = new ImportProgressWindow(path);
        if (owner is { IsVisible: true }) window.Owner = owner;
        else window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        var progress = window._progress;
        Dataset? result = null;
        Exception? failure = null;
        window.Loaded += async (_, _) =>
        {
            try { result = await Task.Run(() => work(progress)); }
            catch (Exception ex) { failure = ex; }
            window._done = true;
            window.Close();
        };
        window.ShowDialog();
        bool cancelled = progress.Token.IsCancellationRequested;
        progress.Dispose();
        if (cancelled)
        {
            // A result that arrived after Cancel is not wanted any more.
            result?.Dispose();
            error = null;
            return null;
        }
        error = failure;
        return result;
    }

    /// <summary>A warning over <paramref name="owner"/>, or on its own when there is none.</summary>
    internal static void Warn(Window? owner, string text, string title)
    {
        if (owner is not null)
            MessageBox.Show(owner, text, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        else
            MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Warning);
    }
}
