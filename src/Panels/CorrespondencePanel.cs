/*
 * Shows a correspondence-analysis report for a chosen row variable and column variable, with an
 * optional frequency column, a flag for including missing categories, and a dimension count. The
 * starting choices come from the dataset's saved configuration for this analysis id, or from its
 * defaults. Each toolbar change persists the choices and calls Rebuild. Rebuild fetches the report
 * sections, rebuilds the toolbar when the map's dimension count has changed, and swaps the
 * previous section views for new ones. When there is nothing to show, it puts a placeholder in the
 * host. Right-clicking a report row raises drill events that carry the current selection.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>Discrete correspondence-analysis tables: two variables, optional missing categories, optional frequency-weight column, and dimension selection.</summary>
public sealed partial class CorrespondencePanel : AnalysisPanel
{
    public override ReportTable? CurrentReport => _currentReport;
    public override string? CurrentReportSubtitle => _currentBanner;
    public override IReadOnlyList<(string, ReportTable)>? CurrentReportSections => _currentSections;

    public override string AnalysisId => _analysisId;

    /// <summary>
    /// Arguments are the row index, column index, include-missing flag and frequency index, in the
    /// same order Persist stores them.
    /// </summary>
    public event Action<int, int, bool, int>? MapDrillRequested;
    public event Action<int, int, bool, int>? ScreeDrillRequested;

    readonly ReportView _report = Hints.WithPlotHints(new ReportView(),
        Hints.PlotHintSet("correspondence.interpret",
            false,
            false,
            "universal.zoom",
            false,
            false));
    ReportTable? _currentReport;
    string? _currentBanner;
    List<(string Title, ReportTable Table)>? _currentSections;
    readonly List<ReportView> _sectionViews = new();
    readonly List<TextBlock> _sectionHeaders = new();
    readonly TextBlock _mainHeader = new();
    readonly StackPanel _stack = new() { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left };
    readonly ScrollViewer _scroll = new() { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    readonly string _analysisId;
    readonly List<(string name, int index)> _discrete;
    string _rowVar = "", _colVar = "", _freq = "";
    bool _inclMissing;
    int _dims;
    /// <summary>
    /// Holds the dimension count the toolbar was last built for. Rebuild compares against it so the
    /// bar is recreated only when that count changes, not on every refresh.
    /// </summary>
    int _barDims = -1;

    public CorrespondencePanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _discrete = ds.DiscreteColumns();
        var d = ds.CorrespondenceConfig(analysisId) ?? ds.CorrespondenceDefaults();
        _rowVar = NameForIndex(d.RowVar);
        _colVar = NameForIndex(d.ColVar);
        _freq = NameForIndex(d.Frequency);
        _inclMissing = d.InclMissing;
        _dims = d.Dims;
        // The bar is first built for zero dimensions. The first Rebuild then builds it again with
        // a Dimensions picker once the solution's count is known.
        BuildBar(0);
        _report.RowContextMenu = BuildDrillMenu;
        _report.Embedded = true;
        _mainHeader.FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize);
        _mainHeader.FontWeight = FontWeights.SemiBold;
        _mainHeader.Foreground = System.Windows.Media.Brushes.Black;
        _mainHeader.Margin = new Thickness(0, 0, 0, 6);
        _stack.Children.Add(_mainHeader);
        _stack.Children.Add(_report);
        _scroll.Content = _stack;
        AddColumnVisibility(_report, Rebuild);
        Host.Content = _scroll;
        Rebuild();
    }

    string NameForIndex(int idx) => SavedName(idx);

    void BuildBar(int dims)
    {
        Bar.Clear();
        Bar.AddCorrespondenceColumnControls(
            _discrete.ConvertAll(v => v.name), Ds.FrequencyColumns().ConvertAll(v => v.Name),
            () => _rowVar, v => _rowVar = v,
            () => _colVar, v => _colVar = v,
            () => _freq, v => _freq = v,
            _inclMissing, on => _inclMissing = on,
            () => { Persist(); Rebuild(); });
        _barDims = dims;
        // A zero result from the native check means no picker is offered, so the bar ends after
        // the column controls.
        if (StratumNative.CorrespondenceOffersDimensionChoice(dims) == 0) return;
        Bar.AddDivider();
        // Item 0 is "All" and item d means d dimensions, so the picker index equals _dims. For
        // example, dims 3 gives All, 1, 2, 3, and a saved _dims of 5 is shown as 3 without
        // changing _dims.
        var dimItems = new List<string> { Loc.T("All") };
        for (var d = 1; d <= dims; d++) dimItems.Add(StatsFormat.Integer(d));
        Hints.WithHint(Bar.AddMenuPicker("Dimensions", dimItems, Math.Clamp(_dims, 0, dims),
            i => { _dims = i; Persist(); Rebuild(); }, null), "correspondence.dimensions");
    }

    ContextMenu BuildDrillMenu(int srcRow)
    {
        // Returning null when no report is loaded means no context menu is shown.
        if (_currentReport == null) return null!;
        var menu = new ContextMenu();
        var toMap = new MenuItem { Header = Loc.T("Drill Down to Correspondence Map") };
        toMap.Click += (_, _) => MapDrillRequested?.Invoke(RowIdx(), ColIdx(), _inclMissing, FreqIdx());
        menu.Items.Add(toMap);
        var toScree = new MenuItem { Header = Loc.T("Drill Down to Scree Plot") };
        toScree.Click += (_, _) => ScreeDrillRequested?.Invoke(RowIdx(), ColIdx(), _inclMissing, FreqIdx());
        menu.Items.Add(toScree);
        return menu;
    }

    protected override void ReloadContent() => Rebuild();

    /// <summary>
    /// Lays out the report for the current selection; the Dimensions picker is rebuilt when the
    /// solution's dimension count changed.
    /// </summary>
    void Rebuild()
    {
        RebuildRaise();
        var rep = Ds.CorrespondenceSections(RowIdx(), ColIdx(), _inclMissing, FreqIdx(), _report.HiddenColumnKeys, _dims);
        // The count is 0 when there is no report or the analysis id is empty, which leaves the bar
        // without a Dimensions picker.
        int dims = rep == null || _analysisId.Length == 0 ? 0 : Ds.GetCorrespondenceMapDimensions(_analysisId)?.Dimensions ?? 0;
        if (dims != _barDims) BuildBar(dims);
        // Only headers and views added by the previous layout are removed; _mainHeader and _report
        // stay in the stack and are reused.
        foreach (var h in _sectionHeaders) _stack.Children.Remove(h);
        foreach (var v in _sectionViews) _stack.Children.Remove(v);
        _sectionHeaders.Clear();
        _sectionViews.Clear();
        if (rep == null || rep.Sections.Count == 0)
        {
            _currentReport = null;
            _currentBanner = null;
            _currentSections = null;
            // Replacing the host content hides the scroll view until a later Rebuild restores it
            // at the end.
            Host.Content = Placeholder(Loc.T("Select a row variable and a column variable, each with at least two levels."));
            return;
        }
        ApplyCardNotes(rep.Sections);
        _currentSections = rep.Sections.Select(s => (s.Label, s.Table)).ToList();
        // The first section's table is exposed as CurrentReport, while CurrentReportSections
        // exposes all sections.
        _currentReport = rep.Sections[0].Table;
        _currentBanner = rep.Banner;
        LayOutSections(_stack, _mainHeader, _report, rep.Sections, rep.Banner, Rebuild,
            (header, view) => { _sectionHeaders.Add(header); _sectionViews.Add(view); }, _ => BuildDrillMenu);
        Host.Content = _scroll;
    }

    void Persist() => Ds.SetCorrespondence(_analysisId, RowIdx(), ColIdx(), _inclMissing, FreqIdx(), _dims);

    /// <summary>
    /// Indices are resolved from the stored names on every call, so they follow the latest toolbar
    /// selection.
    /// </summary>
    int RowIdx() => PickIndex(_rowVar);
    int ColIdx() => PickIndex(_colVar);
    int FreqIdx() => PickIndex(_freq);

    /// <summary>
    /// Exports with the same selection the panel shows, in the format given by fmt.
    /// </summary>
    public string ExportText(int fmt) => Ds.ExportCorrespondenceText(RowIdx(), ColIdx(), _inclMissing, FreqIdx(), _dims, fmt, AnalysisId);
}
