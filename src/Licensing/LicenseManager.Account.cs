using System;
using System.Threading;
using System.Threading.Tasks;
using StratumWin.Model;

namespace StratumWin.Licensing;

// What the account panel, the banners and the purchase dialog read, and the account's actions:
// checkout, the subscription's portal and upgrade, deactivation.
public sealed partial class LicenseManager
{
    /// <summary>The edition in force: the entitlement's under a Licensed gate (Trial for a provisional trial), else none.</summary>
    public LicenseEdition Edition =>
        Gate.Kind != LicenseGate.GateKind.Licensed ? LicenseEdition.Unknown
        : _key is null && _provisional is not null ? LicenseEdition.Trial
        : _entitlement?.Edition ?? LicenseEdition.Unknown;

    /// <summary>The licence's type: the entitlement's, a provisional trial's, else the cached one.</summary>
    public LicenseType LicenseType =>
        ProvisionalActive ? LicenseType.Trial
        : LicensingEnumMaps.LicenseTypeFromWire(_entitlement?.LicenseType ?? _cache.LastKnownLicenseType);

    public string AccountEdition => Loc.T(LicensingEnumMaps.EditionDisplayKey(Edition));

    /// <summary>The type row: none after the subscription ended.</summary>
    public LicenseType AccountLicenseType => _subscriptionEnded ? LicenseType.Unknown : LicenseType;

    /// <summary>The status row's text key.</summary>
    public string AccountStatusKey => Gate.Kind switch
    {
        LicenseGate.GateKind.Licensed => _serverUnreachable ? "Active (offline)" : "Active",
        LicenseGate.GateKind.Exploring => _subscriptionEnded ? "Subscription ended"
            : _trialEnded ? "Trial ended" : "Exploring",
        LicenseGate.GateKind.Blocked => Gate.Block?.Kind == LicenseBlock.BlockKind.Offline ? "Offline" : "Not valid",
        LicenseGate.GateKind.NeedsEula => "Waiting for the license agreement",
        LicenseGate.GateKind.NeedsActivation => "Not activated",
        _ => "Checking…",
    };

    /// <summary>The subscription as last validated, else as cached.</summary>
    public SubscriptionInfo? Subscription =>
        _lastValidation?.Subscription
        ?? LicensingRules.CachedSubscription(_cache.LastKnownSubscriptionPeriodEnd, _cache.LastKnownSubscriptionRenews);

    /// <summary>When the licence ends: the entitlement's expiry, or the provisional trial's end.</summary>
    public DateTime? ExpiresAt =>
        ProvisionalActive && _provisional is { } p
            ? DateTime.UtcNow + TrialStart.ProvisionalAt(p.StartedAt, DateTime.UtcNow, TimeSpan.FromSeconds(p.UsedSeconds ?? 0)).Remaining
            : _entitlement?.ExpiresAt;

    /// <summary>Whole days the running trial has left (a part day counts), or null outside a trial.</summary>
    public int? TrialDaysLeft(DateTime now) =>
        Edition == LicenseEdition.Trial && ExpiresAt is { } end
            ? Math.Max(0, (int)Math.Ceiling((end - now).TotalDays))
            : null;

    public DateTime? UpdatesUntil => _entitlement?.UpdatesUntil;

    public int? MachineCount => _lastValidation?.MachineCount;

    public int? MachineLimit => _lastValidation?.MachineLimit;

    public string? StoredLicenseKey => _key;

    /// <summary>The address the licence is held under, or the one the trial was started with.</summary>
    public string AccountEmail => _entitlement?.Email ?? _provisional?.Email ?? "";

    /// <summary>Where to write for help: the server's address, else the built-in one.</summary>
    public string SupportEmail => _lastValidation?.SupportEmail ?? LicensingConfig.FallbackSupportEmail;

    /// <summary>A running trial that was started without an email.</summary>
    public bool TrialNeedsEmail => Edition == LicenseEdition.Trial && AccountEmail.Length == 0;

    /// <summary>The trial ended and the app carries on in Explore.</summary>
    public bool TrialEnded => _trialEnded;

