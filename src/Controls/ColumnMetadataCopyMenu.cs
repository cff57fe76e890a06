/*
 * Builds a "Copy From…" button whose drop-down lists every column except `excluding` for which
 * `hasSetting` is true, each entry shown by its label. Picking an entry passes that column's index
 * to `onPick`, and applying the copy is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>One "copy it from another column" menu, shared by the metadata dialogs. Returns null when
/// no other column has a setting to copy.</summary>
internal static class ColumnMetadataCopyMenu
{
    public static FrameworkElement? Make(Dataset ds, int excluding, Func<int, bool> hasSetting, Action<int> onPick)
    {
        var others = new List<int>();
        for (var c = 0; c < ds.ColumnCount; c++) if (c != excluding && hasSetting(c)) others.Add(c);
        if (others.Count == 0) return null;

        var btn = new Button
        {
            Content = Loc.T("Copy From…"),
            Padding = new Thickness(8, 2, 8, 2),
            Margin = new Thickness(8, 6, 0, 0),
        };
        var menu = new ContextMenu();
        foreach (var c in others)
        {
            var col = c;
            var mi = new MenuItem { Header = ds.ColumnLabelFor(ds.ColumnNames[col]) };
            mi.Click += (_, _) => onPick(col);
            menu.Items.Add(mi);
        }
        // The menu is filled once, when Make runs, so a column that gains or loses a setting
        // afterwards is not reflected until Make is called again.
        btn.Click += (_, _) => { menu.PlacementTarget = btn; menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom; menu.IsOpen = true; };
        return btn;
    }
}
