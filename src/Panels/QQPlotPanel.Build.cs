/*
 * Builds the Q-Q plot panel and keeps the engine's Q-Q configuration in step with its control bar
 * and overlays. The constructor restores the distribution, the parameter, partition and gallery
 * selections, and twelve option bits from the saved config. It then builds the bar, the visual
 * tree, notes, marking, zoom and loupe, and runs one Rebuild. Rebuild writes the distribution, the
 * packed flags and the three column lists to the engine, refreshes the summaries and control
 * visibility, and shows either the gallery or the single chart. The probability axis's log scale
 * is stored separately, as a key in the chart's style JSON.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The Q-Q plot panel's construction, control bar and rebuild.</summary>
public sealed partial class QQPlotPanel
{
    /// <summary>
    /// The same order as the other chart panels: restore state, build the bar, assemble the visual
    /// tree, attach notes and input handling, then Rebuild. _built is set last.
    /// </summary>
    public QQPlotPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _axis = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();
        _params = new HashSet<string>();
        _partitions = new HashSet<string>();
        _gallery = new HashSet<string>();
        _dists = ds.QQDistributions();
        _summaries = new ControlBarSummaries(null);
        _seriesKeysForInspector = new();
        // This panel lays out its gallery in _galleryCols columns, fixed at two here.
        _galleryCols = 2;

        var cfg = ds.GetQQ(analysisId) ?? new QQConfig();
        _dist = cfg.Dist;
        RestoreSaved(cfg.ParamsCsv, _params);
        RestoreSaved(cfg.PartitionsCsv, _partitions);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        _roles = new ChartRoleBinding("qqPlot")
            .With(ChartRole.Parameters, _params).With(ChartRole.Partition, _partitions).With(ChartRole.Gallery, _gallery);
        // Each QQFlags bit maps to one bool. ComputeFlags has to pack all twelve back, or an
        // option would be lost on the next SetQQ.
        int f = cfg.Flags;
        _vertParam = (f & QQFlags.VertParam) != 0;
        _distAxisScale = (f & QQFlags.DistAxisScale) != 0;
        _probLogAxis = (f & QQFlags.ProbLogAxis) != 0;
        _inclMissing = (f & QQFlags.InclMissing) != 0;
        _ci = (f & QQFlags.CI) != 0;
        _refLine = (f & QQFlags.RefLine) != 0;
        _line45 = (f & QQFlags.Line45) != 0;
        _subGroupSymbols = (f & QQFlags.SubGroupSymbols) != 0;
        _quartileLine = (f & QQFlags.QuartileLine) != 0;
        _lsLine = (f & QQFlags.LSLine) != 0;
        _detrended = (f & QQFlags.Detrended) != 0;
        _gof = (f & QQFlags.GOF) != 0;

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId, IsChartShown,
            () => ChartPanelParts.PlotOf(_chart), OnStyleEdited, SupportsZoomLoupe);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        _chart.EnableRowMarking(Ds, _analysisId, Ds.QQRowMarker(_analysisId));
        // Zoom changes redraw the chart through InvalidateVisual, without a full Rebuild.
        _chart.EnableZoom(Ds, _analysisId, ZoomGeometry, _chart.InvalidateVisual);
        EnableLoupeDrag();

        Rebuild();
        _built = true;
    }

    /// <summary>The distribution menu, the parameter, partition and gallery pickers, the
    /// missing-values toggle and the overlays chip.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var discrete = _discrete.ConvertAll(d => d.Label);
        // FindIndex gives −1 when no listed distribution matches the current one. Math.Max turns
        // that into 0, so the menu then shows the first distribution.
        Bar.AddMenuPicker("Distribution", _dists.ConvertAll(d => d.Label), Math.Max(0, _dists.FindIndex(IsCurrentDist)),
            SelectDist, IsDistDisabled);
        _paramsButton = Bar.AddColumnPicker(ParamsLabel, _axis.ConvertAll(a => a.Label), _params, Rebuild,
            allowNone: false, excluded: ExcludedParameters).Button;
        Bar.AddColumnPicker("Partition", discrete, _partitions, Rebuild, excluded: ExcludedPartitions);
        Bar.AddColumnPicker("Gallery", discrete, _gallery, Rebuild, excluded: ExcludedGallery);
        Bar.AddDivider();
        _inclMissingToggle = Bar.AddToggle("Include Missing", _inclMissing, SetIncludeMissing);
        // The chip fills its list from OverlayRows. Each check runs its setter and then Rebuild,
        // so every overlay toggle is written to the engine at once.
        _overlaysChip = Bar.AddLiveOptionsChip("Overlays", OverlaysSummary, list =>
        {
            foreach (var (label, shown, set) in OverlayRows())
                list.Children.Add(StratumControlBar.ChipCheck(label, shown, on => { set(on); Rebuild(); }));
        });
        UpdateControlVisibility();
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
    /// engine lists gallery cells.</summary>
    private void Rebuild()
    {
        if (!_renderOnly) RebuildRaise();
        // The partition CSV is built once and used both by SetQQ and by the inspector
        // configuration below.
        string partCsv = PickCsv(_discrete, _partitions);
        Ds.SetQQ(_analysisId, _dist, ComputeFlags(), PickCsv(_axis, _params), partCsv, PickCsv(_discrete, _gallery));
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _overlaysChip?.RefreshSummary();
        UpdateControlVisibility();

        // Gallery keys are fetched only in gallery mode. An empty key list falls back to the
        // single chart.
        var keys = IsGalleryMode ? Ds.QQGalleryKeys(_analysisId) : new();
        _galleryActive = keys.Count > 0;
        if (_galleryActive)
        {
            // Raw and display pairs serve as cell titles and are later passed to the inspector by
            // ConfigureInspector.
            _galleryPanelDisplay = keys.ConvertAll(k => (k.raw, k.display));
            _galleryView.ConfigureCell = (i, cell) =>
            {
                // Guards against a cell index beyond the key list captured for this rebuild.
                if (i < keys.Count)
                    cell.EnableRowMarking(Ds, _analysisId, Ds.QQRowMarker(_analysisId, keys[i].raw, keys[i].display,
                        Thumbnails.GalleryCell));
            };
            _galleryView.SetCells(
                keys.ConvertAll<Func<double, double, List<DrawOp>>>(k => (w, h) =>
                    Ds.QQDisplayList(w, h, _analysisId, k.raw, k.display, Thumbnails.GalleryCell) ?? new()),
                Ds.QQGalleryLegend(_analysisId), _galleryCols,
                keys.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(k => (px, py, w, h) =>
                    Ds.QQHitTest(w, h, px, py, _analysisId, k.raw, k.display, Thumbnails.GalleryCell)),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            _chart.Builder = (w, h) => SingleDisplayList(w, h) ?? new();
            _chart.HitTester = SingleHitTest;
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
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector,
            QQAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId));
    }

    /// <summary>The chart's stored style, or null when none is stored.</summary>
    private JsonObject? ReadStyle() =>
        Ds.GetStyleJson(_analysisId) is { Length: > 0 } json ? JsonNode.Parse(json) as JsonObject : null;

    /// <summary>Writes the value axis's log scale into the chart's style.</summary>
    private void SetProbAxisLogScale(bool on)
    {
        // An empty or missing stored style, or JSON that isn't an object, starts from an empty
        // object.
        var style = ReadStyle() ?? new JsonObject();
        // When the axis entry is absent or not an object, a new object replaces it, so logScale
        // always lands inside an object.
        if (style[ProbAxisKey] is not JsonObject axis) style[ProbAxisKey] = axis = new JsonObject();
        axis["logScale"] = on;
        // The whole style is written back, so any other keys read through ReadStyle are kept
        // alongside the new logScale value.
        Ds.SetStyleJson(_analysisId, "", style.ToJsonString());
    }
}
