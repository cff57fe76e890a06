using System.Text.Json;
using System.Text.Json.Nodes;

namespace StratumWin.Native;

/// <summary>
/// Owning handle over a stratum_dataset (native Datum) living in Rust. Disposable; may
/// be transferred to <see cref="SessionHandle.Open"/>/<see cref="SessionHandle.Adopt"/> (which
/// free it, single-free) or RunBatch (which destroys it BY BORROW - never call
/// DestroyDataset after one of those). Ported from native_bridge.swift Dataset.
/// </summary>
public sealed partial class Dataset : IDisposable, IDisplayRowSource
{
    private sealed partial record RegressionResidualPredictorDto;

    /// <summary>Outcome of a grid cell edit. bridge.rs <c>DatasetCellEditResult</c> /
    /// grid <c>CellEditResult</c>.</summary>
    public enum CellEditResult
    {
        /// <summary>
        /// The numeric values are the native result codes, so renumbering or reordering them
        /// changes how every edit result is read.
        /// </summary>
        Applied = 0,
        Unchanged = 1,
        Rejected = 2,
    }

    /// <summary>A loupe mirror rectangle: the data-mark index with its source and panel rects.</summary>
    public readonly record struct LoupeRect(int Index, (double, double, double, double) Source, (double, double, double, double) Panel);

    /// <summary>One loupe mirror rectangle (data-mark index, source + panel rects).
    /// bridge.rs <c>LoupeRectDto</c>.</summary>
    private sealed class LoupeRectDto
    {
        /// <summary>
        /// These lowercase property names are the JSON shape read back from the engine. Renaming
        /// one leaves that value at its default.
        /// </summary>
        public int index { get; set; }
        public double sx { get; set; }
        public double sy { get; set; }
        public double sw { get; set; }
        public double sh { get; set; }
        public double px { get; set; }
        public double py { get; set; }
        public double pw { get; set; }
        public double ph { get; set; }
    }

    /// <summary>One resolved QQ reveal cell handed back by the engine ABI: 0-based UI
    /// data row + dataset column name.</summary>
    private sealed class QQRevealDto
    {
        /// <summary>
        /// Row is 0-based here. Add one before showing it as a 1-based grid row number.
        /// </summary>
        public int Row { get; set; }
        public string? Column { get; set; }
    }
}

/// <summary>Handle over a native fit job: the native may run for seconds, so the call site
/// offloads <see cref="Run"/> to a thread pool; <see cref="Report"/> JSON-decodes the result
/// (null when there is none). Double-Run is safe (the native job's own lock).
/// One instance per fit - a re-run constructs a fresh one over a fresh handle.</summary>
public sealed class ModelComparisonFitJob : IDisposable
{
    /// <summary>
    /// Zeroed on Dispose. Every member checks it, so calls after Dispose do nothing and return
    /// null.
    /// </summary>
    private IntPtr _job;
    internal ModelComparisonFitJob(IntPtr job) => _job = job;

    public void Run()
    {
        if (_job != IntPtr.Zero)
            StratumNative.ModelComparisonRun(_job);
    }

    public ReportBundle? Report()
    {
        if (_job == IntPtr.Zero)
            return null;
        // Empty or null text means the job has no result yet or the fit failed; both give null,
        // not an exception.
        var json = StratumNative.TakeString(StratumNative.ModelComparisonJobJsonPtr(_job));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ReportBundle>(json, Dataset.JsonOpts);
    }

    public void Dispose()
    {
        if (_job == IntPtr.Zero)
            return;
        StratumNative.ModelComparisonFree(_job);
        // Clearing the handle after freeing it makes a second Dispose a no-op instead of a second
        // native free.
        _job = IntPtr.Zero;
    }
}

/// <summary>Handle over a native column-statistics job (stratum_column_stats_job_*, v1.6):
/// offload <see cref="Run"/> then <see cref="Store"/> returns the navigator's column-stats
/// payload for the SESSION FACTS segment. Double-free safe.</summary>
public sealed class ColumnStatsJob : IDisposable
{
    private IntPtr _job;
    internal ColumnStatsJob(IntPtr job) => _job = job;

    public void Run()
    {
        if (_job != IntPtr.Zero)
            StratumNative.ColumnStatsRun(_job);
    }

