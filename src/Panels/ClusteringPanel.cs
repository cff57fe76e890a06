/*
 * Holds the clustering card's option state: method, distance, linkage, view, axis mode, k-means
 * model values and variable choices. It shows or hides the option chips to match that state, opens
 * and closes the chart inspector on demand, and builds the chart's context menu. It also makes the
 * stepper controls that commit model values and rebuild. The chart hooks at the end pass the
 * card's analysis id and the current size to the dataset's clustering calls.
 */
using Microsoft.Win32;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace StratumWin.Panels;

/// <summary>
/// Clustering results card (k-means / hierarchical): the cluster chart plus model and display option
/// chips. The chart's context menu carries the k-means drill-down to cluster centers and the card actions.
/// </summary>
public sealed partial class ClusteringPanel : AnalysisPanel
{
    // Picker labels come from the engine's vocabulary.
    private static List<string> Methods => EngineConstants.PickerLabels("clusterMethod");
    /// <summary>
    /// Each of these expression-bodied properties calls PickerLabels again on every read rather
    /// than caching a list.
    /// </summary>
    private static List<string> Distances => EngineConstants.PickerLabels("clusterDistance");
    private static List<string> Linkages => EngineConstants.PickerLabels("clusterLinkage");
    private static List<string> Views => EngineConstants.PickerLabels("clusterView");
    private static List<string> AxisModes => EngineConstants.PickerLabels("clusterAxisMode");
    private static List<string> Algorithms => EngineConstants.PickerLabels("clusterAlgorithm");

    /// <summary>
    /// Assigned after construction; it must be set before BuildChartContextMenu runs, because that
    /// method attaches it to the new menu without a null check.
    /// </summary>
    private SingleChartNotes _notes = null!;

    public override IChartImageSource Chart => _chart;
    private readonly string _analysisId;

    public override string AnalysisId => _analysisId;

    private readonly List<(string Name, int Index)> _numeric;
    /// <summary>
    /// Gates RaiseChanged in OnInspectorChanged and RefreshAfterAnnotations, so edits made before
    /// the card is built don't report a change.
    /// </summary>
    private bool _built;

    /// <summary>
    /// Index fields into the picker lists: _method 0 is K-Means, _view 0 is the clusters view and 1
    /// the elbow view, and _axisMode 1 is variable axes (see the properties below).
    /// </summary>
    private int _method, _distance, _linkage, _view, _axisMode;
    private bool _standardize, _showCentroids, _showDiagnostics, _colorCut, _elbowSilhouette;
    // k-means model controls.
    private int _k, _restarts, _seed, _elbowKMax;
    // Dendrogram leaf detail; k-means algorithm and tolerance.
    private int _dendroLeaves;
    private int _algorithm;
    private double _tolerance;

    // Variable selection and the x/y axis variables.
    private readonly HashSet<string> _variables;
    private string _axisX, _axisY;

    // Elbow view's Max k value and the upper bound of its stepper.
    private int _elbowKMaxShown;
    private int _elbowKMaxCeiling;

    private static readonly List<string> NoAnnotationKinds = new();

    // Chip controls whose visibility follows the method, view and axis mode.
    private FrameworkElement? _restartsCtl, _viewCtl, _maxKCtl, _silCtl, _clustersCtl, _axesCtl, _xCtl, _yCtl,
        _centroidsCtl, _diagCtl, _linkageCtl, _cutCtl, _colorCutCtl, _detailCtl, _algorithmCtl, _toleranceCtl,
        _dendroDiagCtl;

    /// <summary>
    /// Invoked at the end of every UpdateControlVisibility call, so each card can re-lay out its
    /// chips after they are shown or hidden.
    /// </summary>
    private Action? _modelChipUpdate;   // the model card's refresh hook — fired on visibility updates
    private Action? _displayChipUpdate; // the display card's refresh hook — fired on visibility updates

    private Button? _addColumnBtn;

    private List<InspectorSeriesRow>? _seriesKeysForInspector;

    private Action? _addVariableRequested;
    private Action? _navigateDrill;

    /// <summary>
    /// For example, _method 0 with _view 1 makes Elbow true and ClustersView false; any non-zero
    /// _method makes all three k-means views false.
    /// </summary>
    private bool KMeans => _method == 0;
    private bool Elbow => KMeans && _view == 1;
    private bool ClustersView => KMeans && _view == 0;
    private bool VariablesAxes => _axisMode == 1;

