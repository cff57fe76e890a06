/*
 * Holds the violin (distribution) panel's settings and wires its Appearance inspector. Picker
 * selections are kept as sets of display names and turned into CSV through PickCsv when the
 * dataset is queried. The inspector is created on first show and docked at the right of the chart
 * area. Its change events either force a render-only rebuild when a gallery is shown, or repaint a
 * single display-list chart, and they report a document change once the panel is built. Which rows
 * of the control bar are visible depends on HasMultipleBoxes, which the dataset answers from the
 * current column, partition, gallery and parameter selections.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// Distribution (Violin) panel.
public sealed partial class ViolinPanel : AnalysisPanel
{
    /// <summary>
    /// Prefers the gallery view when one is the hosted content, and otherwise falls back to _chart.
    /// </summary>
    public override IChartImageSource? Chart => _contentHost.Content as GalleryChartView ?? (IChartImageSource?)_chart;
    public override string AnalysisId => _analysisId;
    /// <summary>
    /// True with two or more parameters and the gallery option on, or with any gallery column
    /// picked; for example, two parameters, _paramGallery off and an empty gallery set give false.
    /// </summary>
    public override bool IsGalleryMode => (_params.Count > 1 && _paramGallery) || _gallery.Count > 0;

    // Violin state.
    readonly List<(string Label, int Index)> _axis;
    int _col = 0;                     // Distribute values of column
    int _inner = 1, _scale = 1, _bandwidthRule = 0;
    double _bandwidth = 1;
    int _trendType = 0;
    bool _jitter, _mean, _dataGroupSep, _dataGroupSymbols;
    bool _showStats = false;  // roll-up column
    bool _paramGallery;       // "Display All Parameters in Gallery"
    bool _horizontal;         // "Horizontal"

    /// <summary>
    /// Starts with bits 1, 2 and 64 set (value 67); SetStatsMask replaces the whole mask and
    /// rebuilds.
    /// </summary>
    int _statsMask = 1 | 2 | 64;

    readonly string _analysisId;
    readonly HashSet<string> _partitions = new(), _params = new(), _gallery = new(), _dataGroups = new();
    List<(string Label, int Index)> _discrete = new();

    ColumnPickerHandle? _paramPicker;
    ColumnPickerHandle? _galleryPicker;
    CheckBox? _dataGroupSepToggle;
    CheckBox? _dataPointsToggle;
    FrameworkElement? _scaleChipRow;
    FrameworkElement? _trendChipRow;
    Action? _overlaysSummary;
    StratumControlBar.LiveChipHandle? _statsChip;
    ControlBarSummaries? _summaries;
    private readonly ContentControl _plotHost;
    private bool _renderOnly;

    // Values the Appearance inspector exposes axis / series choices for (filled by ComputeInspectorConfig).
    List<InspectorSeriesRow> _seriesKeysForInspector = new();
    bool _hasLegendForInspector;

    int _curCol, _curInner, _curScale, _curBandwidthRule, _curFlags, _curTrend, _curStatsMask;
    double _curBandwidth;
    string? _curPartCsv, _curParamsCsv, _curDataGroupsCsv;
    private readonly ChartRoleBinding _roles;
    private bool _built;

    protected override System.Action<StackPanel>? InspectorDisplayOptions
    {
        get
        {
            // The action reads the current fields each time it runs, so the chips reflect the
            // latest state; each chip writes its field and then rebuilds.
            return (StackPanel host) =>
            {
                host.Children.Add(StratumControlBar.ChipCheck("Horizontal", _horizontal, (on) => { _horizontal = on; Rebuild(); }));
                // Symbol field is hidden until data points are on and a data group is picked.
                if (_jitter && _dataGroups.Count > 0)
                {
                    host.Children.Add(StratumControlBar.ChipCheck("Use Symbols for Data Group", _dataGroupSymbols, (on) => { _dataGroupSymbols = on; Rebuild(); }));
                }
            };
        }
    }

    private ContextMenu BuildChartContextMenu()
    {
        ContextMenu m = new ContextMenu();
        CardMenu.AddCardActions(m, this);
        m.Items.Add(new Separator());
        _notes.AttachTo(m);
        return m;
    }
    // Keep a proportion inside the card.
    static double Clamp01(double v) => Math.Clamp(v, 0.0, 1.0);

    private void RefreshInspectorStyle()
    {
        if (_inspectorVisible) _inspector?.Refresh();
    }

    // Compute the value lists the Appearance inspector exposes.
    private void ComputeInspectorConfig()
    {
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    public override bool InspectorVisible => _inspectorVisible;

    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    /// <summary>
    /// The early return means a repeated call neither reconfigures the inspector nor raises the
    /// visibility event again.
    /// </summary>
    private void ToggleInspector(bool on)
    {
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;

        if (on)
        {
            // Create the inspector on demand.
            if (_inspector == null)
            {
                // Built only once; later shows just make it visible again and call
                // ConfigureInspector.
                _inspector = new ChartInspectorPanel(Ds, _analysisId);
                _inspector.DisplayOptions = InspectorDisplayOptions;
                _inspector.CloseRequested += delegate { SetInspectorVisible(false); };
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, Dock.Right);
                // Inserting at index 0 makes the DockPanel lay the inspector out first, so it
                // claims the right edge before the other children.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            // Hiding the inspector also refreshes the gallery focus ring, which follows the
            // inspector's scope.
            UpdateGalleryFocusRing();
        }

        // Raised on both show and hide, but only when the state actually changed.
        RaiseInspectorVisibility(on);
    }

    private void OnInspectorChanged()
    {
        if (_contentHost.Content is GalleryChartView)
        {
            // A gallery has to be redrawn from scratch; the flag marks the rebuild as render-only
            // and the finally always clears it, even if Rebuild throws. Gallery edits are reported
            // as document changes before the early return.
            _renderOnly = true;
            try { Rebuild(); } finally { _renderOnly = false; }
            if (_built) RaiseChanged();   // Appearance edits are document edits.
            return;
        }
        else if (_contentHost.Content is DisplayListChartView view)
        {
            // A display-list chart is only invalidated so it repaints; any other content gets no
            // redraw here.
            view.InvalidateVisual();
        }
        // Changes are reported only once _built is set, so edits made before that point do not
        // mark the document as changed.
        if (_built) RaiseChanged();   // Appearance edits are document edits.
    }

    private SingleChartNotes _notes;

    private static readonly List<string> ViolinAnnotationKinds = new() { "mean", "trend" };

    /// <summary>
    /// Each selection below is the role binding's excluded set for one role key.
    /// </summary>
    private ISet<string> Selection => _roles.Excluded("partition");

    private bool IsMultiSeriesLayout => _params.Count > 1;

    private bool DisplayAllParameters
    {
        get => _paramGallery;
        set => _paramGallery = value;
    }

    private ISet<string> GallerySelection => _roles.Excluded("gallery");
    private ISet<string> DataGroupSelection => _roles.Excluded("dataGroup");
    private string StatsRowVar => _summaries.Get("statistics");

    private bool RollUpSeparately => _showStats;
    private void ToggleRollUp(bool on) { _showStats = on; Rebuild(); }
    private int StatsMask => _statsMask;
    private void SetStatsMask(int m) { _statsMask = m; Rebuild(); }

    /// <summary>
    /// Compares by reference, so this is true only when the hosted content is the _chart instance
    /// itself.
    /// </summary>
    private bool ChartShown => ReferenceEquals(_contentHost.Content, _chart);
    private void OnStyleEdited()
    {
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }

    internal static void ShowIf(FrameworkElement? c, bool show)
    {
        // A null control is skipped; Collapsed removes the control from layout instead of leaving
        // blank space.
        if (c != null) c.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
    }

    // MARK: - Distribution-specific behavior

    bool HasMultipleBoxes => Ds.DistHasMultipleBoxes(
        _col, PickCsv(_discrete, _partitions), PickCsv(_discrete, _gallery), PickCsv(_axis, _params), _paramGallery);
    /// <summary>
    /// _col is derived again from the parameter selection through PrimaryPick before the rebuild.
    /// </summary>
    private void OnParamsChanged() { _col = PrimaryPick(_axis, _params, _col); Rebuild(); }
    private void OnGalleryChanged() { Rebuild(); }
    /// <summary>
    /// When data groups are picked while data points are off, the only step is checking the data
    /// points toggle; every other case rebuilds directly.
    /// </summary>
    private void OnDataGroupsChanged() { if (_dataGroups.Count > 0 && !_jitter && _dataPointsToggle != null) _dataPointsToggle.IsChecked = true; else Rebuild(); }
    protected override void ReloadContent() => Rebuild();

    // The box picker and its rows only apply with more than one box.
    void UpdateControlVisibility()
    {
        // The gallery picker is refreshed first, before the rows that depend on HasMultipleBoxes
        // are shown or hidden.
        _galleryPicker?.Refresh.Invoke();
        ShowIf(_scaleChipRow, HasMultipleBoxes);
        // The Separate Data Groups chip needs both a data group and more than one box.
        ShowIf(_dataGroupSepToggle, _dataGroups.Count > 0 && HasMultipleBoxes);  // Separate Data Groups chip
        ShowIf(_trendChipRow, HasMultipleBoxes);                       // Trend Line chip picker
        _overlaysSummary?.Invoke();
    }
}
