/*
 * Hosts the PCA biplot analysis as a sidebar panel. Principal-component picks and the standardise
 * toggle are stored in fields, and each change triggers a full Rebuild. Drawing, hit testing, zoom
 * geometry and loupe rectangles all come from the dataset's Biplot calls, keyed by the analysis
 * id. A chart inspector is created lazily on first show and afterwards is only shown or hidden;
 * its edits redraw the chart and, once the panel is marked built, raise a change notification.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using StratumWin.Native;
using StratumWin;
using StratumWin.Controls;

namespace StratumWin.Panels;

/// <summary>Analysis Biplot sidebar panel — rebuilds the PCA biplot on any config change</summary>
public sealed partial class BiplotPanel : AnalysisPanel
{
    SingleChartNotes _notes = null!;
    public override Charts.IChartImageSource Chart => _chart;

    private readonly List<(string Name, int Index)> _numeric;
    private readonly List<(string Name, int Index)> _discrete;
    private readonly string _analysisId;
    private bool _built;
    private readonly HashSet<string> _params = new HashSet<string>();
    private readonly HashSet<string> _groups = new HashSet<string>();
    private bool _standardise = true;
    /// <summary>
    /// Zero-based component indices for the X and Y axes; the defaults 0 and 1 plot the first two
    /// components against each other.
    /// </summary>
    private int _pc1 = 0, _pc2 = 1;
    private MenuPickerHandle _pc1Picker = null!, _pc2Picker = null!;
    private int _pcCount = 4;

    protected override void ReloadContent() => Rebuild();

    public override string AnalysisId => _analysisId;

    List<InspectorSeriesRow>? _seriesKeysForInspector;
    bool _hasLegendForInspector;

    /// <summary>
    /// Pulls the series rows and the legend flag for this analysis from the dataset and caches them
    /// for the inspector.
    /// </summary>
    void ComputeInspectorConfig(string groupsCsv)
    {
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    public override bool InspectorVisible => _inspectorVisible;
    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    void ToggleInspector(bool on)
    {
        // A repeated call with the current state returns early, so the visibility event fires only
        // on a real change.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // The inspector is built and wired only once; later toggles just flip its visibility,
            // so its handlers are never attached twice.
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += () => { };
                DockPanel.SetDock(_inspector, Dock.Right);
                // Inserted at index 0 so it precedes the existing chart children in the
                // container's order.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else
        {
            if (_inspector != null) _inspector.Visibility = Visibility.Collapsed;
        }
        RaiseInspectorVisibility(on);
    }

    void OnInspectorChanged()
    {
        _chart.InvalidateVisual();
        // The redraw always happens, but the change notification waits until the panel is marked
        // built.
        if (_built) RaiseChanged();
    }

    ContextMenu BuildChartContextMenu()
    {
        var menu = new ContextMenu();
        CardMenu.AddCardActions(menu, this);
        menu.Items.Add(new Separator());
        _notes.AttachTo(menu);
        return menu;
    }

    /// <summary>
    /// Pins a value into [0, 1]: -0.2 gives 0, 1.5 gives 1 and 0.4 passes through unchanged.
    /// </summary>
    static double Clamp01(double v)
    {
        if (v < 0) return 0;
        if (v > 1) return 1;
        return v;
    }

    void RefreshInspectorStyle()
    {
        if (_inspectorVisible)
        {
            _inspector?.Refresh();
        }
    }

    void OnStandardiseToggled(bool on)
    {
        _standardise = on;
        Rebuild();
    }

    void OnPc1Picked(int i)
    {
        _pc1 = i;
        Rebuild();
    }

    void OnPc2Picked(int i)
    {
        _pc2 = i;
        Rebuild();
    }

    bool IsChartShown() => ReferenceEquals(_contentHost.Content, _chart);

    void OnStyleChanged()
    {
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }

    bool SupportsLoupe() => Ds.SupportsZoomLoupe(_analysisId);

    void EnableLoupeDrag()
    {
        // The loupe rectangles are requested from the dataset for the current width and height
        // each time the drag needs them.
        _chart.EnableLoupePanelDrag((w, h) => Ds.BiplotLoupeRects(w, h, _analysisId));
    }

    string ZoomGeometry(double w, double h) =>
        Ds.BiplotZoomGeometry(_analysisId, w, h);

    /// <summary>
    /// Passes an empty string and 0 as the trailing arguments, matching HitTestChart.
    /// </summary>
    List<DrawOp> BuildDisplayList(double w, double h) =>
        Ds.BiplotDisplayList(w, h, _analysisId, "", 0);

    /// <summary>
    /// Parameters arrive as (px, py, w, h), but the dataset call takes the width and height first.
    /// </summary>
    List<TooltipRow> HitTestChart(double px, double py, double w, double h) =>
        Ds.BiplotHitTest(w, h, px, py, _analysisId, "", 0);
}
