using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Controls;

/// <summary>Row geometry of a list box for the drag-to-reorder dialogs: which row a point is on,
/// which gap between rows it is nearest, and where that gap's line is drawn.</summary>
internal static class ListBoxRows
{
    /// <summary>The index of the row under <paramref name="pt"/> (list coordinates), or -1.</summary>
    public static int IndexAt(ListBox list, Point pt)
    {
        for (int i = 0; i < list.Items.Count; i++)
            if (Bounds(list, i) is Rect r && pt.Y >= r.Top && pt.Y < r.Bottom) return i;
        return -1;
    }

    /// <summary>The insertion gap (0..Count) nearest <paramref name="pt"/>: before the first row whose
    /// middle lies below the point, else after the last row.</summary>
    public static int GapAt(ListBox list, Point pt)
    {
        for (int i = 0; i < list.Items.Count; i++)
            if (Bounds(list, i) is Rect r && pt.Y < r.Top + r.Height / 2) return i;
        return list.Items.Count;
    }

    /// <summary>The y of gap <paramref name="gap"/>: the top of its row, or the bottom of the last row.</summary>
    public static double GapY(ListBox list, int gap)
    {
        if (gap < list.Items.Count && Bounds(list, gap) is Rect r) return r.Top;
        return list.Items.Count > 0 && Bounds(list, list.Items.Count - 1) is Rect last ? last.Bottom : 0;
    }

    private static Rect? Bounds(ListBox list, int index)
    {
        if (list.ItemContainerGenerator.ContainerFromIndex(index) is not FrameworkElement row || !row.IsVisible) return null;
        var top = row.TranslatePoint(new Point(0, 0), list);
        return new Rect(top, new Size(row.ActualWidth, row.ActualHeight));
    }
}
