/*
 * Draws a workflow script as a vertical chart of blocks, with a shelf of variables above it and a
 * block palette beside it, and turns keys and drag-and-drop into edits. Refresh reads the script
 * through the supplied getter and parses it with WorkflowScripts.Blocks. It rebuilds the chart
 * only when the text changed or a redraw is forced. Lanes of blocks are separated by drop gaps
 * whose index paths say where a dropped block or palette kind goes, and Dropped turns each drop
 * into a move or an add. The palette can sit on any of four sides, and the chosen side is kept in
 * user preferences.
 */
using System.Windows;
using System.Windows.Controls;
using System.Text.Json;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using StratumWin.Native;
using StratumWin.Theme;
using StratumWin.Controls;

namespace StratumWin.Panels;

/// <summary>
/// Block view of one script: a block is drawn for every step the engine
/// recognized, and edits go back through the engine.
/// </summary>
public sealed partial class WorkflowBlocksPanel : Grid
{
    private readonly Dataset _ds;
    /// <summary>
    /// Reads the current script text; Refresh compares its result with _drawn to decide whether to
    /// redraw.
    /// </summary>
    private readonly Func<string> _text;
    private readonly Action<string> _setText;
    private readonly Func<string> _file;
    private readonly Func<Dataset, string, string, object> _cardPanel;
    /// <summary>
    /// Shelf of script variables, cleared on every redraw and filled again by DrawShelf after a
    /// successful parse.
    /// </summary>
    private readonly WrapPanel _shelf = new() { Margin = new Thickness(8) };
    private readonly bool _canRecord;
    private readonly ScrollViewer _tileHost = new() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    private readonly Border _shelfBar;
    private readonly StackPanel _chart;
    private readonly ScrollViewer _scroll;
    private readonly TextBlock _problem;
    private readonly DockPanel _chartArea;
    private readonly DockPanel _palette;
    private readonly GridSplitter _splitter;
    /// <summary>
    /// Drag data format names: a block drag carries the block's index path as a List&lt;int&gt;,
    /// and a palette drag carries a kind name string. Droppable accepts only these two formats, so
    /// a variable drag never lights a gap.
    /// </summary>
    private const string BlockFormat = "StratumWorkflowBlock";
    private const string VariableFormat = "StratumWorkflowVariable";
    private const string PaletteFormat = "StratumWorkflowPalette";
    /// <summary>
    /// Script text last handed to the parser. It is set before parsing, so a script that fails to
    /// parse is not parsed again until it changes or Refresh is forced.
    /// </summary>
    private string? _drawn;
    /// <summary>
    /// Index path of the selected block. It is the target of Delete and Backspace, and of palette
    /// adds that have no gap path.
    /// </summary>
    private List<int>? _selected;
    /// <summary>
    /// Name of the highlighted variable. Refresh passes the matching variable to every block, or
    /// null when no variable has this name any more.
    /// </summary>
    private string? _lit;
    private List<WorkflowPaletteKindDto> _kinds = new();
    /// <summary>
    /// Lights or hides the drop mark of the last gap in the top lane. Gap sets it and every redraw
    /// resets it, so it never points at a gap from an old chart.
    /// </summary>
    private Action<bool>? _endGapLit;
    /// <summary>
    /// Number of top-level blocks, so a drop on the empty area below the chart lands at path
    /// [_topCount], after the last block.
    /// </summary>
    private int _topCount;

