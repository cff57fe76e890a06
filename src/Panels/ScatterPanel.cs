using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Native;
using StratumWin.Controls;
using StratumWin.Model;
using static StratumWin.Controls.StratumControlBar;

namespace StratumWin.Panels;

/// <summary>
/// The scatter-plot card, rendered in WPF.
///</summary>
public sealed partial class ScatterPanel : AnalysisPanel
{
    private SingleChartNotes _notes;

    // Column lists by role.
    readonly List<(string Name, int Index)> _axis = new(),
        _numeric = new(), _discrete = new();
    readonly string _analysisId;
    bool _galleryActive;
    // True once the chart has been built, so later changes raise Changed.
    bool _built;
    readonly HashSet<string> _xs = new(), _ys = new();
    readonly HashSet<string> _partitions = new();
    readonly HashSet<string> _gallery = new();
    int _fitCode;
    double _smooth;
    string _refLines;
    bool _logX, _logY, _symbolsByGroup;
    bool _fitPerGroup;
    bool _matrix;
    bool _marginals;
    bool _connect, _corrPerGroup;
    bool _endMarkers, _seriesLabels, _fitShowOverall, _corrShowOverall;
    int _arrows, _orderByCol, _corrMask;
    List<ScatterFitInfo> _fits = new();
    // Kept so the matrix toggle can be disabled when it cannot draw.
    CheckBox _matrixToggle;
    Controls.StratumControlBar.LiveChipHandle _layoutChip, _trendChip, _corrChip, _refLinesChip;
    // Each chip's value text.
    ControlBarSummaries _summaries;
    Controls.ColumnPickerHandle _xPicker, _yPicker, _varsPicker;
    readonly HashSet<string> _vars = new();
    bool _renderOnly;
    List<InspectorSeriesRow> _seriesKeysForInspector;
    bool _hasLegendForInspector;
    int _galleryCols = 2;
    readonly ChartRoleBinding _roles;

    // The matrix size key the user approved; the next Rebuild honors it.
    string _approvedMatrixSizeKey;

    /// <inheritdoc/>
    public override IChartImageSource Chart => _galleryActive ? _galleryView : _chart;

    public override string AnalysisId => _analysisId;

    /// <summary>
    /// True with several X and/or Y columns, or with gallery facets.
    /// </summary>
    public override bool IsGalleryMode => _xs.Count > 1 || _ys.Count > 1 || _gallery.Count > 0;

    /// <inheritdoc/>
    public override string SidebarTitle(string baseTitle) =>
        MatrixActive ? Loc.Fill("%@ Matrix", baseTitle) : base.SidebarTitle(baseTitle);

    static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    void RefreshInspectorStyle()
    {
        if (_inspectorVisible) _inspector?.Refresh();
    }

    private ContextMenu BuildChartContextMenu()
    {
        ContextMenu m = new();
        CardMenu.AddCardActions(m, this);
        m.Items.Add(new Separator());
        _notes.AttachTo(m);
        return m;
    }

    // A matrix needs at least two variables to mean anything.
    bool MatrixCanDraw => MatrixVariableCount > 1;

    /// <summary>
    /// True only when the matrix toggle is on AND there are enough variables
    /// to draw one, so a matrix card with fewer than two variables keeps
    /// behaving like a normal scatter card.
    /// </summary>
    bool MatrixActive => _matrix && MatrixVariableCount > 1;

    void UpdateCorrelationChip()
    {
        if (_corrChip == null) return;
        // The correlation chip is enabled only where the data source reports correlations are
        // drawn, which is a single chart with a side legend.
        bool drawn = Ds.ScatterCorrelationsAreDrawn(_analysisId);
        // An unavailable chip refuses its own click, so the tooltip carries the reason.
        _corrChip.Button.IsEnabled = drawn;
        ToolTipService.SetShowOnDisabled(_corrChip.Button, true);
        _corrChip.Button.ToolTip = Loc.T(drawn
            ? "Show Pearson, Spearman, and/or Kendall correlation — each with its p-value — in the legend."
            : "Correlations appear in a single chart's side legend, which a gallery or matrix does not have.");
    }

