/*
 * Binds three column sets to chart roles and restores them, along with the sort, layout, top-N,
 * threshold and flag options, from the saved config. It then builds the control bar and stacks the
 * chart layers. Each bar control updates a field and calls `Rebuild`. `Rebuild` packs the booleans
 * into flags, writes every option to the engine, and refreshes the summaries and control
 * visibility. It then shows either a gallery, with one cell per key the engine returns, or the
 * single chart. Inspector settings are recomputed on every rebuild before the inspector is
 * configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The Pareto panel's construction, control bar and rebuild.</summary>
public sealed partial class ParetoPanel
{
    public ParetoPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        // Discrete columns are the only pool for the parameter, partition and gallery pickers.
        _discrete = ds.DiscreteColumns();
        _params = new HashSet<string>();
        _partitions = new HashSet<string>();
        _gallery = new HashSet<string>();
        // The role binding holds these same set instances, so picker edits and role edits share
        // one set of contents.
        _roles = new ChartRoleBinding("pareto")
            .With(ChartRole.Parameters, _params).With(ChartRole.Partition, _partitions).With(ChartRole.Gallery, _gallery);

        // With no saved config, a new `ParetoConfig` supplies the starting options.
        var cfg = ds.GetPareto(analysisId) ?? new ParetoConfig();
        RestoreSaved(cfg.ParamsCsv, _params);
        RestoreSaved(cfg.PartitionsCsv, _partitions);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        _sort = cfg.Sort;
        _seriesType = cfg.SeriesType;
        _barMark = cfg.BarMark;
        _topN = cfg.TopN;
        _threshold = cfg.Threshold;
        // Each option is one bit of the saved flags, and `Rebuild` packs them the same way. For
        // example, flags holding Horizontal and Line80 restore `_horiz` and `_line80` as true and
        // the other two as false.
        _horiz = (cfg.Flags & ParetoFlags.Horizontal) != 0;
        _inclMissing = (cfg.Flags & ParetoFlags.IncludeMissing) != 0;
        _showCum = (cfg.Flags & ParetoFlags.Cumulative) != 0;
        _line80 = (cfg.Flags & ParetoFlags.Line80) != 0;

        // The bar is built after the fields are restored, because its controls start from their
        // values.
        BuildBar();
        // Later grid children draw on top, so the note overlay sits above the gallery ring, which
        // sits above the content.
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
            ShowingChart, () => ChartPanelParts.PlotOf(_chart), NotePresentation);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        // Row marking here covers the single chart; gallery cells get their own markers in
        // `Rebuild`.
        _chart.EnableRowMarking(Ds, _analysisId, Ds.ParetoRowMarker(_analysisId));

        // `_built` becomes true only after the first rebuild has run.
        Rebuild();
        _built = true;
    }

    /// <summary>The parameter, partition and gallery pickers, then the sort, series, bar-mark,
    /// top-N, overlay and missing-value controls.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var names = _discrete.ConvertAll(d => d.Value);
        // Parameters cannot be left empty, while partition and gallery may be.
        _paramsPicker = Bar.AddColumnPicker("Parameters", names, _params, Rebuild,
            allowNone: false, excluded: ParametersScopeExcluded);
        Bar.AddColumnPicker("Partition", names, _partitions, Rebuild,
            allowNone: true, excluded: PartitionScopeExcluded);
        _galleryPicker = Bar.AddColumnPicker("Gallery", names, _gallery, Rebuild,
            allowNone: true, excluded: GalleryScopeExcluded);
        Bar.AddDivider();
        Bar.AddMenuPicker("Sort", EngineConstants.PickerLabels(EngineConstants.Picker.ParetoSortOrder), _sort, OnSortChanged);
        _seriesPicker = Bar.AddMenuPicker("Series", EngineConstants.PickerLabels(EngineConstants.Picker.BarSeriesLayout), _seriesType, OnSeriesTypeChanged);
        Bar.AddMenuPicker("Bar Marks", EngineConstants.PickerLabels(EngineConstants.Picker.CountBarMarks), _barMark, OnBarMarkChanged);
        Bar.AddStepper("Top", _topN, 1, 1000, OnTopNChanged);
        var threshold = EngineConstants.Limits.ParetoThreshold;
        // The chip's rows are built when it opens. Each overlay check sets its option and
        // rebuilds, and the threshold stepper starts at the rounded threshold within the engine's
        // limits.
        _overlaysChip = Bar.AddLiveOptionsChip("Overlays", OverlaysSummaryLocal, list =>
        {
            foreach (var (label, on, set) in OverlayRows())
                list.Children.Add(StratumControlBar.ChipCheck(label, on, v => { set(v); Rebuild(); }));
            list.Children.Add(StratumControlBar.ChipStepper("Threshold", (int)Math.Round(_threshold),
                threshold.Lo, threshold.Hi, 1, v => OnThresholdChanged(v)));
        });
        Bar.AddToggle("Include Missing", _inclMissing, OnInclMissingChanged);
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when
    /// the engine lists gallery cells.</summary>
    private void Rebuild()
    {
        // When `_renderOnly` is set, the engine is updated without raising the rebuild notice.
        if (!_renderOnly) RebuildRaise();
        // For example, horizontal bars with the cumulative line send `Horizontal | Cumulative`.
        int flags = (_horiz ? ParetoFlags.Horizontal : 0) | (_inclMissing ? ParetoFlags.IncludeMissing : 0)
            | (_showCum ? ParetoFlags.Cumulative : 0) | (_line80 ? ParetoFlags.Line80 : 0);
        // The partition list is kept for the inspector config computed below.
        string partCsv = PickCsv(new(), _partitions);
        Ds.SetPareto(_analysisId, _topN, _sort, _seriesType, _barMark, flags,
            PickCsv(new(), _params), partCsv, PickCsv(new(), _gallery));
        Ds.SetParetoThreshold(_analysisId, _threshold);
        // Summaries are read after the options are written, so the chips describe the new
        // settings.
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _overlaysChip?.RefreshSummary();
        UpdateControlVisibility();

        // Gallery keys are fetched only in gallery mode. An empty key list falls back to the
        // single chart.
        var keys = IsGalleryMode ? Ds.ParetoGalleryKeys(_analysisId) : new();
        _galleryActive = keys.Count > 0;
        if (_galleryActive)
        {
            _galleryPanelDisplay = keys.ConvertAll(k => (k.raw, k.display));
            // Each cell gets a row marker for its own key; an index past the key list is skipped.
            _galleryView.ConfigureCell = (i, cell) =>
            {
                if (i < keys.Count) cell.EnableRowMarking(Ds, _analysisId,
                    Ds.ParetoRowMarker(_analysisId, keys[i].raw, keys[i].display, Thumbnails.GalleryCell));
            };
            // Each cell's drawing and hit test capture that cell's key, so cell i draws and
            // answers for `keys[i]`.
            _galleryView.SetCells(
                keys.ConvertAll<Func<double, double, List<DrawOp>>>(k => (w, h) =>
                    Ds.ParetoDisplayList(w, h, _analysisId, k.raw, k.display, Thumbnails.GalleryCell) ?? new()),
                Ds.ParetoGalleryLegend(_analysisId), _galleryView.Columns,
                keys.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(k => (px, py, w, h) =>
                    Ds.ParetoHitTest(w, h, px, py, _analysisId, k.raw, k.display, Thumbnails.GalleryCell)),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            // Clearing this leaves the inspector with no gallery cell titles.
            _galleryPanelDisplay = new();
            _chart.Builder = (w, h) => AuthoredSeriesDisplayList(w, h) ?? new();
            _chart.HitTester = (px, py, w, h) => AuthoredSeriesTooltip(px, py, w, h) ?? new();
            _contentHost.Content = _chart;
        }
        ComputeInspectorConfig(partCsv);
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        // A null series-key list is passed as empty.
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector ?? new(),
            ParetoAnnotationKinds(), _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId), Ds.AxisKinds(_analysisId));
    }
}
