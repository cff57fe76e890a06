using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>
/// The shared right-click menu for grids: one ordered table
/// (<see cref="EngineConstants.DataMenu"/>) feeds the menu sections, plus an
/// optional selected-column row-style section and the enabled-state sync.
/// </summary>
internal static partial class DataGridContextMenu
{
    /// <summary>
    /// The Rows submenu's parent tag. <see cref="Sync"/> handles it apart from
    /// the data map: its children are synced from the rows map.
    /// </summary>
    public const string RowsTag = "rows";

    /// <summary>The section tag: separator + catalog items the shell owns as a whole.</summary>
    public const string ColumnSectionTag = "columnRowStyles";

    /// <summary>The engine tag of the Rename column command.</summary>
    public const string RenameTag = "renameColumn";

    /// <summary>The tag of the Edit Formula command.</summary>
    public const string EditFormulaTag = "editFormula";

    /// <summary>The tag of the Filter This Card command.</summary>
    public const string CardFilterTag = "filterThisCard";

    /// <param name="onAction">A data-column command tag from <see cref="EngineConstants.DataMenu"/>.</param>
    /// <param name="onRows">A row mode-list command tag.</param>
    /// <param name="columnMenu">Append the selected-column row-style section.</param>
    public static ContextMenu Build(Action<string> onAction, Action<string> onRows, bool columnMenu = false)
    {
        var menu = new ContextMenu();
        Populate(menu.Items, onAction, onRows);
        if (columnMenu) AddColumnSection(menu.Items, onAction);
        return menu;
    }

    /// <summary>Whether the catalog tag is present and enabled in the
    /// column's row-style menu.</summary>
    public static bool IsColumnSectionItemEnabled(Dataset ds, int col, string tag)
    {
        // An out-of-range column reports false instead of querying the row-style menu.
        if (col < 0 || col >= ds.ColumnCount) return false;
        var m = RowStyleApi.ColumnRowStyleMenu(ds, col);
        return m != null && m.Items.Any(i => i.Tag == tag && i.Enabled);
    }

    /// <summary>Whether <paramref name="tag"/> belongs to the shell-owned
    /// column section.</summary>
    public static bool IsColumnSectionItem(string tag) =>
        ColumnRowStyleApi.Catalog.Items.Any(i => i.Tag == tag);

    /// <summary>
    /// Separator + catalog items, inserted at the catalog's section separator
    /// (or at the end when there is none). All start collapsed.
    /// </summary>
    private static void AddColumnSection(ItemCollection items, Action<string> onAction)
    {
        var catalog = ColumnRowStyleApi.Catalog;
        int insert = items.Count;
        int separators = 0;
        for (int i = 0; i < items.Count; i++)
        {
            // SectionIndex counts separators from one: the section goes in just before the
            // SectionIndex-th separator. With a SectionIndex of 2 and separators at items 3 and 7,
            // the section is inserted at 7. A value no separator reaches leaves the section at the
            // end.
            if (items[i] is Separator && ++separators == catalog.SectionIndex)
            {
                insert = i;
                break;
            }
        }
        var section = new List<object>
        {
            new Separator { Tag = ColumnSectionTag, Visibility = Visibility.Collapsed }
        };
        foreach (var dto in catalog.Items)
        {
            var mi = new MenuItem
            {
                Header = dto.Title,
                Tag = dto.Tag,
                Visibility = Visibility.Collapsed, // evaluated per column (SyncColumnSection)
            };
            // Copy the tag into a local so each click handler captures its own entry's tag.
            string tag = dto.Tag;
            mi.Click += (_, _) => onAction(tag);
            section.Add(mi);
        }
        // The post-increment keeps the separator first and the catalog items in catalog order.
        foreach (var item in section) items.Insert(insert++, item);
    }

    /// <summary>
    /// Shows, enables and checks the column section for the clicked column.
    /// <paramref name="col"/> &lt; 0 (clicked canvas) hides the section.
    /// </summary>
    public static void SyncColumnSection(ItemsControl menu, Dataset ds, int col)
    {
        // A negative column or a null row-style menu collapses the whole section: every catalog
        // item then finds no dto and is hidden, unchecked and disabled.
        var m = col >= 0 ? RowStyleApi.ColumnRowStyleMenu(ds, col) : null;
        foreach (var obj in menu.Items)
        {
            switch (obj)
            {
                case Separator { Tag: string t } sep when t == ColumnSectionTag:
                    sep.Visibility = m == null ? Visibility.Collapsed : Visibility.Visible;
                    break;
                // Catalog items are matched by tag, so this also finds them when the section was
                // inserted in the middle of the menu.
                case MenuItem { Tag: string tag } mi when IsColumnSectionItem(tag):
                    var dto = m?.Items.FirstOrDefault(i => i.Tag == tag);
                    mi.Visibility = dto == null ? Visibility.Collapsed : Visibility.Visible;
                    mi.IsEnabled = dto?.Enabled == true;
                    mi.IsChecked = dto?.On == true;
                    break;
            }
        }
    }

