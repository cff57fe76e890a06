using System.Linq;
using System.Windows;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The clustering panel's construction, control bar, rebuild and add-column events.</summary>
public sealed partial class ClusteringPanel
{
    /// <summary>Asks the host to add the cluster column (the host calls <see cref="AddClusterColumnFromDrawer"/>).</summary>
    public event Action? AddClusterColumnRequested;

    /// <summary>Asks the host to open the cluster centers of this k-means fit.</summary>
    public event Action? ClusterCentersDrillRequested;

    public ClusteringPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _numeric = ds.NumericColumns();
        _variables = new HashSet<string>();
        var cfg = ds.GetClustering(analysisId) ?? new ClusteringConfig();
        _method = cfg.Method;
        _distance = cfg.Distance;
        _linkage = cfg.Linkage;
        _view = cfg.View;
        _axisMode = cfg.AxisMode;
        _standardize = (cfg.Flags & ClusterFlags.Standardize) != 0;
        _showCentroids = (cfg.Flags & ClusterFlags.ShowCentroids) != 0;
        _showDiagnostics = (cfg.Flags & ClusterFlags.ShowDiagnostics) != 0;
        _colorCut = (cfg.Flags & ClusterFlags.DendroColorCut) != 0;
        _elbowSilhouette = (cfg.Flags & ClusterFlags.ElbowSilhouette) != 0;
        _k = cfg.K;
        _restarts = cfg.Restarts;
        _seed = cfg.Seed;
        _elbowKMax = cfg.ElbowKMax;
        _elbowKMaxShown = cfg.ElbowKMaxShown;
        _elbowKMaxCeiling = cfg.ElbowKMaxCeiling;
        _dendroLeaves = cfg.DendroLeaves;
        _algorithm = cfg.Algorithm;
        _tolerance = cfg.Tolerance;
        RestoreSaved(cfg.VariablesCsv, _variables);
        _axisX = SavedName(cfg.AxisXIdx);
        _axisY = SavedName(cfg.AxisYIdx);
        _navigateDrill = () => ClusterCentersDrillRequested?.Invoke();

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
            ZoomTruthActive, () => ChartPanelParts.PlotOf(_chart), RefreshAfterAnnotations);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        _chart.EnableRowMarking(Ds, _analysisId, Ds.ClusteringRowMarker(_analysisId));
        _chart.EnableReveal(p => Ds.ClusteringHitReveal(_chart.ActualWidth, _chart.ActualHeight, p.X, p.Y, _analysisId));
        _chart.EnableZoom(Ds, _analysisId, ClusteringZoomGeometry, _chart.InvalidateVisual);

        Rebuild();
        _built = true;
    }

    /// <summary>A bar picker whose pick stores the index and rebuilds.</summary>
    private FrameworkElement Pick(string label, List<string> items, int selected, Action<int> set) =>
        Bar.AddPicker(label, items, Math.Clamp(selected, 0, Math.Max(0, items.Count - 1)), i => { set(i); Rebuild(); });

    /// <summary>A bar toggle that stores its state and rebuilds.</summary>
    private FrameworkElement Toggle(string label, bool on, Action<bool> set) =>
        Bar.AddToggle(label, on, v => { set(v); Rebuild(); });

    /// <summary>A Diagnostics toggle. K-Means and the hierarchical views each show one over the one
    /// flag, so a change to either gives the other the same tick; that box's own handler finds the flag
    /// already set and does not rebuild again.</summary>
    private FrameworkElement DiagnosticsToggle() => Bar.AddToggle("Diagnostics", _showDiagnostics, v =>
    {
        if (v == _showDiagnostics) return;
        _showDiagnostics = v;
        ((System.Windows.Controls.CheckBox)_diagCtl).IsChecked = ((System.Windows.Controls.CheckBox)_dendroDiagCtl).IsChecked = v;
        Rebuild();
    });

    /// <summary>A single-column axis picker over the numeric columns.</summary>
    private FrameworkElement AxisPicker(string label, Func<string> get, Action<string> set)
    {
        var sel = new HashSet<string>();
        if (get().Length > 0) sel.Add(get());
        return Bar.AddColumnPicker(label, _numeric.ConvertAll(n => n.Name), sel, () =>
        {
            set(sel.FirstOrDefault() ?? "");
            Rebuild();
        }, allowNone: true, maxSelections: 1).Button;
    }

    /// <summary>The variables, the model controls, the view and display controls, and the
    /// add-column button; the method, view and axis mode decide which are shown.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        _stepperRefresh.Clear();
        Bar.AddColumnPicker("Variables", _numeric.ConvertAll(n => n.Name), _variables, Rebuild, allowNone: true);
        Pick("Method", Methods, _method, i => _method = i);
        Pick("Distance", Distances, _distance, i => _distance = i);
        _linkageCtl = Pick("Linkage", Linkages, _linkage, i => _linkage = i);
        _algorithmCtl = Pick("Algorithm", Algorithms, _algorithm, i => _algorithm = i);
        _restartsCtl = MakeStepper("Restarts", 1, 1000, 1, () => _restarts, v => _restarts = v);
        _toleranceCtl = Bar.AddDoubleField("Tolerance", _tolerance, v => { _tolerance = v; Rebuild(); }, v => v >= 0);
        Toggle("Standardize", _standardize, v => _standardize = v);
        Bar.AddDivider();
        _viewCtl = Pick("View", Views, _view, i => _view = i);
        _clustersCtl = MakeStepper("Clusters", 2, 50, 1, () => _k, v => _k = v);
        _cutCtl = MakeStepper("Clusters", 2, 50, 1, () => _k, v => _k = v);
        _maxKCtl = MakeStepper("Max k", 2, Math.Max(2, _elbowKMaxCeiling), 1, () => _elbowKMaxShown, v => _elbowKMax = v);
        _silCtl = Toggle("Silhouette", _elbowSilhouette, v => _elbowSilhouette = v);
        _axesCtl = Pick("Axes", AxisModes, _axisMode, i => _axisMode = i);
        _xCtl = AxisPicker("X", () => _axisX, v => _axisX = v);
        _yCtl = AxisPicker("Y", () => _axisY, v => _axisY = v);
        _centroidsCtl = Toggle("Centroids", _showCentroids, v => _showCentroids = v);
        _diagCtl = DiagnosticsToggle();
        _colorCutCtl = Toggle("Color by Cut", _colorCut, v => _colorCut = v);
        _detailCtl = MakeStepper("Leaves", 2, 500, 1, () => _dendroLeaves, v => _dendroLeaves = v);
        _dendroDiagCtl = DiagnosticsToggle();
        Bar.AddDivider();
        _addColumnBtn = Bar.AddButton("Add Cluster Column", () => AddClusterColumnRequested?.Invoke());
        UpdateControlVisibility();
    }

    /// <summary>Re-reads every model stepper from its value.</summary>
    private void RefreshSteppers()
    {
        foreach (var refresh in _stepperRefresh) refresh();
    }

    /// <summary>Writes the options to the engine, reads back the elbow bounds and redraws the chart.</summary>
    private void Rebuild()
    {
        RebuildRaise();
        int flags = (_standardize ? ClusterFlags.Standardize : 0) | (_showCentroids ? ClusterFlags.ShowCentroids : 0)
            | (_showDiagnostics ? ClusterFlags.ShowDiagnostics : 0) | (_colorCut ? ClusterFlags.DendroColorCut : 0)
            | (_elbowSilhouette ? ClusterFlags.ElbowSilhouette : 0);
        Ds.SetClustering(_analysisId, _method, _distance, _linkage, _view, _axisMode, flags, _k, _restarts, _seed,
            _elbowKMax, _dendroLeaves, PickCsv(new(), _variables), PickIndex(_axisX), PickIndex(_axisY),
            _algorithm, _tolerance);
        if (Ds.GetClustering(_analysisId) is { } cfg)
        {
            _elbowKMaxShown = cfg.ElbowKMaxShown;
            _elbowKMaxCeiling = cfg.ElbowKMaxCeiling;
        }
        RefreshSteppers();
        UpdateControlVisibility();
        _chart.Builder = (w, h) => ClusterADisplayList(w, h) ?? new();
        _chart.HitTester = ClusterAHitTest;
        _contentHost.Content = _chart;
        ComputeInspectorConfig();
        if (_inspectorVisible) ConfigureInspector();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        _inspector.Configure(new List<(string, string)>(), 1, _seriesKeysForInspector ?? new(), NoAnnotationKinds,
            Ds.LegendTabShows(_analysisId), Ds.AnalysisAutoTitle(_analysisId), Ds.AxisKinds(_analysisId));
    }

    /// <summary>Names the new column of cluster numbers and appends it to the data; an engine
    /// refusal is shown to the user.</summary>
    public void AddClusterColumnFromDrawer()
    {
        var dlg = new AddClusterColumnDialog(Ds.UniqueColumnName("Cluster"), Ds.ColumnNames)
        {
            Owner = Window.GetWindow(this),
        };
        if (dlg.ShowDialog() != true) return;
        var (ok, message) = Ds.ClusteringAddColumn(_analysisId, dlg.ColumnName);
        if (ok) RaiseDataColumnsAdded();
        else MessageBox.Show(Window.GetWindow(this), message, Loc.T("Add Cluster Column"), MessageBoxButton.OK, MessageBoxImage.Warning);
    }
}
