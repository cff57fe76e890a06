using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

internal static class WorkflowControlDialogs
{
    /// <summary>
    /// Each pair holds the stored value first and the label shown for it second.
    /// </summary>
    private static readonly (string Value, string Label)[] Overs =
    {
        ("variables", "Each variable"), ("files", "Each file"),
        ("folder", "Every file in a folder"), ("tableColumns", "Every column of a table"),
        ("namedSets", "Every named set"),
    };

    /// <summary>Labelled rows, for a dialog's settings.</summary>
    private static (Grid Grid, System.Action<string, UIElement> Add) Rows()
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Labels sit in the auto-sized first column; controls fill the second, one row per call,
        // in call order.
        return (grid, (label, control) =>
        {
            // The row index is read before the definition is added, so the first call fills row 0.
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock
            {
                Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 6, 10, 4),
            };
            Grid.SetRow(text, row); Grid.SetRow(control, row); Grid.SetColumn(control, 1);
            grid.Children.Add(text); grid.Children.Add(control);
        });
    }

    /// <summary>A single line of text, written back as it changes.</summary>
    private static TextBox Box(string text, System.Action<string> set, double width = 220)
    {
        var box = new TextBox
        {
            Text = text, MinWidth = width, HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 4, 0, 4),
        };
        // The initial text is set before this handler is attached, so building the box never calls
        // set; only user edits do.
        box.TextChanged += (_, _) => set(box.Text);
        return box;
    }

    /// <summary>
    /// The key is looked up through Loc, so callers pass a localization key, not display text.
    /// </summary>
    private static TextBlock Note(string key) => new()
    {
        Text = Loc.T(key), Foreground = Brushes.Gray, FontSize = StratumTheme.CalloutSize,
        TextWrapping = TextWrapping.Wrap, MaxWidth = 420, Margin = new Thickness(0, 4, 0, 4),
    };

    /// <summary>An editable list of strings: a removable line per item and an add button.</summary>
    internal static FrameworkElement ListEditor(List<string> items, string addKey)
    {
        var panel = new StackPanel();
        var list = new StackPanel();
        void Refresh()
        {
            list.Children.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                // Copy the loop index so each row's handlers keep their own position rather than
                // the loop variable's final value.
                int at = i;
                var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                var remove = new Button
                {
                    Content = "\uE738", FontFamily = new FontFamily("Segoe MDL2 Assets"),
                    Padding = new Thickness(6, 0, 6, 0), Margin = new Thickness(6, 0, 0, 0),
                    ToolTip = Loc.T("Remove"),
                };
                // Removing shifts every later item down by one, so the whole list is rebuilt to
                // give each row an index that matches its item again.
                remove.Click += (_, _) => { items.RemoveAt(at); Refresh(); };
                DockPanel.SetDock(remove, Dock.Right);
                row.Children.Add(remove);
                // Each keystroke writes straight into the shared list at this row's index; the
                // list is the only store of the values.
                row.Children.Add(Box(items[at], v => items[at] = v, 200));
                list.Children.Add(row);
            }
        }
        Refresh();
        var add = new Button { Content = Loc.T(addKey), HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 4, 0, 0) };
        // A new item starts empty and is shown at once by the rebuild, ready to be typed into.
        add.Click += (_, _) => { items.Add(""); Refresh(); };
        panel.Children.Add(list); panel.Children.Add(add);
        return panel;
    }
    /// <summary>The Control command's dialog: its title and the settings of its kind, each written
    /// into <paramref name="f"/> as it changes.</summary>
    internal static (string Title, FrameworkElement Body) Form(WorkflowControlFormDto f)
    {
        var (grid, add) = Rows();
        switch (f.Kind)
        {
            case "forEach":
                add(Loc.T("Variable"), Box(f.Variable, v => f.Variable = v));
                add(Loc.T("Over"), WorkflowResultsDialogs.Picker(Overs.Select(o => o.Value), f.Over, v => f.Over = v,
                    v => Loc.T(Overs.First(o => o.Value == v).Label)));
                add(Loc.T("Columns"), ListEditor(f.Columns, "Add Column"));
                add(Loc.T("Values"), ListEditor(f.Values, "Add Value"));
                add(Loc.T("Folder"), Box(f.Folder, v => f.Folder = v));
                add(Loc.T("File extension"), Box(f.FileExtension, v => f.FileExtension = v, 80));
                add(Loc.T("Level column"), Box(f.LevelColumn, v => f.LevelColumn = v));
                add("", WorkflowRowsDialog.LocCheck("Go on when one pass fails", f.SkipsFailures, on => f.SkipsFailures = on));
                break;
            case "condition":
                add(Loc.T("Condition"), Box(f.Condition, v => f.Condition = v));
                break;
            case "function":
                add(Loc.T("Name"), Box(f.Name, v => f.Name = v));
                add(Loc.T("Parameters"), ListEditor(f.Parameters, "Add Parameter"));
                break;
            case "invoke":
                add(Loc.T("Function"), Box(f.Name, v => f.Name = v));
                add(Loc.T("Arguments"), ListEditor(f.Arguments, "Add Argument"));
                break;
            default:
                add(Loc.T("Language"), WorkflowResultsDialogs.Picker(new[] { "r", "python" }, f.Language, v => f.Language = v,
                    v => v == "python" ? "Python" : "R"));
                var code = Box(f.Code, v => f.Code = v, 420);
                code.AcceptsReturn = true;
                code.MinHeight = 160;
                code.FontFamily = new FontFamily("Consolas");
                add(Loc.T("Code"), code);
                add(Loc.T("Inputs"), ListEditor(f.Inputs, "Add Input"));
                add(Loc.T("Outputs"), ListEditor(f.Outputs, "Add Output"));
                break;
        }
        return (Loc.T(TitleKey(f)), grid);
    }

    /// <summary>
    /// Any kind not listed, including an empty one, is treated as code, and any language other than
    /// "python" gives the R title.
    /// </summary>
    private static string TitleKey(WorkflowControlFormDto f) => f.Kind switch
    {
        "forEach" => "For Each",
        "condition" => "If … Else",
        "function" => "Function",
        "invoke" => "Run Function",
        _ => f.Language == "python" ? "Python Code" : "R Code",
    };
}

