/*
 * Builds the density chart panel from an analysis's saved options and keeps the engine in step
 * with the control bar. The constructor decodes the stored config, builds the bar and the plot
 * layers, then calls Rebuild once. Every picker, chip and toggle leads back into Rebuild, which
 * writes the options to the engine, copies them into the _cur fields and installs either one chart
 * or a gallery of cells. CurrentPlot reads only that copy, so notes follow the last committed
 * chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The density panel's construction, control bar and rebuild.</summary>
public sealed partial class DensityPanel
{
    public DensityPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _axis = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();

        // A missing config falls back to a default DensityConfig, so a new analysis starts from
        // defaults instead of null.
        var cfg = ds.GetDensity(analysisId) ?? new DensityConfig();
        // RestoreDistributionParams gives the primary column and the parameter names together,
        // from the saved column and CSV. Both are stored before the bar is built so the pickers
        // open on them.
        var (col, parameters) = RestoreDistributionParams(_axis, cfg.Col, cfg.ParamsCsv);
        _col = col;
        _params.UnionWith(parameters);
        RestoreSaved(cfg.PartitionsCsv, _partitions);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        // The binding is made after the three sets are filled, and it holds the same set objects
        // that the pickers later edit.
        _roles = new ChartRoleBinding("density")
            .With(ChartRole.Parameters, _params).With(ChartRole.Partition, _partitions).With(ChartRole.Gallery, _gallery);
        _bandwidthRule = cfg.BandwidthRule;
        _bandwidth = cfg.Bandwidth;
        // The config stores this choice as an int. Any nonzero value means on, and Rebuild writes
        // it back as 1 or 0.
        _paramGallery = cfg.ParamGallery != 0;
        // Each overlay is one bit of cfg.Flags, tested with a mask. For example, flags holding
        // Ridgeline and Rug turn on _ridgeline and _rug and leave mean and median off.
        _ridgeline = (cfg.Flags & DensityFlags.Ridgeline) != 0;
        _mean = (cfg.Flags & DensityFlags.Mean) != 0;
        _median = (cfg.Flags & DensityFlags.Median) != 0;
        _rug = (cfg.Flags & DensityFlags.Rug) != 0;

        // The bar is built before the layers are stacked. The content host is added first, with
        // the gallery ring and the note overlay after it in the same grid.
        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        // Notes are attached once the chart is in the tree. IsSingleChart and CurrentPlot are
        // passed as callbacks, so the notes ask for the present state each time.
        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId, IsSingleChart, CurrentPlot, OnStyleChanged);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;

        // _built becomes true only after the first Rebuild, so code that checks it can tell the
        // initial render from later edits.
        Rebuild();
        _built = true;
    }

    /// <summary>The parameter, partition and gallery pickers, the bandwidth chip, the ridgeline
    /// toggle and the overlays chip.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var discrete = _discrete.ConvertAll(d => d.Name);
        // allowNone is false for the parameter picker, and each picker gets its own Excluded
        // callback for the names it leaves out.
        _paramPicker = Bar.AddColumnPicker("Parameters", _axis.ConvertAll(a => a.Name), _params, OnParamsChanged,
            allowNone: false, excluded: ExcludedParameters);
        _partitionPicker = Bar.AddColumnPicker("Partition", discrete, _partitions, Rebuild, excluded: ExcludedPartitions);
        _galleryPicker = Bar.AddGalleryPicker(discrete, _gallery, HasMultipleParams, GetParamGallery, SetParamGallery,
            OnGalleryChanged, ExcludedGallery);
        Bar.AddDivider();
        // The bandwidth chip gets one label per entry of BandwidthValues, formed by
        // MultiplierLabel, plus a reference back to this panel. Its Build method is passed as the
        // chip's content builder.
        var bandwidth = new BandwidthChipContent
        {
            bandwidthLabels = BandwidthValues.Select(MultiplierLabel).ToArray(),
            owner = this,
        };
        _densityChip = Bar.AddLiveOptionsChip("Density", DensitySummary, bandwidth.Build);
        _ridgelineToggle = Bar.AddToggle("Ridgeline", _ridgeline, OnRidgelineChanged);
        _overlaysChip = Bar.AddLiveOptionsChip("Overlays", OverlaysSummary, BuildOverlaysChip);
        UpdateControlVisibility();
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
    /// engine lays the parameters or gallery columns out as cells.</summary>
    private void Rebuild()
    {
        // RebuildRaise is skipped while _renderOnly is set. The rest of the rebuild still runs.
        if (!_renderOnly) RebuildRaise();
        string partCsv = PickCsv(_discrete, _partitions), galleryCsv = PickCsv(_discrete, _gallery),
            paramsCsv = PickCsv(_axis, _params);
        // The flags sent to the engine use EffectiveRidgeline, not the raw toggle. The engine gets
        // the ridgeline bit only when that property allows it, while _ridgeline keeps the toggle's
        // own state.
        int flags = (EffectiveRidgeline ? DensityFlags.Ridgeline : 0) | (_mean ? DensityFlags.Mean : 0)
            | (_median ? DensityFlags.Median : 0) | (_rug ? DensityFlags.Rug : 0);
        // The engine is written before the summaries are read back and the chips refreshed, so
        // chip captions reflect the options just set.
        Ds.SetDensity(_analysisId, _col, flags, _bandwidthRule, _bandwidth, _paramGallery ? 1 : 0,
            partCsv, galleryCsv, paramsCsv);
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _densityChip?.RefreshSummary();
        _overlaysChip?.RefreshSummary();
        UpdateControlVisibility();
        (_curCol, _curFlags, _curBandwidthRule, _curBandwidth, _curPartCsv, _curParamsCsv)
            = (_col, flags, _bandwidthRule, _bandwidth, partCsv, paramsCsv);

        // The _cur fields assigned just above are the only state CurrentPlot reads. args carries
        // the same options with empty gallery and facet strings. It drives the single chart and is
        // the shared base of the gallery marking.
        var args = new RenderArgs
        {
            owner = this, sCol = _col, flags = flags, brule = _bandwidthRule, bw = _bandwidth,
            partCsv = partCsv, sGallery = "", sParams = paramsCsv, sFacet = "",
        };
        // Cells are requested only when a column is chosen. With _col below zero, layout is null
        // and the single-chart branch runs, and its builders then return empty lists.
        var layout = _col >= 0 ? Ds.CurveGalleryCells(_analysisId) : null;
        if (layout is { Gallery: true, Cells.Count: > 0 })
        {
            // One RowMarking is shared by all cells. Its markers list is filled in the same order
            // as cells, one marker per cell.
            var marking = new RowMarking { args = args, markers = new() };
            var cells = new List<GalleryCell>();
            foreach (var c in layout.Cells)
            {
                // Args resolves the cell's parameter, its parameter and gallery CSVs, and its
                // facet, given the primary column and the full gallery CSV.
                var (p, pCsv, gCsv, facet) = c.Args(_col, galleryCsv);
                cells.Add(new GalleryCell { p = p, gCsv = gCsv, pCsv = pCsv, fr = facet, label = c.Display, marking = marking });
                marking.markers.Add(Ds.DensityRowMarker(p, flags, _bandwidthRule, _bandwidth, partCsv, gCsv, pCsv, facet,
                    _analysisId, c.Display, Thumbnails.GalleryCell));
            }
            _galleryPanelDisplay = layout.Cells.ConvertAll(c => (c.Key, c.Display));
            _galleryView.ConfigureCell = marking.Attach;
            // The cell draw and hit-test callbacks turn a null engine result into an empty list,
            // so a cell with no data draws nothing and shows no tooltip.
            _galleryView.SetCells(
                cells.ConvertAll<Func<double, double, List<DrawOp>>>(c => (w, h) => c.DisplayList(w, h) ?? new()),
                Ds.DensityGalleryLegend(_col, flags, _bandwidthRule, _bandwidth, partCsv,
                    string.Join(",", layout.Representative), _analysisId),
                _galleryView.Columns,
                cells.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(c =>
                    (px, py, w, h) => c.HitTest(px, py, w, h) ?? new()),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            // The builders close over this rebuild's args, so they render exactly these options
            // until a later Rebuild installs new closures.
            _chart.Builder = (w, h) => args.sCol < 0 ? new() : args.DisplayList(w, h) ?? new();
            _chart.HitTester = (px, py, w, h) => args.sCol < 0 ? new() : args.HitTest(px, py, w, h) ?? new();
            // Row marking and zoom are set up again on each single-chart rebuild with this
            // rebuild's options. The marker passes 0 where gallery cells pass
            // Thumbnails.GalleryCell.
            _chart.EnableRowMarking(Ds, _analysisId, Ds.DensityRowMarker(_col, flags, _bandwidthRule, _bandwidth,
                partCsv, "", paramsCsv, "", _analysisId, "", 0));
            _chart.EnableZoom(Ds, _analysisId, (w, h) => args.sCol < 0 ? "" : args.ZoomGeometry(w, h) ?? "", _chart.InvalidateVisual);
            _contentHost.Content = _chart;
        }
        // ComputeInspectorConfig runs on every rebuild, but the inspector is configured only while
        // visible. The focus ring is updated after the content host has its new content.
        ComputeInspectorConfig();
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector,
            DensityAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId));
    }

    /// <summary>The plot the notes sit on, from the engine for the committed chart.</summary>
    private (double x0, double y0, double w, double h)? CurrentPlot()
    {
        double w = _chart.ActualWidth, h = _chart.ActualHeight;
        // No rectangle exists before layout gives the chart a positive size, or while no column is
        // committed. The engine is asked with the _cur copy, not the live fields.
        if (w <= 0 || h <= 0 || _curCol < 0) return null;
        return Ds.DensityPlotRect(_curCol, _curFlags, _curBandwidthRule, _curBandwidth, _curPartCsv, "",
            _curParamsCsv, "", _analysisId, "", 0, w, h) is { } r ? (r.X, r.Y, r.W, r.H) : null;
    }
}
