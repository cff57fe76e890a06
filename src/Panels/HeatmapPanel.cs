using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

using SkiaSharp;

namespace StratumWin.Panels;

/// <summary>
/// Binned heatmap panel: X/Y axis columns, an optional value column with its aggregate, palette,
/// cell aspect and an X bin count that defaults to the engine's √N.
/// </summary>
public sealed partial class HeatmapPanel : AnalysisPanel
{
    private SingleChartNotes _notes = null!;
    private readonly List<(string Name, int Index)> _axis;
    private readonly List<(string Name, int Index)> _numeric;
    private readonly List<(string Name, int Index)> _discrete;
    private readonly string _analysisId;
    private bool _galleryActive;
    private bool _built;

    /// <summary>
    /// An empty string means the column is unbound; SyncAggWithZ and UpdateControlVisibility test
    /// Length rather than null.
    /// </summary>
    private string _x = "", _y = "", _z = ""; // bound X-axis / Y-axis / value column names

    /// <summary>Value-cell aggregate: 0 = no override (no value column bound), otherwise the aggregate picker's index + 1.</summary>
    private int _aggCode;
    /// <summary>Chart shape index.</summary>
    private int _shape;
    /// <summary>Color palette index into <see cref="PaletteLabels"/>.</summary>
    private int _palette;
    /// <summary>X-axis bin count override; 0 = the engine's √N default (<see cref="AutoBinsX"/>).</summary>
    private int _binsX;

    /// <summary>Cell aspect ratio.</summary>
    private double _aspect;

    /// <summary>Plot-card gallery variables.</summary>
    private readonly HashSet<string> _gallery;

    private MenuPickerHandle? _aggPicker;

    /// <summary>Set while an inspector change re-renders the gallery.</summary>
    private bool _renderOnly;

    /// <summary>The "(√N)" placeholder label, shown while <see cref="_binsX"/> is 0.</summary>
    private TextBlock _binsAuto = null!;

    /// <summary>Bin count stepper, wired with the settle coalescer.</summary>
    private CountStepper _binsCount = null!;

    /// <summary>Reset-to-auto button, shown only while <see cref="_binsX"/> overrides.</summary>
    private Button _binsReset = null!;

    private static List<string> AggLabels => EngineConstants.PickerLabels("heatmapValueAggregate");
    private static List<string> PaletteLabels => EngineConstants.PickerLabels("heatmapPalette");

    /// <summary>What the workbench exports: the chart, or the gallery grid in gallery mode.</summary>
    public override IChartImageSource Chart => _galleryActive ? _galleryView : _chart;

    public override string AnalysisId => _analysisId;

    /// <summary>
    /// Gallery mode: at least one gallery variable is bound.
    /// </summary>
    public override bool IsGalleryMode => _gallery.Count > 0;

    /// <summary>The analysis's initial bin count (√N) — the engine default when <see cref="_binsX"/> is 0.</summary>
    private int AutoBinsX() => StratumNative.HeatmapAutoBinsX(Ds.Handle);

    /// <summary>Sync <see cref="_aggCode"/> with the bound value column: an unbound one clears the override, a freshly bound one defaults to the first aggregate, and the picker follows.</summary>
    private void SyncAggWithZ()
    {
        // Order matters: clearing or defaulting _aggCode runs before the picker update, which is
        // skipped at code 0 since no picker entry maps to it.
        if (_z.Length == 0)
            _aggCode = 0;
        else if (_aggCode == 0)
            _aggCode = 1;
        // Code 1 selects picker entry 0; the clamp keeps a stale code inside the current label
        // list.
        if (_aggPicker != null && _aggCode >= 1)
            _aggPicker.SetSelected(Math.Clamp(_aggCode - 1, 0, AggLabels.Count - 1));
    }

    /// <summary>In-place show/hide of the picker as the bound columns change.</summary>
    private void UpdateControlVisibility()
    {
        if (_aggPicker != null)
            _aggPicker.Button.Visibility = _z.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    protected override Action<StackPanel>? InspectorDisplayOptions => host =>
    {
        host.Children.Add(StratumControlBar.ChipPicker("Palette", PaletteLabels, Math.Clamp(_palette, 0, PaletteLabels.Count - 1), i => { _palette = i; Rebuild(); }));
        // Aspect steps by 0.25 within 0.25..4, shown with two decimals.
        host.Children.Add(StratumControlBar.ChipDoubleStepper("Aspect", _aspect, 0.25, 4, 0.25, v => { _aspect = v; Rebuild(); }, 2, "", ""));
    };

    protected override void ReloadContent() => Rebuild();

    public override bool InspectorVisible => _inspectorVisible;

    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    private void ToggleInspector(bool on)
    {
        // Same guard and one-time inspector creation as the pie panel; only a real change raises
        // the visibility event.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, Dock.Right);
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            UpdateGalleryFocusRing();
        }
        RaiseInspectorVisibility(on);
    }

    private void OnInspectorChanged()
    {
        if (_galleryActive)
        {
            // Gallery cards are re-rendered under _renderOnly; finally guarantees the flag resets.
            _renderOnly = true; try { Rebuild(); } finally { _renderOnly = false; }
            if (_built) RaiseChanged();
            return;
        }
        _chart.InvalidateVisual();
        if (_built) RaiseChanged();
    }

