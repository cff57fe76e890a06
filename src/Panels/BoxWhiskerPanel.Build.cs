using System;
using System.Collections.Generic;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The box-and-whisker panel's construction, control bar and rebuild.</summary>
public sealed partial class BoxWhiskerPanel
{
    public BoxWhiskerPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _axis = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();
        _partitions = new HashSet<string>();
        _gallery = new HashSet<string>();
        _dataGroups = new HashSet<string>();
        _summaries = new ControlBarSummaries(null);
        _seriesKeysForInspector = new();
        _curPartCsv = _curParamsCsv = _curDataGroupsCsv = "";

        var cfg = ds.GetBoxWhisker(analysisId) ?? new BoxWhiskerConfig();
        (_col, _params) = RestoreDistributionParams(_axis, cfg.Col, cfg.ParamsCsv);
        RestoreSaved(cfg.PartitionsCsv, _partitions);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        RestoreSaved(cfg.DataGroupsCsv, _dataGroups);
        _roles = new ChartRoleBinding("boxWhisker")
            .With(ChartRole.Parameters, _params).With(ChartRole.Partition, _partitions)
            .With(ChartRole.Gallery, _gallery).With(ChartRole.DataGroup, _dataGroups);
        _whiskerType = cfg.WhiskerType;
        _trendType = cfg.TrendType;
        _statsMask = cfg.StatsMask;
        _paramGallery = cfg.ParamGallery != 0;
        int f = cfg.Flags;
        _jitter = (f & BoxFlags.Jitter) != 0;
        _mean = (f & BoxFlags.Mean) != 0;
        _notch = (f & BoxFlags.Notch) != 0;
        _dataGroupSep = (f & BoxFlags.DataGroupSep) != 0;
        _dataGroupSymbols = (f & BoxFlags.DataGroupSymbols) != 0;
        _showStats = (f & BoxFlags.ShowStats) != 0;
        _outliers = (f & BoxFlags.HideOutliers) == 0;
        _horizontal = (f & BoxFlags.Horizontal) != 0;

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
            IsChartShown, () => ChartPanelParts.PlotOf(_chart), OnRolesChanged);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        _chart.EnableRowMarking(Ds, _analysisId, RowMark);
        _chart.EnableZoom(Ds, _analysisId, RevealGeometry, _chart.InvalidateVisual);

        Rebuild();
        _built = true;
    }

    /// <summary>The parameter, partition, gallery and data-group pickers, the whisker style, the
    /// overlays and the statistics chip.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var discrete = _discrete.ConvertAll(d => d.Name);
        _paramPicker = Bar.AddColumnPicker("Parameters", _axis.ConvertAll(a => a.Name), _params, OnParamsChanged,
            allowNone: false);
        Bar.AddColumnPicker("Partition", discrete, _partitions, Rebuild, excluded: PartitionExcludeSet);
        _galleryPicker = Bar.AddGalleryPicker(discrete, _gallery, HasMultipleParams, IsParamGallery,
            OnParamGalleryToggled, OnGalleryChanged, GalleryExcludeSet);
        Bar.AddColumnPicker("Data Groups", discrete, _dataGroups, OnDataGroupsChanged, excluded: DataGroupExcludeSet);
        Bar.AddDivider();
        Bar.AddMenuPicker("Whiskers", EngineConstants.PickerLabels(EngineConstants.Picker.BoxWhiskerStyle),
            _whiskerType, OnWhiskerTypeChanged);
        var trendLabels = EngineConstants.PickerLabels(EngineConstants.Picker.BoxTrendType);
        Bar.AddOptionsChip("Overlays", () => OverlaysSummary(trendLabels),
            (list, update) => BuildOverlayChips(list, update, trendLabels));
        _statsChip = Bar.AddDistStatisticsChip(StatisticsSummary, IsStatsShown, OnStatsToggled, StatsMask,
            OnStatsMaskChanged, Array.Empty<(string, int)>(), () => 0, _ => { });
    }

    /// <summary>The option bits of the current state.</summary>
    private int Flags() =>
        (_jitter ? BoxFlags.Jitter : 0) | (_mean ? BoxFlags.Mean : 0) | (_notch ? BoxFlags.Notch : 0)
        | (_dataGroupSep ? BoxFlags.DataGroupSep : 0) | (_dataGroupSymbols ? BoxFlags.DataGroupSymbols : 0)
        | (_showStats ? BoxFlags.ShowStats : 0) | (_outliers ? 0 : BoxFlags.HideOutliers)
        | (_horizontal ? BoxFlags.Horizontal : 0);

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
    /// engine lays the chart out as cells.</summary>
    private void Rebuild()
    {
        if (!_renderOnly) RebuildRaise();
        string partCsv = PickCsv(_discrete, _partitions), galleryCsv = PickCsv(_discrete, _gallery),
            paramsCsv = PickCsv(_axis, _params), dgCsv = PickCsv(_discrete, _dataGroups);
        int col = _col, whisker = _whiskerType, flags = Flags(), trend = _trendType, mask = _statsMask;
        Ds.SetBoxWhisker(_analysisId, col, whisker, flags, trend, mask, _paramGallery ? 1 : 0,
            partCsv, galleryCsv, paramsCsv, dgCsv);
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _statsChip?.RefreshSummary();
        UpdateControlVisibility();
        (_curCol, _curWhisker, _curFlags, _curTrend, _curStatsMask, _curPartCsv, _curParamsCsv, _curDataGroupsCsv)
            = (col, whisker, flags, trend, mask, partCsv, paramsCsv, dgCsv);

        var cells = col >= 0 ? Ds.DistGalleryCells(_analysisId) : new();
        if (cells.Count > 0)
        {
            // A cell of one parameter draws that parameter alone; any other cell is the keyed
            // slice of the whole chart.
            var args = cells.ConvertAll(c => c.Param >= 0
                ? (P: c.Param, G: "", Ps: c.Param.ToString(), Fr: "")
                : (P: col, G: galleryCsv, Ps: paramsCsv, Fr: c.Key));
            var markers = new List<RowMarkGesture>();
            var reveals = new List<Func<double, double, double, double, (int, string)?>>();
            for (int i = 0; i < cells.Count; i++)
            {
                markers.Add(Ds.BoxWhiskerRowMarker(args[i].P, whisker, flags, trend, mask, partCsv, args[i].G,
                    args[i].Ps, dgCsv, args[i].Fr, _analysisId, cells[i].Display, Thumbnails.GalleryCell));
                reveals.Add((_, _, _, _) => null);
            }
            _galleryPanelDisplay = cells.ConvertAll(c => (c.Key, c.Display));
            _galleryView.ConfigureCell = (i, cell) => WireGalleryCell(i, cell, markers, reveals);
            var builders = new List<Func<double, double, List<DrawOp>>>();
            var hits = new List<Func<double, double, double, double, List<TooltipRow>>>();
            for (int i = 0; i < cells.Count; i++)
            {
                var (p, g, ps, fr) = args[i];
                string key = cells[i].Display;
                builders.Add((w, h) => GalleryCellDisplayList(p, whisker, flags, trend, mask, partCsv, g, ps, dgCsv,
                    fr, key, w, h) ?? new());
                hits.Add((px, py, w, h) => GalleryCellHitTest(p, whisker, flags, trend, mask, partCsv, g, ps, dgCsv,
                    fr, key, px, py, w, h));
            }
            _galleryView.SetCells(builders,
                Ds.BoxWhiskerGalleryLegend(col, whisker, flags, trend, partCsv, galleryCsv, paramsCsv, dgCsv,
                    _paramGallery, _analysisId),
                _galleryView.Columns, hits,
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            _chart.Builder = (w, h) => col < 0 ? new() :
                BoxDisplayList(col, whisker, flags, trend, mask, partCsv, paramsCsv, dgCsv, w, h) ?? new();
            _chart.HitTester = (px, py, w, h) => col < 0 ? new() :
                BoxHitTest(col, whisker, flags, trend, mask, partCsv, paramsCsv, dgCsv, px, py, w, h);
            _contentHost.Content = _chart;
        }
        ComputeInspectorConfig();
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector,
            BoxAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId));
    }
}
