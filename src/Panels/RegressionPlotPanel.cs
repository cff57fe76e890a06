/*
 * Shows diagnostic plots for one stored regression analysis, restoring the plot kind and predictor
 * column from the dataset's regression-plot config. The control bar holds a plot-kind menu, a
 * predictor picker that is visible only for the residuals-vs-predictor kind, point labels and
 * interaction toggles; each of them ends in Rebuild. The constructor wires notes, the context
 * menu, marquee, row marking, reveal and zoom on the chart, then builds once and sets _built.
 * Until _built is set, note and inspector changes do not raise the panel's changed event. The
 * inspector is created on first show and is afterwards only hidden or shown.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using StratumWin.Native;
using StratumWin.Charts;
using StratumWin.Controls;

namespace StratumWin.Panels
{
    public sealed partial class RegressionPlotPanel : AnalysisPanel
    {
        private SingleChartNotes _notes = null!;
        /// <summary>
        /// Starts as the engine's full list and may be narrowed to the config's kinds in the
        /// constructor.
        /// </summary>
        private IReadOnlyList<LocalizedChoice> PlotKindChoices { get; set; } =
            EngineConstants.PickerChoices("regressionPlotKind");
        /// <summary>
        /// Index-aligned with PlotKindChoices, so a menu index picks the matching raw kind.
        /// </summary>
        private string[] PlotKinds => PlotKindChoices.Select(c => c.Raw).ToArray();

        /// <summary>
        /// The one raw kind that needs a predictor column; NeedsPredictor compares _shownKind
        /// against it.
        /// </summary>
        private const string PredictorKind = "Residuals vs Predictor";

        public override IChartImageSource Chart => _chart;
        public override string AnalysisId => _analysisId;
        private readonly string _analysisId;
        /// <summary>
        /// Stays false until the constructor's first Rebuild has run, so callbacks fired during
        /// construction do not report a change.
        /// </summary>
        private bool _built;

        /// <summary>
        /// _plotKind is copied from the config as stored, while _shownKind is checked against the
        /// offered kinds; picking from the menu sets both.
        /// </summary>
        private string _plotKind = "Residuals vs Fitted";
        private string _shownKind = "Residuals vs Fitted";
        /// <summary>
        /// -1 means no predictor is chosen.
        /// </summary>
        private int _predictorIdx = -1;
        private int _responseIdx = -1;
        /// <summary>
        /// Column indices offered as predictors; the constructor drops any that are out of range.
        /// </summary>
        private List<int> _predictorChoices = new();
        private ColumnPickerHandle? _predictorPicker;
        private readonly HashSet<string> _predictorSel = new();

        public RegressionPlotPanel(Dataset ds, string analysisId) : base(ds)
        {
            _analysisId = analysisId;
            var cfg = ds.GetRegressionPlot(analysisId) ?? new RegressionPlotConfig();
            // Keeps only the kinds that both the engine and the config list, in the config's
            // order; for example, Kinds [B, A] shows B then A and drops every other kind.
            if (cfg.Kinds.Count > 0)
                PlotKindChoices = PlotKindChoices.Where(c => cfg.Kinds.Contains(c.Raw))
                    .OrderBy(c => cfg.Kinds.IndexOf(c.Raw)).ToList();
            _plotKind = cfg.PlotKind;
            // A stored kind that is no longer offered falls back to the first kind offered.
            _shownKind = PlotKinds.Contains(cfg.ShownKind) ? cfg.ShownKind : PlotKinds[0];
            // A null list becomes empty, and out-of-range indices are removed so the
            // Ds.ColumnNames lookups below stay in bounds.
            _predictorChoices = (cfg.PredictorChoices ?? new List<int>())
                .FindAll(idx => idx >= 0 && idx < Ds.ColumnCount);
            _predictorIdx = cfg.PredictorIdx;
            _responseIdx = cfg.ResponseIdx;

            // IndexOf returns -1 for a missing kind; Max turns that into the first entry.
            int curIdx = Math.Max(0, Array.IndexOf(PlotKinds, _shownKind));
            Bar.AddMenuPicker("Plot", PlotKindChoices.Select(c => c.Label).ToArray(), curIdx, i =>
            {
                _plotKind = _shownKind = PlotKinds[Math.Clamp(i, 0, PlotKinds.Length - 1)];
                EnsureValidPredictor();
                SyncPredictorPickerVisibility();
                Rebuild();
            });

            Bar.AddDivider();
            // predNames is index-aligned with _predictorChoices, which lets the picker callback
            // map a chosen name back to its column index by position.
            var predNames = _predictorChoices.Select(idx => Ds.ColumnNames[idx]).ToList();
            _predictorSel.Clear();
            if (_predictorIdx >= 0 && _predictorChoices.Contains(_predictorIdx))
                _predictorSel.Add(Ds.ColumnNames[_predictorIdx]);
            _predictorPicker = Bar.AddColumnPicker("Predictor", predNames, _predictorSel, () =>
            {
                if (_predictorSel.Count > 0)
                {
                    // For example, with choices [4, 7] and names [Age, Dose], picking Dose gives
                    // pos 1 and _predictorIdx 7.
                    int pos = predNames.IndexOf(_predictorSel.First());
                    if (pos >= 0) _predictorIdx = _predictorChoices[pos];
                }
                Rebuild();
            }, false, 1);
            SyncPredictorPickerVisibility();

            Bar.AddDivider();
            Bar.AddPointLabelsPicker(Ds, _analysisId, Rebuild);
            AddInteractionToggles(Rebuild, true);

            _plotGrid.Children.Add(_contentHost);
            _plotGrid.Children.Add(_noteOverlay);
            _chartArea.Children.Add(_plotGrid);
            Host.Content = _chartArea;

            // Notes apply only while the chart is the displayed content; their change callback
            // refreshes the inspector style and, after construction, reports a change.
            _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
                () => _contentHost.Content == _chart, CurrentPlot,
                () => { if (_built) RaiseChanged(); RefreshInspectorStyle(); });

            // Must follow the creation of _notes, because BuildChartContextMenu attaches the notes
            // entries to the menu.
            AttachChartContextMenu(BuildChartContextMenu());
            _chart.EnableMarquee = true;
            _chart.EnableRowMarking(Ds, _analysisId, Ds.RegressionPlotRowMarker(_analysisId, "", 0));
            _chart.EnableReveal(p => HitRevealAt(p));
            _chart.EnableZoom(Ds, _analysisId, (w, h) => Ds.RegressionPlotZoomGeometry(_analysisId, w, h), _chart.InvalidateVisual);

            Rebuild();
            _built = true;
        }

        protected override void ReloadContent() => Rebuild();

        private bool NeedsPredictor => _shownKind == PredictorKind;

        private void EnsureValidPredictor()
        {
            // Outside the predictor kind the stored index is left untouched; otherwise an invalid
            // index becomes the first choice, or -1 when there are none.
            if (!NeedsPredictor) return;
            if (!_predictorChoices.Contains(_predictorIdx))
                _predictorIdx = _predictorChoices.Count > 0 ? _predictorChoices[0] : -1;
        }

        private void SyncPredictorPickerVisibility()
        {
            if (_predictorPicker != null)
                _predictorPicker.Button.Visibility = NeedsPredictor ? Visibility.Visible : Visibility.Collapsed;
            // Re-seeds the picker's selection from _predictorIdx whenever it is shown, so it
            // matches any index EnsureValidPredictor substituted.
            if (NeedsPredictor && _predictorPicker != null && _predictorChoices.Count > 0)
            {
                _predictorSel.Clear();
                if (_predictorIdx >= 0 && _predictorChoices.Contains(_predictorIdx))
                    _predictorSel.Add(Ds.ColumnNames[_predictorIdx]);
                _predictorPicker.Refresh();
            }
        }

        public override bool InspectorVisible => _inspectorVisible;
        public override void SetInspectorVisible(bool on)
        {
            ToggleInspector(on);
        }

        private void ToggleInspector(bool on)
        {
            // Repeating the current state does nothing and raises no visibility event.
            if (_inspectorVisible == on) return;
            _inspectorVisible = on;
            if (on)
            {
                // The inspector is built and its handlers are attached once, on first show.
                if (_inspector == null)
                {
                    _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                    _inspector.CloseRequested += () => SetInspectorVisible(false);
                    _inspector.Changed += OnInspectorChanged;
                    _inspector.ScopeChanged += () => { };
                    DockPanel.SetDock(_inspector, Dock.Right);
                    _chartArea.Children.Insert(0, _inspector);
                }
                _inspector.Visibility = Visibility.Visible;
                ConfigureInspector();
            }
            else if (_inspector != null)
            {
                _inspector.Visibility = Visibility.Collapsed;
            }
            RaiseInspectorVisibility(on);
        }

        private void OnInspectorChanged()
        {
            _chart.InvalidateVisual();
            if (_built) RaiseChanged();
        }

        private ContextMenu BuildChartContextMenu()
        {
            var menu = new ContextMenu();
            CardMenu.AddCardActions(menu, this);
            menu.Items.Add(new Separator());
            _notes.AttachTo(menu);
            return menu;
        }

        // ---------- inspector hooks ----------
        private static double Clamp01(double v) => Math.Clamp(v, 0.0, 1.0);
        private void RefreshInspectorStyle()
        {
            // A hidden inspector is not refreshed.
            if (!_inspectorVisible) return;
            _inspector?.Refresh();
        }
    }
}
