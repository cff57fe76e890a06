using SkiaSharp;
using StratumWin.Native;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using StratumWin.Controls;
using Color = System.Windows.Media.Color;

namespace StratumWin.Charts;

// The native gallery (mac's GalleryCanvasView, Charts.swift): the ADR-0119 steps 1-3/5 port.
// A shared legend strip and a column grid whose rows share a row height - GalleryGridLayout -
// same-width cells in mac's DOM order; a click notifies the host. Hosted in the Tabular
// panel's gallery-tab host; cell i corresponds 1:1 to DashboardActions.GalleryCards[i].
//
// ADR-0121: the gallery cells are virtualized - SetCells keys its rows by their row models
// and MakeRow realizes a row's cells from the row model. CellCount still reports the full model.
public sealed partial class GalleryChartView : DockPanel, IChartImageSource
{
    public event Action<int>? CellClicked;

    // The per-cell chrome hook (combined analysis): `ConfigureCell` configures EVERY cell the
    // grid realizes, once per realized cell surface.
    public Action<int, DisplayListChartView>? ConfigureCell { get; set; }
    private readonly StratumWin.Charts.GalleryLegendStripView _stripView;
    private GalleryLegend? _strip;
    private readonly TextBlock _heading;
    private readonly CardRowsLineLabel _rowsLine;        // "N Rows · …" when the table was bounded
    private readonly TextBlock _skippedNotice;            // "…: skipped <request>." when the plan relaxed
    private string _skippedNoticeText = "";
    private readonly ScrollViewer _scroll;
    private readonly GalleryCellList _rows;
    private readonly Decorator _fill;
    private IReadOnlyList<(string Request, int Start)> _sections = [];  // the sectioned parent column
    private IReadOnlyList<(string Name, string Title)> _cellTitles = [];  // the cells' visible card titles
    private int _selected = -1;
    private IReadOnlyList<Func<double, double, List<DrawOp>>> _builders
        = Array.Empty<Func<double, double, List<DrawOp>>>();
    private IReadOnlyList<Func<double, double, double, double, List<TooltipRow>>>? _hitTesters;
    private double _cellMinHeight = 320;
    private int _columns = 2;
    private GalleryHeading? _headingModel;
    private const double CellFrameChrome = 10;    // 2 × 3 margin + 2 × 2 border per cell
    private const double GridBottomInset = 4;
    private static readonly object RowTag = new();   // recognizes our grid rows on the tree
    private int _rowCount;
    private double _rowHeight = 330;                   // last measured, floored to whole px
    private int _densityColumns = 2;

