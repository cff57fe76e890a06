/*
 * Maps analytics event enum values to the dotted wire names that are sent as strings, and decides
 * which events are periodic (heartbeats and interaction events). The periodic check works two
 * ways: IsPeriodic tests an enum value, and IsPeriodicWire tests a wire string. IsPeriodicWire
 * looks the string up in a set built once, when the type is initialized, by passing every enum
 * value through IsPeriodic and then through Wire. Both checks therefore rely on the mapping here.
 */
namespace StratumWin.Licensing;

using System.Collections.Generic;

internal static class ExploreEventNames
{
    /// <summary>
    /// Each name is "area.action". The area groups members: explore, onboarding, choice, trial,
    /// paid, guide, checkout, app and start. A few strings differ from the member name: ExploreQuit
    /// gives "explore.quit", UncleanExit gives "app.unclean_exit" and AppGeometry gives
    /// "app.geometry". Any value not listed, such as an integer cast to the enum, gives
    /// "explore.unknown".
    /// </summary>
    public static string Wire(ExploreEvent e) => e switch
    {
        ExploreEvent.Started => "explore.started",
        ExploreEvent.AnalysisRun => "explore.analysis_run",
        ExploreEvent.LockedHit => "explore.locked_hit",
        ExploreEvent.TrialPrompted => "explore.trial_prompted",
        ExploreEvent.TrialDismissed => "explore.trial_dismissed",
        ExploreEvent.TrialStarted => "explore.trial_started",
        ExploreEvent.Heartbeat => "explore.heartbeat",
        ExploreEvent.ExploreQuit => "explore.quit",
        ExploreEvent.OnboardingShown => "onboarding.shown",
        ExploreEvent.OnboardingStepViewed => "onboarding.step_viewed",
        ExploreEvent.OnboardingStarterClicked => "onboarding.starter_clicked",
        ExploreEvent.OnboardingFirstAnalysis => "onboarding.first_analysis",
        ExploreEvent.OnboardingAutoResult => "onboarding.auto_result",
        ExploreEvent.OnboardingDismissed => "onboarding.dismissed",
        ExploreEvent.OnboardingCompleted => "onboarding.completed",
        ExploreEvent.OnboardingSpotlightViewed => "onboarding.spotlight_viewed",
        ExploreEvent.OnboardingTryIt => "onboarding.try_it",
        ExploreEvent.ChoiceInteraction => "choice.interaction",
        ExploreEvent.ChoiceShown => "choice.shown",
        ExploreEvent.ChoiceTrialClicked => "choice.trial_clicked",
        ExploreEvent.ChoiceTrialAbandoned => "choice.trial_abandoned",
        ExploreEvent.ChoiceQuit => "choice.quit",
        ExploreEvent.ChoiceEulaOpened => "choice.eula_opened",
        ExploreEvent.ChoiceConsentToggled => "choice.consent_toggled",
        ExploreEvent.TrialSessionStarted => "trial.session_started",
        ExploreEvent.TrialAnalysisRun => "trial.analysis_run",
        ExploreEvent.TrialDataImported => "trial.data_imported",
        ExploreEvent.TrialOutputSaved => "trial.output_saved",
        ExploreEvent.TrialHeartbeat => "trial.heartbeat",
        ExploreEvent.PaidSessionStarted => "paid.session_started",
        ExploreEvent.PaidAnalysisRun => "paid.analysis_run",
        ExploreEvent.PaidDataImported => "paid.data_imported",
        ExploreEvent.PaidOutputSaved => "paid.output_saved",
        ExploreEvent.PaidHeartbeat => "paid.heartbeat",
        ExploreEvent.ExploreInteraction => "explore.interaction",
        ExploreEvent.TrialInteraction => "trial.interaction",
        ExploreEvent.PaidInteraction => "paid.interaction",
        ExploreEvent.ChoiceMade => "choice.made",
        ExploreEvent.GuidePickerOpened => "guide.picker_opened",
        ExploreEvent.GuideFileChosen => "guide.file_chosen",
        ExploreEvent.GuideImportFailed => "guide.import_failed",
        ExploreEvent.GuidePickerCancelled => "guide.picker_cancelled",
        ExploreEvent.GuideFileUnreadable => "guide.file_unreadable",
        ExploreEvent.CheckoutOpened => "checkout.opened",
        ExploreEvent.CheckoutResolved => "checkout.resolved",
        ExploreEvent.AppGeometry => "app.geometry",
        ExploreEvent.UncleanExit => "app.unclean_exit",
        ExploreEvent.StartShown => "start.shown",
        ExploreEvent.StartAgreeChecked => "start.agree_checked",
        ExploreEvent.StartDisabledClick => "start.disabled_click",
        ExploreEvent.StartTrialStarted => "start.trial_started",
        ExploreEvent.StartQuit => "start.quit",
        ExploreEvent.StartKeyEntry => "start.key_entry",
        ExploreEvent.StartBuy => "start.buy",
        ExploreEvent.TrialProvisionalExpired => "trial.provisional_expired",
        ExploreEvent.TrialOfflineRetry => "trial.offline_retry",
        _ => "explore.unknown"
    };

    /// <summary>
    /// Seven members count as periodic: the plain, trial and paid heartbeats, and the choice,
    /// explore, trial and paid interactions. A member added here also has its wire name added to
    /// PeriodicWire.
    /// </summary>
    public static bool IsPeriodic(ExploreEvent e) => e is ExploreEvent.Heartbeat
        or ExploreEvent.ChoiceInteraction
        or ExploreEvent.TrialHeartbeat
        or ExploreEvent.PaidHeartbeat
        or ExploreEvent.ExploreInteraction
        or ExploreEvent.TrialInteraction
        or ExploreEvent.PaidInteraction;

    // Wire-side check, derived from the enum so new periodic events join automatically.
    public static bool IsPeriodicWire(string wire) => PeriodicWire.Contains(wire);

    /// <summary>
    /// Lookups use the default ordinal, case-sensitive comparison, so "paid.heartbeat" matches but
    /// "Paid.Heartbeat" and "paid.analysis_run" don't.
    /// </summary>
    private static readonly HashSet<string> PeriodicWire =
        new(
            System.Enum.GetValues<ExploreEvent>()
                .Where(IsPeriodic)
                .Select(Wire));
}
