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
    private readonly ReportView _report;
    private ReportTable? _currentReport;
    private string? _currentBanner;
    private List<(string Title, ReportTable Report)>? _currentSections;
    private readonly List<ReportView> _sectionViews = new();
    private readonly List<TextBlock> _sectionHeaders = new();
    private readonly TextBlock _mainHeader = new();
    private readonly StackPanel _stack = new();
    private readonly ScrollViewer _scroll = new()
    {
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
    };
    /// <summary>
    /// Columns that can be chosen, as raw name and kind; _variables holds the chosen names.
    /// </summary>
    private readonly List<(string raw, int kind)> _eligible;
    private readonly HashSet<string> _variables;
    private readonly string _analysisId;

    public override ReportTable? CurrentReport => _currentReport;
    /// <summary>
    /// The banner text is shown as the report subtitle in exports and views.
    /// </summary>
    public override string? CurrentReportSubtitle => _currentBanner;
    public override IReadOnlyList<(string Title, ReportTable Report)>? CurrentReportSections => _currentSections;

    public override string AnalysisId => _analysisId;

    protected override void ReloadContent() => Rebuild();

    /// <summary>Selected variables, as CSV.</summary>
    private string VariablesCsv() => PickCsv(_eligible, _variables);

    /// <summary>Export of the missing-data report in the given format.</summary>
    public string ExportText(int fmt) => Ds.ExportMissingDataText(VariablesCsv(), fmt, AnalysisId);
}
