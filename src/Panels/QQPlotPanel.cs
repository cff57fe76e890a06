/*
 * Holds the state of a Q-Q plot panel and turns it into calls on the native dataset: the chosen
 * distribution code, the parameter, partition and page-by selections, and a set of display and
 * overlay toggles. The toggles are packed into one bitmask by ComputeFlags, and most edits end in
 * Rebuild so the plot is redrawn from the current fields. Overlay choices are filtered by the
 * distribution through Dataset.QQOverlayKeys. The chart inspector is created on first show, then
 * only hidden or shown, and its edits either redraw the single chart or re-render every gallery
 * tile. Single-chart drawing and hit testing both go to Ds with the analysis id.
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
using SkiaSharp;

namespace StratumWin.Panels;

/// <summary>Q-Q plot panel: distribution / parameters (multi-pick) / partitions (group-by) / gallery (page-by) →
/// a single chart or a paged gallery grid, with the shared Chart-inspector display options and overlay toggles.</summary>
public sealed partial class QQPlotPanel : AnalysisPanel
{
    // Notes pill in the shared control strip.
    private SingleChartNotes _notes;
    private readonly List<(string Label, int Code)> _axis, _discrete;   // qq axisDistributions / discreteCategories (shared vocab)
    private readonly string _analysisId;
    private bool _galleryActive;
    private bool _built;
    private readonly HashSet<string> _params;
    private readonly HashSet<string> _partitions;
    private readonly HashSet<string> _gallery;   // page-by selections
    /// <summary>
    /// Distribution code taken from a QQDistInfo.Code, not a list index; 5 marks a probability plot
    /// and 6 marks parameter-versus-parameter.
    /// </summary>
    private int _dist;
    /// <summary>
    /// Each of these toggles, and those on the next three lines, maps to one bit in ComputeFlags.
    /// </summary>
    private bool _vertParam, _distAxisScale, _probLogAxis, _inclMissing;
    private bool _ci, _refLine, _line45, _subGroupSymbols;
    private bool _quartileLine, _lsLine;                                   // GoF displays
    private bool _detrended, _gof;                                         // GoF toggles
    private List<QQDistInfo> _dists;                                       // distribution list from the native side
    /// <summary>
    /// Must stay equal to the literal tested by IsParamVsParam, or the disabled-distribution rule
    /// and the param-vs-param views will disagree.
    /// </summary>
    private const int ParamVsParamCode = 6;                                // param-vs-param distribution code

    private System.Windows.Controls.Primitives.ToggleButton _paramsButton;
    private CheckBox _inclMissingToggle;
    private StratumControlBar.LiveChipHandle _overlaysChip;
    private ControlBarSummaries _summaries;
    /// <summary>
    /// True only while OnInspectorChanged re-renders gallery tiles; a finally block clears it
    /// again.
    /// </summary>
    private bool _renderOnly;
    private List<InspectorSeriesRow> _seriesKeysForInspector;
    private bool _hasLegendForInspector;
    private int _galleryCols;
    private readonly ChartRoleBinding _roles;

    private static readonly List<string> QQAnnotationKinds = new List<string> { "identity", "referenceLine", "confidenceBand" };

    bool IsProbPlot => _dist == 5;
    bool IsParamVsParam => _dist == 6;

    /// <summary>
    /// SelectDist resets the pill title from this label, because the text depends on the
    /// distribution.
    /// </summary>
    string ParamsLabel => IsParamVsParam ? "Params (2)" : "Parameters";

    public override Charts.IChartImageSource Chart => _galleryActive ? _galleryView : _chart;
    public override string AnalysisId => _analysisId;
    /// <summary>
    /// Two or more parameters alone are enough for gallery mode, even with no page-by selection.
    /// </summary>
    public override bool IsGalleryMode => _params.Count > 1 || _gallery.Count > 0;
    private static double Clamp01(double v) => Math.Clamp(v, 0.0, 1.0);

    // Re-sync the open inspector after a style write.
    private void RefreshInspectorStyle()
    {
        if (_inspectorVisible)
            _inspector?.Refresh();
    }
    /// <summary>
    /// With the parameter on the vertical axis the values run along x, so the style key swaps with
    /// _vertParam.
    /// </summary>
    private string ProbAxisKey => _vertParam ? "xAxis" : "yAxis";   // the chart's value axis
    private bool ProbAxisLogScale()
    {
        bool v = false;
        // Gives false when the style is null, the axis entry is missing or not an object, or
        // logScale is absent, not a boolean or false.
        return (ReadStyle()?[ProbAxisKey] as System.Text.Json.Nodes.JsonObject)?["logScale"] is System.Text.Json.Nodes.JsonValue jv && jv.TryGetValue(out v) && v;
    }

    // Chart context menu: the shared card actions plus the notes toggle.
    ContextMenu BuildChartContextMenu()
    {
        // Card actions come first, then a separator, then the notes item, so the notes toggle
        // always sits last.
        var menu = new ContextMenu();
        CardMenu.AddCardActions(menu, this);
        menu.Items.Add(new Separator());
        _notes.AttachTo(menu);   // StratumKit notes controller
        return menu;
    }

    void UpdateControlVisibility()
    {
        // Including missing values only matters when rows are grouped or paged, so the checkbox
        // hides otherwise.
        bool hasSelection = _partitions.Count > 0 || _gallery.Count > 0;
        SetShown(_inclMissingToggle, hasSelection);
        // A null chip passes a null button, which SetShown ignores.
        SetShown(_overlaysChip?.Button, OverlayRows().Count > 0);   // Overlays pill (auto-hides on 0 pickable)
    }

    // Overlay rows relevant to the current distribution (Dataset.QQOverlayKeys).
    private List<(string Label, bool Shown, Action<bool> Set)> OverlayRows()
    {
        // Keys keep the order Dataset.QQOverlayKeys returns, and keys with no case are skipped;
        // each setter only assigns its field, so whoever calls it must rebuild.
        var rows = new List<(string, bool, Action<bool>)>();
        foreach (var key in Dataset.QQOverlayKeys(_dist))
        {
            switch (key)
            {
                case "refLine":
                    rows.Add(("Reference Lines (5/50/95)", _refLine, on => { _refLine = on; }));
                    break;
                case "quartileLine":
                    // Distinct from refLine: this is the single reference line on flag 256, while
                    // refLine draws the 5/50/95 lines on flag 32.
                    rows.Add(("Reference Line", _quartileLine, on => { _quartileLine = on; }));
                    break;
                case "lsLine":
                    rows.Add(("LS Line", _lsLine, on => { _lsLine = on; }));
                    break;
                case "ci":
                    rows.Add(("Confidence Band", _ci, on => { _ci = on; }));
                    break;
                case "detrended":
                    rows.Add(("Detrended", _detrended, on => { _detrended = on; }));
                    break;
                case "gof":
                    rows.Add(("Goodness of Fit", _gof, on => { _gof = on; }));
                    break;
                case "diagonal":
                    rows.Add(("45° Line", _line45, on => { _line45 = on; }));
                    break;
            }
        }
        return rows;
    }

    /// <summary>
    /// Adds chips only for options that apply to the current distribution and selections; each
    /// handler stores the value and rebuilds.
    /// </summary>
    protected override Action<StackPanel>? InspectorDisplayOptions => (host) =>
    {
        if (!IsParamVsParam)   // param-vs-param has no parameter axis to flip
            host.Children.Add(StratumControlBar.ChipCheck("Show Parameter on Vertical Axis", _vertParam, (on) => { _vertParam = on; Rebuild(); }));
        // Probability and param-vs-param plots get no distribution-axis-scale option.
        if (!IsProbPlot && !IsParamVsParam)
            host.Children.Add(StratumControlBar.ChipCheck("Use Distribution Axis Scale", _distAxisScale, (on) => { _distAxisScale = on; Rebuild(); }));
        // Log probability axis — probability plots only; initializes from the current style.
        if (IsProbPlot)
            host.Children.Add(StratumControlBar.ChipCheck("Log Probability Axis", _probLogAxis || ProbAxisLogScale(), (on) => { _probLogAxis = on; SetProbAxisLogScale(on); Rebuild(); RefreshInspectorStyle(); }));
        // Group symbols need at least one partition to group by.
        if (_partitions.Count > 0)
            host.Children.Add(StratumControlBar.ChipCheck("Symbols by Group", _subGroupSymbols, (on) => { _subGroupSymbols = on; Rebuild(); }));
    };

    // Native Q-Q display flag bits.
    private int ComputeFlags()
    {
        // Combines the toggles into one integer, e.g. vertical parameter, confidence band and 45°
        // line give 1 | 16 | 64 = 81; the order of the tests does not change the result.
        int f = 0;
        if (_vertParam) f |= 1;               // vertical parameter
        if (_distAxisScale) f |= 2;           // distribution axis scale
        if (_probLogAxis) f |= 4;             // probability log axis
        if (_inclMissing) f |= 8;             // missing-value inclusion
        if (_ci) f |= 16;                    // confidence-interval overlay
        if (_refLine) f |= 32;               // 5/50/95 reference lines
        if (_line45) f |= 64;                // 45°/identity line
        if (_quartileLine) f |= 256;          // reference line
        if (_lsLine) f |= 512;                // least-squares line
        if (_detrended) f |= 1024;            // detrended
        if (_gof) f |= 2048;                  // goodness-of-fit
        if (_subGroupSymbols) f |= 128;       // symbols by group
        return f;
    }

    protected override void ReloadContent() => Rebuild();

    /// <summary>
    /// Caches the series rows and the legend flag so the inspector can be configured without
    /// querying again.
    /// </summary>
    private void ComputeInspectorConfig(string partCsv)
    {
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    public override bool InspectorVisible => _inspectorVisible;
    public override void SetInspectorVisible(bool on) => ToggleInspector(on);   // idempotent chart-inspector add/remove

    private void ToggleInspector(bool on)
    {
        // Repeat calls with the same state do nothing.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // The inspector is built and wired once and then reused, so its event handlers are
            // attached only once.
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += UpdateGalleryFocusRing;   // gallery focus ring tracks the selected panel
                System.Windows.Controls.DockPanel.SetDock(_inspector, Dock.Right);
                // DockPanel lays out children in order, so index 0 lets the inspector take its
                // right-hand strip before the content fills the rest.
                _chartArea.Children.Insert(0, _inspector);   // before content
            }
            _inspector.Visibility = Visibility.Visible;
            // Runs on every show so the inspector matches the current analysis.
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            UpdateGalleryFocusRing();   // no ring without the inspector
        }
        // Raised for both showing and hiding, after the visibility change is done.
        RaiseInspectorVisibility(on);
    }

    // Plot-affecting inspector edit: re-render in place.
    private void OnInspectorChanged()
    {
        // Gallery tiles each render their own plot, so all of them are rebuilt with _renderOnly
        // set; changes are announced only once the panel is built.
        if (_galleryActive) { _renderOnly = true; try { Rebuild(); } finally { _renderOnly = false; } if (_built) RaiseChanged(); return; }   // gallery: re-render every tile
        // A single chart just redraws from the display list.
        _chart.InvalidateVisual();
        if (_built) RaiseChanged();
    }

    private ISet<string> ExcludedParameters() => _roles.Excluded("parameters");
    private ISet<string> ExcludedPartitions() => _roles.Excluded("partition");
    private ISet<string> ExcludedGallery() => _roles.Excluded("gallery");

    private bool IsCurrentDist(QQDistInfo d) => d.Code == _dist;

    private void SelectDist(int i)
    {
        // Stores the code, so the selection is kept by distribution and not by position in _dists.
        _dist = _dists[i].Code;
        ControlBarFace.SetPillTitle(_paramsButton, ParamsLabel);
        Rebuild();
    }

    // Param-vs-param needs exactly two parameters.
    private bool IsDistDisabled(int i) => _dists[i].Code == ParamVsParamCode && _params.Count != 2;

    private void SetIncludeMissing(bool on)
    {
        _inclMissing = on;
        Rebuild();
    }

    private string OverlaysSummary() => _summaries.Get("overlays");

    /// <summary>
    /// True only when the single chart, not the gallery or other content, is the host's content.
    /// </summary>
    private bool IsChartShown() => _contentHost.Content == _chart;

    private void OnStyleEdited()
    {
        // Style edits made before the panel is built raise no change.
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }

    private bool SupportsZoomLoupe() => Ds.SupportsZoomLoupe(_analysisId);

    private void EnableLoupeDrag()
    {
        // Loupe rectangles are asked for at the current chart size on each drag.
        _chart.EnableLoupePanelDrag((w, h) => Ds.QQLoupeRects(w, h, _analysisId));
    }

    private string ZoomGeometry(double w, double h) => Ds.QQZoomGeometry(_analysisId, w, h);

    internal static void SetShown(FrameworkElement c, bool show)
    {
        var vis = show ? Visibility.Visible : Visibility.Collapsed;
        // A checkbox or pill (any toggle) is hidden by itself. Other controls hide through their
        // parent so any label wrapper goes too; a null control is ignored.
        if (c is System.Windows.Controls.Primitives.ToggleButton)
        {
            c.Visibility = vis;
            return;
        }
        // Hiding the parent also hides any sibling label inside it.
        if (c?.Parent is FrameworkElement parent)
        {
            parent.Visibility = vis;
            return;
        }
        if (c != null)
            c.Visibility = vis;
    }

    /// <summary>
    /// Single-chart drawing uses the same empty strings and zero as SingleHitTest, so tooltips
    /// match what is drawn; note the two calls take size and point in different orders.
    /// </summary>
    private List<DrawOp> SingleDisplayList(double w, double h) => Ds.QQDisplayList(w, h, _analysisId, "", "", 0);

    private List<TooltipRow> SingleHitTest(double px, double py, double w, double h) => Ds.QQHitTest(w, h, px, py, _analysisId, "", "", 0);
}
