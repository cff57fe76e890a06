using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>
/// The datasheet card, where a table is seen and edited: its rows in a grid (one proxy per shown row,
/// cells read from the dataset and written back through it) or, on the Columns tab, the Navigator of
/// its columns. Row marks, row styles and the row selection are the dataset's; the card shows them and
/// reports every change to its host.
/// </summary>
public sealed partial class DatasheetView : UserControl
{
    private Dataset? _ds;
    private readonly DataGrid _grid;
    private readonly NavigatorPanel _navigator;
    private readonly Grid _body;
    private readonly FrameworkElement _tabs;
    private readonly ContextMenu _menu;
    private readonly Dictionary<DataGridColumn, int> _columnOf = new();
    private readonly Dictionary<string, double> _widths = new();
    private double? _measuredSize;
    private string? _measuredFamily;
    private long _columnsKey;
    private long _rowCount;
    private long _clickedRow = -1;
    private bool _navigatorShown;
    private bool _navigatorStale;
    private bool _frozen;
    private bool _showFilteredRows = true;

    /// <summary>A cell edit, a data command or a dialog changed the data.</summary>
    public event Action? DataChanged;
    /// <summary>Something was stored that may or may not leave the table unsaved (column widths).</summary>
    public event Action? UnsavedStateMayHaveChanged;
    /// <summary>A row command changed the row marks.</summary>
    public event Action? RowMarksChanged;
    /// <summary>A row command sorted the rows.</summary>
    public event Action? SortChangedByCommand;
    /// <summary>A row or column command changed the row styles.</summary>
    public event Action? RowStylesChanged;
    /// <summary>A row-header click or a row command changed the row selection.</summary>
    public event Action? RowSelectionChanged;
    /// <summary>The user asked for the filter of the rows.</summary>
    public event Action? FilterRequested;
    /// <summary>A follow-up an Ask plan ran after a column command made what it waited for.</summary>
    public event Action<AskFollowUpMade>? FollowUpReported;

    public DatasheetView()
    {
        _grid = new DataGrid
        {
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserSortColumns = false,
            CanUserReorderColumns = false,
            CanUserResizeColumns = true,
            SelectionUnit = DataGridSelectionUnit.Cell,
            SelectionMode = DataGridSelectionMode.Extended,
            ClipboardCopyMode = DataGridClipboardCopyMode.ExcludeHeader,
            HeadersVisibility = DataGridHeadersVisibility.All,
            GridLinesVisibility = DataGridGridLinesVisibility.All,
            HorizontalGridLinesBrush = new SolidColorBrush(StratumWin.Theme.StratumTheme.Separator),
            VerticalGridLinesBrush = new SolidColorBrush(StratumWin.Theme.StratumTheme.Separator),
            EnableRowVirtualization = true,
            EnableColumnVirtualization = true,
            RowHeaderWidth = 56,
            Background = Brushes.White,
        };
        VirtualizingPanel.SetIsVirtualizing(_grid, true);
        VirtualizingPanel.SetVirtualizationMode(_grid, VirtualizationMode.Recycling);
        _grid.LoadingRow += (_, e) => e.Row.Header = e.Row.Item is RowProxy p ? RowHeader(p) : "";
        _grid.PreparingCellForEdit += OnPreparingCellForEdit;
        _grid.CellEditEnding += OnCellEditEnding;
        _grid.PreviewMouseLeftButtonDown += OnPreviewMouseDown;
        _grid.ContextMenuOpening += OnContextMenuOpening;
        _menu = DataGridContextMenu.Build(RunColumnsCommand, tag => RunRowsCommand(tag, _clickedRow), columnMenu: true);
        _grid.ContextMenu = _menu;

        _navigator = new NavigatorPanel { Visibility = Visibility.Collapsed };
        _navigator.ColumnsRefreshRequested += OnNavigatorColumnsChanged;
        _navigator.ColumnWidthsChanged += () => UnsavedStateMayHaveChanged?.Invoke();
        _navigator.RunDataAction = (tag, col, targets) => RunColumnsCommand(tag, col, targets);

        _tabs = DataDialogUi.Segmented("", new[] { ("Data", "data"), ("Columns", "columns") }, "data", v => ShowNavigator(v == "columns"));
        _tabs.Margin = new Thickness(8, 6, 8, 6);
        _tabs.HorizontalAlignment = HorizontalAlignment.Left;
        _body = new Grid();
        _body.Children.Add(_grid);
        _body.Children.Add(_navigator);
        var root = new DockPanel { Background = Brushes.White };
        DockPanel.SetDock(_tabs, Dock.Top);
        root.Children.Add(_tabs);
        root.Children.Add(_body);
        Content = root;
    }

