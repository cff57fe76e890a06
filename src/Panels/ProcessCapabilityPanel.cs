/*
 * Keeps a process-capability analysis's settings in fields and turns them into a rendered report.
 * The constructor loads the dataset's saved config, clamping out-of-range values, then builds the
 * Control Bar and calls Rebuild. Each picker, chip row and setter writes its field and calls
 * Rebuild. Rebuild writes the full state back through SetProcessCapability, refreshes the chip
 * summaries and reads the report from the dataset. It then shows either a placeholder message or
 * the histogram with its section tables. Export, zoom and inspector calls all go to the dataset by
 * the analysis id.
 */
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace StratumWin.Panels
{
    /// <summary>The Process Capability workbench: every Control Bar selection
    /// pushes the configuration and re-renders the report.</summary>
    public sealed partial class ProcessCapabilityPanel : AnalysisPanel
    {
        /// <summary>
        /// An empty id makes Rebuild skip persisting and refreshing summaries, and makes
        /// BuildControlBar skip the summary fetch.
        /// </summary>
        private readonly string _analysisId;

        /// <summary>
        /// A column index of -1 means no column is picked. The constructor raises the subgroup size
        /// to at least 1.
        /// </summary>
        private int _valueCol = -1, _subgroupCol = -1, _orderCol = -1, _subgroupSize = 1;
        /// <summary>
        /// Index into the "capabilityDispersion" picker labels.
        /// </summary>
        private int _dispersionMode;
        private bool _unbiasWithin = true, _unbiasOverall;
        private bool _showIntervals = true, _showSigmaShift;
        private double _confidencePercent = 95;
        /// <summary>
        /// Index into the "capabilityDistribution" picker. The constructor clamps it to 0..4.
        /// </summary>
        private int _distribution;
        private bool _hasLSL, _hasUSL, _hasTarget;
        private double _lsl, _usl, _target;
        /// <summary>
        /// Starts at the "Freedman-Diaconis" index of the "histBinRule" picker. The constructor
        /// replaces it with the clamped saved rule.
        /// </summary>
        private int _binRule = EngineConstants.PickerIndex("histBinRule", "Freedman-Diaconis");
        private int _binCount = 20;
        private double _binWidth = 1.0;

        /// <summary>
        /// Name and index pairs taken from the dataset when the panel is constructed. They are not
        /// refreshed later.
        /// </summary>
        private readonly List<(string, int)> _numeric;
        private readonly List<(string, int)> _subgroup;
        /// <summary>
        /// Becomes true only at the end of the constructor, so inspector edits raise Changed only
        /// after the first render.
        /// </summary>
        private bool _built;
        /// <summary>
        /// Kept so UpdateControlVisibility can disable the Order picker when the distribution
        /// leaves within-σ controls unread.
        /// </summary>
        private FrameworkElement _orderPicker;
        /// <summary>
        /// Horizontal scrolling is off, so the report column is laid out to the viewer's width.
        /// </summary>
        private readonly ScrollViewer _scroll = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(16)
        };
        // Report texts for WYSIWYG export — set by `Rebuild` from the same
        // ProcessCapabilityReport the screen renders (section labels
        // round-tripped through the localiser).
        private ReportTable _currentReport;
        /// <summary>
        /// Ordered heading and table pairs shown on screen and exposed for export. It is null while
        /// the report is empty.
        /// </summary>
        private List<(string Heading, ReportTable Table)> _currentSections;
        private string _currentBanner;
        // One ReportView per stats card in the column.
        private readonly List<ReportView> _sectionViews = new List<ReportView>();

        // Histogram display.
        private DisplayListChartView _histChart;
        /// <summary>
        /// Series rows handed to the inspector. They are recomputed whenever the inspector is
        /// configured after a render.
        /// </summary>
        private List<InspectorSeriesRow> _seriesKeysForInspector = new List<InspectorSeriesRow>();

        // Whether Within Unbiasing is unread for the current dispersion,
        // subgrouping and distribution.
        private bool WithinUnbiasInert => ProcessCapabilityRules.WithinUnbiasingInert(_dispersionMode, _subgroupCol >= 0,
            _subgroupSize, _distribution);
        // Whether the distribution leaves the within-σ controls unread; they
        // grey out then.
        private bool WithinControlsInert => ProcessCapabilityRules.WithinControlsInert(_distribution);
        /// <summary>
        /// These handles are null until BuildControlBar assigns them, so every use goes through ?.
        /// calls.
        /// </summary>
        private StratumWin.Controls.StratumControlBar.LiveChipHandle _sigmaChip, _specChip, _statsChip;
        /// <summary>
        /// Starts with no summaries and is replaced from the dataset whenever the id is non-empty.
        /// </summary>
        private ControlBarSummaries _summaries = new ControlBarSummaries(null);

        /// <summary>
        /// These three export properties return what Rebuild last stored, and are null when there
        /// is no report.
        /// </summary>
        public override ReportTable CurrentReport => _currentReport;
        public override IReadOnlyList<(string, ReportTable)> CurrentReportSections =>
            _currentSections;
        public override string CurrentReportSubtitle => _currentBanner;

        public override string AnalysisId => _analysisId;

        public ProcessCapabilityPanel(Dataset ds, string analysisId) : base(ds)
        {
            _analysisId = analysisId;
            _numeric = ds.NumericColumns();
            _subgroup = ds.SubgroupColumns();
            // A missing saved config falls back to a default-constructed one.
            var cfg = ds.GetProcessCapability(analysisId) ?? new ProcessCapabilityConfig();
            _valueCol = cfg.ValueCol;
            _subgroupCol = cfg.SubgroupCol;
            _orderCol = cfg.OrderCol;
            // A saved size of 0 or less becomes 1.
            _subgroupSize = Math.Max(1, cfg.SubgroupSize);
            _dispersionMode = cfg.DispersionMode;
            _unbiasWithin = cfg.UnbiasWithin;
            _unbiasOverall = cfg.UnbiasOverall;
            _showIntervals = cfg.ShowIntervals;
            _confidencePercent = cfg.ConfidencePercent;
            _showSigmaShift = cfg.ShowSigmaShift;
            _distribution = Math.Clamp(cfg.Distribution, 0, 4);
            _hasLSL = cfg.HasLSL;
            _hasUSL = cfg.HasUSL;
            _hasTarget = cfg.HasTarget;
            _lsl = cfg.LSL;
            _usl = cfg.USL;
            _target = cfg.Target;
            // Keeps the rule a valid picker index. For example, a saved 7 with 4 choices becomes
            // 3.
            _binRule = Math.Clamp(cfg.BinRule, 0, EngineConstants.PickerChoices("histBinRule").Count - 1);
            // A non-positive saved count falls back to 20.
            _binCount = cfg.BinCount > 0 ? cfg.BinCount : 20;
            _binWidth = EngineConstants.HistogramResolvedBinWidth(cfg.BinWidth);

            // The bar and its chips must exist before Rebuild refreshes their summaries.
            BuildControlBar();
            // The screen is one full-width column holding the chart, then the
            // stacked tables.
            _chartArea.Children.Add(_scroll);
            _scroll.WithPlotHints(Hints.PlotHintSet(
                "processCapability.interpret", false, false, "universal.zoom", false, false));
            Host.Content = _chartArea;
            // The first Rebuild writes the clamped config back to the dataset and renders it.
            Rebuild();
            _built = true;
        }

        // Reload path.
        protected override void ReloadContent() => Rebuild();

        // ---- Control Bar pickers ---------------------------------------------

        private FrameworkElement AddColumnRole(string label, List<(string Name, int Index)> pool,
            Func<int> get, Action<int> set, bool required = false)
        {
            // The picker and the callback share this set: the picker writes the chosen name into
            // it and the callback reads it back.
            var selection = new HashSet<string>();
            // The current index is turned back into a name. A null or empty name leaves the picker
            // with nothing selected.
            var saved = SavedName(get());
            if (saved != null && saved.Length > 0) selection.Add(saved);
            return Bar.AddColumnPicker(label,
                pool.ConvertAll(p => p.Name), selection, () =>
                {
                    // Null when the selection was cleared. PickIndex maps the name back to an
                    // index for the setter.
                    var pick = selection.FirstOrDefault();
                    set(PickIndex(pick));
                    Rebuild();
                    // The σ chip is rebuilt because its rows depend on the columns. For example,
                    // the size stepper appears only without a subgroup column.
                    _sigmaChip?.Rebuild.Invoke();   // sigma chip subtitle
                },
                allowNone: !required, maxSelections: 1, requireSelection: required).Button;
        }


        // The σ chip's rows: Subgroup size, Dispersion method, then the two c₄
        // targets — "Apply the c₄ constant to" is chip vocabulary, since a
        // tooltip maps to no control state.
        private void BuildSigmaRows(StackPanel list)
        {
            // All σ rows except the c₄ targets are greyed when the distribution leaves within-σ
            // controls unread.
            bool ciActive = !WithinControlsInert;
            // With a subgroup column, the size comes from the data, so the stepper, limited to 1
            // through 25, is shown only without one.
            if (_subgroupCol < 0)   // no subgroup column: the size is set here
            {
                var sizeRow = StratumControlBar.ChipStepper("Subgroup Size", _subgroupSize, 1, 25, 1,
                    v => { _subgroupSize = v; Rebuild(); _sigmaChip?.Rebuild.Invoke(); });
                sizeRow.IsEnabled = ciActive;
                sizeRow.Opacity = ciActive ? 1.0 : 0.4;
                list.Children.Add(sizeRow);
            }
            var dispRow = StratumControlBar.ChipPicker("Dispersion",
                EngineConstants.PickerLabels("capabilityDispersion"), _dispersionMode,
                i => { _dispersionMode = i; Rebuild(); _sigmaChip?.Rebuild.Invoke(); });
            dispRow.IsEnabled = ciActive;
            dispRow.Opacity = ciActive ? 1.0 : 0.4;
            list.Children.Add(dispRow);
            list.Children.Add(StratumControlBar.ChipCaption("Apply the c₄ constant to"));
            var within = StratumControlBar.ChipCheck("Within σ", _unbiasWithin, on =>
            {
                _unbiasWithin = on; Rebuild();;
            });
            // This check is disabled when within unbiasing is unread for the current dispersion,
            // subgrouping, size and distribution.
            within.IsEnabled = !WithinUnbiasInert;
            list.Children.Add(within);
            list.Children.Add(StratumControlBar.ChipCheck("Overall σ", _unbiasOverall, on =>
            {
                _unbiasOverall = on; Rebuild();;
            }));
        }
        // The spec chips own the limit fields: checkbox + numeric, in the
        // order LSL, Target, USL. Every edit rebuilds.
        private void BuildSpecRows(StackPanel list)
        {
            // Each field has two handlers: one toggles whether the limit is used and one sets its
            // value. Both rebuild.
            list.Children.Add(StratumControlBar.ChipToggledDoubleField("LSL", _hasLSL, _lsl,
                on => { _hasLSL = on; Rebuild(); }, v => { _lsl = v; Rebuild(); }));
            list.Children.Add(StratumControlBar.ChipToggledDoubleField("Target", _hasTarget, _target,
                on => { _hasTarget = on; Rebuild(); }, v => { _target = v; Rebuild(); }));
            list.Children.Add(StratumControlBar.ChipToggledDoubleField("USL", _hasUSL, _usl,
                on => { _hasUSL = on; Rebuild(); }, v => { _usl = v; Rebuild(); }));
        }

        // The selective-stats chips — Confidence Intervals/Percent, 1.5σ.
        // Greyed while the within controls are inert.
        private void BuildStatisticsRows(StackPanel list)
        {
            bool ciActive = !WithinControlsInert;
            var ci = StratumControlBar.ChipCheck("Confidence Intervals", _showIntervals, on =>
            {
                // The stats chip is rebuilt so the confidence level field follows the new toggle
                // state.
                _showIntervals = on; Rebuild(); _statsChip?.Rebuild.Invoke();;
            });
            ci.IsEnabled = ciActive;
            list.Children.Add(ci);
            list.Children.Add(StratumControlBar.ChipConfidenceLevelField(_confidencePercent,
                v => { _confidencePercent = v; Rebuild(); }, _showIntervals && ciActive));
            var shift = StratumControlBar.ChipCheck("1.5σ Shift", _showSigmaShift, on =>
            {
                _showSigmaShift = on; Rebuild();;
            });
            // The 1.5σ shift check greys out together with the confidence intervals check.
            shift.IsEnabled = ciActive;
            list.Children.Add(shift);
        }

        private void UpdateControlVisibility()
        {
            if (_orderPicker != null) _orderPicker.IsEnabled = !WithinControlsInert;
        }

        /// <summary>Push state to the dataset's ProcessCapability cell and
        /// re-render the report.</summary>
        private void Rebuild()
        {
            // Runs first, so the Order picker's state matches the current distribution even when
            // nothing is persisted.
            UpdateControlVisibility();
            if (_analysisId.Length > 0)
            {
                // Every setting is written on every call, whichever one changed.
                Ds.SetProcessCapability(_analysisId, _valueCol, _subgroupCol, _orderCol, _subgroupSize,
                    _dispersionMode, _unbiasWithin, _unbiasOverall,
                    _distribution,
                    _hasLSL, _hasUSL, _hasTarget, _lsl, _usl, _target,
                    _binRule, _binCount, _binWidth,
                    _showIntervals, _confidencePercent, _showSigmaShift);
                // Summaries are read back after the write, so the chip subtitles describe the
                // state just stored.
                _summaries = Ds.GetControlBarSummaries(_analysisId);
                _sigmaChip?.RefreshSummary.Invoke();
                _specChip?.RefreshSummary.Invoke();
                _statsChip?.RefreshSummary.Invoke();
            }
            RebuildRaise();
            // The report is always fetched from the dataset, after the new state has been written.
            var r = Ds.ProcessCapability(_analysisId);
            // A null report or empty indices table clears the export fields and the chart, then
            // shows the reason from EmptyMessage.
            if (r == null || r.Indices.CellTexts.Count == 0)
            {
                _currentReport = null;
                _currentSections = null;
                _currentBanner = null;
                _histChart = null;
                var pm = Placeholder(EmptyMessage());
                _scroll.Content = pm;
                return;
            }
            _currentReport = r.Indices;
            // Indices come first and performance second. The fit section is added only when the
            // report has one.
            _currentSections = new List<(string, ReportTable)>
            {
                (Loc.T("Capability Indices"), r.Indices),
                (Loc.T("Nonconforming (PPM)"), r.Performance)
            };
            if (r.Fit != null)
                _currentSections.Add((Loc.T("Distribution Fit"), r.Fit));
            _currentBanner = r.Subtitle;
            RenderReport(r);
        }

        /// <summary>The column roles, the distribution, the σ, spec-limit and statistics chips,
        /// and the histogram's bin controls.</summary>
        private void BuildControlBar()
        {
            // Clearing first keeps a second call from adding duplicate controls.
            Bar.Clear();
            // The chips read their summaries as soon as they are made.
            if (_analysisId.Length > 0) _summaries = Ds.GetControlBarSummaries(_analysisId);
            // Measurement is the only required role. Subgroup and Order may be left empty.
            Hints.WithHint(AddColumnRole("Measurement", _numeric, GetValueCol, SetValueCol, true), "processCapability.value");
            Hints.WithHint(AddColumnRole("Subgroup", _subgroup, GetSubgroupCol, SetSubgroupCol), "processCapability.subgroup");
            _orderPicker = Hints.WithHint(AddColumnRole("Order", _numeric, GetOrderCol, SetOrderCol), "processCapability.order");
            Hints.WithHint(Bar.AddMenuPicker("Distribution", EngineConstants.PickerLabels("capabilityDistribution"),
                _distribution, SetDistribution), "processCapability.distribution");
            Bar.AddDivider();
            // Each live chip takes a title, a function for its summary subtitle and a function
            // that fills its rows.
            _sigmaChip = Bar.AddLiveOptionsChip("σ", SigmaSummary, BuildSigmaRows);
            Hints.WithHint(_sigmaChip.Button, "processCapability.sigma");
            _specChip = Bar.AddLiveOptionsChip("Spec Limits", SpecLimitsSummary, BuildSpecRows);
            Hints.WithHint(_specChip.Button, "processCapability.specLimits");
            _statsChip = Bar.AddLiveOptionsChip("Statistics", StatisticsSummary, BuildStatisticsRows);
            Hints.WithHint(_statsChip.Button, "processCapability.statistics");
            Bar.AddDivider();
            // Count and width changes rebuild only under the matching user-set rule (see
            // SetBinCount and SetBinWidth).
            Bar.AddBinControls(_binRule, _binCount, _binWidth, SetBinRule, SetBinCount, SetBinWidth);
        }

        /// <summary>The report column: the subtitle, the histogram with its fit, then one titled
        /// table per section.</summary>
        private void RenderReport(ProcessCapabilityReport r)
        {
            var column = new StackPanel { Orientation = Orientation.Vertical };
            if (!string.IsNullOrEmpty(r.DisplaySubtitle))
                column.Children.Add(new TextBlock
                {
                    Text = r.DisplaySubtitle, TextWrapping = TextWrapping.Wrap,
                    FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize), FontWeight = FontWeights.SemiBold,
                    Foreground = System.Windows.Media.Brushes.Black, Margin = new Thickness(0, 0, 0, 10),
                });
            // The chart draws from ZoomDisplayList, so on-screen and zoomed figures come from the
            // same display list call.
            _histChart = new DisplayListChartView
            {
                Height = 320, MaxWidth = StratumWin.Theme.StratumTheme.HistogramMaxContentWidth,
                HorizontalAlignment = HorizontalAlignment.Left,
                Builder = ZoomDisplayList,
                EnableMarquee = true,
            };
            _histChart.EnableRowMarking(Ds, _analysisId, Ds.ProcessCapabilityRowMarker(_analysisId));
            _histChart.EnableZoom(Ds, _analysisId, ZoomGeometry, _histChart.InvalidateVisual);
            column.Children.Add(_histChart);
            // The views are cleared before the loop, so only this render's tables remain listed.
            _sectionViews.Clear();
            for (int i = 0; i < _currentSections.Count; i++)
            {
                var (label, table) = _currentSections[i];
                // Empty sections (no nonconforming rows, no fit) are left out of the screen.
                if (i > 0 && table.CellTexts.Count == 0) continue;
                column.Children.Add(new TextBlock
                {
                    Text = label, FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize),
                    FontWeight = FontWeights.SemiBold, Foreground = System.Windows.Media.Brushes.Black,
                    Margin = new Thickness(0, 18, 0, 6),
                });
                var view = new ReportView { Embedded = true, SectionLabel = label };
                // Hidden-state changes in a table call Rebuild, re-rendering the whole column.
                SeedReportHidden(view, Rebuild);
                view.Load(table);
                _sectionViews.Add(view);
                column.Children.Add(view);
            }
            PutReportHeading(column);
            _scroll.Content = column;
            // Inspector rows are refreshed only while it is visible. ToggleInspector computes them
            // when it is opened.
            if (_inspectorVisible) { ComputeInspectorConfig(); ConfigureInspector(); }
            ContentSettled();
        }

        private void ConfigureInspector()
        {
            // Does nothing until ToggleInspector has created the inspector.
            if (_inspector == null) return;
            _inspector.Configure(new List<(string, string)>(), 1, _seriesKeysForInspector, ProcessCapabilityAnnotationKinds,
                Ds.LegendTabShows(_analysisId), Ds.AnalysisAutoTitle(_analysisId), Ds.AxisKinds(_analysisId));
        }

        // ---- Export ----------------------------------------------------------

        /// <summary>The whole report as text in the given format.</summary>
        public string ExportText(int fmt) =>
            Ds.ExportProcessCapabilityText(_analysisId, fmt);
        /// <summary>The rendered histogram as backend-neutral draw ops.</summary>
        public List<DrawOp> ExportHistogram(double width, double height) =>
            Ds.ProcessCapabilityDisplayList(_analysisId, 0, width, height);

        private string EmptyMessage()
        {
            // The checks run in order: no numeric columns, then no limit enabled, then limits that
            // do not agree.
            if (_numeric.Count == 0)
                return Loc.T("Process capability needs a numeric measurement column. This dataset has none.");
            if (!_hasLSL && !_hasUSL)
                return Loc.T("Enter a lower and/or upper specification limit to judge capability.");
            switch (ProcessCapabilityRules.SpecCoherence(_hasLSL, _lsl, _hasTarget, _target, _hasUSL, _usl))
            {
                case ProcessCapabilityRules.SpecValidity.ReversedLimits:
                    return Loc.T("The upper specification limit must be above the lower.");
                case ProcessCapabilityRules.SpecValidity.TargetOutsideLimits:
                    return Loc.T("The target must lie between the specification limits.");
                // This also covers limits that agree but still produce no report, such as no
                // measurement column being picked.
                default:
                    return Loc.T("Select a measurement column and at least one specification limit.");
            }
        }

        // ---- Inspector -----------------------------------------------------

        private void ComputeInspectorConfig() =>
            _seriesKeysForInspector = AnalysisPanel.SeriesRows(Ds.SeriesTabRows(_analysisId));

        public override bool InspectorVisible => _inspectorVisible;
        public override void SetInspectorVisible(bool on) => ToggleInspector(on);
        /// <summary>
        /// Calls with an unchanged state do nothing. The inspector is created once, docked right at
        /// index 0, and is afterwards only collapsed or shown.
        /// </summary>
        private void ToggleInspector(bool on)
        {
            if (_inspectorVisible == on) return;
            _inspectorVisible = on;
            if (on)
            {
                if (_inspector == null)
                {
                    _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                    _inspector.CloseRequested += CloseInspector;
                    _inspector.Changed += OnInspectorChanged;
                    DockPanel.SetDock(_inspector, Dock.Right);
                    _chartArea.Children.Insert(0, _inspector);
                }
                _inspector.Visibility = Visibility.Visible;
                ComputeInspectorConfig();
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
            _histChart?.InvalidateVisual();
            // The chart redraws at once, but Changed is raised only after construction has
            // finished.
            if (_built) RaiseChanged();
        }

        /// <summary>
        /// The only annotation kind the inspector offers for this chart.
        /// </summary>
        private static readonly List<string> ProcessCapabilityAnnotationKinds = new List<string> {
            "normalFit"
        };

        // Control Bar bindings.
        private int GetValueCol() { return _valueCol; }
        private void SetValueCol(int i) { _valueCol = i; }
        private int GetSubgroupCol() { return _subgroupCol; }
        private void SetSubgroupCol(int i) { _subgroupCol = i; }
        private int GetOrderCol() { return _orderCol; }
        private void SetOrderCol(int i) { _orderCol = i; }
        /// <summary>
        /// The distribution affects whether within-σ controls are read, so both the σ and
        /// Statistics chips rebuild.
        /// </summary>
        private void SetDistribution(int i) { _distribution = i; Rebuild(); _sigmaChip?.Rebuild.Invoke(); _statsChip?.Rebuild.Invoke(); }
        private string SigmaSummary() { return _summaries.Get("sigma"); }
        private string SpecLimitsSummary() { return _summaries.Get("specLimits"); }
        private string StatisticsSummary() { return _summaries.Get("statistics"); }
        private void SetBinRule(int i) { _binRule = i; Rebuild(); }
        /// <summary>
        /// The count is always stored but rebuilds only under the user-count rule. For example,
        /// with Freedman-Diaconis selected, a new count waits until that rule is chosen.
        /// </summary>
        private void SetBinCount(int v) { _binCount = v; if (_binRule == EngineConstants.HistBinRuleUserCount) Rebuild(); }
        /// <summary>
        /// The width is stored the same way and rebuilds only under the user-width rule.
        /// </summary>
        private void SetBinWidth(double v) { _binWidth = v; if (_binRule == EngineConstants.HistBinRuleUserWidth) Rebuild(); }
        /// <summary>
        /// These setters apply the same store, rebuild and chip refresh steps as the chip rows'
        /// inline handlers.
        /// </summary>
        private void SetSubgroupSize(int v) { _subgroupSize = v; Rebuild(); _sigmaChip?.Rebuild.Invoke(); }
        private void SetDispersionMode(int i) { _dispersionMode = i; Rebuild(); _sigmaChip?.Rebuild.Invoke(); }
        private void SetUnbiasWithin(bool on) { _unbiasWithin = on; Rebuild(); }
        private void SetUnbiasOverall(bool on) { _unbiasOverall = on; Rebuild(); }
        private void SetShowIntervals(bool on) { _showIntervals = on; Rebuild(); _statsChip?.Rebuild.Invoke(); }
        private void SetConfidencePercent(double v) { _confidencePercent = v; Rebuild(); }
        private void SetShowSigmaShift(bool on) { _showSigmaShift = on; Rebuild(); }
        // ZOOM: the display list re-rastered at a pinned size.
        private List<DrawOp> ZoomDisplayList(double w, double h) { return Ds.ProcessCapabilityDisplayList(_analysisId, 0, w, h); }
        // ZOOM: the captured figure's plot rect - what the Zoom panel's flat pan/zoom fills.
        private string ZoomGeometry(double w, double h) { return Ds.ProcessCapabilityZoomGeometry(_analysisId, w, h); }
        private void CloseInspector() { SetInspectorVisible(false); }
    }
}