    public WorkflowBlocksPanel(Dataset ds, Func<string> text, Action<string> setText, Func<string> file,
        Func<Dataset, string, string, object> cardPanel, bool canRecord = true)
    {
        // canRecord picks the empty-chart hint; without it the hint does not mention Record.
        _canRecord = canRecord;
        _ds = ds; _text = text; _setText = setText; _file = file; _cardPanel = cardPanel;
        Focusable = true;

        _shelfBar = new Border
        {
            BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 0, 0, 1),
            Child = _shelf,
        };
        _problem = new TextBlock
        {
            Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(8), Visibility = Visibility.Collapsed,
        };
        _chart = new StackPanel { Margin = new Thickness(12) };
        var endZone = new Border { Background = Brushes.Transparent, AllowDrop = true, Child = _chart };
        _scroll = new ScrollViewer { Content = endZone, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        // Keeps the drop zone at least as tall as the visible area, so the empty space under a
        // short chart still accepts drops.
        _scroll.SizeChanged += (_, _) => endZone.MinHeight = _scroll.ViewportHeight;
        // Gaps mark their own DragEnter as handled, so this runs only over empty space, where it
        // lights the end gap to show where the drop will land.
        endZone.DragEnter += (_, e) => { if (Droppable(e)) _endGapLit?.Invoke(true); };
        endZone.DragLeave += (_, _) => _endGapLit?.Invoke(false);
        endZone.Drop += (_, e) =>
        {
            _endGapLit?.Invoke(false);
            // Skips a drop that a gap already took, so one drop never becomes two edits.
            if (e.Handled) return;
            Dropped(e, new List<int> { _topCount });
            e.Handled = true;
        };

        DockPanel.SetDock(_shelfBar, Dock.Top);
        DockPanel.SetDock(_problem, Dock.Bottom);
        _chartArea = new DockPanel();
        _chartArea.Children.Add(_shelfBar);
        _chartArea.Children.Add(_problem);
        // Added last so it fills the space between the shelf on top and the problem text at the
        // bottom.
        _chartArea.Children.Add(_scroll);

        _palette = new DockPanel();
        BuildPalette();
        _splitter = new GridSplitter { Background = Brushes.LightGray, ResizeBehavior = GridResizeBehavior.PreviousAndNext };

        // Arrange gets the saved side, or the engine default when the saved value is not one of
        // the four sides.
        Arrange(Side());
        Loaded += (_, _) => Refresh();

        KeyDown += (_, e) =>
        {
            // Backspace deletes too. Nothing happens without a selection, and the selection is
            // cleared afterwards because its path may no longer name a block.
            if ((e.Key == Key.Delete || e.Key == Key.Back) && _selected != null)
            {
                Edit("delete", _selected);
                _selected = null;
                e.Handled = true;
            }
        };
    }

    /// <summary>Redraws the chart when the script text changed, or always
    /// when forced.</summary>
    public void Refresh(bool force = false)
    {
        // A null script is treated as empty, so both the comparison and the parser get a string.
        var script = _text() ?? "";
        if (!force && script == _drawn) return;
        _drawn = script;
        var parsed = WorkflowScripts.Blocks(script);

        // Every redraw rebuilds the chart, the shelf and the end-gap hook from scratch.
        _chart.Children.Clear();
        _shelf.Children.Clear();
        _endGapLit = null;
        // On a parse failure the shelf is hidden and the chart shows only the message followed by
        // the parser's error.
        if (!parsed.Ok)
        {
            _shelfBar.Visibility = Visibility.Collapsed;
            _chart.Children.Add(new TextBlock
            {
                Text = Loc.T("A line of the script does not read, so it cannot be drawn as blocks. Fix it in the script.") + "\n\n" + parsed.Error,
                Foreground = Brushes.Gray, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center,
                Margin = new Thickness(8),
            });
            return;
        }
        DrawShelf(parsed.Variables);
        var lit = parsed.Variables.FirstOrDefault(v => v.Name == _lit);
        // An empty script still gets a top lane below this hint, and that lane's single gap is the
        // end gap, so the first block can be dropped.
        if (parsed.Blocks.Count == 0)
            _chart.Children.Add(new TextBlock
            {
                Text = Loc.T(_canRecord ? "No steps yet. Press Record, or drag a block from the palette, and it appears here." : "No steps yet. Drag a block from the palette, and it appears here."),
                Foreground = Brushes.Gray, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center,
                Margin = new Thickness(8),
            });
        // Stored before the lane is drawn; with three top-level blocks the end drop path is [3].
        _topCount = parsed.Blocks.Count;
        _chart.Children.Add(Lane(parsed.Blocks, new List<int>(), lit, top: true));
    }

