/*
 * Holds the state and controls of a trend chart card: its Y-variable rows, fit and smoothing
 * settings, gallery and partition column sets, and the wiring for its inspector. The Y editor is
 * rebuilt from _deps on each structural change, while control callbacks write into a DepRow or
 * field and then call Rebuild. The inspector is created lazily on first show and reused
 * afterwards. Drawing, hit testing, zoom and loupe geometry are fetched from Ds calls keyed by
 * _analysisId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels
{
    public sealed partial class TrendPanel : AnalysisPanel
    {
        // Chart-card notes.
        private SingleChartNotes _notes;

        // Columns: numeric (axis) + categorical (gallery/partition).
        private readonly List<(string col, int level)> _axis, _allCols, _discrete;
        /// <summary>
        /// Every Ds query in this file and the inspector's constructor receive this id, so it
        /// selects which analysis is drawn and queried.
        /// </summary>
        private readonly string _analysisId;
        /// <summary>
        /// _galleryActive picks which view Chart exposes and how inspector edits are applied.
        /// RaiseChanged is called here only once _built is set.
        /// </summary>
        private bool _galleryActive, _built;

        /// <summary>
        /// One Y-variable row: the column, a statistic code, an index into ChartTypeLabels, the
        /// axis side, and the Q and Conf values passed to TrendStatLabel. Q and Conf both start at
        /// 95.
        /// </summary>
        private sealed class DepRow
        {
            public string Col = "";
            public int Stat, Type;
            public bool Right;
            public double Q = 95, Conf = 95;
        }

        /// <summary>
        /// The editor keeps at least one row, because the remove button is hidden and disabled at a
        /// count of one, and its click handler re-checks the count.
        /// </summary>
        private readonly List<DepRow> _deps;
        private readonly HashSet<string> _indep, _partitions, _gallery;
        private int _fitCode;
        private double _smooth;
        private int _maWindow;
        private bool _maCentered;
        private bool _showMarks, _paramGallery;
        private bool _removeEmpty;
        private List<ScatterFitInfo> _fits;
        private List<TrendStatInfo> _stats;
        private readonly StackPanel _depEditor;
        private StratumControlBar.LiveChipHandle _trendChip;
        private ControlBarSummaries _summaries;
        private ColumnPickerHandle _galleryPicker;
        private bool _renderOnly;
        private List<InspectorSeriesRow> _seriesKeysForInspector;
        private bool _hasLegendForInspector;
        private int _galleryCols;

        /// <summary>
        /// This is re-read on every access, so the Count used when clamping a row's type reflects
        /// the current label list.
        /// </summary>
        private static List<string> ChartTypeLabels => EngineConstants.PickerLabels("trendChartType");

        /// <summary>
        /// The cast gives both branches of the conditional a common type, because _galleryView and
        /// _chart are different types.
        /// </summary>
        public override IChartImageSource Chart => _galleryActive ? (IChartImageSource)_galleryView : _chart;

        public override string AnalysisId => _analysisId;

        /// <summary>
        /// For example, with no gallery columns, _paramGallery on and two Y rows, this is true.
        /// With a single Y row it is false.
        /// </summary>
        public override bool IsGalleryMode => _gallery.Count > 0 || (_paramGallery && _deps.Count > 1);

        private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

        private void RefreshInspectorStyle() { if (_inspectorVisible) _inspector?.Refresh(); }

        private ContextMenu BuildChartContextMenu()
        {
            var menu = new ContextMenu();
            CardMenu.AddCardActions(menu, this);
            menu.Items.Add(new Separator());
            _notes.AttachTo(menu);
            return menu;
        }

        /// <summary>
        /// Compares against the code of the fit labelled "None", falling back to 0 if there is no
        /// such entry. For example, if None has code 0 and _fitCode is 2, a fit is active.
        /// </summary>
        private bool FitActive => _fitCode != (_fits.Find(f => f.Label == "None")?.Code ?? 0);

        private void UpdateControlVisibility()
        {
            // Gallery-by is a chart-local dropdown — refresh it.
            _galleryPicker?.Refresh();
        }

        // -------------------------------------------------------------
        // Y-variable editor: one row per Y variable.
        // -------------------------------------------------------------
        private void RefreshDepEditor()
        {
            // The editor is rebuilt from scratch as a header row, then one row per DepRow, then
            // the add row.
            _depEditor.Children.Clear();
            Brush muted = SystemColors.GrayTextBrush;
            TextBlock Head(string t, double w) => new()
            {
                Text = t, Width = w, FontSize = StratumTheme.CaptionSize,
                Foreground = muted, VerticalAlignment = VerticalAlignment.Center
            };
            var head = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 2) };
            // The header widths match the row controls plus their right margins: 150+2 for the Y
            // picker, 146+2 for the statistic, 136+2 for the type and 34+3+3 for the axis button.
            head.Children.Add(Head("", 152));
            head.Children.Add(Head(Loc.T("Statistic"), 148));
            head.Children.Add(Head(Loc.T("Chart Type"), 138));
            head.Children.Add(Head(Loc.T("Axis"), 40));
            _depEditor.Children.Add(head);
            for (int i = 0; i < _deps.Count; i++)
                _depEditor.Children.Add(BuildDepRow(i));
            _depEditor.Children.Add(BuildAddRow());
        }

        // Y editor mutations rebuild the editor and the chart, deferred while live.
        private void RebuildEditor() => DeferWhileLive(() => { RefreshDepEditor(); Rebuild(); });

        private FrameworkElement BuildDepRow(int i)
        {
            var d = _deps[i];
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 1, 0, 1) };
            // This holds the picker's selection. The callback rebuilds only when the first
            // selected column differs from d.Col, so re-picking the same column does nothing.
            var ySel = new HashSet<string> { d.Col };
            var yPicker = StratumControlBar.ColumnPicker("Y Variable",
                _axis.ConvertAll(a => a.col), ySel,
                () => { if (ySel.Count > 0 && ySel.First() != d.Col) { d.Col = ySel.First(); Rebuild(); } },
                false, 1, true, null, null, null,
                Bar.ColumnLabelResolver, Bar.ColumnTypeResolver, Bar.ColumnLevelResolver, Bar.ColumnMarkerResolver,
                false, false, null, true, null);
            yPicker.Button.Width = 150;
            yPicker.Button.Margin = new Thickness(0, 0, 2, 0);
            yPicker.Button.HorizontalContentAlignment = HorizontalAlignment.Left;
            row.Children.Add(yPicker.Button);
            // Declared before assignment so the callbacks passed into its own construction can
            // refer to the chip to refresh its face and rows.
            StratumControlBar.LiveChipHandle statChip = null;
            statChip = StratumControlBar.LiveChip("Statistic", () => Dataset.TrendStatLabel(d.Stat, d.Q, d.Conf),
                list => StratumControlBar.StatisticChoiceGrid(list, _stats, d.Stat,
                    code => { d.Stat = code; statChip?.Rebuild(); statChip?.RefreshSummary(); Rebuild(); },
                    d.Q, v => { d.Q = v; statChip?.RefreshSummary(); Rebuild(); },
                    d.Conf, v => { d.Conf = v; statChip?.RefreshSummary(); Rebuild(); }),
                StratumControlBar.LiveChipFace.ValueUpDown);
            statChip.Button.Width = 146;
            statChip.Button.Margin = new Thickness(0, 0, 2, 0);
            statChip.Button.HorizontalContentAlignment = HorizontalAlignment.Left;
            row.Children.Add(statChip.Button);
            var type = new ComboBox { Width = 136, Margin = new Thickness(0, 0, 2, 0), FontSize = StratumTheme.BodySize };
            foreach (string l in ChartTypeLabels) type.Items.Add(l);
            // Keeps a stored type inside the label range for display. For example, a type of 7
            // with 5 labels selects index 4, while d.Type stays 7 until the user picks a new type.
            type.SelectedIndex = Math.Clamp(d.Type, 0, ChartTypeLabels.Count - 1);
            // An index of -1, which means no selection, is ignored and leaves d.Type unchanged.
            type.SelectionChanged += (_, _) => { if (type.SelectedIndex >= 0) { d.Type = type.SelectedIndex; Rebuild(); } };
            row.Children.Add(type);
            var axis = new Button
            {
                Content = d.Right ? "R" : "L", Width = 34, Margin = new Thickness(3, 0, 3, 0),
                ToolTip = Loc.T(d.Right ? "Right axis" : "Left axis"), FontSize = StratumTheme.BodySize
            };
            // Flips the side and updates the button face and tooltip in place, without rebuilding
            // the editor.
            axis.Click += (_, _) => { d.Right = !d.Right; axis.Content = d.Right ? "R" : "L"; axis.ToolTip = Loc.T(d.Right ? "Right axis" : "Left axis"); Rebuild(); };
            row.Children.Add(axis);
            var remove = new Button
            {
                Content = "✕", Width = 22, Margin = new Thickness(4, 0, 0, 0),
                FontSize = StratumTheme.BodySize, ToolTip = Loc.T("Remove"),
                IsEnabled = _deps.Count > 1, Visibility = _deps.Count > 1 ? Visibility.Visible : Visibility.Hidden
            };
            // The index i is captured when the row is built. It stays valid because every removal
            // goes through RebuildEditor, which recreates all rows with fresh indices.
            remove.Click += (_, _) => { if (_deps.Count > 1) { _deps.RemoveAt(i); RebuildEditor(); } };
            row.Children.Add(remove);
            return row;
        }

        private FrameworkElement BuildAddRow() => Bar.AppendColumnPicker(
            "Add Variable", "Add Y Variable",
            () => _axis.ConvertAll(a => a.col), col =>
            {
                // Dataset-chosen defaults.
                var info = Dataset.NewTrendDepVar();
                // The column comes from the picker, and every other setting comes from the
                // defaults returned by Dataset.NewTrendDepVar.
                _deps.Add(new DepRow { Col = col, Stat = info.Stat, Type = info.Type,
                    Right = info.Right, Q = info.Q, Conf = info.Conf });
                RebuildEditor();
            });

        protected override void ReloadContent()
        {
            // The editor is refreshed before Rebuild, so both reflect the same _deps.
            RefreshDepEditor();
            Rebuild();
        }

        private void ComputeInspectorConfig(string partCsv)
        {
            // Caches the series rows and the legend flag for this analysis, for use by the
            // inspector.
            _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
            _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
        }

        private List<string> TrendAnnotationKinds =>
            FitActive ? new List<string> { "fit" } : new List<string>();

        // ---- Inspector panel ---------------------------------------
        public override bool InspectorVisible => _inspectorVisible;

        public override void SetInspectorVisible(bool on) => ToggleInspector(on);

        private void ToggleInspector(bool on)
        {
            // Returns early when the state is unchanged, so repeated calls raise no duplicate
            // visibility event.
            if (_inspectorVisible == on) return;
            _inspectorVisible = on;
            if (on)
            {
                // Creation is guarded, so each event handler is subscribed exactly once over the
                // panel's lifetime.
                if (_inspector == null)
                {
                    _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                    _inspector.CloseRequested += () => SetInspectorVisible(false);
                    _inspector.Changed += OnInspectorChanged;
                    _inspector.ScopeChanged += UpdateGalleryFocusRing;
                    DockPanel.SetDock(_inspector, Dock.Right);
                    // Inserted ahead of the existing chart-area children, with its dock set to the
                    // right.
                    _chartArea.Children.Insert(0, _inspector);
                }
                _inspector.Visibility = Visibility.Visible;
                ConfigureInspector();
            }
            else if (_inspector != null)
            {
                // Hiding collapses the inspector but keeps the instance, so its subscriptions and
                // state survive the next show.
                _inspector.Visibility = Visibility.Collapsed;
                UpdateGalleryFocusRing();
            }
            RaiseInspectorVisibility(on);
        }

        private void OnInspectorChanged()
        {
            if (_galleryActive)
            {
                // Inspector changes in gallery mode re-render only; a full
                // reload here would rebuild the analysis and reset the
                // inspector's binding.
                _renderOnly = true;
                // The finally block clears _renderOnly even if Rebuild throws, so later rebuilds
                // are not stuck in render-only mode.
                try { Rebuild(); } finally { _renderOnly = false; }
                if (_built) RaiseChanged();
                return;
            }
            // Outside gallery mode, only the single chart is asked to repaint.
            _chart.InvalidateVisual();
            if (_built) RaiseChanged();
        }

        /// <summary>
        /// Gallery columns count as both partition columns and independent columns. Building the
        /// union in a set drops any duplicates.
        /// </summary>
        private ISet<string> PartitionColSet() => new HashSet<string>(_partitions.Concat(_gallery));
        private ISet<string> IndepColSet() => new HashSet<string>(_indep.Concat(_gallery));
        private bool SuppliesYVarsSection() => _deps.Count > 1;
        private bool FactorizeYVarsByGalleryBy() => _paramGallery;
        private void SetFactorizeYVarsByGalleryBy(bool on) => _paramGallery = on;

        private ISet<string> YVarColSet() => new HashSet<string>(_indep.Concat(_partitions));
        private bool FitRowVisible(ScatterFitInfo f) => f.Code == _fitCode;

        // The resident-summary column for trends.
        private string TrendSummaryColumn() => _summaries.Get("trend");

        private void ConfigureFitChip(StackPanel list)
        {
            // A fit change also rebuilds the trend chip, so its rows show the new selection and
            // the fit-specific controls.
            StratumControlBar.TrendFitRows(list, _fits, _fitCode, c => { _fitCode = c; Rebuild(); _trendChip?.Rebuild(); },
                _smooth, v => { _smooth = v; Rebuild(); }, false, null,
                window: _maWindow, onWindow: v => { _maWindow = v; Rebuild(); },
                centered: _maCentered, onCentered: on => { _maCentered = on; Rebuild(); });
        }

        /// <summary>
        /// Mirrors the fit-chip callback, so a programmatic fit change refreshes the chip in the
        /// same way.
        /// </summary>
        private void SetFitCode(int c) { _fitCode = c;
            Rebuild(); _trendChip?.Rebuild(); }
        private void SetSmooth(double v) { _smooth = v; Rebuild(); }
        private void SetMaWindow(int v) { _maWindow = v; Rebuild(); }
        private void SetMaCentered(bool on) { _maCentered = on; Rebuild(); }
        private void SetShowMarks(bool on) { _showMarks = on; Rebuild(); }

        /// <summary>
        /// A reference comparison: this is true only when the content host currently shows the
        /// single chart itself.
        /// </summary>
        private bool ChartIsPrimary() => ReferenceEquals(_contentHost.Content, _chart);
        private void OnRemoveEmptyChanged() { if (_built) RaiseChanged();
            RefreshInspectorStyle(); }
        private bool HasLoupe() => Ds.SupportsZoomLoupe(_analysisId);
        private void EnableLoupeDrag() => _chart.EnableLoupePanelDrag((w, h) => Ds.TrendLoupeRects(w, h, _analysisId));
        private string ZoomGeometry(double w, double h) => Ds.TrendZoomGeometry(_analysisId, w, h);
        /// <summary>
        /// Both the display list and the hit test pass empty strings and 0 for their trailing
        /// arguments.
        /// </summary>
        private List<DrawOp> DisplayListAt(double w, double h) => Ds.TrendDisplayList(w, h, _analysisId, "", "", 0);
        private List<TooltipRow> HitTestAt(double px, double py, double w, double h) => Ds.TrendHitTest(w, h, px, py, _analysisId, "", "", 0);
    }
}
