using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>
/// A montage's own filter bar, at the top of the montage. One button adds a filter by
/// a column and another adds a button chip. Every field narrows every pane. The filter
/// itself is read back every time; the bar keeps no chip state of its own.
/// </summary>
internal sealed partial class MontageFilterBar : Border
{
    private readonly Func<nint> _handle;
    private readonly string _montage;
    private readonly Action _changed;
    // The table behind the panes.
    private readonly Func<Dataset?>? _table;
    // Called when a pressed button answered the montage's question.
    private readonly Action? _answered;
    // A button chip's hook: export the montage's table.
    private readonly Action? _export;
    private readonly Action<string, string, Dictionary<string, string>>? _runFunction;
    private readonly Func<bool>? _workflowPaneOpen;
    private readonly WrapPanel _row = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(8, 4, 8, 4) };
    private MontageFilterDto _filter = new();

    public MontageFilterBar(Func<nint> handle, string montage, Action changed,
        Func<Dataset?>? table = null, Action? answered = null, Action? export = null,
        Action<string, string, Dictionary<string, string>>? runFunction = null,
        Func<bool>? workflowPaneOpen = null)
    {
        _workflowPaneOpen = workflowPaneOpen;
        _export = export;
        _runFunction = runFunction;
        _handle = handle;
        _montage = montage;
        _changed = changed;
        _table = table;
        _answered = answered;
        BorderBrush = Brushes.LightGray;
        BorderThickness = new Thickness(0, 0, 0, 1);
        Child = _row;
        Refresh();
    }

    /// <summary>Writes the filter's fields back and, when that took, refreshes the bar
    /// and tells the panes.</summary>
    private void Write(IEnumerable<MontageFilterFieldDto> fields)
    {
        // Set gets a materialised list, so a lazy Select/Where chain from the caller runs once
        // here. When Set reports failure the bar is neither rebuilt nor are the panes told, so a
        // control the user already moved stays out of step until the next Refresh.
        if (!MontageFilterApi.Set(_handle(), _montage, fields.ToList())) return;
        Refresh();
        _changed();
    }

    /// <summary>Changes one field by name and writes the filter back.</summary>
    private void Change(string column, Action<MontageFilterFieldDto> change)
    {
        // Every field is deep-copied before the change, so the edit never touches _filter, which
        // still mirrors what was last read back. An unknown column changes nothing but the fields
        // are still written back.
        var fields = _filter.Fields.Select(Copy).ToList();
        var field = fields.FirstOrDefault(f => f.Column == column);
        // A column that is no longer in the filter is skipped silently rather than added.
        if (field != null) change(field);
        Write(fields);
    }

    private Button AddButton()
    {
        var add = new Button
        {
            Content = Loc.T("Add Filter"),
            Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 2, 6, 2),
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = Loc.T("Filter every pane of this montage, on every tab, by a column")
        };
        add.Click += (_, _) =>
        {
            var menu = new ContextMenu();
            // The column list is read again on every press, so columns added to the montage since
            // the bar was built show up.
            foreach (var name in StratumNative.MontageColumns(_handle(), _montage))
            {
                var item = new MenuItem { Header = name };
                item.Click += (_, _) =>
                {
                    // The new field only names its column. Levels, range and choices stay empty,
                    // so it starts by letting every row through. Picking a column already in the
                    // filter appends a second field for it, and Change would only ever edit the
                    // first.
                    Write(_filter.Fields.Select(Copy).Append(new MontageFilterFieldDto
                    {
                        Column = name
                    }));
                };
                menu.Items.Add(item);
            }
            // The menu is rebuilt and attached on each click, replacing the last one.
            add.ContextMenu = menu;
            menu.IsOpen = true;
        };
        return add;
    }

    /// <summary>A button chip: a toggle whose press the filter handles. An export chip
    /// exports the montage's table; a workflow function's chip runs that workflow with
    /// its values, asking first for those it asks for. A mark chip's menu sets its
    /// colour.</summary>
    private FrameworkElement ButtonControl(int index, MontageButtonDto b)
    {
        var button = new ToggleButton
        {
            Content = b.Label, IsChecked = b.On, IsEnabled = b.Enabled,
            Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 2, 6, 2), VerticalAlignment = VerticalAlignment.Center
        };
        button.Click += (_, _) =>
        {
            // The press goes to the filter first and the bar is rebuilt from what it reads back,
            // before the result decides what else happens. Press returns 1 when the press answered
            // the montage's question, 2 for an export and 3 for a workflow function. Any other
            // value only refreshes.
            var press = MontageFilterApi.Press(_handle(), _montage, index);
            Refresh();
            // An export leaves the panes untouched.
            if (press == 2) { _export?.Invoke(); return; }
            if (press == 3)
            {
                // A workflow function's chip carries the workflow and the values it
                // runs with.
                if (b.Run is { } run)
                {
                    // This copies the chip's stored values, so the answers merged in below never
                    // change b.With.
                    var with = new Dictionary<string, string>(b.With);
                    if (b.Asks.Count > 0)
                    {
                        var asked = WorkflowFunctionButton.AskValues(Window.GetWindow(this), b.Label, b.Asks);
                        // Cancelling the prompt refreshes the bar again and runs nothing, and the
                        // panes are not told.
                        if (asked == null) { Refresh(); return; }
                        // An answered value replaces the stored value of the same name.
                        foreach (var (name, value) in asked) with[name] = value;
                    }
                    _runFunction?.Invoke(run, b.Label, with);
                    // After a run the bar and the panes are refreshed, since the workflow may have
                    // changed the table. A 3 with no workflow on the chip falls through and does
                    // nothing more.
                    Refresh(); _changed();
                    return;
                }
            }
            if (press == 1) { _changed(); _answered?.Invoke(); }
        };
        var menu = new ContextMenu();
        if (b.Kind == "mark")
        {
            var color = new MenuItem { Header = Loc.T("Color") };
            // Slot 0 always comes first as "None". Each MarkColors entry is a pair whose first
            // item is an integer slot and whose second is its label, and int.Parse throws if that
            // slot is not an integer. A mark with no colour (null) shows as slot 0.
            foreach (var choice in new List<List<string>> { new() { "0", Loc.T("None") } }.Concat(_filter.MarkColors))
            {
                int slot = int.Parse(choice[0]);
                var item = new MenuItem
                {
                    Header = choice[1], IsCheckable = true, IsChecked = b.Color.GetValueOrDefault() == slot
                };
                item.Click += (_, _) =>
                {
                    // The colour is this mark's own: the other marks keep theirs.
                    StratumNative.MontageMarkColor(_handle(), _montage, index, slot);
                    Refresh();
                    _changed();
                };
                color.Items.Add(item);
            }
            menu.Items.Add(color);
        }
        var remove = new MenuItem { Header = Loc.T("Remove This Button") };
        // Removal is by position. The index is the one this chip was built with, so the bar must
        // be rebuilt after any change that shifts button positions, and Refresh does that.
        remove.Click += (_, _) => { if (MontageFilterApi.Remove(_handle(), _montage, index)) Refresh(); };
        menu.Items.Add(remove);
        button.ContextMenu = menu;
        return button;
    }

    private Button AddButtonMenu()
    {
        var add = new Button
        {
            Content = Loc.T("Add Button"),
            Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 2, 6, 2),
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = Loc.T("Add a button to this montage's bar: start over, show a tab, export, or mark rows")
        };
        // Each entry is an anonymous object whose property names (label, reset, export, show, run)
        // tell the filter which kind of button to make. The bar is rebuilt only when Add accepts
        // the entry.
        void put(object entry) { if (MontageFilterApi.Add(_handle(), _montage, entry)) Refresh(); }
        add.Click += (_, _) =>
        {
            var menu = new ContextMenu();
            // Start over.
            var restart = new MenuItem { Header = Loc.T("Reset") };
            restart.Click += (_, _) => put(new { label = Loc.T("Reset"), reset = true });
            menu.Items.Add(restart);
            // The export button.
            var export = new MenuItem { Header = Loc.T("Export…") };
            export.Click += (_, _) => put(new { label = Loc.T("Export…"), export = true });
            menu.Items.Add(export);
            // Each tab, by name.
            var tabs = MontageApi.Tabs(_handle(), _montage).Tabs.Select(t => t.Name);
            var tabsItem = new MenuItem { Header = Loc.T("Show tab") };
            foreach (var t in tabs)
            {
                var item = new MenuItem { Header = t };
                // The tab name serves both as the label and as the tab to show.
                item.Click += (_, _) => put(new { label = t, show = t });
                tabsItem.Items.Add(item);
            }
            menu.Items.Add(tabsItem);
            // Mark rows, one button per mark.
            var mark = new MenuItem { Header = Loc.T("Mark rows") };
            foreach (var name in StratumNative.MontageMarkNames(_handle(), _montage))
            {
                var item = new MenuItem { Header = name };
                item.Click += (_, _) => MarkRows(name, name);
                mark.Items.Add(item);
            }
            menu.Items.Add(mark);
            // Show one of the montage's question panels.
            var any = StratumNative.MontageFilterAnswers(_handle(), _montage);
            // The panel submenu is left out when the montage has no question panels, and the
            // function submenu below is left out when nothing can run a function.
            if (any.Panels.Count > 0)
            {
                var panels = new MenuItem { Header = Loc.T("Show panel") };
                foreach (var name in any.Panels)
                {
                    var item = new MenuItem { Header = name };
                    item.Click += (_, _) =>
                    {
                        // Showing a panel changes no filter field, so the panes are not told.
                        StratumNative.MontageQuestionShown(_handle(), _montage, name, 1);
                        Refresh();
                    };
                    panels.Items.Add(item);
                }
                menu.Items.Add(panels);
            }
            var flows = StratumNative.MontageWorkflowFunctions(_handle(), _montage);
            if (_runFunction != null && flows.Count > 0)
            {
                var flowsMenu = new MenuItem { Header = Loc.T("Run function") };
                foreach (var fn in flows)
                {
                    var item = new MenuItem { Header = fn };
                    item.Click += (_, _) => put(new { label = fn, run = fn });
                    flowsMenu.Items.Add(item);
                }
                menu.Items.Add(flowsMenu);
            }
            add.ContextMenu = menu;
            menu.IsOpen = true;
        };
        return add;
    }

    /// <summary>
    /// The copy has new lists, including a new list of choices, so an edit never reaches _filter.
    /// Label, Summary and Choices are not copied, because they are read back from the filter, not
    /// written.
    /// </summary>
    private static MontageFilterFieldDto Copy(MontageFilterFieldDto f) => new()
    {
        Column = f.Column, Levels = f.Levels.ToList(), Low = f.Low, High = f.High,
        Multiple = f.Multiple, Chosen = f.Chosen.ToList(),
        Named = f.Named.Select(c => new MontageFilterChoiceDto { Label = c.Label, Levels = c.Levels.ToList(), Low = c.Low, High = c.High }).ToList()
    };

    /// <summary>One field chip: its label, then either a toggle per named choice or a
    /// live dropdown whose rows are built by <see cref="Rows"/>. Its menu edits the
    /// choices or removes the filter.</summary>
    private FrameworkElement Control(MontageFilterFieldDto f)
    {
        var chip = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 10, 2) };
        chip.Children.Add(new TextBlock { Text = f.Label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
        if (f.Named.Count > 0)
        {
            // A named choice list: an "All" toggle, then a toggle per choice.
            foreach (var row in new[] { "" }.Concat(f.Named.Select(c => c.Label)))
            {
                // The "All" toggle, the empty label, is on only when nothing is chosen.
                bool on = row.Length == 0 ? f.Chosen.Count == 0 : f.Chosen.Contains(row);
                var part = new ToggleButton
                {
                    Content = row.Length == 0 ? Loc.T("All") : row, IsChecked = on,
                    Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, f.Multiple ? 4 : 0, 0), VerticalAlignment = VerticalAlignment.Center
                };
                string pick = row;
                part.Click += (_, _) =>
                {
                    if (MontageFilterApi.Pick(_handle(), _montage, f.Column, pick)) { Refresh(); _changed(); }
                    else part.IsChecked = on;
                };
                chip.Children.Add(part);
            }
        }
        else
        {
            // A live chip: the summary shows what is on, and its rows are re-read
            // every time it opens.
            var live = StratumControlBar.LiveChip(f.Label, () => f.Summary, list => Rows(list, f), StratumControlBar.LiveChipFace.PlainSummary);
            chip.Children.Add(live.Button);
        }
        var menu = new ContextMenu();
        var edit = new MenuItem { Header = Loc.T("Edit Choices…") };
        edit.Click += (_, _) => EditChoices(f);
        var remove = new MenuItem { Header = Loc.T("Remove This Filter") };
        remove.Click += (_, _) => Write(_filter.Fields.Where(x => x.Column != f.Column).Select(Copy));
        menu.Items.Add(edit);
        menu.Items.Add(remove);
        chip.ContextMenu = menu;
        return chip;
    }

    /// <summary>A filter field's rows: an "All" check and a check per level when the
    /// column has a choice list, two date pickers for a date range, two number fields
    /// for a number range. Edit Choices… and Remove This Filter are appended under
    /// them.</summary>
    private void Rows(StackPanel list, MontageFilterFieldDto f)
    {
        if (f.Choices?.Levels is { } choices)
        {
            // The column's own levels; with every level on, the field is cleared.
            var wanted = new HashSet<string>(f.Levels);
            // An empty Levels means no restriction, so "All" clears the list rather than listing
            // every level.
            list.Children.Add(StratumControlBar.ChipCheck(Loc.T("All"), wanted.Count == 0, _ => Change(f.Column, t => t.Levels = new List<string>())));
            foreach (var v in choices)
                list.Children.Add(StratumControlBar.ChipCheck(v, wanted.Contains(v), on => Change(f.Column, t =>
                {
                    var next = new HashSet<string>(t.Levels);
                    if (on) next.Add(v); else next.Remove(v);
                    // Picking the last missing level clears the list, because all levels on means
                    // unfiltered. The levels otherwise keep the column's own order. Example: with
                    // choices A, B, C and A and C on, turning on B gives an empty list. Turning
                    // off A from that empty list gives B, C.
                    t.Levels = next.Count == choices.Count ? new List<string>() : choices.Where(next.Contains).ToList();
                })));
        }
        else if (f.Choices is { Dates: true, Low: double dlo, High: double hi2 })
        {
            // Date choices: two DatePickers over the column's own first-to-last span.
            // Empty ends fall back to that span's ends.
            var first = StoredDate.Day(dlo);
            var last = StoredDate.Day(hi2);
            DatePicker picker(double? value, DateTime fallback, Action<DateTime> set)
            {
                var p = new DatePicker { SelectedDate = value is { } v ? StoredDate.Day(v) : fallback, DisplayDateStart = first, DisplayDateEnd = last, MinWidth = 130 };
                // A cleared picker (null) writes nothing, so an end can only be moved, not
                // emptied, from here.
                p.SelectedDateChanged += (_, _) => { if (p.SelectedDate is DateTime d) set(d); };
                return p;
            }
            // Setting a range end drops the named choices, so the range alone decides.
            list.Children.Add(StratumControlBar.LabeledChipRow(Loc.T("From"), picker(f.Low, first, d => Change(f.Column, t => { t.Named = new(); t.Low = StoredDate.Seconds(d); }))));
            list.Children.Add(StratumControlBar.LabeledChipRow(Loc.T("To"), picker(f.High, last, d => Change(f.Column, t => { t.Named = new(); t.High = StoredDate.Seconds(d); }))));
            // "Every Value" clears Levels and both range ends.
            if (f.Low is not null || f.High is not null) list.Children.Add(StratumControlBar.ChipActionRow(Loc.T("Every Value"), () => Change(f.Column, t => { t.Levels = new List<string>(); t.Low = null; t.High = null; })));
        }
        else if (f.Choices is { Low: double lo, High: double hi })
        {
            list.Children.Add(StratumControlBar.ChipExplanation(Loc.Fill("This table runs from %@ to %@.", StatsFormat.Number(lo), StatsFormat.Number(hi))));
            // The fields show the table's own span when no end is set, so an untouched field reads
            // as that span end rather than blank.
            list.Children.Add(StratumControlBar.ChipDoubleField("From", f.Low ?? lo, double.MinValue, double.MaxValue, v => Change(f.Column, t => { t.Named = new(); t.Low = v; }), null, 3, null));
            list.Children.Add(StratumControlBar.ChipDoubleField("To", f.High ?? hi, double.MinValue, double.MaxValue, v => Change(f.Column, t => { t.Named = new(); t.High = v; }), null, 3, null));
            if (f.Low != null || f.High != null) list.Children.Add(StratumControlBar.ChipActionRow(Loc.T("Every Value"), () => Change(f.Column, t => { t.Levels = new List<string>(); t.Low = null; t.High = null; })));
        }
        else
            list.Children.Add(StratumControlBar.ChipExplanation(Loc.T("This table has no such column.")));
        list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
        list.Children.Add(StratumControlBar.ChipActionRow(Loc.T("Edit Choices…"), () => EditChoices(f)));
        list.Children.Add(StratumControlBar.ChipActionRow(Loc.T("Remove This Filter"), () => Write(_filter.Fields.Where(x => x.Column != f.Column).Select(Copy))));
    }
}
