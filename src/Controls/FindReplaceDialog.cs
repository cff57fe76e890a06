/*
 * Collects a find string, a replacement, case and regex options, and a scope: the whole worksheet,
 * one column or one cell. It passes them to the dataset's find-and-replace as a
 * FindReplaceRequest. Every input change runs Validate, which shows any regex error. Validate
 * enables Replace All only when the find text is non-empty, the pattern passes the native check
 * and the scope has a valid target. A scope change first runs RebuildQualifier, which swaps the
 * column chip or the row stepper into the scope row. Apply reports the replacement count and
 * raises DataEdited when anything changed, and the dialog stays open for further runs.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// Find &amp; Replace over the whole worksheet, a single column or a single cell.
/// </summary>
public sealed class FindReplaceDialog : Window
{
    private readonly Dataset _ds;
    private readonly TextBox _find, _replace;
    private readonly CheckBox _case, _regex;
    private readonly ComboBox _scope;
    private FrameworkElement? _columnChip;   // shown in the qualifier row when Scope is Column
    private int _columnSel;                  // the column a Column-scope run uses
    private readonly TextBox _row;
    private CountStepper? _rowStepper;
    private readonly TextBlock _result, _regexHint;
    private readonly StackPanel _qualifier;
    /// <summary>
    /// Indices of the non-formula columns. Only these can be picked as a Column-scope target, and
    /// an empty list disables Worksheet scope.
    /// </summary>
    private readonly List<int> _editableCols;
    private Button? _run;

    internal event Action? DataEdited;

    /// <summary>Opens on the worksheet scope, with <paramref name="column"/> as the column a Column
    /// scope starts on.</summary>
    public FindReplaceDialog(Dataset ds, int column)
    {
        _ds = ds;
        DataDialogUi.Dress(this, "Find & Replace", 460);
        _editableCols = Enumerable.Range(0, ds.ColumnCount).Where(c => !ds.ColumnTypeInfo(c).IsFormula).ToList();
        // Falls back to the first editable column when the requested one is a formula column or
        // out of range. The result is -1 when no column is editable, which keeps Column scope
        // disabled in Validate.
        _columnSel = _editableCols.Contains(column) ? column : _editableCols.DefaultIfEmpty(-1).First();
        _find = new TextBox { Width = 260 };
        _replace = new TextBox { Width = 260 };
        _case = new CheckBox { Content = Loc.T("Match case"), Margin = new Thickness(0, 8, 0, 0) };
        _regex = new CheckBox { Content = Loc.T("Regular expression"), Margin = new Thickness(0, 4, 0, 0) };
        _regexHint = DataDialogUi.Readout(Loc.T("Use $1, $2… in Replace to insert the matched groups."));
        _scope = new ComboBox { Width = 140 };
        _scope.Items.Add(Loc.T("Worksheet"));
        _scope.Items.Add(Loc.T("Column"));
        _scope.Items.Add(Loc.T("Cell"));
        _scope.SelectedIndex = 0;
        _columnChip = DataDialogUi.SingleColumnChip(ds, _editableCols.Contains, _columnSel, c => { _columnSel = c; Validate(); });
        _row = new TextBox { MinWidth = 60, TextAlignment = TextAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
        // Rows are 1-based in the UI. The upper bound is a callback, so it reads the current row
        // count, clamped to int.MaxValue before the cast to int.
        _rowStepper = new CountStepper(1, 1, () => (int)Math.Min(ds.RowCount, int.MaxValue), 1, _row);
        _rowStepper.Stepped += Validate;
        _rowStepper.Submitted += () => { _rowStepper.Take(); Validate(); };
        _qualifier = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        _result = DataDialogUi.Readout("");
        var scopeRow = new StackPanel { Orientation = Orientation.Horizontal };
        scopeRow.Children.Add(_scope);
        scopeRow.Children.Add(_qualifier);
        var body = DataDialogUi.Body();
        body.Children.Add(DataDialogUi.Header("Find & Replace"));
        body.Children.Add(Field("Find:", _find));
        body.Children.Add(Field("Replace with:", _replace));
        body.Children.Add(Field("Scope:", scopeRow));
        body.Children.Add(_case);
        body.Children.Add(_regex);
        body.Children.Add(_regexHint);
        body.Children.Add(_result);
        body.Children.Add(DataDialogUi.Buttons(this, "Replace All", Apply, out var run));
        _run = run;
        Content = body;
        _find.TextChanged += (_, _) => Validate();
        _row.TextChanged += (_, _) => Validate();
        _case.Click += (_, _) => Validate();
        _regex.Click += (_, _) => Validate();
        _scope.SelectionChanged += (_, _) => { RebuildQualifier(); Validate(); };
        // Runs once after all handlers are attached, so the qualifier row and button state match
        // the initial Worksheet scope.
        RebuildQualifier();
        Validate();
        Loaded += (_, _) => _find.Focus();
    }

    private static UIElement Field(string label, UIElement field)
    {
        var g = new Grid { Margin = new Thickness(0, 5, 0, 0) };
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Left alignment makes a field sit next to its label instead of taking the default
        // alignment in the star-sized column.
        var l = StratumControlBar.FormLabel(Loc.T(label)); if (field is FrameworkElement fe) fe.HorizontalAlignment = HorizontalAlignment.Left;
        Grid.SetColumn(l, 0); Grid.SetColumn(field, 1); g.Children.Add(l); g.Children.Add(field); return g;
    }

    /// <summary>Rebuilds the scope qualifier row for the current scope.</summary>
    private void RebuildQualifier()
    {
        _qualifier.Children.Clear();
        if (_scope.SelectedIndex == 1)       // single column: reuse the column chip
        {
            // The same chip instance is reused. Children.Clear above detaches it, so it can be
            // added again without already having a parent.
            _columnChip!.Margin = new Thickness(8, 0, 0, 0);
            _qualifier.Children.Add(_columnChip);
        }
        else if (_scope.SelectedIndex == 2)  // single cell
        {
            _qualifier.Children.Add(new TextBlock { Text = Loc.T("Row"), Margin = new Thickness(8, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
            _rowStepper!.AddTo(_qualifier);
            // Shows the current total row count beside the stepper, formatted by StatsFormat.
            _qualifier.Children.Add(new TextBlock { Text = Loc.Fill("of %@", StatsFormat.Integer(_ds.RowCount)), Margin = new Thickness(4, 0, 0, 0), Foreground = DataDialogUi.Gray, VerticalAlignment = VerticalAlignment.Center });
        }
    }

    private bool RegexValid(out string? msg)
    {
        msg = null;
        // No pattern check is made when regex is off or the find box is empty; Validate's length
        // test covers the empty case.
        if (_regex.IsChecked != true || _find.Text.Length == 0) return true;
        // Validity is decided by the native pattern check, which is given the current case
        // setting.
        if (WindowsParityNative.FindPatternIsValid(_find.Text, _case.IsChecked == true, true)) return true;
        msg = Loc.T("Invalid regular expression.");
        return false;
    }

    private void Validate()
    {
        _regexHint.Visibility = _regex.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        var ok = RegexValid(out var msg);
        // Setting an empty message clears any earlier error or replacement count from the readout.
        _result.Text = msg ?? "";
        var enabled = _find.Text.Length > 0 && ok;
        if (enabled) enabled = _scope.SelectedIndex switch
        {
            1 => _columnSel >= 0,
            2 => StatsFormat.TryFieldInt(_row.Text, out var r) && r is >= 1 && r <= _ds.RowCount,
            _ => _editableCols.Count > 0 // Worksheet scope: at least one editable column.
        };
        _run!.IsEnabled = enabled;
    }

    private void Apply()
    {
        // Scope is the combo index: 0 for worksheet, 1 for column, 2 for cell. The 1-based row
        // becomes a 0-based index clamped to 0..RowCount-1. For example, "5" gives 4, and
        // unparseable text gives 0.
        var req = new FindReplaceRequest { Find = _find.Text, Replace = _replace.Text, CaseSensitive = _case.IsChecked == true, UseRegex = _regex.IsChecked == true,
                                           Scope = _scope.SelectedIndex, Col = _columnSel,
                                           Row = StatsFormat.TryFieldInt(_row.Text, out var rv) ? Math.Clamp(rv - 1, 0, (int)Math.Max(0, _ds.RowCount - 1)) : 0 };
        var n = _ds.FindReplace(req);
        _result.Text = StatsFormat.ReplacementsMade(n);
        // DataEdited fires only when at least one replacement was made.
        if (n > 0) DataEdited?.Invoke();
    }
}