    /// <summary>
    /// Reads the palette side from preferences on each call. A missing or unknown value falls back
    /// to the engine default.
    /// </summary>
    private static string Side()
    {
        var p = Model.Preferences.Load();
        return p.WorkflowPaletteSide is "left" or "right" or "top" or "bottom"
            ? p.WorkflowPaletteSide : EngineConstants.WorkflowPaletteSide;
    }

    private void BuildPalette()
    {
        // Palette kinds are cached so KindNamed can turn a dropped kind name back into its entry.
        _kinds = WorkflowScripts.Palette();
        var head = new DockPanel { Margin = new Thickness(8, 6, 8, 6) };
        var move = new Button { Content = "\uE90C", FontFamily = new FontFamily("Segoe MDL2 Assets"),
            Background = Brushes.Transparent, BorderThickness = new Thickness(0), Padding = new Thickness(4, 2, 4, 2),
            ToolTip = Loc.T("Move the palette to another side of the chart") };
        move.Click += (_, _) =>
        {
            // Steps clockwise: right, bottom, left, top, then back to right. Any other stored
            // value also goes to right.
            var side = Side() switch { "right" => "bottom", "bottom" => "left", "left" => "top", _ => "right" };
            // Saves before rearranging, so the next click and the next panel start from the new
            // side.
            var pref = Model.Preferences.Load(); pref.WorkflowPaletteSide = side; pref.Save();
            Arrange(side);
        };
        DockPanel.SetDock(move, Dock.Right);
        head.Children.Add(move);
        head.Children.Add(new TextBlock { Text = Loc.T("Block Palette"), Foreground = Brushes.Gray, VerticalAlignment = VerticalAlignment.Center });
        var headBar = new Border
        {
            BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 0, 0, 1), Child = head,
        };
        DockPanel.SetDock(headBar, Dock.Top);
        _palette.Children.Add(headBar);
        _palette.Children.Add(_tileHost);
    }

    private void AddKind(WorkflowPaletteKindDto kind, List<int>? path)
    {
        // A kind with a fixed item for gaps skips the dialog; otherwise the user picks an item,
        // and cancelling adds nothing.
        var item = kind.InAGap ?? ChooseItem(kind);
        if (item == null) return;
        // Card items go through card set-up instead of a direct add; without a gap path they are
        // placed after the selection.
        if (item.StartsWith("card:", StringComparison.Ordinal))
        {
            SetUpCard(path ?? PlaceAfterSelected(), item);
            return;
        }
        // A gap path takes precedence over the selection as the insertion point.
        if (path != null) Edit("add", item, path);
        else Edit("add", item, _selected);
        // A non-negative result names a script language the item needs, and
        // InterpreterQuestion.Ensure is called with it. A negative result skips that step.
        var neededLanguage = StratumNative.WorkflowItemLanguage(item);
        if (neededLanguage >= 0)
            InterpreterQuestion.Ensure(Window.GetWindow(this), neededLanguage);
    }

    /// <summary>
    /// Null for a name that is not in the cached palette, so an unknown dropped kind is ignored.
    /// </summary>
    private WorkflowPaletteKindDto? KindNamed(string name) => _kinds.FirstOrDefault(k => k.Kind == name);

    /// <summary>Asks which item of a palette kind to add; null when the
    /// dialog is cancelled.</summary>
    private string? ChooseItem(WorkflowPaletteKindDto kind)
    {
        // Set by a row click just before the dialog closes, and returned only when ShowDialog
        // gives true.
        string? picked = null;
        var dialog = new Window
        {
            Title = Loc.T(kind.TitleKey), Width = 380, Height = 520,
            ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = Window.GetWindow(this), ShowInTaskbar = false,
            Background = System.Windows.SystemColors.WindowBrush,
            FontSize = Theme.StratumTheme.BodySize,
        };
        var filter = new TextBox { Margin = new Thickness(0, 0, 0, 8) };
        var rows = new StackPanel();
        // Rebuilds the rows from kind.Choices on every filter change, matching the trimmed filter
        // text against each choice's id (empty when null) and its title.
        void Build()
        {
            rows.Children.Clear();
            var q = filter.Text.Trim();
            void List(IEnumerable<WorkflowInsertMenu> group)
                { foreach (var c in group) if (Find.Hit(c.Id ?? "", c.Title, q)) rows.Children.Add(ItemRow(c.Title, c.Id!)); }
            List(kind.Choices);

            // A filter that matches nothing shows a grey note instead of an empty list.
            if (rows.Children.Count == 0)
                rows.Children.Add(new TextBlock { Text = Loc.T("No matches."), Foreground = Brushes.Gray });
        }
        Button ItemRow(string title, string id)
        {
            var row = new Button
            {
                Content = new TextBlock { Text = title }, Padding = new Thickness(6, 3, 6, 3),
                HorizontalContentAlignment = HorizontalAlignment.Left,
            };
            // Setting DialogResult closes the modal dialog with true, so ShowDialog returns and
            // the picked id is used.
            row.Click += (_, _) => { picked = id; dialog.DialogResult = true; };
            return row;
        }
        filter.TextChanged += (_, _) => Build();
        Build();
        // IsCancel lets Escape and this button close the dialog without a result, which ChooseItem
        // returns as null.
        var cancel = new Button { Content = Loc.T("Cancel"), MinWidth = 92, IsCancel = true,
            Padding = new Thickness(0, 5, 0, 5), HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
        var panel = new DockPanel { Margin = new Thickness(16) };
        DockPanel.SetDock(filter, Dock.Top);
        DockPanel.SetDock(cancel, Dock.Bottom);
        panel.Children.Add(filter);
        panel.Children.Add(cancel);
        panel.Children.Add(new ScrollViewer { Content = rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        dialog.Content = panel;
        dialog.Loaded += (_, _) => filter.Focus();
        return dialog.ShowDialog() == true ? picked : null;
    }

    /// <summary>One lane of blocks with a drop gap before, between and after
    /// them; each gap's path is the prefix plus its position.</summary>
    private UIElement Lane(List<WorkflowBlockDto> blocks, List<int> prefix, WorkflowVariableDto? lit, bool top = false)
    {
        var stack = new StackPanel();
        // Gap paths are the prefix plus a position: for prefix [2] and three blocks the gaps are
        // [2,0], [2,1], [2,2] and [2,3], with the blocks between them. In the top lane, the gap
        // after the last block is the end gap, or the single gap when the lane is empty. A gap
        // draws a stem when the block below it has StemAbove.
        stack.Children.Add(Gap(prefix.Append(0).ToList(), first: true, end: top && blocks.Count == 0, stem: blocks.Count > 0 && blocks[0].StemAbove));
        for (var i = 0; i < blocks.Count; i++)
        {
            stack.Children.Add(Block(blocks[i], lit));
            stack.Children.Add(Gap(prefix.Append(i + 1).ToList(), first: false, end: top && i == blocks.Count - 1, stem: i + 1 < blocks.Count && blocks[i + 1].StemAbove));
        }
        return stack;
    }

    /// <summary>
    /// Only block moves and palette kinds can land in a gap.
    /// </summary>
    private static bool Droppable(DragEventArgs e) =>
        e.Data.GetDataPresent(BlockFormat) || e.Data.GetDataPresent(PaletteFormat);

    private void Dropped(DragEventArgs e, List<int> path)
    {
        // A block drag moves the block from its own path to the gap's path. A palette drag adds
        // its kind and passes the gap's path, so the new item goes into that gap.
        if (e.Data.GetData(BlockFormat) is List<int> moved) Edit("move", moved, path);
        else if (e.Data.GetData(PaletteFormat) is string kind && KindNamed(kind) is { } k)
            AddKind(k, path);
    }

    /// <summary>Where a block goes. Only the gap lights up while something
    /// is dragged over it.</summary>
    private UIElement Gap(List<int> path, bool first, bool end, bool stem)
    {
        // Hidden rather than Collapsed, so showing the mark does not change the gap's height or
        // shift the chart.
        var mark = new Grid { Visibility = Visibility.Hidden };
        var inner = new Grid();
        if (stem)
            inner.Children.Add(new Rectangle { Width = 1.5, Fill = Brushes.LightGray, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Stretch });
        inner.Children.Add(mark);
        mark.Children.Add(new Rectangle { Height = 3, RadiusX = 1.5, RadiusY = 1.5, Fill = SystemColors.HighlightBrush, VerticalAlignment = VerticalAlignment.Center });
        mark.Children.Add(new Ellipse { Width = 9, Height = 9, Fill = SystemColors.HighlightBrush,
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center });
        var gap = new Border
        {
            Height = first ? 10 : 18,
            Background = Brushes.Transparent,
            AllowDrop = true,
            Child = inner,
        };
        // Only the end gap exposes its mark, so drags over the empty zone below the chart light
        // this gap.
        if (end) _endGapLit = on => mark.Visibility = on ? Visibility.Visible : Visibility.Hidden;
        // Marked handled even when the data cannot be dropped, so the empty zone below does not
        // also light the end gap.
        gap.DragEnter += (_, e) => { if (Droppable(e)) mark.Visibility = Visibility.Visible; e.Handled = true; };
        gap.DragLeave += (_, e) => { mark.Visibility = Visibility.Hidden; e.Handled = true; };
        // Marked handled so the empty zone's handler does not add the same drop a second time at
        // the end.
        gap.Drop += (_, e) =>
        {
            mark.Visibility = Visibility.Hidden;
            Dropped(e, path);
            e.Handled = true;
        };
        return gap;
    }

    /// <summary>
    /// Shows a message under the chart; an empty string hides the area.
    /// </summary>
    private void Say(string text)
    {
        _problem.Text = text;
        _problem.Visibility = text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Maps a block kind to an icon character of the Segoe MDL2 Assets font; any kind not listed
    /// gets the default icon.
    /// </summary>
    private static string Glyph(string kind) => kind switch
    {
        "card" => "\uE9D9", "table" => "\uE8A9", "file" => "\uE8A5", "rows" => "\uE8FD",
        "value" or "columns" => "\uE94E", "ask" => "\uE897", "loop" => "\uE8EE",
        "condition" => "\uE8AB", "run" or "function" => "\uE768", "code" => "\uE943", _ => "\uE80A",
    };

    /// <summary>
    /// Icons for palette kinds. Several reuse the block icons by passing a block kind to Glyph, and
    /// unlisted kinds get the code icon.
    /// </summary>
    private static string KindGlyph(string kind) => kind switch
    {
        "open" => "\uE8B7", "export" => "\uE898", "analysis" => "\uE9F9", "rows" => Glyph("rows"),
        "columns" => Glyph("data"), "table" => Glyph("table"), "chart" => Glyph("card"), "results" => "\uF0E2",
        "fromCard" => "\uE896",
        "variable" => Glyph("columns"), "forEach" => Glyph("loop"),
        "condition" => Glyph("condition"), "function" => Glyph("function"), _ => Glyph("code"),
    };

    /// <summary>
    /// Accent colour for each block kind; unlisted kinds are steel blue.
    /// </summary>
    private static SolidColorBrush Tint(string kind) => kind switch
    {
        "card" => Brushes.MediumPurple, "file" => Brushes.Sienna,
        "value" or "columns" or "ask" => Brushes.DarkOrange,
        "loop" or "run" or "condition" or "function" => Brushes.SeaGreen,
        "code" => Brushes.Gray,
        _ => Brushes.SteelBlue,
    };
}
