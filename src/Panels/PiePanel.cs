/*
 * Holds the pie panel's bound column sets and display options (sort, slice labels, donut, angles,
 * small-slice grouping) and wires the chart inspector to them. The inspector is created once, on
 * first show, and docked at the right of the chart area; each option it offers writes a field and
 * calls Rebuild. When the inspector reports a change, gallery mode gets a full rebuild flagged as
 * render-only, while a single chart is only repainted. Drawing and hit testing both go to the data
 * source under the analysis id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

using SkiaSharp;

namespace StratumWin.Panels;

public sealed partial class PiePanel : AnalysisPanel
{
    private SingleChartNotes _notes = null!;
    private readonly List<(string Name, int Index)> _discrete;
    private readonly List<(string Name, int Index)> _numeric;
    private readonly string _analysisId;
    private bool _galleryActive;
    private bool _built;
    /// <summary>
    /// Column names per role; CategoryIndex reads only the first name enumerated from the category
    /// set.
    /// </summary>
    private readonly HashSet<string> _category;
    private readonly HashSet<string> _measure;
    private readonly HashSet<string> _gallery;

    /// <summary>
    /// The legend-detail picker clamps this value to 0–2 before showing it.
    /// </summary>
    private int _sort, _sliceLabels, _legendDetail;
    private bool _donut, _explode, _useOther, _inclMissing;
    private double _startAngle, _holeSize;
    private bool _clockwise;
    private double _otherPct;

    // Small-slices summary chip.
    private StratumControlBar.LiveChipHandle? _smallSlicesChip;
    /// <summary>
    /// Queried under the "smallSlices" key by ActiveControlBarKey.
    /// </summary>
    private Native.ControlBarSummaries _summaries;

    /// <summary>Set while an inspector change re-renders the gallery.</summary>
    private bool _renderOnly;

    // Inspector series/legend config (computed in ComputeInspectorConfig).
    private List<InspectorSeriesRow>? _seriesKeysForInspector;
    /// <summary>
    /// Both inspector fields stay at their defaults until ComputeInspectorConfig runs.
    /// </summary>
    private bool _hasLegendForInspector;

    /// <summary>What the workbench exports: the chart, or the gallery grid in gallery mode.</summary>
    public override IChartImageSource Chart => _galleryActive ? _galleryView : _chart;

    public override string AnalysisId => _analysisId;

    /// <summary>
    /// Gallery mode: at least one gallery variable is bound.
    /// </summary>
    public override bool IsGalleryMode => _gallery.Count > 0;

    protected override Action<StackPanel>? InspectorDisplayOptions => host =>
    {
        host.Children.Add(StratumControlBar.ChipCheck("Donut", _donut, on => { _donut = on; Rebuild(); }));
        // The hole-size slider is only added while donut is on, so it appears once the options are
        // built again with donut set.
        if (_donut) host.Children.Add(StratumControlBar.ChipSlider("Hole Size", _holeSize, 0.1, 0.9, v => { _holeSize = v; Rebuild(); }));
        host.Children.Add(StratumControlBar.ChipCheck("Explode Largest", _explode, on => { _explode = on; Rebuild(); }));
        // The stored angle is a double but the stepper is integral: it is rounded and limited to
        // 0–345 in 15-degree steps.
        host.Children.Add(StratumControlBar.ChipStepper("Start Angle", (int)Math.Round(_startAngle), 0, 345, 15, v => { _startAngle = v; Rebuild(); }));
        host.Children.Add(StratumControlBar.ChipCheck("Clockwise", _clockwise, on => { _clockwise = on; Rebuild(); }));
        host.Children.Add(StratumControlBar.ChipPicker("Legend Detail", EngineConstants.PickerLabels("categoryLegendDetail"), Math.Clamp(_legendDetail, 0, 2), i => { _legendDetail = i; Rebuild(); }));
    };

    protected override void ReloadContent() => Rebuild();

    private int CategoryIndex()
    {
        // Returns -1 when no category column is bound.
        var name = _category.FirstOrDefault();
        return name is null ? -1 : PickIndex(name);
    }

    /// <summary>
    /// Compute the inspector's series rows and whether it shows a legend tab.
    /// </summary>
    private void ComputeInspectorConfig(int categoryIndex)
    {
        // Both values come from the data source for this analysis id rather than from the panel's
        // own fields.
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    public override bool InspectorVisible => _inspectorVisible;

    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    private void ToggleInspector(bool on)
    {
        // Repeat calls with the current state return early, so RaiseInspectorVisibility fires only
        // on a real change.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // Built and subscribed only once, so showing it again never attaches the handlers
            // twice; inserting at index 0 puts it ahead of the existing children in the DockPanel.
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, Dock.Right);
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            // Collapsed rather than removed, so the same instance and its subscriptions are reused
            // on the next show.
            _inspector.Visibility = Visibility.Collapsed;
            UpdateGalleryFocusRing();
        }
        RaiseInspectorVisibility(on);
    }

    private void OnInspectorChanged()
    {
        if (_galleryActive)
        {
            // A gallery holds several cards, so it is rebuilt in full; finally clears _renderOnly
            // even if Rebuild throws.
            _renderOnly = true; try { Rebuild(); } finally { _renderOnly = false; }
            if (_built) RaiseChanged();
            return;
        }
        // A single chart only needs a repaint.
        _chart.InvalidateVisual();
        // No Changed is raised before the first build has finished.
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

    private static readonly List<string> PieAnnotationKinds = new();

    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    /// <summary>Refresh the inspector in place while it is shown.</summary>
    private void RefreshInspectorStyle()
    {
        if (_inspectorVisible) _inspector?.Refresh();
    }

    /// <summary>Pie's binding property — the category column.</summary>
    private ISet<string> VariableSelectProperty() => _category;

    /// <summary>
    /// Each of these setters stores the value and rebuilds straight away, with no coalescing.
    /// </summary>
    private void OnSortChanged(int i) { _sort = i; Rebuild(); }

    private void OnSliceLabelsChanged(int i) { _sliceLabels = i; Rebuild(); }

    private string? ActiveControlBarKey() => _summaries.Get("smallSlices");

    private bool GetUseOther() => _useOther;

    private void SetUseOther(bool on) { _useOther = on; Rebuild(); }

    private double GetOtherPct() => _otherPct;

    private void SetOtherPct(double v) { _otherPct = v; Rebuild(); }

    private void SetInclMissing(bool on) { _inclMissing = on; Rebuild(); }

    /// <summary>
    /// False whenever the content host shows something other than the single chart.
    /// </summary>
    private bool ChartIsCurrent() => _contentHost.Content == _chart;

    private void OnAfterScopeCommit()
    {
        if (_built) RaiseChanged(); // a scope commit never raises Changed; keep the workbench in sync
        RefreshInspectorStyle();
    }

    /// <summary>
    /// Drawing and hit testing pass the same blank trailing arguments, so for one w×h the hit
    /// regions follow what was drawn.
    /// </summary>
    private List<DrawOp> PartitionDisplayList(double w, double h)
        => Ds.PieDisplayList(w, h, _analysisId, "", "", 0);

    /// <summary>
    /// The point px, py is in the same coordinate space as the w×h size.
    /// </summary>
    private List<Native.TooltipRow> PartitionHitTest(double px, double py, double w, double h)
        => Ds.PieHitTest(w, h, px, py, _analysisId, "", "", 0);
}
