/*
 * Provides the inspector, zoom, hit-test and option-setting members of a scree chart panel for a
 * stored analysis. Display flags such as standardise, cumulative, Kaiser and bar marks rebuild the
 * chart when set. The row, column, frequency and missing-value setters only store their values.
 * The inspector is created once, on first show, and afterwards only collapsed or shown. Zoom and
 * hit-test delegate to the dataset by analysis id, passing a label string built the same way in
 * both calls.
 */
using StratumWin.Controls;
using StratumWin.Native;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Panels
{
    /// <summary>Scree / Pareto-line of Explanation for a stored Factor Analysis.</summary>
    public sealed partial class ScreePanel : AnalysisPanel
    {
        private SingleChartNotes _notes;
        private readonly List<(string Name, int Index)> _numeric;
        private readonly string _analysisId;
        private bool _built;
        /// <summary>
        /// A set of names, with no duplicates.
        /// </summary>
        private readonly HashSet<string> _params = new HashSet<string>();
        /// <summary>
        /// Kaiser starts on and the other three flags start off.
        /// </summary>
        private bool _standardise, _cumulative, _barMarks, _kaiser = true;
        private readonly bool _isCorrespondence;
        private readonly List<(string Name, int Index)> _discrete;
        private string _rowVar, _colVar, _freq;
        private bool _inclMissing;
        private List<InspectorSeriesRow> _seriesKeysForInspector = new List<InspectorSeriesRow>();

        public override Charts.IChartImageSource Chart => _chart;
        public override string AnalysisId => _analysisId;

        protected override void ReloadContent() => Rebuild();
        /// <summary>
        /// Discrete column names resolve to indices through the same PickIndex lookup used
        /// elsewhere.
        /// </summary>
        private int DiscreteIdx(string name) => PickIndex(name);

        // ---- Inspector ------------------------------------------------
        private void ComputeInspectorConfig() =>
            _seriesKeysForInspector = AnalysisPanel.SeriesRows(Ds.SeriesTabRows(_analysisId));

        public override bool InspectorVisible => _inspectorVisible;
        public override void SetInspectorVisible(bool on) => ToggleInspector(on);
        private void ToggleInspector(bool on)
        {
            // Calls with an unchanged state do nothing, so repeated toggles do not re-dock or
            // reconfigure.
            if (_inspectorVisible == on) return;
            _inspectorVisible = on;
            if (on)
            {
                if (_inspector == null)
                {
                    _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                    _inspector.CloseRequested += CloseInspector;
                    _inspector.Changed += OnInspectorChanged;
                    // The inspector is display-only; a scope change needs no action here.
                    _inspector.ScopeChanged += delegate () { };
                    DockPanel.SetDock(_inspector, Dock.Right);
                    // The inspector goes in at index 0 and is docked to the right of the chart
                    // area.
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
            // The chart redraws at once, but Changed is raised only once _built is set.
            if (_built) RaiseChanged();
        }

        private ContextMenu BuildChartContextMenu()
        {
            var m = new ContextMenu();
            CardMenu.AddCardActions(m, this);
            m.Items.Add(new Separator());
            // Card actions come first, then a separator, then the notes entries.
            _notes.AttachTo(m);
            return m;
        }

        /// <summary>
        /// For example, -0.2 becomes 0.0 and 1.4 becomes 1.0.
        /// </summary>
        private static double Clamp01(double v) => Math.Clamp(v, 0.0, 1.0);

        private void RefreshInspectorStyle() { if (_inspectorVisible) _inspector?.Refresh(); }

        private string GetRowVar() { return _rowVar; }
        /// <summary>
        /// These setters only store their values. Unlike the display flags, they do not call
        /// Rebuild.
        /// </summary>
        private void SetRowVar(string v) { _rowVar = v; }
        private string GetColVar() { return _colVar; }
        private void SetColVar(string v) { _colVar = v; }
        private string GetFreq() { return _freq; }
        private void SetFreq(string v) { _freq = v; }
        private void SetInclMissing(bool on) { _inclMissing = on; }
        private void SetStandardise(bool on) { _standardise = on; Rebuild(); }
        private void SetCumulative(bool on) { _cumulative = on; Rebuild(); }
        private void SetKaiser(bool on) { _kaiser = on; Rebuild(); }
        private void SetBarMarks(bool on) { _barMarks = on; Rebuild(); }
        /// <summary>
        /// True only while the content host is showing the chart itself.
        /// </summary>
        private bool IsChartShown() { return (_contentHost.Content == _chart); }

        private void OnDisplayChanged()
        {
            // Refreshes the inspector style only while it is visible, and raises Changed only
            // after _built is set.
            if (_built) RaiseChanged();
            RefreshInspectorStyle();
        }
        // ZOOM: the captured figure's display list, re-rastered at a pinned size.
        private List<DrawOp> ZoomDisplayList(double w, double h)
        {
            // The label string is built exactly as in HitTest, so hover results match the drawn
            // figure.
            return Ds.ScreeDisplayList(w, h, _analysisId,
                $"Unknown[{Strings.Bridge.StatBridge.ParticipationDecoration()}{"}"}]", 0);
        }
        // HOVER-CARD: the plot hit-test.
        private List<TooltipRow> HitTest(double px, double py, double w, double h)
        {
            return Ds.ScreeHitTest(w, h, px, py, _analysisId,
                $"Unknown[{Strings.Bridge.StatBridge.ParticipationDecoration()}{"}"}]", 0);
        }
        // ZOOM: the captured figure's plot rect - what the Zoom panel pans and
        // zooms flat.
        private string ZoomGeometry(double w, double h)
        {
            return Ds.ScreeZoomGeometry(_analysisId, w, h);
        }
        private void CloseInspector() { SetInspectorVisible(false); }
    }
}
