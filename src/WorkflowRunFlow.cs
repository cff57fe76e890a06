using System.IO;
using System.Windows;
using StratumWin.Native;

namespace StratumWin;

/// <summary>Check and Run of a workflow: the engine checks first, then a workflow that runs code
/// asks for trust and its interpreters, what needs confirming is confirmed, and the run's cards,
/// charts and tables go to the chosen window or to a new one.</summary>
internal static class WorkflowRunFlow
{
    /// <summary>Checks the script against the table without running it; the outcome is said.</summary>
    public static void Check(Window owner, Dataset? ds, string script, string? file, Action<string, bool> say)
    {
        var check = WorkflowScripts.Check(ds, script, file);
        if (!check.Ok) { say(Failed(check.Error, "The workflow has a problem."), true); return; }
        // A successful check may still carry the engine's message.
        if (check.Error is { Length: > 0 } message) { say(message, false); return; }
        say(check.Writes.Count == 0 ? Loc.T("No problems found.")
            : Loc.T("No problems found. A run writes {0}.", string.Join(", ", check.Writes)), false);
    }

    /// <summary>Runs the script over the window's table (none: no table); as a new table the
    /// results open in their own window. <paramref name="file"/> is the script's file for the
    /// engine, <paramref name="source"/> the file whose origin the trust question reads.</summary>
    public static void Run(Window owner, MainWindow? window, string script, string? file, string? source,
        Action<string, bool> say, Action<IReadOnlyList<string>> log, bool asNew = false, string identity = "",
        IReadOnlyDictionary<string, List<string>>? answers = null)
    {
        if (Licensing.LockedFeaturePanel.LockingWorkflows() != null)
        {
            say(Loc.T("Workflows are not included in your license."), true);
            return;
        }
        var ds = window?.CurrentDataset;
        // The engine reads the other open tables from their windows; a workflow's questions are
        // asked unless the run already carries its answers.
        WorkflowScripts.PublishOpenTables();
        answers = answers is { Count: > 0 } ? answers : WorkflowAskDialog.Ask(owner, WorkflowScripts.Inputs(ds, script, file));
        if (answers == null) { say(Loc.T("The workflow did not run."), false); return; }
        var check = WorkflowScripts.Check(ds, script, file, answers, 0, asNew, identity);
        if (!check.Ok) { say(Failed(check.Error, "The workflow has a problem."), true); return; }
        if (!MayRun(owner, check.Check.Confirm, check.Check.RunsCode, source, identity, () => script))
        {
            say(Loc.T("The workflow did not run."), false);
            return;
        }
        var run = WorkflowScripts.Run(ds, script, file, answers, asNew, identity);
        log(run.Output.Log);
        if (!run.Ok)
        {
            run.ResultsTable?.Dispose();
            say(Failed(run.Error, "Run Workflow failed."), true);
            return;
        }
        Show(window, run.Cards, run.ResultsTable, run.Charts, run.TablesAdded, asNew);
        WorkflowFiles.ShowExportNotes(owner, run.Notes);
        say(run.Output.TextFile is { } saved ? Loc.T("Done. Saved {0}.", Path.GetFileName(saved)) : Loc.T("Done."), false);
    }

    /// <summary>File ▸ Run Workflow and the favorites: runs a saved workflow file over the window's table.</summary>
    public static void RunFile(MainWindow window, Dataset ds, string path)
    {
        WorkflowScripts.PublishOpenTables();
        if (WorkflowAskDialog.Ask(window, WorkflowScripts.Inputs(ds, null, path)) is not { } answers) return;
        var check = ds.CheckWorkflow(path, answers);
        if (!check.Ok) { Warn(window, Failed(check.Error, "The workflow has a problem.")); return; }
        if (!MayRun(window, check.Confirm, check.RunsCode, path, WorkflowCodeTrustQuestion.IdentityOf(path),
                () => WorkflowScripts.Open(path).Text)) return;
        var run = ds.RunWorkflow(path, answers);
        window.NoteWorkflowLog(run.Core.Log);
        // With the pane closed the log has nowhere to show, so it comes up on its own.
        if (!window.WorkflowPaneOpen) WorkflowFiles.ShowLog(window, run.Core.Log);
        if (!run.Ok)
        {
            run.Derived?.Dispose();
            Warn(window, Failed(run.Error, "Run Workflow failed."));
            return;
        }
        Show(window, run.Cards, run.Derived, run.Charts, run.TablesAdded, asNew: false);
        WorkflowFiles.ShowExportNotes(window, run.Notes);
    }

    /// <summary>Code runs only when trusted and its interpreters are set; anything the engine
    /// wants confirmed is confirmed. False stops the run.</summary>
    private static bool MayRun(Window owner, List<string> confirm, bool runsCode, string? source, string identity,
        Func<string> script)
    {
        if (runsCode)
        {
            if (!WorkflowCodeTrustQuestion.Allows(owner, source, identity, callsCode: true)) return false;
            if (!InterpreterQuestion.EnsureFor(owner, script(), source ?? "")) return false;
        }
        return confirm.Count == 0
            || MessageBox.Show(owner, string.Join("\n\n", confirm), Loc.T("Run Workflow"),
                MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
    }

    /// <summary>Cards and charts go to the window the workflow ran over; a table the run made
    /// opens in its own window, with the charts when they had no window to go to.</summary>
    private static void Show(MainWindow? window, List<WorkflowRunResult.Card> cards, Dataset? made,
        List<WorkflowRunResult.Chart> charts, bool tablesAdded, bool asNew)
    {
        var here = window != null && !asNew;
        if (here)
        {
            if (cards.Count > 0) window!.ApplyWorkflowRun(cards);
            if (tablesAdded) window!.ShowWorkflowTables(charts);
            else window!.DrawWorkflowCharts(charts);
        }
        if (made != null) MainWindow.OpenWorkflowDataset(made, here ? null : charts);
    }

    private static string Failed(string? error, string fallback) =>
        error is { Length: > 0 } ? error : Loc.T(fallback);

    private static void Warn(Window owner, string text) =>
        MessageBox.Show(owner, text, Loc.T("Run Workflow"), MessageBoxButton.OK, MessageBoxImage.Warning);
}
