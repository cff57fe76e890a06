using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;

namespace StratumWin.Controls;

/// One checkbox per included column of the dataset, scrollable past `height`.
internal sealed class ColumnCheckList : UserControl
{
    private readonly List<CheckBox> _boxes = new();
    private Action? _changed;

    public ColumnCheckList(Dataset ds, Func<int, bool> include,
        IEnumerable<int>? preChecked = null, double height = 160)
    {
        // Checked columns that are not included, or not in the dataset, are ignored because no box
        // is made for them.
        var checkedSet = preChecked is null ? new HashSet<int>() : new HashSet<int>(preChecked);
        var panel = new StackPanel { Margin = new Thickness(6) };
        for (int c = 0; c < ds.ColumnCount; c++)
        {
            if (!include(c)) continue;
            string suffix = ds.ColumnIsIdentifier(c) ? "  " + Loc.T("— identifier") : "";
            var box = new CheckBox { Content = ds.ColumnNames[c] + suffix, Tag = c,
                IsChecked = checkedSet.Contains(c), Margin = new Thickness(2) };
            // _changed is null unless it is set elsewhere, and then a check change notifies no
            // one.
            box.Checked += (_, _) => _changed?.Invoke();
            box.Unchecked += (_, _) => _changed?.Invoke();
            _boxes.Add(box);
            panel.Children.Add(box);
        }
        Content = new Border
        {
            BorderBrush = new SolidColorBrush(Color.FromRgb(209, 209, 214)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Child = new ScrollViewer { Content = panel, MaxHeight = height,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto }
        };
    }

    /// <summary>
    /// Tag holds the column index, so the result follows column order, not check order.
    /// </summary>
    public List<int> Selected => _boxes.Where(b => b.IsChecked == true).Select(b => (int)(b.Tag!)).ToList();
    public bool Any => _boxes.Any(b => b.IsChecked == true);
    public int Count => _boxes.Count;
}
