using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SkiaSharp;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using MenuItem = System.Windows.Controls.MenuItem;

namespace StratumWin.Panels;

/// <summary>
/// Analysis - Pareto chart with parameters, an optional partition and a gallery mode, drawn from
/// the native display list.
/// </summary>
public sealed partial class ParetoPanel : AnalysisPanel
{
    private SingleChartNotes? _notes;
    private List<(string Value, int Count)> _discrete = new();

    private readonly string _analysisId;

    /// <summary>
    /// Gallery mode exposes the gallery view as the chart image; otherwise the single chart is
    /// used. The gallery view is assumed to exist whenever the gallery is active.
    /// </summary>
    public override IChartImageSource Chart => _galleryActive ? _galleryView! : _chart;

    public override string AnalysisId => _analysisId;

    /// <summary>
    /// Gallery mode is on when any gallery column is chosen or more than one parameter is selected;
    /// a single parameter with no gallery columns gives one chart.
    /// </summary>
    public override bool IsGalleryMode => _gallery.Count > 0 || _params.Count > 1;

    /// <summary>The series picker shows only while partitioning; the overlays chip only while it has rows.</summary>
    private void UpdateControlVisibility()
    {
        bool partitioned = _partitions.Count > 0;
        SetControlVisible(_seriesPicker, partitioned);
        SetControlVisible(_overlaysChip?.Button, OverlayRows().Count > 0);
    }

    /// <summary>Overlay toggles: cumulative % and the threshold line, none when partitioned outside series type 1.</summary>
    private List<(string Label, bool On, Action<bool> Set)> OverlayRows()
    {
        var rows = new List<(string Label, bool On, Action<bool> Set)>();
        // When partitioned with a series type other than 1, no overlay rows are offered, which
        // also hides the overlays chip.
        if (_partitions.Count > 0 && _seriesType != 1) return rows;
        rows.Add(("Cumulative %", _showCum, on => { _showCum = on; }));
        var thresholdLabel = _summaries.Get("thresholdLabel");
        // An empty or missing threshold label falls back to "80% Line".
        rows.Add((!string.IsNullOrEmpty(thresholdLabel) ? thresholdLabel : "80% Line", _line80, on => { _line80 = on; }));
        return rows;
    }

    public override bool InspectorVisible => _inspectorVisible;

    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    protected override Action<StackPanel>? InspectorDisplayOptions => host =>
        host.Children.Add(StratumControlBar.ChipCheck("Horizontal Bars", _horiz, on => { _horiz = on; Rebuild(); }));

    protected override void ReloadContent() => Rebuild();

    private ControlBarSummaries _summaries = new();

    private ColumnPickerHandle _paramsPicker;
    private ColumnPickerHandle _galleryPicker;

    /// <summary>Set while an inspector edit re-renders the gallery cells.</summary>
    private bool _renderOnly;

    private readonly ChartRoleBinding _roles;
    private bool _galleryActive;
    private bool _built;
    private ISet<string> ParametersScopeExcluded() => _roles.Excluded("parameters");
    private ISet<string> PartitionScopeExcluded() => _roles.Excluded("partition");
    private ISet<string> GalleryScopeExcluded() => _roles.Excluded("gallery");
    private void OnSortChanged(int i) { _sort = i; Rebuild(); }
    private void OnSeriesTypeChanged(int i) { _seriesType = i; Rebuild(); }
    private void OnTopNChanged(int v) { _topN = v; Rebuild(); }
    private void OnInclMissingChanged(bool on) { _inclMissing = on; Rebuild(); }

    private string OverlaysSummaryLocal() => _summaries.Get("overlays");

    private void OnThresholdChanged(double v) { _threshold = v; Rebuild(); }

    private void OnBarMarkChanged(int i) { _barMark = i; Rebuild(); }
    private bool ShowingChart() => _contentHost.Content == _chart;

    /// <summary>Presentation change: notify once built and refresh an open inspector.</summary>
    private void NotePresentation()
    {
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }

    private void RefreshInspectorStyle()
    {
        if (_inspectorVisible) _inspector?.Refresh();
    }