    public GalleryChartView()
    {
        _heading = GalleryHeading.NewBar();
        DockPanel.SetDock(_heading, Dock.Top);
        _rowsLine = new CardRowsLineLabel(CardRowsLineLabel.Place.Gallery, 12);
        DockPanel.SetDock(_rowsLine, Dock.Top);
        _skippedNotice = new TextBlock
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            FontSize = StratumWin.Theme.StratumTheme.CaptionSize,
            Foreground = new SolidColorBrush(Color.FromRgb(128, 128, 128)),
            Margin = new Thickness(16, 0, 16, 4),
            Visibility = Visibility.Collapsed,
        };
        DockPanel.SetDock(_skippedNotice, Dock.Top);
        _stripView = new StratumWin.Charts.GalleryLegendStripView
            { Margin = new Thickness(0, 0, 0, 8), Visibility = Visibility.Collapsed };
        DockPanel.SetDock(_stripView, Dock.Top);
        // ADR-0121 port note: the rows are hosted by the virtualizing row list.
        _rows = new GalleryCellList();
        if (GalleryBench.ForceEager)
            VirtualizingStackPanel.SetIsVirtualizing(_rows, false);   // set before any realization
        _scroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        // Fill extent over the pixel budget so the grid rows divide the remaining height at the
        // pixel floor (the mac row math).
        _fill = new Decorator { Child = _rows };
        _rows.SizeChanged += (_, e) =>
        {
            if (e.HeightChanged) ApplyRowHeight();
        };
        SizeChanged += (_, _) => ScheduleHeadingLayout(); // tab switch: re-align to the new width
        Children.Add(_heading);
        Children.Add(_rowsLine);
        Children.Add(_skippedNotice);   // ADR-0121: the relaxation notice, one line with the heading
        Children.Add(_stripView);
        Children.Add(_fill);
    }

    public void SetCells(
        IReadOnlyList<Func<double, double, List<DrawOp>>> builders, GalleryLegend? strip,
        int columns = 2, IReadOnlyList<Func<double, double, double, double, List<TooltipRow>>>? hitTesters = null,
        GalleryHeading? heading = null, double cellMinHeight = 320,
        IReadOnlyList<(string Name, string Title)>? cellTitles = null,
        string skippedNotice = "")
    {
        _skippedNoticeText = skippedNotice;
        _builders = builders;
        _strip = strip;
        // A column count of zero or less is treated as one, which keeps the row and cell index
        // math below from dividing by zero.
        _columns = Math.Max(1, columns);
        _headingModel = heading;
        _hitTesters = hitTesters;
        _cellMinHeight = cellMinHeight;
        _cellTitles = cellTitles ?? [];
        _sections = [];     // the single-parent gallery is unsectioned
        ApplyChrome();
        // The bench starts before the rows are built so that MakeRow's realized-cell counts fall
        // within this build's window.
        BeginBench(builders.Count, _columns);   // bench only: nothing runs unless the env var is set
        // ADR-0121: an unchanged row count only REFRESHES the realized rows (resize is pure
        // geometry); otherwise the rows are rebuilt from fresh row models.
        var rows = builders.Count == 0 ? 0 : GalleryGridLayout.Rows(builders.Count, _columns);
        // This is only a refresh when the row count is unchanged and the list is already hosted.
        // Existing row containers keep their cells, so they must be able to pick up the new
        // builders through the refresh.
        if (ReferenceEquals(_fill.Child, _rows) && _rows.Items.Count == rows)
            _rows.RefreshRows();
        else
        {
            _fill.Child = _rows;
            _scroll.Content = null;   // from the pre-ADR-0121 one-ScrollViewer build
            var models = new List<object>(rows);
            // Each row's model is its boxed index; MakeRow casts it back to find the row's first
            // cell at row × columns.
            for (int r = 0; r < rows; r++) models.Add(r);
            _rowCount = rows;
            // The height is computed before SetRows so that newly realized rows are created at it.
            // Until layout, ActualHeight is 0 and the estimate is used.
            _rowHeight = RowHeightFor(_rows.ActualHeight);   // ActualHeight, or 0 unrealized
            _rows.SetRows(models, model => MakeRow((int)model));
        }
        ApplyRowHeight();
        // The selected index can point past the new cell count; in that case no frame matches and
        // every outline clears.
        SetSelected(_selected);   // re-establish the outline over active cells (and clear if gone)
        ScheduleHeadingLayout();  // the heading's plot margins track the legend strip / title
    }
    // Rows share ONE pixel height, floored to whole pixels, so the ScrollViewer (Auto once
    // overflowing) never grows a pixel-fraction scrollbar from divided-row overflow. Sized off
    // the viewport height when known, else a pre-realization height estimate - and the first
    // SizeChanged re-sizes the rows.
    private double RowHeightFor(double viewportHeight) =>
        Math.Floor(GalleryGridLayout.ScreenRowHeight(
            viewportHeight, _rowCount, 0, 0, GridBottomInset, _cellMinHeight + CellFrameChrome));

    // Re-size realized rows in place the moment the computed height changes, collapsing the
    // one-frame divided height the packed rows offered mid-layout.
    private void ApplyRowHeight()
    {
        if (!ReferenceEquals(_fill.Child, _rows)) return;
        var h = RowHeightFor(_rows.ActualHeight);
        // Exact equality is sound here because both values are floored to whole pixels. The check
        // skips the tree walk when nothing changed.
        if (h == _rowHeight) return;
        _rowHeight = h;
        ForEachRow(grid => grid.Height = h);
    }

    // Container-tree walk for the row grids (the row-height refresh).
    private void ForEachRow(Action<UniformGrid> body)
    {
        void Walk(DependencyObject node)
        {
            var count = VisualTreeHelper.GetChildrenCount(node);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(node, i);
                // The walk stops at a matching row and does not descend into it, so cell subtrees
                // are never searched for nested grids.
                if (child is UniformGrid g && g.Tag == RowTag) body(g);
                else Walk(child);
            }
        }
        Walk(_rows);
    }

    // One pending realign, coalesced: called per cell and on SizeChanged, and deferred so it
    // measures the realized geometry, not the one being invalidated (ADR-0163).
    private bool _headingLayoutPending;
    private void ScheduleHeadingLayout()
    {
        // Many cells can raise PlotSpanChanged in one pass; this flag keeps at most one realign
        // queued per dispatcher turn.
        if (_headingLayoutPending) return;
        _headingLayoutPending = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
        {
            // The flag is cleared before the layout runs, so a change raised during the realign
            // schedules a fresh pass instead of being lost.
            _headingLayoutPending = false;
            LayHeadingAcrossPlots();
        });
    }

    // One uniform row: `columns` equal cells (the last row short when the count doesn't divide).
    // The row's extra bottom inset (GridBottomInset) rides the last row.
    private UIElement MakeRow(int row)
    {
        int columns = Math.Max(1, _columns);
        // ADR-0121 port note: every row grid carries RowTag so the row walk finds it.
        var grid = new UniformGrid
        {
            Columns = columns,
            Rows = 1,
            Height = _rowHeight,
            Tag = RowTag,
            Margin = new Thickness(4, 0, 4, row == _rows.Items.Count - 1 ? GridBottomInset : 0),
        };
        // The last row stops at the final builder. For example, 5 cells in 2 columns makes row 2
        // hold only cell 4, and UniformGrid still leaves the empty slot at full width.
        for (int j = 0, i = row * columns; j < columns && i < _builders.Count; j++, i++)
            grid.Children.Add(MakeFrame(
                i, _builders[i], _hitTesters != null && i < _hitTesters.Count ? _hitTesters[i] : null,
                _cellMinHeight));
        GalleryBench.CountRealized(grid.Children.Count);   // bench only: cells this row realized
        return grid;
    }

    // Gallery perf bench (ADR-0121): when STRATUM_GALLERY_BENCH is set, time this build until
    // the dispatcher idles and log the realized cells and the heap delta. Stopwatch/GC only
    // measure; the charts are never touched.
    private void BeginBench(int panels, int columns)
    {
        if (!GalleryBench.Enabled) return;
        GalleryBench.ResetRealizedCount();    // count only this build's realized cells
        var heapBefore = GC.GetTotalMemory(false);
        var clock = Stopwatch.StartNew();
        var label = GalleryBench.Label(_headingModel?.Text);
        // ApplicationIdle runs after layout and render work is drained, so the elapsed time covers
        // realization and first paint.
        Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () =>
        {
            var settleMs = clock.Elapsed.TotalMilliseconds;
            // The heap delta is taken without a forced collection, so it can include garbage and
            // can even be negative.
            var heapMb = (GC.GetTotalMemory(false) - heapBefore) / 1048576.0;
            GalleryBench.Append(GalleryBench.Line(
                label, panels, columns, GalleryBench.RealizedCount, settleMs, heapMb));
        });
    }

    // A framed cell: a bordered canvas with a small inset so adjacent frames keep their
    // corners clear. The border outline marks the selected cell (blue when selected, clear
    // otherwise). A cell's plot span change re-lays the shared heading.
    private Border MakeFrame(int index, Func<double, double, List<DrawOp>> builder,
        Func<double, double, double, double, List<TooltipRow>>? hit, double minHeight)
    {
        var canvas = new DisplayListChartView
        {
            Builder = builder,
            MinHeight = minHeight,
            // The cell's own title as the empty-state name when the host supplied one.
            EmptyTitle = CellTitle(index),
        };
        if (hit != null) canvas.HitTester = hit;
        // This handler is never removed, so the gallery receives events from every cell it has
        // realized for as long as those cells live.
        canvas.PlotSpanChanged += ScheduleHeadingLayout;
        canvas.EnableMarquee = true;
        ConfigureCell?.Invoke(index, canvas);
        var frame = new Border
        {
            Margin = new Thickness(3),
            BorderThickness = new Thickness(2),
            BorderBrush = index == _selected
                ? new SolidColorBrush(StratumWin.Theme.StratumTheme.SelectionOutline) : Brushes.Transparent,   // 2px selection
            CornerRadius = new CornerRadius(6),
            Child = canvas,
            Tag = index,   // for SetSelected: the realized frame lookup
        };
        // Each frame captures its own index, so the click reports the model position and not the
        // visual slot.
        frame.AddHandler(UIElement.MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler((_, _) => CellClicked?.Invoke(index)), handledEventsToo: true);
        return frame;
    }

    // Visual-tree walk for the cell frames: the Int32-Tagged Borders under the fill.
    private void ForEachCellFrame(Action<int, Border> body)
    {
        void Walk(DependencyObject node)
        {
            var count = VisualTreeHelper.GetChildrenCount(node);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(node, i);
                // Recursion stops at a cell frame, so Int32-tagged Borders inside a cell are not
                // reported as frames.
                if (child is Border b && b.Tag is int idx)
                {
                    body(idx, b);
                    continue;
                }
                Walk(child);
            }
        }
        Walk(_fill);
    }

    // Headline, Rows· line, relaxation notice (ADR-0121) and legend strip.
    private void ApplyChrome()
    {
        StratumWin.Charts.GalleryHeading.Apply(_heading, _headingModel);
        _rowsLine.Refresh();
        _skippedNotice.Text = _skippedNoticeText;
        _skippedNotice.Visibility = _skippedNoticeText.Length > 0
            ? Visibility.Visible : Visibility.Collapsed;
        _skippedNotice.ToolTip = _skippedNoticeText.Length > 0 ? _skippedNoticeText : null;
        _stripView.Legend = _strip;
    }

    // The sectioned gallery: the same cells, exported per parent section.
    public void SetSectionedCells(
        IReadOnlyList<Func<double, double, List<DrawOp>>> builders, GalleryLegend? strip,
        int columns, IReadOnlyList<(string Request, int Start)> sections,
        IReadOnlyList<Func<double, double, double, double, List<TooltipRow>>>? hitTesters = null,
        GalleryHeading? heading = null, double cellMinHeight = 320,
        IReadOnlyList<(string Name, string Title)>? cellTitles = null)
    {
        SetCells(builders, strip, columns, hitTesters, heading, cellMinHeight, cellTitles);
        // Sections are set after SetCells because SetCells resets them to empty.
        _sections = sections;
    }

    // Mark the selected cell (mac's cellSelected: a blue outline ring).
    public void SetSelected(int index)
    {
        _selected = index;
        ForEachCellFrame((i, frame) => frame.BorderBrush =
            i == index ? new SolidColorBrush(StratumWin.Theme.StratumTheme.SelectionOutline) : Brushes.Transparent);
    }
    // Repaint of every realized cell canvas: the ui-tester snapshot needs the chart pixels by
    // the time its READ round's reply arrives (ADR-0121 P3b).
    public void InvalidateCells() => ForEachCellFrame(
        (_, frame) => (frame.Child as DisplayListChartView)?.InvalidateVisual());

    // Rasterise the whole gallery via the shared display-list renderer at the export scale -
    // STRICTLY on demand (no resident bitmap): NULL when there is no gallery.
    public byte[]? EncodeBitmap(double w, double h, float scale,
        SKEncodedImageFormat format, int quality)
    {
        // The pixel size is the logical size × scale, rounded and at least 1. For example, 800 ×
        // 600 at scale 2 gives 1600 × 1200.
        if (_builders.Count == 0) return null;   // the host asks for ANY type: no gallery, no bitmap
        var pw = Math.Max(1, (int)Math.Round(w * scale));
        var ph = Math.Max(1, (int)Math.Round(h * scale));
        // Surface creation can fail, for example on an oversized request; that returns null just
        // as having no gallery does.
        using var surface = SKSurface.Create(new SKImageInfo(pw, ph));
        if (surface == null) return null;
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        // The canvas is scaled so that DrawPage works in logical units whatever the export scale.
        canvas.Scale(scale);
        DrawPage(canvas, w, h);
        canvas.Flush();
        using var snapshot = surface.Snapshot();
        using var data = snapshot.Encode(format, quality);
        return data?.ToArray();
    }

    // Mac's renderOutlineOnto (on an already-prepared context): translate, clip, draw.
    // The assoc gallery's combined export uses it to pack a per-cell legend ABOVE the panel.
    public void RenderInto(SKCanvas canvas, float x, float y, float w, float h)
    {
        if (_builders.Count == 0) return;   // nothing until a source is modeled (mac's CGImage? == nil)
        canvas.Save();
        canvas.Translate(x, y);
        canvas.ClipRect(new SKRect(0, 0, w, h), SKClipOperation.Intersect);
        DrawPage(canvas, w, h);
        canvas.Restore();
    }

    // Page PDF: the whole gallery as one page in the selected orientation (1500x1200
    // landscape, 1200x1500 portrait).
    public byte[]? EncodePdf(bool landscape)
    {
        if (_builders.Count == 0) return null;   // NULL until a source is modeled (mac's nil)
        float pw = landscape ? 1500 : 1200, ph = landscape ? 1200 : 1500;
        using var ms = new MemoryStream();
        // The document must be disposed before the stream is read, because disposal finishes
        // writing the PDF into the stream.
        using (var doc = SKDocument.CreatePdf(ms))
        {
            var canvas = doc.BeginPage(pw, ph);
            canvas.Clear(SKColors.White);
            DrawPage(canvas, pw, ph);
            doc.EndPage();
        }
        return ms.ToArray();
    }
    // The Density tile carries the whole gallery page as one image.
    public int CellCount => _builders.Count;
    // The sectioned target's export layout: one section per listed parent.
    public int SectionCount => _sections.Count;
    // The density grid per export target: flat = cell count x columns; sectioned = one row
    // per section at the density column count.
    public (int Rows, int Columns) DensityGrid
    {
        get
        {
            // A sectioned grid is one row per section at the density column count; both values are
            // clamped to at least one.
            return _sections.Count > 0
                ? (Math.Max(1, _sections.Count), Math.Max(1, _densityColumns))
                : (CellCount, Columns);
        }
    }

    // One section's page into a density target's rect (ADR-0119 P5).
    public void RenderSectionPageInto(SKCanvas canvas, float x, float y, float w, float h, int sectionIndex)
    {
        // An out-of-range section index draws nothing rather than throwing.
        if (sectionIndex < 0 || sectionIndex >= _sections.Count) return;
        canvas.Save();
        canvas.Translate(x, y);
        canvas.ClipRect(new SKRect(0, 0, w, h), SKClipOperation.Intersect);
        DrawSection(canvas, w, h, sectionIndex);
        canvas.Restore();
    }

    public int Columns => Math.Max(1, _columns);

    private void DrawPage(SKCanvas canvas, double w, double h)
    {
        // The split parent column overrides the uniform grid with mac's sectioned export.
        if (_sections.Count > 0)
        {
            DrawSectionedPage(canvas, (float)w, (float)h);
            return;
        }
        var total = _builders.Count;
        var columns = Columns;
        var rows = GalleryGridLayout.Rows(total, columns);
        DrawGrid(canvas, (float)w, (float)h, 0, total, rows, columns, true);   // fit to area, like the centered/detail bodies
    }

    // The gallery export's rows band: the nearest ancestor analysis panel's rows-line band,
    // else an empty band.
    private Native.CardFilterApi.RowsBand RowsBand(float w)
    {
        // The walk goes up the logical tree, so it reaches the panel even when the gallery is not
        // in a visual tree, as happens during export.
        for (DependencyObject? node = this; node != null; node = LogicalTreeHelper.GetParent(node))
            if (node is StratumWin.Panels.AnalysisPanel p) return p.RowsLineBand(w);
        return new Native.CardFilterApi.RowsBand();
    }
}
