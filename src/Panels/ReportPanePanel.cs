using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/// <summary>
/// The right-hand pane for a report's design: its heading and notes, which tables and columns
/// export and in what order, and how it looks. Every change is written through the engine.
/// </summary>
internal sealed class ReportPanePanel : Border
{
    private readonly Dataset _ds;
    private readonly string _card;
    private readonly StackPanel _rows = new() { Margin = new Thickness(12, 4, 12, 12) };
    private HashSet<string>? _opened;
    private Action? _closeRequested;
    private Action? _changed;

    /// <summary>The header's ✕ asks to hide the pane.</summary>
    public event Action? CloseRequested { add => _closeRequested += value; remove => _closeRequested -= value; }

    /// <summary>A design change the engine took.</summary>
    public event Action? Changed { add => _changed += value; remove => _changed -= value; }
    /// <summary>How far tables, notes and columns sit in from the pane's edge.</summary>
    private const double pane_indent = 4;

    /// <summary>The width a table's on/off check takes, so captions without one still line up.</summary>
    private const double pane_switch_indent = 22;

    public ReportPanePanel(Dataset ds, string card)
    {
        _ds = ds;
        _card = card;
        Width = EngineConstants.ChartInspectorDock.Min;
        Background = new System.Windows.Media.SolidColorBrush(StratumTheme.WindowBackground);
        BorderBrush = new System.Windows.Media.SolidColorBrush(StratumTheme.Separator);
        BorderThickness = new Thickness(1, 0, 0, 0);

        var dock = new DockPanel();
        var header = new DockPanel { Margin = new Thickness(12, 8, 8, 8) };
        var close = new Button
        {
            Content = "✕", FontSize = StratumTheme.SubheadlineSize,
            Padding = new Thickness(6, 2, 6, 2), Background = System.Windows.Media.Brushes.Transparent,
            BorderThickness = new Thickness(0), ToolTip = Loc.T("Hide Inspector"),
        };
        close.Click += (_, _) => _closeRequested?.Invoke();
        // Docked items must be added before the last child, which fills the remaining width.
        DockPanel.SetDock(close, Dock.Right);
        header.Children.Add(close);
        header.Children.Add(new TextBlock
        {
            Text = Loc.T("Format"), FontSize = StratumTheme.HeadlineSize,
            FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center,
        });
        DockPanel.SetDock(header, Dock.Top);
        dock.Children.Add(header);
        dock.Children.Add(new ScrollViewer { Content = _rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        Child = dock;
    }

    /// <summary>
    /// One change to the design. When the engine refuses it nothing else happens; otherwise
    /// the pane is rebuilt from the engine (unless asked not to) and the change is announced.
    /// </summary>
    private void Write(string field, string value = "", bool rebuild = true)
    {
        // If the engine refuses, the control keeps what the user entered until the next Reload,
        // and no change is announced.
        if (!CardFilterApi.SetReportPane(_ds.Handle, _card, field, value))
        { return; }
        // Callers pass rebuild: false where the control already shows the new value. A rebuild
        // would replace every control here and take focus from the one being used.
        if (rebuild) { Reload(); }
        _changed?.Invoke();
    }

    private static TextBlock SectionTitle(string text) => new()
    {
        Text = text, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 10, 0, 4),
    };

    private static TextBlock Quiet(string text) => new()
    {
        Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 4),
        Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 102, 102)),
    };

    /// <summary>A one-line field whose value goes in when it loses focus or Return is pressed.</summary>
    private static TextBox TextField(string text, string prompt, Action<string> write)
    {
        // last holds the value most recently written, so Return followed by leaving the box writes
        // only once. An unchanged value is never written.
        string last = text;
        var box = new TextBox
        {
            Text = text, Margin = new Thickness(0, 0, 0, 4), ToolTip = prompt,
        };
        void leave()
        {
            if (box.Text == last) { return; }
            last = box.Text;
            write(box.Text);
        }
        box.LostKeyboardFocus += (_, _) => leave();
        box.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Return) { leave(); } };
        return box;
    }

    // ---- the panel's content ------------------------------------------------------------------
    public void Reload()
    {
        // The pane is emptied before reading, so a null state from the engine leaves it blank.
        _rows.Children.Clear();
        var pane = CardFilterApi.ReportPane(_ds.Handle, _card);
        if (pane is null) { return; }
        var w = pane.words;

        // the heading
        _rows.Children.Add(SectionTitle(w.title));
        var topline = new DockPanel();
        var pathReset = OrganizePanel.SmallButton(w.reset);
        // Reset is offered only when a heading has been typed. The automatic heading needs no
        // reset.
        pathReset.IsEnabled = pane.heading.Length > 0;
        pathReset.Click += (_, _) => Write("heading");
        DockPanel.SetDock(pathReset, Dock.Right);
        topline.Children.Add(pathReset);
        topline.Children.Add(new TextBlock { Text = w.heading, VerticalAlignment = VerticalAlignment.Center });
        _rows.Children.Add(topline);
        _rows.Children.Add(TextField(pane.heading, pane.automaticHeading, v => Write("heading", v)));
        // When nothing is typed, the automatic heading appears in grey under the field, as well as
        // in its tooltip.
        if (pane.heading.Length == 0 && pane.automaticHeading.Length > 0)
        { _rows.Children.Add(Quiet(pane.automaticHeading)); } // the heading used when none is typed
        var showHeading = new CheckBox
        {
            Content = w.showHeading, IsChecked = pane.showsHeading,
            Margin = new Thickness(0, 0, 0, 6),
        };
        showHeading.Click += (_, _) => Write("showsHeading", showHeading.IsChecked == true ? "1" : "0", rebuild: false);
        _rows.Children.Add(showHeading);

        // the report's note; with more than one table its caption speaks of the report
        _rows.Children.Add(new TextBlock { Text = pane.groups.Count > 1 ? w.reportNote : w.note });
        _rows.Children.Add(TextField(pane.note, w.notePrompt, v => Write("note", v, rebuild: false)));

        // the filter line, if the report has one
        if (pane.filterLine.Length > 0)
        {
            var showFilter = new CheckBox
            {
                Content = w.showFilter, IsChecked = pane.showsFilter,
            };
            showFilter.Click += (_, _) => Write("showsFilter", showFilter.IsChecked == true ? "1" : "0", rebuild: false);
            _rows.Children.Add(showFilter);
            _rows.Children.Add(Quiet(pane.filterLine));
        }

        // the tables, in the order the report prints them
        var tableLine = new DockPanel { Margin = new Thickness(0, 10, 0, 4) };
        var reset = OrganizePanel.SmallButton(pane.groups.Count > 1 ? w.resetAll : w.reset);
        reset.IsEnabled = pane.columnsChanged;
        reset.Click += (_, _) => Write("resetColumns");
        DockPanel.SetDock(reset, Dock.Right);
        tableLine.Children.Add(reset);
        if (pane.tableOrderChanged)
        {
            var tableReset = OrganizePanel.SmallButton(w.resetTableOrder);
            tableReset.Click += (_, _) => Write("resetTableOrder");
            DockPanel.SetDock(tableReset, Dock.Right);
            tableLine.Children.Add(tableReset);
        }
        // A single table still gets sections when any table is switched off, so its caption and
        // check line up with the off tables below.
        bool asSections = pane.groups.Count > 1 || pane.offTables.Count > 0;
        tableLine.Children.Add(new TextBlock
        {
            Text = asSections ? w.tables : w.columns,
            FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center,
        });
        _rows.Children.Add(tableLine);

        // one table lists its notes and columns straight on; more become sections, the first
        // open until the user opens or closes any.
        var first = pane.groups.FirstOrDefault()?.section;
        for (int index = 0; index < pane.groups.Count; index++)
        {
            var group = pane.groups[index];
            if (!asSections)
            {
                // Without sections there is only one group, so the loop stops after the first.
                var straight = NoteRows(group, w); if (straight is not null) { _rows.Children.Add(straight); }
                _rows.Children.Add(ColumnRows(group));
                break;
            }
            // Without any recorded choice, only the first section starts open. After a choice,
            // exactly the recorded sections do.
            var expanded = _opened?.Contains(group.section) ?? group.section == first;
            var inside = new StackPanel();
            var notes = NoteRows(group, w);
            if (notes is not null) { inside.Children.Add(notes); }
            inside.Children.Add(new TextBlock
            {
                Text = w.columns, Margin = new Thickness(pane_indent, 4, 0, 2),
                FontWeight = FontWeights.Medium,
            });
            inside.Children.Add(ColumnRows(group));
            var section = new Expander
            {
                IsExpanded = expanded,
                Margin = new Thickness(0, 0, 0, 2),
                Header = TableHeader(group, index, pane.groups.Count,
                    pane.groups.Any(g => g.tableSwitch is not null)),
                Content = inside,
            };
            string sectionKey = group.section;
            // The key is copied so each handler keeps its own section. RecordOpen survives Reload
            // because _opened is a field, not rebuilt state.
            section.Expanded += (a, b) => RecordOpen(sectionKey, first, true);
            section.Collapsed += (a, b) => RecordOpen(sectionKey, first, false);
            _rows.Children.Add(section);
        }
        // a table switched off waits here to be switched back on
        foreach (var left in pane.offTables)
        {
            var check = new CheckBox { Content = left.title, IsChecked = false, Margin = new Thickness(pane_switch_indent, 2, 0, 2) };
            // Switching an off table back on rebuilds the pane, so it moves from this list into
            // the sections.
            check.Click += (a, b) => Write("showTable", left.key + "\t1");
            _rows.Children.Add(check);
        }

        // how it looks
        _rows.Children.Add(SectionTitle(w.style));
        // The preferred report size is passed as the fallback, so inForce is the size actually
        // used whether or not the report has its own.
        double inForce = CardFilterApi.ReportTextSize(_ds.Handle, _card, Model.Preferences.Load().ReportFontSize);
        // The size is cut to an integer for display, so 11.5 shows as 11.
        int size = (int)inForce;
        // A positive textSize means the report has its own size. Zero or less means it follows the
        // one in force.
        if (pane.textSize > 0)
        {
            var textLine = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
            var textReset = OrganizePanel.SmallButton(w.reset);
            textReset.Click += (a, b) => Write("textSize");
            DockPanel.SetDock(textReset, Dock.Right);
            textLine.Children.Add(textReset);
            textLine.Children.Add(Controls.StratumControlBar.ChipStepper(
                w.textSize, size, (int)pane.textSizeMin, (int)pane.textSizeMax, 1,
                v => Write("textSize", v.ToString(CultureInfo.InvariantCulture), rebuild: false)));
            _rows.Children.Add(textLine);
        }
        else
        {
            // no size of the report's own: show the one in force and offer to set it
            var textLine = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
            var textReset = OrganizePanel.SmallButton(w.change);
            // "R" keeps the exact size in force, so taking it on changes nothing visible until it
            // is stepped.
            textReset.Click += (a, b) => Write("textSize", inForce.ToString("R", CultureInfo.InvariantCulture));
            DockPanel.SetDock(textReset, Dock.Right);
            textLine.Children.Add(textReset);
            textLine.Children.Add(Quiet(w.textSize + "   " + StatsFormat.Integer(size)));
            _rows.Children.Add(textLine);
        }
        _rows.Children.Add(new TextBlock { Text = w.exportStyle });
        var style = new ComboBox { Margin = new Thickness(0, 2, 0, 2), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, MinWidth = 180 };
        foreach (var choice in pane.styleChoices)
        {
            style.Items.Add(new ComboBoxItem { Content = choice.name, Tag = choice.id });
        }
        // A style not in the list, or an empty list, gives index -1 and falls back to the first
        // item. The selection is set before the handler is attached, so filling the box writes
        // nothing.
        style.SelectedIndex = System.Math.Max(0, pane.styleChoices.FindIndex(c => c.id == pane.style));
        style.SelectionChanged += (a, b) =>
        {
            if (style.SelectedItem is ComboBoxItem item && item.Tag is string id) { Write("style", id, rebuild: false); }
        };
        _rows.Children.Add(style);
        _rows.Children.Add(Quiet(w.exportStyleNote));
    }

    // ---- a table's section heading ------------------------------------------------------------
    private UIElement TableHeader(ReportPaneState.Group group, int position, int count, bool anySwitch)
    {
        // A table with a hidden note shows, for example, "Sales   (2 hidden)".
        string caption = group.hiddenNote.Length == 0 ? group.title : group.title + "   (" + group.hiddenNote + ")";
        var line = new DockPanel { LastChildFill = true };
        var toggle = group.tableSwitch;
        if (toggle is not null)
        {
            // the check that includes the table sits before its caption
            var box = new CheckBox
            {
                IsChecked = toggle.on, IsEnabled = toggle.enabled, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0), ToolTip = toggle.note.Length == 0 ? null : toggle.note,
            };
            box.Click += (_, _) => Write("showTable", toggle.key + "\t" + (box.IsChecked == true ? "1" : "0"));
            DockPanel.SetDock(box, Dock.Left);
            line.Children.Add(box);
        }
        else if (anySwitch)
        { // an indent where the check would be, so the caption lines up with the others
            // The gap only appears when some other table has a check, keeping all captions in one
            // column.
            var gap = new Border { Width = pane_switch_indent };
            DockPanel.SetDock(gap, Dock.Left);
            line.Children.Add(gap);
        }
        if (!group.canMove)
        {
            line.Children.Add(new TextBlock { Text = caption, VerticalAlignment = VerticalAlignment.Center });
            // Up is enabled from the second table on, so the first table never moves anywhere
            // higher. The destination uses the same numbering as the down button. For example,
            // the table at 2 sends "2\t1".
            return line;
        }
        // Right-docked items stack from the edge inward, so down, added first, sits rightmost with
        // up to its left.
        var down = OrganizePanel.SmallButton("▼");
        down.IsEnabled = position < count - 1;
        // The destination counts as if the moving table were still in the list, so moving one step
        // down sends position + 2. For example, the table at 0 sends "0\t2".
        down.Click += (_, _) => Write("moveTable", string.Join("\t", position.ToString(CultureInfo.InvariantCulture), (position + 2).ToString(CultureInfo.InvariantCulture)));
        DockPanel.SetDock(down, Dock.Right);
        line.Children.Add(down);
        var up = OrganizePanel.SmallButton("▲");
        up.IsEnabled = position > 0;
        up.Click += (_, _) => Write("moveTable", string.Join("\t", position.ToString(CultureInfo.InvariantCulture), (position - 1).ToString(CultureInfo.InvariantCulture)));
        DockPanel.SetDock(up, Dock.Right);
        line.Children.Add(up);
        line.Children.Add(new TextBlock
        {
            Text = caption, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0),
        });
        return line;
    }

    /// <summary>The table's own note and the engine's notes, or null when it has neither.</summary>
    private UIElement? NoteRows(ReportPaneState.Group group, ReportPaneState.Words w)
    {
        // Null lets the caller skip the row entirely, so a table with nothing to note adds no
        // empty space.
        if (group.offersNote is false && group.generated.Count == 0) { return null; }
        var rows = new StackPanel { Margin = new Thickness(pane_indent, 0, 0, 4) };
        string section = group.section;
        if (group.offersNote)
        {
            rows.Children.Add(new TextBlock { Text = w.note });
            rows.Children.Add(TextField(group.note, w.tableNotePrompt, v => Write("tableNote", section + "\t" + OneLine(v), rebuild: false)));
        }
        // the engine's own notes on how the report adds up: one checkbox shows or leaves out
        // all of them where offered, then each note has its own check and wording.
        if (group.generated.Count > 0)
        {
            if (group.offersHideAll)
            {
                var showAll = new CheckBox
                {
                    Content = w.showGenerated, IsChecked = !group.hidesGenerated,
                    IsEnabled = group.canHideGenerated, Margin = new Thickness(0, 2, 0, 2),
                };
                // The check means shown, so checked writes "0", that is, not hidden.
                showAll.Click += (a, b) => Write("hideGenerated", section + "\t" + (showAll.IsChecked == true ? "0" : "1"));
                rows.Children.Add(showAll);
            }
            foreach (var note in group.generated)
            {
                string original = note.original;
                var line = new DockPanel { Margin = new Thickness(0, 1, 0, 1) };
                // while all are hidden, a note that can be hidden reads as hidden and is left to the switch above
                var shown = new CheckBox { IsChecked = !note.hidden && !(group.hidesGenerated && note.canHide), IsEnabled = note.canHide && !group.hidesGenerated, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 3, 4, 0) };
                shown.Click += (a, b) => Write(shown.IsChecked == true ? "showNote" : "hideNote", section + "\t" + original);
                DockPanel.SetDock(shown, Dock.Left);
                line.Children.Add(shown);
                var reset = OrganizePanel.SmallButton(w.reset);
                reset.IsEnabled = note.reworded.Length > 0;
                reset.VerticalAlignment = VerticalAlignment.Top;
                // An empty third field clears the rewording, so the engine's own wording applies
                // again.
                reset.Click += (a, b) => Write("rewordNote", section + "\t" + original + "\t");
                DockPanel.SetDock(reset, Dock.Right);
                line.Children.Add(reset);
                var body = new StackPanel();
                body.Children.Add(TextField(note.reworded, original, v => Write("rewordNote", section + "\t" + original + "\t" + OneLine(v))));
                if (note.reworded.Length == 0) { body.Children.Add(Quiet(original)); }
                line.Children.Add(body);
                rows.Children.Add(line);
            }
        }
        return rows;
    }

    /// <summary>A note is one line; the edit field can take more keys than that.</summary>
    private static string OneLine(string text)
        => text.Replace('\t', ' ').Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');

    /// <summary>One column per line: check to show, ▲▼ to move, the name to give it.</summary>
    private UIElement ColumnRows(ReportPaneState.Group group)
    {
        var rows = new StackPanel { Margin = new Thickness(pane_indent, 0, 0, 0) };
        for (int position = 0; position < group.columns.Count; position++)
        {
            var column = group.columns[position];
            int index = position;
            var line = new DockPanel { Margin = new Thickness(0, 1, 0, 1) };
            var down = OrganizePanel.SmallButton("▼");
            down.IsEnabled = position < group.columns.Count - 1;
            // Moving down sends index + 2 and moving up sends index - 1, both counted with the
            // column still in place. For example, the column at 1 sends "1\t3" or "1\t0".
            down.Click += (a, b) => Write("moveColumn", string.Join("\t", group.section, index.ToString(CultureInfo.InvariantCulture), (index + 2).ToString(CultureInfo.InvariantCulture)));
            DockPanel.SetDock(down, Dock.Right);
            line.Children.Add(down);
            var up = OrganizePanel.SmallButton("▲");
            up.IsEnabled = position > 0;
            up.Click += (a, b) => Write("moveColumn", string.Join("\t", group.section, index.ToString(CultureInfo.InvariantCulture), (index - 1).ToString(CultureInfo.InvariantCulture)));
            DockPanel.SetDock(up, Dock.Right);
            line.Children.Add(up);
            // a hidden column can always be shown again
            var shown = new CheckBox
            {
                IsChecked = !column.hidden, IsEnabled = column.hidden || column.canHide,
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0),
                ToolTip = column.title,
            };
            shown.Click += (a, b) => Write(shown.IsChecked == true ? "showColumn" : "hideColumn", column.key);
            DockPanel.SetDock(shown, Dock.Left);
            line.Children.Add(shown);
            var label = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var field = TextField(column.label, column.title, v => Write("columnLabel", column.key + "\t" + OneLine(v)));
            field.Margin = new Thickness(0);
            label.Children.Add(field);
            // The column's own title shows beneath the field only while no label is given.
            if (column.label.Length == 0) { label.Children.Add(Quiet(column.title)); }
            line.Children.Add(label);
            rows.Children.Add(line);
        }
        return rows;
    }

    /// <summary>Which sections the panel has shown open, so a redraw does not shut the one the user opened.</summary>
    private void RecordOpen(string section, string? first, bool isOpen)
    {
        // The set stays null until the user first opens or closes a section, and Reload then opens
        // only the first. It is seeded with that first section so the one shown open by default
        // stays open after the first click elsewhere.
        _opened ??= first is null ? new HashSet<string>() : new HashSet<string> { first };
        if (isOpen) { _opened.Add(section); } else { _opened.Remove(section); }
    }
}