    /// <summary>
    /// A disposed dataset or a freed job yields an empty stats payload, so the native store is
    /// never called on a dead handle.
    /// </summary>
    public NavigatorColumnStats Store(Dataset ds) =>
        _job != IntPtr.Zero && !ds.IsDisposed ? ds.StoreColumnStats(_job) : new NavigatorColumnStats();

    public void Dispose()
    {
        if (_job == IntPtr.Zero)
            return;
        StratumNative.ColumnStatsFree(_job);
        _job = IntPtr.Zero;
    }
}

/// <summary>Handle over a native CORRELATION fit (stratum_corr_job_*, v1.6.2): the GATE/STREAM
/// split and the h2h pattern of <see cref="BestSubsetsJob"/>. <see cref="Fetch"/> is the window
/// request protocol - validated index arrays, elision markers verbatim, truncation flags in the
/// report meta.</summary>
public sealed class CorrelationFitJob : IDisposable, IReportCellSource
{
    private IntPtr _job;
    internal CorrelationFitJob(IntPtr job) => _job = job;

    public void Run()
    {
        if (_job != IntPtr.Zero)
            StratumNative.CorrelationRun(_job);
    }

    public string? ReportJson() => _job != IntPtr.Zero
        ? StratumNative.TakeString(StratumNative.CorrelationReportJsonPtr(_job)) : null;

    public ReportTable? Report()
    {
        var json = ReportJson();
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ReportTable>(json, Dataset.JsonOpts);
    }

    /// <summary>The meta-only report (cells elided), with this job as its windowed cell source.</summary>
    public ReportTable? WindowedReport()
    {
        if (_job == IntPtr.Zero)
            return null;
        var json = StratumNative.TakeString(StratumNative.CorrelationMetaJsonPtr(_job));
        if (string.IsNullOrEmpty(json))
            return null;
        var table = JsonSerializer.Deserialize<ReportTable>(json, Dataset.JsonOpts);
        if (table is not null)
            table.CellSource = this;
        return table;
    }

    /// <summary>Fetches visible-block cells; the engine validates the index arrays.</summary>
    public ReportCellBlock Fetch(IReadOnlyList<int> rows, IReadOnlyList<int> cols)
    {
        // An empty row or column window returns an empty block without crossing into native code.
        if (_job == IntPtr.Zero || rows.Count == 0 || cols.Count == 0)
            return new ReportCellBlock();
        // Indices go over as comma-separated text. For example, rows [0, 2, 5] become "0,2,5".
        var json = StratumNative.TakeString(StratumNative.CorrelationWindowJsonPtr(
            _job, string.Join(",", rows), string.Join(",", cols)));
        if (string.IsNullOrEmpty(json))
            return new ReportCellBlock();
        // A null deserialize also maps to an empty block, so callers never receive null.
        return JsonSerializer.Deserialize<ReportCellBlock>(json, Dataset.JsonOpts) ?? new ReportCellBlock();
    }

    public void Dispose()
    {
        Free();
        // The handle is already freed, so the finalizer must not run a second time.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// A safety net that frees the handle when the job is dropped without Dispose. Free clears the
    /// handle, so it runs at most once.
    /// </summary>
    ~CorrelationFitJob() => Free();

    private void Free()
    {
        if (_job != IntPtr.Zero)
        {
            StratumNative.CorrelationFree(_job);
            _job = IntPtr.Zero;
        }
    }
}

/// <summary>Handle over a native best-subsets job (regression_subsets_job_*, v1.6.1):
/// offload <see cref="Run"/> then <see cref="Report"/> returns the subsets report JSON
/// (null on failure). Double-Run is safe (the native job's own Mutex); one instance per
/// fit - a re-run constructs a fresh one over a fresh handle.</summary>
public sealed class BestSubsetsJob : IDisposable
{
    private IntPtr _job;
    internal BestSubsetsJob(IntPtr job) => _job = job;

    public void Run()
    {
        if (_job != IntPtr.Zero)
            StratumNative.RegressionSubsetsRun(_job);
    }

    public string? ReportJson() => _job != IntPtr.Zero
        ? StratumNative.TakeString(StratumNative.RegressionSubsetsReportJsonPtr(_job)) : null;

    public RegressionReport? Report()
    {
        var json = ReportJson();
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<RegressionReport>(json, Dataset.JsonOpts);
    }

    public void Dispose()
    {
        if (_job != IntPtr.Zero)
        {
            StratumNative.RegressionSubsetsFree(_job);
            _job = IntPtr.Zero;
        }
    }
}
