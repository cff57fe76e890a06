using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Native;

public sealed partial class Dataset : IDisposable, IDisplayRowSource
{
    /// <summary>The <c>answers</c> JSON for a workflow run: question id → the
    /// selected entries. <c>""</c> when empty.</summary>
    internal static string WorkflowAnswersJson(
        IReadOnlyDictionary<string, List<string>>? answers)
    {
        // A null or empty map is sent as "" rather than "{}", so the native side receives the same
        // value for both. Example: {"q1": ["a", "b"]} serialises to {"q1":["a","b"]}.
        return answers is { Count: > 0 }
            ? JsonSerializer.Serialize(answers)
            : "";
    }

    /// <summary>Validate a workflow without running it: whether it passed, its
    /// error text (empty on success), the datasets it writes, the entries that
    /// need confirming, and whether it runs code.</summary>
    public (bool Ok, string Error, List<string> Writes, List<string> Confirm, bool RunsCode)
        CheckWorkflow(
            string path,
            IReadOnlyDictionary<string, List<string>>? answers = default,
            IntPtr progress = default)
    {
        string json = StratumNative.TakeString(StratumNative.WorkflowCheckPtr(_handle, path, WorkflowAnswersJson(answers), progress));
        // An empty or null reply means the native call produced nothing to read. It is reported
        // with the same generic text used for a parse failure.
        if (string.IsNullOrEmpty(json))
        {
            return (false, "Run Workflow failed.", new(), new(), false);
        }

        try
        {
            // The ?? covers a reply that is the JSON literal null, so the fields below read their
            // defaults instead of throwing.
            WorkflowCheckResult result = JsonSerializer.Deserialize<WorkflowCheckResult>(json, JsonOpts)
                ?? new WorkflowCheckResult();
            // LocalizedOpError receives the raw reply as well as the parsed error, so it can read
            // fields that WorkflowCheckResult does not model.
            return (result.Ok, LocalizedOpError(json, result.Error), result.Writes,
                result.Confirm, result.RunsCode);
        }
        catch
        {
            // Any exception, whether from parsing or from localising the error, collapses to the
            // generic failure with empty lists. The caller never sees a throw.
            return (false, "Run Workflow failed.", new(), new(), false);
        }
    }

    /// <summary>Run a workflow against this dataset. Returns the rendered
    /// cards and charts, the derived dataset, the notes, whether tables were
    /// added, and the run log with the path it was written to.
    /// <paramref name="answers"/> carries the workflow's question answers.</summary>
    public (bool Ok, string Error, List<WorkflowRunResult.Card> Cards, Dataset Derived, List<string> Notes, List<WorkflowRunResult.Chart> Charts, bool TablesAdded, (List<string> Log, string? LogPath) Core)
        RunWorkflow(
            string path,
            IReadOnlyDictionary<string, List<string>>? answers = default)
    {
        string json = StratumNative.TakeString(StratumNative.WorkflowRunPtr(_handle, path, out IntPtr derivedHandle, WorkflowAnswersJson(answers)));
        // The derived handle is wrapped before the reply is checked, so every return path,
        // including the failure and exception ones, hands back the same Dataset and the native
        // result always has one owner.
        Dataset derived = Dataset.FromWorkflowHandle(derivedHandle);
        if (string.IsNullOrEmpty(json))
        {
            // Even this failure return carries the derived dataset, because it was already wrapped
            // above.
            return (false, "Run Workflow failed.", new(), derived, new(), new(), false,
                (new List<string>(), null));
        }

        try
        {
            WorkflowRunResult result = JsonSerializer.Deserialize<WorkflowRunResult>(json, JsonOpts)
                ?? new WorkflowRunResult();
            // Files are written before Ok is checked, so a failed run still writes its files. The
            // log path they produce is returned only on success.
            string? logPath = WorkflowFiles.Write(result.Files);
            // Cards are returned on both branches. Notes, charts, the tables flag and the log are
            // returned only when the run succeeded.
            return result.Ok
                ? (true, "", result.Cards, derived, BridgeError.RenderNotes(json, Loc.T), result.Charts, result.TablesAdded,
                    (result.Log, logPath))
                : (false, LocalizedOpError(json, result.Error), result.Cards, derived, new(), new(), false,
                    (new List<string>(), null));
        }
        catch
        {
            // An exception here can also come from WorkflowFiles.Write. In that case the run is
            // reported as failed with no log path, even if the reply said Ok.
            return (false, "Run Workflow failed.", new(), derived, new(), new(), false, (new List<string>(), null));
        }
    }

