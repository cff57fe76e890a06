using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>Native panel: dot-strip plot with faceting, grouping, box/mean/median overlays, and a column picker.</summary>
public sealed partial class DotStripPanel : AnalysisPanel
{
    private SingleChartNotes _notes;
    // Columns offered on the axis.
    private readonly List<(string Name, int Id)> _axis = new();
    private int _col, _layout;
    private bool _box, _mean, _median;
    // Whether the Data Group axis uses plotting symbols; toggled from the inspector's display options.
    private bool _dataGroupSymbols;
    // Whether Parameter gallery mode is active. Default OFF: every Parameter's points overlaid in one
    // cell. ON (when two or more Parameters are picked): one cell per Parameter.
    private bool _paramGallery;
    private readonly string _analysisId;
    // Role bindings that report which columns each picker excludes.
    private readonly ChartRoleBinding _roles = new("dotStrip");
    private static List<string> LayoutLabels => EngineConstants.PickerLabels("dotLayout");

    /// <summary>The gallery view when one is shown, otherwise the single chart.</summary>
    public override IChartImageSource? Chart => _contentHost.Content as GalleryChartView ?? (IChartImageSource)_chart;
    public override string AnalysisId => _analysisId;

    // Selections per role.
    private readonly HashSet<string> _partitions = new(), _params = new(), _gallery = new(), _dataGroups = new();
    private List<(string Name, int Id)> _discrete = new();
    // Handles for the role pickers.
    private ColumnPickerHandle? _paramPicker, _galleryPicker, _partitionPicker, _dataGroupPicker;
    // Stats Display chip for the overlays.
    private StratumControlBar.LiveChipHandle? _overlaysChip;
    private ControlBarSummaries? _summaries;
    private readonly ContentControl _plotHost;
    // True while an inspector change rebuilds the gallery, so the rebuild reaches the chart only.
    private bool _renderOnly;
    // Inspector support: series keys and legend check read from the Dataset.
    private List<InspectorSeriesRow>? _seriesKeysForInspector;
    private bool _hasLegendForInspector;

    // Last rendered column, flags, layout and role selections.
    private int _curCol, _curFlags, _curLayout;
    private string? _curPartCsv, _curParamsCsv, _curDgCsv;
    private bool _built;

    private static readonly List<string> DotAnnotationKinds = new() { "mean", "median", "box" };

    // Display options offered by the inspector.
    protected override System.Action<StackPanel>? InspectorDisplayOptions => host =>
    {
        // Only shown when Data Groups are picked.
        if (_dataGroups.Count == 0) { return; }
        // Each toggle rebuilds the whole chart because symbol use changes how Data Group points
        // are drawn.
        host.Children.Add(StratumControlBar.ChipCheck("Use Symbols for Data Group", _dataGroupSymbols,
            on => { _dataGroupSymbols = on; Rebuild(); }));
    };

