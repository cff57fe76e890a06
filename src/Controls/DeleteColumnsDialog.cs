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

    private void UpdateState()
    {
        // Selection events can fire while the list is still being built, before _list is assigned.
        if (_list == null) return;
        var n = _list.Selected.Count;
        // All columns selected blocks deletion; n > 0 keeps an empty dataset from counting as
        // "all".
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

        _footer.Visibility = _footer.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        // Delete is enabled only when at least one column, but not every column, is selected.
        _delete!.IsEnabled = n > 0 && !allColumns;
    }

    private void Apply()
    {
        if (_list == null) return;
        // The dialog closes only if at least one column was actually removed.
        if (_ds.RemoveColumns(_list.Selected) > 0) DialogResult = true;
    }
}