    /// <summary>Shows <paramref name="ds"/>: its columns, its rows and its Navigator.</summary>
    public void Load(Dataset ds)
    {
        _ds = ds;
        BuildColumns();
        ResetRows();
        if (_navigatorShown) _navigator.Load(ds);
        else _navigatorStale = true;
    }

    /// <summary>Reads the dataset again after a change: new columns rebuild the grid's columns, a new
    /// row count or <paramref name="rows"/> (the row order or filter may have changed) its rows,
    /// otherwise the shown rows re-read their cells.</summary>
    public void Refresh(bool rows = false) => Reread(false, rows);

    /// <summary>As <see cref="Refresh"/>; <paramref name="columns"/> rebuilds the grid's columns even
    /// when the column set kept its identity (a type, label or identifier changed).</summary>
    private void Reread(bool columns, bool rows = false)
    {
        if (_ds == null) return;
        // The dataset's row count and column lists are read again, since they are cached.
        _ds.RefreshColumns();
        if (columns || _ds.ColumnsHashKey != _columnsKey) BuildColumns();
        if (rows || _ds.RowCount != _rowCount) ResetRows();
        else foreach (var p in RealizedRows()) { p.NotifyChanged(); p.NotifyMarkChanged(); p.NotifyStyleChanged(); }
        if (_navigatorShown) _navigator.Refresh();
        else _navigatorStale = true;
    }

    /// <summary>Commits a cell still being edited; false when the dataset refused its value.</summary>
    public bool CommitPendingEdit()
        => _grid.CommitEdit(DataGridEditingUnit.Cell, true) && _grid.CommitEdit(DataGridEditingUnit.Row, true);

    /// <summary>Copies the selected cells, tab-separated, to the clipboard.</summary>
    public void CopySelection()
    {
        if (_grid.SelectedCells.Count == 0) return;
        ApplicationCommands.Copy.Execute(null, _grid);
    }

    /// <summary>Undoes the dataset's last change and shows the result.</summary>
    public void Undo()
    {
        if (_ds?.Undo() == true) AfterReplay();
    }

    /// <summary>Redoes the dataset's last undone change and shows the result.</summary>
    public void Redo()
    {
        if (_ds?.Redo() == true) AfterReplay();
    }

    private void AfterReplay()
    {
        Reread(true, rows: true);
        DataChanged?.Invoke();
    }

    /// <summary>The dataset row of the grid's current cell; -1 when there is none.</summary>
    public long CursorAbsoluteRow => _grid.CurrentCell.Item is RowProxy p ? p.AbsoluteRow : -1;

    /// <summary>The column of the grid's current cell; -1 when there is none.</summary>
    private int CursorColumn => _grid.CurrentCell.Column is { } c && _columnOf.TryGetValue(c, out var i) ? i : -1;

    /// <summary>The name of the current cell's column, or null.</summary>
    public string? CursorColumnNameOrNull => _ds != null && CursorColumn is var c && c >= 0 && c < _ds.ColumnCount ? _ds.ColumnNames[c] : null;

    /// <summary>Whether the identifier columns are frozen at the left, ahead of the others.</summary>
    public bool IsFrozen => _frozen;

    /// <summary>Whether rows the filter leaves out are shown (greyed) rather than hidden.</summary>
    public bool ShowFilteredRows => _showFilteredRows;