/// <summary>A user's answers to a workflow's questions, kept so the run can be
/// asked again, or made again, without the questions being asked again.</summary>
public sealed class WorkflowLastRunPanel : System.Windows.Controls.StackPanel
{
    private readonly System.Action<WorkflowLastRunRow> _rerun;
    private readonly System.Func<StratumWin.Native.Dataset?> _table;
    private readonly System.Action _answered;
    private string _shown = "";
    public WorkflowLastRunPanel(System.Action<WorkflowLastRunRow> rerun,
        System.Func<StratumWin.Native.Dataset?> table, System.Action answered)
    {
        _rerun = rerun;
        _table = table;
        _answered = answered;
        Margin = new Thickness(10, 2, 10, 6);
    }

    /// <summary>
    /// Builds one warning line for a stale row: an icon, the reason, and an optional Rerun button
    /// that hands the row back to the caller.
    /// </summary>
    public static FrameworkElement StaleNote(WorkflowLastRunRow row, System.Action<WorkflowLastRunRow> rerun)
    {
        var line = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new Thickness(0, 2, 0, 2) };
        line.Children.Add(new TextBlock { Text = "\uE7BA",
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            Foreground = Brushes.DarkOrange, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 6, 0) });
        line.Children.Add(new TextBlock
        {
            Text = row.Note.Length > 0 ? row.Note : Loc.T("Computed from data that has since changed"),
            VerticalAlignment = VerticalAlignment.Center,
        });
        // Rerun defaults to "none", so a row only gets a button when the mode says it can be rerun
        // or remade.
        if (row.Rerun != "none")
        {
            var button = new Button { Content = Loc.T("Rerun"), Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(8, 1, 8, 1) };
            button.Click += (_, _) => rerun(row);
            line.Children.Add(button);
        }
        return line;
    }

    /// <summary>
    /// Shows the table's last runs from the document's record: each run that asked one of the
    /// <paramref name="questions"/>, with its title, its stale note and those questions, whose
    /// answers can be changed; <paramref name="hide"/> takes a question off. Nothing is rebuilt
    /// while the record and the questions are as shown.
    /// </summary>
    public void Refresh(IReadOnlyCollection<string> questions, System.Action<string> hide)
    {
        var table = _table();
        var json = table?.Owner?.LastRunsJson(table.TableKey) ?? "[]";
        var shown = json + "\n" + string.Join("\n", questions);
        if (shown == _shown) return;
        _shown = shown;
        Children.Clear();
        List<WorkflowLastRunRow>? rows = null;
        try { rows = System.Text.Json.JsonSerializer.Deserialize<List<WorkflowLastRunRow>>(json, WorkflowLastRunRow.Json); }
        catch (System.Text.Json.JsonException) { }
        foreach (var row in rows ?? new())
        {
            var asked = row.Controls.Where(c => questions.Contains(c.Name)).ToList();
            if (asked.Count == 0) continue;
            Children.Add(new TextBlock { Text = row.Title, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 2, 0, 2) });
            if (row.Stale) Children.Add(StaleNote(row, _rerun));
            foreach (var control in asked) Children.Add(Question(row, control, hide));
        }
    }

    /// <summary>One question with its answer: a list to choose from, or text taken when the box is
    /// left. A changed answer runs the workflow again; the question's menu hides it.</summary>
    private FrameworkElement Question(WorkflowLastRunRow row, WorkflowAnswerControlDto control, System.Action<string> hide)
    {
        var line = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
        line.Children.Add(new TextBlock { Text = control.Prompt, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) });
        var current = control.Answer.FirstOrDefault() ?? "";
        if (control.Face == "choice")
        {
            var menu = new ComboBox { MinWidth = 140, ItemsSource = control.Choices, SelectedItem = current };
            menu.SelectionChanged += (_, _) => { if (menu.SelectedItem is string pick && pick != current) Answer(row, control, pick); };
            line.Children.Add(menu);
        }
        else
        {
            var box = new TextBox { Text = current, MinWidth = 140 };
            box.LostFocus += (_, _) => { if (box.Text != current) Answer(row, control, box.Text); };
            line.Children.Add(box);
        }
        var off = new MenuItem { Header = Loc.T("Hide This Panel") };
        off.Click += (_, _) => hide(control.Name);
        line.ContextMenu = new ContextMenu { Items = { off } };
        return line;
    }

    /// <summary>Runs the row's workflow again over the window's table with one answer changed: the
    /// record is made the document's workflow, its kept answers are taken with the change, and the
    /// run goes through the run flow. A refusal is said; a run tells the host.</summary>
    private void Answer(WorkflowLastRunRow row, WorkflowAnswerControlDto control, string answer)
    {
        if (_table()?.Owner is not { } document || System.Windows.Window.GetWindow(this) is not MainWindow window) return;
        var (ok, error) = document.PrepareRerun(row.Table, row.Id);
        if (!ok) { Error(error); return; }
        var answers = document.TakeRunAnswers();
        answers[control.Name] = new List<string> { answer };
        var path = document.WorkflowPath;
        var failed = false;
        WorkflowRunFlow.Run(window, window, document.WorkflowText, path, path,
            (text, isError) => { if (isError) { failed = true; Error(text); } }, window.NoteWorkflowLog,
            identity: WorkflowCodeTrustQuestion.IdentityOf(path), answers: answers);
        if (!failed) _answered();
    }

    private void Error(string m) => System.Windows.MessageBox.Show(
        System.Windows.Window.GetWindow(this), m, Loc.T("Could not change the answer"),
        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
}

