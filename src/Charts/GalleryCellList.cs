using System.Collections;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;

namespace StratumWin.Charts;

// ADR-0121 port to the shared VirtualizingItemList. The gallery's rows are keyed by their
// row models (the row indices), so recycling looks up the ROW, not the cell. Resize reuses
// row containers through RefreshRows, which clears nothing.
public sealed class GalleryCellList : VirtualizingItemList
{
    public void SetRows(IList rows, Func<object, UIElement> rowFactory) =>
        SetItems(rows, rowFactory);

    public void RefreshRows() => RefreshRealized();

    /// <summary>
    /// An empty row list still needs a factory, and this one is never called because there are no
    /// rows.
    /// </summary>
    public void Clear() => SetRows(Array.Empty<object>(), _ => new Border());
}
