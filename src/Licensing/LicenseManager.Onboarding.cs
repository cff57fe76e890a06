using StratumWin.Model;

namespace StratumWin.Licensing;

// The onboarding flags, kept in the install's flags file (InstallFlags).
public sealed partial class LicenseManager
{
    private bool _pendingStartTour;

    public bool ImportGuideDismissed
    {
        get => _flags.ImportGuideDismissed;
        set { _flags.ImportGuideDismissed = value; _flags.Save(); }
    }

    public bool PaidTourOffered
    {
        get => _flags.PaidTourOffered;
        set { _flags.PaidTourOffered = value; _flags.Save(); }
    }

    /// <summary>The first-run choice's token (see <see cref="FirstRunFlow.ChoiceToken"/>), or null when none was made.</summary>
    public string? FirstRunChoice
    {
        get => _flags.FirstRunChoice;
        set { _flags.FirstRunChoice = value; _flags.Save(); }
    }

    public bool OnboardingCompleted => _flags.OnboardingCompleted;

    public bool OnboardingDismissed => _flags.OnboardingDismissed;

    /// <summary>Onboarding opens on its own until it has been completed or dismissed.</summary>
    public bool ShouldAutoPresentOnboarding => !_flags.OnboardingCompleted && !_flags.OnboardingDismissed;

    /// <summary>A trial started from the gate asks for the tour, which the next welcome takes.</summary>
    public bool PendingStartTour => _pendingStartTour;

    /// <summary>True once per request: the caller starts the tour.</summary>
    public bool ConsumePendingStartTour()
    {
        bool pending = _pendingStartTour;
        _pendingStartTour = false;
        return pending;
    }

    private void RequestStartTour()
    {
        if (ShouldAutoPresentOnboarding) _pendingStartTour = true;
    }

    /// <summary>The one moment a trial without an email may be asked for one: after the first save, once.</summary>
    public bool OffersEmailAfterFirstSave => TrialNeedsEmail && !_flags.FirstSaveEmailAsked;

    /// <summary>The after-save ask has been shown; it is not offered again on this install.</summary>
    public void NoteFirstSaveEmailAsked()
    {
        _flags.FirstSaveEmailAsked = true;
        _flags.Save();
    }

    /// <summary>An onboarding step; completing or dismissing it is remembered for the install.</summary>
    public void NoteOnboarding(ExploreEvent e, string? detail)
    {
        Note(e, detail);
        if (e == ExploreEvent.OnboardingCompleted) _flags.OnboardingCompleted = true;
        else if (e == ExploreEvent.OnboardingDismissed) _flags.OnboardingDismissed = true;
        else return;
        _flags.Save();
    }
}
