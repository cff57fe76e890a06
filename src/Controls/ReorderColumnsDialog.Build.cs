/*
 * Builds the column reorder dialog and runs its drag-and-drop. Once a drag row index is set, a
 * vertical move past the system drag distance starts a move drag that carries that index. While
 * the drag is over the list, a gap indicator follows the pointer. The drop clears the pending
 * index and moves the row into the gap under the pointer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using StratumWin.Native;

namespace StratumWin.Controls;

public sealed partial class ReorderColumnsDialog
{
    /// <summary>Lists every column in its current order; drag a row to move it.</summary>
    public ReorderColumnsDialog(Dataset ds)
    {
        _ds = ds;
        DataDialogUi.Dress(this, "Reorder Columns", 380);
        // The order starts as the identity, one entry per dataset column. A value of -1 for
        // _dragIndex means no drag is pending.
        _order = Enumerable.Range(0, ds.ColumnCount).ToList();
        _dragIndex = -1;
        _list = new ListBox { Height = 300, AllowDrop = true };
        _list.PreviewMouseLeftButtonDown += OnDown;
        _list.PreviewMouseMove += OnMove;
        _list.DragOver += OnDragOver;
        _list.DragLeave += OnDragLeave;
        _list.Drop += OnDrop;
        RebuildList();
        var body = DataDialogUi.Body();
        body.Children.Add(DataDialogUi.Header("Reorder Columns"));
        body.Children.Add(DataDialogUi.Caption(Loc.T("Drag to reorder. Identifier columns stay ahead of the others.")));
        body.Children.Add(_list);
        body.Children.Add(DataDialogUi.Buttons(this, "Apply", Apply, out _));
        Content = body;
    }

    private int RowAt(Point pt) => ListBoxRows.IndexAt(_list, pt);

    private void OnMove(object sender, MouseEventArgs e)
    {
        // A drag starts only while the left button is held and a row index is pending.
        if (e.LeftButton != MouseButtonState.Pressed || _dragIndex < 0) return;
        var d = e.GetPosition(_list) - _dragStart;
        // Only vertical travel counts, because rows move up and down.
        if (Math.Abs(d.Y) < SystemParameters.MinimumVerticalDragDistance) return;
        // DoDragDrop blocks until the drag ends, so the indicator is hidden after the drop or
        // cancel.
        DragDrop.DoDragDrop(_list, _dragIndex, DragDropEffects.Move);
        HideIndicator();
    }

    private void OnDragOver(object sender, DragEventArgs e)
    {
        e.Effects = DragDropEffects.Move;
        ShowIndicator(ListBoxRows.GapY(_list, ListBoxRows.GapAt(_list, e.GetPosition(_list))));
        e.Handled = true;
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
        HideIndicator();
        int from = _dragIndex;
        // The pending index is cleared before the move, so a second drop event has nothing to act
        // on.
        _dragIndex = -1;
        if (from < 0) return;
        // The target is the gap under the pointer, not a row, so a row can be dropped past the
        // last one.
        TryMove(from, ListBoxRows.GapAt(_list, e.GetPosition(_list)));
    }
}
