/*
 * Builds the WPF cells that show a report table. The cells go either into an auto-sized Grid that
 * holds every cell, or onto a canvas that holds only the scrolled window. Render clears the cached
 * state, works out the visible columns and the row order, and marks the group and section breaks.
 * It then tries the windowed path and falls back to the grid. Both paths share the band, header,
 * label and data cell builders, which Frame wraps. RuleBelow reads the break sets that
 * MarkRowBreaks fills, so the breaks must be marked before any body cell is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

public sealed partial class ReportView
{
    private static readonly FontFamily CellFont = new("Segoe UI");
    /// <summary>
    /// Monospaced face for cells that carry a raw number, so digits keep a fixed width down a
    /// column.
    /// </summary>
    private static readonly FontFamily DigitFont = new("Consolas");

    /// <summary>Draw the loaded table: windowed when it is large, else as a grid of every
    /// cell.</summary>
    private void Render()
    {
        // The table is read once into a local so every step below works on the same instance.
        var rt = _table;
        if (rt == null) return;
        // Cached cells, layout, host elements and label texts from the previous table are dropped
        // so neither path can reuse them.
        _headerCells.Clear();
        _drawnRowLabels.Clear();
        _layout = null;
        _labelMetrics = null;
        _canvas = null;
        _scroll = null;
        _grid = null;
        // Clearing this flag forces the next RefreshVisibleCells to redraw even if its window
        // matches the last one built.
        _hasBuiltWindow = false;
        var vis = VisibleColumnIndices(rt);
        var order = SortedRowIndices(rt);
        MarkRowBreaks(rt, order);
        // When the windowed path takes the table, the full grid is never built.
        if (RenderVirtual(rt, vis, order)) return;
        // Noted before the cells are materialized, so the re-sort below only happens for tables
        // whose cells came from a source.
        bool lazy = rt.CellSource != null;
        MaterializeWindowedCells(rt);
        // A lazy table sorted before its cells were in hand is sorted again now they are.
        if (lazy)
        {
            order = SortedRowIndices(rt);
            MarkRowBreaks(rt, order);
        }
        RenderGrid(rt, vis, order);
    }

    /// <summary>Note, by displayed row, where a row-label block opens and where a section
    /// ends above.</summary>
    private void MarkRowBreaks(ReportTable rt, List<int> order)
    {
        // Both sets hold displayed row indexes, not source rows, and are rebuilt from scratch on
        // each call.
        _groupBoundaryRows.Clear();
        _sectionBreakRows.Clear();
        bool grouped = rt.HasRowGroups;
        // Starts at 1 because the first displayed row has nothing above it to break from.
        for (int i = 1; i < order.Count; i++)
        {
            if (grouped && rt.RowStartsBlock(order[i])) _groupBoundaryRows.Add(i);
            // A break after source row order[i-1] is recorded on displayed row i. For example,
            // with order [4,2,7] and a break after row 2, displayed row 2 is marked and
            // RuleBelow(1) draws the header rule.
            if (rt.SectionBreakAfterRows.Contains(order[i - 1])) _sectionBreakRows.Add(i);
        }
    }

    /// <summary>Every cell in an auto-sized grid: header bands, the header row, then the
    /// body rows in display order.</summary>
    private void RenderGrid(ReportTable rt, List<int> vis, List<int> order)
    {
        // Grid columns are the label columns followed by the visible data columns. Grid rows are
        // the bands, then the single header row, then the body rows.
        int labels = rt.RowLabelTitles.Count;
        int bands = rt.ColumnHeaderRows.Count;
        int headerRows = bands + 1;
        _visColumns = vis;
        _rowOrder = order;
        // Both are last indexes. With 2 labels, 3 visible columns, 1 band and 10 rows, _lastCol is
        // 4 and _lastRow is 11, giving 12 row definitions. Frame uses _lastCol to leave the right
        // rule off the final column.
        _lastCol = labels + vis.Count - 1;
        _lastRow = bands + order.Count;
        // Reordering needs a host that accepts a new order and at least two columns to swap.
        _reorderEnabled = SetColumnOrder != null && vis.Count > 1;

        var grid = new Grid { UseLayoutRounding = true, SnapsToDevicePixels = true, Background = Brushes.White };
        _grid = grid;
        for (int c = 0; c <= _lastCol; c++) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        for (int r = 0; r <= _lastRow; r++) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var spans = EagerBandSpans(rt, vis);
        for (int b = 0; b < bands; b++)
        {
            // The band title spans every label column and is framed as column labels-1, so its
            // right rule sits at the edge of the gutter.
            if (labels > 0) Add(grid, BandCell(BandTitle(rt, b), labels - 1, 0), b, 0, labels);
            // Each run is framed by its final grid column, so the right rule is drawn unless the
            // run ends the table.
            foreach (var span in BandRuns(spans, b, vis.Count, c => BandText(rt, vis[c], b)))
                Add(grid, BandCell(span.Text, labels + span.Start + span.Count - 1, 1), b, labels + span.Start, span.Count);
        }
        // Only the first gutter header can carry the column-menu glyph. A sort key is used only
        // when the key list reaches that label column.
        for (int lc = 0; lc < labels; lc++)
            Add(grid, HeaderCell(rt, GutterTitle(rt, lc), lc < rt.RowLabelSortKeys.Count ? rt.RowLabelSortKeys[lc] : null,
                                 0, lc, lc == 0), bands, lc);
        for (int c = 0; c < vis.Count; c++)
        {
            var col = rt.Columns[vis[c]];
            var cell = HeaderCell(rt, HeaderText(rt, vis[c]), col.SortKey, col.Alignment, labels + c, false);
            if (_reorderEnabled) WireHeaderReorder(cell, col.Key);
            Add(grid, cell, bands, labels + c);
        }
        for (int i = 0; i < order.Count; i++)
        {
            int r = order[i];
            for (int lc = 0; lc < labels; lc++)
                Add(grid, LabelCell(rt, r, lc, i, RowLabelText(rt, r, lc)), headerRows + i, lc);
            for (int c = 0; c < vis.Count; c++)
            {
                int oc = vis[c];
                // Rows may be shorter than the column list. Missing text becomes an empty string,
                // and a missing raw value or tint becomes null.
                string text = oc < (r < rt.CellTexts.Count ? rt.CellTexts[r].Count : 0) ? rt.CellTexts[r][oc] : "";
                double? raw = r < rt.RawValues.Count && oc < rt.RawValues[r].Count ? rt.RawValues[r][oc] : null;
                CellTint? tint = r < rt.Tints.Count && oc < rt.Tints[r].Count ? rt.Tints[r][oc] : null;
                // Body rows are offset by the bands plus the header row.
                Add(grid, DataCell(rt, r, oc, i, labels + c, text, raw, tint), headerRows + i, labels + c);
            }
        }
        // A dragged header moves the insertion line with the pointer.
        grid.PreviewMouseMove += (_, _) => { if (_draggingKey != null) UpdateInsertionAdorner(); };
        Content = FrameAndHost(rt, grid);
    }

    /// <summary>
    /// Serves both the Grid and the canvas, so every cell builder works unchanged on either path.
    /// </summary>
    private void Add(Panel host, FrameworkElement cell, int row, int col, int span = 1)
    {
        host.Children.Add(cell);
        Place(host, cell, row, col, span);
    }

    /// <summary>Draw the cells of the scrolled window on the canvas, once per change of
    /// window; the header is drawn across every column.</summary>
    private void RefreshVisibleCells()
    {
        var rt = _table;
        var layout = _layout;
        var canvas = _canvas;
        if (rt == null || layout == null || canvas == null) return;
        // Without a measured viewport or a loaded canvas, the whole table is treated as visible.
        double minX = 0, minY = 0, maxX = layout.TotalWidth, maxY = layout.TotalHeight;
        if (_scroll is { ViewportWidth: > 0, ViewportHeight: > 0 } scroll && canvas.IsLoaded)
        {
            // The canvas origin seen from the scroll viewer is the negated scroll offset. Scrolled
            // 300 right and 120 down gives an origin of (-300,-120), so the visible box runs from
            // x 300 to 300 plus the viewport width.
            var origin = canvas.TranslatePoint(new Point(0, 0), scroll);
            minX = -origin.X;
            minY = -origin.Y;
            maxX = minX + scroll.ViewportWidth;
            maxY = minY + scroll.ViewportHeight;
        }
        var window = ReportTableGeometry.VisibleRange(layout, minX, maxX, minY, maxY);
        // Scrolling inside the same window of rows and columns rebuilds nothing.
        if (_hasBuiltWindow && window == _builtWindow) return;
        _builtWindow = window;
        _hasBuiltWindow = true;
        // The canvas is rebuilt in full, header cells included, whenever the window changes.
        canvas.Children.Clear();
        _headerCells.Clear();

        int labels = layout.LabelWidths.Count;
        int bands = layout.HeaderBandCount;
        int headerRows = bands + 1;
        var vis = _visColumns;
        var order = _rowOrder;

        // The bands and the header row are drawn across every column, whatever the window.
        for (int b = 0; b < bands; b++)
        {
            if (labels > 0) Add(canvas, BandCell(BandTitle(rt, b), labels - 1, 0), b, 0, labels);
            foreach (var span in BandRuns(layout.BandSpans, b, vis.Count, c => BandText(rt, vis[c], b)))
                Add(canvas, BandCell(span.Text, labels + span.Start + span.Count - 1, 1), b, labels + span.Start, span.Count);
        }
        for (int lc = 0; lc < labels; lc++)
            Add(canvas, HeaderCell(rt, GutterTitle(rt, lc), lc < rt.RowLabelSortKeys.Count ? rt.RowLabelSortKeys[lc] : null,
                                   0, lc, lc == 0), bands, lc);
        for (int c = 0; c < vis.Count; c++)
        {
            var col = rt.Columns[vis[c]];
            Add(canvas, HeaderCell(rt, HeaderText(rt, vis[c]), col.SortKey, col.Alignment, labels + c, false), bands, labels + c);
        }

        // The window is clamped to real rows and columns. Column bounds count the label columns
        // first, then the data columns.
        int rowLo = Math.Max(0, window.RowLowerBound), rowHi = Math.Min(order.Count, window.RowUpperBound);
        int colLo = Math.Max(0, window.ColumnLowerBound), colHi = Math.Min(labels + vis.Count, window.ColumnUpperBound);
        // An empty window leaves only the header on the canvas.
        if (rowHi <= rowLo || colHi <= colLo) return;
        var rows = new List<int>(rowHi - rowLo);
        for (int i = rowLo; i < rowHi; i++) rows.Add(order[i]);
        var dataCols = new List<int>();
        // Data columns start at the later of the window's left edge and the first data column.
        // With 2 labels and a window over columns 1 to 6, label column 1 is drawn and grid columns
        // 2 to 5 map to vis[0] to vis[3].
        for (int c = Math.Max(colLo, labels); c < colHi; c++) dataCols.Add(vis[c - labels]);
        // Cells are fetched as one block for these rows and columns. The block is indexed by slot
        // and k, not by source row and column.
        var block = rt.Cells(rows, dataCols);
        for (int i = rowLo; i < rowHi; i++)
        {
            int r = order[i], slot = i - rowLo;
            // Label texts are cached per source row across refreshes until Render clears them.
            if (!_drawnRowLabels.TryGetValue(r, out var texts))
            {
                texts = new List<string>(labels);
                for (int lc = 0; lc < labels; lc++) texts.Add(RowLabelText(rt, r, lc));
                _drawnRowLabels[r] = texts;
            }
            // Only the label columns that fall inside the window are drawn.
            for (int lc = colLo; lc < Math.Min(labels, colHi); lc++)
                Add(canvas, LabelCell(rt, r, lc, i, texts[lc]), headerRows + i, lc);
            for (int k = 0; k < dataCols.Count; k++)
            {
                // Maps the block's column k back to its grid column.
                int col = Math.Max(colLo, labels) + k;
                double? raw = slot < block.Raws.Count && k < block.Raws[slot].Count ? block.Raws[slot][k] : null;
                Add(canvas, DataCell(rt, r, dataCols[k], i, col, block.Text(slot, k), raw, block.Tint(slot, k)),
                    headerRows + i, col);
            }
        }
    }

    /// <summary>The geometry facts' column for a table column, matched by key.</summary>
    private static ReportGeometryDataColumn? FactsColumn(ReportTable rt, int oc)
    {
        // Returns null for an index outside the columns or when no data column in the geometry
        // facts has the same key.
        if (oc < 0 || oc >= rt.Columns.Count) return null;
        var key = rt.Columns[oc].Key;
        return rt.GeometryFacts.DataColumns.Find(d => d.Key == key);
    }

    /// <summary>A band's runs: the resolved spans when there are any, else runs of equal
    /// captions over the visible columns.</summary>
    private static IEnumerable<ReportTableGeometry.BandSpan> BandRuns(
        List<List<ReportTableGeometry.BandSpan>>? spans, int band, int columns, Func<int, string> text)
    {
        // Resolved spans win whenever the band has an entry, even if none survive the check. Spans
        // that are empty, start before zero or run past the visible columns are skipped.
        if (spans != null && band < spans.Count)
        {
            foreach (var span in spans[band])
                if (span.Count > 0 && span.Start >= 0 && span.Start + span.Count <= columns) yield return span;
            yield break;
        }
        // Otherwise adjacent columns with equal captions merge. Captions A, A, B give runs
        // (0,2,"A") and (2,1,"B").
        for (int c = 0; c < columns;)
        {
            int n = 1;
            while (c + n < columns && text(c + n) == text(c)) n++;
            yield return new ReportTableGeometry.BandSpan { Start = c, Count = n, Text = text(c) };
            c += n;
        }
    }

    /// <summary>
    /// A row or label column that is missing reads as an empty string.
    /// </summary>
    private static string RowLabelText(ReportTable rt, int r, int lc)
        => r < rt.RowLabels.Count && lc < rt.RowLabels[r].Count ? rt.RowLabels[r][lc] : "";

    /// <summary>A cell's frame: the column rule on its right, the given rule below, and its
    /// background.</summary>
    private Border Frame(FrameworkElement content, int col, double below, Brush belowBrush, Brush? background)
    {
        // Two nested borders let the right rule and the bottom rule use different brushes and
        // widths. The inner border leaves out the right rule on the last column.
        var inner = new Border
        {
            BorderBrush = ColumnRuleBrush,
            BorderThickness = new Thickness(0, 0, col < _lastCol ? ColumnRuleWidth : 0, 0),
            Child = content,
        };
        return new Border
        {
            BorderBrush = belowBrush,
            BorderThickness = new Thickness(0, 0, 0, below),
            Background = background,
            Child = inner,
        };
    }

    private TextBlock CellText(string text, FontFamily font, FontWeight weight, TextAlignment align)
    {
        // Label metrics, once computed, override the default horizontal padding.
        double pad = _labelMetrics?.HPadding ?? ReportTableMetrics.HPadding;
        return new TextBlock
        {
            Text = text,
            FontFamily = font,
            FontSize = _fontSize,
            FontWeight = weight,
            Foreground = Brushes.Black,
            TextAlignment = align,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(pad, ReportTableMetrics.VPadding, pad, ReportTableMetrics.VPadding),
        };
    }

    /// <summary>
    /// 2 means right, 1 means center, and any other value means left.
    /// </summary>
    private static TextAlignment Align(int alignment) =>
        alignment == 2 ? TextAlignment.Right : alignment == 1 ? TextAlignment.Center : TextAlignment.Left;

    /// <summary>A header band caption spanning its columns.</summary>
    private Border BandCell(string text, int lastCol, int alignment)
        => Frame(CellText(text, CellFont, StratumTheme.ReportEmphasisWeight, Align(alignment)), lastCol,
                 ColumnRuleWidth, ColumnRuleBrush, HeaderBackgroundBrush);

    /// <summary>A header cell: its title, the sort glyph when it sorts, a click to cycle the
    /// sort and a right click for the column menu.</summary>
    private Border HeaderCell(ReportTable rt, string title, string? sortKey, int alignment, int col, bool columnMenuGlyph)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
        row.HorizontalAlignment = alignment == 2 ? HorizontalAlignment.Right
            : alignment == 1 ? HorizontalAlignment.Center : HorizontalAlignment.Left;
        // The menu is offered when the host can hide columns or supplies extra entries.
        bool menu = SetHiddenColumns != null || HeaderMenuExtra != null;
        if (columnMenuGlyph && menu)
        {
            var glyph = CellText("⊞", CellFont, FontWeights.Normal, TextAlignment.Left);
            glyph.Cursor = Cursors.Hand;
            glyph.ToolTip = Loc.T("Columns");
            // Marking the click handled keeps the enclosing header cell from also cycling the
            // sort.
            glyph.MouseLeftButtonUp += (_, e) => { OpenColumnMenu(glyph); e.Handled = true; };
            row.Children.Add(glyph);
        }
        var text = CellText(title, CellFont, StratumTheme.ReportEmphasisWeight, Align(alignment));
        row.Children.Add(text);
        if (sortKey != null)
        {
            // The title's right padding is dropped so the sort glyph sits close to it. The glyph's
            // own right margin restores the padding.
            text.Margin = new Thickness(text.Margin.Left, text.Margin.Top, 0, text.Margin.Bottom);
            row.Children.Add(new TextBlock
            {
                Text = SortGlyph(sortKey),
                FontFamily = CellFont,
                FontWeight = FontWeights.SemiBold,
                FontSize = Math.Max(1.0, _fontSize - 2.0),
                Foreground = SortGlyphBrush(sortKey),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(SortGlyphGap, 0, ReportTableMetrics.HPadding, 0),
            });
        }
        var cell = Frame(row, col, HeaderRuleWidth, HeaderRuleBrush, HeaderBackgroundBrush);
        if (sortKey != null)
        {
            cell.Cursor = Cursors.Hand;
            cell.MouseLeftButtonUp += (_, _) => CycleSort(sortKey);
        }
        if (menu)
            cell.MouseRightButtonUp += (_, e) => { OpenColumnMenu(cell); e.Handled = true; };
        return cell;
    }

    /// <summary>The column menu: a check per column, hidden ones included, and the host's
    /// extra entries.</summary>
    private void OpenColumnMenu(FrameworkElement target)
    {
        var rt = _table;
        if (rt == null) return;
        var menu = new ContextMenu { PlacementTarget = target };
        if (SetHiddenColumns != null)
        {
            // Every column is listed, hidden ones included, and each is checked when it is shown.
            var hidden = ReportColumnKey.HiddenColumns(SectionKey, HiddenColumnKeys);
            foreach (int oc in OrderedColumnIndices(rt))
            {
                string key = ElementKey(oc);
                var item = new MenuItem { Header = HeaderText(rt, oc), IsCheckable = true, IsChecked = !hidden.Contains(key) };
                item.Click += (_, _) =>
                {
                    // The toggle copies the current hidden keys. A failed removal means the column
                    // was shown, so its section-qualified key is added instead.
                    var set = new HashSet<string>(HiddenColumnKeys);
                    var qualified = ReportColumnKey.Qualified(SectionKey, key);
                    if (!set.Remove(qualified)) set.Add(qualified);
                    SetHiddenColumns?.Invoke(set);
                };
                menu.Items.Add(item);
            }
        }
        if (HeaderMenuExtra?.Invoke() is { } extra)
        {
            // A separator appears only when column items come before the extra entries.
            if (menu.Items.Count > 0) menu.Items.Add(new Separator());
            menu.Items.Add(extra);
        }
        // An empty menu is never opened.
        if (menu.Items.Count > 0) menu.IsOpen = true;
    }

    /// <summary>The rule below displayed body row <paramref name="i"/>: none under the last
    /// row, a header-weight rule above a section break, a darker one above a new block.</summary>
    private (double Width, Brush Brush) RuleBelow(int i)
    {
        // Breaks are stored on the row below, so row i checks i+1. A section break outranks a
        // group boundary.
        if (i >= _rowOrder.Count - 1) return (0, RowDividerBrush);
        if (_sectionBreakRows.Contains(i + 1)) return (HeaderRuleWidth, HeaderRuleBrush);
        if (_groupBoundaryRows.Contains(i + 1)) return (RowDividerWidth, HeaderRuleBrush);
        return (RowDividerWidth, RowDividerBrush);
    }

    /// <summary>A row-label cell; a marked row's first label leads with the mark.</summary>
    private Border LabelCell(ReportTable rt, int r, int lc, int i, string label)
    {
        var weight = rt.BoldRowLabels ? StratumTheme.ReportEmphasisWeight : FontWeights.Normal;
        var text = CellText("", CellFont, weight, TextAlignment.Left);
        // Only the first label column can carry the row mark.
        var (mark, rest) = lc == 0 ? ReportRowMark.Split(label, rt.IsMarkedRow(r)) : (null, label);
        if (mark != null)
        {
            var (mr, mg, mb) = ReportRowMark.Color;
            text.Inlines.Add(new System.Windows.Documents.Run(mark + " ")
                { Foreground = new SolidColorBrush(Color.FromRgb(mr, mg, mb)) });
        }
        text.Inlines.Add(new System.Windows.Documents.Run(string.Join("\n", ReportCellText.Lines(rest))));
        var (below, brush) = RuleBelow(i);
        // Stripes follow the displayed index, so they stay alternating after a sort.
        var cell = Frame(text, lc, below, brush, i % 2 == 1 ? StripeBrush : null);
        // Label cells pass no column key, so they get only the row's menu entries.
        WireBodyMenu(cell, r, null);
        return cell;
    }

    /// <summary>A data cell: its text, a p-value bar where its style draws one, and its
    /// tint.</summary>
    private Border DataCell(ReportTable rt, int r, int oc, int i, int col, string text, double? raw, CellTint? tint)
    {
        var column = rt.Columns[oc];
        int style = rt.EffectiveCellStyle(r, column.Style, text.Length > 0);
        var shown = string.Join("\n", ReportCellText.CellLines(column.Wraps, text));
        // A cell with a raw value uses the digit font.
        var block = CellText(shown, raw != null ? DigitFont : CellFont, FontWeights.Normal, Align(column.Alignment));
        FrameworkElement content = block;
        if (ReportTable.DrawsPValueBar(style) && raw is double p)
        {
            // The text's right margin shrinks to half the font size so it sits beside the bar, and
            // the bar takes the padding instead.
            block.Margin = new Thickness(block.Margin.Left, block.Margin.Top, _fontSize * 0.5, block.Margin.Bottom);
            var bar = PValueBar(p, PBarWidth, PValueCellHeight(_fontSize), ReportTable.IsScreenStyle(style));
            bar.Margin = new Thickness(0, 0, ReportTableMetrics.HPadding, 0);
            bar.VerticalAlignment = VerticalAlignment.Center;
            content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Children = { block, bar },
            };
        }
        if (tint != null)
        {
            // Positive tints are blue and others red. Opacity is clamped to 0..1 and scaled to
            // alpha, so 0.4 gives 102.
            var color = tint.Positive ? Color.FromRgb(0, 122, 255) : Color.FromRgb(255, 59, 48);
            color.A = (byte)Math.Round(Math.Clamp(tint.Opacity, 0, 1) * 255);
            content = new Border { Background = new SolidColorBrush(color), Child = content };
        }
        var (below, brush) = RuleBelow(i);
        var cell = Frame(content, col, below, brush, i % 2 == 1 ? StripeBrush : null);
        WireBodyMenu(cell, r, column.Key);
        return cell;
    }

    /// <summary>Right click on a body cell opens the card menu with the row's (or the data
    /// cell's) own entries.</summary>
    private void WireBodyMenu(Border cell, int r, string? columnKey)
    {
        cell.MouseRightButtonUp += (_, e) =>
        {
            // A data cell asks first for its own drill entries, passing the row as an
            // invariant-culture string. When none come back it falls back to the row's entries.
            var drill = columnKey != null
                ? DataCellContextMenu?.Invoke(r.ToString(CultureInfo.InvariantCulture), columnKey)
                : null;
            drill ??= RowContextMenu?.Invoke(r);
            var menu = BuildCardMenu(drill);
            // The number card item is added only for data cells.
            if (columnKey != null) AddNumberCardItem(menu, r, columnKey);
            // Without items the event stays unhandled and no menu opens.
            if (menu.Items.Count == 0) return;
            menu.PlacementTarget = cell;
            menu.IsOpen = true;
            e.Handled = true;
        };
    }

    /// <summary>Move the dragged column to the insertion point and hand the new order to the
    /// host.</summary>
    private void CommitColumnDrag()
    {
        var rt = _table;
        // Does nothing unless a drag is in progress and an insertion point has been found.
        if (rt == null || _draggingKey == null || _insertionIndex < 0) return;
        // The move is computed over every column, hidden ones included. The insertion index counts
        // only the visible header cells.
        var all = OrderedColumnIndices(rt).Select(ElementKey).ToList();
        var visible = _headerCells.Select(h => h.key).ToList();
        var moved = ReportColumnKey.Moving(all, visible, _draggingKey, _insertionIndex);
        // Dropping a column where it already sits sends nothing to the host.
        if (moved.SequenceEqual(all)) return;
        SetColumnOrder?.Invoke(ReportColumnKey.SettingOrder(moved, SectionKey, ColumnOrderKeys));
    }

    /// <summary>The x of the column boundary nearest the pointer, in the grid's coordinates,
    /// noting its index among the visible columns; null without header cells.</summary>
    private double? InsertionBoundaryX()
    {
        if (_grid == null || _headerCells.Count == 0) return null;
        double x = Mouse.GetPosition(_grid).X;
        double best = double.MaxValue, at = 0;
        // Checks Count+1 boundaries: the left edge of each header plus the right edge of the last.
        // With 3 headers, index 3 means after the last column.
        for (int i = 0; i <= _headerCells.Count; i++)
        {
            var cell = _headerCells[Math.Min(i, _headerCells.Count - 1)].cell;
            double edge = cell.TranslatePoint(new Point(i < _headerCells.Count ? 0 : cell.ActualWidth, 0), _grid).X;
            // The strict comparison keeps the earlier boundary on a tie.
            if (Math.Abs(edge - x) < best)
            {
                best = Math.Abs(edge - x);
                at = edge;
                // Besides returning the x, this records the chosen boundary for CommitColumnDrag.
                _insertionIndex = i;
            }
        }
        return at;
    }
}