    /// <summary>Shows the grid and scrolls dataset row <paramref name="datasetRow"/> (and the column
    /// <paramref name="columnName"/>, when given) into view, making it the current cell;
    /// <paramref name="select"/> also selects that cell.</summary>
    public void RevealRow(int datasetRow, string? columnName, bool select)
    {
        if (_ds == null) return;
        ShowDataGrid();
        long display = _ds.GridDisplayRow(datasetRow);
        if (display < 0 || display >= _rowCount) return;
        var item = new RowProxy(_ds, (int)display);
        int col = columnName == null ? -1 : IndexOfColumn(columnName);
        var column = _columnOf.FirstOrDefault(kv => kv.Value == col).Key
                     ?? _grid.Columns.OrderBy(c => c.DisplayIndex).FirstOrDefault();
        _grid.UpdateLayout();
        _grid.ScrollIntoView(item);
        if (column == null) return;
        RevealColumn(column);
        var cell = new DataGridCellInfo(item, column);
        _grid.CurrentCell = cell;
        if (select)
        {
            _grid.SelectedCells.Clear();
            _grid.SelectedCells.Add(cell);
        }
        _grid.Focus();
    }

    /// <summary>Brings the grid's column into the horizontal view, moving as little as possible.</summary>
    private void RevealColumn(DataGridColumn column)
    {
        if (column.DisplayIndex < _grid.FrozenColumnCount || FindScroller(_grid) is not { } sv) return;
        var ordered = _grid.Columns.OrderBy(c => c.DisplayIndex).ToList();
        double frozen = ordered.Take(_grid.FrozenColumnCount).Sum(c => c.ActualWidth);
        double left = ordered.TakeWhile(c => c != column).Skip(_grid.FrozenColumnCount).Sum(c => c.ActualWidth);
        double viewport = sv.ViewportWidth - _grid.RowHeaderActualWidth - frozen;
        sv.ScrollToHorizontalOffset(ColumnScrollGeometry.HorizontalOffsetFor(left, column.ActualWidth, viewport, sv.HorizontalOffset));
    }