    public static void Populate(ItemCollection items, Action<string> onAction, Action<string> onRows, bool cardFilter = false)
    {
        // Clearing first lets this be called again on an existing menu without duplicating the
        // sections.
        items.Clear();
        AddSections(items, EngineConstants.DataMenu, onAction, onRows, cardFilter);
    }

    /// <summary>
    /// The sections in order, a separator between each two; an entry with a submenu becomes a
    /// parent item whose own sections follow, and the Rows submenu's commands go to
    /// <paramref name="onRows"/>. The Filter This Card entry is kept only for a card's menu.
    /// </summary>
    private static void AddSections(ItemCollection items, IReadOnlyList<List<DataMenuEntry>> sections,
        Action<string> onAction, Action<string> onRows, bool cardFilter)
    {
        foreach (var section in sections)
        {
            var entries = section.Where(e => cardFilter || e.Tag != CardFilterTag).ToList();
            if (entries.Count == 0) continue;
            if (items.Count > 0) items.Add(new Separator());
            foreach (var e in entries)
            {
                if (e.Submenu is { } sub)
                {
                    var parent = new MenuItem { Header = e.Title, Tag = e.Tag, DataContext = e };
                    AddSections(parent.Items, sub, e.Tag == RowsTag ? onRows : onAction, onRows, cardFilter);
                    items.Add(parent);
                }
                else items.Add(Item(e, onAction));
            }
        }
    }

    private static MenuItem Item(DataMenuEntry e, Action<string> onAction)
    {
        // A shortcut letter is shown as a Ctrl+Alt chord; otherwise the entry's own gesture text
        // is shown, or nothing.
        var mi = new MenuItem { Header = e.Title, Tag = e.Tag, DataContext = e, IsCheckable = e.Toggle,
            InputGestureText = e.Shortcut is { Length: > 0 } s ? "Ctrl+Alt+" + s : e.Gesture ?? "" };
        // The icon is set only when a glyph image exists for the entry.
        if (RowStyleGlyphs.For(e.Glyph, e.Swatch, 14) is { } icon) mi.Icon = new Image { Source = icon, Width = 14, Height = 14 };
        string tag = e.Tag;
        mi.Click += (_, _) => onAction(tag);
        return mi;
    }

    /// <summary>
    /// Tag → enabled map; the Rows submenu takes the rows map. Entries with an
    /// On title swap their header by <paramref name="frozenIdentifiers"/>.
    /// </summary>
    public static void Sync(ItemsControl menu, IReadOnlyDictionary<string, bool> data, IReadOnlyDictionary<string, bool> rows, bool hasGrid, bool frozenIdentifiers, bool showFilteredRows,
        IReadOnlyDictionary<string, string>? styleStates = null)
    {
        foreach (var obj in menu.Items)
            if (obj is MenuItem mi && mi.Tag is string tag)
            {
                if (tag == RowsTag)
                {
                    // The Rows submenu stays usable without a grid only if at least one rows
                    // command is enabled.
                    mi.IsEnabled = hasGrid || rows.Values.Any(v => v);
                    SyncRows(mi, rows, showFilteredRows, styleStates);
                    continue;
                }
                // Tags missing from the data map keep their previous enabled state.
                if (data.TryGetValue(tag, out bool e)) mi.IsEnabled = e;
                // Entries with an OnTitle must always be reset to Title when identifiers are not
                // frozen; otherwise a header swapped earlier would stick.
                if (mi.DataContext is DataMenuEntry entry && entry.OnTitle is { } on) mi.Header = frozenIdentifiers ? on : entry.Title;
                // Checkable commands show checked when filtered rows are hidden, the inverse of
                // showFilteredRows.
                if (mi.IsCheckable) mi.IsChecked = !showFilteredRows;
            }
    }

