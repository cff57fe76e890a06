/*
 * Holds the settings state for a contour plot card and turns edits to it into rebuilds. Axis,
 * value and gallery choices are kept as sets of saved column names, and the aggregate, level,
 * fill, palette, bandwidth and point settings are kept as fields. Each picker callback updates its
 * field and then calls Rebuild. The inspector side panel is created on first use and is hidden
 * rather than removed afterwards. Drawing, hit-testing and zoom geometry are all passed to Ds,
 * keyed by the analysis id and the current size.
 */
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Native;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace StratumWin.Panels;

public sealed partial class ContourPlotPanel : AnalysisPanel
{
    SingleChartNotes _notes;
    readonly List<(string name, int idx)> _axis, _numeric, _discrete;
    readonly string _analysisId;
    bool _built, _galleryActive;
    private bool _renderOnly;
    /// <summary>
    /// Track fills these sets with saved column names, and Axis turns a set's first name back into
    /// an index through PickIndex.
    /// </summary>
    readonly HashSet<string> _xSet = new(), _ySet = new(), _zSet = new();
    private readonly HashSet<string> _gallery = new();
    /// <summary>
    /// _aggCode is 0 when no value column is chosen; otherwise it is a 1-based code into AggLabels,
    /// as OnZChanged and OnAgg keep it.
    /// </summary>
    private int _aggCode, _levels;
    private bool _filled, _showPoints;
    int _paletteCode = 1;
    private double _bandwidth;
    static List<string> PaletteLabels => EngineConstants.PickerLabels("heatmapPalette");
    static List<string> AggLabels => EngineConstants.PickerLabels("heatmapValueAggregate");
    private ToggleButton? _aggPicker;
    public override IChartImageSource? Chart
        => _galleryActive ? _galleryView : _chart;
    public override string AnalysisId => _analysisId;
    public override bool IsGalleryMode => _gallery.Count > 0;
    /// <summary>Raw Aggregate code (1..AggLabels.Count) -> valid index; falls back to 0.</summary>
    private static int AggLabelIndex(int aggCode)
        => aggCode < 1 || aggCode > AggLabels.Count ? 0 : aggCode - 1;
    protected override Action<StackPanel>? InspectorDisplayOptions => host =>
    {
        // The stored palette code is clamped only for display, so an out-of-range code still
        // highlights a valid chip.
        host.Children.Add(StratumControlBar.ChipPicker("Palette", PaletteLabels,
            Math.Clamp(_paletteCode, 0, PaletteLabels.Count - 1), i => { _paletteCode = i; Rebuild(); }));
        host.Children.Add(StratumControlBar.ChipCheck("Fill", _filled, v => { _filled = v; Rebuild(); }));
    };
    void OnZChanged()
    {
        // Clearing every value column drops the aggregate to 0, and choosing the first value
        // column while the aggregate is 0 starts it at code 1.
        if (_zSet.Count == 0) _aggCode = 0;
        else if (_aggCode == 0) _aggCode = 1;
        Rebuild();
    }
    private ContextMenu BuildChartContextMenu()
    {
        var menu = new ContextMenu();
        CardMenu.AddCardActions(menu, this);
        menu.Items.Add(new Separator());
        _notes.AttachTo(menu);
        return menu;
    }
    static double Clamp01(double v) => Math.Clamp(v, 0, 1);
    void RefreshInspectorStyle()
    {
        if (_inspectorVisible) _inspector?.Refresh();
    }

    protected override void ReloadContent() => Rebuild();
    public override bool InspectorVisible => _inspectorVisible;
    public override void SetInspectorVisible(bool on) => ToggleInspector(on);
    void ToggleInspector(bool on)
    {
        // Returning early when the state is unchanged prevents a second inspector from being built
        // and a duplicate visibility event from being raised.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                DockPanel.SetDock(_inspector, Dock.Right);
                // The inspector goes in at index 0 so that it takes the right-hand dock before the
                // chart fills the remaining space.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            _inspector.Visibility = Visibility.Collapsed;
        }
        RaiseInspectorVisibility(on);
    }

    /// <summary>The inspector edited the chart config: re-render the gallery (render-only while rebuilding)
    /// or repaint the interactive chart in place without a reload, then raise the card's changed
    /// notification once the panel is built.</summary>
    private void OnInspectorChanged()
    {
        if (_galleryActive)
        {
            _renderOnly = true;
            // The finally block clears _renderOnly even if Rebuild throws, so later rebuilds are
            // not left in render-only mode.
            try { Rebuild(); } finally { _renderOnly = false; }
            if (_built) RaiseChanged();
            return;
        }
        // This only repaints the chart and does not reload its data.
        _chart.InvalidateVisual();
        if (_built) RaiseChanged();
    }
    void Track(HashSet<string> set, int idx)
    {
        var n = SavedName(idx);
        // Empty or null saved names are skipped, so a missing column never enters a set.
        if (n is { Length: > 0 }) set.Add(n);
    }
    /// <summary>
    /// This converts a 0-based picker index to a 1-based code: i=0 gives 1, and an index past the
    /// end gives AggLabels.Count.
    /// </summary>
    void OnAgg(int i) { _aggCode = Math.Clamp(i, 0, AggLabels.Count - 1) + 1; Rebuild(); }
    void OnLevels(int i) { _levels = i; Rebuild(); }
    void OnBandwidth(double v) { _bandwidth = v; Rebuild(); }
    void OnPoints(bool v) { _showPoints = v; Rebuild(); }
    bool InteractiveActive() => _contentHost.Content == _chart;
    void NotifyChanged()
    {
        // Changed is raised only after the first build, while the inspector refreshes either way.
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }
    int Axis(HashSet<string> set) => PickIndex(set.FirstOrDefault());
    List<DrawOp> ChartDisplayList(double w, double h) =>
        Ds.ContourPlotDisplayList(w, h, _analysisId, "", "", 0);
    List<TooltipRow> ChartHitTest(double px, double py, double w, double h) =>
        Ds.ContourPlotHitTest(w, h, px, py, _analysisId, "", "", 0);
    string ChartZoomGeometry(double w, double h) =>
        Ds.ContourZoomGeometry(_analysisId, w, h);
}
