/*
 * Builds a trend panel from the dataset's saved trend settings and keeps the engine in step with
 * its controls. The constructor restores the selections, the Y-variable rows and the option bits,
 * lays out the chart area and wires the chart's interactions, then runs the first Rebuild. Each
 * control change calls Rebuild, which writes every setting back to the engine, re-reads the
 * control bar summaries, and shows either one chart or a gallery of the cells the engine lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels
{
    /// <summary>The trend panel's construction, control bar and rebuild.</summary>
    public sealed partial class TrendPanel
    {
        public TrendPanel(Dataset ds, string analysisId) : base(ds)
        {
            _analysisId = analysisId;
            _axis = ds.NumericColumns();
            _allCols = ds.AxisColumns();
            _discrete = ds.DiscreteColumns();
            _deps = new List<DepRow>();
            _indep = new HashSet<string>();
            _partitions = new HashSet<string>();
            _gallery = new HashSet<string>();
            _depEditor = new StackPanel { Margin = new Thickness(8, 4, 8, 2) };
            _fits = ds.TrendFits();
            _stats = ds.TrendStats(analysisId);
            _summaries = new ControlBarSummaries(null);
            _seriesKeysForInspector = new();
            _galleryCols = 2;

            // Missing saved settings fall back to a default TrendConfig.
            var cfg = ds.GetTrend(analysisId) ?? new TrendConfig();
            RestoreSaved(cfg.IndepCsv, _indep);
            RestoreSaved(cfg.PartitionCsv, _partitions);
            RestoreSaved(cfg.GalleryCsv, _gallery);
            // A saved Y variable whose name SavedName turns into null or empty is dropped, so
            // every row holds a resolved column name.
            foreach (var d in cfg.DepVars)
                if (SavedName(d.Col) is { Length: > 0 } col)
                    _deps.Add(new DepRow { Col = col, Stat = d.Stat, Type = d.Type, Right = d.Right, Q = d.Q, Conf = d.Conf });
            _fitCode = cfg.FitCode;
            _smooth = cfg.FitSmooth;
            _maWindow = cfg.MaWindow;
            // Each option is one bit of cfg.Flags; for example, Flags holding ShowMarks and
            // RemoveEmpty turns on _showMarks and _removeEmpty and leaves the other two off, and
            // Rebuild packs the same four bits back.
            _showMarks = (cfg.Flags & TrendFlags.ShowMarks) != 0;
            _paramGallery = (cfg.Flags & TrendFlags.ParamGallery) != 0;
            _removeEmpty = (cfg.Flags & TrendFlags.RemoveEmpty) != 0;
            _maCentered = (cfg.Flags & TrendFlags.MaCentered) != 0;

            BuildBar();
            // The Y-variable editor docks above the chart area.
            if (Content is DockPanel panel)
            {
                // Inserting at index 0 docks the editor before the other children, so it takes the
                // top edge.
                DockPanel.SetDock(_depEditor, Dock.Top);
                panel.Children.Insert(0, _depEditor);
            }
            // Later children of the grid draw on top, so the note overlay sits above the gallery
            // ring, which sits above the chart or gallery.
            _plotGrid.Children.Add(_contentHost);
            _plotGrid.Children.Add(_galleryRing);
            _plotGrid.Children.Add(_noteOverlay);
            _chartArea.Children.Add(_plotGrid);
            Host.Content = _chartArea;

            _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId, ChartIsPrimary,
                () => ChartPanelParts.PlotOf(_chart), OnRemoveEmptyChanged, HasLoupe);
            AttachChartContextMenu(BuildChartContextMenu());
            _chart.EnableMarquee = true;
            // Marking, reveal and zoom here serve the single chart; gallery cells get their own
            // marking and reveal in Rebuild.
            _chart.EnableRowMarking(Ds, _analysisId, Ds.TrendRowMarker(_analysisId));
            _chart.EnableReveal(p => Ds.TrendHitReveal(_chart.ActualWidth, _chart.ActualHeight, p.X, p.Y, _analysisId));
            _chart.EnableZoom(Ds, _analysisId, ZoomGeometry, _chart.InvalidateVisual);
            EnableLoupeDrag();

            RefreshDepEditor();
            Rebuild();
            // Set only after the first Rebuild, so it is false throughout construction.
            _built = true;
        }

        /// <summary>The X, partition and gallery pickers, the trend chip and the marks toggle.</summary>
        private void BuildBar()
        {
            // Clearing first means a rebuilt bar does not duplicate its controls.
            Bar.Clear();
            var discrete = _discrete.ConvertAll(d => d.col);
            // The X picker is limited to one selection with allowNone off and excludes the
            // partition columns, while the partition picker excludes the X column, so no column
            // fills both roles.
            Bar.AddColumnPicker("X Axis", _allCols.ConvertAll(a => a.col), _indep, Rebuild, allowNone: false,
                maxSelections: 1, excluded: PartitionColSet);
            Bar.AddColumnPicker("Partition", discrete, _partitions, Rebuild, excluded: IndepColSet);
            _galleryPicker = Bar.AddGalleryPicker(discrete, _gallery, SuppliesYVarsSection, FactorizeYVarsByGalleryBy,
                SetFactorizeYVarsByGalleryBy, Rebuild, YVarColSet);
            Bar.AddDivider();
            _trendChip = Bar.AddLiveOptionsChip("Trend", TrendSummaryColumn, ConfigureFitChip);
            Bar.AddToggle("Show Marks", _showMarks, SetShowMarks);
        }

        /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
        /// engine lists gallery cells.</summary>
        private void Rebuild()
        {
            // RebuildRaise is skipped in render-only mode; the engine write below still happens.
            if (!_renderOnly) RebuildRaise();
            string partCsv = PickCsv(_discrete, _partitions);
            // Y rows go to the engine by column index (PickIndex of the saved name), serialized as
            // JSON with Dataset.JsonOpts.
            var deps = _deps.ConvertAll(d => new TrendDepVarInfo
                { Col = PickIndex(d.Col), Stat = d.Stat, Type = d.Type, Right = d.Right, Q = d.Q, Conf = d.Conf });
            int flags = (_showMarks ? TrendFlags.ShowMarks : 0) | (_paramGallery ? TrendFlags.ParamGallery : 0)
                | (_removeEmpty ? TrendFlags.RemoveEmpty : 0) | (_maCentered ? TrendFlags.MaCentered : 0);
            // The whole state is written on every rebuild; the summaries are re-read afterwards so
            // the trend chip and control visibility match it.
            Ds.SetTrend(_analysisId, JsonSerializer.Serialize(deps, Dataset.JsonOpts), PickCsv(_allCols, _indep), partCsv,
                PickCsv(_discrete, _gallery), _fitCode, flags, _smooth, _maWindow);
            _summaries = Ds.GetControlBarSummaries(_analysisId);
            _trendChip?.RefreshSummary();
            UpdateControlVisibility();

            // Outside gallery mode the key list is empty, and an empty list from the engine
            // likewise falls through to the single chart.
            var keys = IsGalleryMode ? Ds.TrendGalleryKeys(_analysisId) : new();
            _galleryActive = keys.Count > 0;
            if (_galleryActive)
            {
                _galleryPanelDisplay = keys.ConvertAll(k => (k.Item1, k.Item2));
                // The callback captures this rebuild's keys list, so each cell keeps the key it
                // was created from; an index past the list is ignored.
                _galleryView.ConfigureCell = (i, cell) =>
                {
                    if (i >= keys.Count) return;
                    var (raw, display) = keys[i];
                    cell.EnableRowMarking(Ds, _analysisId, Ds.TrendRowMarker(_analysisId, raw, display, Thumbnails.GalleryCell));
                    cell.EnableReveal(p => Ds.TrendHitReveal(cell.ActualWidth, cell.ActualHeight, p.X, p.Y, _analysisId,
                        raw, display, Thumbnails.GalleryCell));
                };
                // Each key becomes a draw function and a hit tester for its cell, both passing the
                // key's raw and display parts; a null display list draws as empty.
                _galleryView.SetCells(
                    keys.ConvertAll<Func<double, double, List<DrawOp>>>(k => (w, h) =>
                        Ds.TrendDisplayList(w, h, _analysisId, k.Item1, k.Item2, Thumbnails.GalleryCell) ?? new()),
                    Ds.TrendGalleryLegend(_analysisId), _galleryCols,
                    keys.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(k => (px, py, w, h) =>
                        Ds.TrendHitTest(w, h, px, py, _analysisId, k.Item1, k.Item2, Thumbnails.GalleryCell)),
                    GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                    cellTitles: _galleryPanelDisplay);
                _contentHost.Content = _galleryView;
            }
            else
            {
                _galleryPanelDisplay = new();
                _chart.Builder = (w, h) => DisplayListAt(w, h) ?? new();
                _chart.HitTester = HitTestAt;
                _contentHost.Content = _chart;
            }
            // Inspector settings are recomputed on every rebuild but pushed to the inspector only
            // while it is visible.
            ComputeInspectorConfig(partCsv);
            if (_inspectorVisible) ConfigureInspector();
            UpdateGalleryFocusRing();
            ContentSettled();
        }

        /// <summary>
        /// Does nothing until an inspector exists; secondary Y is offered when any Y row is on the
        /// right axis.
        /// </summary>
        private void ConfigureInspector()
        {
            if (_inspector == null) return;
            _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector,
                TrendAnnotationKinds, _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId),
                Ds.AxisKinds(_analysisId), supportsSecondaryY: _deps.Any(d => d.Right));
        }
    }
}
