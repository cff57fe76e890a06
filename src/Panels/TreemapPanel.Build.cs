using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The treemap panel's control bar, rebuild and plot.</summary>
public sealed partial class TreemapPanel
{
    /// <summary>The category, levels, measure and gallery pickers, the tile-label menu, the
    /// small-items chip and the missing-values toggle.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var discrete = _discrete.ConvertAll(d => d.Item1);
        Bar.AddColumnPicker("Category", discrete, _category, CategoryChanged,
            allowNone: false, maxSelections: 1, excluded: () => _gallery);
        // The levels keep their order: kept levels stay in place and new picks go last.
        var levelSel = new HashSet<string>(_levels);
        Bar.AddColumnPicker("Levels", discrete, levelSel, () =>
        {
            _levels.RemoveAll(n => !levelSel.Contains(n));
            _levels.AddRange(levelSel.Where(n => !_levels.Contains(n)).OrderBy(PickIndex));
            Rebuild();
        }, allowNone: true, excluded: () => new HashSet<string>(_category.Concat(_gallery)));
        Bar.AddColumnPicker("Measure", _numeric.ConvertAll(n => n.Item1), _measure, Rebuild,
            allowNone: true, maxSelections: 1);
        Bar.AddColumnPicker("Gallery", discrete, _gallery, Rebuild,
            allowNone: true, excluded: () => _category);
        Bar.AddDivider();
        Bar.AddMenuPicker("Labels", EngineConstants.PickerLabels(EngineConstants.Picker.TreemapTileLabels), _tileLabels,
            i => { _tileLabels = i; Rebuild(); });
        _smallSlicesChip = Bar.AddSmallSlicesChip(() => _summaries.Get("smallSlices"), () => _useOther,
            on => { _useOther = on; Rebuild(); }, () => _otherPct, v => { _otherPct = v; Rebuild(); });
        Bar.AddToggle("Include Missing", _inclMissing, on => { _inclMissing = on; Rebuild(); });
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when
    /// the engine lists gallery cells.</summary>
    private void Rebuild()
    {
        if (!_renderOnly) RebuildRaise();
        int category = CategoryIndex();
        int flags = (_useOther ? TreemapFlags.GroupSmall : 0) | (_inclMissing ? TreemapFlags.IncludeMissing : 0);
        Ds.SetTreemap(_analysisId, category, PickIndex(_measure.FirstOrDefault()), _tileLabels, _legendDetail,
            flags, _otherPct, PickCsv(new(), _gallery), PickCsvOrdered(_levels));
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _smallSlicesChip?.RefreshSummary();

        var keys = _gallery.Count > 0 ? Ds.TreemapGalleryKeys(_analysisId) : new();
        _galleryActive = keys.Count > 0;
        if (_galleryActive)
        {
            _galleryPanelDisplay = keys.ConvertAll(k => (k.Raw, k.Display));
            _galleryView.ConfigureCell = (i, cell) =>
            {
                if (i < keys.Count) cell.EnableRowMarking(Ds, _analysisId,
                    Ds.TreemapRowMarker(_analysisId, keys[i].Raw, keys[i].Display, Thumbnails.GalleryCell));
            };
            _galleryView.SetCells(
                keys.ConvertAll<Func<double, double, List<DrawOp>>>(k => (w, h) =>
                    Ds.TreemapDisplayList(w, h, _analysisId, k.Raw, k.Display, Thumbnails.GalleryCell) ?? new()),
                Ds.TreemapGalleryLegend(_analysisId), _galleryView.Columns,
                keys.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(k => (px, py, w, h) =>
                    Ds.TreemapHitTest(w, h, px, py, _analysisId, k.Raw, k.Display, Thumbnails.GalleryCell)),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            _chart.Builder = ChartDisplayList;
            _chart.HitTester = (px, py, w, h) => Ds.TreemapHitTest(w, h, px, py, _analysisId);
            _chart.EnableMarquee = true;
            _chart.EnableRowMarking(Ds, _analysisId, Ds.TreemapRowMarker(_analysisId));
            _contentHost.Content = _chart;
        }
        ComputeInspectorConfig(category);
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    private List<DrawOp> ChartDisplayList(double w, double h) => Ds.TreemapDisplayList(w, h, _analysisId) ?? new();

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector,
            TreemapAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId), Ds.AxisKinds(_analysisId));
    }

    /// <summary>A click on a gallery cell scopes the open inspector to that cell.</summary>
    private void OnGalleryCellClicked(int index)
    {
        if (!_inspectorVisible || _inspector is null || index < 0 || index >= _galleryPanelDisplay.Count) return;
        _inspector.SetScope(_galleryPanelDisplay[index].scope);
        UpdateGalleryFocusRing();
    }

    /// <summary>The plot the notes sit on: the clipped plot of the drawn treemap, or the whole chart.</summary>
    private (double x0, double y0, double w, double h)? CurrentPlot() => ChartPanelParts.PlotOf(_chart);
}
