/*
 * Builds a violin panel from the dataset's saved violin settings and keeps the engine in step with
 * its controls. The constructor restores the column, parameters, picker selections and option
 * bits, binds the selections to chart roles, lays out the chart area and wires row marking, reveal
 * and zoom, then runs the first Rebuild. Each control change sets a field and calls Rebuild, which
 * writes every setting to the engine, records the committed values in the _cur fields that the
 * chart interactions read, and shows either one chart or a gallery of cells.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The violin panel's construction, control bar and rebuild.</summary>
public sealed partial class ViolinPanel
{
    public ViolinPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _axis = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();
        _summaries = new ControlBarSummaries(null);

        // Missing saved settings fall back to a default ViolinConfig.
        var cfg = ds.GetViolin(analysisId) ?? new ViolinConfig();
        // RestoreDistributionParams resolves the saved column and parameter list against the
        // numeric columns; the parameters are merged into _params with UnionWith rather than
        // replacing the set.
        var (col, parameters) = RestoreDistributionParams(_axis, cfg.Col, cfg.ParamsCsv);
        _col = col;
        _params.UnionWith(parameters);
        RestoreSaved(cfg.PartitionsCsv, _partitions);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        RestoreSaved(cfg.DataGroupsCsv, _dataGroups);
        // Binds the parameter, partition, gallery and data-group selections to their chart roles
        // under the "violin" key.
        _roles = new ChartRoleBinding("violin")
            .With(ChartRole.Parameters, _params).With(ChartRole.Partition, _partitions)
            .With(ChartRole.Gallery, _gallery).With(ChartRole.DataGroup, _dataGroups);
        _inner = cfg.Inner;
        _scale = cfg.Scale;
        _bandwidthRule = cfg.BandwidthRule;
        _bandwidth = cfg.Bandwidth;
        _trendType = cfg.TrendType;
        _statsMask = cfg.StatsMask;
        // ParamGallery is stored as an integer: any nonzero value turns it on, and Rebuild writes
        // back 1 or 0.
        _paramGallery = cfg.ParamGallery != 0;
        // Each of the six options is one bit of Flags, and Flags() packs them back into the same
        // bits.
        int f = cfg.Flags;
        _jitter = (f & ViolinFlags.Jitter) != 0;
        _mean = (f & ViolinFlags.Mean) != 0;
        _dataGroupSep = (f & ViolinFlags.DataGroupSep) != 0;
        _dataGroupSymbols = (f & ViolinFlags.DataGroupSymbols) != 0;
        _showStats = (f & ViolinFlags.ShowStats) != 0;
        _horizontal = (f & ViolinFlags.Horizontal) != 0;

        BuildBar();
        // Later children of the grid draw on top, so the note overlay sits above the gallery ring,
        // which sits above the chart or gallery.
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
            () => ChartShown, () => ChartPanelParts.PlotOf(_chart), OnStyleEdited);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        // Row marks, reveal and zoom follow the committed chart.
        _chart.EnableRowMarking(Ds, _analysisId, (w, h, op, x0, y0, x1, y1) =>
            Ds.ViolinRowMarker(_curCol, _curFlags, _curTrend, _curStatsMask, _curInner, _curScale, _curBandwidthRule,
                _curBandwidth, _curPartCsv ?? "", "", _curParamsCsv ?? "", _curDataGroupsCsv ?? "", "", _analysisId, "", 0)
                (w, h, op, x0, y0, x1, y1));
        // These lambdas read the _cur fields when they run rather than when they are created, so
        // they use whatever the latest Rebuild committed; the ?? "" covers CSV fields not yet set,
        // and the empty gallery and frame strings with a zero last slot match the arguments
        // Rebuild's single-chart path passes.
        _chart.EnableReveal(p => Ds.ViolinHitReveal(_curCol, _curFlags, _curTrend, _curStatsMask, _curInner, _curScale,
            _curBandwidthRule, _curBandwidth, _curPartCsv ?? "", "", _curParamsCsv ?? "", _curDataGroupsCsv ?? "", "",
            _analysisId, "", 0, _chart.ActualWidth, _chart.ActualHeight, p.X, p.Y));
        // With no column (_curCol below zero) zoom gets an empty geometry string instead of
        // calling the engine.
        _chart.EnableZoom(Ds, _analysisId, (w, h) => _curCol < 0 ? "" :
            Ds.ViolinZoomGeometry(_curCol, _curFlags, _curTrend, _curStatsMask, _curInner, _curScale, _curBandwidthRule,
                _curBandwidth, _curPartCsv ?? "", "", _curParamsCsv ?? "", _curDataGroupsCsv ?? "", _analysisId, w, h),
            _chart.InvalidateVisual);

        // _built turns true only after the first Rebuild, so it is false throughout construction.
        Rebuild();
        _built = true;
    }

    /// <summary>The parameter, partition, gallery and data-group pickers, the inner mark and
    /// bandwidth rule, the overlays and the statistics chip.</summary>
    private void BuildBar()
    {
        // Clearing first means a rebuilt bar does not duplicate its controls.
        Bar.Clear();
        var discrete = _discrete.ConvertAll(d => d.Label);
        // Parameters cannot be left empty, and their changes go through OnParamsChanged rather
        // than straight to Rebuild.
        _paramPicker = Bar.AddColumnPicker("Parameters", _axis.ConvertAll(a => a.Label), _params, OnParamsChanged,
            allowNone: false);
        Bar.AddColumnPicker("Partition", discrete, _partitions, Rebuild, excluded: () => Selection);
        _galleryPicker = Bar.AddGalleryPicker(discrete, _gallery, () => IsMultiSeriesLayout,
            () => DisplayAllParameters, on => DisplayAllParameters = on, OnGalleryChanged, () => GallerySelection);
        Bar.AddColumnPicker("Data Groups", discrete, _dataGroups, OnDataGroupsChanged,
            excluded: () => DataGroupSelection);
        Bar.AddDivider();
        // Each menu picker stores the chosen index in its field and rebuilds.
        Bar.AddMenuPicker("Inner", EngineConstants.PickerLabels(EngineConstants.Picker.ViolinInner), _inner,
            i => { _inner = i; Rebuild(); });
        Bar.AddMenuPicker("Bandwidth", EngineConstants.PickerLabels(EngineConstants.Picker.KernelBandwidthRule),
            _bandwidthRule, i => { _bandwidthRule = i; Rebuild(); });
        var scaleLabels = EngineConstants.PickerLabels(EngineConstants.Picker.ViolinScale);
        var trendLabels = EngineConstants.PickerLabels(EngineConstants.Picker.BoxTrendType);
        // The scale and trend labels are read once here and shared by the summary and the chip
        // rows.
        Bar.AddOptionsChip("Overlays", () => OverlaysSummary(trendLabels),
            (list, update) => BuildOverlayChips(list, update, scaleLabels, trendLabels));
        // The statistics chip gets an empty extra-options list, a constant zero and a no-op setter
        // for that list.
        _statsChip = Bar.AddDistStatisticsChip(() => StatsRowVar, () => RollUpSeparately, ToggleRollUp,
            () => StatsMask, SetStatsMask, Array.Empty<(string, int)>(), () => 0, _ => { });
    }

    /// <summary>The overlays chip's summary: the marks that are on, or None.</summary>
    private string OverlaysSummary(List<string> trendLabels)
    {
        // With the mean and data points on and one box the summary reads "Mean · Data Points"; the
        // trend label joins only with several boxes and a trend type above zero, its index clamped
        // into the list, so 7 with four labels picks the last one.
        var parts = new List<string>();
        if (_mean) parts.Add(Loc.T("Mean"));
        if (_jitter) parts.Add(Loc.T("Data Points"));
        if (HasMultipleBoxes && _trendType > 0)
            parts.Add(trendLabels[Math.Clamp(_trendType, 0, trendLabels.Count - 1)]);
        return parts.Count != 0 ? string.Join(" · ", parts) : Loc.T("None");
    }

    /// <summary>The overlays chip's rows; the rows that need several violins show only then.</summary>
    private void BuildOverlayChips(StackPanel list, Action update, List<string> scaleLabels, List<string> trendLabels)
    {
        // The chip's update callback is kept in _overlaysSummary; each row sets its field,
        // rebuilds, then calls update so the chip's summary follows the new state.
        _overlaysSummary = update;
        list.Children.Add(StratumControlBar.ChipCheck("Mean", _mean, on => { _mean = on; Rebuild(); update(); }));
        // The data-points, separation, scale and trend rows are kept in fields so
        // UpdateControlVisibility can show or hide them, and it runs at the end because the rows
        // exist only now.
        _dataPointsToggle = StratumControlBar.ChipCheck("Data Points", _jitter, on => { _jitter = on; Rebuild(); update(); });
        list.Children.Add(_dataPointsToggle);
        _dataGroupSepToggle = StratumControlBar.ChipCheck("Separate Data Groups", _dataGroupSep,
            on => { _dataGroupSep = on; Rebuild(); update(); });
        list.Children.Add(_dataGroupSepToggle);
        _scaleChipRow = StratumControlBar.ChipPicker("Scale", scaleLabels, _scale, i => { _scale = i; Rebuild(); update(); });
        list.Children.Add(_scaleChipRow);
        _trendChipRow = StratumControlBar.ChipPicker("Trend Line", trendLabels, _trendType,
            i => { _trendType = i; Rebuild(); update(); });
        list.Children.Add(_trendChipRow);
        UpdateControlVisibility();
    }

    /// <summary>The option bits of the current state.</summary>
    private int Flags() =>
        (_jitter ? ViolinFlags.Jitter : 0) | (_mean ? ViolinFlags.Mean : 0)
        | (_dataGroupSep ? ViolinFlags.DataGroupSep : 0) | (_dataGroupSymbols ? ViolinFlags.DataGroupSymbols : 0)
        | (_showStats ? ViolinFlags.ShowStats : 0) | (_horizontal ? ViolinFlags.Horizontal : 0);

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
    /// engine lays the chart out as cells.</summary>
    private void Rebuild()
    {
        // RebuildRaise is skipped in render-only mode; the engine write below still happens.
        if (!_renderOnly) RebuildRaise();
        // Every setting is copied into locals first; the cell and chart callbacks capture these,
        // so they keep drawing with this rebuild's values even if a field changes before the next
        // Rebuild.
        string partCsv = PickCsv(_discrete, _partitions), galleryCsv = PickCsv(_discrete, _gallery),
            paramsCsv = PickCsv(_axis, _params), dgCsv = PickCsv(_discrete, _dataGroups);
        int col = _col, flags = Flags(), trend = _trendType, mask = _statsMask, inner = _inner, scale = _scale,
            bwRule = _bandwidthRule;
        double bw = _bandwidth;
        // The whole state goes to the engine on every rebuild; the summaries are re-read
        // afterwards so the statistics chip and control visibility match it.
        Ds.SetViolin(_analysisId, col, flags, trend, mask, inner, scale, bwRule, bw, _paramGallery ? 1 : 0,
            partCsv, galleryCsv, paramsCsv, dgCsv);
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _statsChip?.RefreshSummary();
        UpdateControlVisibility();
        (_curCol, _curInner, _curScale, _curBandwidthRule, _curFlags, _curTrend, _curStatsMask, _curBandwidth)
            = (col, inner, scale, bwRule, flags, trend, mask, bw);
        (_curPartCsv, _curParamsCsv, _curDataGroupsCsv) = (partCsv, paramsCsv, dgCsv);

        // Gallery cells are asked for only when a column is set; with no column, or when the
        // engine lists no cells, the single chart is shown.
        var cells = col >= 0 ? Ds.DistGalleryCells(_analysisId) : new();
        if (cells.Count > 0)
        {
            _galleryPanelDisplay = cells.ConvertAll(c => (c.Key, c.Display));
            // A cell with Param zero or above draws that parameter alone with no gallery CSV or
            // frame key, so Param 3 gives P 3 and Ps "3"; any other cell uses the main column, the
            // gallery and parameter CSVs, and its Key as the frame.
            var args = cells.ConvertAll(c => c.Param >= 0
                ? (P: c.Param, G: "", Ps: c.Param.ToString(), Fr: "", Label: c.Display)
                : (P: col, G: galleryCsv, Ps: paramsCsv, Fr: c.Key, Label: c.Display));
            // An index past the args list is ignored; each cell's marking and reveal get the same
            // arguments as its drawing, with Thumbnails.GalleryCell in the cell slot.
            _galleryView.ConfigureCell = (i, cell) =>
            {
                if (i >= args.Count) return;
                var a = args[i];
                cell.EnableRowMarking(Ds, _analysisId, Ds.ViolinRowMarker(a.P, flags, trend, mask, inner, scale, bwRule,
                    bw, partCsv, a.G, a.Ps, dgCsv, a.Fr, _analysisId, a.Label, Thumbnails.GalleryCell));
                cell.EnableReveal(CellReveal(cell, (w, h, px, py) => Ds.ViolinHitReveal(a.P, flags, trend, mask, inner,
                    scale, bwRule, bw, partCsv, a.G, a.Ps, dgCsv, a.Fr, _analysisId, a.Label, Thumbnails.GalleryCell,
                    w, h, px, py)));
            };
            // Each cell gets a draw function and a hit tester built from its args entry, and a
            // null display list draws as empty; the column count is kept from the gallery view.
            _galleryView.SetCells(
                args.ConvertAll<Func<double, double, List<DrawOp>>>(a => (w, h) =>
                    Ds.ViolinDisplayList(a.P, flags, trend, mask, inner, scale, bwRule, bw, partCsv, a.G, a.Ps, dgCsv,
                        a.Fr, _analysisId, a.Label, Thumbnails.GalleryCell, w, h) ?? new()),
                Ds.ViolinGalleryLegend(col, flags, trend, partCsv, galleryCsv, paramsCsv, dgCsv, _paramGallery, _analysisId),
                _galleryView.Columns,
                args.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(a => (px, py, w, h) =>
                    Ds.ViolinHitTest(a.P, flags, trend, mask, inner, scale, bwRule, bw, partCsv, a.G, a.Ps, dgCsv,
                        a.Fr, _analysisId, a.Label, Thumbnails.GalleryCell, w, h, px, py)),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            // With no column both drawing and hit testing return empty lists; the single chart
            // passes empty gallery and frame strings and a zero in the cell slot.
            _chart.Builder = (w, h) => col < 0 ? new() :
                Ds.ViolinDisplayList(col, flags, trend, mask, inner, scale, bwRule, bw, partCsv, "", paramsCsv, dgCsv,
                    "", _analysisId, "", 0, w, h) ?? new();
            _chart.HitTester = (px, py, w, h) => col < 0 ? new() :
                Ds.ViolinHitTest(col, flags, trend, mask, inner, scale, bwRule, bw, partCsv, "", paramsCsv, dgCsv,
                    "", _analysisId, "", 0, w, h, px, py);
            _contentHost.Content = _chart;
        }
        // Inspector settings are recomputed on every rebuild but pushed to the inspector only
        // while it is visible.
        ComputeInspectorConfig();
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    /// <summary>
    /// Does nothing until an inspector exists.
    /// </summary>
    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector,
            ViolinAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId));
    }
}
