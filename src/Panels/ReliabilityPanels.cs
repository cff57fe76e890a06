/*
 * Three analysis panels that show output from the dataset's native bridge. The reliability panel
 * stacks a header and a report view inside a scroll viewer, with row menus that can reverse an
 * item's scoring or drill down to the plot. The plot panel paints display lists and hit-test rows
 * that the dataset computes for the current size, with a notes overlay and an inspector that is
 * created on first show. The repeated measures panel sends every settings change through Write,
 * which edits the config, persists it, reads it back and refreshes the chip summaries before
 * rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// Reliability panel: a main report table with a header and optional sections.
/// CurrentReport / CurrentReportSubtitle / CurrentReportSections feed the
/// panel's copy/export ContextMenu.
public sealed partial class ReliabilityPanel : AnalysisPanel
{
    /// <summary>
    /// Main table view, marked Embedded so it sits inside the panel's own scroll viewer under
    /// _mainHeader rather than scrolling by itself.
    /// </summary>
    private readonly StratumWin.Controls.ReportView _report;
    private StratumWin.Native.ReportTable? _currentReport;
    private string? _currentBanner;
    private System.Collections.Generic.List<(string Name, StratumWin.Native.ReportTable Table)>? _currentSections;
    private readonly System.Collections.Generic.List<StratumWin.Controls.ReportView> _sectionViews;
    private readonly System.Collections.Generic.List<System.Windows.Controls.TextBlock> _sectionHeaders;
    private readonly System.Windows.Controls.TextBlock _mainHeader;
    private readonly System.Windows.Controls.StackPanel _stack;
    private readonly System.Windows.Controls.ScrollViewer _scroll;
    private readonly string _analysisId;
    private readonly StratumWin.Panels.ReliabilityControls _controls;
    // Per-row/per-column facts that don't appear in any ReportTable structure.
    private StratumWin.Native.ReliabilityReport? _last;
    /// <summary>
    /// Invoked by the drill-down menu item; while null, clicking that item does nothing because of
    /// the null-conditional call.
    /// </summary>
    private System.Action? _drillDown;

    /// <summary>
    /// These overrides use the null-forgiving operator, so they return whatever the fields hold,
    /// including null before the fields are assigned.
    /// </summary>
    public override StratumWin.Native.ReportTable CurrentReport => _currentReport!;
    public override string CurrentReportSubtitle => _currentBanner!;
    public override IReadOnlyList<(string, StratumWin.Native.ReportTable)> CurrentReportSections => _currentSections!;
    public override string? AnalysisId => _analysisId;

    public ReliabilityPanel(Dataset ds, string analysisId) : base(ds)
    {
        _report = Hints.WithPlotHints(new StratumWin.Controls.ReportView(), Hints.PlotHintSet("reliability.interpret", false, false, "universal.zoom", false, false));
        _sectionViews = new();
        _sectionHeaders = new();
        _mainHeader = new();
        _stack = new() { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left };
        _scroll = new() { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        _analysisId = analysisId;
        // Rebuild is passed as the callback for control changes; the plot panel passes false for
        // the same final argument.
        _controls = new ReliabilityControls(Bar, ds, analysisId, Rebuild, true);
        _report.Embedded = true;
        // Right-clicking any main-table row gives a new menu holding only the drill-down item; the
        // row index is ignored here.
        _report.RowContextMenu = _ => DrillMenu(new ContextMenu());

        // Main and per-section titles all follow the global table-title size.
        _mainHeader.FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize);
        _mainHeader.FontWeight = FontWeights.SemiBold;
        _mainHeader.Foreground = Brushes.Black;
        _mainHeader.Margin = new Thickness(0, 0, 0, 6);
        _stack.Children.Add(_mainHeader);
        _stack.Children.Add(_report);
        _scroll.Content = _stack;
        // Column visibility toggles also call Rebuild, so hiding a column rebuilds the report.
        AddColumnVisibility(_report, Rebuild);
        Host.Content = _scroll;

        // Builds once synchronously so the panel has content at once, then hands Rebuild to
        // ScheduleInitialRebuild for a follow-up build.
        Rebuild();
        ScheduleInitialRebuild(Rebuild);
    }

    protected override void ReloadContent() => Rebuild();

    public string ExportText(int fmt) => Ds.ExportReliabilityText(_analysisId, fmt);

    /// <summary>
    /// Appends the drill-down item and returns the same menu, so callers can add their own items
    /// first and keep drill-down last.
    /// </summary>
    private System.Windows.Controls.ContextMenu DrillMenu(System.Windows.Controls.ContextMenu menu)
    {
        var plot = new System.Windows.Controls.MenuItem { Header = Loc.T("Drill Down to Reliability Plot") };
        plot.Click += (_, __) => _drillDown?.Invoke();
        menu.Items.Add(plot);
        return menu;
    }

    /// <summary>
    /// Adds a reverse toggle only for a valid row of the last report. Reversed can be shorter than
    /// Items, and a missing entry counts as not reversed: with 5 items and 3 flags, row 4 shows
    /// "Reverse This Item".
    /// </summary>
    private System.Windows.Controls.ContextMenu ItemMenu(int row)
    {
        var menu = new System.Windows.Controls.ContextMenu();
        if (_last is { } fx && row >= 0 && row < fx.Items.Count)
        {
            var name = fx.Items[row];
            bool changed = row < fx.Reversed.Count && fx.Reversed[row];
            var rv = new System.Windows.Controls.MenuItem { Header = Loc.T(changed ? "Restore Original Scoring" : "Reverse This Item") };
            // Captures the item name when the menu is built, so the toggle targets that item by
            // name, not by row position.
            rv.Click += (_, __) => _controls.ToggleReversed(name);
            menu.Items.Add(rv);
            menu.Items.Add(new System.Windows.Controls.Separator());
        }
        return DrillMenu(menu);
    }
    /// <summary>
    /// The section and column menus ignore their index and offer only drill-down.
    /// </summary>
    private System.Windows.Controls.ContextMenu SectionMenu(int _) => DrillMenu(new System.Windows.Controls.ContextMenu());
    private System.Windows.Controls.ContextMenu ColMenu(int _) => DrillMenu(new System.Windows.Controls.ContextMenu());
}

/// Reliability plot: a chart with a notes overlay and an optional inspector.
public sealed partial class ReliabilityPlotPanel : AnalysisPanel
{
    private readonly string _analysisId;
    /// <summary>
    /// Stays false during the constructor's first Rebuild, so note changes raised while building do
    /// not fire RaiseChanged.
    /// </summary>
    private bool _built;
    private readonly StratumWin.Panels.SingleChartNotes _notes;

    public override StratumWin.Charts.IChartImageSource Chart => _chart;
    public override string? AnalysisId => _analysisId;

    public ReliabilityPlotPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        // The controls object is not kept; only its Rebuild callback ties it to this panel.
        new ReliabilityControls(Bar, ds, analysisId, Rebuild, false);
        AddInteractionToggles(Rebuild, true);
        SetChartPlotHints("reliabilityPlot.interpret", true, true, "universal.zoom", false, false);

        // Rust-owned geometry/labels, C# only paints primitives.
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;
        // Notes count as visible only while the content host shows the chart. Their change
        // callback raises Changed once the panel is built and refreshes the inspector only while
        // it is shown.
        _notes = new SingleChartNotes(_chart, _noteOverlay, ds, analysisId,
            () => _contentHost.Content == _chart, CurrentPlot, () => { if (_built) RaiseChanged(); if (_inspectorVisible) _inspector?.Refresh(); }, null, null);
        var plotCtx = new ContextMenu();
        CardMenu.AddCardActions(plotCtx, this);
        plotCtx.Items.Add(new Separator());
        _notes.AttachTo(plotCtx);
        AttachChartContextMenu(plotCtx);
        // Zoom geometry comes from the dataset for the current size, and each zoom change only
        // repaints the chart.
        _chart.EnableZoom(ds, analysisId, Zoom, _chart.InvalidateVisual);

        Rebuild();
        _built = true;
    }

    private List<InspectorSeriesRow> _seriesKeysForInspector = new();

    protected override void ReloadContent() => Rebuild();
    public override bool InspectorVisible => _inspectorVisible;
    /// <summary>
    /// Returns early when the state is unchanged. The inspector is created once, docked right at
    /// index 0 of the chart area, and later only collapsed or shown again, so its handlers are
    /// attached a single time.
    /// </summary>
    public override void SetInspectorVisible(bool on)
    {
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            if (_inspector is null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += CloseInspector;
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += () => { };
                System.Windows.Controls.DockPanel.SetDock(_inspector, System.Windows.Controls.Dock.Right);
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = System.Windows.Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector is not null) _inspector.Visibility = System.Windows.Visibility.Collapsed;
        // Listeners are notified for both showing and hiding, after the visibility has been
        // applied.
        RaiseInspectorVisibility(on);
    }

    /// <summary>
    /// Display and Hover pass the same empty string and 0, so drawing and hit testing use matching
    /// inputs.
    /// </summary>
    private List<DrawOp> Display(double w, double h) => Ds.ReliabilityPlotDisplayList(w, h, _analysisId, "", 0);
    private List<TooltipRow> Hover(double px, double py, double w, double h) => Ds.ReliabilityPlotHitTest(w, h, px, py, _analysisId, "", 0);
    private string Zoom(double w, double h) => Ds.ReliabilityPlotZoomGeometry(_analysisId, w, h);

    private void CloseInspector() => SetInspectorVisible(false);

    /// <summary>
    /// An inspector edit always repaints, but Changed is raised only after construction has
    /// finished.
    /// </summary>
    private void OnInspectorChanged()
    {
        _chart.InvalidateVisual();
        if (_built) RaiseChanged();
    }
}

/// Repeated Measures ANOVA — sphericity + within/between-subjects tables via the Rust bridge.
public sealed partial class RepeatedMeasuresPanel : AnalysisPanel
{
    private readonly string _analysisId;
    /// <summary>
    /// Not readonly: Write replaces it with the stored copy after saving, and ReadTableSwitches
    /// reloads it.
    /// </summary>
    private StratumWin.Native.RepeatedMeasuresConfig _config;
    /// <summary>
    /// Between-subjects selection; BetweenRemoveVoid writes the whole set into the config as a new
    /// list.
    /// </summary>
    private readonly HashSet<string> _between;
    private readonly StratumWin.Native.RepeatedMeasuresVocabulary _vocab;
    private StratumWin.Native.ControlBarSummaries? _summaries;
    private readonly StratumWin.Controls.StratumControlBar.LiveChipHandle _factorsChip, _sectionsChip;

    public override StratumWin.Native.ReportTable? CurrentReport => _currentReport;
    public override IReadOnlyList<(string, StratumWin.Native.ReportTable)>? CurrentReportSections => _currentSections;
    public override string? CurrentReportSubtitle => _currentBanner;
    public override string? AnalysisId => _analysisId;

    private StratumWin.Native.ReportTable? _currentReport;
    private string? _currentBanner;
    private List<(string Name, StratumWin.Native.ReportTable Table)>? _currentSections;
    private readonly List<UIElement> _sectionElements;
    private readonly StratumWin.Controls.ReportView _first;
    private readonly System.Windows.Controls.TextBlock _firstHeader;
    private readonly System.Windows.Controls.StackPanel _stack;
    private readonly System.Windows.Controls.ScrollViewer _scroll;

    private void Write(Action<StratumWin.Native.RepeatedMeasuresConfig> change)
    {
        // Persist. The Rust bridge returns NULL only when the analysis id
        // doesn't resolve, fine to swallow here, but the panel state and chip
        // summaries must agree with the stored switch.
        change(_config);
        // An empty analysis id skips storage, so the change stays in _config only and _summaries
        // keeps its old value while the chips still refresh.
        if (_analysisId.Length > 0)
        {
            Ds.SetRepeatedMeasuresConfig(_analysisId, _config);
            // Reading back makes the panel hold what was stored; if the read returns null, the
            // locally edited config is kept.
            _config = Ds.RepeatedMeasuresConfig(_analysisId) ?? _config;
            _summaries = Ds.GetControlBarSummaries(_analysisId);
        }
        _factorsChip.RefreshSummary();
        _sectionsChip.RefreshSummary();
        Rebuild();
    }

    protected override void ReadTableSwitches()
    {
        // Returns without any change when there is no id or no stored config; only the sections
        // chip refreshes here.
        if (_analysisId.Length == 0 || Ds.RepeatedMeasuresConfig(_analysisId) is not { } cfg) return;
        _config = cfg;
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _sectionsChip.RefreshSummary();
    }

    // Define Factors reopens its dialog, seeded from the stored design via the bridge.
    private void OpenDefineFactors()
    {
        // The dialog starts from the stored draft design for this analysis, and its owner is the
        // window that holds the panel.
        var dlg = new DefineFactorsDialog(Ds, Ds.RepeatedMeasuresDraft(_analysisId))
        {
            Owner = Window.GetWindow(this),
        };
        // If the dialog is cancelled or returns no result, the config is left unchanged.
        if (dlg.ShowDialog() != true || dlg.Result is not { } done) return;
        // Factors and cell columns are set in one Write, so they are persisted together with a
        // single rebuild.
        Write(cfg => { cfg.WithinFactors = done.Factors; cfg.CellColumns = done.Cells; });
    }

    protected override void ReloadContent() => Rebuild();
    public string ExportText(int fmt) => Ds.ExportAnalysisText(_analysisId, fmt);

    /// <summary>
    /// Expects _summaries to be loaded already; Write and ReadTableSwitches load it only for a
    /// non-empty analysis id.
    /// </summary>
    private string FactorsValue() => _summaries!.Get("factors");

    private void BetweenRemoveVoid()
    {
        Write(c => c.BetweenFactors = _between.ToList());
    }

    // Display switches, persisted.
    private string SectionsSummary() => _summaries!.Get("sections");

    /// <summary>
    /// Each display toggle is its own Write, so every switch is persisted, read back and rebuilt at
    /// once.
    /// </summary>
    private void SetShowFactors(bool on) => Write(cfg => cfg.ShowFactors = on);
    private void SetShowSphericity(bool on) => Write(cfg => cfg.ShowSphericity = on);
    private void SetShowDescriptives(bool on) => Write(cfg => cfg.ShowDescriptives = on);
}