    /// <summary>Remove the given columns (0-based) from this resource, in place; returns how many were removed.</summary>
    public int RemoveColumns(IEnumerable<int> indices)
    {
        // Indices are sent as a comma list in the caller's order. An empty sequence sends "". The
        // count of removed columns comes from the kernel.
        return StratumNative.RemoveColumns(_handle, string.Join(",", indices));
    }


    // ===== spreadsheet column ops (0-based) =====

    /// <summary>Move ONE column to another position — the single-column drag.
    /// Returns true on success.</summary>
    public bool DragColumn(int from, int to)
    {
        // The kernel returns nonzero for success and zero for failure. The same convention holds
        // for each "!= 0" below.
        return StratumNative.DragColumn(_handle, from, to) != 0;
    }

    /// <summary>Reorder the columns to <paramref name="newOrder"/> (old 0-based indices) — the
    /// header drag. Returns true on success.</summary>
    public bool ReorderColumns(IEnumerable<int> newOrder)
    {
        // newOrder lists old indices in their new positions. Example: [2,0,1] moves the old column
        // 2 to the front.
        return StratumNative.ReorderColumns(_handle, string.Join(",", newOrder)) != 0;
    }

    /// <summary>Move the given columns to the start (<paramref name="toStart"/>) or end.
    /// Returns true on success.</summary>
    public bool MoveColumns(IEnumerable<int> indices, bool toStart)
    {
        // toStart is sent as 1 or 0. Any other placement of the moved columns is decided by the
        // kernel.
        return StratumNative.MoveColumns(_handle, string.Join(",", indices), toStart ? 1 : 0) != 0;
    }

    /// <summary>The column indices a header action on <paramref name="clicked"/>
    /// applies to, asked of the kernel; empty when there are none.</summary>
    public List<int> SelectionTargets(int clicked, IEnumerable<int> selection)
    {
        string csv = StratumNative.TakeString(StratumNative.SelectionTargetsPtr(_handle, clicked, string.Join(",", selection)));
        var targets = new List<int>();
        // A null or empty reply means the action applies to no columns.
        if (string.IsNullOrEmpty(csv))
        {
            return targets;
        }

        // Invariant culture keeps parsing independent of the user's locale. The kernel's list is
        // plain integers.
        System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
        // Empty pieces, such as the one after a trailing comma, fail TryParse and are dropped, so
        // they need no RemoveEmptyEntries.
        foreach (string part in csv.Split(','))
        {
            // Tokens that are not integers are skipped rather than thrown on, so one bad entry
            // does not lose the rest.
            if (int.TryParse(part, System.Globalization.NumberStyles.Integer, ci, out int i))
            {
                targets.Add(i);
            }
        }

        return targets;
    }

