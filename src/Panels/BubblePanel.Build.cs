using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The bubble panel's construction, control bar and rebuild.</summary>
public sealed partial class BubblePanel
{
    public BubblePanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _axis = ds.AxisColumns();
        _numeric = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();
        _partitions = new HashSet<string>();
        _gallery = new HashSet<string>();
        _fits = ds.ScatterFits();
        _summaries = new ControlBarSummaries(null);
        _seriesKeysForInspector = new();
        _galleryCols = 2;

        var cfg = ds.GetBubble(analysisId) ?? new BubbleConfig();
        _xName = SavedNameFor(cfg.XCol, _axis);
        _yName = SavedNameFor(cfg.YCol, _axis);
        _sizeName = SavedNameFor(cfg.SizeCol, _numeric);
        RestoreSaved(cfg.GroupsCsv, _partitions);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        _fitCode = cfg.FitCode;
        _smooth = cfg.Smooth;
        _refLines = cfg.RefLines;
        _sizeModeCode = cfg.SizeModeCode;
        _minDiameter = (int)Math.Round(cfg.MinDiameter);
        _maxDiameter = (int)Math.Round(cfg.MaxDiameter);
        _logX = (cfg.Flags & BubbleFlags.LogX) != 0;
        _logY = (cfg.Flags & BubbleFlags.LogY) != 0;
        _fitPerGroup = (cfg.Flags & BubbleFlags.FitPerGroup) != 0;
        _fitShowOverall = (cfg.Flags & BubbleFlags.FitShowOverall) != 0;

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId, IsChartShown,
            () => ChartPanelParts.PlotOf(_chart), OnChartRendered, SupportsLoupe);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        _chart.EnableRowMarking(Ds, _analysisId, Ds.BubbleRowMarker(_analysisId));
        _chart.EnableReveal(p => Ds.BubbleHitReveal(_chart.ActualWidth, _chart.ActualHeight, p.X, p.Y, _analysisId));
        _chart.EnableZoom(Ds, _analysisId, LoupeGeometry, _chart.InvalidateVisual);
        EnableLoupeDrag();

        Rebuild();
        _built = true;
    }

    /// <summary>One single-column picker bound to a name field.</summary>
    private void AddNamePicker(string label, List<(string, int)> pool, Func<string> get, Action<string> set,
        bool allowNone)
    {
        var sel = new HashSet<string>();
        if (get().Length > 0) sel.Add(get());
        Bar.AddColumnPicker(label, pool.ConvertAll(p => p.Item1), sel, () =>
        {
            set(sel.FirstOrDefault() ?? "");
            Rebuild();
        }, allowNone: allowNone, maxSelections: 1);
    }

    /// <summary>The X, Y and size pickers, the partition and gallery pickers, and the size,
    /// trend and reference-line chips.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var discrete = _discrete.ConvertAll(d => d.Item1);
        AddNamePicker("X Axis", _axis, () => _xName, v => _xName = v, false);
        AddNamePicker("Y Axis", _axis, () => _yName, v => _yName = v, false);
        AddNamePicker("Size", _numeric, () => _sizeName, v => _sizeName = v, true);
        Bar.AddColumnPicker("Partition", discrete, _partitions, Rebuild, excluded: GallerySelection);
        Bar.AddColumnPicker("Gallery", discrete, _gallery, Rebuild, excluded: PartitionSelection);
        Bar.AddDivider();
        Bar.AddOptionsChip("Size", SizeSummary, AddSizeChips);
        _trendChip = Bar.AddLiveOptionsChip("Trend", TrendSummary, AddTrendRows);
        _refLinesChip = Bar.AddReferenceLinesChip(GetRefLines, SetRefLines, RefLinesSummary);
    }

    /// <summary>The size chip's summary: the size mode.</summary>
    private string SizeSummary()
    {
        var modes = EngineConstants.PickerLabels(EngineConstants.Picker.BubbleSizeMode);
        return modes.Count == 0 ? "" : modes[Math.Clamp(_sizeModeCode, 0, modes.Count - 1)];
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
    /// engine lists gallery cells.</summary>
    private void Rebuild()
    {
        if (!_renderOnly) RebuildRaise();
        string partCsv = PickCsv(_discrete, _partitions);
        int flags = (_logX ? BubbleFlags.LogX : 0) | (_logY ? BubbleFlags.LogY : 0)
            | (_fitPerGroup ? BubbleFlags.FitPerGroup : 0) | (_fitShowOverall ? BubbleFlags.FitShowOverall : 0);
        Ds.SetBubble(_analysisId, _fitCode, flags, _smooth, _sizeModeCode, _minDiameter, _maxDiameter, _refLines ?? "",
            PickIndex(_xName), PickIndex(_yName), PickIndex(_sizeName), partCsv, PickCsv(_discrete, _gallery));
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _trendChip?.RefreshSummary();
        _refLinesChip?.RefreshSummary();

        var keys = _gallery.Count > 0 ? Ds.BubbleGalleryKeys(_analysisId) : new();
        _galleryActive = keys.Count > 0;
        if (_galleryActive)
        {
            _galleryPanelDisplay = keys.ConvertAll(k => (k.raw, k.display));
            _galleryView.ConfigureCell = (i, cell) =>
            {
                if (i >= keys.Count) return;
                var (raw, display) = keys[i];
                cell.EnableRowMarking(Ds, _analysisId, Ds.BubbleRowMarker(_analysisId, raw, display, Thumbnails.GalleryCell));
                cell.EnableReveal(p => Ds.BubbleHitReveal(cell.ActualWidth, cell.ActualHeight, p.X, p.Y, _analysisId,
                    raw, display, Thumbnails.GalleryCell));
            };
            _galleryView.SetCells(
                keys.ConvertAll<Func<double, double, List<DrawOp>>>(k => (w, h) =>
                    Ds.BubbleDisplayList(w, h, _analysisId, k.raw, k.display, Thumbnails.GalleryCell) ?? new()),
                Ds.BubbleGalleryLegend(_analysisId), _galleryCols,
                keys.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(k => (px, py, w, h) =>
                    Ds.BubbleHitTest(w, h, px, py, _analysisId, k.raw, k.display, Thumbnails.GalleryCell)),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            _chart.Builder = (w, h) => ChartDisplayList(w, h) ?? new();
            _chart.HitTester = ChartHitTest;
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
            BubbleAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId));
    }
}
