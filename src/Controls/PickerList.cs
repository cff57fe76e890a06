using System.Collections;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace StratumWin.Controls;

/// <summary>
/// The Data picker list built on <see cref="VirtualizingItemList"/>.
/// </summary>
public sealed class PickerList : VirtualizingItemList
{
    /// <summary>
    /// "None" row: the empty assignment entry. A sentinel stands in for null so the row
    /// stream stays index-aligned with its item list.
    /// </summary>
    public static readonly object NoneRow = new();

    /// <summary>A list that scrolls past <paramref name="maxHeight"/>, optionally at a fixed width.</summary>
    public PickerList(double maxHeight = 320, double pixelWidth = double.NaN)
    {
        MaxHeight = maxHeight;
        Width = pixelWidth;
    }

    /// <summary>
    /// Install the row list with a uniform row factory, replacing any prior row list.
    /// </summary>
    public void SetRows(System.Collections.IList rows, Func<object, UIElement> rowFactory)
        => SetItems(rows, rowFactory);

    /// <summary>The text of the row at an index, read by <see cref="Reset"/>.</summary>
    public Func<int, string> RowText { get; set; } = _ => "";

    /// <summary>
    /// Installs <paramref name="count"/> index rows through <see cref="SetRows"/>, each showing
    /// <see cref="RowText"/> with a checkmark where <paramref name="isChecked"/> holds. A pick closes
    /// the popover holding the list, then hands the index to <paramref name="onPick"/>. The flag
    /// both callbacks get tells whether the row is the <paramref name="selected"/> one.
    /// </summary>
    public void Reset(int count, int selected, Func<int, bool> isChecked,
        Func<int, bool, bool>? isDisabled, Action<int, bool> onPick)
        => SetRows(Enumerable.Range(0, count).Cast<object>().ToList(), item =>
        {
            int i = (int)item;
            return StratumControlBar.PickRow(RowText(i), isChecked(i), () =>
            {
                for (DependencyObject? p = Parent; p != null; p = LogicalTreeHelper.GetParent(p))
                    if (p is Popup popup) { popup.IsOpen = false; break; }
                onPick(i, i == selected);
            }, null, isDisabled?.Invoke(i, i == selected) ?? false);
        });
}
