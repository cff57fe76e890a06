using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;
using StratumWin.Theme;

namespace StratumWin;

/// <summary>The menus built in code: the Analyze and Charts catalogues, Layout, Export As, the
/// card menu's montage and filter items, favorite workflows, the Add popup and the shortcuts.</summary>
public partial class MainWindow
{
    /// <summary>The Analyze menu's reports in menu order, and the Charts menu's families, each a
    /// submenu of its charts.</summary>
    private void AddCatalog(MenuItem analyze, MenuItem charts)
    {
        analyze.Items.Clear();
        foreach (var mode in Analyses.AnalyzeMenu()) analyze.Items.Add(LeafItem(mode));
        charts.Items.Clear();
        foreach (var (family, modes) in Analyses.ChartFamilies)
        {
            var sub = new MenuItem { Header = Loc.T(family), Icon = AnalysisGlyphs.Icon(FamilyGlyphKey(family), 16) };
            foreach (var mode in modes) sub.Items.Add(LeafItem(mode));
            charts.Items.Add(sub);
        }
    }

    /// <summary>The Layout menu: a new montage from each built-in layout and saved template, then a
    /// new text card.</summary>
    private void BuildLayoutMenu()
    {
        LayoutMenu.Items.Clear();
        string aspect = PrefAspect;
        foreach (var choice in MontageLayoutApi.BuiltIns(aspect)) LayoutMenu.Items.Add(NewMontageLayoutItem(choice));
        var templates = MontageTemplateStore.Templates(aspect);
        if (templates.Count > 0)
        {
            LayoutMenu.Items.Add(new Separator());
            foreach (var choice in templates) LayoutMenu.Items.Add(NewMontageLayoutItem(choice));
        }
        LayoutMenu.Items.Add(new Separator());
        var text = new MenuItem { Header = Loc.T("New Text Card") };
        text.Click += AddTextCard_Click;
        LayoutMenu.Items.Add(text);
    }

    /// <summary>File ▸ Export As: the engine's formats for the selected card's kind; a PDF entry
    /// stays greyed while the licence withholds PDF.</summary>
    private void RebuildExportAsMenu()
    {
        ExportAsMenu.Items.Clear();
        var entries = _dataset is not null && SidebarList.SelectedItem is WorkspaceItem item
            ? WindowsParityNative.ExportAsEntries(ExportAsKindFor(item))
            : Array.Empty<WindowsParityNative.ExportAsEntry>();
        bool pdfLocked = LockedFeaturePanel.LockingPdf() is not null;
        foreach (var entry in entries)
        {
            string token = entry.Token;
            var menuItem = new MenuItem { Header = entry.Title, IsEnabled = !(entry.NeedsPdfEntitlement && pdfLocked) };
            menuItem.Click += (_, _) => ExportAs(token);
            ExportAsMenu.Items.Add(menuItem);
        }
        ExportAsMenu.IsEnabled = entries.Count > 0;
    }

    /// <summary>A montage card's menu carries the montage's commands (tabs, layout, letters, the
    /// selected pane's card); the items of an earlier opening are taken out first.</summary>
    private void AddMontageMenuItems(ContextMenu menu, WorkspaceItem item)
    {
        RemoveTagged(menu, MontageMenuTag);
        if (item.Content is not MontagePanel montage) return;
        menu.Items.Add(new Separator { Tag = MontageMenuTag });
        foreach (var element in MontageMenuCommands(montage))
        {
            element.Tag = MontageMenuTag;
            menu.Items.Add(element);
        }
    }

    /// <summary>A modifiable card's menu carries the engine's card-filter commands; the items of an
    /// earlier opening are taken out first.</summary>
    private void AddCardFilterMenuItems(ContextMenu menu, WorkspaceItem item)
    {
        RemoveTagged(menu, CardFilterMenuTag);
        if (_dataset is null || !item.CanModify) return;
        var commands = CardFilterApi.Commands(_dataset.Handle, item.AnalysisId);
        if (commands.Count == 0) return;
        menu.Items.Add(new Separator { Tag = CardFilterMenuTag });
        foreach (var command in commands)
        {
            string id = command.id;
            var menuItem = new MenuItem { Header = command.title, IsEnabled = command.enabled, Tag = CardFilterMenuTag };
            menuItem.Click += (_, _) => RunCardFilterCommand(item, id);
            menu.Items.Add(menuItem);
        }
    }

    private static void RemoveTagged(ContextMenu menu, string tag)
    {
        for (int i = menu.Items.Count - 1; i >= 0; i--)
            if (menu.Items[i] is FrameworkElement element && Equals(element.Tag, tag)) menu.Items.RemoveAt(i);
    }

