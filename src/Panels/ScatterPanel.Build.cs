/*
 * Builds the scatter panel and keeps the engine's scatter configuration in step with its pickers
 * and option chips. The constructor fills the column lists, restores the X, Y, partition and
 * gallery selections, fit and order settings and option bits, and syncs the matrix variables. It
 * then builds the bar, attaches notes, marking, hit reveal, zoom and loupe, and runs Rebuild.
 * Rebuild packs the state with Flags and writes it to the engine, then refreshes the four chips.
 * It either shows a confirmation for a large matrix that hasn't been approved, or lays out the
 * gallery (sectioned when the engine reports several sections), or shows the single chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The scatter panel's construction, control bar and rebuild.</summary>
public sealed partial class ScatterPanel
{
    /// <summary>
    /// Column lists and saved state are restored before BuildBar, because the pickers are built
    /// from them. Rebuild runs once at the end, and _built is set only after it returns.
    /// </summary>
    public ScatterPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _axis.AddRange(ds.AxisColumns());
        _numeric.AddRange(ds.NumericColumns());
        _discrete.AddRange(ds.DiscreteColumns());
        _fits = ds.ScatterFits();
        _summaries = new ControlBarSummaries(null);
        _seriesKeysForInspector = new();
        // An empty approved key means no matrix size has been approved yet, so the first matrix
        // that needs confirmation shows the prompt.
        _approvedMatrixSizeKey = "";

        var cfg = ds.GetScatter(analysisId) ?? new ScatterConfig();
        RestoreSaved(cfg.XsCsv, _xs);
        RestoreSaved(cfg.YsCsv, _ys);
        RestoreSaved(cfg.GroupsCsv, _partitions);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        // The Parameters role gets a function over the X and Y sets, so it sees the current
        // selection each time it is evaluated.
        _roles = new ChartRoleBinding("scatter")
            .With(ChartRole.Parameters, () => _xs.Concat(_ys))
            .With(ChartRole.Partition, _partitions).With(ChartRole.Gallery, _gallery);
        _fitCode = cfg.FitCode;
        _smooth = cfg.Smooth;
        _refLines = cfg.RefLines;
        _orderByCol = cfg.OrderByCol;
        _corrMask = cfg.CorrMask;
        int f = cfg.Flags;
        _logX = (f & ScatterFlags.LogX) != 0;
        _logY = (f & ScatterFlags.LogY) != 0;
        _symbolsByGroup = (f & ScatterFlags.SymbolsByGroup) != 0;
        _fitPerGroup = (f & ScatterFlags.FitPerGroup) != 0;
        _matrix = (f & ScatterFlags.Matrix) != 0;
        _marginals = (f & ScatterFlags.MarginalHistograms) != 0;
        _connect = (f & ScatterFlags.Connect) != 0;
        _corrPerGroup = (f & ScatterFlags.CorrPerGroup) != 0;
        _endMarkers = (f & ScatterFlags.EndMarkers) != 0;
        _seriesLabels = (f & ScatterFlags.SeriesLabels) != 0;
        // Arrows take several bits. They are masked and shifted down here, and Flags shifts them
        // up and masks again. For example, 2 goes in as 2 << ArrowsShift and comes back as 2.
        _arrows = (f & ScatterFlags.ArrowsMask) >> ScatterFlags.ArrowsShift;
        _fitShowOverall = (f & ScatterFlags.FitShowOverall) != 0;
        _corrShowOverall = (f & ScatterFlags.CorrShowOverall) != 0;
        // Runs before BuildBar, which hands _vars to the Variables picker.
        SyncMatrixVariables();

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId, IsChartShown,
            () => ChartPanelParts.PlotOf(_chart), OnChartStyleChanged, SupportsLoupe);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        _chart.EnableRowMarking(Ds, _analysisId, Ds.ScatterRowMarker(_analysisId));
        // Reveal hit tests use the chart's current rendered size, so they match what is on screen.
        _chart.EnableReveal(p => Ds.ScatterHitReveal(_chart.ActualWidth, _chart.ActualHeight, p.X, p.Y, _analysisId));
        _chart.EnableZoom(Ds, _analysisId, ZoomGeometry, _chart.InvalidateVisual);
        EnableLoupeDrag();

        Rebuild();
        _built = true;
    }

    /// <summary>The X, Y (or matrix Variables), partition and gallery pickers, the matrix toggle
    /// and the layout, trend, correlation and reference-line chips.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var axis = _axis.ConvertAll(a => a.Name);
        var discrete = _discrete.ConvertAll(d => d.Name);
        _xPicker = Bar.AddColumnPicker("X Axis", axis, _xs, Rebuild, allowNone: false);
        _yPicker = Bar.AddColumnPicker("Y Axis", axis, _ys, Rebuild, allowNone: false);
        // Changes to the Variables picker go through ApplyVariablesToAxes rather than straight to
        // Rebuild.
        _varsPicker = Bar.AddColumnPicker("Variables", axis, _vars, ApplyVariablesToAxes, allowNone: false);
        Bar.AddColumnPicker("Partition", discrete, _partitions, Rebuild, excluded: ExcludedFromPartition);
        Bar.AddColumnPicker("Gallery", discrete, _gallery, Rebuild, excluded: ExcludedFromGallery);
        Bar.AddDivider();
        _matrixToggle = Bar.AddToggle("Matrix", _matrix, SetMatrix);
        _layoutChip = Bar.AddLiveOptionsChip("Layout", LayoutSummary, BuildLayoutRows);
        _trendChip = Bar.AddLiveOptionsChip("Trend", TrendSummary, BuildTrendRows);
        _corrChip = Bar.AddLiveOptionsChip("Correlation", CorrelationSummary, BuildCorrelationRows);
        _refLinesChip = Bar.AddReferenceLinesChip(GetRefLines, SetRefLines, RefLinesSummary);
        UpdateControlVisibility();
    }

    /// <summary>The correlation chip's rows: one check per method, then the per-group choices
    /// when a partition splits the points.</summary>
    private void BuildCorrelationRows(StackPanel list)
    {
        var methods = EngineConstants.PickerLabels(EngineConstants.Picker.CorrelationMethod);
        for (int i = 0; i < methods.Count; i++)
        {
            // Bit i stands for method i in the picker order. For example, the third method is bit
            // 4, and unchecking it clears only that bit before the rebuild.
            int bit = 1 << i;
            list.Children.Add(StratumControlBar.ChipCheck(methods[i], (_corrMask & bit) != 0, on =>
            {
                _corrMask = on ? _corrMask | bit : _corrMask & ~bit;
                Rebuild();
            }));
        }
        // Per-group choices appear only while a partition splits the points. Show Overall appears
        // only when Each Sub-Group is on.
        if (_partitions.Count == 0) return;
        list.Children.Add(new Separator { Margin = new System.Windows.Thickness(0, 4, 0, 4) });
        list.Children.Add(StratumControlBar.ChipCheck("Each Sub-Group", _corrPerGroup, SetCorrPerGroup));
        if (_corrPerGroup)
            list.Children.Add(StratumControlBar.ChipCheck("Show Overall", _corrShowOverall, SetCorrShowOverall));
    }

    /// <summary>Orders a trajectory: picker index 0 is row order, index i the axis column i − 1.</summary>
    private void SetOrder(int i)
    {
        // Index 0, or an index past the axis list, stores −1. For example, i = 2 stores the engine
        // index of _axis[1].
        _orderByCol = i > 0 && i <= _axis.Count ? _axis[i - 1].Index : -1;
        Rebuild();
    }

    /// <summary>The option bits of the current state.</summary>
    private int Flags() =>
        (_logX ? ScatterFlags.LogX : 0) | (_logY ? ScatterFlags.LogY : 0)
        | (_symbolsByGroup ? ScatterFlags.SymbolsByGroup : 0) | (_fitPerGroup ? ScatterFlags.FitPerGroup : 0)
        | (_matrix ? ScatterFlags.Matrix : 0) | (_marginals ? ScatterFlags.MarginalHistograms : 0)
        | (_connect ? ScatterFlags.Connect : 0) | (_corrPerGroup ? ScatterFlags.CorrPerGroup : 0)
        | (_endMarkers ? ScatterFlags.EndMarkers : 0) | (_seriesLabels ? ScatterFlags.SeriesLabels : 0)
        | ((_arrows << ScatterFlags.ArrowsShift) & ScatterFlags.ArrowsMask)
        | (_fitShowOverall ? ScatterFlags.FitShowOverall : 0) | (_corrShowOverall ? ScatterFlags.CorrShowOverall : 0);

    /// <summary>Writes the options to the engine and shows the chart, or the gallery (several
    /// X or Y columns, a matrix, or gallery columns) as the engine lays it out.</summary>
    private void Rebuild()
    {
        if (!_renderOnly) RebuildRaise();
        string partCsv = PickCsv(_discrete, _partitions);
        // A null reference-line string is sent as an empty string.
        Ds.SetScatter(_analysisId, _fitCode, Flags(), _smooth, _refLines ?? "", PickCsv(_axis, _xs), PickCsv(_axis, _ys),
            partCsv, PickCsv(_discrete, _gallery), _orderByCol, _corrMask);
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _layoutChip?.RefreshSummary();
        _trendChip?.RefreshSummary();
        _corrChip?.RefreshSummary();
        _refLinesChip?.RefreshSummary();
        UpdateControlVisibility();
        UpdateCorrelationChip();

        int n = MatrixVariableCount;
        // A matrix large enough to need confirmation shows a prompt instead of drawing, unless its
        // size key equals the one approved last. Any other key prompts again.
        if (MatrixActive && EngineConstants.ScatterMatrix.RequiresConfirmation(n) && _approvedMatrixSizeKey != MatrixSizeKey)
        {
            // The key is captured now, so the approval covers the matrix shown in this prompt.
            var key = MatrixSizeKey;
            // Approving stores the key captured for this prompt and reruns Rebuild, which then
            // passes the check and draws.
            _contentHost.Content = EmptyState.Make(
                Loc.Fill("%lld variables selected — a matrix of %lld cells. Drawing it will take a moment.",
                    n, EngineConstants.ScatterMatrixPayload.CellCount(n)),
                Loc.T("Show the Matrix"), () => { _approvedMatrixSizeKey = key; Rebuild(); },
                Loc.T("Draw the full matrix. Narrow the Variables selection instead if you only need part of it."));
            // The early return skips the gallery, chart and inspector setup until the matrix is
            // approved.
            return;
        }

        // The engine decides whether a gallery applies. An empty cell list falls back to the
        // single chart.
        var cells = Ds.ScatterGalleryCells(_analysisId);
        _galleryActive = cells.Count > 0;
        if (_galleryActive)
        {
            _galleryPanelDisplay = cells.ConvertAll(c => (c.Raw, c.Display));
            _galleryView.ConfigureCell = (i, cell) =>
            {
                if (i >= cells.Count) return;
                // A cell without a panel value uses an empty string in marking, reveal, drawing
                // and hit tests.
                var (raw, _, panel) = cells[i];
                cell.EnableRowMarking(Ds, _analysisId, Ds.ScatterRowMarker(_analysisId, raw, panel ?? "", Thumbnails.GalleryCell));
                cell.EnableReveal(p => Ds.ScatterHitReveal(cell.ActualWidth, cell.ActualHeight, p.X, p.Y, _analysisId,
                    raw, panel ?? "", Thumbnails.GalleryCell));
            };
            var builders = cells.ConvertAll<Func<double, double, List<DrawOp>>>(c => (w, h) =>
                Ds.ScatterDisplayList(w, h, _analysisId, c.Raw, c.Panel ?? "", Thumbnails.GalleryCell) ?? new());
            var hits = cells.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(c => (px, py, w, h) =>
                Ds.ScatterHitTest(w, h, px, py, _analysisId, c.Raw, c.Panel ?? "", Thumbnails.GalleryCell));
            // A matrix uses one column per variable, so n variables lay out as n cells per row.
            // Other galleries use _galleryCols.
            int columns = MatrixActive ? MatrixVariableCount : _galleryCols;
            var heading = GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading;
            var legend = Ds.ScatterGalleryLegend(_analysisId, partCsv);
            var sections = Ds.ScatterGallerySections(_analysisId);
            // For sections (A, 3) and (B, 2), the starts become (A, 0) and (B, 3), which are each
            // section's first cell index.
            if (sections.Count > 1)
            {
                // Each section's first cell: the sections' counts summed in order.
                var starts = new List<(string Request, int Start)>();
                int start = 0;
                foreach (var (label, count) in sections)
                {
                    starts.Add((label, start));
                    start += count;
                }
                _galleryView.SetSectionedCells(builders, legend, columns, starts, hits, heading,
                    cellTitles: _galleryPanelDisplay);
            }
            else
                _galleryView.SetCells(builders, legend, columns, hits, heading, cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            _chart.Builder = (w, h) => DisplayList(w, h) ?? new();
            _chart.HitTester = HitTest;
            _contentHost.Content = _chart;
        }
        ComputeInspectorConfig(partCsv);
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        // Does nothing until an inspector exists. Rebuild has already computed the configuration
        // this would push.
        if (_inspector == null) return;
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector,
            ScatterAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId));
    }
}
