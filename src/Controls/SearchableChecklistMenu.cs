using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// One picker row: its column labels, how to read a column's current value, and how to
/// commit a choice.
/// </summary>
public sealed record ColumnPickerRowChoice(
    IReadOnlyList<string> Labels,
    Func<string, int?> Value,
    Action<ISet<string>, IReadOnlyDictionary<string, int>> Commit);

/// <summary>
/// A searchable checklist inside a menu.
///
/// Typing narrows the list. Clicking a name flips it on or off and keeps the menu open,
/// so several can be chosen in a row. The footer acts on the whole visible list at once:
/// "Select All" switches every visible name on, "Clear" every one off. The search box
/// takes focus when the menu opens and is emptied when it closes.
/// </summary>
public static class SearchableChecklistMenu
{
    /// <summary>
    /// Builds the menu item; rows maps the search text to the rows to show, and setOn switches the
    /// given names on or off together.
    /// </summary>
    public static MenuItem Build(
        string header,
        Func<string, IReadOnlyList<SearchableChecklist.Row>> rows,
        Action<IReadOnlyList<string>, bool> setOn)
    {
        var item = new MenuItem { Header = header };
        var search = new TextBox
        {
            Margin = new Thickness(0, 0, 0, 6),
            FontSize = StratumTheme.BodySize,
        };
        var list = new PickerList(pixelWidth: 336);
        var selectAll = new Button { Content = Loc.T("Select All"), Padding = new Thickness(8, 3, 8, 3), Margin = new Thickness(0, 0, 8, 0), ToolTip = Loc.T("Select every column the list is currently showing") };
        var clear = new Button { Content = Loc.T("Clear"), Padding = new Thickness(8, 3, 8, 3) };

        // Holds the rows last shown, so the footer buttons act on exactly what the user sees, not
        // on a fresh query.
        IReadOnlyList<SearchableChecklist.Row> visible = System.Array.Empty<SearchableChecklist.Row>();
        void Show()
        {
            visible = rows(search.Text);
            list.SetRows(visible.Cast<object>().ToList(), o =>
            {
                var r = (SearchableChecklist.Row)o;
                var cb = new CheckBox
                {
                    Content = r.Label,
                    IsChecked = r.IsOn,
                    FontSize = StratumTheme.BodySize,
                    Margin = new Thickness(0, 2, 0, 2),
                    ToolTip = r.Label == r.Name ? r.Label : $"{r.Label} — {r.Name}",
                };
                // The state is flipped from the row's IsOn, then the list is rebuilt so every box
                // and both buttons reflect what setOn stored.
                cb.Click += (_, _) => { setOn(new[] { r.Name }, !r.IsOn); Show(); };
                return cb;
            });
            // Each button is disabled when it would change nothing.
            selectAll.IsEnabled = SearchableChecklist.SelectAllNames(visible).Count > 0;
            clear.IsEnabled = SearchableChecklist.ClearNames(visible).Count > 0;
        }

        search.TextChanged += (_, _) => Show();
        selectAll.Click += (_, _) =>
        {
            var names = SearchableChecklist.SelectAllNames(visible);
            // Skips setOn when nothing would change; the list is still rebuilt.
            if (names.Count > 0) setOn(names, true);
            Show();
        };
        clear.Click += (_, _) =>
        {
            var names = SearchableChecklist.ClearNames(visible);
            if (names.Count > 0) setOn(names, false);
            Show();
        };

        var footer = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
        footer.Children.Add(selectAll);
        footer.Children.Add(clear);

        var inner = new StackPanel { MinWidth = 280 };
        inner.Children.Add(search);
        inner.Children.Add(list);
        inner.Children.Add(footer);

        var panel = new MenuItem { Header = inner, StaysOpenOnClick = true };
        item.Items.Add(panel);
        item.SubmenuOpened += (s, e) =>
        {
            // SubmenuOpened bubbles up from nested menu items; only this item's own opening should
            // refresh and focus.
            if (!ReferenceEquals(e.OriginalSource, item)) return;
            Show();
            // Focus is deferred to Input priority because the popup is not yet ready to take
            // keyboard focus while the event runs.
            search.Dispatcher.BeginInvoke(() =>
            {
                search.Focus();
                System.Windows.Input.Keyboard.Focus(search);
            },
                System.Windows.Threading.DispatcherPriority.Input);
        };
        item.SubmenuClosed += (s, e) =>
        {
            // Clearing the text raises TextChanged, so the next opening starts from the full list.
            if (ReferenceEquals(e.OriginalSource, item)) search.Text = "";
        };

        // Fills the list once up front so the buttons have a correct enabled state before the
        // first opening.
        Show();
        return item;
    }
}
