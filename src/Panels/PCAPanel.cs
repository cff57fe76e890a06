/*
 * Runs principal component analysis on chosen numeric columns and shows the result as a stacked
 * report. Settings cover standardising, highlighting loadings, the loading scale and the retained
 * component count. Each control writes its field and calls Rebuild, which stores the settings when
 * an analysis id is set, requests report sections and lays them out again. Rebuild also enables
 * Add Components only while a report exists. Drill-downs and adding components are raised as
 * events that carry the variables CSV and the standardise flag, so subscribers decide what happens
 * next.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>
/// Analysis - PCA: principal component analysis report, with drill-downs to the biplot and the
/// scree plot.
/// </summary>
public sealed partial class PCAPanel : AnalysisPanel
{
    private readonly ReportView _report = Hints.WithPlotHints(new ReportView(), Hints.PlotHintSet("pca.interpret", false, false, "universal.zoom", false, false));

    private ReportTable? _currentReport;
    private List<(string Title, ReportTable Report)>? _currentSections;
    public override ReportTable? CurrentReport => _currentReport;
    public override IReadOnlyList<(string, ReportTable)>? CurrentReportSections => _currentSections;

    /* Stacked report: the main header and report, plus per-section views and headers. */
    private readonly List<ReportView> _sectionViews = new();
    private readonly List<TextBlock> _sectionHeaders = new();
    private readonly TextBlock _mainHeader = new();
    private readonly StackPanel _stack = new()
    {
        Orientation = Orientation.Vertical,
        HorizontalAlignment = HorizontalAlignment.Left,
    };
    private readonly ScrollViewer _scroll = new()
    {
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
    };
    /// <summary>
    /// Numeric columns offered in the picker; only their raw names are shown, and the list is also
    /// passed to PickCsv.
    /// </summary>
    private readonly List<(string raw, int kind)> _numeric;

    private readonly HashSet<string> _params;
    private bool _standardise, _highlightLoadings;
    private string _loadingScale;
    private int _retain;
    private readonly string _analysisId;

    /// <summary>
    /// Handlers receive the selected variables as CSV and the standardise flag;
    /// AddComponentsRequested also receives the selected count and the retained count.
    /// </summary>
    public event Action<string, bool>? BiplotDrillRequested;
    public event Action<string, bool>? ScreeDrillRequested;
    public event Action<string, bool, int, int>? AddComponentsRequested;

    /// <summary>
    /// Assigned in BuildBar and read in Rebuild to enable or disable the button.
    /// </summary>
    private Button? _addComponentsBtn;

    public override string AnalysisId => _analysisId;

    public PCAPanel(Dataset ds, string analysisId = "") : base(ds)
    {
        _analysisId = analysisId;
        _numeric = ds.PCAColumns();
        var cfg = analysisId.Length > 0 ? ds.PCAConfig(analysisId) : null;
        // Uses the defaults when the id is empty or no stored config is found.
        cfg ??= ds.PCADefaults();
        _params = new HashSet<string>(cfg.Params);
        _standardise = cfg.Standardise;
        _highlightLoadings = cfg.HighlightLoadings;
        _loadingScale = cfg.LoadingScale;
        _retain = cfg.Retain;
        // The bar is built before Rebuild runs, so _addComponentsBtn already exists when Rebuild
        // sets its enabled state.
        BuildBar();
        _report.RowContextMenu = BuildDrillMenu;
        _report.Embedded = true;
        _mainHeader.FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize);
        _mainHeader.FontWeight = FontWeights.SemiBold;
        _mainHeader.Foreground = Brushes.Black;
        _mainHeader.Margin = new Thickness(0, 0, 0, 6);
        _stack.Children.Add(_mainHeader);
        _stack.Children.Add(_report);
        _scroll.Content = _stack;
        AddColumnVisibility(_report, Rebuild);
        Host.Content = _scroll;
        // Unlike a deferred start, the first report is built immediately inside the constructor.
        Rebuild();
    }

    /// <summary>Row context menu: drill down to the biplot or the scree plot; none until a report exists.</summary>
    private ContextMenu? BuildDrillMenu(int srcRow)
    {
        // Rebuild sets _currentReport to null on an empty result, so no menu appears until a
        // report has been built.
        if (_currentReport == null) return null;

        var menu = new ContextMenu();

        var biplotItem = new MenuItem { Header = Loc.T("Drill Down to Biplot") };
        // ParamsCsv and _standardise are read when the item is clicked, not when the menu is
        // built.
        biplotItem.Click += (_, _) => BiplotDrillRequested?.Invoke(ParamsCsv(), _standardise);

        var screeItem = new MenuItem { Header = Loc.T("Drill Down to Scree Plot") };
        screeItem.Click += (_, _) => ScreeDrillRequested?.Invoke(ParamsCsv(), _standardise);

        menu.Items.Add(biplotItem);
        menu.Items.Add(screeItem);
        return menu;
    }

    protected override void ReloadContent() => Rebuild();

    /// <summary>The variables picker, the standardise and highlight toggles, the loading scale and
    /// the retained count, and Add Components.</summary>
    private void BuildBar()
    {
        // Clearing first lets the bar be built from an empty state.
        Bar.Clear();
        Hints.WithHint(Bar.AddColumnPicker("Variables", _numeric.ConvertAll(c => c.raw), _params, Rebuild).Button, "pca.variables");
        Bar.AddDivider();
        Hints.WithHint(Bar.AddToggle("Standardise", _standardise, on => { _standardise = on; Rebuild(); }), "pca.standardise");
        Hints.WithHint(Bar.AddToggle("Highlight Loadings", _highlightLoadings, on => { _highlightLoadings = on; Rebuild(); }), "pca.highlightLoadings");
        var scales = EngineConstants.PickerChoices("pcaLoadingScale");
        // FindIndex returns -1 when the saved scale matches no choice; Math.Max then selects the
        // first choice, for example -1 becomes index 0.
        Hints.WithHint(Bar.AddMenuPicker("Loadings", scales.Select(c => c.Label).ToList(),
            Math.Max(0, scales.ToList().FindIndex(c => c.Raw == _loadingScale)),
            i => { _loadingScale = scales[i].Raw; Rebuild(); }), "pca.loadingScale");
        // Zero retains the engine's own count.
        Hints.WithHint(Bar.AddStepper("Retain", _retain, 0, Math.Max(1, _numeric.Count), v => { _retain = v; Rebuild(); }), "pca.retain");
        Bar.AddDivider();
        // The click passes _params.Count and _retain, as well as the CSV and the standardise flag.
        _addComponentsBtn = Hints.WithHint(Bar.AddButton("Add Components",
            () => AddComponentsRequested?.Invoke(ParamsCsv(), _standardise, _params.Count, _retain)), "pca.addComponents");
    }

    /// <summary>Stores the settings, then lays out the report: the first section under the main
    /// header, the rest as titled sections below it.</summary>
    private void Rebuild()
    {
        RebuildRaise();
        // Settings are stored only for a non-empty analysis id.
        if (_analysisId.Length > 0) Ds.SetPCAConfig(_analysisId, ParamsCsv(), _standardise, _highlightLoadings, _loadingScale, _retain);
        var rep = Ds.PCASections(ParamsCsv(), _standardise, _highlightLoadings, _loadingScale, _retain, _report.HiddenColumnKeys);
        foreach (var h in _sectionHeaders) _stack.Children.Remove(h);
        foreach (var v in _sectionViews) _stack.Children.Remove(v);
        _sectionHeaders.Clear();
        _sectionViews.Clear();
        bool empty = rep == null || rep.Sections.Count == 0;
        // The button is disabled while there are no sections, so Add Components cannot fire
        // without a report.
        if (_addComponentsBtn != null) _addComponentsBtn.IsEnabled = !empty;
        if (empty)
        {
            _currentReport = null;
            _currentSections = null;
            Host.Content = Placeholder(Loc.T("Select at least two numeric variables."));
            return;
        }
        ApplyCardNotes(rep.Sections);
        _currentSections = rep.Sections.Select(s => (s.Label, s.Table)).ToList();
        _currentReport = rep.Sections[0].Table;
        LayOutSections(_stack, _mainHeader, _report, rep.Sections, rep.Banner, Rebuild,
            (header, view) => { _sectionHeaders.Add(header); _sectionViews.Add(view); }, _ => BuildDrillMenu);
        Host.Content = _scroll;
    }

    /// <summary>Selected variables, as CSV.</summary>
    private string ParamsCsv() => PickCsv(_numeric, _params);

    /// <summary>Export of the PCA report in the given format.</summary>
    public string ExportText(int fmt)
    {
        // Uses the same settings as Rebuild, plus the format and analysis id, but not the hidden
        // column keys.
        return Ds.ExportPCAText(ParamsCsv(), _standardise, _highlightLoadings, _loadingScale, _retain, fmt, AnalysisId);
    }
}