    private static ScrollViewer? FindScroller(DependencyObject d)
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
        {
            var child = VisualTreeHelper.GetChild(d, i);
            if (child is ScrollViewer sv) return sv;
            if (FindScroller(child) is { } found) return found;
        }
        return null;
    }

    /// <summary>Switches to the grid of rows.</summary>
    public void ShowDataGrid()
    {
        if (!_navigatorShown) return;
        // Pressing the Data segment both marks it chosen and switches the view.
        if (_tabs is Panel p && p.Children.Count > 0 && p.Children[0] is Button data) data.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        else ShowNavigator(false);
    }

    private void ShowNavigator(bool on)
    {
        _navigatorShown = on;
        _grid.Visibility = on ? Visibility.Collapsed : Visibility.Visible;
        _navigator.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        if (on && _navigatorStale && _ds != null)
        {
            _navigatorStale = false;
            _navigator.Load(_ds);
        }
    }

    /// <summary>The shown rows read their marks again.</summary>
    public void RefreshRowMarks()
    {
        foreach (var p in RealizedRows()) p.NotifyMarkChanged();
    }

    /// <summary>The shown rows read their styles again.</summary>
    public void RefreshRowStyles()
    {
        foreach (var p in RealizedRows()) p.NotifyStyleChanged();
    }

    /// <summary>The shown rows read whether they are selected again.</summary>
    public void RepaintRowSelection()
    {
        foreach (var p in RealizedRows()) p.NotifyRowSelectionChanged();
    }

    /// <summary>Leaves room at the top for the hint strip while it is open.</summary>
    public void SetHintStrip(bool on)
    {
        _tabs.Margin = new Thickness(8, on ? 32 : 6, 8, 6);
    }

    // ---- Columns ---------------------------------------------------------

    /// <summary>One text column per dataset column, in the freeze plan's order (identifiers first
    /// and frozen when the sheet is frozen), each with its header band and measured width.</summary>
    private void BuildColumns()
    {
        var ds = _ds!;
        _columnsKey = ds.ColumnsHashKey;
        var prefs = Preferences.Load();
        double size = prefs.DatasheetFontSize;
        string family = prefs.DatasheetFontName.Length > 0 ? prefs.DatasheetFontName : "Segoe UI";
        if (DatasheetTypography.WidthsAreStale(_measuredSize, _measuredFamily, size, family))
        {
            _widths.Clear();
            _measuredSize = size;
            _measuredFamily = family;
        }
        _grid.FontSize = size;
        _grid.FontFamily = new FontFamily(family);
        var measure = new TextWidthCache(size);

        _grid.Columns.Clear();
        _columnOf.Clear();
        var plan = DatasheetFreezeRules.Compute(_frozen, ds.ColumnIdentifiers);
        var descriptorNames = ds.DescriptorRowNames();
        bool showLabel = ds.ShowsDerivedLabelRow;
        foreach (int c in plan.Order)
        {
            string name = ds.ColumnNames[c];
            var align = ds.ColumnTypes[c] == StratumColumnType.Numeric ? TextAlignment.Right : TextAlignment.Left;
            var descriptors = ds.ColumnDescriptors(c);
            string label = showLabel ? ds.ParameterLabel(c) : "";
            var band = new ColumnHeaderBand
            {
                Title = name,
                Label = label,
                LabelFull = label,
                LabelVisibility = label.Length > 0 && label != name ? Visibility.Visible : Visibility.Collapsed,
                Rows = descriptorNames.Select((d, i) => new ColumnHeaderBandRow
                {
                    Text = i < descriptors.Count ? descriptors[i] : "",
                    Full = d + ": " + (i < descriptors.Count ? descriptors[i] : ""),
                    Align = align, FontSize = size, Family = new FontFamily(family),
                }).ToList(),
                Align = align,
                FontSize = size,
                Family = new FontFamily(family),
            };
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, align));
            style.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(4, 1, 4, 1)));
            var missing = new DataTrigger { Binding = new Binding("UserMissing[" + c.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]"), Value = true };
            missing.Setters.Add(new Setter(TextBlock.ForegroundProperty, DataDialogUi.Gray));
            missing.Setters.Add(new Setter(TextBlock.FontStyleProperty, FontStyles.Italic));
            style.Triggers.Add(missing);
            var column = new DataGridTextColumn
            {
                Header = HeaderFor(band, c),
                Binding = new Binding("[" + c.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]"),
                IsReadOnly = ds.ColumnTypeInfo(c).IsFormula,
                Width = WidthFor(ds, c, name, measure, family),
                ElementStyle = style,
            };
            _columnOf[column] = c;
            _grid.Columns.Add(column);
        }
        _grid.FrozenColumnCount = plan.FrozenCount;
    }

    /// <summary>The column's width: its widest sample cell or header text, measured once per name at
    /// the datasheet's font and kept while that font holds.</summary>
    private double WidthFor(Dataset ds, int c, string name, TextWidthCache measure, string family)
    {
        if (_widths.TryGetValue(name, out var w)) return w;
        double widest = 0;
        foreach (var s in ds.ColumnWidthSamples(c)) widest = Math.Max(widest, measure.Width(s, family, false));
        foreach (var s in ds.ColumnHeaderWidthSamples(c)) widest = Math.Max(widest, measure.Width(s, family, true));
        w = Math.Clamp(Math.Ceiling(widest) + 16, 48, 360);
        _widths[name] = w;
        return w;
    }

    /// <summary>The header of a column: its title, one line per identifier value and the label lines,
    /// each with its tooltip; a double-click renames the column.</summary>
    private FrameworkElement HeaderFor(ColumnHeaderBand band, int col)
    {
        var panel = new StackPanel { Background = Brushes.Transparent };
        panel.Children.Add(new TextBlock { Text = band.Title, FontWeight = FontWeights.SemiBold, ToolTip = band.TitleTip,
            TextAlignment = band.Align, FontFamily = band.Family, FontSize = band.FontSize, TextTrimming = TextTrimming.CharacterEllipsis });
        foreach (var row in band.Rows)
            panel.Children.Add(new TextBlock { Text = string.Join(" ", row.Lines), ToolTip = row.Tip, TextAlignment = row.Align,
                FontFamily = row.Family, FontSize = row.FontSize, Foreground = DataDialogUi.Gray, TextTrimming = TextTrimming.CharacterEllipsis });
        if (band.LabelVisibility == Visibility.Visible)
            foreach (var line in band.LabelLines)
                panel.Children.Add(new TextBlock { Text = line, ToolTip = band.LabelTip, TextAlignment = band.Align,
                    FontFamily = band.Family, FontSize = band.FontSize, FontStyle = FontStyles.Italic, TextTrimming = TextTrimming.CharacterEllipsis });
        panel.MouseLeftButtonDown += (_, e) =>
        {
            if (e.ClickCount != 2 || _ds == null) return;
            e.Handled = true;
            ColumnRenamePopup.Show(_ds, col, panel, AfterColumnsChanged);
        };
        return panel;
    }

    private int IndexOfColumn(string name)
    {
        var names = _ds!.ColumnNames;
        for (int i = 0; i < names.Count; i++) if (names[i] == name) return i;
        return -1;
    }

    // ---- Rows ------------------------------------------------------------

    /// <summary>Hands the grid a fresh list of row proxies and row look.</summary>
    private void ResetRows()
    {
        var ds = _ds!;
        _rowCount = ds.RowCount;
        _grid.RowHeaderWidth = 56 + EngineConstants.RowStyle.StyledGutterWidth;
        _grid.RowStyle = RowStyle();
        _grid.ItemsSource = new VirtualRowList(ds);
    }

    /// <summary>A row's header: the gutter with the row style's glyph and, while the row is marked,
    /// the mark dot, then the row's number.</summary>
    private static FrameworkElement RowHeader(RowProxy p)
    {
        var look = EngineConstants.RowStyle;
        var mark = EngineConstants.RowMark;
        var glyph = new Image
        {
            Width = look.GlyphSize, Height = look.GlyphSize,
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(look.GlyphCenterX - look.GlyphSize / 2, 0, 0, 0),
        };
        glyph.SetBinding(Image.SourceProperty, nameof(RowProxy.StyleGlyph));
        var dot = new System.Windows.Shapes.Ellipse
        {
            Width = mark.DotDiameter, Height = mark.DotDiameter,
            Fill = new SolidColorBrush(Color.FromArgb(Byte(mark.Color.A), Byte(mark.Color.R), Byte(mark.Color.G), Byte(mark.Color.B))),
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
        };
        dot.SetBinding(MarginProperty, nameof(RowProxy.DotMargin));
        dot.SetBinding(VisibilityProperty, new Binding(nameof(RowProxy.IsMarked)) { Converter = new BooleanToVisibilityConverter() });
        var gutter = new Grid { Width = look.StyledGutterWidth, Children = { glyph, dot } };
        var number = new TextBlock { Text = (p.AbsoluteRow + 1).ToString(System.Globalization.CultureInfo.CurrentCulture), VerticalAlignment = VerticalAlignment.Center };
        return new StackPanel { Orientation = Orientation.Horizontal, DataContext = p, Children = { gutter, number } };
    }

    /// <summary>Marked rows take the mark tint and selected rows the selection fill; rows the filter
    /// leaves out are grey, or hidden while filtered rows are not shown.</summary>
    private Style RowStyle()
    {
        var style = new Style(typeof(DataGridRow));
        var tint = EngineConstants.RowMark.Tint;
        var markFill = new SolidColorBrush(Color.FromArgb(Byte(tint.A), Byte(tint.R), Byte(tint.G), Byte(tint.B)));
        markFill.Freeze();
        var filtered = new DataTrigger { Binding = new Binding(nameof(RowProxy.IsFilteredOut)), Value = true };
        filtered.Setters.Add(new Setter(Control.ForegroundProperty, DataDialogUi.Gray));
        if (!_showFilteredRows) filtered.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
        var marked = new DataTrigger { Binding = new Binding(nameof(RowProxy.IsMarked)), Value = true };
        marked.Setters.Add(new Setter(Control.BackgroundProperty, markFill));
        var selected = new DataTrigger { Binding = new Binding(nameof(RowProxy.IsRowSelected)), Value = true };
        selected.Setters.Add(new Setter(Control.BackgroundProperty, StratumWin.Theme.StratumTheme.AccentTintAt(60, SystemParameters.HighContrast)));
        style.Triggers.Add(filtered);
        style.Triggers.Add(marked);
        style.Triggers.Add(selected);
        return style;
    }

    private static byte Byte(double channel) => (byte)Math.Round(Math.Clamp(channel, 0, 1) * 255);

    /// <summary>The row proxies of the rows the grid has built.</summary>
    private IEnumerable<RowProxy> RealizedRows()
    {
        var rows = new List<RowProxy>();
        void Walk(DependencyObject d)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);
                if (child is DataGridRow { Item: RowProxy p }) rows.Add(p);
                else Walk(child);
            }
        }
        Walk(_grid);
        return rows;
    }

    private static T? Ancestor<T>(DependencyObject? d) where T : DependencyObject
    {
        while (d != null && d is not T) d = d is Visual or System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
        return d as T;
    }

    // ---- Editing ----------------------------------------------------------

    /// <summary>The editor starts on the cell's raw value rather than its shown text.</summary>
    private void OnPreparingCellForEdit(object? sender, DataGridPreparingCellForEditEventArgs e)
    {
        if (_ds == null || e.EditingElement is not TextBox box || e.Row.Item is not RowProxy p
            || !_columnOf.TryGetValue(e.Column, out var c)) return;
        box.Text = _ds.RawCell(p.AbsoluteRow, c);
        box.SelectAll();
    }

    /// <summary>A committed edit goes to the dataset; a refused value keeps the cell in edit.</summary>
    private void OnCellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.EditAction != DataGridEditAction.Commit || _ds == null || e.EditingElement is not TextBox box
            || e.Row.Item is not RowProxy p || !_columnOf.TryGetValue(e.Column, out var c)) return;
        switch (_ds.SetCell(p.AbsoluteRow, c, box.Text))
        {
            case Dataset.CellEditResult.Rejected:
                e.Cancel = true;
                System.Media.SystemSounds.Beep.Play();
                box.ToolTip = StratumNative.LastError();
                break;
            case Dataset.CellEditResult.Applied:
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    p.NotifyChanged();
                    if (_ds.ColumnsHashKey != _columnsKey || _ds.RowCount != _rowCount) Refresh();
                    DataChanged?.Invoke();
                }));
                break;
        }
    }

    // ---- Row headers and the context menu ---------------------------------

    /// <summary>A click on a row header selects rows the dataset's way: Ctrl toggles the row,
    /// Shift extends to it, a plain click selects it alone.</summary>
    private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (_ds == null || Ancestor<DataGridRowHeader>(e.OriginalSource as DependencyObject) is null
            || Ancestor<DataGridRow>(e.OriginalSource as DependencyObject) is not { Item: RowProxy p }) return;
        var mods = Keyboard.Modifiers;
        int click = (mods & ModifierKeys.Control) != 0 ? 1 : (mods & ModifierKeys.Shift) != 0 ? 2 : 0;
        long cursor = _grid.CurrentCell.Item is RowProxy current ? current.DisplayRow : -1;
        _ds.DatasheetRowClick(p.DisplayRow, click, !_showFilteredRows, cursor);
        RepaintRowSelection();
        RowSelectionChanged?.Invoke();
        e.Handled = true;
    }

    /// <summary>Syncs the menu with the clicked row and the cursor: which commands apply, the freeze
    /// title, the filtered-rows check, the row styles and the column section.</summary>
    private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        if (_ds == null) { e.Handled = true; return; }
        var source = e.OriginalSource as DependencyObject;
        _clickedRow = Ancestor<DataGridRow>(source) is { Item: RowProxy p } ? p.AbsoluteRow : -1;
        if (Ancestor<DataGridCell>(source) is { } cell && cell.DataContext is RowProxy && cell.Column != null)
            _grid.CurrentCell = new DataGridCellInfo(cell.DataContext, cell.Column);
        long cursor = CursorAbsoluteRow;
        DataGridContextMenu.Sync(_menu,
            EngineConstants.DataMenuAvailability(true, _ds.ColumnCount, _ds.HasColumnIdentifiers),
            _ds.RowsMenuAvailability(true, cursor, _clickedRow, false, CursorColumnNameOrNull ?? ""),
            true, _frozen, _showFilteredRows,
            RowStyleApi.DatasheetRowStyleStates(_ds, cursor, _clickedRow));
        DataGridContextMenu.SyncColumnSection(_menu, _ds, CursorColumn);
    }
}
