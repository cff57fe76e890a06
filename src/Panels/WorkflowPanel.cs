using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/// <summary>The window's Workflow dock: the document's workflow as blocks, Record, New, Open,
/// Save, Check and Run over the window's table, the log and a status line.</summary>
public sealed class WorkflowPanel : Border
{
    /// <summary>Close requested by the header ✕.</summary>
    public event Action? CloseRequested;

    private readonly Dataset _ds;
    private readonly Document _document;
    private readonly MainWindow _window;
    private readonly DockPanel _root = new();
    private DockPanel _header;
    private readonly TextBlock _name = new() { Foreground = Brushes.Gray, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
    private readonly ToggleButton _record;
    private readonly WorkflowBlocksPanel _blocks;
    private readonly WorkflowLogPanel _log;
    private readonly TextBlock _status = new() { Margin = new Thickness(10, 4, 10, 6), TextWrapping = TextWrapping.Wrap, Foreground = Brushes.Gray };
    // While the dock shows, the document's workflow is read again now and then, so steps that
    // recording adds appear.
    private readonly DispatcherTimer _poll = new() { Interval = TimeSpan.FromSeconds(1) };

    /// <summary>The dock over <paramref name="ds"/> in <paramref name="window"/>.
    /// <paramref name="currentColumn"/> is the grid's current column; nothing in the dock reads it yet.</summary>
    public WorkflowPanel(Dataset ds, Document document, MainWindow window, Func<int> currentColumn)
    {
        InteractionTargets.SetArea(this, InteractionArea.Workflow);
        _ds = ds;
        _document = document;
        _window = window;
        BorderThickness = new Thickness(1, 0, 0, 0);

        _header = BuildHeader();
        DockPanel.SetDock(_header, Dock.Top);
        _root.Children.Add(_header);

        _record = new ToggleButton { Content = Loc.T("Record"), Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 6, 0),
            ToolTip = Loc.T("Record what you do as steps of the workflow") };
        _record.Click += (_, _) => { _document.RecordWorkflow(_record.IsChecked == true); Poll(); };
        var bar = new WrapPanel { Margin = new Thickness(8, 0, 8, 6) };
        bar.Children.Add(_record);
        bar.Children.Add(Tool("New", () => { WorkflowSaving.StartNew(_window, _document, _ds); Poll(); }));
        bar.Children.Add(Tool("Open…", () => { WorkflowSaving.Open(_window, _document, _ds); Poll(); }));
        bar.Children.Add(Tool("Save", () => { WorkflowSaving.Save(_window, _document, _ds); Poll(); }));
        bar.Children.Add(Tool("Check", () => WorkflowRunFlow.Check(_window, _ds, _document.WorkflowText, _document.WorkflowPath, Say)));
        bar.Children.Add(Tool("Run", Run));
        DockPanel.SetDock(bar, Dock.Top);
        _root.Children.Add(bar);

        _log = new WorkflowLogPanel(_document.WorkflowLog);
        DockPanel.SetDock(_status, Dock.Bottom);
        DockPanel.SetDock(_log, Dock.Bottom);
        _root.Children.Add(_status);
        _root.Children.Add(_log);
        _blocks = new WorkflowBlocksPanel(ds, () => _document.WorkflowText, t => _document.WorkflowText = t,
            () => _document.WorkflowPath, (copy, mode, id) => _window.BuildWorkflowSetupCard(copy, mode, id));
        _root.Children.Add(_blocks);
        Child = _root;

        _poll.Tick += (_, _) => { if (IsVisible) Poll(); };
        Loaded += (_, _) => { Poll(); _poll.Start(); };
        Unloaded += (_, _) => _poll.Stop();
        ReapplyPreferences();
    }

    /// <summary>Title, the workflow's file name and close.</summary>
    private DockPanel BuildHeader()
    {
        var bar = new DockPanel { Margin = new Thickness(12, 8, 8, 8) };
        var close = new Button { Content = "✕", FontSize = 11 * StratumTheme.InterfaceScale, Padding = new Thickness(6, 2, 6, 2),
            Background = Brushes.Transparent, BorderThickness = new Thickness(0), Cursor = Cursors.Hand, ToolTip = Loc.T("Hide Workflow") };
        close.Click += (_, _) => CloseRequested?.Invoke();
        DockPanel.SetDock(close, Dock.Right);
        bar.Children.Add(close);
        var title = new StackPanel { Orientation = Orientation.Horizontal };
        title.Children.Add(new TextBlock { Text = Loc.T("Workflow"), FontSize = StratumTheme.HeadlineSize, FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center });
        if (_name.Parent is Panel old) old.Children.Remove(_name);
        title.Children.Add(_name);
        bar.Children.Add(title);
        return bar;
    }

    private static Button Tool(string key, Action click)
    {
        var button = new Button { Content = Loc.T(key), Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 6, 0) };
        button.Click += (_, _) => click();
        return button;
    }

    private void Say(string text, bool error)
    {
        _status.Text = text;
        _status.Foreground = error ? Brushes.Firebrick : Brushes.Gray;
    }

    /// <summary>A run's log lines, shown in the dock's log (kept with the document).</summary>
    public void NoteLog(IReadOnlyList<string> lines) => _log.Note(lines);

    /// <summary>Reads the document's workflow again: its blocks, its file name and whether it records.</summary>
    public void Poll()
    {
        _record.IsChecked = _document.IsRecordingWorkflow;
        var path = _document.WorkflowPath;
        _name.Text = (path is null ? Loc.T("Untitled") : Path.GetFileNameWithoutExtension(path))
                     + (_document.IsWorkflowEdited ? " •" : "");
        _blocks.Refresh();
    }

    /// <summary>Runs the document's workflow over the window's table, with the answers the
    /// document holds for this run.</summary>
    public void Run()
    {
        var path = _document.WorkflowPath;
        WorkflowRunFlow.Run(_window, _window, _document.WorkflowText, path, path, Say, NoteLog,
            identity: WorkflowCodeTrustQuestion.IdentityOf(path), answers: _document.TakeRunAnswers());
        Poll();
    }

    /// <summary>Width, colours and the header follow the preferences.</summary>
    public void ReapplyPreferences()
    {
        Width = EngineConstants.WorkflowDock.Clamp(Preferences.Load().WorkflowWidth);
        Background = new SolidColorBrush(StratumTheme.WindowBackground);
        BorderBrush = new SolidColorBrush(StratumTheme.Separator);
        var index = _root.Children.IndexOf(_header);
        if (index < 0) return;
        _root.Children.RemoveAt(index);
        _header = BuildHeader();
        DockPanel.SetDock(_header, Dock.Top);
        _root.Children.Insert(index, _header);
    }
}
