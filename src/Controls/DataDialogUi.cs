using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

internal static partial class DataDialogUi
{
    public static readonly Brush Gray = StratumWin.Theme.StratumTheme.SecondaryText;
    public static readonly Brush Orange = new SolidColorBrush(Color.FromRgb(0xC0, 0x6A, 0x00));

    public static Window Shell(string title, double width)
    {
        var w = new Window { Title = title, Width = width, SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner };
        w.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
        // The base size of 13 is scaled by the interface factor, e.g. 13 × 1.25 gives 16.25.
        w.FontSize = 13 * StratumWin.Theme.StratumTheme.InterfaceScale;
        w.Background = Brushes.White;
        return w;
    }

    public static TextBlock Header(string text) => new()
    {
        Text = Loc.T(text),
        FontSize = 15 * StratumWin.Theme.StratumTheme.InterfaceScale,
        FontWeight = FontWeights.SemiBold,
        Margin = new Thickness(0, 0, 0, 4)
    };

    public static TextBlock Caption(string text)
    {
        var t = StratumTheme.Explanation(text);
        t.Margin = new Thickness(0, 0, 0, 4);
        return t;
    }

    public static TextBlock Readout(string text) => new()
    {
        Text = text,
        FontSize = StratumTheme.SubheadlineSize,
        Foreground = Gray,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 0, 0, 4)
    };

    public static StackPanel Body() => new() { Margin = new Thickness(24) };

    public static StackPanel Buttons(Window w, string primaryLabel, Action primary,
        out Button primaryButton, string? thirdLabel = null, Action? third = null)
    {
        var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 16, 0, 0) };
        if (thirdLabel is not null)
        {
            var b3 = new Button { Content = Loc.T(thirdLabel!), MinWidth = 90, Margin = new Thickness(0, 0, 8, 0),
                Padding = new Thickness(10, 4, 10, 4), HorizontalAlignment = HorizontalAlignment.Left };
            // third is optional even when thirdLabel is given; the button then does nothing.
            b3.Click += (_, _) => third?.Invoke();
            row.Children.Add(b3);
        }
        var cancel = new Button { Content = Loc.T("Cancel"), MinWidth = 92, Margin = new Thickness(0, 0, 8, 0),
            Padding = new Thickness(12, 4, 12, 4), IsCancel = true };
        var ok = new Button { Content = Loc.T(primaryLabel), MinWidth = 92,
            Padding = new Thickness(12, 4, 12, 4), IsDefault = true };
        // The primary action decides whether to close the window; Cancel closes with a false
        // result through IsCancel, and Enter triggers this button through IsDefault.
        ok.Click += (_, _) => primary();
        row.Children.Add(cancel);
        row.Children.Add(ok);
        primaryButton = ok;
        return row;
    }

    /// Choice row over `items`; `onChange` fires with the selected index.
    public static FrameworkElement Segmented(
        string label,
        System.Collections.Generic.IList<string> items,
        int selected,
        Action<int> onChange)
        => Segmented(label,
            items.Select((t, i) => (t, i.ToString(System.Globalization.CultureInfo.InvariantCulture))).ToArray(),
            (selected < 0 ? 0 : Math.Clamp(selected, 0, Math.Max(0, items.Count - 1)))
                .ToString(System.Globalization.CultureInfo.InvariantCulture),
            v => onChange(int.Parse(v, System.Globalization.CultureInfo.InvariantCulture)));

    /// <summary>Choice row over (label, value) pairs, labelled when <paramref name="label"/> is given;
    /// <paramref name="onChange"/> fires with the value of a newly picked segment.</summary>
    public static FrameworkElement Segmented(string label, (string Label, string Value)[] items,
        string selected, Action<string> onChange)
    {
        var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center };
        var buttons = new System.Collections.Generic.List<(Button Button, string Value)>();
        string current = selected;
        void Refresh()
        {
            foreach (var (b, v) in buttons) SegmentedLook.Apply(b, v == current);
        }
        for (int i = 0; i < items.Length; i++)
        {
            var value = items[i].Value;
            var b = new Button
            {
                Content = Loc.T(items[i].Label),
                Padding = new Thickness(12, 3, 12, 3),
                BorderBrush = SegmentedLook.Edge,
                BorderThickness = new Thickness(i == 0 ? 1 : 0, 1, 1, 1),
            };
            b.Click += (_, _) =>
            {
                if (value == current) return;
                current = value;
                Refresh();
                onChange(value);
            };
            buttons.Add((b, value));
            row.Children.Add(b);
        }
        Refresh();
        return (FrameworkElement)WrapLabeled(label, row);
    }

    private static UIElement WrapLabeled(string label, UIElement field)
    {
        // With no label the field is returned unwrapped, without the grid's top margin.
        if (string.IsNullOrEmpty(label)) return field;
        var grid = new Grid { Margin = new Thickness(0, 5, 0, 0) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var l = StratumControlBar.FormLabel(Loc.T(label));
        // Left alignment keeps the field at its own width instead of stretching across the star
        // column.
        if (field is FrameworkElement fw) fw.HorizontalAlignment = HorizontalAlignment.Left;
        Grid.SetColumn(l, 0);
        Grid.SetColumn(field, 1);
        grid.Children.Add(l);
        grid.Children.Add(field);
        return grid;
    }

    /// One-line column popup with type-to-find.
    public static FrameworkElement SingleColumnChip(
        Dataset ds, Func<int, bool> include, int selected,
        Action<int> onChange, string emptyText = "None")
    {
        var included = Enumerable.Range(0, ds.ColumnCount).Where(include).ToList();
        // A selected column outside the included set shows the empty text rather than a hidden
        // column's name.
        int current = included.Contains(selected) ? selected : -1;
        string Label(int c) => c >= 0 && c < ds.ColumnCount ? ds.ColumnNames[c] : Loc.T(emptyText);

        var valueText = new TextBlock { Text = Label(current), FontSize = StratumWin.Theme.StratumTheme.BodySize,
            VerticalAlignment = VerticalAlignment.Center };
        var toggle = new System.Windows.Controls.Primitives.ToggleButton
        {
            Content = valueText, Padding = new Thickness(8, 2, 8, 2),
            MinWidth = 200, VerticalAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Left
        };

        var search = new TextBox { Margin = new Thickness(0, 0, 0, 6) };
        var listPanel = new StackPanel();
        // Assigned below; Rebuild's row handlers only read it after the popup exists.
        System.Windows.Controls.Primitives.Popup popup = null!;
        void Rebuild()
        {
            listPanel.Children.Clear();
            string q = search.Text;
            // hits is indexed in step with included, so the filter must get the names in included
            // order; an empty query shows every row.
            bool[]? hits = q.Length > 0 ? ColumnFilterQuery.Matches(included.Select(c => ds.ColumnNames[c]).ToList(), q) : null;
            for (int i = 0; i < included.Count; i++)
            {
                int c = included[i];
                string name = ds.ColumnNames[c];
                if (hits is not null && !hits[i]) continue;
                // Copy of the loop column captured by the row's click handler, read when the row
                // is clicked.
                int col = c;
                listPanel.Children.Add(ListRow(name, col == current, () =>
                {
                    current = col;
                    valueText.Text = Label(current);
                    // The popup closes before onChange runs, so a handler that rebuilds the dialog
                    // does not act on an open popup.
                    popup.IsOpen = false;
                    onChange(col);
                }));
            }
        }
        search.TextChanged += (_, _) => Rebuild();

        popup = new System.Windows.Controls.Primitives.Popup
        {
            PlacementTarget = toggle,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            StaysOpen = false, AllowsTransparency = true,
            Child = new Border
            {
                Background = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(209, 209, 214)), BorderThickness = new Thickness(1),
                Child = new StackPanel
                {
                    Margin = new Thickness(8), MinWidth = 220,
                    Children =
                    {
                        search,
                        new ScrollViewer
                        {
                            MaxHeight = 280, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                            Content = listPanel
                        }
                    }
                }
            }
        };
        // Sets an inherited font size on the popup content, which is a separate visual tree from
        // the window and does not take the window's FontSize.
        System.Windows.Documents.TextElement.SetFontSize(popup.Child, StratumWin.Theme.StratumTheme.BodySize);

        // A click on the toggle while the popup is open must not immediately reopen it.
        int lastClosed = 0;
        toggle.Checked += (_, _) =>
        {
            // A click on the toggle closes the popup through StaysOpen=false first, then checks
            // the toggle again; within 250 ms of a close that check is undone so the click reads
            // as a close. TickCount wraps, but the subtraction stays correct across the wrap.
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds) { toggle.IsChecked = false; return; }
            // Clearing the search runs Rebuild through TextChanged when the text was not already
            // empty; the explicit Rebuild covers the case where it was empty and shows the current
            // selection mark.
            search.Text = "";
            Rebuild();
            popup.IsOpen = true;
        };
        toggle.Unchecked += (_, _) => popup.IsOpen = false;
        // Closing by any route (outside click, row pick, Escape) unchecks the toggle, so the next
        // click checks it again and can open the popup.
        popup.Closed += (_, _) => { lastClosed = Environment.TickCount; toggle.IsChecked = false; };

        return toggle;
    }

    internal static Button ListRow(string text, bool sel, Action onClick)
        => StratumControlBar.PickRow(text, sel, onClick, null, false);

}