    /// <summary>Show/collapse a control: toggle buttons themselves, otherwise the host that wraps the control.</summary>
    internal static void SetControlVisible(FrameworkElement? c, bool show)
    {
        var vis = show ? Visibility.Visible : Visibility.Collapsed;
        // A toggle button is hidden itself because hiding its parent would also hide neighbouring
        // chips in the same host.
        if (c is ToggleButton) { c.Visibility = vis; return; }
        // Other controls are hidden through their wrapping host so that any label beside them
        // collapses too; a null control is ignored.
        if (c?.Parent is FrameworkElement host) { host.Visibility = vis; return; }
        if (c != null) c.Visibility = vis;
    }

    /// <summary>Display list of the whole (unpartitioned) chart.</summary>
    private List<DrawOp>? AuthoredSeriesDisplayList(double w, double h) =>
        Ds.ParetoDisplayList(w, h, _analysisId, "", "", 0);

    /// <summary>Tooltip rows for a point on the whole chart.</summary>
    private List<TooltipRow>? AuthoredSeriesTooltip(double px, double py, double w, double h) =>
        Ds.ParetoHitTest(w, h, px, py, _analysisId, "", "", 0);

    /// <summary>
    /// The partition CSV is not used here; the series rows and legend flag come from the analysis
    /// id alone.
    /// </summary>
    private void ComputeInspectorConfig(string partCsv)
    {
        _seriesKeysForInspector = AnalysisPanel.SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    /// <summary>Annotation item kinds offered in the SERIES tab: cumulative and threshold, only when
    /// unpartitioned or with series type 1.</summary>
    private List<string> ParetoAnnotationKinds()
    {
        var kinds = new List<string>();
        // Cumulative and threshold annotations are offered under the same rule as the overlay
        // toggles, so the inspector and chip stay consistent.
        if (_partitions.Count == 0 || _seriesType == 1) { kinds.Add("cumulative"); kinds.Add("threshold"); }
        return kinds;
    }

    private void ToggleInspector(bool on)
    {
        // Repeating the current state does nothing, so no duplicate visibility event is raised.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // The inspector is built once and then only shown or collapsed, so its handlers are
            // subscribed a single time.
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, Dock.Right);
                // Inserting at index 0 with Dock.Right docks the inspector before the chart fills
                // the rest of the dock panel.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            // Collapsing the inspector clears the scope it drove, so the gallery focus ring is
            // redrawn.
            UpdateGalleryFocusRing();
        }
        RaiseInspectorVisibility(on);
    }

    /// <summary>Inspector edit: in gallery mode re-render the cells; otherwise repaint the chart and
    /// notify once built.</summary>
    private void OnInspectorChanged()
    {
        // The render-only flag is reset in finally so a failing rebuild cannot leave later
        // rebuilds stuck in render-only mode. The gallery path raises the change notification
        // before it returns.
        if (_galleryActive) { _renderOnly = true; try { Rebuild(); } finally { _renderOnly = false; } if (_built) RaiseChanged(); return; }
        _chart.InvalidateVisual();
        // Edits made before the first build finishes raise no change event.
        if (_built) RaiseChanged();
    }

    /// <summary>Chart context menu: the card actions, then the notes.</summary>
    private ContextMenu BuildChartContextMenu()
    {
        var m = new ContextMenu();
        CardMenu.AddCardActions(m, this);
        m.Items.Add(new Separator());
        // Notes must be set up before the menu is built.
        _notes!.AttachTo(m);
        return m;
    }

    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    private readonly HashSet<string> _params;
    private readonly HashSet<string> _partitions;
    private readonly HashSet<string> _gallery;
    private int _sort, _seriesType, _barMark, _topN;       // Sort by · SERIES type · bar mark · top N
    private bool _horiz, _inclMissing, _showCum, _line80; // horizontal bars · Incl. missing · Cumulative % · 80% line
    private double _threshold;                             // the configurable 80%-line threshold
    private ToggleButton? _seriesPicker;                   // shown only while partitioning
    private StratumControlBar.LiveChipHandle? _overlaysChip;
    private List<InspectorSeriesRow>? _seriesKeysForInspector;
    private bool _hasLegendForInspector;
}
