using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Panels;

namespace StratumWin.Charts;

/// <summary>
/// The card's rows line ("N Rows · …") where the card itself shows it: under a gallery's heading
/// or under a report's heading. Collapsed while the line is empty.
/// </summary>
public sealed class CardRowsLineLabel : TextBlock
{
    /// <summary>Where the line sits.</summary>
    public enum Place { Gallery, Report }

    private TextBlock? _heading;
    private Thickness _headingMargin;

    public CardRowsLineLabel(Place place, double fontSize)
    {
        FontSize = fontSize;
        Foreground = new SolidColorBrush(Color.FromRgb(128, 128, 128));
        TextWrapping = TextWrapping.Wrap;
        Visibility = Visibility.Collapsed;
        if (place == Place.Gallery)
        {
            HorizontalAlignment = HorizontalAlignment.Center;
            TextAlignment = TextAlignment.Center;
            Margin = new Thickness(16, 0, 16, 4);
        }
        Loaded += (_, _) => Refresh();
    }

    /// <summary>The panel whose rows line this shows; without one, the nearest panel above it.</summary>
    public AnalysisPanel? Panel { get; set; }

    /// <summary>
    /// A line for directly under a report heading: it takes over the heading's gap below, which
    /// <paramref name="belowGap"/> gives, while it shows.
    /// </summary>
    public static CardRowsLineLabel UnderReportHeading(TextBlock? heading, double fontSize, double belowGap)
    {
        var line = new CardRowsLineLabel(Place.Report, fontSize)
        {
            Margin = new Thickness(heading?.Margin.Left ?? 0, 0, heading?.Margin.Right ?? 0, belowGap),
            HorizontalAlignment = heading?.HorizontalAlignment ?? HorizontalAlignment.Left,
            TextAlignment = heading?.TextAlignment ?? TextAlignment.Left,
        };
        line._heading = heading;
        if (heading is not null) line._headingMargin = heading.Margin;
        return line;
    }

    /// <summary>Reads the line again from the panel and shows it, or collapses when it is empty.</summary>
    public void Refresh()
    {
        var panel = Panel ?? HostPanel();
        var text = panel?.RowsLineText ?? "";
        Text = text;
        Visibility = text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        if (_heading is not null)
            _heading.Margin = text.Length > 0
                ? new Thickness(_headingMargin.Left, _headingMargin.Top, _headingMargin.Right, 2)
                : _headingMargin;
    }

    private AnalysisPanel? HostPanel()
    {
        for (DependencyObject? node = this; node != null;
             node = LogicalTreeHelper.GetParent(node) ?? (node is Visual v ? VisualTreeHelper.GetParent(v) : null))
            if (node is AnalysisPanel p) return p;
        return null;
    }

    /// <summary>Refreshes every rows line inside <paramref name="content"/>.</summary>
    public static void RefreshWithin(object? content)
    {
        foreach (var line in Within<CardRowsLineLabel>(content)) line.Refresh();
    }

    /// <summary>Whether <paramref name="content"/> already shows the rows line: a line of its own
    /// that shows, or a chart that drew one.</summary>
    public static bool SaidWithin(object? content) =>
        Within<CardRowsLineLabel>(content).Any(l => l.Visibility == Visibility.Visible && l.Text.Length > 0)
        || Within<DisplayListChartView>(content).Any(c => c.RowsLineRect.HasValue);

    /// <summary>The elements of type <typeparamref name="T"/> in the logical and visual trees under
    /// <paramref name="content"/>.</summary>
    private static List<T> Within<T>(object? content) where T : DependencyObject
    {
        var found = new List<T>();
        if (content is not DependencyObject root) return found;
        var seen = new HashSet<DependencyObject>();
        var todo = new Stack<DependencyObject>();
        todo.Push(root);
        while (todo.Count > 0)
        {
            var node = todo.Pop();
            if (!seen.Add(node)) continue;
            if (node is T t) found.Add(t);
            foreach (var child in LogicalTreeHelper.GetChildren(node))
                if (child is DependencyObject d) todo.Push(d);
            if (node is Visual or System.Windows.Media.Media3D.Visual3D)
                for (int i = 0, n = VisualTreeHelper.GetChildrenCount(node); i < n; i++)
                    todo.Push(VisualTreeHelper.GetChild(node, i));
        }
        return found;
    }
}
