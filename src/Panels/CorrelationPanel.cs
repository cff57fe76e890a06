using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfColor = System.Windows.Media.Color;

using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// Correlation panel — pick columns and draw the correlation matrix.
public sealed class CorrelationPanel : AnalysisPanel
{
    /// Drill-down request from a matrix cell.
    public event System.Action<string, string>? DrillDownRequested;     // row param, column param

    readonly ReportView _report = new ReportView();

    string SelectedColumnsCsv() => PickCsv(_eligible, _selected);
    int ParameterCount() => _eligible.Count(e => _selected.Contains(e.Label));

    /// The context menu for a matrix cell: the drill-down to a scatter plot. `rowVar` is the
    /// row parameter (y), `colVar` the column parameter (x).
    ContextMenu? BuildCellContextMenu(string rowVar, string colVar)
    {
        // Empty names or the diagonal cell get no menu; a variable against itself has no scatter.
        if (rowVar.Length == 0 || colVar.Length == 0 || rowVar == colVar) return null;
        // Both variables must be numeric for a scatter plot.
        if (!IsNumeric(rowVar) || !IsNumeric(colVar)) return null;
        var menu = new ContextMenu();
        var item = new MenuItem { Header = Loc.Fill("Drill Down to Scatter — %@ vs. %@", colVar, rowVar) };
        item.Click += delegate { DrillDownRequested?.Invoke(rowVar, colVar); };
        menu.Items.Add(item);
        return menu;
    }

    /// The exported text of the current matrix in the given format.
    public string ExportText(int fmt) => Ds.ExportCorrelationText(_method, _highlight, _correction, _cellContents, _deletion, fmt, SelectedColumnsCsv(), AnalysisId);

    /// Suggested report title for the current settings, e.g. "Pearson Correlation".
    public string ReportAutoTitle
    {
        get
        {
            if (_analysisId.Length > 0)
                return Ds.AnalysisAutoTitle(_analysisId);
            var methodLabels = EngineConstants.PickerLabels("correlationMethod");
            // The method index is clamped so a stale or out-of-range value still picks a label.
            return Loc.Fill("%@ Correlation", methodLabels[Math.Clamp(_method, 0, methodLabels.Count - 1)]);
        }
    }

    readonly string _analysisId;
    readonly List<(string Label, int Index)> _eligible;        // (display name, column index)
    readonly HashSet<string> _selected;                        // display names
    int _method = 0, _correction = 0, _deletion = 0;
    bool _highlight = true;
    /// <summary>
    /// Option 3 is blocked when method 2 (Kendall) is chosen; see IsCellContentsDisabled.
    /// </summary>
    int _cellContents = 0;                                     // 0 r / 1 R / 2 r & P / 3 r & R & P

    public override string AnalysisId => _analysisId;
    public CorrelationPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _eligible = ds.CorrelationColumns();
        var d = (analysisId.Length > 0 ? ds.CorrelationConfig(analysisId) : null) ?? ds.CorrelationDefaults();
        _selected = new HashSet<string>(d.Columns);
        _method = d.Method;
        _highlight = d.HighlightP;
        _correction = d.Correction;
        _cellContents = d.CellContents;
        _deletion = d.Deletion;

