using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using StratumWin.Model;

namespace StratumWin.Licensing;

// Starting a trial (online, or provisionally offline), entering a key, the EULA, and the choice
// between a trial and Explore that the gate window offers.
public sealed partial class LicenseManager
{
    private bool _trialUsedHere;
    private bool _trialStillRunning;
    private bool _trialFormPresented;
    private bool _trialFormEmailTyped;
    private bool _trialAbandonNoted;
    private bool _invitedFromExplore;   // the trial form was presented from Explore (the trial invitation)

    /// <summary>A trial has been refused for this machine, so the gate offers the recovery instead of the form.</summary>
    public bool TrialUsedHere => _trialUsedHere;

    /// <summary>The refused trial is this machine's own, still running (its key is what is missing).</summary>
    public bool TrialStillRunning => _trialStillRunning;

    /// <summary>The provisional trial is what stands (no key yet).</summary>
    private bool ProvisionalActive => _key is null && _provisional is not null && Gate.Kind == LicenseGate.GateKind.Licensed;

    /// <summary>
    /// Starts the trial: online, the server's trial key is kept only once its signed entitlement
    /// verifies; with no server, a provisional trial starts locally (24 hours, counted by use as
    /// well as by the clock). A refusal marks the trial used here. Returns null on success, else
    /// the message to show.
    /// </summary>
    public async Task<string?> StartTrialAsync(string email, CancellationToken cancel = default)
    {
        var given = TrialStart.OptionalEmail(email);
        if (!TrialStart.EmailIsAcceptable(given)) return Loc.T("Please enter a valid email address.");
        bool fromExplore = _invitedFromExplore;
        try
        {
            var outcome = await StartTrialOnlineAsync(given, fromExplore, cancel);
            if (outcome is not null) return outcome;
            Note(ExploreEvent.StartTrialStarted, TrialStart.StartedDetail(given is not null, provisional: false));
            RequestStartTour();
            return null;
        }
        catch (LicensingException refusal) when (refusal.Code is LicensingErrorCode.TrialAlreadyUsed or LicensingErrorCode.TrialExpired)
        {
            _trialUsedHere = true;
            _trialStillRunning = refusal.Code == LicensingErrorCode.TrialAlreadyUsed
                                 && _cache.LastKnownEdition == LicenseEdition.Trial
                                 && _cache.LastKnownExpiresAt is { } end && end > DateTime.UtcNow;
            Raise();
            return Loc.T(LicensingEnumMaps.UserMessageKey(refusal.Code.Value));
        }
        catch (LicensingException refusal) when (refusal.Code is { } code)
        {
            return Loc.T(LicensingEnumMaps.UserMessageKey(code));
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            return Loc.T("Starting the trial was cancelled.");
        }
        catch (Exception)
        {
            return StartProvisional(given);
        }
    }

    /// <summary>
    /// The server's trial: its key, the EULA accepted with it, and a validation whose entitlement
    /// must verify before the key is stored. Null on success, else the message.
    /// </summary>
    private async Task<string?> StartTrialOnlineAsync(string? email, bool fromExplore, CancellationToken cancel)
    {
        if (_api is null) throw new InvalidOperationException("no licensing server");
        var response = await _api.TrialStart(email ?? "", _fingerprint, Loc.Locale, fromExplore,
            _provisional?.StartedAt, cancel);
        if (!response.TrialAllowed || string.IsNullOrEmpty(response.LicenseKey))
            throw LicensingException.Backend(LicensingErrorCode.TrialAlreadyUsed, "trial not allowed");
        if (BundledEula(response.CurrentEulaVersion, response.CurrentEulaSha256s,
            response.Edition ?? LicenseEdition.Trial) is { } eula)
            await _api.EulaAccept(response.LicenseKey, _fingerprint, eula.Version, eula.Sha256, eula.Locale,
                false, Loc.Locale, MarketingConsent.Region, MarketingConsent.DefaultOptInForCurrentRegion, cancel);
        return await KeepVerifiedKeyAsync(response.LicenseKey, cancel);
    }

