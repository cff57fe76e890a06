/*
 * Holds the settings of a bubble chart analysis and connects the control-bar chips, the inspector
 * side panel and the context menu to them. Each setter stores its value in a field and then calls
 * Rebuild. Fit-code and per-group changes also rebuild the trend chip. Drawing, hit testing and
 * zoom-loupe geometry come from Ds calls keyed by _analysisId, with the current width and height
 * passed in. The inspector is created on first show and docked inside the chart area. Its edits
 * either re-render the gallery under a render-only flag or simply redraw the single chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Native;
using static StratumWin.Native.EngineConstants;

namespace StratumWin.Panels;

public sealed partial class BubblePanel : AnalysisPanel
{
    private static readonly List<string> BubbleAnnotationKinds = new() { "fit", "overallFit", "referenceLine" };

    private SingleChartNotes _notes;
    private readonly List<(string, int)> _axis;
    private readonly List<(string, int)> _numeric;
    private readonly List<(string, int)> _discrete;
    private readonly string _analysisId;
    private bool _galleryActive;
    private bool _built;
    private string _xName;
    private string _yName;
    private string _sizeName;
    private readonly HashSet<string> _partitions;
    private readonly HashSet<string> _gallery;
    private int _fitCode;
    private double _smooth;
    private string _refLines;
    private bool _logX;
    private bool _logY;
    private bool _fitPerGroup;
    private bool _fitShowOverall;
    private int _sizeModeCode;
    private int _minDiameter;
    private int _maxDiameter;
    private List<ScatterFitInfo> _fits;
    private StratumControlBar.LiveChipHandle _trendChip;
    private StratumControlBar.LiveChipHandle _refLinesChip;

    // The last-measured fit summaries for the control bar.
    private ControlBarSummaries _summaries;

    // True while an inspector change re-renders the gallery.
    private bool _renderOnly;

    // Series rows for the inspector, and whether its legend tab shows.
    private List<InspectorSeriesRow> _seriesKeysForInspector;
    private bool _hasLegendForInspector;

    private int _galleryCols;

    /// <summary>
    /// The pool argument is not consulted; the name comes from SavedName by index alone.
    /// </summary>
    private string SavedNameFor(int idx, List<(string, int)> pool) => SavedName(idx);
    private ISet<string> GallerySelection() => _gallery;
    private ISet<string> PartitionSelection() => _partitions;

    /// <summary>
    /// Each chip writes its field, calls Rebuild and then update. A stored size mode outside the
    /// label list is clamped into range, so code 7 with three labels shows index 2.
    /// </summary>
    private void AddSizeChips(StackPanel list, Action update)
    {
        // Scale picks the marker-size mode; Min Size steps from 2 to 60 and
        // Max Size from 8 to 120, one point at a time.
        list.Children.Add(StratumControlBar.ChipPicker("Scale",
            EngineConstants.PickerLabels("bubbleSizeMode"),
            Math.Clamp(_sizeModeCode, 0, EngineConstants.PickerLabels("bubbleSizeMode").Count - 1),
            i => { _sizeModeCode = i; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipStepper("Min Size", _minDiameter, 2, 60, 1,
            v => { _minDiameter = v; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipStepper("Max Size", _maxDiameter, 8, 120, 1,
            v => { _maxDiameter = v; Rebuild(); update(); }));
    }

    private bool IsCurrentFit(ScatterFitInfo f) => f.Code == _fitCode;
    private string TrendSummary() => _summaries.Get("trend");

    /// <summary>
    /// The per-group option is offered only when at least one partition is selected, since the flag
    /// passed is _partitions.Count &gt; 0. The lambdas here match SetFitCode, SetSmooth,
    /// SetFitPerGroup and SetFitShowOverall below.
    /// </summary>
    private void AddTrendRows(StackPanel list) => StratumControlBar.TrendFitRows(
        list, _fits, _fitCode,
        c => { _fitCode = c; Rebuild(); _trendChip?.Rebuild(); },
        _smooth,
        v => { _smooth = v; Rebuild(); },
        _fitPerGroup,
        on => { _fitPerGroup = on; Rebuild(); _trendChip?.Rebuild(); },
        _partitions.Count > 0,
        0, null, false, null,
        _fitShowOverall,
        on => { _fitShowOverall = on; Rebuild(); });

    /// <summary>
    /// Fit-code and per-group changes also rebuild the trend chip. Smoothing and show-overall
    /// changes only call Rebuild.
    /// </summary>
    private void SetFitCode(int c) { _fitCode = c; Rebuild(); _trendChip?.Rebuild(); }
    private void SetSmooth(double v) { _smooth = v; Rebuild(); }
    private void SetFitPerGroup(bool on) { _fitPerGroup = on; Rebuild(); _trendChip?.Rebuild(); }
    private void SetFitShowOverall(bool on) { _fitShowOverall = on; Rebuild(); }
    private string GetRefLines() => _refLines;
    private void SetRefLines(string t) { _refLines = t; Rebuild(); }
    private string RefLinesSummary() => _summaries.Get("refLines");

    /// <summary>
    /// Compares by reference, so any other element placed in the content host gives false.
    /// </summary>
    private bool IsChartShown() => ReferenceEquals(_contentHost.Content, _chart);

    private void OnChartRendered()
    {
        // Renders that happen before _built is set raise no change notification. The inspector is
        // refreshed in either case.
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }

    private void CloseInspector() => SetInspectorVisible(false);

    /// <summary>
    /// Follows _galleryActive, while IsGalleryMode follows the gallery selection count, so the two
    /// can differ.
    /// </summary>
    public override IChartImageSource Chart => _galleryActive ? _galleryView : _chart;

    public override string AnalysisId => _analysisId;
    /// <summary>
    /// Any non-empty gallery selection counts as gallery mode.
    /// </summary>
    public override bool IsGalleryMode => _gallery.Count > 0;

    /// <summary>
    /// Pins a value to the unit range: 1.4 becomes 1 and -0.2 becomes 0.
    /// </summary>
    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    /// <summary>Refreshes the inspector while it is showing.</summary>
    private void RefreshInspectorStyle()
    {
        if (!_inspectorVisible) return;
        _inspector?.Refresh();
    }

    // ----- Context menu -----------------------------------------------------

    private ContextMenu BuildChartContextMenu()
    {
        var menu = new ContextMenu();
        // CardMenu owns the shared chart commands for every panel; the notes
        // editor rides this per-panel menu.
        CardMenu.AddCardActions(menu, this);
        menu.Items.Add(new Separator());
        _notes.AttachTo(menu);
        return menu;
    }

    // ----- Setting changes --------------------------------------------------

    protected override void ReloadContent() => Rebuild();

    private void ComputeInspectorConfig(string partCsv)
    {
        // Series rows and legend visibility are both read from Ds for this analysis only.
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    // ----- Inspector --------------------------------------------------------

    public override bool InspectorVisible => _inspectorVisible;
    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    private void ToggleInspector(bool on)
    {
        // Asking for the current state returns early, so no visibility event is raised for it.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            if (_inspector == null)
            {
                // Handlers are attached only inside this one-time creation branch, so showing the
                // panel again never subscribes them twice.
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += CloseInspector;
                _inspector.Changed += OnInspectorChanged;
                // A tile click retargets what the inspector edits; the ring has
                // to follow it.
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, System.Windows.Controls.Dock.Right);
                // DockPanel lays out children in order, so inserting at index 0 lets the
                // right-docked inspector claim its edge before the other children.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            // Hiding the inspector also refreshes the gallery focus ring.
            UpdateGalleryFocusRing();
        }
        // Raised on both show and hide.
        RaiseInspectorVisibility(on);
    }

    private void OnInspectorChanged()
    {
        if (_galleryActive)
        {
            // The finally block clears _renderOnly even if Rebuild throws, so later rebuilds do
            // not run as render-only.
            _renderOnly = true;
            try { Rebuild(); } finally { _renderOnly = false; }
            if (_built) RaiseChanged();
        }
        else
        {
            // A single chart only needs a redraw, not a rebuild, after a style edit.
            _chart.InvalidateVisual();
            if (_built) RaiseChanged();
        }
    }

    // ----- Zoom loupe -------------------------------------------------------

    private bool SupportsLoupe() => Ds.SupportsZoomLoupe(_analysisId);

    /// <summary>
    /// Loupe rectangles are recomputed from whatever width and height the chart supplies at drag
    /// time.
    /// </summary>
    private void EnableLoupeDrag() => _chart.EnableLoupePanelDrag((w, h) => Ds.BubbleLoupeRects(w, h, _analysisId));

    private string LoupeGeometry(double w, double h) => Ds.BubbleZoomGeometry(_analysisId, w, h);

    /// <summary>
    /// Display list and hit test take the same trailing "", "" and 0 arguments. The hit test also
    /// adds the pointer position px, py.
    /// </summary>
    private List<DrawOp> ChartDisplayList(double w, double h) => Ds.BubbleDisplayList(w, h, _analysisId, "", "", 0);

    private List<TooltipRow> ChartHitTest(double px, double py, double w, double h) => Ds.BubbleHitTest(w, h, px, py, _analysisId, "", "", 0);
}