public sealed class WorkflowLastRunRow
{
    public string Id { get; set; } = "";
    public string Table { get; set; } = "";
    public string Title { get; set; } = "";
    public double RanAt { get; set; }
    public List<string> Answers { get; set; } = new();

    /// <summary>Why a row no longer matches the data: shown beside it, so the row
    /// can be explained as well as flagged.</summary>
    public string Note { get; set; } = "";
    /// <summary>What Rerun does: rerun | remake | none.</summary>
    public string Rerun { get; set; } = "none";
    public bool Stale { get; set; }
    /// <summary>The workflow's answer controls, in order.</summary>
    public List<WorkflowAnswerControlDto> Controls { get; set; } = new();
    /// <summary>
    /// Property names are matched without regard to case, so camelCase JSON still fills these
    /// PascalCase properties.
    /// </summary>
    internal static readonly System.Text.Json.JsonSerializerOptions Json =
        new() { PropertyNameCaseInsensitive = true };
}

/// <summary>One answer control from the core: its kind, its prompt, its choices.</summary>
public sealed class WorkflowAnswerControlDto
{
    public string Workflow { get; set; } = "";
    public string Table { get; set; } = "";
    public string Name { get; set; } = "";
    public string Prompt { get; set; } = "";
    public string Face { get; set; } = "text";
    public List<string> Choices { get; set; } = new();
    /// <summary>The answers given to the control.</summary>
    public List<string> Answer { get; set; } = new();
}
