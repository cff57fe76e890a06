using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Panels;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// Displays a native ReportTable with counts, percentages, multi-level headers, and p-values.
/// </summary>
public sealed partial class ReportView : UserControl
{
    public ReportView()
    {
        // Deferred report cards render before they are in the visual tree and can't see the
        // panels' text size; redraw once mounted so the figures match the card.
        Loaded += (_, _) => RedrawAtCardTextSize();
    }

    /// <summary>The hosting panel's body text size, found in the visual or logical tree (menu popups
    /// mount detached, where the visual-tree walk falls through to the logical parent).</summary>
    private double CardTextSize()
    {
        // Walk visual parents first and fall back to logical parents, so a report inside a
        // detached menu popup still finds its AnalysisPanel. With no panel anywhere up the chain,
        // the saved preference size applies.
        for (DependencyObject? o = this; o != null; o = System.Windows.Media.VisualTreeHelper.GetParent(o)
            ?? LogicalTreeHelper.GetParent(o))
        {
            if (o is Panels.AnalysisPanel p) return p.ReportBodySize;
        }
        return Model.Preferences.Load().ReportFontSize;
    }

    private void RedrawAtCardTextSize()
    {
        if (_table == null) return;
        var size = CardTextSize();
        // A change under 0.01 is treated as no change, so mounting at the same size skips a full
        // re-render.
        if (System.Math.Abs(size - _fontSize) < 0.01) return;
        _fontSize = size;
        Render();
    }

    public StratumWin.Native.ReportTable? CurrentTable { get; private set; }
    public HashSet<string> HiddenColumnKeys { get; set; } = new();
    public List<string> ColumnOrderKeys { get; set; } = new();
    public Action<HashSet<string>>? SetHiddenColumns;
    public Action<List<string>>? SetColumnOrder;
    /// <summary>Supplies the report's heading when a table is loaded; null omits it.</summary>
    public Func<string>? Heading { get; set; }
    /// <summary>The analysis section this report belongs to; keys column overrides per section.</summary>
    public string SectionKey { get; set; } = "";
    /// <summary>A human label for the section (category + analysis) for deep search results.</summary>
    public string SectionLabel { get; set; } = "";
    /// <summary>Right-click menu for a single data cell, given its position and visible column key;
    /// null to omit (embedded report cards).</summary>
    public Func<string, string, System.Windows.Controls.ContextMenu>? DataCellContextMenu;
    /// <summary>Right-click menu for a row heading, given its visible-row index;
    /// null to omit (embedded report cards).</summary>
    public Func<int, System.Windows.Controls.ContextMenu>? RowContextMenu;
    /// <summary>Extra entries for the column-header "⊞" menu (e.g. "Show as Number Card");
    /// called at menu-open time. Null omits.</summary>
    public Func<System.Windows.Controls.MenuItem>? HeaderMenuExtra;
    public bool Embedded { get; set; }
    /// <summary>Set once the user has sorted this report.</summary>
    public bool UserHasSorted { get; private set; }
    private double _fontSize = 12;
    private StratumWin.Native.ReportTable? _table;
    private string? _banner;   // Study metadata banner displayed above the table
    private string? _heading;  // The analysis's own heading displayed above the table
    private string? _sortKey;
    private int _lastCol = -1;
    private int _lastRow = -1;
    private bool _sortAscending;
    private readonly HashSet<int> _groupBoundaryRows = new();
    private readonly HashSet<int> _sectionBreakRows = new();
    private readonly List<(string key, Border cell)> _headerCells = new();
    private Grid? _grid;
    private bool _reorderEnabled;
    private Point _dragStart;
    private string? _dragCandidateKey;
    private string? _draggingKey;
    private Border? _dragCell;
    private System.Windows.Documents.AdornerLayer? _adornerLayer;
    private InsertionLineAdorner? _insertionAdorner;
    private const double ReorderThreshold = 6;
    private int _insertionIndex = -1;
    private StratumWin.Native.ReportTableGeometry.Layout? _layout;
    private StratumWin.Native.ReportTableGeometry.Metrics? _labelMetrics;
    private double _bandHeight;
    private Canvas? _canvas;
    private ScrollViewer? _scroll;
    private StratumWin.Native.ReportTableGeometry.Window _builtWindow;
    private bool _hasBuiltWindow;
    private readonly Dictionary<int, List<string>> _drawnRowLabels = new();
    private List<int> _visColumns = new();
    private List<int> _rowOrder = new();

