using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>
/// The Histogram analysis panel — a distribution histogram with optional
/// overlays (normal curve, KDE, mean, median, ±σ, cumulative), shown either as
/// a single chart or as a gallery of charts.
/// </summary>
public sealed partial class HistogramPanel : AnalysisPanel
{
    private SingleChartNotes _notes;
    // ---- Per-analysis option state ----
    private readonly List<(string Name, int Code)> _axis;
    private int _col;                   // selected axis column

    // Histogram-specific options.
    private int _rule;                  // HIST_BIN_RULE_*
    private int _bins;                  // user bin count
    private double _binWidth;           // user bin width
    private int _yScale;
    private double? _anchor;            // bin origin
    private bool _normal, _kde, _mean, _median, _sigma;
    private bool _cumulative;
    private bool _counts, _percent;     // multi-column overlay y-toggles
    private bool _showStats;            // the statistic-values chip state
    private int _statsMask;             // STATS_* bits
    private int _normality;             // normality-test method
    private StratumWin.Controls.StratumControlBar.LiveChipHandle _statsChip;
    private ControlBarSummaries _summaries;

    private readonly string _analysisId;
    private readonly HashSet<string> _partitions;
    private readonly HashSet<string> _params;          // multi-selected parameter descriptors
    private readonly HashSet<string> _gallery;        // multi-selected gallery descriptors

    private List<(string Name, int Code)> _discrete;

    private StratumWin.Controls.ColumnPickerHandle _paramPicker;
    private StratumWin.Controls.ColumnPickerHandle _galleryPicker;
    private readonly ContentControl _plotHost;

    // Inspector data, snapshotted at build time.
    private List<InspectorSeriesRow> _seriesKeysForInspector;
    private bool _hasLegendForInspector;

    // Committed chart config, used by hover.
    private int _curCol, _curRule, _curBins;
    private int _curFlags, _curStatsMask, _curNormality;
    private double _curBinWidth;
    private bool _curShowStats;
    private string _curPartCsv;

    private static readonly (string, int)[] NormalityChoices;

    private readonly ChartRoleBinding _roles;

    private bool _built;

    private static readonly List<string> HistogramAnnotationKinds;

    private bool _renderOnly;

    public override IChartImageSource? Chart =>
        _contentHost.Content is GalleryChartView gv
            ? gv
            : (IChartImageSource?)_chart;
    public override string AnalysisId => _analysisId;

    // Gallery mode when several parameters or any gallery descriptors are selected.
    public override bool IsGalleryMode => _params.Count > 1 || _gallery.Count > 0;

    private void OnParamsChanged()
    {
        // The primary column is chosen again from the new parameter set before the rebuild, so the
        // chart never rebuilds against a column that was deselected.
        _col = PrimaryPick(_axis, _params, _col);
        Rebuild();
    }

    private void OnGalleryChanged()
    {
        Rebuild();
    }

    protected override void ReloadContent() => Rebuild();
    /// <summary>
    /// The chart context menu: the card actions, then the chart notes.
    /// </summary>

    private ContextMenu BuildChartContextMenu()
    {
        ContextMenu menu = new ContextMenu();
        CardMenu.AddCardActions(menu, this);
        menu.Items.Add(new Separator());
        _notes.AttachTo(menu);
        return menu;
    }

    // -------------------------------------------------------------------
    // Inspector wiring.
    // -------------------------------------------------------------------
    private static double Clamp01(double v) => Math.Clamp(v, 0.0, 1.0);

    /// <summary>Refresh the inspector's styling while it is shown.</summary>
    private void RefreshInspectorStyle()
    {
        if (_inspectorVisible) _inspector?.Refresh();
    }

