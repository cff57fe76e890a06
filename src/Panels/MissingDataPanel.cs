/*
 * Shows a missing-data report for a chosen set of columns and rebuilds it whenever the selection
 * or the visible columns change. The constructor loads the saved selection for the analysis id, or
 * the defaults when there is none, and adds a variables picker. It then stacks a main header and
 * the main report view inside a scroll viewer. Rebuild saves the selection when an id exists and
 * asks the dataset for report sections. It then removes the previous extra section views and shows
 * either a placeholder or the freshly laid-out sections.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>
/// Analysis - Missing-data report for the selected variables.
/// </summary>
public sealed partial class MissingDataPanel : AnalysisPanel
{
    /// <summary>
    /// Embedded view that holds the first section's table; sections after the first get their own
    /// views.
    /// </summary>
    private readonly ReportView _report;
    /// <summary>
    /// Together with the next two fields, these are exposed through the overrides; all three are
    /// null while no sections exist.
    /// </summary>
    private ReportTable? _currentReport;
    private string? _currentBanner;
    private List<(string Title, ReportTable Report)>? _currentSections;
    /// <summary>
    /// Headers and views created for sections after the first are tracked here so the next Rebuild
    /// can remove exactly these from _stack, leaving _mainHeader and _report in place.
    /// </summary>
    private readonly List<ReportView> _sectionViews = new();
    private readonly List<TextBlock> _sectionHeaders = new();
    private readonly TextBlock _mainHeader = new();
    private readonly StackPanel _stack = new();
    private readonly ScrollViewer _scroll = new()
    {
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
    };
    private readonly List<(string raw, int kind)> _eligible;
    /// <summary>
    /// The same set instance is handed to the picker, with Rebuild as its change callback.
    /// </summary>
    private readonly HashSet<string> _variables;
    private readonly string _analysisId;

    public override ReportTable? CurrentReport => _currentReport;
    public override string? CurrentReportSubtitle => _currentBanner;
    public override IReadOnlyList<(string, ReportTable)>? CurrentReportSections => _currentSections;

    public override string AnalysisId => _analysisId;

    public MissingDataPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _eligible = ds.MissingDataColumns();
        // Falls back to the defaults when the id is empty or the config lookup returns null.
        var d = (analysisId.Length > 0 ? ds.MissingDataConfig(analysisId) : null) ?? ds.MissingDataDefaults();
        _variables = new HashSet<string>(d.Variables);
        Hints.WithHint(Bar.AddColumnPicker("Variables", _eligible.ConvertAll(c => c.raw), _variables, Rebuild).Button, "missingData.variables");
        _report = new ReportView { Embedded = true };
        _mainHeader.FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize);
        _mainHeader.FontWeight = FontWeights.SemiBold;
        _mainHeader.Foreground = System.Windows.Media.Brushes.Black;
        _mainHeader.Margin = new Thickness(0, 0, 0, 6);
        _stack.Orientation = Orientation.Vertical;
        _stack.HorizontalAlignment = HorizontalAlignment.Left;
        _stack.Children.Add(_mainHeader);
        _stack.Children.Add(_report);
        _scroll.Content = _stack;
        AddColumnVisibility(_report, Rebuild);
        Host.Content = _scroll;
        // The first build is scheduled rather than run inline in the constructor.
        ScheduleInitialRebuild(Rebuild);
    }

    protected override void ReloadContent() => Rebuild();

    /// <summary>Stores the selection, then lays out the report: the first section under the main
    /// header, the rest as titled sections below it.</summary>
    private void Rebuild()
    {
        RebuildRaise();
        // Only a non-empty analysis id has its selection stored.
        if (_analysisId.Length > 0) Ds.SetMissingDataConfig(_analysisId, VariablesCsv());
        var rep = Ds.MissingDataSections(VariablesCsv(), _report.HiddenColumnKeys);
        foreach (var h in _sectionHeaders) _stack.Children.Remove(h);
        foreach (var v in _sectionViews) _stack.Children.Remove(v);
        _sectionHeaders.Clear();
        _sectionViews.Clear();
        // With no sections, the exposed state is cleared and the placeholder replaces the scroll
        // viewer; a later successful Rebuild puts _scroll back as the host content.
        if (rep == null || rep.Sections.Count == 0)
        {
            _currentReport = null;
            _currentBanner = null;
            _currentSections = null;
            Host.Content = Placeholder(Loc.T("Select at least one variable."));
            return;
        }
        ApplyCardNotes(rep.Sections);
        _currentSections = rep.Sections.Select(s => (s.Label, s.Table)).ToList();
        _currentReport = rep.Sections[0].Table;
        _currentBanner = rep.Banner;
        // The callback records each extra header and view that is created, so the removal loops
        // above can find them on the next call.
        LayOutSections(_stack, _mainHeader, _report, rep.Sections, rep.Banner, Rebuild,
            (header, view) => { _sectionHeaders.Add(header); _sectionViews.Add(view); });
        Host.Content = _scroll;
    }

    /// <summary>Selected variables, as CSV.</summary>
    private string VariablesCsv() => PickCsv(_eligible, _variables);

    /// <summary>Export of the missing-data report in the given format.</summary>
    public string ExportText(int fmt) => Ds.ExportMissingDataText(VariablesCsv(), fmt, AnalysisId);
}
