/*
 * Shows a dataset's columns as editable rows under one shared header grid, with identifier columns
 * and ordinary data columns in separate sections, and sends structural edits (rename, retype,
 * reorder, move, delete, add, metadata definitions) to the Dataset. After an edit that the dataset
 * accepts, most paths refresh the dataset's columns, raise ColumnsRefreshRequested and call
 * Rebuild. Grid positions come from a list of width keys built from the identifier names and the
 * Metadata, Order and Formula toggles, and the index properties derive positions from the same
 * toggles, so the two must stay in step. Selection is stored as stable column ids plus an anchor
 * id and turned into indices on each read, so it follows columns through reorders. Row drags and
 * identifier-header drags keep separate state and queue their commits with Dispatcher.BeginInvoke,
 * so the dataset change runs after the mouse-up handler returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>
/// The Navigator: every column of the dataset listed as an editable row — identifiers first in one titled
/// section, then the ordinary data columns in a second (Name, Type, Values, Order, Missing, Count, Min, Max,
/// Mean, Std. Dev., Formula) — with drag-to-reorder inside each section, resizable columns, a column
/// selection and a right-click menu per row.
/// </summary>
public sealed partial class NavigatorPanel : UserControl
{
    /// <summary>
    /// Fills the type choices once, before the type is first used, pairing each ColumnTypeKeys key
    /// with its localized label in a fixed order.
    /// </summary>
    static NavigatorPanel()
    {
        TypeChoices =
        [
            (ColumnTypeKeys.String, Loc.T("String")),
            (ColumnTypeKeys.Integer, Loc.T("Integer")),
            (ColumnTypeKeys.Float, Loc.T("Double (64-bit)")),
            (ColumnTypeKeys.Boolean, Loc.T("Boolean")),
            (ColumnTypeKeys.Nominal, Loc.T("Nominal")),
            (ColumnTypeKeys.Date, Loc.T("Date")),
            (ColumnTypeKeys.Time, Loc.T("Time")),
        ];
    }
    /// <summary>
    /// Key and label pairs set by the static constructor; Loc.T runs only then, so the labels use
    /// the language in effect at that moment.
    /// </summary>
    private static readonly (string Key, string Label)[] TypeChoices;
    private static readonly Brush IdentifierBrush = MakeFrozen(Color.FromArgb(22, 255, 200, 50));   // translucent – themed surface stays legible
    private static readonly Brush FocusedCellBrush = MakeFrozen(Color.FromRgb(0x00, 0x82, 0xFA));   // the focused cell's highlight
    private static readonly Brush HeaderBg = MakeFrozen(Color.FromRgb(0xEA, 0xEA, 0xEA));
    private static readonly Brush SectionBg = MakeFrozen(Color.FromRgb(0xDF, 0xDF, 0xDF));
    private static readonly Brush CellBorder = MakeFrozen(Color.FromRgb(0xCC, 0xCC, 0xCC));
    private static readonly Brush Gray = MakeFrozen(Color.FromRgb(0x60, 0x60, 0x60));
    private static readonly Brush HoverFill = MakeFrozen(Color.FromArgb(20, 255, 255, 255));
    /// <summary>
    /// Alpha 72 of 255 keeps selected rows tinted while their text stays readable.
    /// </summary>
    private static readonly Brush SelectionFill = MakeFrozen(Color.FromArgb(72, 0xE7, 0xF7, 0xD4));

    /// <summary>
    /// A frozen brush is immutable, so each static instance can be shared by every cell without
    /// change tracking.
    /// </summary>
    static Brush MakeFrozen(Color c)
    {
        var b = new SolidColorBrush(c); b.Freeze(); return b;
    }

    /// <summary>
    /// Null until Load runs; some methods return early on null, while others use _ds! and assume
    /// Load has already run.
    /// </summary>
    private Dataset? _ds;
    private bool _building;                // reentrancy guard: only program-driven type changes are ignored
    /// <summary>
    /// These decide which optional keys BuildColKeys adds, and they shift the index properties
    /// below.
    /// </summary>
    private bool _showFormula, _showMetadata, _showOrder;
    /// <summary>
    /// Raised after the dataset accepts an edit, so other views can re-read the columns.
    /// </summary>
    public event Action? ColumnsRefreshRequested;
    /// <summary>
    /// Raised when a resize drag ends with a changed width, after that width is stored in the
    /// dataset.
    /// </summary>
    public event Action? ColumnWidthsChanged;
    private readonly StackPanel _root;
    private IReadOnlyList<string> _descNames = [];  // identifier column names in stored order
    private List<string> _colKeys = [];              // grid positions → width-store keys
    /// <summary>
    /// Current width per grid key; a resize drag writes here, floored by MinWidthFor.
    /// </summary>
    private Dictionary<string, double> _widths = new();
    /// <summary>
    /// Widest text seen per key; Measure only ever raises an entry.
    /// </summary>
    private Dictionary<string, double> _measure = new();
    private Dictionary<string, List<ColumnDefinition>> _colDefs = new(); // one shared width per key so headers and rows line up
    /// <summary>
    /// An empty family name means the per-kind defaults in CellFamily and CellFamilyName apply.
    /// </summary>
    private double _fontSize; private string _familyName = "";

    // Selection — keyed by stable column id.
    private readonly ScrollViewer _scroll;
    /// <summary>
    /// Empty when no dataset is loaded, so the id-to-index lookups below have nothing to match.
    /// </summary>
    private IReadOnlyList<string> ColumnIds => _ds?.ColumnIds ?? Array.Empty<string>();
    // Gesture code reasons in indices, derived from the selected ids.
    private HashSet<string> _selectionIds = [];
    /// <summary>
    /// Anchor for range selection, held as an id; null when there is none.
    /// </summary>
    private string? _anchorId;
    /// <summary>
    /// Recomputed against the current ColumnIds on each read, so a selected column keeps its
    /// selection after it moves to a new position.
    /// </summary>
    private HashSet<int> _selection => ColumnIdSelection.Indices(_selectionIds, ColumnIds);
    private int _selAnchor => ColumnIdSelection.IndexOf(_anchorId, ColumnIds);
    /// <summary>
    /// A position that maps to no id counts as unselected.
    /// </summary>
    private bool IsSelected(int col)
    { var id = ColumnIdSelection.IdAt(col, ColumnIds); return id != null && _selectionIds.Contains(id); }
    /// <summary>
    /// Clears the anchor with the ids, so a later range gesture cannot start from a column that is
    /// no longer selected.
    /// </summary>
    private void ClearSelection() { _selectionIds.Clear(); _anchorId = null; }
    private readonly List<Action> _rowPainters = new();     // recolor every row's tint from the selection state
    private readonly ContextMenu _rowMenu;                  // one menu instance, re-populated each time it opens
    private int _rowMenuColumn = -1;                        // the column the open menu is for (-1 = background)
    private readonly Dictionary<int, FrameworkElement> _nameCells = new();

    /// <summary>
    /// Text widths cached per text, font family name and weight, so repeated values and headers are
    /// measured once.
    /// </summary>
    private TextWidthCache _widthCache = new();

    /// <summary>
    /// A configured family overrides both kinds; otherwise numbers use Consolas and text uses Segoe
    /// UI. A new FontFamily is created on each call.
    /// </summary>
    private System.Windows.Media.FontFamily CellFamily(bool numeric) =>
        _familyName.Length > 0 ? new System.Windows.Media.FontFamily(_familyName)
        : new System.Windows.Media.FontFamily(numeric ? "Consolas" : "Segoe UI");
    /// <summary>
    /// The keys whose cells are measured in the numeric font: the row number and the five
    /// statistics, which are the right-aligned headers.
    /// </summary>
    private static bool IsNumericKey(string key) => key is "number" or "count" or "min" or "max" or "mean" or "stdDev";

    /// <summary>
    /// Selection is cleared only when a different dataset instance arrives; loading the same
    /// instance again keeps it. Both paths rebuild.
    /// </summary>
    public void Load(Dataset ds) { if (!ReferenceEquals(_ds, ds)) ClearSelection(); _ds = ds; Rebuild(); }
    /// <summary>
    /// Rebuilds from the current dataset and keeps the selection.
    /// </summary>
    public void Refresh() => Rebuild();
    public void SetHintStrip(bool on) => _root.Margin = new Thickness(0, on ? 26 : 0, 0, 0);  // hint strip open → the titled sections start below it

    /// <summary>
    /// Example: two identifiers, metadata on, order and formula off gives number, name, desc0,
    /// desc1, type, values, missing, count, min, max, mean, stdDev, which is 12 keys. The order
    /// here must match TypeColIndex through FormulaColIndex.
    /// </summary>
    private List<string> BuildColKeys()
    {
        var keys = new List<string> { "number", "name" };
        for (int d = 0; d < _descNames.Count; d++) keys.Add("desc" + d);
        keys.Add("type");
        if (_showMetadata) keys.Add("values");
        if (_showOrder) keys.Add("order");
        if (_showMetadata) keys.Add("missing");
        keys.AddRange(["count", "min", "max", "mean", "stdDev"]);
        if (_showFormula) keys.Add("formula");
        return keys;
    }
    /// <summary>
    /// Identifier widths are stored under a key derived from the identifier's name, so a width
    /// follows its identifier when identifiers are reordered. Example: "desc1" with names [A, B]
    /// maps to NavigatorDescriptorWidthKey("B"). Other keys, and a desc index past the end, are
    /// stored unchanged.
    /// </summary>
    private string PersistKey(string key)
        => key.StartsWith("desc", StringComparison.Ordinal)
           && int.TryParse(key.AsSpan(4), out var di) && di < _descNames.Count
            ? Dataset.NavigatorDescriptorWidthKey(_descNames[di]) : key;
    /// <summary>
    /// Every key gets the same floor of 36.
    /// </summary>
    private static double MinWidthFor(string key) => 36;
    /// <summary>
    /// Caps are 320 for name and values, 360 for formula, 280 for identifier columns and 200 for
    /// the rest.
    /// </summary>
    private static double MaxWidthFor(string key) => key switch
    { "name" => 320, "formula" => 360, "values" => 320, _ => key.StartsWith("desc", StringComparison.Ordinal) ? 280 : 200 };

    /// <summary>
    /// One right-edge rule per grid column, drawn behind the content at z-index -1 and not
    /// hit-testable, so clicks still reach the cells.
    /// </summary>
    private void AddColumnSeparators(Grid g)
    {
        for (int c = 0; c < _colKeys.Count; c++)
        {
            var rule = new Border { BorderBrush = CellBorder, BorderThickness = new Thickness(0, 0, 1, 0), IsHitTestVisible = false };
            Grid.SetColumn(rule, c); Panel.SetZIndex(rule, -1);
            g.Children.Add(rule);
        }
    }

    // Lays one set of vertical rules over the rows, so each dividing rule runs their full height.
    private FrameworkElement WithColumnRules(FrameworkElement rows)
    {
        // The rules grid sits in the same cell as the rows and on top of them; it takes the same
        // column definitions so each rule lands on a column edge, and it ignores hit tests so
        // input passes to the rows.
        var host = new Grid();
        host.Children.Add(rows);
        var rules = new Grid { IsHitTestVisible = false };
        AddColumnDefs(rules);
        for (int c = 0; c < _colKeys.Count; c++)
        {
            var rule = new Border { BorderBrush = CellBorder, BorderThickness = new Thickness(0, 0, 1, 0), IsHitTestVisible = false };
            Grid.SetColumn(rule, c);
            rules.Children.Add(rule);
        }
        host.Children.Add(rules);
        return host;
    }

    private void Measure(string key, string text, bool bold = false)   // track the widest value; Rebuild applies it to every column (one width per grid)
    {
        // Numeric keys are measured in the numeric font, so the measured width matches the font
        // the cell renders with.
        var w = MeasureText(text, bold, IsNumericKey(key));
        if (!_measure.TryGetValue(key, out var cur) || w > cur) _measure[key] = w;
    }
    private double MeasureText(string text, bool bold, bool numeric)
        => _widthCache.Width(text, CellFamilyName(numeric), bold);
    /// <summary>
    /// Same choice as CellFamily but returns the name, which serves as the width cache key.
    /// </summary>
    private string CellFamilyName(bool numeric) => _familyName.Length > 0 ? _familyName : (numeric ? "Consolas" : "Segoe UI");

    /// <summary>
    /// Adds a 6-pixel transparent strip on the right edge of a header column, above the other
    /// header content at z-index 10. Each grip's drag state lives in its own closure.
    /// </summary>
    private void AddResizeGrip(Grid header, int colIndex, string key)
    {
        var grip = new Border { Width = 6, Background = Brushes.Transparent, Cursor = Cursors.SizeWE, HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(grip, colIndex); Panel.SetZIndex(grip, 10);
        double startX = 0, startW = 0; bool dragging = false;
        // The start width is the stored width, or DefaultWidthFor when the key has none yet;
        // capturing the mouse keeps moves arriving after the pointer leaves the narrow strip.
        grip.MouseLeftButtonDown += (_, e) => { dragging = true; startX = e.GetPosition(header).X; startW = _widths.TryGetValue(key, out var w) ? w : DefaultWidthFor(key); grip.CaptureMouse(); e.Handled = true; };
        // New width is the start width plus the horizontal travel, floored: a start of 100 dragged
        // 80 pixels left gives 36, not 20.
        grip.MouseMove += (_, e) => { if (!dragging) return; var dx = e.GetPosition(header).X - startX; _widths[key] = Math.Max(MinWidthFor(key), startW + dx); ApplyWidths(); };
        grip.MouseLeftButtonUp += (_, e) => {
            if (!dragging) return; dragging = false; grip.ReleaseMouseCapture();
            // Stores the width only when it differs from the start, so a click on the grip with no
            // move writes nothing and raises no event.
            if (_widths.TryGetValue(key, out double w) && w != startW) { _ds!.SetNavigatorColumnWidth(PersistKey(key), w); ColumnWidthsChanged?.Invoke(); }  // per key
            e.Handled = true;
        };
        header.Children.Add(grip);
    }

    private int TypeColIndex => 2 + _descNames.Count;          // number, name, desc0..n-1, then Type (n may be 0)
    /// <summary>
    /// Number of optional columns between Type and Count: Values and Missing come together with
    /// metadata, Order alone.
    /// </summary>
    private int MetaColCount => (_showMetadata ? 2 : 0) + (_showOrder ? 1 : 0);
    private int ValuesColIndex => TypeColIndex + 1;
    /// <summary>
    /// Example with one identifier and metadata on but order off: Type is 3, Values 4, Order 5,
    /// Missing 5 (Order has no column then), Count 6 and Formula 11.
    /// </summary>
    private int OrderColIndex => TypeColIndex + 1 + (_showMetadata ? 1 : 0);
    private int MissingColIndex => OrderColIndex + (_showOrder ? 1 : 0);
    private int StatColIndex => TypeColIndex + 1 + MetaColCount;
    /// <summary>
    /// Formula follows the five statistics columns.
    /// </summary>
    private int FormulaColIndex => StatColIndex + 5;

    /// <summary>
    /// Builds the header as one grid using the shared column definitions; each header text is
    /// placed at its computed index and measured bold, so each column is at least as wide as its
    /// header.
    /// </summary>
    private Border BuildHeader()
    {
        var g = new Grid { Margin = new Thickness(0) }; AddColumnDefs(g); AddColumnSeparators(g);
        Hints.SetAbove(g, true);
        FrameworkElement HeaderText(string t, bool right = false) => new TextBlock { Text = t, FontWeight = FontWeights.Bold, Margin = new Thickness(6, 5, 6, 5), FontFamily = CellFamily(false), FontSize = _fontSize, TextAlignment = right ? TextAlignment.Right : TextAlignment.Left };
        void Put2(UIElement e, int col) { Grid.SetColumn(e, col); g.Children.Add(e); }
        // Measured bold because header text renders bold.
        Put2(Hints.WithHint(HeaderText("#", true), "navigator.number"), 0); Measure("number", "#", true);
        var nameHeader = HeaderText(Loc.T("Name"));
        nameHeader.ContextMenu = BackgroundMenu();   // the header row is background: right-click there gets the same menu
        Hints.WithHint(nameHeader, "navigator.name");
        Put2(nameHeader, 1); Measure("name", "Name", true);
        // Identifier columns: a header cell per identifier, in stored order, before Type.
        var descHeaderCells = new List<FrameworkElement>();
        for (int d = 0; d < _descNames.Count; d++)
        {
            // Copies the loop index, since the for variable is one variable shared by every
            // iteration and the lambdas would otherwise all see its final value.
            int di = d;
            // Identifier names are editable in place; committing runs CommitRenameDescriptor,
            // whose false result reports a rejected name.
            var hdr = EditableCell(_descNames[d], CellFamily(false), text => CommitRenameDescriptor(di, text), bold: true);
            // Reads hdr.Tag when the Rename item is clicked, so whatever Action the cell holds at
            // that time begins the rename; if Tag holds no Action the item does nothing.
            hdr.ContextMenu = DescriptorHeaderMenu(di, () => (hdr.Tag as Action)?.Invoke());
            if (di == 0) Hints.WithHint(hdr, "navigator.identifiers");
            Put2(hdr, 2 + di); Measure("desc" + di, _descNames[d], true);
            descHeaderCells.Add(hdr);
            // The shared cell list is complete once the loop ends, and the drag handlers read it
            // only during a drag, so every header's bounds are available to each of them.
            WireDescriptorDrag(hdr, di, g, descHeaderCells);
        }
        var type = HeaderText(Loc.T("Type")); type.ContextMenu = BackgroundMenu();
        Hints.WithHint(type, "navigator.type");
        Put2(type, TypeColIndex); Measure("type", "Type", true);
        if (_showMetadata) { Put2(Hints.WithHint(HeaderText(Loc.T("Values")), "navigator.values"), ValuesColIndex); Measure("values", "Values", true); }
        if (_showOrder) { Put2(Hints.WithHint(HeaderText(Loc.T("Order")), "navigator.order"), OrderColIndex); Measure("order", "Order", true); }
        if (_showMetadata) { Put2(Hints.WithHint(HeaderText(Loc.T("Missing")), "navigator.missing"), MissingColIndex); Measure("missing", "Missing", true); }
        Put2(Hints.WithHint(HeaderText(Loc.T("Count"), right: true), "navigator.stats"), StatColIndex); Measure("count", "Count", true);
        Put2(HeaderText(Loc.T("Min"), right: true), StatColIndex + 1); Measure("min", "Min", true);
        Put2(HeaderText(Loc.T("Max"), right: true), StatColIndex + 2); Measure("max", "Max", true);
        Put2(HeaderText(Loc.T("Mean"), right: true), StatColIndex + 3); Measure("mean", "Mean", true);
        Put2(HeaderText(Loc.T("Std. Dev."), right: true), StatColIndex + 4); Measure("stdDev", "Std. Dev.", true);
        if (_showFormula) { Put2(Hints.WithHint(HeaderText(Loc.T("Formula")), "navigator.formula"), FormulaColIndex); Measure("formula", "Formula", true); }
        // Grips are added last and sit at the highest z-index, so they stay over the header text
        // they overlap.
        for (int c = 0; c < _colKeys.Count; c++) AddResizeGrip(g, c, _colKeys[c]);
        return new Border { Background = HeaderBg, BorderBrush = CellBorder, BorderThickness = new Thickness(0, 0, 0, 1), Child = g };
    }

    // Pale full-width title bar above each section.
    private Border SectionHeader(string title) => new()
    {
        Background = SectionBg, BorderBrush = CellBorder, BorderThickness = new Thickness(0, 0, 0, 1),
        Child = new TextBlock
        {
            Text = Loc.T(title), FontWeight = FontWeights.SemiBold, Foreground = Gray,
            Margin = new Thickness(8, 4, 8, 4),
        }
    };

    // A list of column indices laid out as rows sharing the header's widths; each row's drag handle
    // commits a reorder of this section's order on release.
    private StackPanel BuildSection(List<int> cols, bool isIdentifierSection)
    {
        // A transparent background, not a null one, makes the gaps between rows hit-testable.
        var panel = new StackPanel { Background = Brushes.Transparent };
        // A copy of the section's index order, shared by every row's drag handler; drag positions
        // are indices into this list.
        var capturedOrder = new List<int>(cols);
        for (int k = 0; k < cols.Count; k++) panel.Children.Add(BuildRow(cols[k], k, panel, capturedOrder, isIdentifierSection));
        return panel;
    }

    /// <summary>
    /// Pressing a row's handle captures the mouse, and vertical travel beyond 4 pixels turns the
    /// press into a drag. Every row uses the same _dragFrom, _dragStartPt and _dragging fields.
    /// </summary>
    private void WireRowDrag(UIElement handle, int col, StackPanel panel, int pos, List<int> order, bool isIdentifierSection)
    {
        handle.PreviewMouseLeftButtonDown += (_, e) => {
            // With Ctrl or Shift held, the press goes to ClickRow for selection and no capture is
            // taken.
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0) { ClickRow(col); e.Handled = true; return; }  // additive/range selection, no drag
            _dragFrom = pos; _dragStartPt = e.GetPosition(panel); _dragging = false; handle.CaptureMouse(); e.Handled = true;
        };
        // Losing capture mid-drag cancels it, resets the cursor and removes the indicator without
        // committing.
        handle.LostMouseCapture += (_, _) => { if (!_dragging) return; Mouse.OverrideCursor = null; HideIndicator(); _dragFrom = -1; _dragging = false; };
        handle.PreviewMouseMove += (_, e) => {
            if (_dragFrom < 0) return;
            var pt = e.GetPosition(panel); var dy = pt.Y - _dragStartPt.Y;
            if (!_dragging && Math.Abs(dy) > 4) { _dragging = true; Mouse.OverrideCursor = Cursors.Hand; }
            if (!_dragging) return;
            // Only the drag direction picks the slot: upward drops into the gap above the row
            // before the source, downward into the gap below the row after it, inside the section,
            // so one drag moves a row at most one place. Example: from 3 dragging down gives gap 5.
            int gap = dy < 0 ? Math.Max(_dragFrom - 1, 0) : Math.Min(_dragFrom + 2, order.Count);
            // Example: dragging up from position 0 gives gap 0, which CommitReorder treats as no
            // move.
            ShowIndicator(panel, RowDropIndicatorY(panel, _dragFrom, gap));
            e.Handled = true;
        };
        handle.PreviewMouseLeftButtonUp += (_, e) => {
            if (_dragFrom < 0) return;
            // The state is cleared before capture is released, so the LostMouseCapture that the
            // release raises sees _dragging false and does nothing.
            var from = _dragFrom; bool was = _dragging; _dragging = false; _dragFrom = -1; handle.ReleaseMouseCapture();
            Mouse.OverrideCursor = null;
            if (was)
            {
                var pt = e.GetPosition(panel); var dy = pt.Y - _dragStartPt.Y;
                int gap = dy < 0 ? Math.Max(from - 1, 0) : Math.Min(from + 2, order.Count);
                HideIndicator();
                // Queued so the reorder and Rebuild run after this mouse-up handler has returned,
                // not while this row element is still handling the event.
                Dispatcher.BeginInvoke(new Action(() => CommitReorder(order, from, gap, isIdentifierSection)));
                e.Handled = true;
            }
            else HideIndicator();
        };
    }

    // Type cell: shows the column's type; a double-click swaps in a ComboBox of the types to convert to.
    private FrameworkElement TypeCell(int col, string typeKey, bool isFormula)
    {
        // A static cell until you double-click — the combo appears on demand.
        var host = new Border { Background = Brushes.Transparent, Margin = new Thickness(4, 2, 4, 2), Padding = new Thickness(2, 1, 2, 1), ToolTip = Loc.T("Double-click to change the type") };
        // Formula columns show an "f() " prefix before the type label.
        host.Child = new TextBlock { Text = (isFormula ? "f() " : "") + TypeLabel(typeKey), FontFamily = CellFamily(false), FontSize = _fontSize, VerticalAlignment = VerticalAlignment.Center };
        return OpensOnDoubleClick(host, () =>
        {
            // A double-click while the combo is already showing does nothing, so the open editor
            // is not replaced.
            if (host.Child is ComboBox) return;
            var combo = BuildTypeCombo(col, typeKey, isFormula);
            host.Child = combo;
            // Loaded fires once the combo is in the tree, which is the earliest point at which
            // opening the drop-down takes effect.
            combo.Loaded += (_, _) => combo.IsDropDownOpen = true;   // a double-click opens it right away
        });
    }

    private static string TypeLabel(string typeKey) => ColumnTypeLabels.Label(typeKey);

    /// <summary>
    /// ColumnRename.Commit returns null on success or a message when the name is rejected; a
    /// rejection shows that message as a warning and returns false. On success it refreshes and
    /// raises the event without calling Rebuild here.
    /// </summary>
    private bool CommitRename(int col, string text)
    {
        var reason = ColumnRename.Commit(_ds!, col, text);
        if (reason != null) { MessageBox.Show(Window.GetWindow(this), reason, Loc.T("Rename Column"), MessageBoxButton.OK, MessageBoxImage.Warning); return false; }
        _ds!.RefreshColumns(); ColumnsRefreshRequested?.Invoke(); return true;
    }

    /// <summary>
    /// On failure the message is chosen from the text alone: blank text gets the empty-name message
    /// and anything else gets the already-in-use message. On success the identifier names are
    /// re-read.
    /// </summary>
    private bool CommitRenameDescriptor(int index, string text)
    {
        if (_ds!.RenameDescriptorRow(index, text)) { _ds.RefreshColumns(); _descNames = _ds.DescriptorRowNames(); ColumnsRefreshRequested?.Invoke(); return true; }
        var reason = string.IsNullOrWhiteSpace(text) ? Loc.T("The column identifier name can't be empty.") : Loc.T("That column identifier name is already in use.");
        MessageBox.Show(Window.GetWindow(this), Loc.T(reason), Loc.T("Rename Column Identifier"), MessageBoxButton.OK, MessageBoxImage.Warning);
        return false;
    }

    /// <summary>
    /// Example: order [4, 5, 6, 7], from 1, gap 3 removes 5, places it at 2 and gives [4, 6, 5, 7].
    /// The other section's indices are then joined to form the full order.
    /// </summary>
    private void CommitReorder(List<int> order, int from, int gap, bool isIdentifierSection)
    {
        var newOrder = new List<int>(order);
        var moved = newOrder[from]; newOrder.RemoveAt(from);
        int pos = from < gap ? gap - 1 : gap; pos = Math.Clamp(pos, 0, newOrder.Count);
        // A position equal to the source means no move, so the dataset is left untouched.
        if (pos == from) return;
        newOrder.Insert(pos, moved);
        // Rebuild the full index order: identifier indices first, then the data indices.
        var identIndices = new List<int>(); var dataIndices = new List<int>();
        // Splits the current positions by the identifier flag in ascending order; identifiers
        // always come first in the full order.
        for (int i = 0; i < _ds!.ColumnCount; i++) (_ds.ColumnIsIdentifier(i) ? identIndices : dataIndices).Add(i);
        var fullOrder = isIdentifierSection ? newOrder.Concat(dataIndices).ToList() : identIndices.Concat(newOrder).ToList();
        // Nothing refreshes unless ReorderColumns reports success.
        if (_ds.ReorderColumns(fullOrder)) { _ds.RefreshColumns(); ColumnsRefreshRequested?.Invoke(); Rebuild(); }
    }

    /// <summary>
    /// Shared row-drag state; _dragFrom is -1 when no handle is pressed.
    /// </summary>
    private int _dragFrom = -1; private Point _dragStartPt; private bool _dragging;
    /// <summary>
    /// At most one row insertion indicator exists at a time, tied to the panel that holds it.
    /// </summary>
    private InsertionAdorner? _indicator; private StackPanel? _indicatorHost;
    private int _descDragFrom = -1; private Point _descDragStartPt; private bool _descDragging;
    private InsertionAdorner? _descIndicator; private Grid? _descIndicatorHost;
    /// <summary>
    /// Reuses the indicator when it already belongs to this panel; otherwise it removes the old one
    /// and adds a new one to this panel's adorner layer. With no adorner layer nothing is shown.
    /// </summary>
    private void ShowIndicator(StackPanel panel, double y)
    {
        if (_indicator == null || _indicatorHost != panel)
        {
            HideIndicator();
            var layer = AdornerLayer.GetAdornerLayer(panel); if (layer == null) return;
            _indicator = new InsertionAdorner(panel); _indicatorHost = panel; layer.Add(_indicator);
        }
        _indicator.SetY(y);
    }
    /// <summary>
    /// Safe to call repeatedly; it does nothing when no indicator is showing.
    /// </summary>
    private void HideIndicator()
    {
        if (_indicator != null && _indicatorHost != null) { AdornerLayer.GetAdornerLayer(_indicatorHost)?.Remove(_indicator); _indicator = null; _indicatorHost = null; }
    }

    // The Navigator's background right-click menu: Add Column… and Add Column Identifier…,
    // plus Set Parameter Labeling… once the dataset has column identifiers.
    private ContextMenu BackgroundMenu()
    {
        // Built fresh on each call, so whether Set Parameter Labeling appears depends on the
        // identifiers present when the menu is built. Needs a loaded dataset.
        var m = new ContextMenu();
        m.Items.Add(MakeMenuItem("Add Column…", () => AddColumn()));
        m.Items.Add(MakeMenuItem("Add Column Identifier…", () => AddDescriptor()));
        if (_ds!.HasColumnIdentifiers) m.Items.Add(MakeMenuItem("Set Parameter Labeling…", () => SetParameterLabeling()));
        return m;
    }

    /// <summary>
    /// Called with the chosen action's label, the right-clicked column and the target columns; when
    /// it is null, those actions do nothing.
    /// </summary>
    public Action<string, int, IReadOnlyList<int>>? RunDataAction { get; set; }
    // The selected columns, in ascending order.
    public IReadOnlyList<int> SelectedColumns() =>
        _selection.OrderBy(c => c).ToList();

    // The columns behind a right-click on one column: the selection when the click lands inside it,
    // else the single column.
    private void PopulateRowMenu(ContextMenu m, int col)
    {
        // The single menu instance is emptied first so items from the previous opening do not pile
        // up.
        m.Items.Clear();
        if (_ds == null) return;
        var targets = _ds.SelectionTargets(col, _selection);
        // An empty target list falls back to just the clicked column.
        if (targets.Count == 0) targets = [col];
        void Run(string label) => RunDataAction?.Invoke(label, col, targets);
        DataGridContextMenu.PopulateNavigator(m, (Action<string>)Run, new NavigatorRowExtras(
            targets.Count,
            () => AddDescriptor(),
            () => MoveTo(targets, toStart: true),
            () => MoveTo(targets, toStart: false),
            () => DeleteColumns(targets)), _ds.ColumnCount);
        DataGridContextMenu.SyncColumnSection(m, _ds, col);
    }

    private ContextMenu DescriptorHeaderMenu(int index, Action beginRename)
    {
        var m = new ContextMenu();
        m.Items.Add(MakeMenuItem("Add Column Identifier…", () => AddDescriptor()));
        m.Items.Add(MakeMenuItem("Rename…", beginRename));
        // Loc.Fill puts the identifier's name into the "%@" placeholder.
        m.Items.Add(MakeMenuItem(Loc.Fill("Delete “%@”…", _descNames[index]), () => DeleteDescriptor(index)));
        // Move Left is disabled on the first identifier and Move Right on the last, so neither
        // passes an index out of range.
        var left = MakeMenuItem("Move Left", () => MoveDescriptor(index, index - 1)); left.IsEnabled = index > 0;
        var right = MakeMenuItem("Move Right", () => MoveDescriptor(index, index + 1)); right.IsEnabled = index < _descNames.Count - 1;
        m.Items.Add(left);
        m.Items.Add(right);
        m.Items.Add(new Separator());
        m.Items.Add(MakeMenuItem("Set Parameter Labeling…", () => SetParameterLabeling()));
        return m;
    }

    /// <summary>
    /// Uses the header exactly as given, without localizing it.
    /// </summary>
    private static MenuItem MakeMenuItemRaw(string header, Action action)
    {
        var item = new MenuItem { Header = header };
        item.Click += (_, _) => action();
        return item;
    }
    /// <summary>
    /// Localizes the header through Loc.T before showing it.
    /// </summary>
    private static MenuItem MakeMenuItem(string header, Action action)
    {
        var item = new MenuItem { Header = Loc.T(header) };
        item.Click += (_, _) => action();
        return item;
    }

    private void AddColumn()
    {
        if (_ds == null) return;
        var dlg = new AddColumnDialog(_ds) { Owner = Window.GetWindow(this) };
        // The dataset is refreshed and the view rebuilt only when the dialog returns true.
        if (dlg.ShowDialog() == true)
        {
            _ds.RefreshColumns();
            ColumnsRefreshRequested?.Invoke();
            Rebuild();
        }
    }

    private void AddDescriptor()
    {
        if (_ds == null) return;
        var dlg = new AddColumnIdentifierDialog(_ds) { Owner = Window.GetWindow(this) };
        if (dlg.ShowDialog() == true)
        {
            _ds.RefreshColumns();
            ColumnsRefreshRequested?.Invoke();
            Rebuild();
        }
    }

    // Deletes one column identifier after confirmation — its values go from every column.
    private void DeleteDescriptor(int index)
    {
        if (_ds == null) return;
        // Any answer other than OK, including closing the box, leaves the identifier in place.
        if (MessageBox.Show(Window.GetWindow(this), Loc.T("Per-column values for this identifier will be permanently removed across every column."), Loc.T("Delete column identifier \"{0}\"?", _descNames[index]), MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) return;
        if (_ds.RemoveDescriptorRow(index)) { _ds.RefreshColumns(); ColumnsRefreshRequested?.Invoke(); Rebuild(); }
    }

    private void MoveDescriptor(int from, int to)
    {
        if (_ds == null) return;
        // from and to are the identifier's current and final indices; the view rebuilds only when
        // the dataset reports a move.
        if (_ds.MoveDescriptorRow(from, to)) { _ds.RefreshColumns(); ColumnsRefreshRequested?.Invoke(); Rebuild(); }
    }

    // Dragging an identifier header reorders that identifier among the others; where the pointer's x
    // sits decides the slot.
    private void WireDescriptorDrag(FrameworkElement hdr, int di, Grid headerGrid, List<FrameworkElement> cells)
    {
        // A press only records the start: it takes no capture and does not mark the event handled,
        // so an ordinary click or double-click still reaches the cell.
        hdr.PreviewMouseLeftButtonDown += (_, e) =>
        {
            if (hdr is System.Windows.Controls.TextBox tb && !tb.IsReadOnly) return;   // an open inline editor owns its mouse
            _descDragFrom = di;
            _descDragStartPt = e.GetPosition(headerGrid);
            _descDragging = false;
        };
        hdr.PreviewMouseMove += (_, e) =>
        {
            // Only the header where the press started reacts to moves.
            if (_descDragFrom != di) return;
            var pos = e.GetPosition(headerGrid);
            // A drag needs at least two identifiers and more than 4 pixels of horizontal travel;
            // capture is taken only at that point.
            if (!_descDragging && _descNames.Count > 1 && Math.Abs(pos.X - _descDragStartPt.X) > 4)
            {
                _descDragging = true;
                Mouse.OverrideCursor = Cursors.UpArrow;
                hdr.CaptureMouse();
            }
            if (_descDragging)
            {
                // The dragged header is left out; k ends as the number of other headers whose
                // midpoint lies left of the pointer.
                var nonSelected = Enumerable.Range(0, _descNames.Count).Where(j => j != di).ToList();
                double x = pos.X;
                int k = 0;
                for (; k < nonSelected.Count; k++)
                {
                    double mid = (cells[nonSelected[k]].TranslatePoint(new Point(0, 0), headerGrid).X
                                  + cells[nonSelected[k]].TranslatePoint(new Point(cells[nonSelected[k]].ActualWidth, 0), headerGrid).X) / 2;
                    if (x < mid) break;
                }
                ShowDescIndicator(headerGrid, k == nonSelected.Count
                    ? cells[nonSelected[k - 1]].TranslatePoint(new Point(cells[nonSelected[k - 1]].ActualWidth, 0), headerGrid).X
                    : cells[nonSelected[k]].TranslatePoint(new Point(0, 0), headerGrid).X);   // drop before whichever header the pointer is over
                e.Handled = true;
            }
        };
        hdr.PreviewMouseLeftButtonUp += (_, e) =>
        {
            var from = _descDragFrom;
            bool was = _descDragging;
            _descDragFrom = -1;
            _descDragging = false;
            hdr.ReleaseMouseCapture();   // capture taken at threshold — a no-op otherwise
            Mouse.OverrideCursor = null;
            if (was)
            {
                var pos = e.GetPosition(headerGrid);
                var nonSelected = Enumerable.Range(0, _descNames.Count).Where(j => j != from).ToList();
                int k = 0;
                while (k < nonSelected.Count && pos.X >= (cells[nonSelected[k]].TranslatePoint(new Point(0, 0), headerGrid).X + cells[nonSelected[k]].TranslatePoint(new Point(cells[nonSelected[k]].ActualWidth, 0), headerGrid).X) / 2) k++;
                // Insert slot in the full identifier list: k counts non-dragged headers whose
                // midpoint lies left of the pointer. Past the last header the slot is one after
                // it. Example: 3 identifiers, drag 0 to the far right, so nonSelected is [1,2] and
                // the slot is 3.
                int to = k == nonSelected.Count ? nonSelected.Last() + 1 : nonSelected[k];
                // MoveDescriptorRow takes the index the identifier ends at, as Move Left and Move
                // Right pass it, so a slot past the source shifts down by one: the slot 3 above
                // gives 2.
                if (to > from) to--;
                // Clamped to the valid identifier range before the move.
                to = Math.Max(0, Math.Min(_descNames.Count - 1, to));
                HideDescIndicator();
                // Queued for the same reason as the row drop: the move and Rebuild run after this
                // handler returns.
                Dispatcher.BeginInvoke(new Action(() => MoveDescriptor(from, to)));
                e.Handled = true;
            }
            else HideDescIndicator();
        };
        // Losing capture mid-drag cancels it without moving anything.
        hdr.LostMouseCapture += (_, _) => { if (!_descDragging) return; Mouse.OverrideCursor = null; HideDescIndicator(); _descDragFrom = -1; _descDragging = false; };
    }
    /// <summary>
    /// Horizontal counterpart of ShowIndicator, with one indicator tied to the header grid.
    /// </summary>
    private void ShowDescIndicator(Grid grid, double x)
    {
        if (_descIndicator == null || _descIndicatorHost != grid)
        {
            HideDescIndicator();
            var layer = AdornerLayer.GetAdornerLayer(grid);
            if (layer == null) return;
            _descIndicator = new InsertionAdorner(grid);
            _descIndicatorHost = grid;
            layer.Add(_descIndicator);
        }
        _descIndicator.SetX(x);
    }
    private void HideDescIndicator()
    {
        if (_descIndicator != null && _descIndicatorHost != null)
        {
            AdornerLayer.GetAdornerLayer(_descIndicatorHost)?.Remove(_descIndicator);
            _descIndicator = null;
            _descIndicatorHost = null;
        }
    }

    public void SetParameterLabeling()
    {
        if (_ds == null) return;
        var dlg = new SetParameterLabelingDialog(_ds) { Owner = Window.GetWindow(this) };
        // On OK it raises the refresh event and rebuilds.
        if (dlg.ShowDialog() == true) { ColumnsRefreshRequested?.Invoke(); Rebuild(); }
    }

    // Double-click the Formula cell: opens the formula editor for the column.
    public void EditFormula(int col)
    {
        if (_ds == null) return;
        var dlg = new FormulaEditDialog(_ds, col) { Owner = Window.GetWindow(this) };
        // The dataset is refreshed and the view rebuilt only when the editor returns true.
        if (dlg.ShowDialog() == true) { _ds.RefreshColumns(); ColumnsRefreshRequested?.Invoke(); Rebuild(); }
    }

    // Moves the given columns to the start or to the end.
    private void MoveTo(IReadOnlyList<int> cols, bool toStart)
    {
        // No dataset or an empty list is a no-op; the view changes only when MoveColumns reports
        // success.
        if (_ds == null || cols.Count == 0) return;
        if (_ds.MoveColumns(cols, toStart)) { _ds.RefreshColumns(); ColumnsRefreshRequested?.Invoke(); Rebuild(); }
    }

    private FrameworkElement MetadataCell(string text, string measureKey, bool mono, Action onOpen)
    {
        // Empty text shows a gray "None" in the text font, with no tooltip.
        bool empty = text.Length == 0;
        var shown = empty ? Loc.T("None") : text;
        // Only the first 48 text elements are measured, so one very long value widens the column
        // no further than that; the full text is in the tooltip.
        Measure(measureKey, TextElements.Prefix(shown, 48));
        var tb = new TextBlock { Text = shown, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(6, 3, 6, 3), FontFamily = CellFamily(mono && !empty), FontSize = _fontSize, Foreground = empty ? DataDialogUi.Gray : Brushes.Black, ToolTip = empty ? null : text, Background = Brushes.Transparent };
        return OpensOnDoubleClick(tb, onOpen);
    }

    private FrameworkElement OrderCell(int col)
    {
        // "Ordered" or "None" where an order applies (blank otherwise); a double-click there opens the
        // order definition.
        string state = _ds!.ColumnOrderState(col);
        // "ordered" shows Ordered in black; "notApplicable" shows nothing; any other state shows a
        // gray None.
        bool ordered = state == "ordered";
        bool applicable = state != "notApplicable";
        string shown = !applicable ? "" : ordered ? Loc.T("Ordered") : Loc.T("None");
        Measure("order", shown);
        var tb = new TextBlock { Text = shown, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(6, 3, 6, 3), FontFamily = CellFamily(false), FontSize = _fontSize, Foreground = ordered ? Brushes.Black : DataDialogUi.Gray, Background = Brushes.Transparent };
        // A cell with no applicable order gets no double-click editor.
        return applicable ? OpensOnDoubleClick(tb, () => EditDefinition(col, "order")) : tb;
    }

    // Missing: the effective spec shown bare, with a light capsule marking its provenance — "From dataset" / "From column" /
    // "All counted" / no capsule for None.
    private FrameworkElement MissingCell(int col)
    {
        var spec = _ds!.MissingSummary(col);
        string provenance = _ds.ColumnMissingProvenance(col);
        string capsule = provenance switch { "inherited" => Loc.T("From dataset"), "explicit" => Loc.T("From column"), "countsAll" => Loc.T("All counted"), _ => "" };
        bool none = provenance == "none";
        // Examples: an empty spec with "inherited" shows "From dataset" as plain text with no
        // capsule; spec "-99" with "explicit" shows "-99" plus a "From column" capsule and is
        // measured as "-99 From column".
        string shown = spec.Length > 0 ? spec : (none ? Loc.T("None") : capsule);   // bare "None" when nothing at all applies
        Measure("missing", spec.Length > 0 && capsule.Length > 0 ? $"{shown} {capsule}" : shown);
        var panel = new DockPanel
        {
            Margin = new Thickness(6, 3, 6, 3), Background = Brushes.Transparent,
        };
        // Provenance capsule at the right.
        if (spec.Length > 0 && capsule.Length > 0)
        {
            // The capsule text is 2 points smaller than the cell font, but never below 8.
            var pill = new Border { Background = new SolidColorBrush(Color.FromArgb(38, 0x88, 0x88, 0x88)), CornerRadius = new CornerRadius(3), Padding = new Thickness(3, 0, 3, 0), Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Child = new TextBlock { Text = capsule, FontSize = Math.Max(_fontSize - 2, 8), Foreground = DataDialogUi.Gray } };
            DockPanel.SetDock(pill, Dock.Right);
            panel.Children.Add(pill);
        }
        // The monospace font is used only when an actual spec is shown.
        panel.Children.Add(new TextBlock { Text = shown, TextTrimming = TextTrimming.CharacterEllipsis, FontFamily = CellFamily(spec.Length > 0), FontSize = _fontSize, Foreground = none ? DataDialogUi.Gray : Brushes.Black, ToolTip = spec.Length > 0 ? spec : null, VerticalAlignment = VerticalAlignment.Center });
        return OpensOnDoubleClick(panel, () => EditDefinition(col, "missing"));
    }

    // Every in-place editor opens on a double-click.
    private static FrameworkElement OpensOnDoubleClick(FrameworkElement cell, Action open)
        => new NavigatorEditorCell(open, FocusedCellBrush) { Child = cell };
    // Opens the definition dialog for the clicked column, or for the selection it lies in.
    private void EditDefinition(int col, string section)
    {
        if (_ds == null) return;
        // The targets are the selection when the clicked column lies in it, else the clicked
        // column alone.
        var targets = _ds.SelectionTargets(col, _selection);
        if (targets.Count == 0) targets = [col];
        var dlg = new ColumnDefinitionDialog(_ds, col, targets, section) { Owner = Window.GetWindow(this) };
        if (dlg.ShowDialog() == true) { _ds.RefreshColumns(); ColumnsRefreshRequested?.Invoke(); Rebuild(); }
    }

    // Deletes the given columns after confirmation; at least one column must remain.
    private void DeleteColumns(IReadOnlyList<int> cols)
    {
        if (_ds == null || cols.Count == 0) return;
        // Example: with 3 columns and 3 targets it returns with no message, since no column would
        // remain.
        if (_ds.ColumnCount - cols.Count < 1) return;   // keep at least one
        var msg = cols.Count == 1 ? Loc.T("All values in this column will be permanently removed.")
                : Loc.T("All values in these columns will be permanently removed.");
        var heading = cols.Count == 1 ? Loc.T("Delete column \"{0}\"?", _ds.ColumnNames[cols[0]]) : Loc.T("Delete {0} columns?", cols.Count);
        if (MessageBox.Show(Window.GetWindow(this), msg, heading, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) return;
        // The selection is cleared because its ids may name deleted columns.
        if (_ds.RemoveColumns(cols) > 0) { ClearSelection(); _ds.RefreshColumns(); ColumnsRefreshRequested?.Invoke(); Rebuild(); }
    }

    private void OnRowMenuOpened(object s, RoutedEventArgs e)
    {
        // With no dataset or a stale column index, the menu opens with whatever items it already
        // holds.
        if (_ds == null || _rowMenuColumn < 0 || _rowMenuColumn >= _ds.ColumnCount) return;
        PopulateRowMenu(_rowMenu, _rowMenuColumn);
    }

    private void OnBackgroundMouseDown(object s, MouseButtonEventArgs e)
    {
        // A background click clears the selection and repaints; when nothing is selected it skips
        // the repaint.
        if (_selectionIds.Count == 0) return;
        ClearSelection();
        RepaintSelection();
    }
}
