/*
 * Builds the navigator list of a dataset's columns, one row per column, split into an identifier
 * section and a data section. Each row is its own grid, but its column definitions are registered
 * by key, so one width change resizes that column in every row. Rebuild clears all per-build
 * state, reads the font preferences and stored widths, and builds the rows. As each cell is built,
 * its text is measured under its key, and ApplyWidths then sizes every definition. Cell edits
 * commit through dataset calls and raise ColumnsRefreshRequested. Row fills come from per-row
 * painters that rerun whenever the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Controls;

public sealed partial class NavigatorPanel
{
    public NavigatorPanel()
    {
        _root = new StackPanel { Background = Brushes.White };
        _scroll = new ScrollViewer
        {
            Content = _root,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Background = Brushes.White,
        };
        // One menu is shared by every row; each row records its column in _rowMenuColumn while the
        // menu is opening, so OnRowMenuOpened sees which row it belongs to.
        _rowMenu = new ContextMenu();
        _rowMenu.Opened += OnRowMenuOpened;
        // Rows mark their left-button press handled, so this handler does not receive presses that
        // land on a row.
        _root.MouseLeftButtonDown += OnBackgroundMouseDown;
        Content = _scroll;
    }

    /// <summary>Builds the whole list again from the dataset: the header, the identifier section when
    /// there are identifiers, then the data columns, with widths from the store or the measured text.</summary>
    private void Rebuild()
    {
        // Clearing comes before the null check, so a missing dataset leaves an empty panel rather
        // than stale rows and stale width definitions.
        _root.Children.Clear();
        _rowPainters.Clear();
        _nameCells.Clear();
        _colDefs.Clear();
        _measure.Clear();
        if (_ds == null) return;
        // Reset in finally, so an exception while building does not leave the flag set.
        _building = true;
        try
        {
            var prefs = Preferences.Load();
            _fontSize = prefs.DatasheetFontSize;
            _familyName = prefs.DatasheetFontName;
            // A new cache per rebuild, because the font size it measures at may have changed in
            // the preferences.
            _widthCache = new TextWidthCache(_fontSize);
            _descNames = _ds.DescriptorRowNames();
            var cols = Enumerable.Range(0, _ds.ColumnCount).ToList();
            _showFormula = cols.Any(c => _ds.ColumnTypeInfo(c).IsFormula);
            _showMetadata = true;
            // The order column appears only if at least one column has an order state other than
            // "notApplicable".
            _showOrder = cols.Any(c => _ds.ColumnOrderState(c) != "notApplicable");
            _colKeys = BuildColKeys();
            // Stored widths are looked up by PersistKey(key), and only for keys in the current
            // layout; keys without a stored width fall back to the measured default.
            var stored = _ds.NavigatorColumnWidths();
            _widths = new Dictionary<string, double>();
            foreach (var key in _colKeys)
                if (stored.TryGetValue(PersistKey(key), out var w)) _widths[key] = w;

            _scroll.ContextMenu = BackgroundMenu();
            _root.Children.Add(BuildHeader());
            var identifiers = cols.Where(_ds.ColumnIsIdentifier).ToList();
            var data = cols.Where(c => !_ds.ColumnIsIdentifier(c)).ToList();
            // The identifier section is left out when there are no identifiers, but the data
            // section header is always added, even for zero data columns.
            if (identifiers.Count > 0)
            {
                _root.Children.Add(SectionHeader("Identifier Columns"));
                _root.Children.Add(WithColumnRules(BuildSection(identifiers, true)));
            }
            _root.Children.Add(SectionHeader("Data Columns"));
            _root.Children.Add(WithColumnRules(BuildSection(data, false)));
            // During the build, each definition took its width from the text measured so far, so
            // early rows were sized before later text was measured; this pass gives every
            // definition its final width.
            ApplyWidths();
        }
        finally { _building = false; }
    }

    /// <summary>One column definition per key, sized by <see cref="ApplyWidths"/>; every grid with
    /// the key shares its width.</summary>
    private void AddColumnDefs(Grid g)
    {
        foreach (var key in _colKeys)
        {
            var def = new ColumnDefinition { Width = new GridLength(WidthFor(key)) };
            if (!_colDefs.TryGetValue(key, out var list)) _colDefs[key] = list = new List<ColumnDefinition>();
            list.Add(def);
            g.ColumnDefinitions.Add(def);
        }
    }

    /// <summary>
    /// A stored width always wins over the measured one.
    /// </summary>
    private double WidthFor(string key) => _widths.TryGetValue(key, out var w) ? w : DefaultWidthFor(key);

    /// <summary>Sets every grid's column to its stored width, or the width its widest text needs.</summary>
    private void ApplyWidths()
    {
        foreach (var (key, defs) in _colDefs)
        {
            // With no stored width, a key whose widest text measured 53.2 gets Ceiling(53.2) + 16
            // = 70, clamped between that key's minimum and maximum.
            var w = new GridLength(WidthFor(key));
            foreach (var def in defs) def.Width = w;
        }
    }

    /// <summary>The widest measured text of the key plus the cell's margins, within the key's
    /// limits; 80 before anything is measured.</summary>
    private double DefaultWidthFor(string key)
        => _measure.TryGetValue(key, out var w)
            ? Math.Clamp(Math.Ceiling(w) + 16, MinWidthFor(key), MaxWidthFor(key))
            : 80;

    /// <summary>A read-only text that edits in place on a double-click (or through the action in its
    /// Tag): Enter or leaving it commits, Esc puts the text back; a refused commit also puts it back.</summary>
    private FrameworkElement EditableCell(string text, FontFamily family, Func<string, bool> commit, bool bold = false)
    {
        // The box starts read-only and unfocusable, so it reads as plain text until editing
        // begins.
        var box = new TextBox
        {
            Text = text, IsReadOnly = true, BorderThickness = new Thickness(0), Background = Brushes.Transparent,
            Margin = new Thickness(4, 3, 4, 3), FontFamily = family, FontSize = _fontSize,
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal, Cursor = Cursors.Arrow,
            VerticalAlignment = VerticalAlignment.Center, Focusable = false,
        };
        void Begin()
        {
            box.IsReadOnly = false;
            box.Focusable = true;
            box.Cursor = Cursors.IBeam;
            box.Background = Brushes.White;
            box.Focus();
            box.SelectAll();
        }
        void End(bool keep)
        {
            // Returns at once when not editing, so Enter followed by the focus loss it causes
            // commits only once.
            if (box.IsReadOnly) return;
            box.IsReadOnly = true;
            box.Focusable = false;
            box.Cursor = Cursors.Arrow;
            box.Background = Brushes.Transparent;
            // The original text comes back on Esc, when the text is unchanged (commit is then not
            // called), or when commit returns false.
            if (!keep || box.Text == text || !commit(box.Text)) box.Text = text;
        }
        // Other code can start the edit by invoking this Action from the Tag.
        box.Tag = (Action)Begin;
        // While editing, a double-click is left to the box for normal word selection.
        box.MouseDoubleClick += (_, e) => { if (box.IsReadOnly) { Begin(); e.Handled = true; } };
        box.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) { End(true); e.Handled = true; }
            else if (e.Key == Key.Escape) { End(false); e.Handled = true; }
        };
        box.LostKeyboardFocus += (_, _) => End(true);
        return box;
    }

    /// <summary>One column as a row: the drag handle and number, the name, its identifier values, the
    /// type, the metadata cells, the statistics and the formula.</summary>
    private FrameworkElement BuildRow(int col, int pos, StackPanel panel, List<int> order, bool isIdentifierSection)
    {
        var ds = _ds!;
        var g = new Grid { Background = Brushes.Transparent };
        AddColumnDefs(g);
        void Put(UIElement e, int c) { Grid.SetColumn(e, c); g.Children.Add(e); }
        // Measuring before the block is created means every text cell counts toward its key's
        // default width.
        TextBlock Text(string t, string key, bool right = false, bool numeric = false)
        {
            Measure(key, t);
            return new TextBlock { Text = t, Margin = new Thickness(6, 3, 6, 3), FontFamily = CellFamily(numeric), FontSize = _fontSize,
                TextAlignment = right ? TextAlignment.Right : TextAlignment.Left, TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center };
        }

        // The shown number is the dataset index plus one, not the position in the section.
        var number = Text((col + 1).ToString(System.Globalization.CultureInfo.CurrentCulture), "number", right: true, numeric: true);
        number.Cursor = Cursors.SizeNS;
        // A transparent background makes the whole cell hit-testable as the drag handle, not just
        // the digits.
        number.Background = Brushes.Transparent;
        WireRowDrag(number, col, panel, pos, order, isIdentifierSection);
        Put(number, 0);

        Measure("name", ds.ColumnNames[col]);
        var name = EditableCell(ds.ColumnNames[col], CellFamily(false), t => CommitRename(col, t));
        _nameCells[col] = name;
        Put(name, 1);

        var descriptors = ds.ColumnDescriptors(col);
        // Iterates over every descriptor name, and a column with fewer values gets empty cells, so
        // each row has the same cells.
        for (int d = 0; d < _descNames.Count; d++)
        {
            // The loop variable is shared across iterations, so the lambda needs this
            // per-iteration copy.
            int di = d;
            var value = d < descriptors.Count ? descriptors[d] : "";
            Measure("desc" + d, value);
            Put(EditableCell(value, CellFamily(false), t =>
            {
                // Returning false makes the cell put its old text back.
                if (!ds.UpdateColumnDescriptor(col, di, t)) return false;
                ds.RefreshColumns();
                ColumnsRefreshRequested?.Invoke();
                return true;
            }), 2 + d);
        }

        var (typeKey, isFormula) = ds.ColumnTypeInfo(col);
        Measure("type", (isFormula ? "f() " : "") + TypeLabel(typeKey));
        Put(TypeCell(col, typeKey, isFormula), TypeColIndex);
        if (_showMetadata)
        {
            Put(MetadataCell(ds.ValueLabelsSummary(col), "values", true, () => EditDefinition(col, "values")), ValuesColIndex);
            Put(MissingCell(col), MissingColIndex);
        }
        if (_showOrder) Put(OrderCell(col), OrderColIndex);

        var stats = ds.ColumnStats(col);
        Put(Text(stats.Count, "count", true, true), StatColIndex);
        Put(Text(stats.Min, "min", true, true), StatColIndex + 1);
        Put(Text(stats.Max, "max", true, true), StatColIndex + 2);
        Put(Text(stats.Mean, "mean", true, true), StatColIndex + 3);
        Put(Text(stats.StdDev, "stdDev", true, true), StatColIndex + 4);
        // Non-formula columns leave the formula cell empty.
        if (_showFormula && isFormula)
            Put(MetadataCell(ds.ColumnFormula(col), "formula", true, () => EditFormula(col)), FormulaColIndex);

        var row = new Border { Child = g, BorderBrush = CellBorder, BorderThickness = new Thickness(0, 0, 0, 1) };
        var baseFill = isIdentifierSection ? IdentifierBrush : Brushes.Transparent;
        // Kept in _rowPainters so RepaintSelection can recolour this row without rebuilding it.
        void Paint() => row.Background = IsSelected(col) ? SelectionFill : baseFill;
        Paint();
        _rowPainters.Add(Paint);
        // Hover never covers the selection fill; MouseLeave restores it through Paint.
        row.MouseEnter += (_, _) => { if (!IsSelected(col)) row.Background = HoverFill; };
        row.MouseLeave += (_, _) => Paint();
        // Marked handled so the background handler does not also react to the click.
        row.MouseLeftButtonDown += (_, e) => { ClickRow(col); e.Handled = true; };
        row.ContextMenu = _rowMenu;
        row.ContextMenuOpening += (_, _) => _rowMenuColumn = col;
        return row;
    }

    /// <summary>A click on a row moves the column selection: Shift extends from the anchor, Ctrl
    /// toggles the column, a plain click selects it alone.</summary>
    private void ClickRow(int col)
    {
        var mods = Keyboard.Modifiers;
        var (selection, anchor) = Dataset.ClickSelection(col, (mods & ModifierKeys.Shift) != 0,
            (mods & ModifierKeys.Control) != 0, _selection, _selAnchor);
        // The selection and anchor come back as positions and are stored as column ids.
        _selectionIds = ColumnIdSelection.Ids(selection, ColumnIds);
        _anchorId = ColumnIdSelection.IdAt(anchor, ColumnIds);
        RepaintSelection();
    }

    /// <summary>The types to convert the column to; picking one converts it (or, for a formula, sets
    /// what the formula stores) and rebuilds the list.</summary>
    private ComboBox BuildTypeCombo(int col, string typeKey, bool isFormula)
    {
        var combo = new ComboBox { FontSize = _fontSize, MinWidth = 120 };
        foreach (var (key, label) in TypeChoices) combo.Items.Add(new ComboBoxItem { Content = label, Tag = key });
        _building = true;
        // If no choice has the column's type key, nothing is selected.
        combo.SelectedItem = combo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag as string == typeKey);
        _building = false;
        combo.SelectionChanged += (_, _) =>
        {
            // Picking the type the column already has does nothing here; DropDownClosed handles
            // that case.
            if (_building || _ds == null || (combo.SelectedItem as ComboBoxItem)?.Tag is not string key || key == typeKey) return;
            // A formula column changes what its formula stores instead of being converted.
            bool ok = isFormula ? _ds.SetFormulaOutput(col, key) : _ds.ConvertColumnType(col, key);
            if (!ok)
                MessageBox.Show(Window.GetWindow(this), StratumNative.LastError() is { Length: > 0 } why ? why : Loc.T("The column can't take that type."),
                    Loc.T("Change Type"), MessageBoxButton.OK, MessageBoxImage.Warning);
            else { _ds.RefreshColumns(); ColumnsRefreshRequested?.Invoke(); }
            // Runs after the handler returns and also after a failure, so the combo shows the
            // column's actual type again.
            Dispatcher.BeginInvoke(new Action(Rebuild));
        };
        // Closing the list without a change also rebuilds the list.
        combo.DropDownClosed += (_, _) => { if (combo.SelectedItem is ComboBoxItem { Tag: string k } && k == typeKey) Dispatcher.BeginInvoke(new Action(Rebuild)); };
        return combo;
    }

    /// <summary>The y of drop gap <paramref name="gap"/> in the section: the top of the row in that
    /// slot, or the bottom of the last row.</summary>
    private double RowDropIndicatorY(StackPanel panel, int from, int gap)
    {
        if (panel.Children.Count == 0) return 0;
        // With three rows, gap 1 gives the top of the second row and gap 3 gives the bottom of the
        // third.
        if (gap < panel.Children.Count)
            return panel.Children[gap].TranslatePoint(new Point(0, 0), panel).Y;
        var last = (FrameworkElement)panel.Children[panel.Children.Count - 1];
        return last.TranslatePoint(new Point(0, last.ActualHeight), panel).Y;
    }

    /// <summary>Repaints every row's fill from the selection.</summary>
    private void RepaintSelection()
    {
        // Covers every row built since the last Rebuild.
        foreach (var paint in _rowPainters) paint();
    }
}
