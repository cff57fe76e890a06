/*
 * Shows a contour plot of an X and a Y column, with an optional value column, or a gallery of such
 * plots split by discrete columns. The constructor loads the saved config into fields and picker
 * sets, builds the bar, stacks the plot layers and wires notes and zoom before the first Rebuild.
 * Column pickers call Rebuild directly and the other controls go through their own handlers.
 * Rebuild writes every option to the engine in one call first, so the gallery keys and display
 * lists it then requests match the current picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using StratumWin.Charts;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The contour plot panel's construction, control bar and rebuild.</summary>
public sealed partial class ContourPlotPanel
{
    /// <summary>
    /// Empty and shared by every contour panel; ConfigureInspector hands it to the inspector as
    /// this panel's list of annotation kinds.
    /// </summary>
    private static readonly List<string> ContourAnnotationKinds = new();

    public ContourPlotPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _axis = ds.AxisColumns();
        _numeric = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();

        var cfg = ds.GetContourPlot(analysisId) ?? new ContourPlotConfig();
        // The saved X, Y and value column indices go through Track into the sets that the column
        // pickers edit and that Rebuild reads back through Axis.
        Track(_xSet, cfg.XIdx);
        Track(_ySet, cfg.YIdx);
        Track(_zSet, cfg.ZIdx);
        _aggCode = cfg.AggIdx;
        _levels = cfg.Levels;
        _filled = cfg.Filled;
        _showPoints = cfg.ShowPoints;
        _paletteCode = cfg.PaletteIdx;
        _bandwidth = cfg.Bandwidth;
        RestoreSaved(cfg.GalleryCsv, _gallery);

        BuildBar();
        // Children are added in stacking order, so the note overlay lies above the gallery focus
        // ring, which lies above the chart or gallery in the content host.
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
            InteractiveActive, CurrentPlot, NotifyChanged);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        _chart.EnableZoom(Ds, _analysisId, ChartZoomGeometry, _chart.InvalidateVisual);

        Rebuild();
        _built = true;
    }

    /// <summary>The X, Y and value pickers, the aggregate menu, levels, bandwidth, points and
    /// the gallery picker.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var axis = _axis.ConvertAll(a => a.name);
        Bar.AddColumnPicker("X Axis", axis, _xSet, Rebuild, allowNone: false, maxSelections: 1);
        Bar.AddColumnPicker("Y Axis", axis, _ySet, Rebuild, allowNone: false, maxSelections: 1);
        // The value column is optional and goes through OnZChanged rather than straight to
        // Rebuild. Rebuild shows the aggregate menu beside it only while a value column is picked,
        // and collapses it when the value set is empty.
        Bar.AddColumnPicker("Value", _numeric.ConvertAll(n => n.name), _zSet, OnZChanged, allowNone: true, maxSelections: 1);
        _aggPicker = Bar.AddMenuPicker("Aggregate", AggLabels, AggLabelIndex(_aggCode), OnAgg);
        Bar.AddDivider();
        Bar.AddStepper("Levels", _levels, 2, 50, OnLevels);
        Bar.AddDoubleStepper("Bandwidth", _bandwidth, 0.1, 10, 0.1, OnBandwidth, 1);
        Bar.AddToggle("Show Points", _showPoints, OnPoints);
        Bar.AddDivider();
        Bar.AddColumnPicker("Gallery", _discrete.ConvertAll(d => d.name), _gallery, Rebuild, allowNone: true);
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when
    /// the engine lists gallery cells.</summary>
    private void Rebuild()
    {
        // While _renderOnly is set, the raise step is skipped, but the engine is still updated and
        // the view redrawn.
        if (!_renderOnly) RebuildRaise();
        Ds.SetContourPlot(_analysisId, Axis(_xSet), Axis(_ySet), Axis(_zSet), _aggCode, _levels,
            _filled ? 1 : 0, _showPoints ? 1 : 0, _paletteCode, _bandwidth, PickCsv(new(), _gallery));
        if (_aggPicker != null) _aggPicker.Visibility = _zSet.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        // Gallery keys are requested only when gallery columns are picked. If the engine returns
        // no keys, the single chart is shown even though gallery columns are set.
        var keys = _gallery.Count > 0 ? Ds.ContourPlotGalleryKeys(_analysisId) : new();
        _galleryActive = keys.Count > 0;
        if (_galleryActive)
        {
            _galleryPanelDisplay = keys.ConvertAll(k => (k.Raw, k.Display));
            // Each cell's draw and hit-test closures capture their own key, so the engine is asked
            // per cell with that key's raw and display values at the cell's current size. A null
            // display list draws as empty.
            _galleryView.SetCells(
                keys.ConvertAll<Func<double, double, List<DrawOp>>>(k => (w, h) =>
                    Ds.ContourPlotDisplayList(w, h, _analysisId, k.Raw, k.Display, Thumbnails.GalleryCell) ?? new()),
                null, _galleryView.Columns,
                keys.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(k => (px, py, w, h) =>
                    Ds.ContourPlotHitTest(w, h, px, py, _analysisId, k.Raw, k.Display, Thumbnails.GalleryCell)),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            _chart.EmptyMessage = Ds.ContourPlotEmptyMessage(_analysisId);
            _chart.Builder = (w, h) => ChartDisplayList(w, h) ?? new();
            _chart.HitTester = ChartHitTest;
            _contentHost.Content = _chart;
        }
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, SeriesRows(Ds.SeriesTabRows(_analysisId)),
            ContourAnnotationKinds, Ds.LegendTabShows(_analysisId), Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId), legendColorScale: true);
    }

    /// <summary>The engine's plot rect of the single chart at its present size.</summary>
    private (double x0, double y0, double w, double h)? CurrentPlot() =>
        Ds.ContourPlotPlotRect(_chart.ActualWidth, _chart.ActualHeight, _analysisId);
}
