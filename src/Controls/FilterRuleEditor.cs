/*
 * Builds the WPF card for one filter rule (an OrgFilter) and writes the person's edits back into
 * that rule object. The Dataset supplies the operator list for a column, the restated rule when
 * the column changes, and the date range a rule covers. The owner passes in three callbacks: a
 * plain commit for the enable box, a commit-and-rebuild for column, operator and date changes, and
 * a commit-if-changed used when a number box is left or Enter is pressed. Every handler first asks
 * the loading callback and returns early while it is true.
 */
using StratumWin.Native;
using StratumWin.Panels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static StratumWin.Panels.OrganizePanel;

namespace StratumWin.Controls;

/// <summary>The Filter options: the chosen rule cards, each a combo box of the
/// columns next to the operator combo box, with its editors under it, plus the
/// picker popping a value list.</summary>
internal sealed partial class FilterRuleEditor
{
    private readonly Dataset _ds;
    /// <summary>
    /// Snapshot of the dataset's column names; a column's position here is the index passed to
    /// every Dataset call, and IndexOf gives -1 for a name not in the list.
    /// </summary>
    private readonly List<string> _allColumns;
    private readonly HashSet<string> _numericColumns;
    /// <summary>
    /// Edits that keep the card's layout use _commit; edits that change which operators or editors
    /// apply use _commitAndRebuild; typed numbers use _commitIfChanged.
    /// </summary>
    private readonly Action _commit, _commitAndRebuild, _commitIfChanged;
    private readonly Func<bool> _loading;

    public FilterRuleEditor(Dataset ds, IEnumerable<string> numericColumns,
                            Action onEdit, Action onStructureChange,
                            Action commitIfChanged, Func<bool> isLoading)
    {
        _ds = ds;
        _allColumns = ds.ColumnNames.ToList();
        _numericColumns = new HashSet<string>(numericColumns);
        _commit = onEdit;
        _commitAndRebuild = onStructureChange;
        _commitIfChanged = commitIfChanged;
        _loading = isLoading;
    }

    // --- the chosen-rule editors --------------------------------------------

    public UIElement Rule(OrgFilter f, Action remove = null, bool showEnable = true, bool showsOperator = true)
    {
        // The card holds a header row with the optional remove button, the enable box and the
        // column combo. Below it come the operator combo and then either the date editor or the
        // value editor.
        var box = new Border
        {
            CornerRadius = new CornerRadius(6),
            Background = new SolidColorBrush(Color.FromRgb(250, 250, 250)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(224, 224, 224)),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(8, 6, 8, 8),
            Margin = new Thickness(0, 0, 0, 6),
        };
        var stack = new StackPanel();
        var head = new DockPanel { Margin = new Thickness(0, 0, 0, 4) };
        // The remove button is added to the header first and docked right, so the column combo
        // added last fills the space left over.
        if (remove != null)
        {
            var removeButton = SmallButton("✕");
            removeButton.ToolTip = Loc.T("Remove this rule");
            removeButton.Click += (_, _) => remove();
            DockPanel.SetDock(removeButton, Dock.Right);
            head.Children.Add(removeButton);
        }
        CheckBox check = new CheckBox { IsChecked = f.enabled, VerticalAlignment = VerticalAlignment.Center,
                                        Margin = new Thickness(0, 0, 6, 0), ToolTip = Loc.T("Enable this rule") };
        // Toggling the enable box only flips f.enabled and commits without rebuilding, since no
        // other control depends on it.
        check.Checked += (_, _) =>
        {
            if (_loading()) return;
            f.enabled = true;
            _commit();
        };
        check.Unchecked += (_, _) =>
        {
            if (_loading()) return;
            f.enabled = false;
            _commit();
        };
        DockPanel.SetDock(check, Dock.Left);
        // The check box and its handlers are always created, but the box goes into the header only
        // when showEnable is set.
        if (showEnable) head.Children.Add(check);
        var colCombo = ColumnCombo(_allColumns, f.column);
        // For these four operators the column combo is shown but disabled.
        colCombo.IsEnabled = f.op != "isMarked" && f.op != "isNotMarked" && f.op != "rowColorIs" && f.op != "rowMarkerIs";
        colCombo.SelectionChanged += (_, _) =>
        {
            if (_loading() || colCombo.SelectedItem is not string column) return;
            // The previous column is kept so ApplyColumnSwitch can restate the rule from the old
            // column's type to the new one.
            var from = f.column;
            f.column = column;
            ApplyColumnSwitch(f, from, column);
            _commitAndRebuild();
        };
        head.Children.Add(colCombo);
        stack.Children.Add(head);
        var ops = OpsFor(f.column, f);
        var opCombo = new ComboBox { Margin = new Thickness(0, 0, 0, 4) };
        // When no choice matches both the rule's op and its inverted flag, the combo shows the
        // first choice but f is left as it was until the person picks.
        var selectedOp = 0;
        for (var index = 0; index < ops.Count; index++)
        {
            opCombo.Items.Add(new ComboBoxItem { Content = ops[index].Label, Tag = index });
            if (ops[index].Op == f.op && ops[index].Inverted == f.inverted) selectedOp = index;
        }
        opCombo.SelectedIndex = selectedOp;
        opCombo.SelectionChanged += (_, _) =>
        {
            if (_loading()) return;
            // An out-of-range index such as -1 keeps the last valid selection instead of indexing
            // past the list.
            if (opCombo.SelectedIndex >= 0 && opCombo.SelectedIndex < ops.Count) selectedOp = opCombo.SelectedIndex;
            // With no operators for the column, the rule gets an empty op and is not inverted.
            var choice = ops.Count > 0 ? ops[selectedOp] : null;
            f.op = choice?.Op ?? "";
            f.inverted = choice?.Inverted ?? false;
            // Pads f.nums to the number of values the chosen operator needs; values already there
            // are kept.
            EnsureNums(f, choice?.Nums ?? 0);
            _commitAndRebuild();
        };
        if (showsOperator) stack.Children.Add(opCombo);
        // Operators flagged Dates get the date pickers; every other case goes to ValueEditor,
        // which receives null when the column has no operators.
        var editors = ops.Count > 0 && ops[selectedOp].Dates
            ? DateEditor(f, ops[selectedOp])
            : ValueEditor(f, ops.Count > 0 ? ops[selectedOp] : null);
        if (editors != null) stack.Children.Add(editors);
        box.Child = stack;
        return box;
    }

