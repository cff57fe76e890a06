using Microsoft.Win32;
using StratumWin.Native;
using StratumWin.Panels;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace StratumWin;

/// <summary>The workflow in its own window: the script, shared with the block view, the target
/// table, Check and Run, the result log, Save/Save As and the favorite star.</summary>
public sealed partial class WorkflowEditorWindow : Window
{
    private string _script;
    private readonly System.Windows.Controls.ContentControl _blocksHost;   // the block view
    private Dataset? _noTable;   // the empty table used when no window with a table is chosen
    private readonly ComboBox _target;
    private readonly TextBlock _status;
    private readonly Controls.WorkflowLogPanel _log;
    private string? _filePath;   // null until saved
    private readonly string _opened;   // the text as opened
    private readonly string _identity;   // the file's own identity, the key of its column-type store
    private Button _favorite;
    private TextBlock _favoriteGlyph;

    /// <summary>Status under the log: ordinary text, or the error brush.</summary>
    public void Say(string text, bool error)
    {
        _status.Text = text;
        _status.Foreground = error ? ErrorBrush : Brushes.Gray;
    }

    /// <summary>With no file the workflow is shown as Untitled.</summary>
    private void UpdateTitle() => Title = _filePath is null ? Loc.T("Untitled Workflow") : Path.GetFileName(_filePath);

    private static readonly Brush ErrorBrush = Brushes.Firebrick;

    internal static void OpenChoosingFile(Window owner)
    {
        var dialog = new OpenFileDialog
        {
            Filter = DatasetIO.WorkflowFilter,
        };
        if (dialog.ShowDialog(owner) != true) { return; }
        Open(owner, dialog.FileName);
    }

    /// <summary>The star: filled when the saved file is a favorite, disabled until the workflow is saved.</summary>
    private void ShowFavorite()
    {
        // A workflow is never a favorite before it has a path.
        var favorite = _filePath is { } file && WorkflowFavoritesMenu.Contains(file);
        _favoriteGlyph.Text = favorite ? "\uE735" : "\uE734";
        _favorite.IsEnabled = _filePath != null;
        _favorite.ToolTip = Loc.T(_filePath == null ? "Save the workflow to make it a favorite"
            : favorite ? "Remove from File ▸ Favorite Workflows" : "Add to File ▸ Favorite Workflows, to run on any table");
    }

    private void Check() => WorkflowRunFlow.Check(this, SelectedWindow?.CurrentDataset, _script, _filePath,
        (text, isError) => Say(text, isError));

    private void Run(bool asNew = false)
    {
        // The file path is passed twice, once as the file and once for the source; identity keys
        // the column-type store.
        WorkflowRunFlow.Run(this, SelectedWindow, _script, _filePath, _filePath,
            (text, error) => Say(text, error), log: _log.Note, asNew: asNew, identity: _identity);
    }

    private sealed class RelayCommand : ICommand
    {
        private readonly Action _run;
        public RelayCommand(Action run) => _run = run;
        /// <summary>
        /// Always executable, so there is nothing to raise.
        /// </summary>
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => _run();
    }

    private void OpenClicked(object a, RoutedEventArgs b) => OpenChoosingFile(this);

    private void CheckClicked(object a, RoutedEventArgs b) => Check();

    private void RunClicked(object a, RoutedEventArgs b) => Run();

    private void RunAsNewTable() => Run(asNew: true);

    /// <summary>
    /// An unsaved workflow has nowhere to save to, so plain Save becomes Save As.
    /// </summary>
    private void SaveClicked(object a, RoutedEventArgs b) => Save(saveAs: _filePath == null);

    private void SaveAsClicked(object a, RoutedEventArgs b) => Save(saveAs: true);

    private void FavoriteClicked(object a, RoutedEventArgs b)
    {
        // Without a path the star is disabled, so only the display is refreshed.
        if (_filePath is { } file) { WorkflowFavoritesMenu.Toggle(file); }
        ShowFavorite();
    }

    /// <summary>Refills the targets, keeping the chosen window.</summary>
    private void WindowsChanged(object a, EventArgs b) => FillTargets(SelectedWindow);

    private void TargetChanged(object a, System.Windows.Controls.SelectionChangedEventArgs b) => ShowBlocks();

    /// <summary>
    /// The empty table is created lazily and only once, so it is released when the window goes.
    /// </summary>
    private void DisposeNoTable(object a, EventArgs b) => _noTable?.Dispose();

    private void SaveCommand() => Save(saveAs: _filePath == null);

    private void ShowBlocks()
    {
        // With no chosen window the same empty table is reused across refreshes rather than
        // rebuilt each time.
        var dataset = SelectedWindow?.CurrentDataset ?? (_noTable ??= Dataset.Empty());
        _blocksHost.Content = new WorkflowBlocksPanel(
            dataset,
            // the buffer is the rule: the cards edit THIS string, the text view shows it
            () => _script, t => _script = t,
            () => _filePath,
            // the chosen window builds the card, else the first open one; with none, a hint
            (copy, mode, id) => (SelectedWindow ?? Application.Current.Windows.OfType<MainWindow>().FirstOrDefault())?.BuildWorkflowSetupCard(copy, mode, id)
                    ?? new TextBlock { Text = Loc.T("Open a table to set up this card."), Margin = new Thickness(16) },
            canRecord: false);
    }

    /// <summary>The open windows with a table, after a "None" entry; the given window stays selected.</summary>
    private void FillTargets(MainWindow? select)
    {
        var open = new List<Target> { new(null, Loc.T("None")) };
        foreach (var window in Application.Current.Windows.OfType<MainWindow>())
        {
            if (window.CurrentDataset is { } dataset) { open.Add(new Target(window, dataset.Name)); }
        }
        _target.ItemsSource = open;
        // Matching by reference; a null select must not match the None entry's null window by this
        // path, so it falls to open[0].
        _target.SelectedItem = open.FirstOrDefault(t => ReferenceEquals(t.Window, select) && select != null) ?? open[0];
    }

    /// <summary>The chosen window: null is None.</summary>
    private MainWindow? SelectedWindow => (_target.SelectedItem as Target)?.Window;

    /// <summary>One line of the targets menu.</summary>
    private sealed record Target(MainWindow? Window, string Label)
    {
        /// <summary>
        /// The combo box shows items through ToString, so the label is what appears in the menu.
        /// </summary>
        public override string ToString() => Label;
    }
}
