using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Native;
using Native = StratumWin.Native;

namespace StratumWin.Panels
{
    /// <summary>
    /// Two-way ANOVA — responses, factors and optional covariates,
    /// options (interaction, minGroup, robust + SS type, cell means).
    /// </summary>
    public sealed partial class Anova2Panel : AnalysisPanel
    {
        private readonly ReportView _report;
        private readonly string _analysisId;
        private readonly List<(string name, int col)> _numeric;
        private readonly List<(string name, int col)> _discrete;
        private readonly HashSet<string> _responses;
        private readonly List<string> _factors;
        private bool _interaction = false;
        private bool _robust = false;
        private int  _minGroupSize = 5;
        private string _ssType;                                    // engine choice raw value
        private FrameworkElement _ssTypePicker;                    // toggled by SyncRobustVisibility
        private FrameworkElement _cellMeansDivider;                // (same toggle)
        private FrameworkElement _cellMeansToggle;                 // (toggled the same way)
        private readonly HashSet<string> _covariates;
        private string _lsMeansAdjustment;                         // engine choice raw value
        private FrameworkElement _comparisonsPicker;
        private ReportTable _currentReport;
        private string _currentBanner;
        /// <summary>srcRow → list of AnovaRowKeys (cat, response, factorA, factorB). Used to pick the per-response drill-down sub-group.</summary>
        private List<List<string>> _rowKeys;
        private bool _showCellMeans = false;

        // Multi-response section state.
        private List<(string Title, ReportTable Table)> _currentSections;
        private readonly List<ReportView> _sectionViews = new();
        private readonly List<TextBlock>  _sectionHeaders = new();
        private readonly TextBlock _omnibusHeader;
        private readonly StackPanel    _stack;
        private readonly ScrollViewer  _scroll;
        public event Action<int, string, int, string> BoxWhiskerDrillRequested;

        public override string AnalysisId => _analysisId;

        private ContextMenu BuildRowMenu(int srcRow)
        {
            // Drill-down needs all four keys (category, response, factor A, factor B); a missing
            // or out-of-range row gives no menu, so the row gets no context menu.
            if (_rowKeys == null || srcRow < 0 || srcRow >= _rowKeys.Count) return null;
            var keys = _rowKeys[srcRow];
            if (keys.Count < 4) return null;
            string cat = keys[0];
            // PickIndex resolves a key to a source column index; a negative result means the key
            // matched no column, and the row is skipped.
            int responseIdx = PickIndex(keys[1]);
            int factorA = PickIndex(keys[2]);
            int factorB = PickIndex(keys[3]);
            if (responseIdx < 0) return null;

            List<int> groups;
            // The row category decides which factor columns become drill groups: one factor for a
            // main effect, both for the interaction; any other category (such as a covariate or
            // residual row) gets no menu.
            switch (cat)
            {
                case "factorA": groups = new List<int> { factorA }; break;
                case "factorB": groups = new List<int> { factorB }; break;
                case "interaction": groups = new List<int> { factorA, factorB }; break;
                default: return null;
            }
            // Both factors are checked because an interaction row must resolve both, and a single
            // unresolved factor would send a negative index downstream.
            if (groups.Any(g => g < 0)) return null;
            // Example: factor A at column 3 and factor B at column 7 give "3,7" for an interaction
            // row.
            string groupsCsv = string.Join(",", groups);

            var menu = new ContextMenu();
            var item = new MenuItem { Header = Loc.T("Drill Down to Box-Whisker") };
            // The trailing -1 and empty string are passed as fixed values for the two optional
            // drill arguments.
            item.Click += (_, _) => BoxWhiskerDrillRequested?.Invoke(responseIdx, groupsCsv, -1, "");
            menu.Items.Add(item);
            return menu;
        }

        public Anova2Panel(Dataset ds, string analysisId) : base(ds)
        {
            _analysisId = analysisId;
            _report = new ReportView { Embedded = true };
            _numeric = ds.NumericColumns();
            _discrete = ds.DiscreteColumns();
            var d = (analysisId.Length > 0 ? ds.Anova2Config(analysisId) : null) ?? ds.Anova2Defaults();
            _responses = new HashSet<string>(d.Responses);
            _factors = new List<string>(d.Factors);
            _interaction = d.Interaction;
            _robust = d.Robust;
            _minGroupSize = d.MinGroupSize;
            _ssType = d.SsType;
            _showCellMeans = d.ShowCellMeans;
            _covariates = new HashSet<string>(d.Covariates);
            _lsMeansAdjustment = d.LsMeansAdjustment;
            _omnibusHeader = new TextBlock { FontWeight = FontWeights.SemiBold, Foreground = System.Windows.Media.Brushes.Black, Margin = new Thickness(0, 0, 0, 6) };
            _stack = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left };
            _scroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

