using System.Globalization;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;
#pragma warning disable RS0030

namespace StratumWin.Controls;

/// <summary>
/// The forms for a run's results: the cards through to the table, the table as
/// cards or a dataset, the tables through to the breakdowns, and the external
/// files.
/// </summary>
internal static class WorkflowResultsDialogs
{
    /// <summary>The Results command's dialog: the title of its kind and its form's settings, with
    /// the run's variables to insert.</summary>
    internal static (string Title, FrameworkElement Body) Form(WorkflowResultsFormDto form, WorkflowResultsContextDto? context) =>
        (Loc.T(TitleKey(form.Fields.TryGetValue("kind", out var kind) && kind.ValueKind == JsonValueKind.String ? kind.GetString()! : "")),
         Fields(form.Fields, context?.Variables ?? []));

    /// <summary>
    /// A form's settings by name, as the engine sends them: text in a field that takes a variable,
    /// yes or no as a check, a number as a number. Lists and groups, and the kind, pass through
    /// unchanged; every other change is written back into <paramref name="fields"/>.
    /// </summary>
    internal static FrameworkElement Fields(Dictionary<string, JsonElement> fields, IReadOnlyList<string> variables)
    {
        var (grid, row) = Rows();
        foreach (var (name, value) in fields.ToList())
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String when name != "kind":
                    row(name, ValueField(value.GetString() ?? "", variables, v => fields[name] = JsonSerializer.SerializeToElement(v), appends: true));
                    break;
                case JsonValueKind.True or JsonValueKind.False:
                    var check = new CheckBox { IsChecked = value.GetBoolean(), Margin = new Thickness(0, 4, 0, 4) };
                    check.Click += (_, _) => fields[name] = JsonSerializer.SerializeToElement(check.IsChecked == true);
                    row(name, check);
                    break;
                case JsonValueKind.Number:
                    var number = new TextBox { Text = value.GetRawText(), MinWidth = 100, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 4, 0, 4) };
                    // Text that does not read as a number leaves the setting as it was.
                    number.TextChanged += (_, _) =>
                    {
                        if (double.TryParse(number.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var n))
                            fields[name] = JsonSerializer.SerializeToElement(n);
                    };
                    row(name, number);
                    break;
            }
        }
        return grid;
    }

    /// <summary>The value dialog's settings: the value's name and its formula, or the card, column
    /// and row it reads (from the card's report when so checked), each written into
    /// <paramref name="f"/>.</summary>
    internal static FrameworkElement ValueForm(WorkflowValueFormDto f, WorkflowValueOpenDto open)
    {
        var (grid, row) = Rows();
        row(Loc.T("Name"), ValueField(f.Name, [], v => f.Name = v));
        row(Loc.T("Formula"), ValueField(f.Formula, open.Variables, v => f.Formula = v, appends: true));
        row(Loc.T("Card"), Picker(open.Cards.Select(c => c.Name), f.Card, v => f.Card = v,
            v => open.Cards.First(c => c.Name == v).Title));
        row(Loc.T("Column"), ValueField(f.Column, [], v => f.Column = v));
        row(Loc.T("Row"), ValueField(f.Row, [], v => f.Row = v));
        row("", WorkflowRowsDialog.LocCheck("From the card's report", f.FromReport, on => f.FromReport = on));
        return grid;
    }

    /// <summary>
    /// Builds a two-column form grid and a callback that appends one labelled row per call, so rows
    /// appear in call order and the label column sizes to its widest caption.
    /// </summary>
    private static (Grid grid, Action<string, UIElement> row) Rows()
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        return (grid, (label, control) =>
        {
            // The new row's index is the current count, read before the definition is added, so
            // the first call lands in row 0.
            var rowIndex = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var caption = new TextBlock
            {
                Text = label,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 4, 10, 4),
            };
            Grid.SetRow(caption, rowIndex);
            Grid.SetRow(control, rowIndex);
            Grid.SetColumn(control, 1);
            grid.Children.Add(caption);
            grid.Children.Add(control);
        });
    }

    /// <summary>
    /// A field that may hold a variable, with a menu of them behind a button.
    /// <paramref name="appends"/> joins a pick rather than replacing the field.
    /// </summary>
    private static FrameworkElement ValueField(
        string text, IReadOnlyList<string> variables, Action<string> set, bool appends = false)
    {
        var box = new TextBox { Text = text, MinWidth = 200, Margin = new Thickness(0, 4, 0, 4) };
        // Every keystroke and every menu pick goes through this handler, so set sees each change.
        box.TextChanged += (_, _) => set(box.Text);
        var row = new DockPanel { LastChildFill = true };
        // With no variables the row holds only the text box.
        if (variables.Count > 0)
        {
            var menu = new ContextMenu();
            foreach (var v in variables)
            {
                var item = new MenuItem { Header = v };
                // With appends off, a pick replaces the whole field with the braced name; with it
                // on, "Total" after "Sum " gives "Sum {Total}".
                item.Click += (_, _) => box.Text = appends ? box.Text + "{" + v + "}" : "{" + v + "}";
                menu.Items.Add(item);
            }
            var pick = new Button
            {
                Content = "\uE94E",
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                Margin = new Thickness(4, 4, 0, 4),
                Padding = new Thickness(6, 0, 6, 0),
                ToolTip = Loc.T("Insert a variable"),
                ContextMenu = menu,
            };
            // A left click opens the menu anchored under the button; otherwise only a right click
            // would show it.
            pick.Click += (_, _) => { menu.PlacementTarget = pick; menu.IsOpen = true; };
            // The button docks right before the box is added, so the box, as the last child, fills
            // the remaining width.
            DockPanel.SetDock(pick, Dock.Right);
            row.Children.Add(pick);
        }
        row.Children.Add(box);
        return row;
    }

    internal static ComboBox Picker(
        IEnumerable<string> options, string selected, Action<string> set,
        Func<string, string>? label = null)
    {
        var combo = new ComboBox
        {
            MinWidth = 180,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 4, 0, 4),
        };
        foreach (var option in options)
            combo.Items.Add(new ComboBoxItem { Content = label?.Invoke(option) ?? option, Tag = option });
        // FindIndex gives -1 when no option's tag matches, which leaves the box with no selection
        // rather than throwing.
        combo.SelectedIndex = combo.Items.Cast<ComboBoxItem>().ToList()
            .FindIndex(i => (string)i.Tag == selected);
        // The handler is attached after the initial selection is set, so filling the box never
        // reports a change through set.
        combo.SelectionChanged += (_, _) =>
        {
            if (combo.SelectedItem is ComboBoxItem item) set((string)item.Tag);
        };
        return combo;
    }

    /// <summary>
    /// Unknown kinds fall back to the cell title; the result is a key, not translated text.
    /// </summary>
    private static string TitleKey(string kind) => kind switch
    {
        "card" => "New Results Card",
        "row" => "Add Result Row",
        "cell" => "Set Result Cell",
        "note" => "Add Result Note",
        "section" => "Add Result Section",
        "table" => "New Table",
        "tableColumn" => "New Column",
        "tableRow" => "Add Row",
        "collect" => "Table from a Card",
        "document" => "Export Document",
        "open" => "Open File",
        "exportReport" => "Export Report As",
        "exportChart" => "Export Chart As",
        "exportData" => "Export Datasheet As",
        "use" => "Use Another Table",
        "summaryTable" => "Create Dataset",
        "rename" => "Rename Column",
        "components" => "Add Components",
        "cardColumns" => "Columns from a Card",
        "appendRows" => "Append Rows",
        "sort" => "Sort",
        "log" => "Log",
        "writeText" => "Write Text",
        _ => "Set Cell",
    };

    private static UIElement WithInfo(UIElement field, string key) => InfoButton.Trailing(field, Loc.T(key), null);

    private static TextBlock Note(string key) => new()
    {
        Text = Loc.T(key),
        Foreground = Brushes.Gray,
        FontSize = StratumTheme.CalloutSize,
        TextWrapping = TextWrapping.Wrap,
        MaxWidth = 420,
        Margin = new Thickness(0, 4, 0, 4),
    };

    private static FrameworkElement HoldsPicker(bool text, Action<bool> set)
    {
        // Index 1 means text, so true selects the second segment.
        var toggle = DataDialogUi.Segmented(null!, new[] { "Numbers", "Text" }, text ? 1 : 0, i => set(i == 1));
        return toggle;
    }
}