    /// <summary>
    /// Snapshot the series rows and legend state the inspector consumes.
    /// </summary>
    private void ComputeInspectorConfig(string partCsv, int col)
    {
        // These are snapshots taken here; the inspector sees later series or legend changes only
        // when this runs again.
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    public override bool InspectorVisible => _inspectorVisible;
    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    private void ToggleInspector(bool on)
    {
        // Repeating the current state does nothing, so visibility listeners are raised only on a
        // real change.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // The inspector is created once on first show and afterwards only hidden or shown, so
            // its event handlers are attached a single time.
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, Dock.Right);
                // Inserting at index 0 and docking right makes the inspector take its edge before
                // the chart area fills the rest of the DockPanel.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            // Configuration runs on every show, not only on creation, so the inspector reflects
            // the current chart each time it opens.
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            // Focus belonged to the now-collapsed inspector panel — drop the ring.
            UpdateGalleryFocusRing();
        }
        RaiseInspectorVisibility(on);
    }

    /// <summary>Styling-only changes → redraw the current chart without
    /// re-aggregating.</summary>
    private void OnInspectorChanged()
    {
        // Gallery mode: styling applies to every cell.
        if (_contentHost.Content is GalleryChartView)
        {
            // Gallery cells keep no retained chart to invalidate, so styling reaches them only
            // through a full rebuild; the flag holds just for that call and the finally block
            // clears it even when the rebuild throws.
            _renderOnly = true;              // styling-only: skip the data summary rebuild
            try { Rebuild(); } finally { _renderOnly = false; }
            if (_built) RaiseChanged();
            return;
        }
        // A single chart redraws in place from its display list, so the data is not aggregated
        // again.
        if (_contentHost.Content is DisplayListChartView vc) vc.InvalidateVisual();
        // Listeners hear of the change only after the first build has finished.
        if (_built) RaiseChanged();
    }
    private ISet<string> PartitionExcludedNames() => _roles.Excluded("partition");
    private ISet<string> GalleryExcludedNames() => _roles.Excluded("gallery");

    private void BinRuleChanged(int i) { _rule = i; Rebuild(); }

    // A new bin count only rebuilds when the rule uses the user bin count.
    private void BinCountChanged(int v)
    {
        _bins = v;
        // The count is always stored, so switching to the user-count rule later picks it up, but
        // under any other rule it does not change the chart and no rebuild runs.
        if (_rule == EngineConstants.HistBinRuleUserCount) Rebuild();
    }

    private void BinWidthChanged(double v)
    {
        _binWidth = v;
        // As with the bin count, the width is kept for later but only rebuilds while the
        // user-width rule is active.
        if (_rule == EngineConstants.HistBinRuleUserWidth) Rebuild();
    }

    private void AnchorChanged(double? v) { _anchor = v; Rebuild(); }

    private void YScaleChanged(int i)
    {
        _yScale = i;
        Rebuild();
    }

    // Overlaid-distributions summary; "None" when nothing is overlaid.
    private string DistributionsSummary()
    {
        var parts = new List<string>();
        if (_normal) parts.Add(Loc.T("Normal Curve"));
        if (_kde) parts.Add(Loc.T("KDE"));
        if (_mean) parts.Add(Loc.T("Mean"));
        if (_median) parts.Add(Loc.T("Median"));
        // The sigma label is a symbol and is not passed through localization.
        if (_sigma) parts.Add("±σ");
        if (_cumulative) parts.Add(Loc.T("Cumulative"));
        // With nothing overlaid this yields the localized "None"; otherwise names keep the chip
        // order, for example "Normal Curve · Mean".
        return parts.Count == 0 ? Loc.T("None") : string.Join(" · ", parts);
    }

    private void DistributionsChipContent(StackPanel list, Action update)
    {
        // Each toggle rebuilds first and then runs update, so the chip summary is refreshed after
        // the new state is applied.
        list.Children.Add(StratumControlBar.ChipCheck("Normal Curve", _normal, on => { _normal = on; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipCheck("KDE", _kde, on => { _kde = on; Rebuild(); update(); }));
        list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
        list.Children.Add(StratumControlBar.ChipCheck("Mean", _mean, on => { _mean = on; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Median", _median, on => { _median = on; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipCheck("±σ", _sigma, on => { _sigma = on; Rebuild(); update(); }));
        list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
        list.Children.Add(StratumControlBar.ChipCheck("Cumulative", _cumulative, on => { _cumulative = on; Rebuild(); update(); }));
    }

    /// <summary>
    /// Choice index 0 turns both toggles off, 1 turns counts on, and 2 turns on counts and percent
    /// together; percent is never on without counts.
    /// </summary>
    private void OverlayYScaleChanged(int i) { _counts = i >= 1; _percent = i == 2; Rebuild(); }
    private string StatsSummary() => _summaries.Get("statistics");
    private bool StatsOn() => _showStats;
    private void StatsOnChanged(bool on) { _showStats = on; Rebuild(); }

    private int StatsMask() => _statsMask;
    private void StatsMaskChanged(int m) { _statsMask = m; Rebuild(); }

    // Normality-test method.
    private int Normality() => _normality;
    private void NormalityChanged(int code) { _normality = code; Rebuild(); }

    // Hover geometry of the committed chart at the hovered size.
    private string ComputeHover(double w, double h) => _curCol < 0 ? "" :
        Ds.HistogramZoomGeometry(_curCol, _curRule, _curBins, _curBinWidth, _curFlags, _curStatsMask, _curShowStats, _curNormality, w, h, _curPartCsv, _analysisId);

    /// <summary>
    /// Hover applies only while the single committed chart is the shown content; gallery views and
    /// other content get no hover geometry.
    /// </summary>
    private bool IsCommittedForHover() => _contentHost.Content == _chart;

    /// <summary>Notify listeners of a change once the chart is built, then
    /// refresh the inspector's styling.</summary>
    private void RefreshCopySignature()
    {
        // As with inspector changes, nothing is raised before the first build has completed.
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }
}