    private void UpdateControlVisibility()
    {
        // Null controls are skipped, so chips that were never created don't need guarding by
        // callers.
        static void Vis(FrameworkElement? c, bool show)
        {
            if (c is null) return;
            // A chip picker hides its wrapping chip, not just the inner combo box.
            if (c is ComboBox && c.Parent is FrameworkElement item)
            {
                item.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                return;
            }
            c.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
        Vis(_restartsCtl, KMeans);
        Vis(_algorithmCtl, KMeans);
        Vis(_toleranceCtl, KMeans);
        Vis(_linkageCtl, !KMeans);
        Vis(_viewCtl, KMeans);
        Vis(_clustersCtl, ClustersView);
        Vis(_cutCtl, !KMeans);
        Vis(_maxKCtl, Elbow);
        Vis(_silCtl, Elbow);
        // Axes picker on the clusters view; X/Y pickers only in variable-axes mode.
        Vis(_axesCtl, ClustersView);
        // X and Y need both the clusters view and variable-axes mode; in hierarchical mode
        // ClustersView is false, so both stay hidden.
        Vis(_xCtl, ClustersView && VariablesAxes);
        Vis(_yCtl, ClustersView && VariablesAxes);
        // Centroids and diagnostics only on the clusters view.
        Vis(_centroidsCtl, ClustersView);
        Vis(_diagCtl, ClustersView);
        Vis(_colorCutCtl, !KMeans);
        Vis(_detailCtl, !KMeans);
        Vis(_dendroDiagCtl, !KMeans);
        // The hooks run after every Vis call so they see the final visibility of all chips.
        _modelChipUpdate?.Invoke();
        _displayChipUpdate?.Invoke();
    }

    protected override void ReloadContent() => Rebuild();

    private void ComputeInspectorConfig()
    {
        _seriesKeysForInspector = AnalysisPanel.SeriesRows(Ds.SeriesTabRows(_analysisId));
    }

    public override bool InspectorVisible => _inspectorVisible;

    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    private void ToggleInspector(bool on)
    {
        // The early return keeps repeated calls with the same state from raising the visibility
        // event again.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // The inspector is created once and only hidden afterwards, so its handlers are
            // attached a single time.
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId)
                {
                    DisplayOptions = InspectorDisplayOptions,
                };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                DockPanel.SetDock(_inspector, Dock.Right);
                // Inserted at index 0 so it comes before the chart area's other children in
                // DockPanel order.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            // Reconfigured every time it is shown, not only when created.
            ConfigureInspector();
        }
        else if (_inspector != null)
            _inspector.Visibility = Visibility.Collapsed;
        // Raised for both showing and hiding, but only when the state actually changed.
        RaiseInspectorVisibility(on);
    }

    private void OnInspectorChanged()
    {
        _chart.InvalidateVisual();
        if (_built) RaiseChanged();
    }

    private ContextMenu BuildChartContextMenu()
    {
        var m = new ContextMenu();
        var drill = new MenuItem { Header = Loc.T("Drill Down to Cluster Centers") };
        drill.Click += (_, _) => _navigateDrill?.Invoke();
        var drillSep = new Separator();
        m.Items.Add(drill);
        m.Items.Add(drillSep);
        CardMenu.AddCardActions(m, this);
        m.Items.Add(new Separator());
        // Visibility is decided each time the menu opens, so the drill-down item and its separator
        // follow the current method even if it changed after the menu was built.
        m.Opened += (_, _) =>
        {
            var vis = KMeans ? Visibility.Visible : Visibility.Collapsed;
            drill.Visibility = vis;
            drillSep.Visibility = vis;
        };
        _notes.AttachTo(m);
        return m;
    }

    /// <summary>
    /// For example, 1.4 becomes 1 and -0.2 becomes 0.
    /// </summary>
    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    private void RefreshInspectorStyle()
    {
        if (_inspectorVisible) _inspector?.Refresh();
    }

    /// <summary>
    /// One entry per stepper made by MakeStepper; RefreshSteppers can use these to push each
    /// getter's current value back into its control.
    /// </summary>
    private readonly List<Action> _stepperRefresh = new();

    /// <summary>
    /// A model <see cref="CountStepper"/> control: commit a value only when it changed, re-sync the
    /// other model steppers, and rebuild.
    /// </summary>
    private FrameworkElement MakeStepper(string label, int min, int max, int step, Func<int> get,
                                         Action<int> set)
    {
        // The upper bound is wrapped in a lambda that returns the fixed max argument.
        var count = new CountStepper(get(), min, () => max, step);
        count.Stepped += () =>
        {
            var v = count.Take();
            // If the value equals the current one, nothing is set and no rebuild happens.
            if (v == get()) return;
            set(v);
            RefreshSteppers();
            Rebuild();
        };
        // Typed entry goes through the same compare, set, re-sync and rebuild path as stepping.
        count.Submitted += () =>
        {
            var v = count.Take();
            if (v == get()) return;
            set(v);
            RefreshSteppers();
            Rebuild();
        };
        var wrap = new StackPanel { Orientation = Orientation.Horizontal };
        wrap.Children.Add(new TextBlock
        {
            Text = Loc.T(label),
            VerticalAlignment = VerticalAlignment.Center, FontSize = StratumTheme.BodySize, Margin = new Thickness(0, 0, 6, 0),
        });
        count.AddTo(wrap);
        _stepperRefresh.Add(() => count.Set(get()));
        return Bar.AddContent(wrap);
    }

    private string ClusteringZoomGeometry(double w, double h) => Ds.ClusteringZoomGeometry(_analysisId, w, h);

    /// <summary>
    /// True only while the content host is showing the chart itself.
    /// </summary>
    private bool ZoomTruthActive() => _contentHost.Content == _chart;

    private void RefreshAfterAnnotations()
    {
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }

    /// <summary>
    /// The display list and hit test pass the same fixed empty string and zero, so hover rows match
    /// what was drawn at that size.
    /// </summary>
    private List<DrawOp> ClusterADisplayList(double w, double h) =>
        Ds.ClusteringDisplayList(w, h, _analysisId, "", 0);

    private List<TooltipRow> ClusterAHitTest(double px, double py, double w, double h) =>
        Ds.ClusteringHitTest(w, h, px, py, _analysisId, "", 0);
}