    /// <summary>X and Y combined, deduped — the matrix's variable count.</summary>
    int MatrixVariableCount => _xs.Union(_ys).Count();

    /// <summary>Name-sorted variable list, for detecting when an approval once covered a different matrix.</summary>
    string MatrixSizeKey => string.Join(",", _xs.Union(_ys).OrderBy(n => n, StringComparer.Ordinal));

    /// <summary>
    /// Keeps <see cref="_vars"/> exactly "the union of X and Y".
    /// </summary>
    void SyncMatrixVariables()
    {
        _vars.Clear();
        _vars.UnionWith(_xs);
        _vars.UnionWith(_ys);
    }

    /// <summary>
    /// The variable list is resynced before the picker refreshes, so the Variables picker shows the
    /// current X and Y columns when Matrix is turned on.
    /// </summary>
    void UpdateControlVisibility()
    {
        // The matrix toggle enables only when there are at least two variables.
        SetAvailable(_matrixToggle, MatrixCanDraw, null);

        if (_matrix)
        {
            SyncMatrixVariables();
            _varsPicker?.Refresh();
        }

        // Hide or show X/Y/Variables, never enable/disable.
        SetShown(_xPicker?.Button, !_matrix);
        SetShown(_yPicker?.Button, !_matrix);
        SetShown(_varsPicker?.Button, _matrix);
    }

    void BuildLayoutRows(StackPanel list)
    {
        var marginButton = ChipCheck("Marginal Histograms", _marginals, on =>
        {
            _marginals = on;
            Rebuild();
        });
        marginButton.IsEnabled = !MatrixActive;
        marginButton.ToolTip = MatrixActive
            ? Loc.T("Marginal histograms need margins outside the plot to draw in. A matrix cell has none, so they are unavailable while Matrix is on.")
            : Loc.T("Draws a pooled histogram of X across the top and Y down the right edge of each plot. In Gallery, each facet shows its own subset's distribution.");
        list.Children.Add(marginButton);

        var connectButton = ChipCheck("Connect Points", _connect, on =>
        {
            _connect = on;
            Rebuild();
            _layoutChip?.Rebuild();
        });
        connectButton.IsEnabled = !MatrixActive;
        connectButton.ToolTip = MatrixActive
            ? Loc.T("A trajectory follows one pair of axes. A matrix cell is a different pair in every tile, so Connect Points is unavailable while Matrix is on.")
            : Loc.T("Joins each series' points into a line following the Order By variable — a trajectory. With a partition, each group gets its own path.");
        list.Children.Add(connectButton);

        // Order By, Arrows and the marker options only mean something for a trajectory, so they
        // appear only while Connect Points is on.
        if (_connect)
        {
            // Picker index 0 is Row Order, so each axis column sits one above its list position.
            List<string> orderChoices = new() { Loc.T("Row Order") };
            orderChoices.AddRange(_axis.ConvertAll(v => v.Name));

            // An order column that is no longer in the axis list is not found, so the picker falls
            // back to Row Order.
            int chosen = _axis.FindIndex(v => v.Index == _orderByCol);
            var orderPicker = ChipPicker("Order By",
                orderChoices, chosen < 0 ? 0 : chosen + 1, SetOrder);
            orderPicker.IsEnabled = !MatrixActive;
            list.Children.Add(orderPicker);

            var arrowPicker = ChipPicker("Arrows", EngineConstants.PickerLabels("trajectoryArrows"), _arrows, i =>
            {
                _arrows = i;
                Rebuild();
            });
            arrowPicker.IsEnabled = !MatrixActive;
            list.Children.Add(arrowPicker);

            var endMarkers = ChipCheck("Start & End Markers", _endMarkers, on =>
            {
                _endMarkers = on;
                Rebuild();
            });
            endMarkers.IsEnabled = !MatrixActive;
            endMarkers.ToolTip = Loc.T("Rings each trajectory's first point and fills its last, so you can tell where a path begins and ends.");
            list.Children.Add(endMarkers);

            var seriesLabels = ChipCheck("Series Labels", _seriesLabels, on =>
            {
                _seriesLabels = on;
                Rebuild();
            });
            // Series labels name per-group trajectories, so without a partition there is nothing
            // to label and the option is disabled with a reason.
            seriesLabels.IsEnabled = !MatrixActive && _partitions.Count > 0;
            seriesLabels.ToolTip = _partitions.Count > 0
                ? Loc.T("Names each trajectory at its last point, in its series' color.")
                : Loc.T("Series Labels names each group's trajectory. Choose a Partition to draw one trajectory per group.");
            list.Children.Add(seriesLabels);
        }
    }