            var numeric = _numeric.ConvertAll(c => c.name);
            var discrete = _discrete.ConvertAll(c => c.name);
            Hints.WithHint(Bar.AddColumnPicker("Responses", numeric, _responses, Rebuild, excluded: () => _covariates).Button, "anova2.responses");
            var factorSel = new HashSet<string>(_factors);
            Hints.WithHint(Bar.AddColumnPicker("Factors", discrete, factorSel, () =>
            {
                // Factors keep the order they were picked in; new picks follow in column order.
                _factors.RemoveAll(f => !factorSel.Contains(f));
                _factors.AddRange(discrete.Where(n => factorSel.Contains(n) && !_factors.Contains(n)));
                Rebuild();
            }, true, 2).Button, "anova2.factors");
            // The pick is committed through the Pro lock first, as AnovaPanel's; a reverted pick does not refit.
            CovariatesProLock covariatesLock = null;
            var covariates = Bar.AddColumnPicker("Covariates", numeric, _covariates,
                () => { if (covariatesLock.Commit()) { SyncRobustVisibility(); Rebuild(); } }, excluded: CovariatesExcluded);
            covariatesLock = new CovariatesProLock(covariates.Button, _covariates);
            Hints.WithHint(covariates.Button, "anova2.covariates");
            Bar.AddDivider();
            Hints.WithHint(Bar.AddStepper("Min Group Size", _minGroupSize, 1, 1000, OnMinGroupSizeChanged), "anova2.minGroupSize");
            Hints.WithHint(Bar.AddToggle("Interaction", _interaction, OnInteractionChanged), "anova2.interaction");
            Hints.WithHint(Bar.AddToggle("Robust", _robust, OnRobustChanged), "anova2.robust");
            var ssTypes = EngineConstants.PickerChoices("sumOfSquaresType");
            _ssTypePicker = Hints.WithHint(Bar.AddMenuPicker("Sum of Squares", ssTypes.Select(c => c.Label).ToList(),
                Math.Max(0, ssTypes.ToList().FindIndex(IsCurrentSsType)), i => { _ssType = ssTypes[i].Raw; Rebuild(); }), "anova2.ssType");
            var adjustments = LsMeansAdjustments;
            _comparisonsPicker = Hints.WithHint(Bar.AddMenuPicker("Adjusted Comparisons", adjustments.Select(c => c.Label).ToList(),
                Math.Max(0, adjustments.ToList().FindIndex(IsCurrentLsMeansAdjustment)),
                i => { _lsMeansAdjustment = adjustments[i].Raw; Rebuild(); }), "anova2.comparisons");
            _cellMeansDivider = Bar.AddDivider();
            _cellMeansToggle = Hints.WithHint(Bar.AddToggle("Cell Means", _showCellMeans, OnShowCellMeansChanged), "anova2.cellMeans");
            SyncRobustVisibility();

            _report.RowContextMenu = BuildRowMenu;
            ApplyHeadingFontSize();
            _stack.Children.Add(_omnibusHeader);
            _stack.Children.Add(_report);
            _scroll.Content = _stack;
            AddColumnVisibility(_report, Rebuild);
            Host.Content = _scroll;
            ScheduleInitialRebuild(Rebuild);
        }

        /// <summary>Stores the settings, then lays out the sections: the omnibus table under its
        /// header with the drill menu, the rest as titled sections below it.</summary>
        private void Rebuild()
        {
            RebuildRaise();
            if (_analysisId.Length > 0)
                Ds.SetAnova2Config(_analysisId, ResponsesCsv(), FactorsCsv(), _interaction, _minGroupSize, _robust, _ssType,
                    _showCellMeans, CovariatesCsv(), _lsMeansAdjustment);
            var rep = Ds.Anova2Sections(ResponsesCsv(), FactorsCsv(), _interaction, _minGroupSize, _robust, _ssType,
                _showCellMeans, CovariatesCsv(), _lsMeansAdjustment, _report.HiddenColumnKeys);
            foreach (var h in _sectionHeaders) _stack.Children.Remove(h);
            foreach (var v in _sectionViews) _stack.Children.Remove(v);
            _sectionHeaders.Clear();
            _sectionViews.Clear();
            if (rep == null || rep.Sections.Count == 0)
            {
                _currentReport = null;
                _currentBanner = null;
                _currentSections = null;
                _rowKeys = null;
                Host.Content = Placeholder(Loc.T("Select at least one numeric response and two factors with at least two levels each."));
                return;
            }
            ApplyCardNotes(rep.Sections);
            _rowKeys = rep.RowKeys;
            _currentSections = rep.Sections.Select(x => (x.Label, x.Table)).ToList();
            _currentReport = rep.Sections[0].Table;
            _currentBanner = rep.Banner;
            LayOutSections(_stack, _omnibusHeader, _report, rep.Sections, rep.Banner, Rebuild,
                (header, view) => { _sectionHeaders.Add(header); _sectionViews.Add(view); });
            Host.Content = _scroll;
        }

