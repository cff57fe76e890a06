/*
 * Holds the state of an empirical CDF card and passes it to the dataset's Ecdf* calls for draw
 * ops, tooltips, zoom geometry and loupe rectangles. That state is the primary column, the step,
 * complementary, jump-mark and normal-fit toggles, and the parameter, partition and gallery
 * selections. Control callbacks update a field and call Rebuild. The loupe drag and ZoomGeometry
 * read the _cur* fields, not _col or the toggles, so they use whatever values those fields last
 * held. Inspector edits either rebuild gallery cells in render-only mode or repaint the single
 * chart.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

public sealed partial class ECDFPanel : AnalysisPanel
{
    private readonly List<(string Name, int Index)> _axis;
    private int _col;
    /// <summary>
    /// _complementary has its own callback, while _step, _jumpMarks and _normalFit are set from the
    /// overlays chip.
    /// </summary>
    private bool _step, _complementary, _jumpMarks, _normalFit, _paramGallery;

    // --- Configuration ---
    private readonly string _analysisId;
    private readonly HashSet<string> _partitions = [];
    private readonly HashSet<string> _params = [];
    private readonly HashSet<string> _gallery = [];
    private List<(string Name, int Index)> _discrete = [];
    private ColumnPickerHandle? _paramPicker, _galleryPicker, _partitionPicker;
    private StratumControlBar.LiveChipHandle? _overlaysChip;
    private ControlBarSummaries _summaries = new();

    // --- Chart + Inspector ---
    private readonly ContentControl _plotHost;
    /// <summary>
    /// Declared nullable, so BuildChartContextMenu dereferences it with ! and requires it to be set
    /// first.
    /// </summary>
    private SingleChartNotes? _notes;
    private bool _renderOnly;
    private List<InspectorSeriesRow> _seriesKeysForInspector = [];
    private bool _hasLegendForInspector;

    // --- Rebuild state ---
    private int _curCol, _curFlags;
    private string _curPartCsv = "", _curParamsCsv = "";
    private bool _built;

    private static readonly List<string> EcdfAnnotationKinds = new() { "normalFit" };
    private readonly ChartRoleBinding _roles;

    /// <summary>
    /// Returns the gallery view when one is displayed and the single chart otherwise.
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
    /// Several parameters with the gallery off are overlaid on one chart.
    /// </summary>
    private bool OverlayParams => _params.Count > 1 && !_paramGallery;

    private void OnParamsChanged()
    {
        // The primary column is re-derived from the new parameter selection before the rebuild.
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
    }

    private ContextMenu BuildChartContextMenu()
    {
        var menu = new ContextMenu();
        CardMenu.AddCardActions(menu, this);
        menu.Items.Add(new Separator());     // the chart card notes' section
        _notes!.AttachTo(menu);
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
        // A call with the current state returns here without raising the visibility event.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // Built and wired on first show only; later hides just collapse it.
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
                // Index 0 puts the inspector ahead of the existing chart-area children, so it is
                // docked at the right before they are laid out.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            // Called on every show, so the inspector is configured again after being hidden.
            ConfigureInspector();
        }
        else if (_inspector is not null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            // The focus ring is updated on hide as well as on the inspector's ScopeChanged event.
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
            // Changed is raised only once the panel has been built.
            if (_built) RaiseChanged();
        }
        else
        {
            // A single chart is only repainted; no rebuild runs.
            if (_contentHost.Content is DisplayListChartView dl) dl.InvalidateVisual();
            if (_built) RaiseChanged();
        }
    }

    private ISet<string> ExcludedParameters() => _roles.Excluded("parameters");

    private ISet<string> ExcludedPartitions() => _roles.Excluded("partition");

    private bool HasMultipleParams() => _params.Count > 1;

    private bool GetParamGallery() => _paramGallery;

    private void SetParamGallery(bool on) => _paramGallery = on;

    private ISet<string> ExcludedGallery() => _roles.Excluded("gallery");

    private void OnComplementaryChanged(bool on)
    {
        // Stores the toggle and rebuilds immediately.
        _complementary = on;
        Rebuild();
    }

    private string OverlaysSummary() => _summaries.Get("overlays");

    private void BuildOverlaysChip(StackPanel list)
    {
        // Each overlay check writes its flag and rebuilds immediately.
        list.Children.Add(StratumControlBar.ChipCheck("Step", _step, on => { _step = on; Rebuild(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Jump Marks", _jumpMarks, on => { _jumpMarks = on; Rebuild(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Normal Fit", _normalFit, on => { _normalFit = on; Rebuild(); }));
    }

    /// <summary>
    /// Reference comparison against this panel's single chart instance.
    /// </summary>
    private bool IsSingleChart() => _contentHost.Content == _chart;

    private void OnStyleChanged()
    {
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }

    /// <summary>
    /// Loupe support is decided by the dataset for this analysis id.
    /// </summary>
    private bool SupportsZoomLoupe() => Ds.SupportsZoomLoupe(_analysisId);

    private void EnableLoupeDrag()
    {
        // The callback receives the chart size and passes empty gallery, facet and label strings
        // with 0, which is the single-chart form of the call.
        _chart.EnableLoupePanelDrag((double w, double h) =>
            Ds.EcdfLoupeRects(_curCol, _curFlags, _curPartCsv, "", _curParamsCsv, "", _analysisId, "", 0, w, h));
    }

    /// <summary>
    /// Uses the _cur* fields, so it returns geometry for those stored values rather than the live
    /// controls.
    /// </summary>
    private string ZoomGeometry(double w, double h) =>
        Ds.EcdfZoomGeometry(_curCol, _curFlags, _curPartCsv, _curParamsCsv, _analysisId, w, h);

    /// <summary>
    /// One render's inputs without any bandwidth arguments. Callbacks pass an empty label and 0;
    /// gallery cells pass their label and 1.
    /// </summary>
    private sealed class RenderArgs
    {
        public ECDFPanel? owner;
        public int sCol, flags;
        public string? partCsv, sGallery, sParams, sFacet;
        public List<DrawOp>? DisplayList(double w, double h) => owner!.Ds.EcdfDisplayList(sCol, flags, partCsv!, sGallery!, sParams!, sFacet!, owner._analysisId,
                        "", 0, w, h);
        public List<TooltipRow>? HitTest(double px, double py, double w, double h) => owner!.Ds.EcdfHitTest(sCol, flags, partCsv!, sGallery!, sParams!, sFacet!,
                        owner._analysisId, "", 0, w, h, px, py);
    }
    /// <summary>
    /// Enables row marking on cell i only when the marker list has an entry at that index.
    /// </summary>
    private sealed class RowMarking
    {
        public List<RowMarkGesture>? markers;
        public ECDFPanel.RenderArgs? args;
        public void Attach(int i, DisplayListChartView cell) { if (i < markers!.Count) cell.EnableRowMarking(args!.owner!.Ds, args.owner._analysisId, markers[i]); }
    }
    /// <summary>
    /// A gallery cell supplies its own column and gallery, parameter and facet strings, and takes
    /// flags and partitions from the shared RenderArgs.
    /// </summary>
    private sealed class GalleryCell
    {
        public int p;
        public string? gCsv, pCsv, fr, label;
        public ECDFPanel.RowMarking? marking;
        public List<DrawOp>? DisplayList(double w, double h) => marking!.args!.owner!.Ds.EcdfDisplayList(p, marking.args.flags, marking.args.partCsv!, gCsv!, pCsv!, fr!,
                                marking.args.owner._analysisId, label!, 1, w, h);
        public List<TooltipRow>? HitTest(double px, double py, double w, double h) => marking!.args!.owner!.Ds.EcdfHitTest(p, marking.args.flags, marking.args.partCsv!, gCsv!, pCsv!,
                                fr!, marking.args.owner._analysisId, label!, 1, w, h, px, py);
    }
}
