using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// Treemap analysis panel. Loads the core's pre-wrapped TreemapConfig (React
/// analysisConfig.treemap), performs no classification - wrapping lives in core.
public sealed partial class TreemapPanel : AnalysisPanel
{
    private SingleChartNotes _notes;

    private readonly HashSet<string> _category = new();
    private readonly List<string> _levels = new();
    private readonly HashSet<string> _measure = new();
    private readonly HashSet<string> _gallery = new();
    private readonly List<(string, int)> _discrete;
    private readonly List<(string, int)> _numeric;
    private readonly string _analysisId;
    private bool _galleryActive;
    private bool _built;
    private int _tileLabels;
    private int _legendDetail;
    private bool _useOther;
    private bool _inclMissing;
    private double _otherPct = 5;
    private ControlBarSummaries _summaries = new(null);
    private StratumControlBar.LiveChipHandle? _smallSlicesChip;
    private List<InspectorSeriesRow> _seriesKeysForInspector = new();
    private bool _hasLegendForInspector = true;
    private bool _renderOnly;

    public override IChartImageSource Chart
    {
        get
        {
            // Gallery mode exports the gallery view instead of the single chart.
            if (!_galleryActive) return _chart;
            return _galleryView;
        }
    }

    public override string AnalysisId => _analysisId;

    public override bool IsGalleryMode => _gallery.Count > 0;

    public TreemapPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        // Static per dataset - compute once and share with BuildBar and the
        // gallery strip.
        _discrete = ds.DiscreteColumns();
        _numeric = ds.NumericColumns();

        TreemapConfig cfg = ds.GetTreemap(analysisId) ?? new TreemapConfig();
        _tileLabels = cfg.TileLabels;
        _legendDetail = cfg.LegendDetail;
        // Flags bit 1 enables the "Other" bucket and bit 2 includes missing values; other bits are
        // ignored.
        _useOther = (cfg.Flags & 1) != 0;
        _inclMissing = (cfg.Flags & 2) != 0;
        _otherPct = cfg.OtherPct;
        string cat = SavedName(cfg.CategoryCol);
        // An empty or null saved name leaves the set empty, meaning nothing is selected.
        if (cat is not null && cat.Length > 0) _category.Add(cat);
        string m = SavedName(cfg.MeasureCol);
        if (m is not null && m.Length > 0) _measure.Add(m);
        RestoreSaved(cfg.GalleryCsv, _gallery);
        _levels.AddRange(SavedNameList(cfg.LevelsCsv));
        // A level equal to the category dimension is a duplicate and is
        // skipped.
        _levels.RemoveAll(n => _category.Contains(n));

        BuildBar();
        // Chart inside a plot grid with the gallery focus ring layered
        // over it.
        _plotGrid.Children.Add(_contentHost);
        // Children are added in paint order: the ring and note overlay follow the content so they
        // draw on top of the chart.
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _galleryView.CellClicked += OnGalleryCellClicked;

        // The notes overlay counts as showing only while the single chart is the host's content;
        // its change callback raises Changed only after construction finishes, so restoring notes
        // during setup emits nothing.
        _notes = new SingleChartNotes(
            _chart, _noteOverlay, Ds, _analysisId,
            () => _contentHost.Content == _chart,
            CurrentPlot,
            () => { if (_built) RaiseChanged(); RefreshInspectorStyle(); });
        AttachChartContextMenu(BuildChartContextMenu());

        Rebuild();
        // Set after the first Rebuild so that the initial build does not raise Changed as if the
        // user had edited the panel.
        _built = true;
    }

    protected override void ReloadContent()
    {
        BuildBar();
        Rebuild();
    }

    private void RebuildBar()
    {
        // A bar edit is deferred while live; Rebuild re-activates.
        DeferWhileLive(() => { BuildBar(); Rebuild(); });
    }

    // Levels are mutually exclusive with Category - committing a Category
    // value prunes them.
    private void CategoryChanged()
    {
        // Only levels are pruned; the category itself is kept, so a column chosen as category wins
        // over the same column chosen as a level.
        _levels.RemoveAll(n => _category.Contains(n));
        RebuildBar();
    }

    // The Display Settings tab: Legend Detail. Rebuilds immediately.
    protected override Action<StackPanel>? InspectorDisplayOptions => host =>
    {
        host.Children.Add(StratumControlBar.ChipPicker("Legend Detail",
            EngineConstants.PickerLabels("categoryLegendDetail"),
            Math.Clamp(_legendDetail, 0, 2), i => { _legendDetail = i; Rebuild(); }));
    };

    private int CategoryIndex()
    {
        var cat = _category.FirstOrDefault();
        // With no category chosen this returns -1 rather than looking up an index.
        return cat is not null ? PickIndex(cat) : -1;
    }

    // Inspector keys follow the Series tab's rows and show/hide follows the
    // Legend tab.
    private void ComputeInspectorConfig(int categoryIndex)
    {
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    public override bool InspectorVisible => _inspectorVisible;

    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    private void ToggleInspector(bool on)
    {
        if (_inspectorVisible == on) return;     // Changed only on a real flip
        _inspectorVisible = on;
        if (on)
        {
            // The inspector is created lazily on first show and reused afterwards; hiding
            // collapses it rather than removing it.
            if (_inspector is null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId)
                {
                    DisplayOptions = InspectorDisplayOptions,
                };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                // A gallery content change can switch scope mid-Configure - take
                // the focus ring with it.
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, Dock.Right);
                // Inserted first so DockPanel docks it to the right before the plot fills the
                // remaining space.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector is not null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            // Hiding the inspector ends any focused gallery scope, so the focus ring is
            // recomputed.
            UpdateGalleryFocusRing();
        }
        RaiseInspectorVisibility(on);
    }

    private void OnInspectorChanged()
    {
        if (_galleryActive)
        {
            // While live, a full Rebuild (which re-activates the gallery) runs
            // render-only, and Changed is raised once after it.
            _renderOnly = true;
            try { Rebuild(); }
            finally { _renderOnly = false; }
            if (_built) RaiseChanged();
        }
        else
        {
            // Outside the gallery an inspector edit only needs a repaint of the existing chart,
            // not a rebuild.
            _chart.InvalidateVisual();
            if (_built) RaiseChanged();
        }
    }

    // ---- Chart context menus: card actions + Chart Notes ----

    private ContextMenu BuildChartContextMenu()
    {
        var cm = new ContextMenu();
        CardMenu.AddCardActions(cm, this);
        cm.Items.Add(new Separator());
        _notes.AttachTo(cm);
        return cm;
    }

    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    private void RefreshInspectorStyle()
    {
        if (_inspectorVisible) _inspector?.Refresh();
    }

    private static readonly List<string> TreemapAnnotationKinds = new();
}