        Hints.WithHint(Bar.AddColumnPicker("Parameters", _eligible.ConvertAll(e => e.Label), _selected, Rebuild).Button, "correlation.parameters");
        Hints.WithHint(Bar.AddMenuPicker("Method", EngineConstants.PickerLabels("correlationMethod"), _method, SetMethod), "correlation.method");
        Hints.WithHint(Bar.AddMenuPicker("Missing rows", EngineConstants.PickerLabels("correlationDeletion"), _deletion, SetDeletion), "correlation.deletion");
        Hints.WithHint(Bar.AddMenuPicker("Cells", EngineConstants.PickerLabels("correlationCellContents"), _cellContents, SetCellContents, IsCellContentsDisabled), "correlation.cells");
        Bar.AddDivider();
        Hints.WithHint(Bar.AddToggle("Highlight p", _highlight, SetHighlight), "correlation.highlight");
        _correctionPicker = Hints.WithHint(Bar.AddMenuPicker("Correction", EngineConstants.PickerLabels("correlationCorrection"), _correction, SetCorrection), "correlation.correction");
        UpdateEnabled();
        _report.DataCellContextMenu = CellMenu;
        AddColumnVisibility(_report, Rebuild);
        ScheduleInitialRebuild(Rebuild);
    }

    /// The drill menu for a body cell: the row's parameter (its first non-empty row label) against
    /// the column's parameter (the engine's label, kept when Format relabels the column).
    ContextMenu? CellMenu(string row, string columnKey)
    {
        if (_currentReport == null || !int.TryParse(row, out int r) || r < 0 || r >= _currentReport.RowLabels.Count) return null;
        var rowVar = _currentReport.RowLabels[r].FirstOrDefault(l => l.Length > 0) ?? "";
        var colVar = _currentReport.Columns.Find(c => c.Key == columnKey) is { } col ? col.EngineLabel ?? col.Label : "";
        return BuildCellContextMenu(rowVar, colVar);
    }

    /// Whether a parameter is a numeric column (a scatter needs two).
    bool IsNumeric(string name) => Ds.NumericColumns().Exists(c => c.Name == name);

    /// The matrix size the confirmation is keyed on: the number of parameters.
    string SizeKey => ParameterCount().ToString(System.Globalization.CultureInfo.InvariantCulture);

    protected override void ReloadContent() => Rebuild();

    /// <summary>
    /// The correction choice only matters while highlighting is on.
    /// </summary>
    void UpdateEnabled() => _correctionPicker.IsEnabled = _highlight;

    void SetMethod(int i) { _method = i; UpdateEnabled(); Rebuild(); }
    void SetDeletion(int i) { _deletion = i; Rebuild(); }
    void SetHighlight(bool on) { _highlight = on; UpdateEnabled(); Rebuild(); }
    void SetCorrection(int i) { _correction = i; Rebuild(); }
    void SetCellContents(int i) { _cellContents = i; Rebuild(); }
    // "& P" combinations play no part in Kendall.
    bool IsCellContentsDisabled(int i) => i == 3 && _method == 2;

    private readonly System.Windows.Controls.Primitives.ToggleButton _correctionPicker;
    private string _approvedSizeKey;  // the size choice already confirmed

    // One rebuild stamp per rebuild attempt; a newer build supersedes an in-flight compute.
    int _rebuildToken;

    /// True while an off-thread compute is in flight.
    bool _computing;
    /// The prepared job the shown matrix reads from; disposed when a newer build supersedes it.
    CorrelationFitJob? _liveJob;
    /// The matrix currently drawn (null while computing or when there is nothing to compute).
    ReportTable? _currentReport;

    protected override void OnReleased()
    {
        // Bumping the stamp makes any pending continuation fail its token check and return without
        // touching this panel.
        _rebuildToken++;  // orphans any in-flight compute's callback
        _liveJob?.Dispose();
        _liveJob = null;
    }

    void Rebuild()
    {
        RebuildRaise();
        if (_analysisId.Length > 0)
            Ds.SetCorrelationConfig(_analysisId, _method, _highlight, _correction, _cellContents, _deletion, SelectedColumnsCsv());

        int p = ParameterCount();
        var sizing = EngineConstants.ReportTableSizing;
        // The confirmation keys on SizeKey, so once the user approves a size, rebuilding at that
        // size skips the prompt; a different size asks again.
        if (sizing.RequiresConfirmation(p, p + 1) && _approvedSizeKey != SizeKey)
        {
            // The grid holds one cell per parameter pair, so a large selection needs an explicit
            // opt-in before anything is computed or drawn.
            _rebuildToken++;  // orphan any in-flight compute before switching to a different plot
            _computing = false;
            _currentReport = null;
            var key = SizeKey;
            // The key is captured now, so the approval applies to the size shown in this prompt
            // even if the selection changes before the click.
            Host.Content = EmptyState.Make(
                Loc.Fill("%lld parameters selected — a matrix of %lld cells. Computing and drawing it will take a moment.",
                    p, EngineConstants.ReportTableSizingPayload.CorrelationCellCount(p)),
                Loc.T("Show the Matrix"), () => { _approvedSizeKey = key; Rebuild(); },
                Loc.T("Compute and draw the full matrix. Narrow the Parameters selection instead if you only need part of it."));
            return;
        }
        // For example, 100 parameters give a 100 × 101 grid of 10,100 cells; past the virtualize
        // threshold the work moves off the UI thread.
        if (EngineConstants.ReportTableSizingPayload.CellCount(p, p + 1) > sizing.VirtualizeCellCount)
        {
            // A large matrix is computed off the main thread.
            RebuildAsync();
        }
        else
        {
            _rebuildToken++;  // orphan any in-flight compute before switching to a different plot
            _computing = false;
            _liveJob?.Dispose();  // a small matrix draws synchronously
            _liveJob = null;
            ShowReport(Ds.Correlation(_method, _highlight, _correction, _cellContents, _deletion, SelectedColumnsCsv()));
        }
    }

    /// Computes the matrix on a background task while a busy state shows; completions of a
    /// superseded build are discarded by the rebuild stamp.
    void RebuildAsync()
    {
        // The token is taken before any await so every later Rebuild invalidates it.
        int token = ++_rebuildToken;
        _currentReport = null;
        _computing = true;
        Host.Content = BusyState.Make(Loc.T("Computing the matrix…"));
        var job = Ds.PrepareCorrelation(_method, _highlight, _correction, _cellContents, _deletion, SelectedColumnsCsv());
        // A null job means there is nothing to compute, which shows the placeholder.
        if (job == null) { _computing = false; ShowReport(null); return; }
        // The continuation runs on the UI context, so the stamp check and content changes happen
        // on the main thread.
        Task.Run(() => { job.Run(); return job.WindowedReport(); }).ContinueWith(t =>
        {
            bool viewKeepsJob = false;
            try
            {
                // A stale result is dropped here, and the finally still disposes its job.
                if (token != _rebuildToken) return;  // superseded by a newer Rebuild
                if (Ds.IsDisposed) return;
                var rt = t.Status == TaskStatus.RanToCompletion ? t.Result : null;
                // A windowed report reads cells from the job lazily, so the job must outlive this
                // callback and replaces the previous live job.
                viewKeepsJob = rt?.CellSource != null;  // the view reads the prepared job lazily
                if (viewKeepsJob) { _liveJob?.Dispose(); _liveJob = job; }
                _computing = false;
                ShowReport(rt);
                ContentSettled();
            }
            finally { if (!viewKeepsJob) job.Dispose(); }  // declined or failed windows keep nothing
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    // True while the matrix computes off the main thread.
    protected override bool AsyncContentPending => _computing;

    void ShowReport(ReportTable? rt)
    {
        _currentReport = rt;
        // No rows and null are treated alike, so the current report stays null whenever nothing is
        // drawn.
        if (rt == null || rt.Rows == 0) { _currentReport = null; Host.Content = Placeholder(Loc.T("Select at least 2 numeric columns.")); return; }
        ApplyCardNotes(rt);
        _report.Load(rt);
        Host.Content = _report;
    }

    /// The matrix currently shown.
    public override ReportTable? CurrentReport => _currentReport;
}
