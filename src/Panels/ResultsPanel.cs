using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Controls;

namespace StratumWin.Panels;

/// SPEC 6.10 — Results analysis control. Renders the requested analysis’s ReportTable and
/// repeats the heading above each subtable for multi-section reports.
public sealed partial class ResultsPanel : AnalysisPanel
{
    /// <summary>
    /// The analysis id is fixed at construction; Rebuild and ExportText both read it, so a panel
    /// never switches analyses.
    /// </summary>
    public override string AnalysisId => _analysisId;
    private readonly ReportView _report = new();
    private readonly string _analysisId;
    private StratumWin.Native.ReportTable? _currentReport;
    private List<(string Heading, StratumWin.Native.ReportTable T)>? _currentSections;

    public override StratumWin.Native.ReportTable? CurrentReport => _currentReport;
    /// <summary>
    /// No subtitle is shown; the main heading alone titles the report.
    /// </summary>
    public override string? CurrentReportSubtitle => null;
    public override IReadOnlyList<(string, StratumWin.Native.ReportTable)>? CurrentReportSections => _currentSections;

    private readonly List<ReportView> _sectionViews = new();
    private readonly List<TextBlock> _sectionHeaders = new();
    /// Main report banner. Same size and weight as per-subtable headers (equal importance).
    private readonly TextBlock _mainHeader = new();
    private readonly StackPanel _stack;
    private readonly ScrollViewer _scroll;

    public ResultsPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _report.Embedded = true; // fill width; fonts set explicitly (ReportView)
        // Main title matches each subtable heading (same looks, same importance).
        _mainHeader.FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize);
        _mainHeader.FontWeight = FontWeights.SemiBold;
        _mainHeader.Foreground = Brushes.Black;
        _mainHeader.Margin = new Thickness(0, 0, 0, 6);
        _stack = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left };
        _scroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        // The banner goes in first so it always sits above the main report and any section tables.
        _stack.Children.Add(_mainHeader);
        _stack.Children.Add(_report);
        _scroll.Content = _stack;
        AddColumnVisibility(_report, Rebuild);

        Host.Content = _scroll;
        // One rebuild runs now so the panel has content at once; the scheduled one repeats it
        // after the control is laid out.
        Rebuild();
        ScheduleInitialRebuild(Rebuild);
    }

    protected override void ReloadContent() => Rebuild();

    /// Lays out the analysis's sections: the first under the main header, the rest as titled
    /// sections below it.
    private void Rebuild()
    {
        RebuildRaise();
        var rep = Ds.Results(_analysisId);
        foreach (var h in _sectionHeaders) _stack.Children.Remove(h);
        foreach (var v in _sectionViews) _stack.Children.Remove(v);
        _sectionHeaders.Clear();
        _sectionViews.Clear();
        if (rep == null || rep.Sections.Count == 0)
        {
            _currentReport = null;
            _currentSections = null;
            Host.Content = Placeholder(Loc.T("No results to show yet."));
            return;
        }
        ApplyCardNotes(rep.Sections);
        _currentSections = rep.Sections.Select(s => (s.Label, s.Table)).ToList();
        _currentReport = rep.Sections[0].Table;
        LayOutSections(_stack, _mainHeader, _report, rep.Sections, null, Rebuild,
            (header, view) => { _sectionHeaders.Add(header); _sectionViews.Add(view); });
        Host.Content = _scroll;
    }

    /// Exports the Results grid via the engine's results export in the given format.
    public string ExportText(int fmt)
        => Ds.ExportResultsText(_analysisId, fmt);
}