        // ── AnalysisPanel hooks ─────────────────────────────────────
        protected override void ReloadContent() => Rebuild();
        /// <summary>Comma-separated source indices of the selected response columns. Values are the ORIGINAL column indices from Dataset.Columns.</summary>
        private string ResponsesCsv() => PickCsv(_numeric, _responses);

        protected override void ReadTableSwitches()
        {
            // A panel without an analysis id has no stored config to read, so the current switch
            // values stay as they are.
            if (string.IsNullOrEmpty(_analysisId))
                return;
            var d = Ds.Anova2Config(_analysisId);
            if (d is null)
                return;

            _showCellMeans        = d.ShowCellMeans;

            // The checkbox is updated only if it has been built, so this can run before the
            // control bar exists.
            if (_cellMeansToggle is CheckBox cm) cm.IsChecked        = _showCellMeans;
        }
        /// <summary>Comma-separated source indices of the currently-selected factor columns.</summary>
        private string FactorsCsv()    => PickCsvOrdered(_factors);
        /// <summary>Comma-separated source indices of covariate columns. Empty = the classical ANOVA branch.</summary>
        private string CovariatesCsv() => PickCsv(_numeric, _covariates);
        /// <summary>
        /// Choices come from the engine, so the raw values compared in IsCurrentLsMeansAdjustment
        /// match what the engine accepts.
        /// </summary>
        static IReadOnlyList<LocalizedChoice> LsMeansAdjustments =>
            EngineConstants.PickerChoices("lsMeansAdjustment");
        /// <summary>True when covariates are selected and robust is off.</summary>
        private bool IsAdjusted => _covariates.Count > 0 && !_robust;
        /// <summary>Set of source columns the user has already used elsewhere (responses + factors).</summary>
        private ISet<string> CovariatesExcluded() => new HashSet<string>(_responses.Concat(_factors));

        // ── Robust gating for SS type + cell-means toggles ──────────
        private void SyncRobustVisibility()
        {
            // SS type and cell means apply only to the classical branch, so all three controls
            // hide together when robust is on.
            var v = _robust ? Visibility.Collapsed : Visibility.Visible;
            if (_ssTypePicker      != null) _ssTypePicker.Visibility      = v;
            if (_cellMeansDivider  != null) _cellMeansDivider.Visibility  = v;
            if (_cellMeansToggle   != null) _cellMeansToggle.Visibility   = v;
            // Adjusted-means pane is meaningful only outside robust branch.
            if (_comparisonsPicker != null) _comparisonsPicker.Visibility = IsAdjusted ? Visibility.Visible : Visibility.Collapsed;
        }
        public string ExportText(int fmt)
        {
            // The argument order matches the engine export call, and every current option is
            // passed so the export reflects the live settings.
            return Ds.ExportAnova2Text(ResponsesCsv(), FactorsCsv(), _interaction, _minGroupSize, _robust, _ssType, _showCellMeans, CovariatesCsv(), _lsMeansAdjustment, fmt, AnalysisId);
        }

        private void ApplyHeadingFontSize()
        {
            var sz = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize);
            // Only the omnibus header is resized here; per-response section headers are not
            // touched by this method.
            _omnibusHeader .FontSize = sz;
        }

        // ── Option handlers ────────────────────────────────────────
        private void OnMinGroupSizeChanged(int v)   { _minGroupSize  = v;  Rebuild(); }
        private void OnInteractionChanged(bool on)  { _interaction   = on; Rebuild(); }
        /// <summary>
        /// Visibility is synced before the rebuild so the controls match the new robust state
        /// before the report reloads.
        /// </summary>
        private void OnRobustChanged(bool on)       { _robust        = on; SyncRobustVisibility(); Rebuild(); }
        /// <summary>
        /// Comparison is by raw engine value, so a localized label change does not affect
        /// selection.
        /// </summary>
        private bool IsCurrentSsType(LocalizedChoice c) => c.Raw == _ssType;
        private void OnShowCellMeansChanged(bool on) { _showCellMeans = on; Rebuild(); }
        private bool IsCurrentLsMeansAdjustment(LocalizedChoice c) => c.Raw == _lsMeansAdjustment;

        /// <summary>
        /// This can be null until a multi-response rebuild sets it.
        /// </summary>
        public override IReadOnlyList<(string, ReportTable)> CurrentReportSections => _currentSections;

        public override ReportTable CurrentReport => _currentReport;
        public override string CurrentReportSubtitle => _currentBanner;

    }
}
