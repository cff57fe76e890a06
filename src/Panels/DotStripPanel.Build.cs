/*
 * Builds the dot-strip panel from saved options and renders it as one chart or a gallery of cells.
 * The constructor restores columns, role sets and flag bits, builds the bar and plot layers, and
 * wires notes, row marking and zoom once before running Rebuild. Rebuild pushes the options to the
 * engine and copies them into the _cur fields. The constructor's marking and zoom callbacks and
 * CurrentPlot read those fields each time they run, so they describe the last committed chart.
 */
using System;
using System.Collections.Generic;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The dot-strip panel's construction, control bar and rebuild.</summary>
public sealed partial class DotStripPanel
{
    public DotStripPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        // The numeric columns are appended to the existing _axis list instead of replacing it.
        _axis.AddRange(ds.NumericColumns());
        _discrete = ds.DiscreteColumns();

        var cfg = ds.GetDotStrip(analysisId) ?? new DotStripConfig();
        // The saved column and parameter CSV together yield the primary column and the parameter
        // set, both in place before the bar is built.
        var (col, parameters) = RestoreDistributionParams(_axis, cfg.Col, cfg.ParamsCsv);
        _col = col;
        _params.UnionWith(parameters);
        RestoreSaved(cfg.PartitionsCsv, _partitions);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        RestoreSaved(cfg.DataGroupsCsv, _dataGroups);
        // Four role sets, including data groups, are bound on the existing _roles object once they
        // have been restored.
        _roles.With(ChartRole.Parameters, _params).With(ChartRole.Partition, _partitions)
            .With(ChartRole.Gallery, _gallery).With(ChartRole.DataGroup, _dataGroups);
        _layout = cfg.Layout;
        _paramGallery = cfg.ParamGallery != 0;
        // cfg.Flags is a bitmask. A value holding Box and Median makes _box and _median true and
        // leaves _mean and _dataGroupSymbols false.
        _box = (cfg.Flags & DotFlags.Box) != 0;
        _mean = (cfg.Flags & DotFlags.Mean) != 0;
        _median = (cfg.Flags & DotFlags.Median) != 0;
        _dataGroupSymbols = (cfg.Flags & DotFlags.DataGroupSymbols) != 0;
        // _summaries gets an empty summaries object before BuildBar, so it is non-null while the
        // bar is built. The first Rebuild replaces it with the engine's summaries.
        _summaries = new ControlBarSummaries(null);

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId, IsSingleChartShown, CurrentPlot,
            OnStyleChanged);
        AttachChartContextMenu(BuildChartContextMenu());
        // The row-marking callback below is installed once. On each call it builds a fresh marker
        // from the _cur fields and invokes it with the same arguments, so marks use the latest
        // Rebuild's options. The ?? "" covers the CSV fields before the first Rebuild sets them.
        _chart.EnableMarquee = true;
        // Row marks and zoom follow the committed chart.
        _chart.EnableRowMarking(Ds, _analysisId, (w, h, op, x0, y0, x1, y1) =>
            Ds.DotStripRowMarker(_curCol, _curFlags, _curLayout, _curPartCsv ?? "", "", _curParamsCsv ?? "",
                _curDgCsv ?? "", "", _analysisId, "", 0)(w, h, op, x0, y0, x1, y1));
        // Zoom geometry is empty while no column is committed. Otherwise it is computed from the
        // _cur fields at the requested size.
        _chart.EnableZoom(Ds, _analysisId, (w, h) => _curCol < 0 ? "" :
            Ds.DotStripZoomGeometry(_curCol, _curFlags, _curLayout, _curPartCsv ?? "", "", _curParamsCsv ?? "",
                _curDgCsv ?? "", "", _analysisId, w, h), _chart.InvalidateVisual);

        // _built turns true only after this first Rebuild has run.
        Rebuild();
        _built = true;
    }

    /// <summary>The parameter, partition, gallery and data-group pickers, the layout and the
    /// overlays chip.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var discrete = _discrete.ConvertAll(d => d.Name);
        _paramPicker = Bar.AddColumnPicker("Parameters", _axis.ConvertAll(a => a.Name), _params, OnParamsChanged,
            allowNone: false, excluded: ExcludedForParameters);
        _partitionPicker = Bar.AddColumnPicker("Partition", discrete, _partitions, Rebuild, excluded: ExcludedForPartition);
        _galleryPicker = Bar.AddGalleryPicker(discrete, _gallery, HasMultipleParams, GetParamGallery, SetParamGallery,
            OnGalleryChanged, ExcludedForGallery);
        // Data groups draw from the same discrete columns as partition and gallery, each with its
        // own exclusion callback.
        _dataGroupPicker = Bar.AddColumnPicker("Data Groups", discrete, _dataGroups, Rebuild,
            excluded: ExcludedForDataGroup);
        Bar.AddDivider();
        // The layout menu opens on the saved _layout index.
        Bar.AddMenuPicker("Layout", LayoutLabels, _layout, OnLayoutPicked);
        _overlaysChip = Bar.AddLiveOptionsChip("Overlays", OverlaysSummary, FillOverlayChecks);
        UpdateControlVisibility();
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
    /// engine lays the parameters or gallery columns out as cells.</summary>
    private void Rebuild()
    {
        if (!_renderOnly) RebuildRaise();
        string partCsv = PickCsv(_discrete, _partitions), galleryCsv = PickCsv(_discrete, _gallery),
            paramsCsv = PickCsv(_axis, _params), dgCsv = PickCsv(_discrete, _dataGroups);
        // col and layoutCode are copied to locals, so the closures below keep this rebuild's
        // values even if the fields change before they run.
        int col = _col, layoutCode = _layout;
        // flags is put back together from the four toggles with bitwise OR, the reverse of the
        // constructor's decoding.
        int flags = (_box ? DotFlags.Box : 0) | (_mean ? DotFlags.Mean : 0) | (_median ? DotFlags.Median : 0)
            | (_dataGroupSymbols ? DotFlags.DataGroupSymbols : 0);
        // The parameter-gallery choice is stored as 1 or 0.
        Ds.SetDotStrip(_analysisId, col, flags, layoutCode, _paramGallery ? 1 : 0, partCsv, galleryCsv, paramsCsv, dgCsv);
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _overlaysChip?.RefreshSummary();
        UpdateControlVisibility();
        (_curCol, _curFlags, _curLayout, _curPartCsv, _curParamsCsv, _curDgCsv)
            = (col, flags, layoutCode, partCsv, paramsCsv, dgCsv);

        // With no column, layout is null and the single-chart branch runs, where the callbacks
        // return empty lists.
        var layout = col >= 0 ? Ds.CurveGalleryCells(_analysisId) : null;
        if (layout is { Gallery: true, Cells.Count: > 0 })
        {
            // Each cell's arguments are resolved once into a tuple list whose index matches the
            // gallery cell index.
            var args = layout.Cells.ConvertAll(c =>
            {
                var (p, pCsv, gCsv, facet) = c.Args(col, galleryCsv);
                return (P: p, Ps: pCsv, G: gCsv, Fr: facet, Label: c.Display);
            });
            _galleryPanelDisplay = layout.Cells.ConvertAll(c => (c.Key, c.Display));
            _galleryView.ConfigureCell = (i, cell) =>
            {
                // ConfigureCell ignores indexes past the list, so such a cell gets no row marking.
                if (i >= args.Count) return;
                var a = args[i];
                cell.EnableRowMarking(Ds, _analysisId, Ds.DotStripRowMarker(a.P, flags, layoutCode, partCsv, a.G, a.Ps,
                    dgCsv, a.Fr, _analysisId, a.Label, Thumbnails.GalleryCell));
            };
            // Cell display lists map null to an empty list. The hit-test results are passed
            // through with no null fallback.
            _galleryView.SetCells(
                args.ConvertAll<Func<double, double, List<DrawOp>>>(a => (w, h) =>
                    Ds.DotStripDisplayList(a.P, flags, layoutCode, partCsv, a.G, a.Ps, dgCsv, a.Fr, _analysisId, a.Label,
                        Thumbnails.GalleryCell, w, h) ?? new()),
                Ds.DotStripGalleryLegend(col, flags, layoutCode, partCsv, string.Join(",", layout.Representative),
                    dgCsv, _analysisId),
                _galleryView.Columns,
                args.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(a => (px, py, w, h) =>
                    Ds.DotStripHitTest(a.P, flags, layoutCode, partCsv, a.G, a.Ps, dgCsv, a.Fr, _analysisId, a.Label,
                        Thumbnails.GalleryCell, w, h, px, py)),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            // A negative column yields an empty list without calling the engine. Single-chart
            // calls pass empty gallery and facet strings, and 0 where cells pass
            // Thumbnails.GalleryCell.
            _chart.Builder = (w, h) => col < 0 ? new() :
                Ds.DotStripDisplayList(col, flags, layoutCode, partCsv, "", paramsCsv, dgCsv, "", _analysisId, "", 0, w, h)
                ?? new();
            _chart.HitTester = (px, py, w, h) => col < 0 ? new() :
                Ds.DotStripHitTest(col, flags, layoutCode, partCsv, "", paramsCsv, dgCsv, "", _analysisId, "", 0, w, h, px, py);
            _contentHost.Content = _chart;
        }
        // ComputeInspectorConfig runs on every rebuild, and the inspector is reconfigured only
        // while visible.
        ComputeInspectorConfig();
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        // When _seriesKeysForInspector is null, an empty list is passed in its place.
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector ?? new(),
            DotAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId));
    }

    /// <summary>The plot the notes sit on, from the engine for the committed chart.</summary>
    private (double x0, double y0, double w, double h)? CurrentPlot()
    {
        double w = _chart.ActualWidth, h = _chart.ActualHeight;
        // No rectangle exists before the chart has a positive size or while no column is
        // committed. Null CSV fields go to the engine as empty strings.
        if (w <= 0 || h <= 0 || _curCol < 0) return null;
        return Ds.DotStripPlotRect(_curCol, _curFlags, _curLayout, _curPartCsv ?? "", "", _curParamsCsv ?? "",
            _curDgCsv ?? "", "", _analysisId, "", 0, w, h) is { } r ? (r.OriginX, r.OriginY, r.Width, r.Height) : null;
    }
}