    /// <summary>
    /// Per-series display options surfaced in the inspector's Series tab.
    /// </summary>
    protected override Action<StackPanel> InspectorDisplayOptions => host =>
    {
        // Symbols by Group has groups to tell apart only when a partition is set, so the option is
        // offered only then.
        if (_partitions.Count > 0)
        {
            host.Children.Add(ChipCheck("Symbols by Group", _symbolsByGroup, on =>
            {
                _symbolsByGroup = on;
                Rebuild();
            }));
        }
    };

    protected override void ReloadContent()
    {
        Rebuild();
    }

    /// <summary>
    /// Refresh the inspector's Series key rows and whether it has a legend.
    /// </summary>
    private void ComputeInspectorConfig(string partCsv)
    {
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    /// <summary>Whether the inspector is showing.</summary>
    public override bool InspectorVisible => _inspectorVisible;

    /// <summary>Show or hide the inspector explicitly (a no-op if already so).</summary>
    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    /// <summary>
    /// Repeated calls with the same state return early, so handlers are never attached twice and
    /// visibility is not raised again.
    /// </summary>
    private void ToggleInspector(bool on)
    {
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // The inspector is created once and then only collapsed or shown, so its handlers stay
            // attached and its state is kept between openings.
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId)
                {
                    DisplayOptions = InspectorDisplayOptions,
                };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                // Switching scope changes which card is displayed; the ring
                // only mirrors the displayed card, so it re-syncs here too.
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, Dock.Right);
                // Inserted first so the right-docked inspector claims its edge before the chart
                // fills the rest of the area.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            // Once the inspector is hidden no card is singled out, so the gallery focus ring is
            // resynced.
            UpdateGalleryFocusRing();
        }
        RaiseInspectorVisibility(on);
    }

    private void OnInspectorChanged()
    {
        // In gallery mode the inspector change is repainted through Rebuild with _renderOnly set,
        // and the finally clears the flag even if Rebuild throws, so a later inspector change or
        // user action still gets a full rebuild.
        if (_galleryActive)
        {
            // Repaint only. Re-entrancy guard: see _renderOnly.
            _renderOnly = true;
            try { Rebuild(); }
            finally { _renderOnly = false; }
            if (_built) RaiseChanged();
            return;
        }

        // A single chart only needs a repaint for a style change; Changed is raised only after the
        // first build so that setting up the inspector does not mark the card as modified.
        _chart.InvalidateVisual();
        if (_built) RaiseChanged();
    }

    private static readonly List<string> ScatterAnnotationKinds = new()
    {
        "fit", "overallFit", "referenceLine", "marginalHistogram"
    };

    /// <summary>
    /// In a matrix every variable is paired with every other, so X and Y both become the full
    /// variable set.
    /// </summary>
    void ApplyVariablesToAxes()
    {
        _xs.Clear();
        _xs.UnionWith(_vars);
        _ys.Clear();
        _ys.UnionWith(_vars);
        Rebuild();
    }

    void SetMatrix(bool on) { _matrix = on; Rebuild(); }

    ISet<string> ExcludedFromPartition() => _roles.Excluded("partition");

    ISet<string> ExcludedFromGallery() => _roles.Excluded("gallery");

    string LayoutSummary() => _summaries.Get("layout");

    bool IsSelectedFit(ScatterFitInfo f) => f.Code == _fitCode;

    string TrendSummary() => _summaries.Get("trend");

    void BuildTrendRows(StackPanel list)
    {
        TrendFitRows(list, _fits, _fitCode, c =>
        {
            // Changing the fit or per-group choice rebuilds the trend chip too, because its
            // summary text depends on them.
            _fitCode = c;
            Rebuild();
            _trendChip?.Rebuild();
        }, _smooth, v =>
        {
            _smooth = v;
            Rebuild();
        }, _fitPerGroup, on =>
        {
            _fitPerGroup = on;
            Rebuild();
            _trendChip?.Rebuild();
        }, _partitions.Count > 0, 0, null, false, null, _fitShowOverall, on =>
        {
            _fitShowOverall = on;
            Rebuild();
        });
    }

    void SetFitCode(int c)
    {
        _fitCode = c;
        Rebuild();
        _trendChip?.Rebuild();
    }

    void SetSmoothing(double v) { _smooth = v; Rebuild(); }

    void SetFitPerGroup(bool on)
    {
        _fitPerGroup = on;
        Rebuild();
        _trendChip?.Rebuild();
    }

    void SetFitShowOverall(bool on) { _fitShowOverall = on; Rebuild(); }

    string CorrelationSummary() => _summaries.Get("correlation");

    void SetCorrPerGroup(bool on)
    {
        _corrPerGroup = on;
        Rebuild();
        _corrChip?.Rebuild();
    }

    void SetCorrShowOverall(bool on) { _corrShowOverall = on; Rebuild(); }

    string GetRefLines() => _refLines;

    void SetRefLines(string t) { _refLines = t; Rebuild(); }

    string RefLinesSummary() => _summaries.Get("refLines");

    bool IsChartShown() => _contentHost.Content == _chart;

    void OnChartStyleChanged()
    {
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }

    bool SupportsLoupe() => Ds.SupportsZoomLoupe(_analysisId);

    void EnableLoupeDrag() =>
        _chart.EnableLoupePanelDrag((w, h) => Ds.ScatterLoupeRects(w, h, _analysisId));

    string ZoomGeometry(double w, double h) => Ds.ScatterZoomGeometry(_analysisId, w, h);

    /// <summary>
    /// Show or hide a control-strip item. A toggle chip is hidden itself;
    /// any other control hides its wrapper parent.
    /// </summary>
    internal static void SetShown(FrameworkElement c, bool show)
    {
        var v = show ? Visibility.Visible : Visibility.Collapsed;
        if (c is System.Windows.Controls.Primitives.ToggleButton)
        {
            c.Visibility = v;
            return;
        }
        // Null input is ignored; a control with no FrameworkElement parent is hidden directly.
        if (c?.Parent is FrameworkElement wrapper)
            wrapper.Visibility = v;
        else if (c != null)
            c.Visibility = v;
    }

    /// <summary>
    /// Availability slot (IsEnabled + an optional explanatory tip): a chip whose
    /// action can't do anything right now reads as unavailable with a reason.
    /// </summary>
    internal static void SetAvailable(FrameworkElement c, bool on, string tip = null)
    {
        if (c == null) return;
        c.IsEnabled = on;
        // A null tip leaves any existing tooltip in place rather than clearing it.
        if (tip != null) c.ToolTip = tip;
    }

    void SetMarginals(bool on) { _marginals = on; Rebuild(); }

    void SetConnect(bool on)
    {
        _connect = on;
        Rebuild();
        _layoutChip?.Rebuild();
    }

    void SetArrows(int i) { _arrows = i; Rebuild(); }

    void SetEndMarkers(bool on) { _endMarkers = on; Rebuild(); }

    void SetSeriesLabels(bool on) { _seriesLabels = on; Rebuild(); }

    List<DrawOp> DisplayList(double w, double h) =>
        Ds.ScatterDisplayList(w, h, _analysisId, "", "", 0);

    List<TooltipRow> HitTest(double px, double py, double w, double h) =>
        Ds.ScatterHitTest(w, h, px, py, _analysisId, "", "", 0);

    void CloseInspector() => SetInspectorVisible(false);
}
