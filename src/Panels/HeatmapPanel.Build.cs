/*
 * Builds the heatmap panel, with X, Y and value pickers bound by column name and an optional
 * gallery split over discrete columns. The constructor turns the saved column indexes into names,
 * builds the bar and layers, and wires notes, marking and zoom once before Rebuild. Rebuild turns
 * the names back into indexes for the engine. It then shows one chart or, when gallery columns are
 * picked and the engine returns keys, one cell per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The heatmap panel's construction, control bar and rebuild.</summary>
public sealed partial class HeatmapPanel
{
    public HeatmapPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _axis = ds.AxisColumns();
        _numeric = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();
        _gallery = new HashSet<string>();

        var cfg = ds.GetHeatmap(analysisId) ?? new HeatmapConfig();
        // Saved indexes become names through FindName against each pool, and Rebuild converts them
        // back with FindIdx.
        _x = FindName(cfg.XIndex, _axis);
        _y = FindName(cfg.YIndex, _axis);
        _z = FindName(cfg.ZIndex, _numeric);
        _aggCode = cfg.AggCode;
        _shape = cfg.ShapeCode;
        _palette = cfg.PaletteCode;
        _binsX = cfg.BinsX;
        _aspect = cfg.Aspect;
        RestoreSaved(cfg.GalleryCsv, _gallery);

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        // The notes read the plot from the chart itself through ChartPanelParts.PlotOf, and
        // OnAfterScopeCommit serves as their style callback.
        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
            ChartIsCurrent, () => ChartPanelParts.PlotOf(_chart), OnAfterScopeCommit);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        _chart.EnableRowMarking(Ds, _analysisId, Ds.HeatmapRowMarker(_analysisId));
        _chart.EnableZoom(Ds, _analysisId, AnnotationPartitionContext, _chart.InvalidateVisual);

        Rebuild();
        _built = true;
    }

    /// <summary>One single-column picker bound to a name field.</summary>
    private void AddAxisPicker(string label, List<(string Name, int Index)> pool, Func<string> get,
        Action<string> set, bool allowNone, Action? after = null)
    {
        var sel = new HashSet<string>();
        // The selection is seeded only for a non-empty name, so an empty field opens with nothing
        // picked.
        if (get().Length > 0) sel.Add(get());
        // On change, the first selected name is written back, or an empty string when none is
        // picked. The after hook then runs before Rebuild.
        Bar.AddColumnPicker(label, pool.ConvertAll(p => p.Name), sel, () =>
        {
            set(sel.FirstOrDefault() ?? "");
            after?.Invoke();
            Rebuild();
        }, allowNone: allowNone, maxSelections: 1);
    }

    /// <summary>The X, Y and value pickers, the aggregate and shape menus, the X bins control
    /// and the gallery picker.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        AddAxisPicker("X Axis", _axis, () => _x, v => _x = v, false);
        AddAxisPicker("Y Axis", _axis, () => _y, v => _y = v, false);
        // Only Value allows none. Its after hook syncs the aggregate with the value and updates
        // visibility before the rebuild.
        AddAxisPicker("Value", _numeric, () => _z, v => _z = v, true, () => { SyncAggWithZ(); UpdateControlVisibility(); });
        // The menu opens on the aggregate code minus one, floored at zero. Code 3 opens on item 2,
        // and codes 0 and 1 both open on item 0.
        _aggPicker = Bar.AddMenuPickerH("Aggregate", AggLabels, Math.Max(0, _aggCode - 1), OnAggregateChanged);
        Bar.AddDivider();
        Bar.AddMenuPicker("Shape", EngineConstants.PickerLabels(EngineConstants.Picker.HeatmapShape), _shape, OnShapeChanged);
        Bar.AddContent(BuildBinsControl());
        Bar.AddDivider();
        Bar.AddColumnPicker("Gallery", _discrete.ConvertAll(d => d.Name), _gallery, Rebuild, allowNone: true);
        UpdateControlVisibility();
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when
    /// the engine lists gallery cells.</summary>
    private void Rebuild()
    {
        if (!_renderOnly) RebuildRaise();
        // Names are turned back into indexes for the engine. The gallery CSV is built from an
        // empty column pool together with the gallery set.
        Ds.SetHeatmap(_analysisId, FindIdx(_x, _axis), FindIdx(_y, _axis), FindIdx(_z, _numeric), _aggCode,
            _shape, _palette, _binsX, _aspect, PickCsv(new(), _gallery));
        RefreshBinsLabel();

        // Keys are requested only when gallery columns are picked. The gallery is active only if
        // the engine returns at least one key; otherwise the single chart shows even with gallery
        // columns picked.
        var keys = _gallery.Count > 0 ? Ds.HeatmapGalleryKeys(_analysisId) : new();
        _galleryActive = keys.Count > 0;
        if (_galleryActive)
        {
            _galleryPanelDisplay = keys.ConvertAll(k => (k.raw, k.display));
            _galleryView.ConfigureCell = (i, cell) =>
            {
                // Indexes past the key list get no row marking.
                if (i < keys.Count) cell.EnableRowMarking(Ds, _analysisId,
                    Ds.HeatmapRowMarker(_analysisId, keys[i].raw, keys[i].display, Thumbnails.GalleryCell));
            };
            // Each cell draws and hit-tests with its key's raw and display values. No legend is
            // passed for the gallery.
            _galleryView.SetCells(
                keys.ConvertAll<Func<double, double, List<DrawOp>>>(k => (w, h) =>
                    Ds.HeatmapDisplayList(w, h, _analysisId, k.raw, k.display, Thumbnails.GalleryCell) ?? new()),
                null, _galleryView.Columns,
                keys.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(k => (px, py, w, h) =>
                    Ds.HeatmapHitTest(w, h, px, py, _analysisId, k.raw, k.display, Thumbnails.GalleryCell)),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            // The single chart draws through PartitionDisplayList, with null mapped to an empty
            // list.
            _chart.Builder = (w, h) => PartitionDisplayList(w, h) ?? new();
            _chart.HitTester = PartitionHitTest;
            _contentHost.Content = _chart;
        }
        // The inspector is reconfigured only while visible, and the focus ring is updated after
        // the content has been swapped.
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        // Series rows come from the engine's series-tab rows, and legendColorScale is set for this
        // panel.
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, SeriesRows(Ds.SeriesTabRows(_analysisId)),
            HeatmapAnnotationKinds, Ds.LegendTabShows(_analysisId), Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId), legendColorScale: true);
    }
}
