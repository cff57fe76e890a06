using StratumWin.Controls;
using StratumWin.Native;
using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Panels;

/// <summary>
/// Cluster-center tree card (k-means only): the centroid table, rendered via <see cref="ReportView"/>.
/// Has no Method picker of its own — the parent <see cref="ClusteringPanel"/> owns it (Method must be
/// K-Means; this card just shows why nothing's here otherwise).
/// </summary>
public sealed class ClusterCentersPanel : AnalysisPanel
{
    private readonly ReportView _report;
    private readonly string _analysisId;

    private ReportTable? _currentReport;
    public override ReportTable? CurrentReport => _currentReport;

    public override string AnalysisId => _analysisId;

    public ClusterCentersPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _report = new ReportView();
        AddColumnVisibility(_report, Rebuild);
        ScheduleInitialRebuild(Rebuild);
    }

    protected override void ReloadContent() => Rebuild();

    public string ExportText(int fmt) => Ds.ExportAnalysisText(_analysisId, fmt);

    private void Rebuild()
    {
        var b = Ds.ClusterCenters(_analysisId);
        // A missing result and a table with no cells both count as empty, which shows the
        // explanation instead of a blank table.
        if (b is null || b.Table.CellTexts.Count == 0)
        {
            // Clearing the current report keeps export and card actions from using a table that is
            // no longer shown.
            _currentReport = null;
            Host.Content = Placeholder(Loc.T("Cluster centers come from a K-Means clustering. Set the parent Clustering card’s Method to K-Means."));
            return;
        }
        _currentReport = b.Table;
        ApplyCardNotes(b.Table);
        _report.Load(b.Table, b.Banner);
        Host.Content = _report;
    }
}