    public void SetInitialSort(string? sortKey, bool ascending)
    {
        _sortKey = sortKey;
        _sortAscending = ascending;
    }

    /// <summary>The active sort column's key, or null when unsorted (deep-search ordering).</summary>
    public string? CurrentSortKey => _sortKey;

    /// <summary>Width of the rules between data columns, header cells included.</summary>
    internal const double ColumnRuleWidth = 1;
    private const double HeaderRuleWidth = 1.5;
    private const double RowDividerWidth = 1;
    private const double OuterBorderWidth = 1.5;

    /// <summary>Slack by which a cell may outgrow its text allowance.</summary>
    internal const double RowRuleAllowance = 1.5;

    /// <summary>Spacing between a header label and its sort glyph.</summary>
    internal const double SortGlyphGap = 3;

    /// <summary>Load a full report from the native engine.</summary>
    public void Load(StratumWin.Native.ReportTable rt)
    {
        Load(rt, null);
    }

    /// <summary>Load a full report with an optional study-metadata banner line shown above the table.</summary>
    public void Load(StratumWin.Native.ReportTable rt, string? banner)
    {
        CurrentTable = rt;
        _table = rt;
        _banner = banner;
        _heading = Heading?.Invoke();
        _fontSize = CardTextSize();
        // A stored key may no longer address any column or row-label column in the new table, so
        // drop it rather than sort by a missing key.
        if (_sortKey != null && !SortKeyExists(rt, _sortKey)) _sortKey = null;
        Render();
    }

    /// <summary>The report's own heading line.</summary>
    public static System.Windows.Controls.TextBlock HeadingLine(string text, double reportFontSize, double belowGap = 10) =>
        new()
        {
            Text = text,
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
            FontSize = ReportHeadingMetrics.HeadingFontSize((float)reportFontSize),
            FontWeight = StratumTheme.ReportEmphasisWeight,
            Foreground = Brushes.Black,
            Margin = new Thickness(0, 0, 0, belowGap),
        };

    /// <summary>A stored sort key must address a column or row-label column. Card reorders
    /// and regenerated reports can change what that key addresses.</summary>
    private static bool SortKeyExists(StratumWin.Native.ReportTable rt, string key) =>
        rt.Columns.Any(c => c.SortKey == key) || rt.RowLabelSortKeys.Any(k => k == key);

