using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using StratumWin.Model;

namespace StratumWin.Licensing;

// The usage notes: each goes to the Explore telemetry buffer as the event of the stage the user is
// in (exploring, trial, paid). A note never fails the action it describes.
public sealed partial class LicenseManager
{
    private readonly Dictionary<InteractionKind, DateTime> _lastInteractionPing = new();

    /// <summary>Buffers one event; telemetry that cannot be coded or sent is dropped.</summary>
    private void Note(ExploreEvent e, string? detail)
    {
        try { _explore?.Note(e, detail); }
        catch (Exception) { }
    }

    /// <summary>The stage the user is in, for the events that have one per stage.</summary>
    private ExploreEvent ByStage(ExploreEvent exploring, ExploreEvent trial, ExploreEvent paid) =>
        Gate.Kind != LicenseGate.GateKind.Licensed ? exploring
        : Edition == LicenseEdition.Trial ? trial
        : paid;

    private void NoteSessionStart() =>
        Note(ByStage(ExploreEvent.Started, ExploreEvent.TrialSessionStarted, ExploreEvent.PaidSessionStarted), null);

    /// <summary>An import or an output (save, export, print, copy) that went through.</summary>
    public void NoteOutputProduced(UnlockReason reason, string? extension, DataShape shape)
    {
        var detail = $"{reason}:{extension};rows={shape.Rows};cols={shape.Columns}";
        Note(reason == UnlockReason.ImportOwnData
            ? ByStage(ExploreEvent.GuideImportReviewed, ExploreEvent.TrialDataImported, ExploreEvent.PaidDataImported)
            : ByStage(ExploreEvent.LockedHit, ExploreEvent.TrialOutputSaved, ExploreEvent.PaidOutputSaved), detail);
    }

    public void NoteAnalysisRun(string mode) =>
        Note(ByStage(ExploreEvent.AnalysisRun, ExploreEvent.TrialAnalysisRun, ExploreEvent.PaidAnalysisRun), mode);

    public void NoteImportFileChosen(string? extension) => Note(ExploreEvent.GuideFileChosen, extension);

    public void NoteImportPickerCancelled() => Note(ExploreEvent.GuidePickerCancelled, null);

    public void NoteImportFileUnreadable(string? extension) => Note(ExploreEvent.GuideFileUnreadable, extension);

    /// <summary>An import given up: where (picker, wizard) and why (cancel, error).</summary>
    public void NoteImportAbandoned(string where, string why) => Note(ExploreEvent.GuideImportFailed, where + ":" + why);

    /// <summary>
    /// A gesture anywhere in the app: at most one ping per kind every
    /// <see cref="InteractionPing.ThrottleSeconds"/>, naming the target only when it is a plain
    /// command id (<see cref="InteractionTally.IsVocabulary"/>).
    /// </summary>
    public void NoteInteraction(InteractionKind kind, string? target)
    {
        var now = DateTime.UtcNow;
        if (_lastInteractionPing.TryGetValue(kind, out var last)
            && (now - last).TotalSeconds < InteractionPing.ThrottleSeconds) return;
        _lastInteractionPing[kind] = now;
        var detail = kind + (target is not null && InteractionTally.IsVocabulary(target) ? ":" + target : "");
        Note(Gate.Kind is LicenseGate.GateKind.NeedsActivation
            ? ExploreEvent.ChoiceInteraction
            : ByStage(ExploreEvent.ExploreInteraction, ExploreEvent.TrialInteraction, ExploreEvent.PaidInteraction), detail);
    }

    /// <summary>Sends what is buffered (at exit).</summary>
    public Task FlushExploreTelemetry()
    {
        _stop.Cancel();
        _explore?.Stop();
        return _explore?.FlushAsync() ?? Task.CompletedTask;
    }

    /// <summary>The one-time report of a new install, then remembered so it is not sent again.</summary>
    private async Task ReportFirstLaunchAsync(CancellationToken cancel)
    {
        if (_flags.FirstLaunchReported || _api is null) return;
        try
        {
            if (!(await _api.FirstLaunch(_fingerprint, Loc.Locale, cancel)).Ok) return;
            _flags.FirstLaunchReported = true;
            _flags.Save();
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception) { }
    }
}
