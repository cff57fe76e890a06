using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The histogram panel's construction, control bar and rebuild.</summary>
public sealed partial class HistogramPanel
{
    static HistogramPanel()
    {
        // The normality tests the statistics chip offers, by their engine code.
        NormalityChoices = EngineConstants.PickerLabels(EngineConstants.Picker.TwoSampleNormTest)
            .Select((label, code) => (label, code)).ToArray();
        HistogramAnnotationKinds = new() { "normalFit", "kde", "mean", "median", "sigma", "cumulative" };
    }

    public HistogramPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _axis = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();
        _partitions = new HashSet<string>();
        _gallery = new HashSet<string>();
        _summaries = new ControlBarSummaries(null);
        _seriesKeysForInspector = new();
        _curPartCsv = "";

        var cfg = ds.GetHistogram(analysisId) ?? new HistogramConfig();
        (_col, _params) = RestoreDistributionParams(_axis, cfg.Col, cfg.ParamsCsv);
        RestoreSaved(cfg.PartitionsCsv, _partitions);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        _roles = new ChartRoleBinding("histogram")
            .With(ChartRole.Parameters, _params).With(ChartRole.Partition, _partitions).With(ChartRole.Gallery, _gallery);
        _rule = cfg.Rule;
        _bins = cfg.Bins;
        _binWidth = cfg.BinWidth;
        _anchor = cfg.HasAnchor ? cfg.Anchor : null;
        int f = cfg.Flags;
        _yScale = (f & HistFlags.Density) != 0 ? 2 : (f & HistFlags.Percent) != 0 ? 1 : 0;
        _normal = (f & HistFlags.NormalCurve) != 0;
        _kde = (f & HistFlags.Kde) != 0;
        _mean = (f & HistFlags.Mean) != 0;
        _median = (f & HistFlags.Median) != 0;
        _sigma = (f & HistFlags.Sigma) != 0;
        _cumulative = (f & HistFlags.Cumulative) != 0;
        _counts = (f & HistFlags.Counts) != 0;
        _percent = (f & HistFlags.CountsPercent) != 0;
        _showStats = cfg.ShowStats != 0;
        _statsMask = cfg.StatsMask;
        _normality = cfg.NormalityCode;

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
            IsCommittedForHover, () => ChartPanelParts.PlotOf(_chart), RefreshCopySignature);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        // Row marks follow the committed chart, like the hover geometry.
        _chart.EnableRowMarking(Ds, _analysisId, (w, h, op, x0, y0, x1, y1) =>
            Ds.HistogramRowMarker(_curCol, _curRule, _curBins, _curBinWidth, _curFlags, _curStatsMask,
                _curShowStats, _curNormality, _curPartCsv, "", "", _analysisId, "", 0)(w, h, op, x0, y0, x1, y1));
        _chart.EnableZoom(Ds, _analysisId, ComputeHover, _chart.InvalidateVisual);

        Rebuild();
        _built = true;
    }

    /// <summary>The parameter, partition and gallery pickers, the bin controls, the y scale, the
    /// overlaid distributions and the statistics chip.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var discrete = _discrete.ConvertAll(d => d.Name);
        _paramPicker = Bar.AddColumnPicker("Parameters", _axis.ConvertAll(a => a.Name), _params, OnParamsChanged,
            allowNone: false);
        Bar.AddColumnPicker("Partition", discrete, _partitions, Rebuild, excluded: PartitionExcludedNames);
        _galleryPicker = Bar.AddColumnPicker("Gallery", discrete, _gallery, OnGalleryChanged,
            excluded: GalleryExcludedNames);
        Bar.AddDivider();
        Bar.AddBinControls(_rule, _bins, _binWidth, BinRuleChanged, BinCountChanged, BinWidthChanged,
            _anchor, AnchorChanged);
        Bar.AddMenuPicker("Y Axis", EngineConstants.PickerLabels(EngineConstants.Picker.HistYScale), _yScale, YScaleChanged);
        Bar.AddMenuPicker("Bar Labels", EngineConstants.PickerLabels(EngineConstants.Picker.CountBarMarks),
            _counts ? (_percent ? 2 : 1) : 0, OverlayYScaleChanged);
        Bar.AddDivider();
        Bar.AddOptionsChip("Distributions", DistributionsSummary, DistributionsChipContent);
        _statsChip = Bar.AddDistStatisticsChip(StatsSummary, StatsOn, StatsOnChanged, StatsMask, StatsMaskChanged,
            NormalityChoices, Normality, NormalityChanged);
    }

    /// <summary>The option bits of the current state.</summary>
    private int Flags() =>
        (_yScale == 1 ? HistFlags.Percent : 0) | (_yScale == 2 ? HistFlags.Density : 0)
        | (_normal ? HistFlags.NormalCurve : 0) | (_kde ? HistFlags.Kde : 0)
        | (_mean ? HistFlags.Mean : 0) | (_median ? HistFlags.Median : 0)
        | (_sigma ? HistFlags.Sigma : 0) | (_cumulative ? HistFlags.Cumulative : 0)
        | (_counts ? HistFlags.Counts : 0) | (_percent ? HistFlags.CountsPercent : 0);

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
    /// engine lays the parameters or gallery columns out as cells.</summary>
    private void Rebuild()
    {
        if (!_renderOnly) RebuildRaise();
        string partCsv = PickCsv(_discrete, _partitions);
        int col = _col, rule = _rule, bins = _bins, flags = Flags(), mask = _statsMask, normality = _normality;
        double binWidth = _binWidth;
        bool showStats = _showStats;
        Ds.SetHistogram(_analysisId, col, rule, bins, binWidth, flags, mask, showStats, normality,
            partCsv, PickCsv(_axis, _params), PickCsv(_discrete, _gallery));
        Ds.SetHistogramAnchor(_analysisId, _anchor);
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _statsChip?.RefreshSummary();
        (_curCol, _curRule, _curBins, _curBinWidth, _curFlags, _curStatsMask, _curShowStats, _curNormality, _curPartCsv)
            = (col, rule, bins, binWidth, flags, mask, showStats, normality, partCsv);

        var layout = col >= 0 ? Ds.CurveGalleryCells(_analysisId) : null;
        if (layout is { Gallery: true, Cells.Count: > 0 })
        {
            var cells = layout.Cells;
            string rep = string.Join(",", layout.Representative);
            _galleryPanelDisplay = cells.ConvertAll(c => (c.Key, c.Display));
            _galleryView.ConfigureCell = (i, cell) =>
            {
                if (i < cells.Count)
                    cell.EnableRowMarking(Ds, _analysisId, Ds.HistogramRowMarker(col, rule, bins, binWidth, flags, mask,
                        showStats, normality, partCsv, rep, cells[i].Key, _analysisId, cells[i].Display, Thumbnails.GalleryCell));
            };
            _galleryView.SetCells(
                cells.ConvertAll<Func<double, double, List<DrawOp>>>(c => (w, h) =>
                    Ds.HistogramDisplayList(col, rule, bins, binWidth, flags, mask, showStats, normality, w, h,
                        partCsv, rep, c.Key, Thumbnails.GalleryCell, _analysisId, c.Display) ?? new()),
                Ds.HistogramGalleryLegend(col, flags, partCsv, _analysisId), _galleryView.Columns,
                cells.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(c => (px, py, w, h) =>
                    Ds.HistogramHitTest(col, rule, bins, binWidth, flags, mask, showStats, normality, w, h, px, py,
                        partCsv, rep, c.Key, Thumbnails.GalleryCell, _analysisId, c.Display)),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            _chart.Builder = (w, h) => col < 0 ? new() :
                Ds.HistogramDisplayList(col, rule, bins, binWidth, flags, mask, showStats, normality, w, h,
                    partCsv, "", "", 0, _analysisId, "") ?? new();
            _chart.HitTester = (px, py, w, h) => col < 0 ? new() :
                Ds.HistogramHitTest(col, rule, bins, binWidth, flags, mask, showStats, normality, w, h, px, py,
                    partCsv, "", "", 0, _analysisId, "");
            _contentHost.Content = _chart;
        }
        ComputeInspectorConfig(partCsv, col);
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector,
            HistogramAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId));
    }
}