    /// <summary>A header click's selection move, plus the anchor it leaves
    /// (<c>-1</c> when the click resets it). Selection is 0-based here;
    /// <paramref name="anchor"/> is the value from the previous call.</summary>
    public static (HashSet<int> Selection, int Anchor) ClickSelection(
        int clicked, bool extend, bool toggle, IEnumerable<int> selection, int anchor)
    {
        // A null reply becomes "", which splits into one empty part. The anchor then fails to
        // parse and becomes -1, and the selection comes back empty. Example: "3;1,2,3" gives an
        // anchor of 3 and a selection of {1,2,3}. "-1;" gives an anchor of -1 and an empty set.
        string csv = StratumNative.TakeString(StratumNative.ColumnClickSelectionPtr(clicked,
            extend ? 1 : 0, toggle ? 1 : 0, string.Join(",", selection), anchor)) ?? "";
        System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
        string[] parts = csv.Split(';');
        // The first part is the anchor. A part that is not an integer resets the anchor to -1
        // rather than keeping the caller's value.
        int newAnchor = parts.Length > 0 &&
            int.TryParse(parts[0], System.Globalization.NumberStyles.Integer, ci, out int a)
                ? a
                : -1;
        var set = new HashSet<int>();
        // A reply with no ';' carries only an anchor, so the selection comes back empty.
        if (parts.Length > 1)
        {
            foreach (string part in parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(part, System.Globalization.NumberStyles.Integer, ci, out int i))
                {
                    set.Add(i);
                }
            }
        }
        return (set, newAnchor);
    }

    /// <summary>The column rail's reaction to a selection change from
    /// <paramref name="old"/> to <paramref name="now"/>: the new focus and
    /// cursor, <c>-1</c> where the kernel gives none.</summary>
    public static (int PreviousFocus, int OutCursor) RailSelectionChange(
        int previousFocus, IEnumerable<int> old, IEnumerable<int> now)
    {
        string csv = StratumNative.TakeString(StratumNative.ColumnRailSelectionChangePtr(
            previousFocus,
            string.Join(",", old),
            string.Join(",", now))) ?? "";
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        string[] parts = csv.Split(';');
        // A missing or unreadable part becomes -1. Example: "5;7" gives (5, 7), "5" gives (5, -1),
        // and "" gives (-1, -1).
        int Part(int i) => parts.Length > i &&
            int.TryParse(parts[i], System.Globalization.NumberStyles.Integer, ci, out int value)
                ? value
                : -1;
        // Part(0) is the previous focus and Part(1) is the out cursor, in the kernel's order.
        return (Part(0), Part(1));
    }

    /// <summary>The column indices the rail cursor follows for the given
    /// cursor and selection.</summary>
    public static List<int> RailFollowing(int cursor, IEnumerable<int> selection)
    {
        // A null reply yields an empty list through ParseIndexCsv.
        return ParseIndexCsv(StratumNative.TakeString(StratumNative.ColumnRailFollowingPtr(cursor, string.Join(",", selection))));
    }

    /// <summary>The column indices of the selection the kernel treats as
    /// deliberate.</summary>
    public static List<int> RailDeliberate(IEnumerable<int> selection)
    {
        return ParseIndexCsv(StratumNative.TakeString(StratumNative.ColumnRailDeliberatePtr(string.Join(",", selection))));
    }

    /// <summary>
    /// Shared parser for the kernel's comma-separated index lists. Null or empty input gives an
    /// empty list, and tokens that are not integers are skipped. Example: "4,,x,7" gives [4, 7].
    /// </summary>
    private static List<int> ParseIndexCsv(string? csv)
    {
        var targets = new List<int>();
        if (string.IsNullOrEmpty(csv))
        {
            return targets;
        }

        System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
        foreach (string part in csv.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            if (int.TryParse(part, System.Globalization.NumberStyles.Integer, ci, out int i))
            {
                targets.Add(i);
            }
        }

        return targets;
    }

    /// <summary>Find and replace across the grid via the kernel. Returns the
    /// kernel's result code.</summary>
    public int FindReplace(FindReplaceRequest req)
    {
        // The request is serialised with the shared JsonOpts, so its property names follow the
        // same naming policy as the other bridge payloads.
        string json = JsonSerializer.Serialize(req, JsonOpts);
        return StratumNative.FindReplace(_handle, json);
    }

    /// <summary>Whether the display column accepts Rescale.</summary>
    public bool ColumnAcceptsRescale(int col)
    {
        return StratumNative.ColumnAcceptsRescale(_handle, col) != 0;
    }

    /// <summary>Rescale the numeric columns in place (0-based) by a factor.</summary>
    public bool Rescale(IEnumerable<int> cols, double factor)
    {
        // The columns are copied into a list so that a lazy sequence is enumerated once, here,
        // before the native call.
        string json = JsonSerializer.Serialize(new RescaleRequest
        {
            Cols = cols.ToList(),
            Factor = factor,
        }, JsonOpts);
        return StratumNative.Rescale(_handle, json) != 0;
    }

    /// <summary>Whether this row (0-based) is marked.</summary>
    public bool IsRowMarked(long row)
    {
        // The row is a long so that row counts beyond the int range pass through unchanged.
        return StratumNative.RowIsMarked(_handle, row) != 0;
    }


    /// <summary>Run a marker call and read its reply; <c>_measure</c> is kept
    /// alive past the native call.</summary>
    private RowMarkReply Mark(Func<IntPtr> call)
    {
        try
        {
            // The native call runs inside the try, so the keep-alive covers both the call and the
            // reading of its reply.
            return RowMarkingNative.Reply(call());
        }
        finally
        {
            // _measure is passed into the native call inside the delegate. KeepAlive stops the
            // garbage collector from reclaiming it while the kernel may still be reading it. It
            // runs in finally so this also holds when the call throws.
            GC.KeepAlive(_measure);
        }
    }

    /// <summary>The Scatter row-mark gesture: each fire passes the pane size,
    /// the operation and the gesture rectangle to the kernel.</summary>
    public RowMarkGesture ScatterRowMarker(
        string id, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Scatter(_handle, id, galleryRawKey, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Bubble row-mark gesture, shaped like the Scatter one.</summary>
    public RowMarkGesture BubbleRowMarker(
        string id, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Bubble(_handle, id, galleryRawKey, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Biplot row-mark gesture.</summary>
    public RowMarkGesture BiplotRowMarker(string id, string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Biplot(_handle, id, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Regression Plot row-mark gesture.</summary>
    public RowMarkGesture RegressionPlotRowMarker(
        string id, string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.RegressionPlot(_handle, id, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Trend row-mark gesture.</summary>
    public RowMarkGesture TrendRowMarker(
        string id, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Trend(_handle, id, galleryRawKey, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Control Chart row-mark gesture.</summary>
    public RowMarkGesture ControlChartRowMarker(
        string id, string galleryRawKey = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.ControlChart(_handle, id, galleryRawKey, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Q-Q Plot row-mark gesture.</summary>
    public RowMarkGesture QQRowMarker(
        string id, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.QQ(_handle, id, galleryRawKey, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Box &amp; Whisker row-mark gesture; the chart's own
    /// settings travel with every fire.</summary>
    public RowMarkGesture BoxWhiskerRowMarker(
        int col, int whiskerType, int flags, int trendType, int statsMask,
        string partitionColsCsv, string galleryColsCsv, string paramsCsv,
        string dataGroupColsCsv, string galleryRawKey, string id, string panelLabel,
        int cellMode)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.BoxWhisker(
                _handle, col, whiskerType, flags, trendType, statsMask,
                partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv,
                galleryRawKey, id, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Parallel Plot row-mark gesture.</summary>
    public RowMarkGesture ParallelPlotRowMarker(string id, int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.ParallelPlot(_handle, id, cellMode, w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Histogram row-mark gesture; the chart's binning and
    /// statistics settings travel with every fire.</summary>
    public RowMarkGesture HistogramRowMarker(
        int col, int ruleCode, int binCount, double binWidth, int flags, int statsMask,
        bool showStats, int normalityCode,
        string partitionColsCsv, string galleryColsCsv, string galleryRawKey,
        string id, string panelLabel, int cellMode)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Histogram(
                _handle, col, ruleCode, binCount, binWidth, flags, statsMask,
                showStats ? 1 : 0, normalityCode, partitionColsCsv, galleryColsCsv,
                galleryRawKey, id, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Violin row-mark gesture; the chart's own settings travel
    /// with every fire.</summary>
    public RowMarkGesture ViolinRowMarker(
        int col, int flags, int trendType, int statsMask,
        int inner, int scale, int bandwidthRule, double bandwidth,
        string partitionColsCsv, string galleryColsCsv, string paramsCsv,
        string dataGroupColsCsv, string galleryRawKey, string id, string panelLabel,
        int cellMode)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Violin(
                _handle, col, flags, trendType, statsMask,
                inner, scale, bandwidthRule, bandwidth,
                partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv,
                galleryRawKey, id, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Bar row-mark gesture.</summary>
    public RowMarkGesture BarRowMarker(
        string id, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Bar(
                _handle, id, galleryRawKey, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Pareto row-mark gesture.</summary>
    public RowMarkGesture ParetoRowMarker(
        string id, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Pareto(
                _handle, id, galleryRawKey, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Pie row-mark gesture.</summary>
    public RowMarkGesture PieRowMarker(
        string id, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Pie(
                _handle, id, galleryRawKey, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Treemap row-mark gesture.</summary>
    public RowMarkGesture TreemapRowMarker(
        string id, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Treemap(
                _handle, id, galleryRawKey, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Mosaic row-mark gesture.</summary>
    public RowMarkGesture MosaicRowMarker(
        string id, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Mosaic(
                _handle, id, galleryRawKey, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Heatmap row-mark gesture.</summary>
    public RowMarkGesture HeatmapRowMarker(
        string id, string galleryRawKey = "", string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Heatmap(
                _handle, id, galleryRawKey, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Slopegraph row-mark gesture.</summary>
    public RowMarkGesture SlopegraphRowMarker(string id, int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Slopegraph(
                _handle, id, cellMode, w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Density row-mark gesture; the chart's bandwidth and
    /// grouping settings travel with every fire.</summary>
    public RowMarkGesture DensityRowMarker(
        int col, int flags, int bandwidthRule, double bandwidth,
        string partitionColsCsv, string galleryColsCsv, string paramsCsv,
        string galleryRawKey, string id, string panelLabel, int cellMode)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Density(
                _handle, col, flags, bandwidthRule, bandwidth,
                partitionColsCsv, galleryColsCsv, paramsCsv, galleryRawKey,
                id, panelLabel, cellMode, w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The eCDF row-mark gesture.</summary>
    public RowMarkGesture EcdfRowMarker(
        int col, int flags,
        string partitionColsCsv, string galleryColsCsv, string paramsCsv,
        string galleryRawKey, string id, string panelLabel, int cellMode)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Ecdf(
                _handle, col, flags,
                partitionColsCsv, galleryColsCsv, paramsCsv, galleryRawKey,
                id, panelLabel, cellMode, w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Dot Plot row-mark gesture; <paramref name="layout"/> is
    /// the chart's layout choice.</summary>
    public RowMarkGesture DotStripRowMarker(
        int col, int flags, int layout,
        string partitionColsCsv, string galleryColsCsv, string paramsCsv,
        string dataGroupColsCsv, string galleryRawKey, string id, string panelLabel,
        int cellMode)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.DotStrip(
                _handle, col, flags, layout,
                partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv,
                galleryRawKey, id, panelLabel, cellMode,
                w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Process Capability row-mark gesture.</summary>
    public RowMarkGesture ProcessCapabilityRowMarker(
        string id, int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.ProcessCapability(
                _handle, id, cellMode, w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Clustering row-mark gesture.</summary>
    public RowMarkGesture ClusteringRowMarker(
        string id, string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Clustering(_handle, id, panelLabel, cellMode, w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Correspondence Map row-mark gesture.</summary>
    public RowMarkGesture CorrespondenceMapRowMarker(
        string id, string panelLabel = "", int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.CorrespondenceMap(_handle, id, panelLabel, cellMode, w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Decision Tree row-mark gesture.</summary>
    public RowMarkGesture DecisionTreeRowMarker(string id, int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.DecisionTree(_handle, id, cellMode, w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>The Ensemble Classification row-mark gesture.</summary>
    public RowMarkGesture EnsembleRowMarker(string id, int cellMode = 0)
        => new((w, h, op, x0, y0, x1, y1) => Mark(
            () => RowMarkingNative.Ensemble(_handle, id, cellMode, w, h, op, x0, y0, x1, y1, _measure)));

    /// <summary>Whether the dataset carries row marks.</summary>
    public bool HasRowMarks => RowMarkingNative.HasRowMarks(_handle) != 0;

    /// <summary>A Datasheet row-header click on <paramref name="displayRow"/>;
    /// <paramref name="click"/> gives the click kind and
    /// <paramref name="cursorDisplayRow"/> is the cursor's display row
    /// (-1 when there is none). Returns the kernel's status token.</summary>
    public long DatasheetRowClick(
        long displayRow, int click, bool hideFiltered, long cursorDisplayRow = -1)
        => RowMarkingNative.RowClick(_handle, displayRow, click, hideFiltered ? 1 : 0, cursorDisplayRow);

    /// <summary>Whether a 0-based DISPLAY row is in the row selection.</summary>
    public bool DatasheetRowIsSelected(long row) => RowMarkingNative.RowIsSelected(_handle, row) != 0;

    /// <summary>How many rows the row selection holds.</summary>
    public long DatasheetRowSelectionCount => RowMarkingNative.RowSelectionCount(_handle);

    /// <summary>Drop every datasheet row selection mark.</summary>
    public void DatasheetRowSelectionClear() => RowMarkingNative.RowSelectionClear(_handle);

    /// <summary>The selected rows, as the kernel lists them.</summary>
    public List<int> SelectedRows
    {
        get
        {
            // A null reply is treated as no selected rows.
            string csv = StratumNative.TakeString(RowMarkingNative.SelectedRowsCsvPtr(_handle)) ?? "";
            var rows = new List<int>();
            foreach (string part in csv.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                // Unlike the other index parsers here, a token that is not an integer throws
                // instead of being skipped.
                rows.Add(int.Parse(part, System.Globalization.CultureInfo.InvariantCulture));
            }

            return rows;
        }
    }

    /// <summary>Select the given rows for a context menu; returns true on success.</summary>
    public bool SelectForContextMenu(IEnumerable<int> rows)
        => RowMarkingNative.SelectForContextMenu(_handle, RowMarkingNative.Csv(rows)) != 0;

    /// <summary>Select the rows matching <paramref name="row"/>'s value in
    /// <paramref name="column"/>; returns the kernel's result.</summary>
    public long SelectMatching(int row, string column)
        => RowMarkingNative.SelectMatching(_handle, row, column);

    /// <summary>The columns offered for Select Matching Rows, each with its
    /// title. Empty (never null) on an unreadable reply.</summary>
    public List<(string Name, string Title)> SelectMatchingColumns(string id)
    {
        string json = StratumNative.TakeString(RowMarkingNative.SelectMatchingColumnsJsonPtr(_handle, id));
        var tags = string.IsNullOrEmpty(json)
            ? null
            : JsonSerializer.Deserialize<List<TagTitleKey>>(json, JsonOpts);
        // When the reply is empty or deserialises to null, an empty list is returned rather than
        // null.
        return tags?.Select(c => (c.Name, c.Title)).ToList() ?? new List<(string, string)>();
    }

    /// <summary>The row commands' availability, keyed by command tag. Empty
    /// on an unreadable reply.</summary>
    public Dictionary<string, bool> RowsMenuAvailability(
        bool hasFocusedGrid,
        long cursorRow,
        long clickedRow = -1,
        bool hasFocusedDataset = false,
        string matchColumn = "")
    {
        string json = StratumNative.TakeString(RowMarkingNative.RowsMenuAvailabilityJsonPtr(_handle,
            hasFocusedGrid ? 1 : 0, cursorRow, clickedRow, hasFocusedDataset ? 1 : 0, matchColumn ?? ""));
        // A null or empty reply gives an empty map, and so does a reply that is the JSON literal
        // null.
        return !string.IsNullOrEmpty(json)
            ? JsonSerializer.Deserialize<Dictionary<string, bool>>(json) ?? new()
            : new();
    }

    /// <summary>Run one datasheet row command by its tag. Returns the
    /// kernel's status token, or -1 when nothing acted.</summary>
    /// <param name="matchColumn">The searched display column where the
    /// command needs one; empty otherwise.</param>
    public long DatasheetRowsCommand(
        string tag, long cursorRow, long clickedRow, bool hideFiltered,
        string matchColumn = "")
        => RowMarkingNative.RowsCommand(_handle, tag, cursorRow, clickedRow, hideFiltered ? 1 : 0,
            matchColumn ?? "");

    /// <summary>Whether sorting rows reads the row marks.</summary>
    public bool SortReadsRowMarks => RowMarkingNative.SortReadsRowMarks(_handle) != 0;

    /// <summary>The row sort keys the kernel offers. Empty on an unreadable reply.</summary>
    public static IReadOnlyList<SortRowKey> SortRowKeys
    {
        get
        {
            string json = StratumNative.TakeString(RowMarkingNative.SortRowKeysJsonPtr());
            var keys = string.IsNullOrEmpty(json)
                ? null
                : JsonSerializer.Deserialize<List<SortRowKey>>(json, JsonOpts);
            // Null is replaced by an empty list, so callers can enumerate the result without
            // checking.
            return keys ?? new List<SortRowKey>();
        }
    }

    /// <summary>Whether the row marks affect the data.</summary>
    public bool RowMarksAffectData => RowMarkingNative.RowMarksAffectData(_handle) != 0;

    // ----- Move Label -----
    /// <summary>
    /// Apply a Move Label gesture to <paramref name="label"/> for the given
    /// pointer positions and <paramref name="phase"/>. Returns true on success.</summary>
    public bool DragLabel(string id, StratumWin.Native.PlacedLabel label,
        double gx, double gy, double cx, double cy, int phase)
    {
        // The label's whole placed geometry is sent on every phase, so the kernel needs no state
        // from earlier calls to resolve the gesture.
        return RowMarkingNative.DragLabel(_handle, id, label.Panel, label.Key, label.X, label.Y,
            label.W, label.H, label.AnchorX, label.AnchorY, gx, gy, cx, cy, phase) != 0;
    }

    /// <summary>
    /// Reset one placed label's manual position.</summary>
    public bool ResetLabelPosition(string id, StratumWin.Native.PlacedLabel label)
    {
        // Only the panel and key identify the label here. Its geometry is not needed to clear its
        // manual position.
        return RowMarkingNative.ResetLabelPosition(_handle, id, label.Panel, label.Key) != 0;
    }

    /// <summary>Clear every manual label position in the chart.</summary>
    public bool ResetLabelPositions(string id)
    {
        return RowMarkingNative.ResetLabelPositions(_handle, id) != 0;
    }

    /// <summary>Whether the chart offers "Edit Label...".</summary>
    public bool OffersEditLabel(string id)
    {
        return RowMarkingNative.OffersEditLabel(_handle, id) != 0;
    }

    /// <summary>The selection status text; "" when there is none.</summary>
    public string SelectionStatus =>
        StratumNative.TakeString(RowMarkingNative.SelectionStatusPtr(_handle)) ?? "";

    /// <summary>Whether the chart offers row marking.</summary>
    public bool OffersRowMarking(string id)
    {
        return RowMarkingNative.OffersRowMarking(_handle, id) != 0;
    }
}
