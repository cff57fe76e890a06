/*
 * Builds the correspondence map analysis panel. The constructor restores the saved configuration
 * and adds pickers for the row, column and frequency variables, two dimension axes, a
 * confidence-ellipse chip and a missing-values toggle; each of these writes a field and calls
 * Rebuild. It then assembles the chart area, enables marquee and zoom, and runs one initial
 * Rebuild before marking the panel built. Drawing, hit testing and zoom geometry come from the
 * dataset's correspondence-map calls keyed by the analysis id, and the inspector is created lazily
 * and afterwards only shown or hidden.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using StratumWin.Native;
using StratumWin;
using StratumWin.Controls;

namespace StratumWin.Panels;

/// <summary>Analysis Correspondence Map sidebar panel.</summary>
public sealed partial class CorrespondenceMapPanel : AnalysisPanel
{
    readonly List<(string Name, int Index)> _discrete;
    readonly string _analysisId;
    bool _built;

    public override Charts.IChartImageSource Chart => _chart;
    public override string AnalysisId => _analysisId;

    /// <summary>
    /// Holds column names rather than indices; an empty string means no column is chosen, which is
    /// why the pickers below seed a selection only when the length is nonzero.
    /// </summary>
    string _rowVar = "", _colVar = "", _freq = "";
    int _dim1;
    int _dim2 = 1;

    bool _inclMissing;
    bool _ellipses;
    double _ellipsePercent = 95;
    MenuPickerHandle _dim1Picker = null!;
    MenuPickerHandle _dim2Picker = null!;

    List<InspectorSeriesRow> _seriesKeysForInspector = new();

    public CorrespondenceMapPanel(Native.Dataset ds, string analysisId) : base(ds)
    {
            _analysisId = analysisId;
            _discrete = ds.DiscreteColumns();

            // A missing saved config falls back to a default-constructed one, so every read below
            // works on a non-null object.
            var cfg = ds.GetCorrespondenceMap(analysisId) ?? new CorrespondenceMapConfig();
            _rowVar = NameForIndex(cfg.RowVar);
            _colVar = NameForIndex(cfg.ColVar);
            // Negative saved dimensions are clamped up, so -1 becomes 0, which is Dim1.
            _dim1 = Math.Max(0, cfg.Dim1);
            _dim2 = Math.Max(0, cfg.Dim2);
            // The saved config stores flags as integers, and any nonzero value counts as on.
            _inclMissing = cfg.InclMissing != 0;
            _freq = NameForIndex(cfg.Frequency);
            _ellipses = cfg.Ellipses != 0;
            _ellipsePercent = cfg.EllipsePercent;

            var names = _discrete.ConvertAll(d => d.Name);

            // ── Rows / Columns variable pickers ──────────────────────
            var rowSel = new HashSet<string>();
            if (_rowVar.Length > 0) rowSel.Add(_rowVar);
            var colSel = new HashSet<string>();
            if (_colVar.Length > 0) colSel.Add(_colVar);
            // Rows and Columns each allow one pick and exclude each other and the frequency
            // column; the exclusion is a lambda, so the current names are read each time the
            // picker asks.
            Bar.AddColumnPicker("Rows", names,
                selection: rowSel,
                onCommitted: () => { if (rowSel.Count > 0) _rowVar = rowSel.First(); Rebuild(); },
                allowNone: false,
                maxSelections: 1,
                excluded: () => new HashSet<string> { _colVar, _freq })
                .Button.WithHint("correspondenceMap.rows");
            // On commit, an empty selection leaves the previous variable in place, but Rebuild
            // still runs.
            Bar.AddColumnPicker("Columns", names,
                selection: colSel,
                onCommitted: () => { if (colSel.Count > 0) _colVar = colSel.First(); Rebuild(); },
                allowNone: false,
                maxSelections: 1,
                excluded: () => new HashSet<string> { _rowVar, _freq })
                .Button.WithHint("correspondenceMap.columns");

            // ── Frequency picker ─────────────────────────────────────
            Bar.AddCorrespondenceFrequencyPicker(ds.FrequencyColumns().ConvertAll(d => d.Name),
                () => _freq, v => _freq = v, () => _rowVar, () => _colVar, Rebuild,
                "correspondenceMap.frequency");

            Bar.AddDivider();

            // ── Dimension pickers ─────────────────────────────────────
            var dimItems = Enumerable.Range(0, 4)
                .Select(i => "Dim" + (i + 1)).ToList();
            // The axis pickers start with a fixed Dim1–Dim4 list; RefreshDimPickers replaces it
            // with the dimension count the dataset reports.
            _dim1Picker = Bar.AddMenuPickerH("X Axis", dimItems, _dim1,
                i => { _dim1 = i; Rebuild(); });
            _dim1Picker.Button.WithHint("correspondenceMap.xAxis");
            _dim2Picker = Bar.AddMenuPickerH("Y Axis", dimItems, _dim2,
                i => { _dim2 = i; Rebuild(); });
            _dim2Picker.Button.WithHint("correspondenceMap.yAxis");

            Bar.AddDivider();

            // ── Ellipses chip ─────────────────────────────────────────
            Bar.AddOptionsChip("Ellipses",
                () => _ellipses ? StatsFormat.CiLevelLabel(1.0 - _ellipsePercent / 100.0) + "%" : Loc.T("None"),
                (list, update) =>
                {
                    // Declared before the checkbox so the checkbox callback can enable or disable
                    // the level row; that callback runs only on a user toggle, after levelRow has
                    // been assigned below.
                    UIElement? levelRow = null;
                    list.Children.Add(StratumControlBar.ChipCheck("Confidence Ellipses", _ellipses, on =>
                    {
                        _ellipses = on;
                        StratumControlBar.SetRowEnabled(levelRow, on);
                        Rebuild();
                        update();
                    }));
                    // The level field edits _ellipsePercent as a percentage, and the chip label
                    // converts it back to a fraction: 95 becomes 1.0 - 0.95 = 0.05 before
                    // formatting.
                    levelRow = StratumControlBar.ChipConfidenceLevelField(_ellipsePercent, v =>
                    {
                        _ellipsePercent = v;
                        Rebuild();
                        update();
                    }, enabled: _ellipses);
                    list.Children.Add(levelRow);
                })
                .WithHint("correspondenceMap.ellipses");

            // ── Missing values toggle ─────────────────────────────────
            Bar.AddToggle("Include Missing", _inclMissing, on =>
            {
                _inclMissing = on;
                Rebuild();
            }).WithHint("correspondenceMap.includeMissing");

            // The interaction toggles get Rebuild as their callback, the same as the other
            // controls.
            AddInteractionToggles(Rebuild, true);
            SetChartPlotHints("correspondenceMap.interpret");

            // The content host goes into the plot grid, the grid into the chart area, and the
            // chart area becomes the host's content; the inspector later inserts itself into this
            // same chart area.
            _plotGrid.Children.Add(_contentHost);
            _chartArea.Children.Add(_plotGrid);
            Host.Content = _chartArea;
            AttachChartContextMenu(BuildChartContextMenu());

            // Marquee and zoom are switched on after the chart is placed; zoom asks the dataset
            // for geometry at each size and repaints through InvalidateVisual.
            _chart.EnableMarquee = true;
        _chart.EnableZoom(Ds, _analysisId,
            geometry: (w, h) => Ds.CorrespondenceMapZoomGeometry(_analysisId, w, h),
            () => _chart.InvalidateVisual());

        // _built is set only after the first Rebuild, so handlers gated on it, such as
        // OnInspectorChanged, stay quiet until construction finishes.
        Rebuild();
        _built = true;
    }

    protected override void ReloadContent() => Rebuild();

    /// <summary>
    /// Turns a saved column index back into a column name through SavedName.
    /// </summary>
    string NameForIndex(int idx) => SavedName(idx);

    /// <summary>Dataset column index of the Rows / Columns / Frequency pickers.</summary>
    int RowIdx() => PickIndex(_rowVar);
    int ColIdx() => PickIndex(_colVar);
    int FreqIdx() => PickIndex(_freq);

    ContextMenu BuildChartContextMenu()
    {
        var menu = new ContextMenu();
        CardMenu.AddCardActions(menu, this);
        return menu;
    }

    void RefreshDimPickers()
    {
        // Without an analysis id no dimensions are queried and the list falls back to four
        // entries; Math.Max keeps at least one, so a reported count of 0 still yields Dim1.
        var dims = _analysisId.Length > 0 ? Ds.GetCorrespondenceMapDimensions(_analysisId) : null;
        int maxDims = Math.Max(1, dims?.Dimensions ?? 4);
        bool oneDimensional = dims?.OneDimensional ?? false;
        var items = Enumerable.Range(0, maxDims).Select(i => "Dim" + (i + 1)).ToList();
        // A one-dimensional solution forces the X picker to show Dim1 and hides the Y picker,
        // while _dim1 itself is left unchanged.
        _dim1Picker?.SetItems(items, oneDimensional ? 0 : _dim1);
        _dim2Picker?.SetItems(items, _dim2);
        if (_dim2Picker is not null)
            _dim2Picker.Button.Visibility = oneDimensional ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Refreshes the cached series rows handed to the inspector.
    /// </summary>
    void ComputeInspectorConfig()
    {
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
    }

    public override bool InspectorVisible => _inspectorVisible;
    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    void ToggleInspector(bool on)
    {
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // Created once per panel; its events are wired only on that first creation, so they
            // don't stack up across toggles.
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += () => { };
                DockPanel.SetDock(_inspector, Dock.Right);
                // Inserted first among the chart area's children.
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else
        {
            if (_inspector != null) _inspector.Visibility = Visibility.Collapsed;
        }
        // The visibility event is raised for both show and hide.
        RaiseInspectorVisibility(on);
    }

    void OnInspectorChanged()
    {
        _chart.InvalidateVisual();
        if (_built) RaiseChanged();
    }

    /// <summary>
    /// The display list is regenerated from the dataset for the requested size and this analysis
    /// id.
    /// </summary>
    List<DrawOp> BuildDisplayList(double w, double h) =>
        Ds.CorrespondenceMapDisplayList(w, h, _analysisId);

    /// <summary>
    /// The arguments are reordered: the dataset takes the width and height before the pointer
    /// position.
    /// </summary>
    List<TooltipRow> HitTestChart(double px, double py, double w, double h) =>
        Ds.CorrespondenceMapHitTest(w, h, px, py, _analysisId);
}
