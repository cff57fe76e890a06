/*
 * Builds and hosts a slopegraph analysis view. The constructor restores saved settings from the
 * dataset's slopegraph config, or from defaults when none is stored. It then adds toolbar pickers
 * whose callbacks update the panel fields and, in most cases, call Rebuild. Finally it assembles
 * the stage editor, chart area and notes overlay. In input form 0 the stages are an ordered list
 * of numeric columns edited in a strip above the chart; other forms use single Entity, Stage and
 * Value pickers instead. Drawing, hit testing and zoom geometry are all delegated to the dataset
 * by analysis id, and the inspector is created lazily the first time it is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

public sealed partial class SlopegraphPanel : AnalysisPanel
{
    public override IChartImageSource Chart => _chart;
    public override string AnalysisId => _analysisId;

    private SingleChartNotes _notes;

    /// <summary>
    /// Column pools taken from the dataset once at construction; picker selections are kept as
    /// names in the hash sets below, not as indexes.
    /// </summary>
    private readonly List<(string Name, int Index)> _numeric, _discrete, _stage;
    private readonly string _analysisId;

    /// <summary>
    /// Stays false until the constructor finishes, so the notes and inspector callbacks do not
    /// raise Changed during the initial build.
    /// </summary>
    private bool _built;

    /// <summary>
    /// Value 0 selects the wide form with the stage editor; any other value shows the Entity, Stage
    /// and Value pickers instead.
    /// </summary>
    private int _inputForm;
    private int _wideLines;
    private FrameworkElement _linesPicker;

    /// <summary>
    /// Ordered stage column names, one editor row each; removal is refused once only two remain.
    /// </summary>
    private readonly List<string> _stages = new();

    private readonly HashSet<string> _labelSet = new();
    private readonly HashSet<string> _entitySet = new();
    private readonly HashSet<string> _stageColSet = new();
    private readonly HashSet<string> _valueSet = new();

    private int _statCode;
    /// <summary>
    /// Maps a Statistic menu index back to its stat code, in the order returned by BarStats.
    /// </summary>
    private int[] _statCodes = Array.Empty<int>();
    private int _colorMode;
    private bool _showYAxis;

    private ColumnPickerHandle _entityLabelsPicker;
    private ColumnPickerHandle _entityPicker;
    private ColumnPickerHandle _stageColPicker;
    private ColumnPickerHandle _valuePicker;

    private readonly StackPanel _stagesEditor = new()
    {
        Margin = new Thickness(8, 4, 8, 2),
    };

    /// <summary>
    /// Filled by ComputeInspectorConfig; the series count decides whether the Color chip is
    /// offered.
    /// </summary>
    private List<InspectorSeriesRow> _seriesKeysForInspector = new();
    private bool _hasLegendForInspector = true;

    public SlopegraphPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _numeric = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();
        _stage = ds.StageColumns();

        // A missing config falls back to a fresh default, so every restore below reads defined
        // values.
        SlopegraphConfig c = ds.GetSlopegraph(analysisId) ?? new SlopegraphConfig();

        _inputForm = c.InputForm;
        _wideLines = c.WideLines;
        _statCode = c.StatCode;
        _colorMode = c.ColorMode;
        _showYAxis = c.ShowYAxis;

        _stages.AddRange(SavedNameList(c.StagesCsv));
        // Restores each saved single-column choice by name; if the saved index resolves to an
        // empty name, that set stays empty.
        Intersect(c.LabelIdx, _discrete, _labelSet);
        Intersect(c.EntityIdx, _discrete, _entitySet);
        Intersect(c.StageColIdx, _stage, _stageColSet);
        Intersect(c.ValueIdx, _numeric, _valueSet);

        List<string> nNames = _numeric.ConvertAll(t => t.Name);
        List<string> dNames = _discrete.ConvertAll(t => t.Name);
        List<string> sNames = _stage.ConvertAll(t => t.Name);

        // ---- Data ----

        List<string> dataForm = EngineConstants.PickerLabels("slopegraphInputForm");
        // Clamp keeps a stale saved index in range; for example, 5 with three labels selects index
        // 2. The stage editor is refreshed before Rebuild because its visibility depends on the
        // form.
        ToggleButton dataWrap = Bar.AddMenuPicker("Data",
            dataForm,
            Math.Clamp(_inputForm, 0, dataForm.Count - 1),
            i =>
            {
                _inputForm = i;
                RefreshStagesEditor();
                Rebuild();
            });
        Hints.WithHint(dataWrap, "slopegraph.dataForm");

        List<string> lineLabels = EngineConstants.PickerLabels("slopegraphWideLines");
        // Changing Lines must re-run UpdateControlVisibility, since Entity Labels only shows while
        // _wideLines is 0.
        _linesPicker = Hints.WithHint(Bar.AddMenuPicker(
            "Lines",
            lineLabels,
            Math.Clamp(_wideLines, 0, lineLabels.Count - 1),
            i =>
            {
                _wideLines = i;
                UpdateControlVisibility();
                Rebuild();
            }), "slopegraph.lines");

        // Unlike the pickers below, this one allows no selection, and that case is shown as row
        // number.
        _entityLabelsPicker = Bar.AddColumnPicker(
            "Entity Labels",
            dNames,
            _labelSet,
            Rebuild,
            noneLabel: Loc.T("Row Number"));
        Hints.WithHint(_entityLabelsPicker.Button, "slopegraph.entityLabels");

        // The Entity, Stage and Value pickers each hold exactly one required column, so PickIndex
        // reading the first name is enough.
        _entityPicker = Bar.AddColumnPicker(
            "Entity",
            dNames,
            _entitySet,
            Rebuild,
            maxSelections: 1,
            requireSelection: true);
        Hints.WithHint(_entityPicker.Button, "slopegraph.entity");

        _stageColPicker = Bar.AddColumnPicker(
            "Stage",
            sNames,
            _stageColSet,
            Rebuild,
            maxSelections: 1,
            requireSelection: true);
        Hints.WithHint(_stageColPicker.Button, "slopegraph.stageCol");

        _valuePicker = Bar.AddColumnPicker(
            "Value",
            nNames,
            _valueSet,
            Rebuild,
            maxSelections: 1,
            requireSelection: true);
        Hints.WithHint(_valuePicker.Button, "slopegraph.value");

        Bar.AddDivider();

        List<BarStatInfo> stats = Ds.BarStats(_analysisId);
        _statCodes = stats.Select(s => s.Code).ToArray();
        // A saved code that is not in the list makes the menu show the first statistic.
        int statIdx = Array.IndexOf(_statCodes, _statCode);
        if (statIdx < 0)
            statIdx = 0;
        Hints.WithHint(Bar.AddMenuPicker("Statistic",
            stats.Select(s => s.Label).ToList(), statIdx, i =>
            {
                _statCode = _statCodes[i];
                Rebuild();
            }), "slopegraph.statistic");

        AddInteractionToggles(Rebuild, true);
        SetChartPlotHints("slopegraph.interpret", true, true, "universal.zoom", false, false);

        // The stage editor goes in as the first, top-docked child, above the rest of the panel
        // content; this only happens when Content is a DockPanel.
        if (Content is DockPanel dp)
        {
            DockPanel.SetDock(_stagesEditor, Dock.Top);
            dp.Children.Insert(0, _stagesEditor);
        }

        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        // Notes are visible only while the content host shows the chart. Their change callback
        // raises Changed only after construction and always refreshes the inspector.
        _notes = new SingleChartNotes(
            _chart,
            _noteOverlay,
            Ds,
            _analysisId,
            () => _contentHost.Content == _chart,
            CurrentPlot,
            () =>
            {
                if (_built)
                    RaiseChanged();
                RefreshInspectorStyle();
            });

        AttachChartContextMenu(BuildChartContextMenu());

        // Runs after the notes and context menu are wired, and before _built is set, so this first
        // build raises no Changed event.
        RefreshStagesEditor();
        Rebuild();

        _built = true;
    }

    private ContextMenu BuildChartContextMenu()
    {
        ContextMenu menu = new();
        CardMenu.AddCardActions(menu, this);
        menu.Items.Add(new Separator());
        _notes.AttachTo(menu);
        return menu;
    }

    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    private void RefreshInspectorStyle()
    {
        if (_inspectorVisible)
            _inspector?.Refresh();
    }

    /// <summary>
    /// Rebuilds the strip from scratch: a header, one row per stage, then the add row. In non-wide
    /// forms it is left empty and collapsed.
    /// </summary>
    private void RefreshStagesEditor()
    {
        _stagesEditor.Children.Clear();
        if (_inputForm != 0)
        {
            _stagesEditor.Visibility = Visibility.Collapsed;
            return;
        }
        _stagesEditor.Visibility = Visibility.Visible;
        StackPanel head = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 2) };
        head.Children.Add(new TextBlock
        {
            Text = Loc.T("Stage"),
            Width = 180,
            FontSize = StratumTheme.CaptionSize,
            Foreground = SystemColors.GrayTextBrush,
            VerticalAlignment = VerticalAlignment.Center,
        });
        _stagesEditor.Children.Add(head);
        for (int i = 0; i < _stages.Count; i++)
            _stagesEditor.Children.Add(BuildStageRow(i));
        _stagesEditor.Children.Add(BuildStageAddRow());
    }

    /// <summary>
    /// Used by the add and remove handlers, so that a stage list change both redraws the rows and
    /// rebuilds the chart.
    /// </summary>
    private void RebuildStagesEditor() => DeferWhileLive(() =>
    {
        RefreshStagesEditor();
        Rebuild();
    });

    private FrameworkElement BuildStageRow(int i)
    {
        StackPanel row = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 1, 0, 1) };
        row.Children.Add(new TextBlock
        {
            Text = _stages[i],
            Width = 180,
            Margin = new Thickness(0, 0, 2, 0),
            TextTrimming = TextTrimming.CharacterEllipsis,
            ToolTip = _stages[i],
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = StratumTheme.BodySize,
        });
        Button remove = new() { Content = "✕", Width = 22, Margin = new Thickness(4, 0, 0, 0), FontSize = StratumTheme.BodySize, ToolTip = Loc.T("Remove") };
        // Hidden rather than Collapsed, so rows keep the same width when removal is blocked; the
        // click handler repeats the count check.
        remove.IsEnabled = _stages.Count > 2;
        remove.Visibility = _stages.Count > 2 ? Visibility.Visible : Visibility.Hidden;
        remove.Click += (_, _) =>
        {
            if (_stages.Count > 2)
            {
                // The captured index stays valid because every change rebuilds all rows. For
                // example, removing from three stages leaves two, and the rebuilt rows hide their
                // buttons.
                _stages.RemoveAt(i);
                RebuildStagesEditor();
            }
        };
        row.Children.Add(remove);
        return row;
    }

    private FrameworkElement BuildStageAddRow()
    {
        // The candidate list is recomputed on each call, offering only numeric columns not already
        // used as stages.
        return Bar.AppendColumnPicker(
            "Add Stage",
            "Add Stage",
            () => _numeric
                .FindAll(t => !_stages.Contains(t.Name))
                .ConvertAll(t => t.Name),
            col =>
            {
                _stages.Add(col);
                RebuildStagesEditor();
            });
    }

    /// <summary>
    /// Wide form shows Lines, and shows Entity Labels only when _wideLines is 0; every other form
    /// shows Entity, Stage and Value instead.
    /// </summary>
    private void UpdateControlVisibility()
    {
        bool wide = _inputForm == 0;
        SetVisible(_linesPicker, wide);
        SetVisible(_entityLabelsPicker?.Button, wide && _wideLines == 0);
        SetVisible(_entityPicker?.Button, !wide);
        SetVisible(_stageColPicker?.Button, !wide);
        SetVisible(_valuePicker?.Button, !wide);
    }

    internal static void SetVisible(FrameworkElement c, bool show)
    {
        if (c != null)
            c.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
    }

    protected override void ReloadContent()
    {
        RefreshStagesEditor();
        Rebuild();
    }

    /// <summary>
    /// Uses the set's first name, or null when the set is empty.
    /// </summary>
    private int PickIndex(HashSet<string> set, List<(string Name, int Index)> pool) =>
        PickIndex(set.FirstOrDefault());

    /// <summary>
    /// Drawing, hit testing and zoom all delegate to the dataset for this analysis id at the given
    /// plot size.
    /// </summary>
    private List<DrawOp> DrawOps(double w, double h) =>
        Ds.SlopegraphDisplayList(w, h, _analysisId, 0);

    private List<TooltipRow> HitTest(double px, double py, double w, double h) =>
        Ds.SlopegraphHitTest(w, h, px, py, _analysisId, 0);

    private string ZoomGeometry(double w, double h) =>
        Ds.SlopegraphZoomGeometry(_analysisId, w, h);

    /// <summary>
    /// Style chip index 1 turns the Y axis on. Color is not offered when the Y-axis style has more
    /// than one series, and its saved mode is clamped to 0 to 2.
    /// </summary>
    protected override Action<StackPanel> InspectorDisplayOptions => host =>
    {
        host.Children.Add(StratumControlBar.ChipPicker(
            "Style",
            EngineConstants.PickerLabels("slopegraphPresentation"),
            _showYAxis ? 1 : 0,
            i =>
            {
                _showYAxis = i == 1;
                Rebuild();
            }));

        if (!(_showYAxis && _seriesKeysForInspector.Count > 1))
        {
            host.Children.Add(StratumControlBar.ChipPicker(
                "Color",
                EngineConstants.PickerLabels("slopegraphColorMode"),
                Math.Clamp(_colorMode, 0, 2),
                i =>
                {
                    _colorMode = i;
                    Rebuild();
                }));
        }

    };

    private void ComputeInspectorConfig()
    {
        // Caches the series rows and legend flag from the dataset for the inspector's options.
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector = Ds.LegendTabShows(_analysisId);
    }

    public override bool InspectorVisible => _inspectorVisible;

    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    /// <summary>
    /// Does nothing if the state is unchanged. The inspector is built once, inserted first and
    /// docked right; hiding only collapses it, and every real change raises the visibility event.
    /// </summary>
    private void ToggleInspector(bool on)
    {
        if (_inspectorVisible == on)
            return;
        _inspectorVisible = on;
        if (on)
        {
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                DockPanel.SetDock(_inspector, Dock.Right);
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector != null)
            _inspector.Visibility = Visibility.Collapsed;
        RaiseInspectorVisibility(on);
    }

    /// <summary>
    /// Inspector edits repaint the chart without a Rebuild, and raise Changed only after
    /// construction.
    /// </summary>
    private void OnInspectorChanged()
    {
        _chart.InvalidateVisual();
        if (_built)
            RaiseChanged();
    }

    /// <summary>
    /// Adds the saved column's name only when it is non-empty, leaving the set untouched otherwise.
    /// </summary>
    private void Intersect(int idx, List<(string Name, int Index)> pool, HashSet<string> into)
    {
        string n = SavedName(idx);
        if (n is { Length: > 0 })
            into.Add(n);
    }
}
