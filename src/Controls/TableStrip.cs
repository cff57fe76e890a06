using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// The strip of a workbook's table tabs above the cards. Hidden while the workbook holds one
/// table. A tab's menu renames (in place), moves, rebuilds, describes, moves out to a new window
/// or deletes its table; every command is reported as an event for the window to carry out.
/// </summary>
public sealed class TableStrip : UserControl
{
    private readonly WrapPanel _tabs = new() { Orientation = Orientation.Horizontal };

    public event Action<string>? TabChosen;
    public event Action<string, string>? RenameCommitted;
    public event Action<string, int>? MoveRequested;
    public event Action<string>? RebuildRequested;
    public event Action<string, FrameworkElement>? AboutRequested;
    public event Action<string>? MoveToNewWindowRequested;
    public event Action<string>? DeleteRequested;

    public TableStrip()
    {
        Content = _tabs;
        Visibility = Visibility.Collapsed;
    }

    /// <summary>Shows the workbook's tabs, the current one checked; collapses with one table or none.</summary>
    public void Show(DocumentTabs tabs)
    {
        _tabs.Children.Clear();
        Visibility = tabs.ShowsStrip ? Visibility.Visible : Visibility.Collapsed;
        if (!tabs.ShowsStrip) return;
        for (int i = 0; i < tabs.Tables.Count; i++)
            _tabs.Children.Add(Tab(tabs.Tables[i], i, tabs));
    }

    private FrameworkElement Tab(DocumentTab tab, int index, DocumentTabs tabs)
    {
        bool current = string.Equals(tab.Key, tabs.Current, StringComparison.OrdinalIgnoreCase);
        var button = new ToggleButton
        {
            Content = tab.Name,
            IsChecked = current,
            Padding = new Thickness(10, 3, 10, 3),
            Margin = new Thickness(2, 2, 0, 2),
            FontSize = StratumTheme.BodySize,
        };
        // A click chooses the tab; the check state follows the window's next Show.
        button.Click += (_, _) =>
        {
            button.IsChecked = current;
            if (!current) TabChosen?.Invoke(tab.Key);
        };
        button.MouseDoubleClick += (_, _) => BeginRename(button, tab);

        var menu = new ContextMenu();
        menu.Items.Add(Item(Loc.T("Rename…"), true, () => BeginRename(button, tab)));
        menu.Items.Add(Item(Loc.T("Move Left"), index > 0, () => MoveRequested?.Invoke(tab.Key, index - 1)));
        menu.Items.Add(Item(Loc.T("Move Right"), index < tabs.Tables.Count - 1, () => MoveRequested?.Invoke(tab.Key, index + 1)));
        menu.Items.Add(new Separator());
        var rebuild = Item(Loc.T("Rebuild"), tab.HasRecipe && string.IsNullOrEmpty(tab.RebuildRefusal),
            () => RebuildRequested?.Invoke(tab.Key));
        // A refused rebuild says why on its greyed item.
        if (!string.IsNullOrEmpty(tab.RebuildRefusal))
        {
            rebuild.ToolTip = tab.RebuildRefusal;
            ToolTipService.SetShowOnDisabled(rebuild, true);
        }
        if (tab.HasRecipe) menu.Items.Add(rebuild);
        menu.Items.Add(Item(Loc.T("About This Table…"), true, () => AboutRequested?.Invoke(tab.Key, button)));
        menu.Items.Add(Item(Loc.T("Move to New Window"), true, () => MoveToNewWindowRequested?.Invoke(tab.Key)));
        menu.Items.Add(new Separator());
        menu.Items.Add(Item(Loc.T("Delete Table…"), tabs.Tables.Count > 1, () => DeleteRequested?.Invoke(tab.Key)));
        button.ContextMenu = menu;
        return button;
    }

    private static MenuItem Item(string header, bool enabled, Action click)
    {
        var item = new MenuItem { Header = header, IsEnabled = enabled };
        item.Click += (_, _) => click();
        return item;
    }

    /// <summary>Swaps the tab's label for a field: Enter commits a changed name, Escape or leaving
    /// the field keeps the old one.</summary>
    private void BeginRename(ToggleButton button, DocumentTab tab)
    {
        var field = new TextBox { Text = tab.Name, MinWidth = 80, FontSize = StratumTheme.BodySize };
        bool done = false;
        void Finish(bool commit)
        {
            if (done) return;
            done = true;
            button.Content = tab.Name;
            string name = field.Text.Trim();
            if (commit && name.Length > 0 && name != tab.Name) RenameCommitted?.Invoke(tab.Key, name);
        }
        field.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) { Finish(true); e.Handled = true; }
            else if (e.Key == Key.Escape) { Finish(false); e.Handled = true; }
        };
        field.LostKeyboardFocus += (_, _) => Finish(false);
        button.Content = field;
        field.Loaded += (_, _) => { field.Focus(); field.SelectAll(); };
    }

    /// <summary>A popup under <paramref name="anchor"/> naming the table and listing what the
    /// engine says about it; it closes when it loses the pointer's attention.</summary>
    public static void ShowAbout(FrameworkElement anchor, string name, IReadOnlyList<string> about)
    {
        var body = new StackPanel { Margin = new Thickness(12) };
        body.Children.Add(new TextBlock { Text = name, FontWeight = FontWeights.SemiBold, FontSize = StratumTheme.BodySize });
        foreach (string line in about)
            body.Children.Add(new TextBlock
            {
                Text = line,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 360,
                Margin = new Thickness(0, 4, 0, 0),
                FontSize = StratumTheme.CalloutSize,
            });
        var popup = new OwnedPopup
        {
            PlacementTarget = anchor,
            Placement = PlacementMode.Bottom,
            StaysOpen = false,
            Child = new Border
            {
                Background = SystemColors.WindowBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                Child = body,
            },
        };
        popup.IsOpen = true;
    }
}