    /// <summary>
    /// Recursive walk: enable follows the rows map, checkable items follow
    /// <paramref name="showFilteredRows"/>, and style items get the state icon
    /// from <paramref name="styleStates"/>. Items whose tag is not in the map
    /// keep their last state.
    /// </summary>
    private static void SyncRows(MenuItem parent, IReadOnlyDictionary<string, bool> rows, bool showFilteredRows, IReadOnlyDictionary<string, string>? styleStates)
    {
        foreach (var obj in parent.Items)
            if (obj is MenuItem mi && mi.Tag is string tag)
            {
                if (rows.TryGetValue(tag, out bool e)) mi.IsEnabled = e;
                if (mi.IsCheckable) mi.IsChecked = !showFilteredRows;
                // The base glyph is rebuilt on each sync so the state icon is always drawn over
                // the entry's own glyph and never over a previous state icon. Style tags missing
                // from styleStates pass a null state.
                if (styleStates != null && mi.DataContext is DataMenuEntry entry && IsStyleItem(tag))
                    mi.Icon = RowStyleGlyphs.StateIcon(styleStates.TryGetValue(tag, out var state) ? state : null, RowStyleGlyphs.For(entry.Glyph, entry.Swatch, 14));
                // Recursion covers nested submenus at any depth; the Rows parent itself is handled
                // by Sync.
                if (mi.Items.Count > 0) SyncRows(mi, rows, showFilteredRows, styleStates);
            }
    }

    /// <summary>Whether the tag is a per-row color or marker style item.</summary>
    public static bool IsStyleItem(string tag) =>
        tag.StartsWith("rowColor", StringComparison.Ordinal) || tag.StartsWith("rowMarker", StringComparison.Ordinal);

    /// <summary>
    /// The navigator column menu: the shared data menu filtered to the
    /// navigator commands and the column section, followed by the move and
    /// delete items.
    /// </summary>
    public static void PopulateNavigator(ContextMenu menu, Action<string> onAction, NavigatorRowExtras extras, int columnCount)
    {
        menu.Items.Clear();
        var hideCmds = EngineConstants.NavigatorRowMenuCommands();
        // The rows callback is a no-op because only navigator commands and column-section items
        // are kept; the Rows submenu is dropped by the filter below.
        var colMenu = Build(onAction, _ => { }, columnMenu: true);
        // Adds a separator only after a non-separator item, so skipped commands never leave
        // doubled or leading separators.
        void Separator() { if (menu.Items.Count > 0 && menu.Items[menu.Items.Count - 1] is not System.Windows.Controls.Separator) menu.Items.Add(new Separator()); }
        var section = new List<object>();
        // Snapshot the built items and clear the source menu first: a WPF element can have only
        // one logical parent, so adding them to this menu while colMenu still holds them would
        // throw.
        foreach (object obj in colMenu.Items) section.Add(obj);
        colMenu.Items.Clear();
        foreach (object obj in section)
        {
            if (obj is System.Windows.Controls.Separator) { Separator(); continue; }
            if (obj is not MenuItem mi || mi.Tag is not string tag) continue;
            if (hideCmds.Contains(tag) || IsColumnSectionItem(tag))
            {
                menu.Items.Add(mi);
                // Add Column Identifier always follows Add Column directly.
                if (tag == "addColumn") menu.Items.Add(Plain(Loc.T("Add Column Identifier…"), extras.AddIdentifier));
            }
        }
        Separator();
        int n = extras.TargetCount;
        if (n > 1)
        {
            menu.Items.Add(Plain(Loc.T("Move {0} Columns to Beginning", n), extras.MoveToStart));
            menu.Items.Add(Plain(Loc.T("Move {0} Columns to End", n), extras.MoveToEnd));
            Separator();
            // Delete disables when the multi-select covers ALL columns: the
            // file always keeps at least one.
            var delMulti = Plain(Loc.T("Delete {0} Columns…", n), extras.Delete);
            // Deleting is allowed only while at least one column would remain. With 5 columns and
            // 5 selected, it is disabled; with 4 selected, it is enabled.
            delMulti.IsEnabled = columnCount > n;
            menu.Items.Add(delMulti);
        }
        else
        {
            menu.Items.Add(Plain(Loc.T("Move to Beginning"), extras.MoveToStart));
            menu.Items.Add(Plain(Loc.T("Move to End"), extras.MoveToEnd));
            Separator();
            var delSingle = Plain(Loc.T("Delete Column…"), extras.Delete);
            // Single delete is disabled when the file has only one column.
            delSingle.IsEnabled = columnCount > 1;
            menu.Items.Add(delSingle);
        }
    }

    private static MenuItem Plain(string header, Action run)
    {
        var mi = new MenuItem { Header = header };
        mi.Click += (_, _) => run();
        return mi;
    }
}

/// <summary>
/// The navigator column menu's extras:
/// <list type="bullet">
///   <item>TargetCount — the number of targeted columns; above one the
///   plural Move/Delete forms are used.</item>
///   <item>AddIdentifier / MoveToStart / MoveToEnd / Delete — the actions
///   behind the corresponding menu items.</item>
/// </list>
/// </summary>
internal sealed record NavigatorRowExtras(int TargetCount, Action AddIdentifier, Action MoveToStart, Action MoveToEnd, Action Delete);