    /// <summary>The subscription ended and the app carries on in Explore.</summary>
    public bool SubscriptionEnded => _subscriptionEnded;

    /// <summary>The last attempt to reach the licensing server got no answer.</summary>
    public bool LicenseServerUnreachable => _serverUnreachable;

    /// <summary>The purchases that raise the licence in force.</summary>
    public CheckoutIntent[] UpgradeIntents => LicensingRules.UpgradeIntents(
        Edition, provisional: ProvisionalActive, awaitingValidation: Gate.Kind == LicenseGate.GateKind.Checking,
        subscription: LicenseType == LicenseType.Subscription && !_subscriptionEnded);

    public bool CanUpgradeSubscription => LicensingRules.CanUpgradeSubscription(
        LicenseType, Edition, _entitlement?.LicenseStatus ?? LicenseStatus.Unknown, _serverUnreachable,
        Subscription?.Renews);

    /// <summary>The outcome of a checkout: the licence is in force, paid but not active yet, or failed.</summary>
    public enum CheckoutOutcome { Licensed, PaidPending, Failed, Cancelled }

    /// <summary>
    /// Runs a purchase: the checkout page opens in the browser, the session is polled until it is
    /// paid, and the licence it issued is activated (and kept only once its entitlement verifies).
    /// A refusal at any step leaves the licence as it was.
    /// </summary>
    public async Task<(CheckoutOutcome Outcome, string? Message)> CheckoutAsync(CheckoutIntent intent, string? email,
        CancellationToken cancel = default)
    {
        if (_api is null) return (CheckoutOutcome.Failed, Loc.T("The licensing server cannot be reached from this copy of Stratum."));
        try
        {
            var session = await _api.Checkout(intent, intent.ActsOnExistingLicense() ? _key : null,
                string.IsNullOrWhiteSpace(email) ? null : email.Trim(), _fingerprint, cancel);
            if (!session.Ok || session.CheckoutUrl is null || session.CheckoutSessionId is null)
                return (CheckoutOutcome.Failed, Loc.T(LicensingEnumMaps.UserMessageKey(
                    session.Error?.Code ?? LicensingErrorCode.CheckoutUnavailable)));
            Note(ExploreEvent.CheckoutOpened, intent.Raw());
            LicensingBrowser.Open(session.CheckoutUrl);
            while (true)
            {
                await Task.Delay(CheckoutPollInterval, cancel);
                var status = await _api.CheckoutSessionStatus(session.CheckoutSessionId);
                if (status.Status == "expired") return (CheckoutOutcome.Failed, Loc.T("The checkout session expired."));
                if (status.Status != "complete" || status.Paid != true) continue;
                Note(ExploreEvent.CheckoutResolved, intent.Raw());
                var claim = await _api.CheckoutClaim(session.CheckoutSessionId, _key, session.ClaimToken, cancel);
                if (string.IsNullOrEmpty(claim.LicenseKey)) return (CheckoutOutcome.PaidPending, null);
                var failure = await ActivateKeyAsync(claim.LicenseKey, cancel);
                return failure is null ? (CheckoutOutcome.Licensed, null) : (CheckoutOutcome.PaidPending, failure);
            }
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            return (CheckoutOutcome.Cancelled, null);
        }
        catch (LicensingException refusal) when (refusal.Code is { } code)
        {
            return (CheckoutOutcome.Failed, Loc.T(LicensingEnumMaps.UserMessageKey(code)));
        }
        catch (Exception)
        {
            return (CheckoutOutcome.Failed, Loc.T("The licensing server could not be reached. Check your connection and try again."));
        }
    }

    private static readonly TimeSpan CheckoutPollInterval = TimeSpan.FromSeconds(3);

