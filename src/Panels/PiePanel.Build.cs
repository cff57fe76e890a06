/*
 * Builds the pie chart panel from the analysis's saved pie configuration and keeps the engine in
 * step with the control bar. The constructor restores picker selections and option bits, builds
 * the bar and the visual tree, and then runs one Rebuild. Every picker, menu and toggle leads back
 * to Rebuild. Rebuild packs the current state into a flag word, writes it and the geometry to the
 * engine, and refreshes the bar summaries. It then shows either the single chart or a gallery of
 * per-key cells, depending on whether the engine returns gallery keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The pie panel's construction, control bar and rebuild.</summary>
public sealed partial class PiePanel
{
    /// <summary>
    /// Restores state from the saved config and builds the bar and visual tree before the first
    /// Rebuild. _built is set only after that first Rebuild returns.
    /// </summary>
    public PiePanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _discrete = ds.DiscreteColumns();
        _numeric = ds.NumericColumns();
        _category = new HashSet<string>();
        _measure = new HashSet<string>();
        _gallery = new HashSet<string>();
        _summaries = new ControlBarSummaries(null);

        // When no config is saved, a fresh PieConfig is used, so every field below reads its
        // defaults instead of null.
        var cfg = ds.GetPie(analysisId) ?? new PieConfig();
        // Only non-empty names are added to the selection sets. An empty or missing saved column
        // leaves the set empty.
        if (SavedName(cfg.CategoryCol) is { Length: > 0 } cat) _category.Add(cat);
        if (SavedName(cfg.MeasureCol) is { Length: > 0 } m) _measure.Add(m);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        _sort = cfg.Sort;
        _sliceLabels = cfg.SliceLabels;
        _legendDetail = cfg.LegendDetail;
        // Each PieFlags bit becomes its own bool here. Rebuild packs the same four bits back, so
        // the two places must stay in step.
        _donut = (cfg.Flags & PieFlags.Donut) != 0;
        _explode = (cfg.Flags & PieFlags.ExplodeLargest) != 0;
        _useOther = (cfg.Flags & PieFlags.GroupSmall) != 0;
        _inclMissing = (cfg.Flags & PieFlags.IncludeMissing) != 0;
        _otherPct = cfg.OtherPct;
        _startAngle = cfg.StartAngle;
        _clockwise = cfg.Clockwise;
        _holeSize = cfg.HoleSize;

        BuildBar();
        // Grid children added later draw above earlier ones, so the gallery ring and the note
        // overlay sit on top of the content host.
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
            ChartIsCurrent, () => ChartPanelParts.PlotOf(_chart), OnAfterScopeCommit);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        _chart.EnableRowMarking(Ds, _analysisId, Ds.PieRowMarker(_analysisId));

        Rebuild();
        _built = true;
    }

    /// <summary>The category, measure and gallery pickers, the sort and label menus, the
    /// small-slices chip and the missing-values toggle.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var discrete = _discrete.ConvertAll(d => d.Name);
        // The Category and Gallery pickers each exclude the other's selection, so one discrete
        // column can't serve both roles at once.
        Bar.AddColumnPicker("Category", discrete, VariableSelectProperty(), Rebuild,
            allowNone: false, maxSelections: 1, excluded: () => _gallery);
        Bar.AddColumnPicker("Measure", _numeric.ConvertAll(n => n.Name), _measure, Rebuild,
            allowNone: true, maxSelections: 1);
        Bar.AddColumnPicker("Gallery", discrete, _gallery, Rebuild,
            allowNone: true, excluded: () => _category);
        Bar.AddDivider();
        Bar.AddMenuPicker("Sort", EngineConstants.PickerLabels(EngineConstants.Picker.PieSortOrder), _sort, OnSortChanged);
        Bar.AddMenuPicker("Labels", EngineConstants.PickerLabels(EngineConstants.Picker.PieSliceLabels), _sliceLabels, OnSliceLabelsChanged);
        _smallSlicesChip = Bar.AddSmallSlicesChip(ActiveControlBarKey, GetUseOther, SetUseOther, GetOtherPct, SetOtherPct);
        Bar.AddToggle("Include Missing", _inclMissing, SetInclMissing);
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when
    /// the engine lists gallery cells.</summary>
    private void Rebuild()
    {
        // In render-only mode RebuildRaise is skipped, but the config is still written and the
        // content is still rebuilt.
        if (!_renderOnly) RebuildRaise();
        int category = CategoryIndex();
        int flags = (_donut ? PieFlags.Donut : 0) | (_explode ? PieFlags.ExplodeLargest : 0)
            | (_useOther ? PieFlags.GroupSmall : 0) | (_inclMissing ? PieFlags.IncludeMissing : 0);
        // Measure allows no selection, so FirstOrDefault can pass null to PickIndex when the
        // measure set is empty.
        Ds.SetPie(_analysisId, category, PickIndex(_measure.FirstOrDefault()), _sort, _sliceLabels,
            _legendDetail, flags, _otherPct, PickCsv(new(), _gallery));
        Ds.SetPieGeometry(_analysisId, _startAngle, _clockwise, _holeSize);
        // Summaries are read after SetPie, so the small-slices chip shows values for the state
        // just written.
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _smallSlicesChip?.RefreshSummary();

        // Gallery keys are requested only when gallery columns are picked. If the engine returns
        // no keys, the single chart is shown even with gallery columns selected.
        var keys = _gallery.Count > 0 ? Ds.PieGalleryKeys(_analysisId) : new();
        _galleryActive = keys.Count > 0;
        if (_galleryActive)
        {
            _galleryPanelDisplay = keys.ConvertAll(k => (k.Raw, k.Display));
            // The index guard stops a cell beyond the captured key list from looking up a key.
            _galleryView.ConfigureCell = (i, cell) =>
            {
                if (i < keys.Count) cell.EnableRowMarking(Ds, _analysisId,
                    Ds.PieRowMarker(_analysisId, keys[i].Raw, keys[i].Display, Thumbnails.GalleryCell));
            };
            // Each builder and hit tester closes over its own key. A null display list becomes an
            // empty list so the cell still draws.
            _galleryView.SetCells(
                keys.ConvertAll<Func<double, double, List<DrawOp>>>(k => (w, h) =>
                    Ds.PieDisplayList(w, h, _analysisId, k.Raw, k.Display, Thumbnails.GalleryCell) ?? new()),
                Ds.PieGalleryLegend(_analysisId), _galleryView.Columns,
                keys.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(k => (px, py, w, h) =>
                    Ds.PieHitTest(w, h, px, py, _analysisId, k.Raw, k.Display, Thumbnails.GalleryCell)),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            _chart.Builder = (w, h) => PartitionDisplayList(w, h) ?? new();
            _chart.HitTester = PartitionHitTest;
            _contentHost.Content = _chart;
        }
        // The inspector configuration is recomputed on every rebuild but is pushed to the
        // inspector only while it is visible.
        ComputeInspectorConfig(category);
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        // Does nothing while no inspector exists. The configuration computed in Rebuild is kept
        // for when one does.
        if (_inspector == null) return;
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector ?? new(),
            PieAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId), Ds.AxisKinds(_analysisId));
    }
}
