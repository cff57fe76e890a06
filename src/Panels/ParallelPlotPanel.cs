/*
 * Builds a parallel-coordinates view of a dataset. The constructor reads the saved configuration
 * for this analysis id and wires the toolbar pickers so that each one calls Rebuild. It then docks
 * an axis-order strip above the chart and assembles the chart area before the first Rebuild. The
 * axis list _vars is the state shared by drag reordering and the add-axis picker, and every edit
 * to it goes through RebuildAxisEditor, which redraws the strip and then the plot. The floating
 * inspector is created on first show and reused afterwards; its edits repaint the chart and raise
 * Changed once construction has finished.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

public sealed partial class ParallelPlotPanel : AnalysisPanel

{

    private SingleChartNotes _notes = null!;
    private readonly List<(string Name, int Index)> _numeric;
    private readonly List<(string Name, int Index)> _discrete;

    private readonly string _analysisId;
    /// <summary>
    /// False while the constructor runs, so the notes and inspector callbacks skip RaiseChanged
    /// during setup; it is set as the last constructor step.
    /// </summary>
    private bool _built;

    private readonly List<string> _vars = new();
    /// <summary>
    /// The constructor seeds this only with a non-empty saved name, so an empty set means no color
    /// column was chosen.
    /// </summary>
    private readonly HashSet<string> _colorBySet = new();
    private readonly HashSet<string> _invertedSet = new();
    /// <summary>
    /// Index into the scale picker's labels; the picker's initial selection clamps it to 0..1, but
    /// the stored value stays as saved until the user picks.
    /// </summary>
    private int _normalization;
    /// <summary>
    /// Palette index, clamped to the palette label range only when the inspector shows the chip.
    /// </summary>
    private int _rampCode;

    private static List<string> PaletteLabels => EngineConstants.PickerLabels("heatmapPalette");

    /// <summary>Axis-ordering editor (drag to reorder), shown above the plot.</summary>
    private readonly StackPanel _axisEditor = new() { Margin = new Thickness(8, 4, 8, 2) };
    private string? _axisDragName;
    private Point _axisDragStart;

    private List<InspectorSeriesRow> _seriesKeysForInspector = new();
    private bool _hasLegendForInspector;
    private bool _lastContinuous;

    public override IChartImageSource Chart => _chart;
    public override string AnalysisId => _analysisId;

    public ParallelPlotPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _numeric = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();

        // With nothing saved for this analysis id, a default config supplies the starting values.
        var cfg = ds.GetParallelPlot(analysisId) ?? new ParallelPlotConfig();
        _normalization = cfg.Normalization;
        _rampCode = cfg.RampIdx;
        _vars.AddRange(SavedNameList(cfg.VarsCsv));
        var savedColorBy = SavedName(cfg.ColorByIdx);
        if (!string.IsNullOrEmpty(savedColorBy)) _colorBySet.Add(savedColorBy);
        RestoreSaved(cfg.InvertedCsv, _invertedSet);

        // Discrete columns come first, then numeric columns not already listed, so a column in
        // both lists appears once. For example, discrete {Group, Site} and numeric {Age, Site}
        // give Group, Site, Age.
        var toolbarDiscSet = new HashSet<string>(_discrete.ConvertAll(t => t.Name));
        var numericNames = _numeric.ConvertAll(t => t.Name).Where(n => !toolbarDiscSet.Contains(n));
        var colorByOptions = _discrete.ConvertAll(t => t.Name).Concat(numericNames).ToList();
        Bar.AddColumnPicker("Color By", colorByOptions, _colorBySet, Rebuild, true, 1, false, Loc.T("None"))
            .Button.WithHint("parallelPlot.colorBy");
        Bar.AddPointLabelsPicker(Ds, _analysisId, Rebuild);
        Bar.AddDivider();
        Bar.AddMenuPicker("Scale", EngineConstants.PickerLabels("parallelNormalization"),
            Math.Clamp(_normalization, 0, 1), i => { _normalization = i; Rebuild(); }).WithHint("parallelPlot.scale");
        Bar.AddDivider();
        AddInteractionToggles(Rebuild, true);
        SetChartPlotHints("parallelPlot.interpret", true, false, "universal.zoom");

        // The axis strip docks on top of the plot+inspector chart area.
        if (Content is DockPanel panel)
        {
            DockPanel.SetDock(_axisEditor, Dock.Top);
            panel.Children.Insert(0, _axisEditor);
        }

        // Adding the overlay after the content host places it above the content, because later
        // panel children render on top.
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        // Notes apply only while the chart itself is the host's content.
        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
            () => ReferenceEquals(_contentHost.Content, _chart),
            CurrentPlot, () =>
            {
                if (_built) RaiseChanged();
                RefreshInspectorStyle();
            });
        AttachChartContextMenu(BuildChartContextMenu());

        _chart.EnableRowMarking(Ds, _analysisId, Ds.ParallelPlotRowMarker(_analysisId, 0));
        _chart.EnableReveal(HitRevealAt);
        // The strip is filled from the restored _vars before the first Rebuild.
        RefreshAxisEditor();
        Rebuild();
        _built = true;
    }

    private ContextMenu BuildChartContextMenu()
    {
        var menu = new ContextMenu();
        CardMenu.AddCardActions(menu, this);
        menu.Items.Add(new Separator());
        _notes.AttachTo(menu);
        return menu;
    }

    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    /// <summary>Re-paint the open floating inspector after a standalone Style change.</summary>
    private void RefreshInspectorStyle()
    {
        if (_inspectorVisible) _inspector?.Refresh();
    }

    private void RefreshAxisEditor()
    {
        _axisEditor.Children.Clear();
        var header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 3) };
        header.Children.Add(new TextBlock { Text = Loc.T("Axis (drag to reorder)"), FontSize = StratumTheme.CaptionSize,
            Foreground = SystemColors.GrayTextBrush, VerticalAlignment = VerticalAlignment.Center });
        _axisEditor.Children.Add(header);
        var wrap = new WrapPanel { Orientation = Orientation.Horizontal };
        for (int i = 0; i < _vars.Count; i++) wrap.Children.Add(BuildAxisChip(i));
        _axisEditor.Children.Add(wrap);
        _axisEditor.Children.Add(BuildAxisAddRow());
    }

    private void RebuildAxisEditor() => DeferWhileLive(() => { RefreshAxisEditor(); Rebuild(); });

    /// <summary>
    /// Moves src next to target. For [A,B,C,D], moving A after C removes A to give [B,C,D]; target
    /// C is then at index 1, so insertion at 2 yields [B,C,A,D]. A missing src, or src equal to
    /// target, leaves the order unchanged.
    /// </summary>
    private void MoveAxis(string src, string target, bool after)
    {
        if (src == target) return;
        int si = _vars.IndexOf(src);
        if (si < 0) return;
        _vars.RemoveAt(si);
        int ti = _vars.IndexOf(target);
        // When the target is absent, src is appended at the end.
        if (ti < 0) ti = _vars.Count;
        // Min keeps the index at most Count when ti is already Count and after adds one.
        int ins = Math.Min(after ? ti + 1 : ti, _vars.Count);
        _vars.Insert(ins, src);
        RebuildAxisEditor();
    }

    private FrameworkElement BuildAxisAddRow() => Bar.AppendColumnPicker(
        "Add Axis", "Add Axis", () => _numeric.FindAll(cn => !_vars.Contains(cn.Name)).ConvertAll(cn => cn.Name),
        col => { _vars.Add(col); RebuildAxisEditor(); });

    protected override Action<StackPanel>? InspectorDisplayOptions => host =>
    {
        // _lastContinuous comes from the last ComputeInspectorConfig, so the palette chip appears
        // only for continuous coloring.
        if (_lastContinuous)
            host.Children.Add(StratumControlBar.ChipPicker("Palette", PaletteLabels,
                Math.Clamp(_rampCode, 0, PaletteLabels.Count - 1), i => { _rampCode = i; Rebuild(); }));
    };

    protected override void ReloadContent() { RefreshAxisEditor(); Rebuild(); }

    private void ComputeInspectorConfig()
    {
        var continuous = Ds.ParallelPlotColorContinuous(_analysisId);
        _lastContinuous = continuous;
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    public override bool InspectorVisible => _inspectorVisible;

    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    private void ToggleInspector(bool on)
    {
        // Repeated calls with the same state do nothing, so the inspector is not inserted twice
        // and the visibility event is not raised again.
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
                // Inserting at index 0 keeps the plot grid as the last child, the one a DockPanel
                // stretches by default.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            // Hiding rather than removing keeps the instance and its handlers for the next show.
            _inspector.Visibility = Visibility.Collapsed;
        }

        RaiseInspectorVisibility(on);
    }

    private void OnInspectorChanged()
    {
        _chart.InvalidateVisual();
        if (_built) RaiseChanged();
    }

    /// <summary>
    /// Gray at low alpha (20 and 40 of 255), shared by all instances as static brushes.
    /// </summary>
    private static readonly Brush ChipBackground = new SolidColorBrush(Color.FromArgb(20, 128, 128, 128));
    private static readonly Brush ChipBorder = new SolidColorBrush(Color.FromArgb(40, 128, 128, 128));
}
