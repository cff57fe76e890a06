/*
 * Builds a two-column grid of labelled drop-downs for choosing a card, an optional table, a column
 * and a row, and writes each choice into a shared Selection. Choosing a card or table rebuilds the
 * whole grid so the dependent lists follow, then calls the callback with true. Choosing a column
 * or row only updates the selection and calls it with false. A saved choice missing from the
 * report's data is appended to its list so it still shows as selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using Grid = System.Windows.Controls.Grid;

namespace StratumWin.Controls;

/// <summary>
/// The card / table / column / row rows of the Report-value picker: one value of one report,
/// every caption and name read back from the report.
/// </summary>
internal sealed class ReportValuePickerRows : StackPanel
{
    private readonly IReadOnlyList<WorkflowValueCardDto> _cards;
    /// <summary>
    /// Called with a card name; its result is read by position, and the Table picker's keys are
    /// those positions.
    /// </summary>
    private readonly Func<string, List<WorkflowValueTableDto>> _tables;
    private readonly Selection _sel;
    private readonly Action<bool> _changed;

    public ReportValuePickerRows(IReadOnlyList<WorkflowValueCardDto> cards,
        Func<string, List<WorkflowValueTableDto>> tables, Selection selection, Action<bool> changed)
    {
        _cards = cards;
        _tables = tables;
        _sel = selection;
        _changed = changed;
        Build();
    }

    /// <summary>
    /// The index of the first table whose headings hold the column, or 0 when none does.
    /// </summary>
    public static int TableHolding(string column, List<WorkflowValueTableDto> tables) =>
        Math.Max(0, tables.FindIndex(t => t.Headings.Contains(column)));

    private void Build()
    {
        // Build runs again after every card or table choice, so the old grid must go or the grids
        // would stack.
        Children.Clear();
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        void Row(string label, UIElement control)
        {
            // The count is read before the new definition is added, so the first row gets index 0.
            int r = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var lb = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 4, 10, 4) };
            Grid.SetRow(lb, r); Grid.SetRow(control, r); Grid.SetColumn(control, 1);
            grid.Children.Add(lb); grid.Children.Add(control);
        }

        var cardNames = _cards.Select(c => c.Name).ToList();
        if (_sel.Card.Length > 0 && !cardNames.Contains(_sel.Card)) cardNames.Add(_sel.Card);
        Row(Loc.T("Card"), Picker(cardNames, _sel.Card, c =>
        {
            // The old table index may not exist among the new card's tables, so it is reset before
            // rebuilding.
            _sel.Card = c; _sel.Table = 0; Build(); _changed(true);
        }, n =>
        {
            var card = _cards.FirstOrDefault(c => c.Name == n);
            if (card is null) return n;
            // A card named by a GUID shows only its title; any other shows "Title (Name)".
            return Guid.TryParse(card.Name, out _) ? card.Title : card.Title + " (" + card.Name + ")";
        }));

        var tables = _sel.Card.Length > 0 ? _tables(_sel.Card) : [];
        // With one table or none there is no picker, and Table keeps its current value.
        if (tables.Count > 1)
        {
            var tnames = Enumerable.Range(0, tables.Count).Select(i => i.ToString()).ToList();
            Row(Loc.T("Table"), Picker(tnames, _sel.Table.ToString(), k =>
            {
                _sel.Table = int.Parse(k); Build(); _changed(true);
            }, k => tables[int.Parse(k)].Name));
        }
        // An index out of range leaves table null, so the column and row lists hold only the saved
        // values and the empty row key.
        var table = _sel.Table >= 0 && _sel.Table < tables.Count ? tables[_sel.Table] : null;
        var columns = table?.Headings.ToList() ?? [];
        if (_sel.Column.Length > 0 && !columns.Contains(_sel.Column)) columns.Add(_sel.Column);
        Row(Loc.T("Column"), Picker(columns, _sel.Column, c =>
        {
            _sel.Column = c; _changed(false);
        }, null));

        var rowKeys = new List<string> { "" }; // the report's own first value of the column
        rowKeys.AddRange(table?.Rows ?? []);
        if (_sel.Row.Length > 0 && !rowKeys.Contains(_sel.Row)) rowKeys.Add(_sel.Row);
        Row(Loc.T("Row"), Picker(rowKeys, _sel.Row, v =>
        {
            _sel.Row = v; _changed(false);
        }, v => v.Length == 0 ? Loc.T("The first value") : v));

        Children.Add(grid);
    }

    /// <summary>A drop-down whose entries can still show a label other than their key.</summary>
    private static ComboBox Picker(IEnumerable<string> options, string selected,
        Action<string> set, Func<string, string>? label = null)
    {
        var combo = new ComboBox { MinWidth = 180, HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 4, 0, 4) };
        foreach (var o in options)
            combo.Items.Add(new ComboBoxItem { Content = label?.Invoke(o) ?? o, Tag = o });
        // When the selected key is not among the tags, FindIndex yields -1 and the box starts with
        // nothing chosen.
        combo.SelectedIndex = combo.Items.Cast<ComboBoxItem>().ToList()
            .FindIndex(i => (string?)i.Tag == selected);
        // The handler is attached only after the initial selection is set, so building the box
        // does not call set.
        combo.SelectionChanged += (_, _) =>
        {
            if (combo.SelectedItem is ComboBoxItem it) set((string)it.Tag);
        };
        return combo;
    }

    /// <summary>What the rows hold while the picker is open — and the choice comes back out of them.</summary>
    public sealed class Selection
    {
        public string Card { get; set; } = "";
        public int Table { get; set; }
        public string Column { get; set; } = "";
        public string Row { get; set; } = "";
    }
}