    /// <summary>
    /// Validates <paramref name="key"/> and stores it only when the answer's entitlement verifies for
    /// this machine. Null on success, else the message.
    /// </summary>
    private async Task<string?> KeepVerifiedKeyAsync(string key, CancellationToken cancel)
    {
        var response = await _api!.Validate(key, _fingerprint, cancel);
        Entitlement? verified = null;
        try { verified = response.Valid ? EntitlementVerifier.Verify(response.SignedEntitlement, _fingerprint) : null; }
        catch (Exception) { }
        if (verified is null)
            return response.Error is { } error
                ? Loc.T(LicensingEnumMaps.UserMessageKey(error.Code))
                : Loc.T("This license could not be confirmed for this computer.");
        if (!LicenseCredentialStore.Save(key))
            return Loc.T("The license was confirmed but could not be stored on this computer.");
        _keyLookup = LicenseCredentialStore.KeyLookup.Found(key);
        _flags.LicenseKeyEverStored = true;
        _flags.FirstRunChoice ??= FirstRunFlow.ChoiceToken(FirstRunFlow.Choice.OwnData);
        _flags.Save();
        await OnUi(() =>
        {
            _key = key;
            _trialUsedHere = false;
            TakeValidation(key, response, DateTime.UtcNow);
        });
        return null;
    }

    /// <summary>
    /// Starts the provisional trial when none was kept before; a kept one (running or lapsed)
    /// stands as it is. Null on success, else the message.
    /// </summary>
    private string? StartProvisional(string? email)
    {
        if (_provisionalKind == ProvisionalTrialStore.LookupKind.Unreadable)
            return Loc.T("The trial could not be started. Please try again.");
        if (_provisional is null)
        {
            var record = new ProvisionalTrialStore.Record(DateTime.UtcNow, email, UsedSeconds: 0);
            bool saved;
            try { saved = ProvisionalTrialStore.Save(record); }
            catch (Exception) { saved = false; }
            if (!saved) return Loc.T("The trial could not be started on this computer.");
            _provisional = record;
            _provisionalKind = ProvisionalTrialStore.LookupKind.Found;
            FirstRunChoice ??= FirstRunFlow.ChoiceToken(FirstRunFlow.Choice.OwnData);
            Note(ExploreEvent.StartTrialStarted, TrialStart.StartedDetail(email is not null, provisional: true));
            RequestStartTour();
        }
        Refresh(DateTime.UtcNow);
        return Gate.Kind == LicenseGate.GateKind.Licensed ? null : Loc.T("Your trial has ended.");
    }

    /// <summary>
    /// Adds the session's use to the provisional trial and keeps the record; on lapse the record
    /// notes it and the app falls back to Explore.
    /// </summary>
    private void CountProvisional(TimeSpan elapsed, DateTime now)
    {
        if (_provisional is not { } record) return;
        var updated = record with { UsedSeconds = (record.UsedSeconds ?? 0) + elapsed.TotalSeconds };
        var state = TrialStart.ProvisionalAt(updated.StartedAt, now, TimeSpan.FromSeconds(updated.UsedSeconds ?? 0));
        if (state.Kind == TrialStart.ProvisionalKind.Lapsed && updated.LapseNoted != true)
        {
            updated = updated with { LapseNoted = true };
            Note(ExploreEvent.TrialProvisionalExpired, null);
        }
        _provisional = updated;
        try { ProvisionalTrialStore.Save(updated); }
        catch (Exception) { }
        var standing = StandingNow(now);
        if (!standing.Gate.Equals(Gate)) Apply(standing);
    }