    /// <summary>Opens the subscription's portal (renew, change card, cancel).</summary>
    public async Task RenewSubscriptionAsync()
    {
        if (_api is null || _key is null) return;
        try
        {
            var portal = await _api.SubscriptionPortal(_key, _fingerprint);
            if (portal.Ok && portal.PortalUrl is { } url) LicensingBrowser.Open(url);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Moves a Standard subscription to Pro: a new key is activated (and kept once it verifies), a
    /// confirmation page opens in the browser and is waited on, or the portal opens to recover.
    /// </summary>
    public async Task UpgradeSubscriptionAsync()
    {
        if (_api is null || _key is null) return;
        try
        {
            var upgrade = await _api.SubscriptionUpgrade(_key, _fingerprint);
            if (upgrade.PortalUrl is { } url) LicensingBrowser.Open(url);
            if (upgrade.LicenseKey is { Length: > 0 } newKey && newKey != _key)
            {
                await ActivateKeyAsync(newKey);
                return;
            }
            if (upgrade.UpgradeToken is { } token
                && await LicensingRules.WaitForSubscriptionUpgrade(
                    c => _api.SubscriptionUpgradeStatus(token, c), TimeSpan.FromSeconds(3), 60) == "covered")
                await ValidateAsync();
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Frees this machine's activation, then forgets the key and the cache. A refused or failed
    /// deactivation throws, with the message to show, and keeps both.
    /// </summary>
    public async Task DeactivateAsync()
    {
        if (_key is not { } key) return;
        if (_api is null) throw new InvalidOperationException(Loc.T("The licensing server cannot be reached from this copy of Stratum."));
        string? failure;
        try
        {
            var ack = await _api.Deactivate(key, _fingerprint);
            failure = ack.Ok ? null : Loc.T(LicensingEnumMaps.UserMessageKey(ack.Error?.Code ?? LicensingErrorCode.Unrecognized));
        }
        catch (LicensingException refusal) when (refusal.Code is { } code)
        {
            failure = Loc.T(LicensingEnumMaps.UserMessageKey(code));
        }
        catch (Exception)
        {
            failure = Loc.T("The licensing server could not be reached. Check your connection and try again.");
        }
        if (failure is not null) throw new InvalidOperationException(failure);
        LicenseCredentialStore.Delete();
        LicenseCache.Clear();
        await OnUi(() =>
        {
            _key = null;
            _keyLookup = LicenseCredentialStore.KeyLookup.Absent();
            _entitlement = null;
            _cache = new LicenseCache();
            _lastValidation = null;
            Refresh(DateTime.UtcNow);
        });
    }

    /// <summary>Opens the download page, where the newest Windows build is.</summary>
    public Task OpenLatestWindowsUpdateAsync()
    {
        LicensingBrowser.Open(LicensingConfig.DownloadUrl);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Gives the running trial an email: sent to the server with the licence key, or kept with a
    /// provisional trial until it syncs. Null on success, else the message.
    /// </summary>
    public async Task<string?> SendTrialEmailAsync(string email)
    {
        var given = TrialStart.OptionalEmail(email);
        if (!TrialStart.EmailIsGivenAndAcceptable(given)) return Loc.T("Please enter a valid email address.");
        if (_key is null && _provisional is { } record)
        {
            var updated = record with { Email = given };
            try
            {
                if (!ProvisionalTrialStore.Save(updated)) return Loc.T("The email could not be kept.");
            }
            catch (Exception)
            {
                return Loc.T("The email could not be kept.");
            }
            _provisional = updated;
            Raise();
            return null;
        }
        if (_api is null || _key is null) return Loc.T("The licensing server cannot be reached from this copy of Stratum.");
        try
        {
            var ack = await _api.MarketingConsent(_key, _fingerprint, given!, _cache.LastMarketingConsent ?? false,
                Loc.Locale, MarketingConsent.Region, "trial_email");
            if (!ack.Ok) return Loc.T(LicensingEnumMaps.UserMessageKey(ack.Error?.Code ?? LicensingErrorCode.Unrecognized));
            await ValidateAsync();
            return null;
        }
        catch (LicensingException refusal) when (refusal.Code is { } code)
        {
            return Loc.T(LicensingEnumMaps.UserMessageKey(code));
        }
        catch (Exception)
        {
            return Loc.T("The licensing server could not be reached. Check your connection and try again.");
        }
    }
}
