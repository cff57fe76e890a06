using System.Collections;
using System.Windows;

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
}
