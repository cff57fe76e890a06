using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// The chart point label editor: edits the label of the marked points and writes it to the chosen column, or
/// to a new one.
/// </summary>
public sealed partial class LabelEditDialog : Window
{
    private readonly Dataset _ds;
    private readonly LabelEditPrompt _prompt;
    private readonly string _chartId;
    private readonly TextBox _text;
    private readonly ComboBox _column;
    private readonly TextBlock _note;

    /// <summary>The column the labels were written to.</summary>
    public string? WrittenColumn { get; private set; }

    /// <summary>
    /// Right-aligned so the captions sit against their fields in the form grid.
    /// </summary>
    private static TextBlock Caption(string text) => new()
    {
        Text = text,
        HorizontalAlignment = HorizontalAlignment.Right,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(0, 0, 8, 0),
    };

    /// <summary>Null is "new column".</summary>
    public string? SelectedColumn
        => (_column.SelectedItem as ComboBoxItem)?.Tag as string;

    private void Select(string? column)
    {
        foreach (var item in _column.Items)
        {
            // A null column matches an item whose Tag is null, so Select(null) can find the
            // new-column entry by its Tag.
            if (item is ComboBoxItem comboItem && comboItem.Tag as string == column)
            {
                _column.SelectedItem = comboItem;
                return;
            }
        }

        // When no item matches, the last item is chosen; this relies on the new-column entry being
        // last in the list.
        _column.SelectedIndex = _column.Items.Count - 1; // new column
    }

    private void ColumnChanged()
    {
        // A separator is not a choice: the selection falls back to the new-column entry.
        if (_column.SelectedItem is Separator)
        {
            Select(null);
            return;
        }

        // Choosing a different column reloads the text from that column, which discards any text
        // typed so far.
        _text.Text = _ds.LabelEditText(_prompt.Rows, SelectedColumn);
        UpdateNote();
    }

    private void UpdateNote() =>
        _note.Text = SelectedColumn == null ? _prompt.NewColumnNote : "";

    /// <summary>
    /// Runs the editor and commits its write. Returns false on Cancel. <paramref name="columnAdded"/> reports
    /// whether the data's columns changed while the editor was open.
    /// </summary>
    public static bool Run(Dataset ds, LabelEditPrompt prompt, string chartId, Window owner, out bool columnAdded)
    {
        var before = ds.ColumnsHashKey;
        var dlg = new LabelEditDialog(ds, prompt, chartId) { Owner = owner };
        var ok = dlg.ShowDialog() == true;
        // Compared only when OK was pressed: a cancelled editor never reports a column change.
        columnAdded = ok && ds.ColumnsHashKey != before;
        return ok;
    }

    private void Commit()
    {
        WrittenColumn = _ds.WriteLabel(_chartId, _prompt.Rows, SelectedColumn, _text.Text);
        // An empty result keeps the dialog open, since DialogResult is left unset; this assumes
        // WriteLabel does not return null.
        if (WrittenColumn.Length > 0)
            DialogResult = true;
    }

    private void ColumnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ColumnChanged();
    }

    private static void Add(UIElement e, int row, int col, Grid grid)
    {
        Grid.SetRow(e, row);
        Grid.SetColumn(e, col);
        grid.Children.Add(e);
    }

    private void FocusText(object sender, RoutedEventArgs e)
    {
        // Focus comes first so SelectAll leaves the whole text selected, ready to be typed over.
        _text.Focus();
        _text.SelectAll();
    }
}