    private static TextBlock ControlLabel(string text) => new()
    {
        Text = text,
        VerticalAlignment = VerticalAlignment.Center,
        FontSize = StratumTheme.CalloutSize,
        Margin = new Thickness(0, 0, 6, 0),
    };

    /// <summary>X-axis bin stepper paired with its "(√N)" placeholder and reset button.</summary>
    private FrameworkElement BuildBinsControl()
    {
        _binsAuto = ControlLabel("(√N)");
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        var settle = StratumControlBar.SettlingStepper(panel);
        // Starts at the override or, when _binsX is 0, at the current √N value; the range is
        // 2..200 in steps of 1.
        _binsCount = new CountStepper(_binsX > 0 ? _binsX : AutoBinsX(), 2, () => 200, 1, null, null, null);
        _binsCount.Stepped += () =>
        {
            // Each step writes the override immediately but defers the rebuild as incidental, so
            // rapid stepping coalesces into fewer renders.
            _binsX = _binsCount.Current;
            RefreshBinsLabel();
            settle.Incidental(Rebuild);
        };
        _binsCount.Submitted += () =>
        {
            // Compares against the effective count, so submitting the value already shown
            // (including the auto value) is a no-op and keeps _binsX at 0 in auto mode.
            int before = _binsX > 0 ? _binsX : AutoBinsX();
            int committed = _binsCount.Take();
            if (committed == before) return;
            _binsX = committed;
            RefreshBinsLabel();
            settle.Deliberate(Rebuild);
        };
        _binsReset = new Button { Content = "↩", Width = 22, Padding = new Thickness(0), VerticalAlignment = VerticalAlignment.Center, ToolTip = Loc.T("Reset to √N"), Margin = new Thickness(4, 0, 0, 0) };
        // Reset returns to auto by zeroing _binsX; RefreshBinsLabel then reloads the stepper with
        // √N before the rebuild.
        _binsReset.Click += (_, _) => { _binsX = 0; RefreshBinsLabel(); settle.Deliberate(Rebuild); };
        var label = ControlLabel(Loc.T("X Bins"));
        label.Margin = new Thickness(0, 0, 4, 0);
        panel.Children.Add(label);
        _binsCount.AddTo(panel);
        _binsAuto.Margin = new Thickness(4, 0, 0, 0);
        panel.Children.Add(_binsAuto);
        panel.Children.Add(_binsReset);
        // Run once after construction so the placeholder/reset visibility matches the initial
        // _binsX.
        RefreshBinsLabel();
        return panel;
    }

    /// <summary>Sync the stepper's displayed value with the current bin mode + toggle "(√N)" ↔ reset button.</summary>
    private void RefreshBinsLabel()
    {
        // In auto mode the stepper mirrors the engine default, so a later step starts from the
        // real √N value rather than a stale number.
        if (_binsX == 0) _binsCount?.Set(AutoBinsX()); // follow the √N default while unset
        // Null checks let this run before BuildBinsControl has created the controls; exactly one
        // of "(√N)" and the reset button is visible.
        if (_binsAuto != null)  _binsAuto.Visibility  = _binsX == 0 ? Visibility.Visible : Visibility.Collapsed;
        if (_binsReset != null) _binsReset.Visibility = _binsX != 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private ContextMenu BuildChartContextMenu()
    {
        var menu = new ContextMenu();
        CardMenu.AddCardActions(menu, this);
        menu.Items.Add(new Separator());
        _notes.AttachTo(menu);
        return menu;
    }

    private static readonly List<string> HeatmapAnnotationKinds = new();

    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    /// <summary>Refresh the inspector in place while it is shown.</summary>
    private void RefreshInspectorStyle()
    {
        if (_inspectorVisible) _inspector?.Refresh();
    }

    private string FindName(int idx, List<(string Name, int Index)> pool) => SavedName(idx);

    /// <summary>
    /// Picker index i is stored as i + 1 so that 0 stays free for "no value column".
    /// </summary>
    private void OnAggregateChanged(int i) { _aggCode = i + 1; Rebuild(); }

    private void OnShapeChanged(int i) { _shape = i; Rebuild(); }

    private bool ChartIsCurrent() => _contentHost.Content == _chart;

    private void OnAfterScopeCommit()
    {
        // A scope commit does not raise Changed itself, so it is raised here once the panel has
        // been built.
        if (_built) RaiseChanged(); // a scope commit never raises Changed; keep the workbench in sync
        RefreshInspectorStyle();
    }

    private int FindIdx(string name, List<(string Name, int Index)> pool) => PickIndex(name);

    private List<DrawOp> PartitionDisplayList(double w, double h)
        => Ds.HeatmapDisplayList(w, h, _analysisId, "", "", 0);

    private List<Native.TooltipRow> PartitionHitTest(double px, double py, double w, double h)
        => Ds.HeatmapHitTest(w, h, px, py, _analysisId, "", "", 0);

    private string AnnotationPartitionContext(double w, double h) => Ds.HeatmapZoomGeometry(_analysisId, w, h);
}
