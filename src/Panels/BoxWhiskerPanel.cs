/*
 * Holds the settings of a box-and-whisker chart panel and turns control-bar and inspector events
 * into re-renders. Toggle, picker and mask handlers write their field and call Rebuild.
 * UpdateControlVisibility hides the data-group separation and trend controls unless Ds reports
 * more than one box. The engine helpers pass settings to the Ds box-whisker calls: the single
 * chart uses empty gallery arguments and mode 0, while gallery cells pass their key and mode 1.
 * Row marking and reveal geometry read the _cur snapshot fields, and the inspector is created on
 * first show.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Controls;

namespace StratumWin.Panels;

/// <summary>Box-Whisker analysis panel: filter bar pickers + overlay chip toggles.</summary>
public sealed partial class BoxWhiskerPanel : AnalysisPanel
{
    /// <summary>
    /// Attached to the chart context menu after the card actions.
    /// </summary>
    private SingleChartNotes _notes;

    // ── Configuration state ──────────────────────────────────────────
    private readonly List<(string Name, int Col)> _axis;
    /// <summary>
    /// Index of the primary parameter column; OnParamsChanged recomputes it from _params through
    /// PrimaryPick before rebuilding.
    /// </summary>
    private int _col;
    private int _whiskerType, _trendType;
    private bool _jitter, _mean, _notch, _dataGroupSep, _dataGroupSymbols, _showStats, _paramGallery, _outliers;
    private bool _horizontal;
    /// <summary>
    /// Bitmask of statistics, passed unchanged to every Ds box-whisker call.
    /// </summary>
    private int _statsMask;

    private readonly string _analysisId;

    // ── Role memberships ──
    private readonly HashSet<string> _partitions, _params, _gallery, _dataGroups;
    /// <summary>
    /// Partition and gallery roles are turned into CSV from this list, while parameters are taken
    /// from _axis.
    /// </summary>
    private List<(string Name, int Col)> _discrete;

    private ColumnPickerHandle _paramPicker;
    private ColumnPickerHandle _galleryPicker;
    private CheckBox _dataGroupSepToggle, _dataPointsToggle;
    private FrameworkElement _trendChipRow;
    private Action _overlaysSummary;
    private StratumControlBar.LiveChipHandle _statsChip;
    private ControlBarSummaries _summaries;
    private readonly ContentControl _plotHost;
    // Set while an inspector change re-renders the gallery.
    private bool _renderOnly;
    /// <summary>
    /// Filled by ComputeInspectorConfig from Ds for the inspector's series tab.
    /// </summary>
    private List<InspectorSeriesRow> _seriesKeysForInspector;
    private bool _hasLegendForInspector;

    // Last composed inputs; wheel/marker use these instead of the gallery subset.
    private int _curCol, _curWhisker, _curFlags, _curTrend, _curStatsMask;
    private string _curPartCsv, _curParamsCsv, _curDataGroupsCsv;

    private readonly ChartRoleBinding _roles;
    private bool _built;
    private static readonly List<string> BoxAnnotationKinds = new() { "mean", "trend" };

    /// <summary>
    /// Image export follows what is on screen: the gallery view when it is hosted, otherwise the
    /// single chart.
    /// </summary>
    public override IChartImageSource? Chart => _contentHost.Content is GalleryChartView gallery ? gallery : _chart;
    public override string AnalysisId => _analysisId;
    /// <summary>
    /// For example, two parameters with _paramGallery off and no gallery column give false, so one
    /// chart is drawn.
    /// </summary>
    public override bool IsGalleryMode => (_params.Count > 1 && _paramGallery) || _gallery.Count > 0;
    /// <summary>
    /// Asks Ds on every read and is not cached, so callers always see the current roles.
    /// </summary>
    private bool HasMultipleBoxes => Ds.DistHasMultipleBoxes(_col, PickCsv(_discrete, _partitions), PickCsv(_discrete, _gallery), PickCsv(_axis, _params), _paramGallery);

    private ISet<string> PartitionExcludeSet() => _roles.Excluded("partition");
    private bool HasMultipleParams() => _params.Count > 1;
    private bool IsParamGallery() => _paramGallery;
    private void OnParamGalleryToggled(bool on) => _paramGallery = on;
    private void OnParamsChanged()
    {
        // Keeps _col within the new parameter selection before the chart is rebuilt.
        _col = PrimaryPick(_axis, _params, _col);
        Rebuild();
    }
    private ISet<string> GalleryExcludeSet() => _roles.Excluded("gallery");
    private void OnGalleryChanged() => Rebuild();
    private ISet<string> DataGroupExcludeSet() => _roles.Excluded("dataGroup");
    private void OnDataGroupsChanged()
    {
        // If data groups are assigned while data points are off, this only checks the Data Points
        // chip and returns without rebuilding; the rebuild is left to that chip's change path.
        // Before the chips exist, the toggle is null and the code rebuilds directly.
        if (_dataGroups.Count > 0 && !_jitter && _dataPointsToggle is not null)
        {
            _dataPointsToggle.IsChecked = true;
            return;
        }
        Rebuild();
    }

    private void OnWhiskerTypeChanged(int i)
    {
        _whiskerType = i;
        Rebuild();
    }

    private string StatisticsSummary() => _summaries.Get("statistics");
    private bool IsStatsShown() => _showStats;
    private void OnStatsToggled(bool on)
    {
        _showStats = on;
        Rebuild();
    }
    private int StatsMask() => _statsMask;
    private void OnStatsMaskChanged(int m)
    {
        _statsMask = m;
        Rebuild();
    }

    protected override void ReloadContent() => Rebuild();
    private void UpdateControlVisibility()
    {
        _galleryPicker?.Refresh();
        // Separating data groups is offered only when groups are assigned and there is more than
        // one box to separate.
        Show(_dataGroupSepToggle,_dataGroups.Count>0 && HasMultipleBoxes);
        Show(_trendChipRow,HasMultipleBoxes);
        _overlaysSummary?.Invoke();
    }

    private string OverlaysSummary(List<string> trendLabels)
    {
        var parts = new List<string>();
        if (_mean) parts.Add(Loc.T("Mean"));
        if (_notch) parts.Add(Loc.T("Notch"));
        if (_outliers) parts.Add(Loc.T("Outliers"));
        if (_jitter) parts.Add(Loc.T("Data Points"));
        // A trend is listed only when there are several boxes and _trendType is above 0. The index
        // is clamped: _trendType 5 with three labels shows label 2.
        if (HasMultipleBoxes && _trendType > 0)
            parts.Add(trendLabels[Math.Clamp(_trendType, 0, trendLabels.Count - 1)]);
        // Parts are joined with " · ". With no overlay enabled, the localized "None" is shown.
        return parts.Count != 0 ? string.Join(" · ", parts) : Loc.T("None");
    }

    private void BuildOverlayChips(StackPanel list, Action update, List<string> trendLabels)
    {
        // Kept so UpdateControlVisibility can refresh the summary text after visibility changes.
        _overlaysSummary = update;
        // Each chip writes its flag, rebuilds, then refreshes the summary, in that order, so the
        // summary reflects the new state.
        list.Children.Add(StratumControlBar.ChipCheck("Mean", _mean, on => { _mean = on; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Notch", _notch, on => { _notch = on; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Outliers", _outliers, on => { _outliers = on; Rebuild(); update(); }));
        _dataPointsToggle = StratumControlBar.ChipCheck("Data Points", _jitter, on => { _jitter = on; Rebuild(); update(); });
        list.Children.Add(_dataPointsToggle);
        _dataGroupSepToggle = StratumControlBar.ChipCheck("Separate Data Groups", _dataGroupSep, on => { _dataGroupSep = on; Rebuild(); update(); });
        list.Children.Add(_dataGroupSepToggle);
        _trendChipRow = StratumControlBar.ChipPicker("Trend Line", trendLabels, _trendType, i => { _trendType = i; Rebuild(); update(); });
        list.Children.Add(_trendChipRow);
    }

    protected override Action<StackPanel>? InspectorDisplayOptions => host =>
    {
        host.Children.Add(StratumControlBar.ChipCheck("Horizontal", _horizontal, on => { _horizontal = on; Rebuild(); }));
        // The symbol option appears only when data points and data groups are both on, judged when
        // the inspector builds its display options.
        if (_jitter && _dataGroups.Count>0)
            host.Children.Add(StratumControlBar.ChipCheck("Use Symbols for Data Group", _dataGroupSymbols, on => { _dataGroupSymbols = on; Rebuild(); }));
    };

    private ContextMenu BuildChartContextMenu()
    {
        var m = new ContextMenu();
        CardMenu.AddCardActions(m, this);     // escape first - stays reachable
        m.Items.Add(new Separator());
        _notes.AttachTo(m);
        return m;
    }
    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);
    private void RefreshInspectorStyle()
    {
        // A hidden inspector is not refreshed; ConfigureInspector runs again when it is shown.
        if (_inspectorVisible) _inspector?.Refresh();
    }
    private void ComputeInspectorConfig()
    {
        _seriesKeysForInspector = SeriesRows(
            Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }
    public override bool InspectorVisible => _inspectorVisible;
    public override void SetInspectorVisible(bool on) => ToggleInspector(on);
    private void ToggleInspector(bool on)
    {
        // Repeated requests for the current state do nothing, so handlers are wired only once.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // Lazy-build once, then just un-collapse.
            if (_inspector is null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, Dock.Right);
                // Inserted at index 0 with right docking so it claims its edge before the other
                // children of the chart area.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            // Reconfigured on every show, not only on creation.
            ConfigureInspector();
        }
        else if (_inspector is not null)
        { _inspector.Visibility = Visibility.Collapsed; UpdateGalleryFocusRing(); }
        RaiseInspectorVisibility(on);
    }
    private void OnInspectorChanged()
    {
        // In gallery mode, style changes need the cells rebuilt. _renderOnly marks the rebuild as
        // render-only, and finally clears it even if Rebuild throws.
        if (_contentHost.Content is GalleryChartView)
        {
            _renderOnly = true;
            try { Rebuild(); } finally { _renderOnly = false; }
            if (_built) RaiseChanged();
            return;
        }
        if (_contentHost.Content is DisplayListChartView cell)
            cell.InvalidateVisual();
        // Change notifications are held back until the panel has been built.
        if (_built) RaiseChanged();
    }

    private bool IsChartShown() => _contentHost.Content == _chart;
    private void OnRolesChanged()
    {
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }

    // ── Engine helpers ───────────────────────────────────────────────
    private List<DrawOp> BoxDisplayList(int col, int whisker, int flags, int trend, int statsMask,
        string partCsv, string paramsCsv, string dataGroupsCsv, double w, double h)
        => Ds.BoxWhiskerDisplayList(col, whisker, flags, trend, statsMask, partCsv, "", paramsCsv,
            dataGroupsCsv, "", _analysisId, "", 0, w, h);
    /// <summary>
    /// Takes the same arguments as BoxDisplayList plus the pointer position, so tooltips match the
    /// drawn layout.
    /// </summary>
    private List<TooltipRow> BoxHitTest(int col, int whisker, int flags, int trend, int statsMask,
        string partCsv, string paramsCsv, string dataGroupsCsv, double px, double py, double w, double h)
        => Ds.BoxWhiskerHitTest(col, whisker, flags, trend, statsMask, partCsv, "", paramsCsv,
            dataGroupsCsv, "", _analysisId, "", 0, w, h, px, py);
    /// <summary>
    /// Unlike the single chart, this passes the gallery CSV, frame and cell key, with mode 1.
    /// </summary>
    private List<DrawOp> GalleryCellDisplayList(int p, int whisker, int flags, int trend, int statsMask,
        string partCsv, string gCsv, string pCsv, string dataGroupsCsv, string fr, string key, double w, double h)
        => Ds.BoxWhiskerDisplayList(p, whisker, flags, trend, statsMask, partCsv, gCsv, pCsv,
            dataGroupsCsv, fr, _analysisId, key, 1, w, h);
    private List<TooltipRow> GalleryCellHitTest(int p, int whisker, int flags, int trend, int statsMask,
        string partCsv, string gCsv, string pCsv, string dataGroupsCsv, string fr, string key,
        double px, double py, double w, double h)
        => Ds.BoxWhiskerHitTest(p, whisker, flags, trend, statsMask, partCsv, gCsv, pCsv,
            dataGroupsCsv, fr, _analysisId, key, 1, w, h, px, py);
    private void WireGalleryCell(int i, DisplayListChartView cell, List<RowMarkGesture> markers,
        List<Func<double, double, double, double, (int, string)?>> reveals)
    {
        // Cells beyond the marker list get neither row marking nor reveal.
        if (i < markers.Count)
        {
            cell.EnableRowMarking(Ds, _analysisId, markers[i]);
            cell.EnableReveal(CellReveal(cell, reveals[i]));
        }
    }
    /// <summary>
    /// Ds returns a marker function built from the snapshot, and it is called right away with the
    /// gesture.
    /// </summary>
    private RowMarkReply RowMark(double w, double h, int op, double x0, double y0, double x1, double y1)
        => Ds.BoxWhiskerRowMarker(_curCol, _curWhisker, _curFlags, _curTrend, _curStatsMask,
            _curPartCsv, "", _curParamsCsv, _curDataGroupsCsv, "", _analysisId, "", 0)(w, h, op, x0, y0, x1, y1);
    private string RevealGeometry(double w, double h)
    {
        // A negative _curCol means nothing has been composed, so the reveal geometry is an empty
        // string.
        return _curCol < 0 ? "" : Ds.BoxWhiskerZoomGeometry(_curCol, _curWhisker, _curFlags, _curTrend,
            _curStatsMask, _curPartCsv, "", _curParamsCsv, _curDataGroupsCsv, _analysisId, w, h);
    }
    internal static void Show(FrameworkElement? c, bool show)
    {
        // A null element is ignored, so controls that have not been built yet can be passed
        // safely.
        if (c is not null) c.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
    }
}
