/*
 * Holds the state of a kernel density card and passes it to the dataset's Density* calls, which
 * return draw ops, tooltip rows and zoom geometry. That state is the primary column, bandwidth
 * rule and multiplier, ridgeline and overlay toggles, and the parameter, partition and gallery
 * selections. Control callbacks change a field and then call Rebuild. The inspector is created on
 * first show and docked in the chart area. Nested classes hold one render's arguments so chart
 * views can call back for display lists and hit tests at any size.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

public sealed partial class DensityPanel : AnalysisPanel
{
    /// <summary>
    /// Multipliers offered in the "Bandwidth ×" picker. OnBandwidthChanged picks an entry by index,
    /// and NearestBandwidthIndex maps a stored value back to an index.
    /// </summary>
    private static readonly double[] BandwidthValues = { 0.5, 0.75, 1.0, 1.25, 1.5, 2.0 };

    private readonly List<(string Name, int Index)> _axis;
    private int _col;
    private int _bandwidthRule;
    /// <summary>
    /// 1.0 is index 2 in BandwidthValues, so the picker starts on the 1× entry.
    /// </summary>
    private double _bandwidth = 1.0;
    private bool _ridgeline, _mean, _median, _rug, _paramGallery;
    private CheckBox? _ridgelineToggle;

    // --- Configuration ---
    private readonly string _analysisId;
    private readonly HashSet<string> _partitions = [];
    private readonly HashSet<string> _params = [];
    private readonly HashSet<string> _gallery = [];
    private List<(string Name, int Index)> _discrete = [];
    private ColumnPickerHandle? _paramPicker, _galleryPicker, _partitionPicker;
    private StratumControlBar.LiveChipHandle? _densityChip, _overlaysChip;
    private ControlBarSummaries _summaries = new();

    // --- Chart + Inspector ---
    private readonly ContentControl _plotHost;
    private SingleChartNotes _notes = null!;
    private bool _renderOnly;
    private List<InspectorSeriesRow> _seriesKeysForInspector = [];
    private bool _hasLegendForInspector;

    // --- Rebuild state ---
    private int _curCol, _curFlags, _curBandwidthRule;
    private double _curBandwidth;
    private string _curPartCsv = "", _curParamsCsv = "";
    private bool _built;

    // Label for a bandwidth multiplier picker entry.
    private static string MultiplierLabel(double v) =>
        StatsFormat.FieldText(v, 3) + "×";

    private static readonly List<string> DensityAnnotationKinds = new() { "normalFit" };
    private readonly ChartRoleBinding _roles;

    /// <summary>
    /// Returns the gallery view when the content host holds one and the single chart otherwise, so
    /// the image source matches what is displayed.
    /// </summary>
    public override IChartImageSource Chart =>
        _contentHost.Content is GalleryChartView gallery ? gallery : _chart;

    public override string AnalysisId => _analysisId;

    // Multi-parameter and parameter gallery = true.
    // When multi-parameter and parameter gallery off = false (overlay display).
    public override bool IsGalleryMode =>
        (_params.Count > 1 && _paramGallery) ||
        _gallery.Count > 0;

    /// <summary>
    /// Linear scan for the closest multiplier. The strict &lt; keeps the first of two equal
    /// distances: 0.625 is 0.125 from both 0.5 and 0.75, so it returns 0. Values past either end
    /// map to that end, so 3.0 gives 5.
    /// </summary>
    private static int NearestBandwidthIndex(double v)
    {
        int best = 0;
        double diff = double.MaxValue;
        for (int i = 0; i < BandwidthValues.Length; i++)
        {
            double d = Math.Abs(BandwidthValues[i] - v);
            if (d < diff) { diff = d; best = i; }
        }
        return best;
    }

    /// <summary>
    /// Several parameters with the gallery off are drawn as overlays on one chart.
    /// </summary>
    private bool OverlayParams => _params.Count > 1 && !_paramGallery;
    /// <summary>
    /// Ridgeline needs several curves to stack, which come from partitions or from overlaid
    /// parameters.
    /// </summary>
    private bool CanRidgeline => _partitions.Count > 0 || OverlayParams;
    /// <summary>
    /// The user's toggle is kept while ridgeline is unavailable, so it applies again once
    /// CanRidgeline becomes true.
    /// </summary>
    private bool EffectiveRidgeline => _ridgeline && CanRidgeline;

    private void OnParamsChanged()
    {
        // The primary column is re-derived from the new parameter set before Rebuild, so the
        // render uses it.
        _col = PrimaryPick(_axis, _params, _col);
        Rebuild();
    }

    private void OnGalleryChanged()
    {
        Rebuild();
    }

    protected override void ReloadContent() => Rebuild();

    private void UpdateControlVisibility()
    {
        _galleryPicker?.Refresh();
        if (_partitionPicker is not null)
            _partitionPicker.Button.IsEnabled = !OverlayParams;
        if (_ridgelineToggle is not null) _ridgelineToggle.IsEnabled = CanRidgeline;   // ridgeline relation rule
    }

    private ContextMenu BuildChartContextMenu()
    {
        var menu = new ContextMenu();
        CardMenu.AddCardActions(menu, this);
        menu.Items.Add(new Separator());     // the chart card notes' section
        _notes.AttachTo(menu);
        return menu;
    }

    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    private void RefreshInspectorStyle()
    {
        if (_inspectorVisible) _inspector?.Refresh();
    }

    // Build keys in dataset series order (e.g., "0"/"1" factor levels), NOT alphabetically sorted by panel group value.
    private void ComputeInspectorConfig()
    {
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    public override bool InspectorVisible => _inspectorVisible;
    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    private void ToggleInspector(bool on)
    {
        // Repeated calls with the same state return here, so the visibility event is not raised
        // twice.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // The inspector is built and wired once, then reused. Hiding only collapses it, so its
            // handlers stay attached.
            if (_inspector is null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId)
                {
                    DisplayOptions = InspectorDisplayOptions,
                };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, Dock.Right);
                // Inserting at index 0 puts the inspector before the existing children, so the
                // DockPanel docks it at the right before laying out the chart content.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            // Runs on every show, not only on creation, so the inspector is configured again each
            // time it appears.
            ConfigureInspector();
        }
        else if (_inspector is not null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            // Hiding also updates the gallery focus ring, which otherwise follows the inspector's
            // ScopeChanged event.
            UpdateGalleryFocusRing();
        }
        RaiseInspectorVisibility(on);
    }

    private void OnInspectorChanged()
    {
        if (_contentHost.Content is GalleryChartView)
        {
            // Display-only change: rebuild the gallery cells, then raise Changed once.
            _renderOnly = true;
            try { Rebuild(); }
            finally { _renderOnly = false; }
            // Changed is raised only after the panel has been built, so edits made before the
            // first build do not notify.
            if (_built) RaiseChanged();
        }
        else
        {
            // A single chart only needs a repaint here; no rebuild runs.
            if (_contentHost.Content is DisplayListChartView dl) dl.InvalidateVisual();
            if (_built) RaiseChanged();
        }
    }

    /// <summary>
    /// Role exclusions are looked up by the role-name strings "parameters", "partition" and
    /// "gallery".
    /// </summary>
    private ISet<string> ExcludedParameters() => _roles.Excluded("parameters");

    private ISet<string> ExcludedPartitions() => _roles.Excluded("partition");

    private bool HasMultipleParams() => _params.Count > 1;

    private bool GetParamGallery() => _paramGallery;

    private void SetParamGallery(bool on) => _paramGallery = on;

    private ISet<string> ExcludedGallery() => _roles.Excluded("gallery");

    private string DensitySummary() => _summaries.Get("density");

    private void OnBandwidthRuleChanged(int i)
    {
        _bandwidthRule = i;
        Rebuild();
    }

    private void OnBandwidthChanged(int i)
    {
        // The index is clamped to 0..5, so an out-of-range picker index takes the nearest end: -1
        // gives 0.5 and 9 gives 2.0.
        _bandwidth = BandwidthValues[Math.Clamp(i, 0, BandwidthValues.Length - 1)];
        Rebuild();
    }

    private void OnRidgelineChanged(bool on)
    {
        _ridgeline = on;
        Rebuild();
    }

    private string OverlaysSummary() => _summaries.Get("overlays");

    private void BuildOverlaysChip(StackPanel list)
    {
        // Each overlay check writes its flag and rebuilds at once.
        list.Children.Add(StratumControlBar.ChipCheck("Mean", _mean, on => { _mean = on; Rebuild(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Median", _median, on => { _median = on; Rebuild(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Rug", _rug, on => { _rug = on; Rebuild(); }));
    }

    /// <summary>
    /// Reference comparison: true only when the content host holds this panel's single chart
    /// instance.
    /// </summary>
    private bool IsSingleChart() => _contentHost.Content == _chart;

    private void OnStyleChanged()
    {
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }

    /// <summary>
    /// Builds the two bandwidth pickers: the rule list from the engine's "kernelBandwidthRule"
    /// labels, and the multiplier list selected through NearestBandwidthIndex. owner and
    /// bandwidthLabels must be set before Build is called.
    /// </summary>
    private sealed class BandwidthChipContent
    {
        public string[]? bandwidthLabels;
        public DensityPanel? owner;
        public void Build(StackPanel list)
            {
                list.Children.Add(StratumControlBar.ChipPicker(
                    "Bandwidth Rule", EngineConstants.PickerLabels("kernelBandwidthRule"), owner!._bandwidthRule, owner.OnBandwidthRuleChanged));
                list.Children.Add(StratumControlBar.ChipPicker(
                    "Bandwidth ×", bandwidthLabels!,
                    NearestBandwidthIndex(owner._bandwidth), owner.OnBandwidthChanged));
            }
    }
    /// <summary>
    /// Captures one render's inputs. Each callback passes them to the dataset with the chart size,
    /// an empty label and 0; gallery cells pass their label and 1 instead.
    /// </summary>
    private sealed class RenderArgs
    {
        public DensityPanel? owner;
        public int sCol, flags, brule;
        public double bw;
        public string? partCsv, sGallery, sParams, sFacet;
        public List<DrawOp>? DisplayList(double w, double h) => owner!.Ds.DensityDisplayList(sCol, flags, brule,
                        bw, partCsv!, sGallery!, sParams!, sFacet!, owner._analysisId, "", 0, w, h);
        public List<TooltipRow>? HitTest(double px, double py, double w, double h) => owner!.Ds.DensityHitTest(sCol, flags, brule,
                        bw, partCsv!, sGallery!, sParams!, sFacet!, owner._analysisId, "", 0, w, h, px, py);
        public string? ZoomGeometry(double w, double h) => owner!.Ds.DensityZoomGeometry(sCol, flags, brule,
                        bw, partCsv!, sGallery!, sParams!, sFacet!, owner._analysisId, w, h);
    }
    /// <summary>
    /// Enables row marking on gallery cell i only when a marker exists at that index; cells past
    /// the end of the list get none.
    /// </summary>
    private sealed class RowMarking
    {
        public List<RowMarkGesture>? markers;
        public DensityPanel.RenderArgs? args;
        public void Attach(int i, DisplayListChartView cell) { if (i < markers!.Count) cell.EnableRowMarking(args!.owner!.Ds, args.owner._analysisId, markers[i]); }
    }
    /// <summary>
    /// One gallery cell has its own column p and its own gallery, parameter and facet strings. It
    /// takes flags, bandwidth rule, bandwidth and partitions from the shared RenderArgs reached
    /// through marking.
    /// </summary>
    private sealed class GalleryCell
    {
        public int p;
        public string? gCsv, pCsv, fr, label;
        public DensityPanel.RowMarking? marking;
        public List<DrawOp>? DisplayList(double w, double h) => marking!.args!.owner!.Ds.DensityDisplayList(p, marking.args.flags, marking.args.brule, marking.args.bw,
                                marking.args.partCsv!, gCsv!, pCsv!, fr!, marking.args.owner._analysisId, label!, 1, w, h);
        public List<TooltipRow>? HitTest(double px, double py, double w, double h) => marking!.args!.owner!.Ds.DensityHitTest(p, marking.args.flags, marking.args.brule, marking.args.bw,
                                marking.args.partCsv!, gCsv!, pCsv!, fr!, marking.args.owner._analysisId, label!, 1, w, h, px, py);
    }
}