    /// <summary>Whether the inspector is shown.</summary>
    public override bool InspectorVisible => _inspectorVisible;
    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    /// <summary>
    /// Shows or collapses the inspector column beside the chart area, creating it on first use.
    /// </summary>
    /// <param name="on">True to show; false to collapse.</param>
    private void ToggleInspector(bool on)
    {
        // Repeated calls with the same state do nothing, so handlers are never attached twice and
        // visibility is not raised again.
        if (_inspectorVisible == on) { return; }
        _inspectorVisible = on;
        if (on)
        {
            // The inspector is created once and kept; later toggles only change its Visibility, so
            // its handlers stay attached for the panel's lifetime.
            if (_inspector is null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId)
                {
                    DisplayOptions = InspectorDisplayOptions,
                };
                _inspector.CloseRequested += CloseInspector;
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, Dock.Right);
                // Inserted at index 0 so it is docked before the chart content; a DockPanel fills
                // its last child, which stays the chart.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector!.Visibility = Visibility.Visible;
            // Configured on every show, not only on creation, so it reflects selections changed
            // while it was collapsed.
            ConfigureInspector();
        }
        else if (_inspector is not null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            // The focus ring depends on the inspector's scope, so it is updated when the inspector
            // hides.
            UpdateGalleryFocusRing();
        }
        RaiseInspectorVisibility(on);
    }

    /// <summary>
    /// The inspector applied a change: a gallery is rebuilt for rendering only; a single chart
    /// is redrawn and the change is raised once the panel is built.
    /// </summary>
    private void OnInspectorChanged()
    {
        // A gallery is rebuilt rather than redrawn so every cell picks up the change; _renderOnly
        // is set around the rebuild and cleared in finally, so an exception in Rebuild cannot
        // leave later rebuilds stuck in render-only mode.
        if (_contentHost.Content is GalleryChartView)
        {
            _renderOnly = true;
            try { Rebuild(); }
            finally { _renderOnly = false; }
            if (_built) RaiseChanged();
            return;
        }
        else if (_contentHost.Content is DisplayListChartView cell)
        {
            cell.InvalidateVisual();
        }
        if (_built) RaiseChanged();
        // Nothing is raised before the first build, so inspector changes made while the panel is
        // being set up stay local.
        if (_built) { RaiseChanged(); }
    }

    /// <summary>
    /// Recaptures the inspector's chart inputs - the series keys and the legend check - from
    /// the Dataset.
    /// </summary>
    private void ComputeInspectorConfig()
    {
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    private void OnParamsChanged()
    {
        // Picking Parameters may move the axis column; PrimaryPick receives the current column so
        // it can keep it when still valid.
        _col = PrimaryPick(_axis, _params, _col);
        Rebuild();
    }

    private void OnGalleryChanged() { Rebuild(); }

    protected override void ReloadContent()
    {
        Rebuild();
    }

    // Refreshes the gallery picker, and enables the Partition and Data Group pickers only while
    // Parameters are not overlaid.
    private void UpdateControlVisibility()
    {
        _galleryPicker?.Refresh();
        // With Parameters overlaid, Partition and Data Group are disabled; they come back on when
        // gallery mode is on or fewer than two Parameters are picked.
        if (_partitionPicker is not null) { _partitionPicker.Button.IsEnabled = !OverlayParams; }
        if (_dataGroupPicker is not null) { _dataGroupPicker.Button.IsEnabled = !OverlayParams; }
    }

    /// <summary>
    /// Gallery mode needs either two or more Parameters with Parameter gallery on, or any gallery
    /// split; one Parameter with the flag on stays a single chart.
    /// </summary>
    public override bool IsGalleryMode => (_params.Count > 1 && _paramGallery) || _gallery.Count > 0;

    /// <summary>
    /// True while two or more Parameters are picked and Parameter gallery mode is off: every
    /// selected Parameter's points are overlaid in one cell.
    /// </summary>
    private bool OverlayParams => _params.Count > 1 && !_paramGallery;

    /// <summary>
    /// Composes the chart's context menu: the card actions, a separator, then the notes items.
    /// </summary>
    private ContextMenu BuildChartContextMenu()
    {
        var menu = new ContextMenu();
        CardMenu.AddCardActions(menu, this);
        // The separator keeps card actions above and notes items below it.
        menu.Items.Add(new Separator());
        _notes.AttachTo(menu);
        return menu;
    }

    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    /// <summary>Refreshes the inspector when it is shown.</summary>
    private void RefreshInspectorStyle()
    {
        // A hidden inspector is not refreshed; ToggleInspector reconfigures it when shown again.
        if (_inspectorVisible) { _inspector?.Refresh(); }
    }

    private ISet<string> ExcludedForParameters() => _roles.Excluded("parameters");

    private ISet<string> ExcludedForPartition() => _roles.Excluded("partition");

    private bool HasMultipleParams() => _params.Count > 1;

    private bool GetParamGallery() => _paramGallery;

    private void SetParamGallery(bool on) { _paramGallery = on; }

    private ISet<string> ExcludedForGallery() => _roles.Excluded("gallery");

    private ISet<string> ExcludedForDataGroup() => _roles.Excluded("dataGroup");

    private void OnLayoutPicked(int i)
    {
        _layout = i;
        Rebuild();
    }

    private string OverlaysSummary() => _summaries!.Get("overlays");

    // Fills the overlay options list with the Box, Mean and Median checks.
    private void FillOverlayChecks(StackPanel list)
    {
        list.Children.Add(StratumControlBar.ChipCheck("Box", _box, on => { _box = on; Rebuild(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Mean", _mean, on => { _mean = on; Rebuild(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Median", _median, on => { _median = on; Rebuild(); }));
    }

    private bool IsSingleChartShown() => ReferenceEquals(_contentHost.Content, _chart);

    private void OnStyleChanged()
    {
        // Style changes are raised only after the first build, then the inspector is refreshed
        // either way.
        if (_built) { RaiseChanged(); }
        RefreshInspectorStyle();
    }

    private void CloseInspector()
    {
        SetInspectorVisible(false);
    }
}
