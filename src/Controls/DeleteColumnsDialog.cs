/*
 * Lets the user check columns to delete from the dataset, while keeping at least one column. The
 * constructor builds the check list, footer and buttons. It then hooks UpdateState to check
 * changes and runs it once, so the footer and Delete button match the seeded selection from the
 * start. Apply passes the checked columns to the dataset and sets a true dialog result only when
 * the dataset reports that something was removed.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// Deletes the selected columns; at least one column must remain.
/// </summary>
public sealed class DeleteColumnsDialog : Window
{
    private readonly Dataset _ds;
    private readonly ColumnCheckList _list;
    private readonly TextBlock _footer;
    private Button? _delete;

    /// <summary>Offers every column, with <paramref name="seed"/> checked.</summary>
    public DeleteColumnsDialog(Dataset ds, IEnumerable<int> seed)
    {
        _ds = ds;
        DataDialogUi.Dress(this, "Delete Columns", 380);
        _list = new ColumnCheckList(ds, _ => true, seed);
        _footer = DataDialogUi.Readout("");
        var body = DataDialogUi.Body();
        body.Children.Add(DataDialogUi.Header("Delete Columns"));
        body.Children.Add(DataDialogUi.Caption(Loc.T("The checked columns and all their values are removed.")));
        body.Children.Add(_list);
        body.Children.Add(_footer);
        body.Children.Add(DataDialogUi.Buttons(this, "Delete", Apply, out var delete));
        _delete = delete;
        Content = body;
        DataDialogUi.OnChecks(_list, UpdateState);
        UpdateState();
    }

    private void UpdateState()
    {
        if (_list == null) return;
        var n = _list.Selected.Count;
        // The all-columns case needs the checked count to equal the column count. With 3 columns
        // and 3 checked, the warning shows and Delete is disabled. With 0 checked, n > 0 fails, so
        // no warning shows, but Delete is still disabled.
        var allColumns = n > 0 && n == _ds.ColumnCount;
        if (allColumns)
        {
            _footer.Text = Loc.T("At least one column must remain — clear one selection.");
            _footer.Foreground = DataDialogUi.Orange;
        }
        else
        {
            _footer.Text = StatsFormat.ColumnsSelectedForDeletion(n);
            _footer.Foreground = DataDialogUi.Gray;
        }

        // An empty readout collapses so that it takes no space in the layout.
        _footer.Visibility = _footer.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        _delete!.IsEnabled = n > 0 && !allColumns;
    }

    private void Apply()
    {
        if (_list == null) return;
        // DialogResult stays unset when nothing was removed, so the dialog remains open.
        if (_ds.RemoveColumns(_list.Selected) > 0) DialogResult = true;
    }
}