    /// <summary>
    /// A null keep passes an empty op and false, and a column not in the list passes index -1.
    /// </summary>
    public List<FilterOperatorChoice> OpsFor(string column, OrgFilter keep = null)
        => _ds.FilterOperators(_allColumns.IndexOf(column), keep?.op ?? "", keep?.inverted ?? false);

    /// <summary>Restate a rule across the type boundary its column just
    /// crossed.</summary>
    public void ApplyColumnSwitch(OrgFilter f, string from, string to)
    {
        var restated = _ds.FilterColumnSwitch(_allColumns.IndexOf(from), _allColumns.IndexOf(to),
                                              f.op, f.inverted, f.caseSensitive, f.useRegex);
        // A null result or an empty Op leaves the rule exactly as it was.
        if (restated?.Op is not { Length: > 0 }) return;
        f.op = restated.Op;
        f.inverted = restated.Inverted;
        // Missing lists or text in the restated rule become empty values rather than null. The
        // case and regex flags are only read here, never rewritten.
        f.nums = restated.Nums ?? new List<double>();
        f.text = restated.Text ?? "";
        f.values = restated.Values ?? new List<string>();
    }

    /// <summary>A date rule: First day and Last day pickers on a range, a
    /// single picker otherwise, and on a range the summary below them.</summary>
    private UIElement DateEditor(OrgFilter f, FilterOperatorChoice verb)
    {
        UIElement Row(string label, DatePicker picker)
        {
            var row = new DockPanel();
            DockPanel.SetDock(picker, Dock.Right);
            row.Children.Add(picker);
            row.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center,
                                             Foreground = new SolidColorBrush(Color.FromRgb(102, 102, 102)) });
            return row;
        }

        var stack = new StackPanel();
        var col = _allColumns.IndexOf(f.column);
        // The Dataset turns the rule's stored numbers into a day range; with no state, from is 0
        // and to falls back to from.
        var state = _ds.FilterDateDays(col, f.op, f.nums ?? new List<double>());
        var from = state?.From ?? 0;
        var to = state?.To ?? from;
        static DateTime Day(double s) => StoredDate.Day(s);
        static double Seconds(DateTime day) => StoredDate.Seconds(day);

        // Setting the pickers' dates is not the person choosing, so the
        // change is ignored while _loading.
        DatePicker MakePicker(double value, Action<double> set)
        {
            var picker = new DatePicker
            {
                SelectedDate = Day(value), MinWidth = 130, Margin = new Thickness(0, 0, 0, 3),
            };
            picker.SelectedDateChanged += (_, _) =>
            {
                if (_loading()) return;
                // Clearing a picker leaves SelectedDate null, so nothing is applied.
                if (picker.SelectedDate is { } day) set(Seconds(day));
            };
            return picker;
        }
        // The rule's numbers are rebuilt from scratch by the Dataset from the two days, and the
        // card is then rebuilt so the pickers show what was stored.
        void Apply(double newFrom, double newTo)
        {
            f.nums = new List<double>();
            _ds.SetFilterRuleDays(col, f.op, ref newFrom, ref newTo, f.nums);
            _commitAndRebuild();
        }

        if (verb.Range)
        {
            // Each picker holds the other end's value as it was when the card was built. Choosing
            // day C as the first day of a range from A to B applies (C, B).
            stack.Children.Add(Row(Loc.T("First day"), MakePicker(from, v => Apply(v, to))));
            stack.Children.Add(Row(Loc.T("Last day"), MakePicker(to, v => Apply(from, v))));
        }
        else
        {
            // A single-day operator passes the chosen day as both ends of the range.
            var picker = MakePicker(from, v => Apply(v, v));
            picker.HorizontalAlignment = HorizontalAlignment.Left;
            stack.Children.Add(picker);
        }
        // The summary text is shown only under a range, and only when the Dataset gave a non-empty
        // one.
        if (verb.Range && !string.IsNullOrEmpty(state?.Summary))
            stack.Children.Add(Caption(state.Summary));
        return stack;
    }

    private UIElement NumRow(string label, OrgFilter f, int numIndex)
    {
        var row = new DockPanel();
        var box = NumBox(f, numIndex);
        DockPanel.SetDock(box, Dock.Right);
        row.Children.Add(box);
        row.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center,
                                         Foreground = new SolidColorBrush(Color.FromRgb(102, 102, 102)) });
        return row;
    }

    /// <summary>A number box with a hint beside it.</summary>
    private UIElement FactorRow(OrgFilter f, string hint)
        => new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children =
            {
                NumBox(f, 0),
                new TextBlock { Text = hint, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Color.FromRgb(102, 102, 102)) },
            },
        };

    private TextBox NumBox(OrgFilter f, int numIndex)
    {
        // A rule with null nums gets an empty list, so the box shows empty text for any index past
        // the end.
        f.nums ??= new List<double>();
        var tb = new TextBox { Width = 90, TextAlignment = TextAlignment.Right,
                               Text = numIndex < f.nums.Count ? StatsFormat.FieldTextExact(f.nums[numIndex]) : "" };
        tb.TextChanged += (_, _) =>
        {
            // Each keystroke updates the rule's number, but the commit waits for CommitWhenDone.
            if (!_loading()) TakeNum(f, numIndex, tb.Text);
        };
        CommitWhenDone(tb);
        return tb;
    }

    private static void TakeNum(OrgFilter f, int numIndex, string text)
    {
        f.nums ??= new List<double>();
        // Blank or invalid text is ignored, so the rule keeps the last valid number while the
        // person types.
        if ((text ?? "").Trim().Length == 0 || !StatsFormat.FieldIsValid(text)) return;
        // An index can fill only the next free slot. With one number stored, index 1 appends and
        // index 2 is dropped.
        if (numIndex > f.nums.Count) return;
        // FieldValue is given the existing value, or 0.0 when the slot is new.
        var old = numIndex < f.nums.Count ? f.nums[numIndex] : 0.0;
        var value = StatsFormat.FieldValue(text, old);
        if (numIndex == f.nums.Count) f.nums.Add(value);
        else f.nums[numIndex] = value;
    }

    public void CommitWhenDone(TextBox tb)
    {
        // Leaving the box and pressing Enter both call the same commit callback.
        tb.LostFocus += (_, _) => _commitIfChanged();
        tb.KeyDown += (_, e) => { if (e.Key == Key.Enter) _commitIfChanged(); };
    }

    /// <summary>
    /// Pads with zeros up to count; a longer list is left as it is.
    /// </summary>
    public static void EnsureNums(OrgFilter f, int count)
    {
        f.nums ??= new List<double>();
        while (f.nums.Count < count) f.nums.Add(0);
    }
}