    /// <summary>Outer border around the cell host, with heading, banner and footnotes, wrapped
    /// in a scroll viewer unless embedded.</summary>
    private FrameworkElement FrameAndHost(StratumWin.Native.ReportTable rt, FrameworkElement cellHost)
    {
        // Outer thin border around the entire table
        var outerBorder = new Border
        {
            BorderBrush = OuterBorderBrush,
            BorderThickness = new Thickness(OuterBorderWidth),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            UseLayoutRounding = true,
            SnapsToDevicePixels = true,
            Child = cellHost,
        };

        var footnotes = rt.Footnotes ?? [];

        FrameworkElement inner = outerBorder;
        // A non-null Heading callback alone forces the stacked layout, even when it returned an
        // empty heading, because the rows line below is still added.
        if (!string.IsNullOrEmpty(_banner) || !string.IsNullOrEmpty(_heading) || footnotes.Count > 0 || Heading != null)
        {
            // Heading and banner stack above the table, footnotes below it.
            var stack = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };
            var emphasisSize = ReportHeadingMetrics.HeadingFontSize((float)_fontSize);
            if (!string.IsNullOrEmpty(_heading))
                stack.Children.Add(HeadingLine(_heading, _fontSize, !string.IsNullOrEmpty(_banner) ? 4 : 10));
            if (Heading != null)
                stack.Children.Add(Charts.CardRowsLineLabel.UnderReportHeading(
                    stack.Children.Count > 0 ? stack.Children[0] as TextBlock : null,
                    _fontSize, !string.IsNullOrEmpty(_banner) ? 4 : 10));
            if (!string.IsNullOrEmpty(_banner))
            {
                stack.Children.Add(new TextBlock
                {
                    Text = _banner,
                    FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
                    FontSize = emphasisSize,
                    FontWeight = StratumTheme.ReportEmphasisWeight,
                    Foreground = Brushes.Black,
                    Margin = new Thickness(0, 0, 0, 6),
                });
                // A thin gray rule separates the banner from the counts that follow.
                stack.Children.Add(new Border
                {
                    Height = 0.5,
                    Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(64, 0, 0, 0)),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Margin = new Thickness(0, 0, 0, 16),
                });
            }
            // Without footnotes the bordered table sits directly in the stack. With footnotes it
            // goes into a ReportFootnoteStack together with its notes.
            if (footnotes.Count == 0)
            {
                stack.Children.Add(inner);
            }
            else
            {
                var footStack = new ReportFootnoteStack
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                };
                footStack.Children.Add(inner);
                foreach (var fn in footnotes)
                    footStack.Children.Add(new TextBlock
                    {
                        Text = fn,
                        FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
                        FontSize = 11,
                        Foreground = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(85, 85, 85)),
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 4, 0, 0),
                    });
                stack.Children.Add(footStack);
            }
            inner = stack;
        }

        // Embedded reports get no ScrollViewer, so in RenderVirtual _scroll ends up null and no
        // scroll-driven refresh is wired.
        if (Embedded)
        {
            inner.HorizontalAlignment = HorizontalAlignment.Left;
            return inner;
        }
        return new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(16),
            Content = inner,
        };
    }

    /// <summary>Windowed rendering: only the visible cell slice renders (RefreshVisibleCells).
    /// Returns false when the table should not or cannot be virtualized.</summary>
    private bool RenderVirtual(StratumWin.Native.ReportTable rt,
                               List<int> vis, List<int> order)
    {
        // Embedded reports are never virtualized; they always take the caller's non-virtual path
        // when this returns false.
        if (Embedded || !ReportTableGeometry.ShouldVirtualize(order.Count, vis.Count,
                rt.RowLabelTitles.Count))
            return false;
        var facts = rt.GeometryFacts;
        // Geometry facts must match the table's column and row-label counts one for one; any
        // mismatch falls back to the non-virtual path instead of resolving against stale facts.
        if (facts.DataColumns.Count != rt.Columns.Count ||
            facts.LabelColumns.Count != rt.RowLabelTitles.Count)
            return false; // Stale facts

        var textItems = vis.Select(i => rt.Columns[i].Key).ToList();
        var metrics = ReportTableMetrics.Metrics(facts, _fontSize, this);
        _labelMetrics = metrics;
        _drawnRowLabels.Clear();
        var layout = ReportTableGeometry.Resolve(facts, textItems, metrics);
        // A missing layout or a zero width also falls back, leaving _layout as it was.
        if (layout == null || layout.TotalWidth <= 0) return false;
        _layout = layout;
        // Header rows share the header height minus the header rule equally across HeaderBandCount
        // + 1 rows. For example, HeaderHeight 61.5 with 2 bands gives (61.5 - 1.5) / 3 = 20 per
        // row.
        _bandHeight = (layout.HeaderHeight - HeaderRuleWidth) / (layout.HeaderBandCount + 1);
        _visColumns = vis;
        _rowOrder = order;
        // Index of the last grid column: the row-label columns come first, then the visible data
        // columns. For example, 2 labels and 5 columns give 6.
        _lastCol = rt.RowLabelTitles.Count + vis.Count - 1;
        // Index of the last grid row. Header rows number HeaderBandCount + 1, so the last body row
        // is bands + 1 + rows - 1. For example, 2 bands and 10 rows give 12.
        _lastRow = layout.HeaderBandCount + order.Count;
        // Column dragging is off in windowed mode. With _grid null, the header drag handlers
        // return at once.
        _reorderEnabled = false;
        _grid = null;

        var canvas = new Canvas
        {
            Width = layout.TotalWidth,
            Height = layout.TotalHeight,
            Background = Brushes.Transparent,
        };
        _canvas = canvas;
        var host = FrameAndHost(rt, canvas);
        _scroll = host as ScrollViewer;
        Content = host;
        if (_scroll != null)
        {
            // Every scroll or resize recomputes which slice of cells is on screen.
            _scroll.ScrollChanged += (_, _) => RefreshVisibleCells();
            _scroll.SizeChanged += (_, _) => RefreshVisibleCells();
        }
        // Refresh again once the canvas is loaded, because before that the viewport size is not
        // yet known.
        canvas.Loaded += (_, _) => RefreshVisibleCells();
        RefreshVisibleCells();
        return true;
    }

    /// <summary>Compute every cell's text now and replace the lazy cell source with the
    /// table's own data, releasing the analysis's projection.</summary>
    private static void MaterializeWindowedCells(StratumWin.Native.ReportTable rt)
    {
        // A table with no lazy source has already been materialized, so a second call does
        // nothing.
        if (rt.CellSource == null) return;
        var rows = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Range(0,
            rt.Rows));
        var cols = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Range(0,
            rt.Columns.Count));
        // Requests every row and every column in one block.
        var block = rt.Cells(rows, cols);
        rt.CellTexts = block.Texts;
        rt.RawValues = block.Raws;
        rt.Tints = block.Tints;
        rt.CellSource = null;
    }

    /// <summary>Visible data-column indices for a given section (hide-filtered), resolved
    /// through the shared ReportColumnKey scheme (section-qualified key wins over plain).</summary>
    private List<int> VisibleColumnIndices(StratumWin.Native.ReportTable rt) =>
        ReportColumnKey.VisibleColumnIndices(rt, SectionKey, HiddenColumnKeys, ColumnOrderKeys);

    /// <summary>Column indices for the column-header ⊞ menu: order only, hidden columns
    /// included. NOT the sort permutation — that is SortedRowIndices.</summary>
    private List<int> OrderedColumnIndices(StratumWin.Native.ReportTable rt) =>
        ReportColumnKey.VisibleColumnIndices(rt, SectionKey, new HashSet<string>(), ColumnOrderKeys);

    /// <summary>Row order under the current sort key and direction.</summary>
    private List<int> SortedRowIndices(StratumWin.Native.ReportTable rt)
        => StratumWin.Native.ReportRowSort.Order(rt, _sortKey, _sortAscending);

    private void CycleSort(string key)
    {
        if (_sortKey == key)
        {
            // Clicking the same key cycles ascending, then descending, then unsorted. A different
            // key always restarts at ascending.
            if (_sortAscending) _sortAscending = false;  // Asc → Desc
            else _sortKey = null;                         // Desc → off
        }
        else
        {
            _sortKey = key;
            _sortAscending = true;
        }
        // UserHasSorted goes back to false when the cycle returns to unsorted.
        UserHasSorted = _sortKey != null;
        Render();
    }

    private static readonly System.Windows.Media.Brush ColumnRuleBrush =
        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(31, 0, 0, 0));
    private static readonly System.Windows.Media.Brush HeaderRuleBrush =
        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(77, 0, 0, 0));
    private static readonly System.Windows.Media.Brush RowDividerBrush =
        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(26, 0, 0, 0));
    private static readonly System.Windows.Media.Brush OuterBorderBrush =
        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(77, 0, 0, 0));
    private static readonly System.Windows.Media.Brush StripeBrush =
        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(10, 0, 0, 0));
    private static readonly System.Windows.Media.Brush HeaderBackgroundBrush =
        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(15, 0, 0, 0));
    private static readonly System.Windows.Media.Brush SortGlyphInactiveBrush =
        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 0, 0));
    private static readonly System.Windows.Media.Brush SortGlyphActiveBrush =
        new System.Windows.Media.SolidColorBrush(StratumTheme.SelectionOutline);
    private static readonly System.Windows.Media.Brush PBarTrackBrush =
        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(20, 0, 0, 0));
    private static readonly System.Windows.Media.Brush PBarSecondaryBrush =
        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(136, 136, 136));
    private static readonly System.Windows.Media.Brush PBarAccentBrush =
        new System.Windows.Media.SolidColorBrush(StratumTheme.SelectionOutline);

    /// <summary>
    /// ⇅ marks an unsorted column, ▲ ascending and ▼ descending. SortGlyphs lists the same three
    /// strings.
    /// </summary>
    private string SortGlyph(string key) => _sortKey != key ? "⇅" : (_sortAscending ? "▲" : "▼");

    private System.Windows.Media.Brush SortGlyphBrush(string key) =>
        _sortKey == key ? SortGlyphActiveBrush : SortGlyphInactiveBrush;

    internal static readonly string[] SortGlyphs = { "⇅", "▲", "▼" };

    /// <summary>A data column's header text: the first header text from the geometry facts,
    /// falling back to the column's label.</summary>
    private static string HeaderText(StratumWin.Native.ReportTable rt, int oc)
    {
        // An out-of-range column index yields an empty label instead of throwing.
        var fallback = oc < rt.Columns.Count ? rt.Columns[oc].Label : "";
        var facts = FactsColumn(rt, oc);
        return facts != null && facts.HeaderTexts.Count > 0 ? facts.HeaderTexts[0] : fallback;
    }

    /// <summary>Visible-column band spans: `Resolve`s spanning sums, so copy and draw can
    /// never disagree with the column positions.</summary>
    private List<List<ReportTableGeometry.BandSpan>>? EagerBandSpans(
        StratumWin.Native.ReportTable rt, List<int> vis)
    {
        var facts = rt.GeometryFacts;
        if (facts.DataColumns.Count != rt.Columns.Count ||
            facts.LabelColumns.Count != rt.RowLabelTitles.Count) return null;
        var textItems = vis.Select(i => rt.Columns[i].Key).ToList();
        var layout = ReportTableGeometry.Resolve(facts, textItems,
            ReportTableMetrics.Metrics(facts, _fontSize, this));

        return layout?.BandSpans;
    }

    /// <summary>Band string for a data column at band index `band` (0=topmost, last=immediately above base),
    /// falling back to "" if the column has fewer header rows.</summary>
    private static string BandText(StratumWin.Native.ReportTable rt, int oc, int band)
    {
        // Bands beyond the table's header rows, and columns beyond a band's entries, read as "" so
        // shorter header stacks leave blank cells.
        var lines = band < rt.ColumnHeaderRows.Count
            ? rt.ColumnHeaderRows[band] : (System.Collections.Generic.List<string>)[];
        return oc < lines.Count ? lines[oc] : "";
    }

    /// <summary>Header text for a row-label gutter column at index `lc`: the geometry facts'
    /// title when present, else the row-label title, else "".</summary>
    private static string GutterTitle(StratumWin.Native.ReportTable rt, int lc)
    {
        var fallback = lc < rt.RowLabelTitles.Count ? rt.RowLabelTitles[lc] : "";
        var facts = rt.GeometryFacts;
        return lc < facts.LabelColumns.Count ? facts.LabelColumns[lc].TitleText : fallback;
    }

    /// <summary>Header text for the gutter band at position `band`; falls back to the
    /// table's column-header row title if the geometry facts supply no per-band title.</summary>
    private static string BandTitle(StratumWin.Native.ReportTable rt, int band)
    {
        var fallback = band < rt.ColumnHeaderRowTitles.Count ? rt.ColumnHeaderRowTitles[band] : "";
        var facts = rt.GeometryFacts;
        // Per-band titles come only from the first label column; with no label columns the table's
        // row titles are used.
        if (facts.LabelColumns.Count == 0) return fallback;
        var bands = facts.LabelColumns[0].BandTitleTexts;
        return band < bands.Count ? bands[band] : fallback;
    }

    private static double PBarWidth => StratumWin.Native.EngineConstants.PValueBarWidth;

    /// <summary>Cell height for data cells: text height plus vertical padding for the p-value bar.</summary>
    internal static double PValueCellHeight(double fontSize) => fontSize + 6;

    /// <summary>Build a p-value cell visual: gray track, highlighted left segment (0 → p), and a
    /// mid-gray threshold tick at the engine's marker position. Heights are proportional to row height.
    /// `screen` selects the display fills.</summary>
    private static FrameworkElement PValueBar(double p, double w, double h, bool screen)
    {
        StratumWin.Native.EngineConstants.PValueGlyph(p, StratumTheme.DefaultAlpha, screen,
            out var fill, out var markerX, out var markerHighlighted);

        bool inSignificant = markerHighlighted != 0;

        // The track takes half the row height but never less than 4, and is centred vertically.
        // For example, h = 18 gives trackH = 9 and trackY = 4.5.
        var trackH = Math.Max(4, h * 0.5);
        var trackY = (h - trackH) / 2;

        var canvas = new Canvas { Width = w, Height = h };

        // Full track (faint gray)
        var track = new Border
        {
            Width = w,
            Height = trackH,
            CornerRadius = new CornerRadius(trackH / 2),
            Background = PBarTrackBrush,
        };
        Canvas.SetLeft(track, 0);
        Canvas.SetTop(track, trackY);
        canvas.Children.Add(track);

        // Left segment (accent for significance, mid-gray otherwise), at least 2 wide.
        var segment = new Border
        {
            Width = Math.Max(2, w * fill),
            Height = trackH,
            CornerRadius = new CornerRadius(trackH / 2),
            Background = inSignificant ? PBarAccentBrush : PBarSecondaryBrush,
        };
        Canvas.SetLeft(segment, 0);
        Canvas.SetTop(segment, trackY);
        canvas.Children.Add(segment);

        // Threshold tick (mid-gray) at the marker position
        var tick = new System.Windows.Shapes.Rectangle
        {
            Width = 1.5,
            Height = h,
            Fill = PBarSecondaryBrush,
        };
        // markerX is a fraction of the bar width. For example, w = 60 and markerX = 0.25 put the
        // tick at x = 15.
        Canvas.SetLeft(tick, w * markerX);
        Canvas.SetTop(tick, 0);
        canvas.Children.Add(tick);

        return canvas;
    }

    /// <summary>Position a cell visual at (row, col) in the grid host. With resolved geometry
    /// the absolute x/y/size path is used; otherwise grid row/column attachments.</summary>
    private void Place(Panel host, FrameworkElement cell, int row, int col, int span = 1)
    {
        var layout = _layout;
        // Without a resolved layout, cells are laid out by grid row, column and span instead of
        // absolute positions.
        if (layout == null)
        {
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, col);
            if (span > 1) Grid.SetColumnSpan(cell, span);
            return;
        }
        var lastCol = col + span - 1;
        // A spanning cell's width runs from its first column's left edge to the right edge of its
        // last column, so the rules between them are included. For example, columns at X 100 and
        // 180 with widths 80 and 80 give 160 for span 2.
        cell.Width = layout.X(lastCol) + layout.Width(lastCol) - layout.X(col);
        cell.Height = CellHeight(row);
        // Clipping keeps oversized content from drawing over neighbouring cells on the canvas.
        cell.ClipToBounds = true;
        Canvas.SetLeft(cell, layout.X(col));
        Canvas.SetTop(cell, CellTop(row));
    }

    /// <summary>Top of a cell: header rows stack at the band height, body rows take the
    /// layout's row position.</summary>
    private double CellTop(int row)
    {
        var layout = _layout;
        if (layout == null) return 0;
        var headerRows = layout.HeaderBandCount + 1;
        // Header rows stack at equal band heights from 0; body rows are shifted by the header row
        // count before asking the layout.
        return row < headerRows ? row * _bandHeight : layout.Y(row - headerRows);
    }

    /// <summary>Height of a cell: the layout's row height for body rows, the band height for
    /// header rows, with the last header band also carrying the header rule's width.</summary>
    private double CellHeight(int row)
    {
        var layout = _layout;
        if (layout == null) return 0;
        var headerRows = layout.HeaderBandCount + 1;
        if (row >= headerRows) return layout.RowHeight;
        // Only the last header row absorbs the header rule, so the header rows sum exactly to
        // HeaderHeight: (bands + 1) × band height + rule.
        return row == headerRows - 1 ? _bandHeight + HeaderRuleWidth : _bandHeight;
    }

    /// <summary>Wire mouse-down/up on a column header cell to begin/commit a column drag.</summary>
    private void WireHeaderReorder(Border cell, string columnKey)
    {
        _headerCells.Add((columnKey, cell));
        cell.PreviewMouseLeftButtonDown += (_, e) =>
        {
            // In the non-grid (windowed) layout, dragging never starts.
            if (_grid == null) return;
            _dragStart = e.GetPosition(_grid);
            _dragCandidateKey = columnKey;
            _draggingKey = null;
        };

        cell.PreviewMouseMove += (_, e) =>
        {
            if (_dragCandidateKey != columnKey || _grid == null) return;
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                _dragCandidateKey = null;
                return;
            }
            var p = e.GetPosition(_grid);
            var dx = p.X - _dragStart.X;
            // Only horizontal travel counts toward the 6-unit threshold; vertical movement alone
            // never starts a drag.
            if (Math.Sqrt(dx * dx) < ReorderThreshold) return; // Not far enough yet

            BeginColumnDrag(columnKey, cell);
            _dragCandidateKey = null;
            cell.CaptureMouse();
        };

        cell.PreviewMouseLeftButtonUp += (_, e) =>
        {
            // Only a real drag commits a reorder. Marking the release handled stops it from
            // routing further, while a plain click without dragging passes through.
            if (_draggingKey != null)
            {
                CommitColumnDrag();
                e.Handled = true;
            }
            EndColumnDrag();
        };

        // Losing capture, for example to another window, cancels the drag the same way a release
        // does.
        cell.LostMouseCapture += (_, _) => EndColumnDrag();
    }

    /// <summary>Begin a column drag — dim the source cell, add an adorner layer with an insertion line.</summary>
    private void BeginColumnDrag(string key, Border cell)
    {
        _draggingKey = key;
        _dragCell = cell;
        cell.CaptureMouse();
        cell.Opacity = 0.4;

        if (_grid != null)
        {
            _adornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(_grid);
            if (_adornerLayer != null)
            {
                _insertionAdorner = new InsertionLineAdorner(_grid);
                _adornerLayer.Add(_insertionAdorner);
            }
        }
    }

    /// <summary>Reposition the insertion line to the current drop boundary.</summary>
    private void UpdateInsertionAdorner()
    {
        if (_insertionAdorner == null) return;
        // -1 stands for no current drop boundary, the same as the adorner's initial LineX.
        _insertionAdorner.LineX = InsertionBoundaryX() ?? -1;
        _insertionAdorner.InvalidateVisual();
    }

    /// <summary>End a column drag, removing the adorner and restoring state.</summary>
    private void EndColumnDrag()
    {
        if (_dragCell != null)
        {
            _dragCell.Opacity = 1.0;
            // Capture is released only when this cell still holds it; EndColumnDrag also runs from
            // LostMouseCapture, where it is already gone.
            if (_dragCell.IsMouseCaptured) _dragCell.ReleaseMouseCapture();
        }
        if (_adornerLayer != null && _insertionAdorner != null)
            _adornerLayer.Remove(_insertionAdorner);
        _insertionAdorner = null;
        _adornerLayer = null;
        _draggingKey = null;
        _dragCandidateKey = null;
        _dragCell = null;
        // Reset to -1, meaning no insertion point, so the next drag starts clean.
        _insertionIndex = -1;
    }

    // Insertion-line overlay during column drag — thin vertical line at drop boundary
    private sealed class InsertionLineAdorner : System.Windows.Documents.Adorner
    {
        private static System.Windows.Media.Pen MakePen()
        {
            var p = new System.Windows.Media.Pen(
                new System.Windows.Media.SolidColorBrush(StratumTheme.SelectionOutline), 2);
            p.Freeze();
            return p;
        }
        private static readonly System.Windows.Media.Pen _pen = MakePen();
        public double LineX = -1;

        public InsertionLineAdorner(System.Windows.UIElement adorned) : base(adorned)
        {
            IsHitTestVisible = false; // Allow all mouse events to pass through to underlying elements
        }

        /// <summary>The line at <see cref="LineX"/> down the adorned grid; none while LineX is
        /// negative.</summary>
        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            if (LineX < 0) return;
            dc.DrawLine(_pen, new Point(LineX, 0), new Point(LineX, AdornedElement.RenderSize.Height));
        }
    }

    private string ElementKey(int i) => _table!.Columns[i].Key;

    /// <summary>Appends a "Show as Number Card" entry for a non-empty data cell when the
    /// owning main window offers number cards.</summary>
    private void AddNumberCardItem(System.Windows.Controls.ContextMenu menu, int row, string columnKey)
    {
        var rt = _table;
        // Rows or columns outside the cell texts, and empty cells, get no number-card entry.
        if (rt == null || row < 0 || row >= rt.CellTexts.Count) return;
        int oc = rt.Columns.FindIndex(c => c.Key == columnKey);
        if (oc < 0 || oc >= rt.CellTexts[row].Count || rt.CellTexts[row][oc].Length == 0) return;
        // The entry appears only in a MainWindow that currently offers number cards; elsewhere the
        // menu is left unchanged.
        if (Window.GetWindow(this) is not MainWindow owner || !owner.OffersNumberCard()) return;
        menu.Items.Add(new System.Windows.Controls.Separator());
        var show = new System.Windows.Controls.MenuItem { Header = Loc.T("Show as Number Card") };
        // The section comes from the table, not from this view's SectionKey, and is captured now
        // so the click uses the value at menu-build time.
        string section = rt.SectionKey;
        show.Click += (_, _) => owner.ShowAsNumberCard(section, row, columnKey);
        menu.Items.Add(show);
    }

    /// <summary>Context menu for a card table: the panel's shared card actions, with the
    /// table's own drill items (if any) appended — one menu, not a nested submenu.</summary>
    private System.Windows.Controls.ContextMenu BuildCardMenu(
        System.Windows.Controls.ContextMenu? drillMenu)
    {
        var menu = new System.Windows.Controls.ContextMenu();
        CardMenu.AddCardActions(menu, this);
        // The separator and drill items are added only when the drill menu actually has entries.
        if (drillMenu != null && ((System.Collections.IEnumerable)drillMenu.Items).Cast<object?>().Any())
        {
            menu.Items.Add(new System.Windows.Controls.Separator());
            // Items move over as they are.
            foreach (var item in ((System.Collections.IEnumerable)drillMenu.Items).Cast<object?>().ToList())
            {
                drillMenu.Items.Remove(item);
                menu.Items.Add(item);
            }
        }
        return menu;
    }
}
