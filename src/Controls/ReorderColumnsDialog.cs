/*
 * Keeps a working list of column indices in _order, shows it in a ListBox with identifier columns
 * tagged and coloured, and lets mouse drags move entries. Each move is tried on a copy and
 * rejected with a beep if identifier columns would no longer all come before the others. Apply
 * hands the final order to the dataset and closes with true only if the dataset accepts it.
 * InsertionAdorner draws the drop line: SetY gives a horizontal line, SetX a vertical one, and -1
 * hides it.
 */
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>Reorders columns, keeping identifier columns ahead of the others.</summary>
public sealed partial class ReorderColumnsDialog : Window
{
    private static readonly Brush IdentifierBrush =
        new SolidColorBrush(Color.FromRgb(0x4b, 0x3f, 0xc4));

    private readonly Dataset _ds;
    private readonly ListBox _list;
    private readonly List<int> _order;
    private Point _dragStart;
    private int _dragIndex;
    private InsertionAdorner? _indicator;

    private void RebuildList()
    {
        // Rebuilt from _order each time, so list positions always match _order positions.
        _list.Items.Clear();
        foreach (int c in _order)
        {
            bool ident = _ds.ColumnIsIdentifier(c);
            _list.Items.Add(new ListBoxItem
            {
                Content = _ds.ColumnNames[c] + (ident ? "  " + Loc.T("— identifier") : ""),
                Foreground = ident ? IdentifierBrush : Brushes.Black
            });
        }
    }

    private void OnDown(object sender, MouseButtonEventArgs e)
    {
        // Stores the press point and the row RowAt reports there as the drag source.
        _dragStart = e.GetPosition(_list); _dragIndex = RowAt(_dragStart);
    }

    /// <summary>
    /// gap is a boundary in the current order; removing the item first shifts later boundaries down
    /// by one. Example: [A,B,C,D], from 0, gap 3 gives slot 2 and [B,C,A,D]; from 0 with gap 0 or 1
    /// gives slot 0, equal to from, so nothing changes.
    /// </summary>
    private void TryMove(int from, int gap)
    {
        // Works on a copy so a rejected move leaves _order untouched.
        var list = new List<int>(_order);
        int item = list[from]; list.RemoveAt(from);
        int slot = from < gap ? gap - 1 : gap;
        slot = Math.Clamp(slot, 0, list.Count);
        if (slot == from) return;
        list.Insert(slot, item);

        // Valid only if the first idCount entries are all identifiers and none follow; with
        // identifiers X and Y, [X,A,Y] fails because A sits in the first two.
        int idCount = list.Count(c => _ds.ColumnIsIdentifier(c));
        bool allIdFirst = list.Take(idCount).All(_ds.ColumnIsIdentifier)
                          && list.Skip(idCount).All(c => !_ds.ColumnIsIdentifier(c));
        if (!allIdFirst) { SystemSounds.Beep.Play(); return; }

        // _order is readonly, so it is cleared and refilled in place.
        _order.Clear(); _order.AddRange(list);
        // Reselects the moved column at its new position.
        RebuildList(); _list.SelectedIndex = slot;
    }

    private void ShowIndicator(double y)
    {
        // The adorner is created on first use; if the list has no adorner layer yet, nothing is
        // shown.
        if (_indicator == null)
        {
            var layer = AdornerLayer.GetAdornerLayer(_list);
            if (layer == null) { return; }
            _indicator = new InsertionAdorner(_list);
            layer.Add(_indicator);
        }
        _indicator.SetY(y);
    }

    private void OnDragLeave(object sender, DragEventArgs e)
    { HideIndicator(); }

    private void HideIndicator()
    {
        // Setting -1 makes OnRender draw nothing, since SetY also resets x to -1.
        _indicator?.SetY(-1);
    }

    private void Apply()
    {
        if (_ds.ReorderColumns(_order))
        { DialogResult = true; }
    }
}

/// <summary>
/// Draws a horizontal or vertical insertion line with rounded end caps over
/// the adorned element.
/// </summary>
internal sealed class InsertionAdorner : Adorner
{
    /// <summary>
    /// Frozen brushes and pens are immutable and can be shared by every adorner instance.
    /// </summary>
    private static T Freeze<T>(T f) where T : Freezable { f.Freeze(); return f; }

    private static readonly Brush AccentBrush =
        Freeze(new SolidColorBrush(StratumTheme.Accent));

    private static readonly Pen LinePen = Freeze(new Pen(AccentBrush, 2.0));

    private double _y = -1;
    private double _x = -1;

    /// <summary>
    /// Hit testing is off so the line never takes mouse or drop events meant for the list.
    /// </summary>
    public InsertionAdorner(UIElement adorned) : base(adorned) { IsHitTestVisible = false; }

    /// <summary>
    /// Each setter clears the other coordinate, so only one orientation is ever drawn.
    /// </summary>
    public void SetY(double y) { _y = y; _x = -1; InvalidateVisual(); }

    public void SetX(double x) { _x = x; _y = -1; InvalidateVisual(); }

    protected override void OnRender(DrawingContext dc)
    {
        var el = (FrameworkElement)AdornedElement;
        // The end dots have radius 2.5 and are centred 2.5 in from each end, so they stay inside
        // the element's bounds.
        if (_x >= 0)
        {
            double h = el.ActualHeight;
            dc.DrawLine(LinePen, new Point(_x, 0), new Point(_x, h));
            dc.DrawEllipse(AccentBrush, null, new Point(_x, 2.5), 2.5, 2.5);
            dc.DrawEllipse(AccentBrush, null, new Point(_x, h - 2.5), 2.5, 2.5);
        }
        else
        {
            // With both coordinates negative there is nothing to draw.
            if (_y < 0) return;
            double w = el.ActualWidth;
            dc.DrawLine(LinePen, new Point(0, _y), new Point(w, _y));
            dc.DrawEllipse(AccentBrush, null, new Point(2.5, _y), 2.5, 2.5);
            dc.DrawEllipse(AccentBrush, null, new Point(w - 2.5, _y), 2.5, 2.5);
        }
    }
}