    /// <summary>Data menu column commands run on the datasheet (its dialogs, its cursor and
    /// selected columns); Filter This Card filters the selected card; Rebuild rebuilds the table.</summary>
    private void RunColumnsFromMenuBar(string tag)
    {
        if (_dataset is null) return;
        if (tag == Controls.DataGridContextMenu.CardFilterTag)
        {
            if (CanFilterSelectedCard && SidebarList.SelectedItem is WorkspaceItem card) RunCardFilterCommand(card, tag);
            return;
        }
        // Rebuild Table rebuilds the current table from its recipe, as the table strip's Rebuild does.
        if (tag == "rebuildTable") { RebuildTable(_dataset.TableKey); return; }
        Datasheet()?.RunColumnsCommand(tag);
    }

    /// <summary>File ▸ Favorite Workflows, rebuilt on open: each favorite runs on this table, with its
    /// number shortcut.</summary>
    private void FavoriteWorkflows_Opened(object sender, RoutedEventArgs e)
    {
        if (!ReferenceEquals(e.OriginalSource, FavoriteWorkflowsMenu)) return;
        FavoriteWorkflowsMenu.Items.Clear();
        var favorites = WorkflowFavoritesMenu.Menu();
        if (favorites.Count == 0)
            FavoriteWorkflowsMenu.Items.Add(new MenuItem { Header = Loc.T("No favorite workflows"), IsEnabled = false });
        foreach (var favorite in favorites)
        {
            string path = favorite.Path;
            var menuItem = new MenuItem
            {
                Header = favorite.Title,
                InputGestureText = favorite.Shortcut is { } n ? "Ctrl+Shift+" + n : "",
                ToolTip = favorite.Exists ? path : WorkflowFavoritesMenu.MissingText(path),
                IsEnabled = _dataset is not null,
            };
            menuItem.Click += (_, _) => RunFavorite(path);
            FavoriteWorkflowsMenu.Items.Add(menuItem);
        }
    }

    /// <summary>The Add button's popup: Ask Stratum, the reports, the chart families with their
    /// charts, and the text card. Built once and reopened.</summary>
    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
        if (_addPopup is null)
        {
            var list = new StackPanel { Margin = new Thickness(0, 4, 0, 6) };
            list.Children.Add(GuideMeRow());
            list.Children.Add(SectionHeaderBlock(Loc.T("Analyses")));
            foreach (var mode in Analyses.AnalyzeMenu()) list.Children.Add(ModeRow(mode, indent: false));
            list.Children.Add(SectionHeaderBlock(Loc.T("Charts")));
            foreach (var (family, modes) in Analyses.ChartFamilies)
            {
                list.Children.Add(GroupHeaderRow(FamilyGlyphKey(family), Loc.T(family)));
                foreach (var mode in modes) list.Children.Add(ModeRow(mode, indent: true));
            }
            list.Children.Add(SectionHeaderBlock(Loc.T("Layout")));
            list.Children.Add(ModeRow(Analyses.TextCard, indent: false));
            _addPopup = new Popup
            {
                PlacementTarget = AddButton,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                Child = new Border
                {
                    Background = SystemColors.WindowBrush,
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    BorderThickness = new Thickness(1),
                    Child = new ScrollViewer
                    {
                        Content = list,
                        MaxHeight = 560,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    },
                },
            };
        }
        _addPopup.IsOpen = !_addPopup.IsOpen;
    }

    /// <summary>The menu shortcuts: Ctrl+O, I, S, Shift+S, E, P, C (outside a text box) and comma; F1;
    /// Ctrl+Shift+1…9 run the favorite workflow with that number.</summary>
    private void OnMenuShortcut(object sender, KeyEventArgs e)
    {
        var mods = Keyboard.Modifiers;
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        var args = new RoutedEventArgs();
        if (mods == (ModifierKeys.Control | ModifierKeys.Shift) && key is >= Key.D1 and <= Key.D9)
        {
            RunFavoriteNumber(key - Key.D0);
            e.Handled = true;
            return;
        }
        if (mods == (ModifierKeys.Control | ModifierKeys.Shift) && key == Key.S)
        {
            SaveAs_Click(this, args);
            e.Handled = true;
            return;
        }
        if (mods == ModifierKeys.None && key == Key.F1)
        {
            StratumHelp_Click(this, args);
            e.Handled = true;
            return;
        }
        if (mods != ModifierKeys.Control) return;
        switch (key)
        {
            case Key.O: Open_Click(this, args); break;
            case Key.I: Import_Click(this, args); break;
            case Key.S: Save_Click(this, args); break;
            case Key.E: Export_Click(this, args); break;
            case Key.P: Print_Click(this, args); break;
            case Key.C when Keyboard.FocusedElement is not TextBoxBase: Copy_Click(this, args); break;
            case Key.OemComma: Preferences_Click(this, args); break;
            default: return;
        }
        e.Handled = true;
    }
}
