using System.Linq;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>Side-by-side comparison of fitted models. The table lays out on
/// the UI thread (fast). The model fits themselves run on a background thread.
/// Until the first result returns, the panel shows the busy state.</summary>
public sealed class ModelComparisonPanel : AnalysisPanel, IComparisonSupply
{
    private readonly ReportView _report;
    private readonly string _analysisId;
    private readonly HashSet<string> _chosen;
    private List<ModelComparisonCandidate> _candidates;
    private ReportTable? _currentReport;
    private long _renderedKey;
    // Bumped on every rebuild and on release. The fit runs off-thread, and the
    // analysis may be released (or rebuilt) while it is still in flight; a
    // result that arrives late is dropped by the freshness check so it can
    // never show in a recreated panel or touch a dead host.
    private int _rebuildToken;
    // True only while the BACKGROUND fit is in flight — the busy state is for
    // time the user is actually waiting, not for the initial synchronous table
    // build every panel does on first show (a fast table must not flash the
    // spinner).
    private bool _fitting;

    /// <summary>The table's data sequence when the fit whose result is shown began; -1 (no sequence)
    /// until a result arrives.</summary>
    public long SupplyReadySeq { get; private set; } = -1;

    public override string AnalysisId => _analysisId;

    public override ReportTable CurrentReport => _currentReport!;

    public override string? CurrentReportSubtitle => null;

    private bool CandidatesMatch() =>
        Ds.ModelComparisonCandidates(_analysisId).Select(c => (c.Id, c.Title))
            .SequenceEqual(_candidates.Select(c => (c.Id, c.Title)));

    public ModelComparisonPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _report = new ReportView();
        _candidates = ds.ModelComparisonCandidates(analysisId);
        _chosen = new HashSet<string>(_candidates.Where(c => c.Chosen).Select(c => c.Id));
        // The Models chip lists the candidate analyses; each check stores the chosen set and refits.
        Hints.WithHint(Bar.AddOptionsChip("Models", ModelsSummary, BuildModelRows), "modelComparison.models");
        AddColumnVisibility(_report, Rebuild);
        ScheduleInitialRebuild(Rebuild);
    }

    /// <summary>The chosen models' titles, or None.</summary>
    private string ModelsSummary()
    {
        var titles = _candidates.Where(c => _chosen.Contains(c.Id)).Select(c => c.Title).ToList();
        return titles.Count == 0 ? Loc.T("None") : string.Join(" · ", titles);
    }

    /// <summary>One check per candidate model, re-read when the candidates changed since the last open.</summary>
    private void BuildModelRows(System.Windows.Controls.StackPanel list, Action update)
    {
        if (!CandidatesMatch()) _candidates = Ds.ModelComparisonCandidates(_analysisId);
        foreach (var c in _candidates)
        {
            var id = c.Id;
            list.Children.Add(StratumControlBar.ChipCheck(c.Title, _chosen.Contains(id), on =>
            {
                if (on) _chosen.Add(id); else _chosen.Remove(id);
                // Stored in candidate order, so the comparison's columns follow the list.
                Ds.SetModelComparisonModels(_analysisId,
                    string.Join(",", _candidates.Where(m => _chosen.Contains(m.Id)).Select(m => m.Id)));
                Rebuild();
                update();
            }));
        }
    }

    protected override void ReloadContent() => Rebuild();

    /// <summary>Model Comparison's own export text.</summary>
    public string ExportText(int fmt) => Ds.ExportModelComparisonText(_analysisId, fmt);

    /// <summary>
    /// Rebuilds the comparison. The token is taken before the fit starts, so a later rebuild or a
    /// release makes this fit's result stale and the freshness check drops it.
    /// </summary>
    private void Rebuild()
    {
        RebuildRaise();
        _renderedKey = Ds.ModelComparisonInputKey(_analysisId);
        var token = ++_rebuildToken;
        var seq = Ds.DataSeq;
        // _fitting holds the returned flag: true means the render callback comes later from the
        // background fit, false means no background fit is in flight and the empty placeholder is
        // shown straight away.
        _fitting = Ds.ComputeModelComparisonInBackground(
            _analysisId,
            () => token == _rebuildToken && !IsReleased,
            b =>
            {
                // The busy flag is cleared before Show, so AsyncContentPending is already false
                // when ContentSettled runs.
                _fitting = false;
                SupplyReadySeq = seq;
                Show(b);
                RaisePreviewChanged();
                ContentSettled();
            });
        if (_fitting)
        {
            // The spinner replaces content only on first load. When an older table is already
            // showing, it stays visible until the new result arrives.
            if (_currentReport == null)
            {
                Host.Content = Controls.BusyState.Make(Loc.T("Fitting models…"));
            }
        }
        else
        {
            SupplyReadySeq = -1;
            Show(null);
        }
    }

    // Busy-state signal for the shell: true only while a background fit is in
    // flight.
    protected override bool AsyncContentPending => _fitting;

    /// <summary>
    /// Bumping the token makes isFresh false for any fit still in flight, so its render callback
    /// never touches the released host.
    /// </summary>
    protected override void OnReleased() => _rebuildToken++;

    private void Show(ReportBundle? b)
    {
        // A missing bundle and a table with no cells both show the empty message and clear
        // _currentReport, so the next rebuild shows the spinner again.
        if (b is null || b.Table.CellTexts.Count == 0)
        {
            _currentReport = null;
            Host.Content = Placeholder(Ds.ModelComparisonEmptyMessage(_analysisId));
            return;
        }
        _currentReport = b.Table;
        ApplyCardNotes(b.Table);
        _report.Load(b.Table, b.Banner);
        Host.Content = _report;
    }
}
