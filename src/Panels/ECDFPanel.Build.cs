/*
 * Builds the ECDF panel from saved options and renders it as one chart or a gallery of cells. The
 * constructor restores the column, the parameter, partition and gallery sets and four flag bits.
 * It builds the bar and plot layers and wires notes, zoom and loupe dragging once, before the
 * first Rebuild. Rebuild writes the options to the engine, copies them into the _cur fields that
 * CurrentPlot reads, and installs draw, hit-test and row-marking callbacks built from one
 * RenderArgs.
 */
using System;
using System.Collections.Generic;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The ECDF panel's construction, control bar and rebuild.</summary>
public sealed partial class ECDFPanel
{
    public ECDFPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _axis = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();

        // A missing config falls back to a default EcdfConfig.
        var cfg = ds.GetEcdf(analysisId) ?? new EcdfConfig();
        var (col, parameters) = RestoreDistributionParams(_axis, cfg.Col, cfg.ParamsCsv);
        _col = col;
        _params.UnionWith(parameters);
        RestoreSaved(cfg.PartitionsCsv, _partitions);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        _roles = new ChartRoleBinding("ecdf")
            .With(ChartRole.Parameters, _params).With(ChartRole.Partition, _partitions).With(ChartRole.Gallery, _gallery);
        _paramGallery = cfg.ParamGallery != 0;
        // Each option is one bit of cfg.Flags. For example, flags holding Step and NormalFit turn
        // on _step and _normalFit and leave complementary and jump marks off.
        _step = (cfg.Flags & EcdfFlags.Step) != 0;
        _complementary = (cfg.Flags & EcdfFlags.Complementary) != 0;
        _jumpMarks = (cfg.Flags & EcdfFlags.JumpMarks) != 0;
        _normalFit = (cfg.Flags & EcdfFlags.NormalFit) != 0;

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        // SupportsZoomLoupe is passed to the notes as an extra callback. Zoom and loupe dragging
        // are wired once here, not on each Rebuild.
        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId, IsSingleChart, CurrentPlot, OnStyleChanged,
            SupportsZoomLoupe);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        _chart.EnableZoom(Ds, _analysisId, ZoomGeometry, _chart.InvalidateVisual);
        EnableLoupeDrag();

        // _built turns true only after this first Rebuild.
        Rebuild();
        _built = true;
    }

    /// <summary>The parameter, partition and gallery pickers, the complementary toggle and the
    /// overlays chip.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var discrete = _discrete.ConvertAll(d => d.Name);
        _paramPicker = Bar.AddColumnPicker("Parameters", _axis.ConvertAll(a => a.Name), _params, OnParamsChanged,
            allowNone: false, excluded: ExcludedParameters);
        _partitionPicker = Bar.AddColumnPicker("Partition", discrete, _partitions, Rebuild, excluded: ExcludedPartitions);
        _galleryPicker = Bar.AddGalleryPicker(discrete, _gallery, HasMultipleParams, GetParamGallery, SetParamGallery,
            OnGalleryChanged, ExcludedGallery);
        Bar.AddDivider();
        Bar.AddToggle("Complementary", _complementary, OnComplementaryChanged);
        _overlaysChip = Bar.AddLiveOptionsChip("Overlays", OverlaysSummary, BuildOverlaysChip);
        UpdateControlVisibility();
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
    /// engine lays the parameters or gallery columns out as cells.</summary>
    private void Rebuild()
    {
        // RebuildRaise is skipped while _renderOnly is set, and everything after it still runs.
        if (!_renderOnly) RebuildRaise();
        string partCsv = PickCsv(_discrete, _partitions), galleryCsv = PickCsv(_discrete, _gallery),
            paramsCsv = PickCsv(_axis, _params);
        // With _step and _complementary on and the others off, flags is Step | Complementary. That
        // value is what SetEcdf stores, RenderArgs carries and every marker receives.
        int flags = (_step ? EcdfFlags.Step : 0) | (_complementary ? EcdfFlags.Complementary : 0)
            | (_jumpMarks ? EcdfFlags.JumpMarks : 0) | (_normalFit ? EcdfFlags.NormalFit : 0);
        Ds.SetEcdf(_analysisId, _col, flags, _paramGallery ? 1 : 0, partCsv, galleryCsv, paramsCsv);
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _overlaysChip?.RefreshSummary();
        UpdateControlVisibility();
        (_curCol, _curFlags, _curPartCsv, _curParamsCsv) = (_col, flags, partCsv, paramsCsv);

        // The _cur fields assigned just above are the only state CurrentPlot reads. args holds
        // empty gallery and facet strings for the single chart.
        var args = new RenderArgs
        {
            owner = this, sCol = _col, flags = flags, partCsv = partCsv, sGallery = "", sParams = paramsCsv, sFacet = "",
        };
        // Cells are requested only when a column is chosen, so with _col below zero the
        // single-chart branch draws an empty chart.
        var layout = _col >= 0 ? Ds.CurveGalleryCells(_analysisId) : null;
        if (layout is { Gallery: true, Cells.Count: > 0 })
        {
            // One RowMarking is shared by all cells, and its markers are added in the same order
            // as cells.
            var marking = new RowMarking { args = args, markers = new() };
            var cells = new List<GalleryCell>();
            foreach (var c in layout.Cells)
            {
                var (p, pCsv, gCsv, facet) = c.Args(_col, galleryCsv);
                cells.Add(new GalleryCell { p = p, gCsv = gCsv, pCsv = pCsv, fr = facet, label = c.Display, marking = marking });
                // Each cell's marker uses that cell's parameter, CSVs and facet, while flags and
                // the partition CSV are shared by all cells.
                marking.markers.Add(Ds.EcdfRowMarker(p, flags, partCsv, gCsv, pCsv, facet, _analysisId, c.Display,
                    Thumbnails.GalleryCell));
            }
            _galleryPanelDisplay = layout.Cells.ConvertAll(c => (c.Key, c.Display));
            _galleryView.ConfigureCell = marking.Attach;
            // The legend is built from the primary column and the representative entries joined
            // with commas. The cell callbacks map null results to empty lists.
            _galleryView.SetCells(
                cells.ConvertAll<Func<double, double, List<DrawOp>>>(c => (w, h) => c.DisplayList(w, h) ?? new()),
                Ds.EcdfGalleryLegend(_col, flags, partCsv, string.Join(",", layout.Representative), _analysisId),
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
            // A column below zero gives an empty chart. Row marking is installed again on each
            // single-chart rebuild, passing 0 where gallery cells pass Thumbnails.GalleryCell.
            _chart.Builder = (w, h) => args.sCol < 0 ? new() : args.DisplayList(w, h) ?? new();
            _chart.HitTester = (px, py, w, h) => args.sCol < 0 ? new() : args.HitTest(px, py, w, h) ?? new();
            _chart.EnableRowMarking(Ds, _analysisId, Ds.EcdfRowMarker(_col, flags, partCsv, "", paramsCsv, "",
                _analysisId, "", 0));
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
            EcdfAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId));
    }

    /// <summary>The plot the notes sit on, from the engine for the committed chart.</summary>
    private (double x0, double y0, double w, double h)? CurrentPlot()
    {
        double w = _chart.ActualWidth, h = _chart.ActualHeight;
        // No rectangle exists before the chart has a positive size or while no column is
        // committed. The engine's rectangle is reshaped into the tuple, or null when it returns
        // none.
        if (w <= 0 || h <= 0 || _curCol < 0) return null;
        return Ds.EcdfPlotRect(_curCol, _curFlags, _curPartCsv, "", _curParamsCsv, "", _analysisId, "", 0, w, h)
            is { } r ? (r.OriginX, r.OriginY, r.Width, r.Height) : null;
    }
}