    /// <summary>Offers the running provisional trial to the server, which turns it into the real one.</summary>
    private async Task SyncProvisionalAsync(CancellationToken cancel)
    {
        try
        {
            Note(ExploreEvent.TrialOfflineRetry, null);
            await StartTrialOnlineAsync(_provisional?.Email, fromExplore: false, cancel);
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Activates <paramref name="key"/> on this machine and keeps it once its signed entitlement
    /// verifies. Returns null on success, else the message to show.
    /// </summary>
    public async Task<string?> ActivateKeyAsync(string key, CancellationToken cancel = default)
    {
        key = (key ?? "").Trim();
        if (key.Length == 0) return Loc.T("Enter your license key.");
        if (_api is null) return Loc.T("The licensing server cannot be reached from this copy of Stratum.");
        try
        {
            await _api.Activate(key, _fingerprint, LicensingConfig.MachineLabel, cancel);
            return await KeepVerifiedKeyAsync(key, cancel);
        }
        catch (LicensingException refusal) when (refusal.Code is { } code)
        {
            return Loc.T(LicensingEnumMaps.UserMessageKey(code));
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            return Loc.T("Activation was cancelled.");
        }
        catch (Exception)
        {
            return Loc.T("The licensing server could not be reached. Check your connection and try again.");
        }
    }

    /// <summary>
    /// The bundled EULA for the UI language: of the version the server requires, verified in BestBundled's
    /// locale order against the hash the server's per-edition map gives <paramref name="edition"/>, when it
    /// named hashes (an edition it does not name verifies none); else of this build's version. Null when none ships.
    /// </summary>
    private static EulaDocument? BundledEula(string? version, Dictionary<string, string>? hashes, LicenseEdition edition)
    {
        var byLocale = new Dictionary<string, string>();
        if (hashes is { Count: > 0 })
            byLocale[EulaDocument.LocaleResolver()] = byLocale[ie.bmd.bp()] =
                hashes.GetValueOrDefault(LicensingEnumMaps.Edition[edition], "");
        return EulaDocument.BestBundled(version ?? LicensingConfig.BundledEulaVersion, byLocale);
    }

    /// <summary>The EULA awaiting acceptance, with the key it binds; null when none is pending or none ships.</summary>
    public PendingEula? PendingEula =>
        Gate.Kind == LicenseGate.GateKind.NeedsEula && _key is { } key
        && BundledEula(_lastValidation?.Eula?.Version, _lastValidation?.Eula?.CurrentEulaSha256s,
            _entitlement?.Edition ?? _cache.LastKnownEdition ?? LicenseEdition.Unknown) is { } document
            ? new PendingEula(document, key)
            : null;

    /// <summary>
    /// Accepts the pending EULA with the marketing choice, then revalidates. True when the gate has
    /// moved past the EULA.
    /// </summary>
    public async Task<bool> AgreeToCurrentEulaAsync(bool marketingConsent)
    {
        if (PendingEula is not { } pending || _api is null) return false;
        try
        {
            var document = pending.Document;
            var ack = await _api.EulaAccept(pending.LicenseKey, _fingerprint, document.Version, document.Sha256,
                document.Locale, marketingConsent, Loc.Locale, MarketingConsent.Region,
                MarketingConsent.DefaultOptInForCurrentRegion);
            if (!ack.Ok) return false;
            _cache.LastMarketingConsent = marketingConsent;
            await ValidateAsync();
        }
        catch (LicensingException refusal) when (refusal.Code is { } code)
        {
            await OnUi(() => Refused(code, DateTime.UtcNow));
        }
        catch (Exception)
        {
            return false;
        }
        return Gate.Kind != LicenseGate.GateKind.NeedsEula;
    }

    /// <summary>From the trial's end (or the recovery panel): carry on in Explore with the sample.</summary>
    public void ExploreAfterEndedTrial()
    {
        Note(ExploreEvent.ChoiceMade, "explore");
        FirstRunChoice ??= FirstRunFlow.ChoiceToken(FirstRunFlow.Choice.SampleData);
        Apply(new Standing(LicenseGate.Exploring(), TrialEnded: _trialEnded || _trialUsedHere || _provisional is not null,
            SubscriptionEnded: _subscriptionEnded));
    }

    /// <summary>From the choice screen: explore the sample instead of starting a trial.</summary>
    public void ChooseExplore()
    {
        if (Gate.Kind != LicenseGate.GateKind.NeedsActivation) return;
        Note(ExploreEvent.ChoiceMade, "explore");
        FirstRunChoice ??= FirstRunFlow.ChoiceToken(FirstRunFlow.Choice.SampleData);
        Apply(new Standing(LicenseGate.Exploring(), _trialEnded, _subscriptionEnded));
    }

    /// <summary>From Explore: present the choice of a trial again (the gate then shows over the session).</summary>
    public void PresentTrialInvitation()
    {
        if (Gate.Kind != LicenseGate.GateKind.Exploring) return;
        Note(ExploreEvent.TrialPrompted, null);
        _invitedFromExplore = true;
        Apply(new Standing(LicenseGate.NeedsActivation(), _trialEnded, _subscriptionEnded));
    }

    /// <summary>Whether the trial form is on screen; a newly shown form is noted.</summary>
    public void NoteChoiceTrialFormPresented(bool presented)
    {
        if (presented && !_trialFormPresented)
        {
            _trialAbandonNoted = false;
            Note(ExploreEvent.StartShown, null);
        }
        _trialFormPresented = presented;
    }

    /// <summary>The trial form's state as the user left it: whether an email was typed, whether the terms were agreed.</summary>
    public void NoteChoiceTrialFormState(bool emailTyped, bool agreed)
    {
        _trialFormEmailTyped = emailTyped;
        if (agreed) Note(ExploreEvent.StartAgreeChecked, null);
    }

    /// <summary>A form left with an email typed and no trial started counts, once, as abandoned.</summary>
    public void NoteChoiceTrialAbandonedIfNeeded()
    {
        if (!_trialFormEmailTyped || _trialAbandonNoted || Gate.Kind == LicenseGate.GateKind.Licensed) return;
        _trialAbandonNoted = true;
        Note(ExploreEvent.ChoiceTrialAbandoned, null);
    }

    public void NoteStartKeyEntry() => Note(ExploreEvent.StartKeyEntry, null);

    public void NoteStartBuy() => Note(ExploreEvent.StartBuy, null);
}
