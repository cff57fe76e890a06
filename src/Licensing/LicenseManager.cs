using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StratumWin.Model;
using StratumWin.Storage;

namespace StratumWin.Licensing;

/// <summary>
/// The licence as the app sees it: one instance per app (<see cref="Shared"/>). The gate is set at
/// construction from what is stored (the key, the cache within its offline grace, the provisional
/// trial) and then kept current by validation in the background. A paid licence stands only on an
/// entitlement whose Ed25519 signature verifies for this machine. <see cref="StateChanged"/> is
/// raised on the UI thread.
/// </summary>
public sealed partial class LicenseManager
{
    /// <summary>The app's licence, set by the constructor; null before one exists.</summary>
    public static LicenseManager? Shared { get; private set; }

    /// <summary>What the user is about to do that needs a licence.</summary>
    public enum UnlockReason { ImportOwnData, Save, Export, Print, Copy }

    /// <summary>Where the user asked for it, for the telemetry of a refusal.</summary>
    public enum UnlockOrigin { ExternalFile, FileMenu, ImportGuide, Welcome, Window, Button, Menu }

    /// <summary>The size of a table that was imported or put out.</summary>
    public readonly record struct DataShape(long Rows, int Columns);

    /// <summary>What the stored state stands for: the gate, and why the app fell back to Explore.</summary>
    internal readonly record struct Standing(LicenseGate Gate, bool TrialEnded = false, bool SubscriptionEnded = false);

    private readonly LicensingApiClient? _api;
    private readonly UiAffinity _ui;
    private readonly UsageExplore? _explore;
    private readonly string _fingerprint = "";
    private readonly CancellationTokenSource _stop = new();

    private InstallFlags _flags = new();
    private LicenseCredentialStore.KeyLookup _keyLookup;
    private string? _key;
    private LicenseCache _cache = new();
    private Entitlement? _entitlement;
    private ValidateResponse? _lastValidation;
    private ProvisionalTrialStore.LookupKind _provisionalKind = ProvisionalTrialStore.LookupKind.Absent;
    private ProvisionalTrialStore.Record? _provisional;
    private bool _serverUnreachable;
    private CodeSignatureResult? _tampered;
    private bool _trialEnded;
    private bool _subscriptionEnded;

    /// <summary>The gate the shell renders by; never null.</summary>
    public LicenseGate Gate { get; private set; } = LicenseGate.Checking();

    /// <summary>Raised on the UI thread whenever the gate or the licence's details change.</summary>
    public event Action? StateChanged;

    /// <summary>
    /// The app's licence against the code's own API. Never throws: a store that cannot be read
    /// blocks with <see cref="LicenseBlock.BlockKind.CredentialUnreadable"/>; an API that cannot be
    /// addressed leaves validation off, so nothing needing the server opens.
    /// </summary>
    public LicenseManager() : this(DefaultClient(), background: true) { }

    /// <summary>
    /// The licence against <paramref name="api"/> (null: no server). Tests pass a client on their own
    /// base URL and no background work.
    /// </summary>
    internal LicenseManager(LicensingApiClient? api, bool background)
    {
        Shared = this;
        _api = api;
        _ui = new UiAffinity(SynchronizationContext.Current);
        try
        {
            _fingerprint = ComputeFingerprint();
            _flags = AtomicFile.ReadJson<InstallFlags>(InstallFlags.FilePath).Value ?? new InstallFlags();
            var signature = CodeSignatureGuard.Verify();
            if (signature.Kind == CodeSignatureResult.ResultKind.Tampered) _tampered = signature;
            LoadStored();
            Apply(StandingNow(DateTime.UtcNow), raise: false);
        }
        catch (Exception)
        {
            Gate = Unreadable();
        }
        _explore = Telemetry(api, _fingerprint);
        if (background) _ = Task.Run(() => RunBackgroundAsync(_stop.Token));
    }

    /// <summary>The usage telemetry over the API, or none when it cannot be set up; it never holds the licence up.</summary>
    private static UsageExplore? Telemetry(LicensingApiClient? api, string fingerprint)
    {
        if (api is null) return null;
        try
        {
            var explore = new UsageExplore(api);
            explore.SetInstallationId(fingerprint);
            explore.Enabled.Set(true);
            return explore;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static LicensingApiClient? DefaultClient()
    {
        try { return new LicensingApiClient(); }
        catch (Exception) { return null; }
    }

    private static LicenseGate Unreadable() => LicenseGate.Blocked(new LicenseBlock(
        LicenseBlock.BlockKind.CredentialUnreadable, Loc.T("The stored license could not be read.")));

    /// <summary>
    /// This machine as the licence binds it: SHA-256 (hex) of the fingerprint version and Windows'
    /// machine GUID, or of the machine name where the GUID cannot be read.
    /// </summary>
    internal static string ComputeFingerprint()
    {
        string? id = null;
        if (OperatingSystem.IsWindows())
        {
            try
            {
                using var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                using var key = hive.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                id = key?.GetValue("MachineGuid") as string;
            }
            catch (Exception) { }
        }
        id ??= Environment.MachineName;
        return Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes(LicensingConfig.FingerprintVersion + "\n" + id))).ToLowerInvariant();
    }

    /// <summary>
    /// Reads the key, the cache (re-verifying its signed entitlement) and the provisional trial.
    /// A provisional record that cannot be read stands for no trial, but is never taken as absent:
    /// no provisional trial starts over it (<see cref="StartProvisional"/>).
    /// </summary>
    private void LoadStored()
    {
        _keyLookup = LicenseCredentialStore.Read();
        _key = _keyLookup.State == LicenseCredentialStore.KeyLookupState.Found ? _keyLookup.Key : null;
        _cache = LicenseCache.LoadWithState().Cache;
        _entitlement = _key is null ? null : VerifyCached(_cache, _fingerprint);
        try { (_provisionalKind, _provisional) = ProvisionalTrialStore.Lookup(); }
        catch (Exception) { (_provisionalKind, _provisional) = (ProvisionalTrialStore.LookupKind.Unreadable, null); }
    }

    /// <summary>The cache's signed entitlement, when it still verifies for this machine; else null.</summary>
    internal static Entitlement? VerifyCached(LicenseCache cache, string fingerprint)
    {
        if (cache.EntitlementCanonicalB64 is null || cache.EntitlementSignatureB64 is null || cache.EntitlementKeyId is null)
            return null;
        try
        {
            var canonical = Convert.FromBase64String(cache.EntitlementCanonicalB64);
            var entitlement = System.Text.Json.JsonSerializer.Deserialize<Entitlement>(canonical, LicensingJson.Options);
            return entitlement is null
                ? null
                : EntitlementVerifier.Verify(new SignedEntitlement(entitlement, canonical,
                    cache.EntitlementSignatureB64, cache.EntitlementKeyId), fingerprint);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>The standing of what is held now, with the code's grace and build date.</summary>
    private Standing StandingNow(DateTime now)
    {
        // An executable or bridge that fails its signature check blocks whatever licence is held.
        if (_tampered is { } damage)
            return new Standing(LicenseGate.Blocked(new LicenseBlock(LicenseBlock.BlockKind.DamagedInstall, damage.Reason)));
        TimeSpan grace;
        DateTime? built;
        try
        {
            grace = LicensingConfig.OfflineGracePeriod;
            built = LicensingConfig.BuildReleaseDate;
        }
        catch (Exception)
        {
            // The config cannot load: no grace at all, so nothing stands on the cache.
            grace = TimeSpan.Zero;
            built = null;
        }
        var standing = StandingFrom(_keyLookup.State, _cache, _entitlement, _provisional, now, grace, built);
        return _serverUnreachable && standing.Gate.Kind == LicenseGate.GateKind.Checking
            ? standing with { Gate = Offline() }
            : standing;
    }

    private static LicenseGate Offline() => LicenseGate.Blocked(new LicenseBlock(
        LicenseBlock.BlockKind.Offline, Loc.T("The licensing server could not be reached.")));

    /// <summary>
    /// The gate the stored state stands for, with no server asked. An unreadable key blocks. A key
    /// needs a verified entitlement validated within <paramref name="grace"/>, whose signature has not
    /// expired locally and whose clock floor holds; then its status, expiry (a trial or a
    /// subscription falls back to Explore, a licence is blocked), update coverage of this build,
    /// activation and EULA decide. Without a key, a provisional trial runs until it lapses (then
    /// Explore), and otherwise activation is needed. Whatever needs the server reads Checking.
    /// </summary>
    internal static Standing StandingFrom(LicenseCredentialStore.KeyLookupState key, LicenseCache cache,
        Entitlement? verified, ProvisionalTrialStore.Record? provisional, DateTime now, TimeSpan grace,
        DateTime? buildReleased)
    {
        switch (key)
        {
            case LicenseCredentialStore.KeyLookupState.Unreadable:
                return new Standing(Unreadable());
            case LicenseCredentialStore.KeyLookupState.Absent:
                if (provisional is null) return new Standing(LicenseGate.NeedsActivation());
                var used = TimeSpan.FromSeconds(provisional.UsedSeconds ?? 0);
                bool lapsed = provisional.LapseNoted == true
                              || TrialStart.ProvisionalAt(provisional.StartedAt, now, used).Kind == TrialStart.ProvisionalKind.Lapsed;
                return lapsed ? new Standing(LicenseGate.Exploring(), TrialEnded: true) : new Standing(LicenseGate.Licensed());
        }
        if (verified is null || cache.LastValidatedAt is not { } validated
            || now - validated > grace || now < validated)
            return new Standing(LicenseGate.Checking());
        switch (LicensingRules.Freshness(verified.SignatureExpiresAt, now, cache.LastServerTime))
        {
            case SignatureFreshness.LocallyExpired:
                return new Standing(LicenseGate.Checking());
            case SignatureFreshness.StaleClock:
                return new Standing(LicenseGate.Blocked(new LicenseBlock(LicenseBlock.BlockKind.ClockSkew,
                    Loc.T("This computer's clock is behind the license's last check."))));
        }
        switch (verified.LicenseStatus)
        {
            case LicenseStatus.Revoked:
                return new Standing(LicenseGate.Blocked(new LicenseBlock(LicenseBlock.BlockKind.Revoked,
                    Loc.T("This license has been revoked."), edition: verified.Edition)));
            case LicenseStatus.Suspended:
                return new Standing(LicenseGate.Blocked(new LicenseBlock(LicenseBlock.BlockKind.Suspended,
                    Loc.T("This license is suspended."), edition: verified.Edition)));
        }
        if (verified.LicenseStatus == LicenseStatus.Expired || verified.ExpiresAt is { } end && end <= now)
            return Lapsed(verified.Edition, LicensingEnumMaps.LicenseTypeFromWire(verified.LicenseType),
                LicensingEnumMaps.LicenseTypeFromWire(cache.LastKnownLicenseType), verified.ExpiresAt);
        if (verified.UpdatesUntil is { } covered && buildReleased is { } built && built > covered)
            return new Standing(LicenseGate.Blocked(new LicenseBlock(LicenseBlock.BlockKind.UpdatesExpired,
                Loc.T("This version was released after your license's updates ended."),
                covered, built, verified.Edition)));
        if (!verified.MachineActivated) return new Standing(LicenseGate.Checking());
        if (!verified.EulaAccepted) return new Standing(LicenseGate.NeedsEula());
        return new Standing(LicenseGate.Licensed());
    }

    /// <summary>
    /// An ended licence: a trial falls back to Explore (trial ended), so does a subscription
    /// (subscription ended); any other licence is blocked as expired.
    /// </summary>
    private static Standing Lapsed(LicenseEdition edition, LicenseType type, LicenseType cachedType, DateTime? expiredAt)
    {
        if (TrialStart.ExpiredLicenceFallsBackToExplore(edition == LicenseEdition.Trial || type == LicenseType.Trial))
            return new Standing(LicenseGate.Exploring(), TrialEnded: true);
        if (LicensingRules.LapsedSubscriptionFallsBackToExplore(false, type, cachedType))
            return new Standing(LicenseGate.Exploring(), SubscriptionEnded: true);
        return new Standing(LicenseGate.Blocked(new LicenseBlock(LicenseBlock.BlockKind.Expired,
            Loc.T("This license has expired."), expiredAt, edition: edition)));
    }

    /// <summary>
    /// Whether an action that needs a licence may go ahead: only under a Licensed gate whose signed
    /// entitlement has not passed its local expiry.
    /// </summary>
    internal static bool Unlocks(LicenseGate gate, bool locallyExpired) =>
        gate.Kind == LicenseGate.GateKind.Licensed
        && !LicensingRules.OutputRefusedAtLocalExpiry(gate.Kind, bypass: false, locallyExpired);

    /// <summary>
    /// True when the licence allows the action. Otherwise the refusal is noted, and from Explore the
    /// trial invitation is presented.
    /// </summary>
    public bool RequireUnlock(UnlockReason reason, UnlockOrigin origin)
    {
        var now = DateTime.UtcNow;
        bool locallyExpired = _key is not null && _entitlement is { } held
            && (held.ExpiresAt is { } end && end <= now
                || LicensingRules.Freshness(held.SignatureExpiresAt, now, null) == SignatureFreshness.LocallyExpired);
        if (Unlocks(Gate, locallyExpired)) return true;
        Note(ExploreEvent.LockedHit, reason + ":" + origin);
        if (Gate.Kind == LicenseGate.GateKind.Exploring) PresentTrialInvitation();
        else if (locallyExpired) Refresh(now);
        return false;
    }

    /// <summary>Sets the gate and the fall-back flags; raises <see cref="StateChanged"/> when asked.</summary>
    private void Apply(Standing standing, bool raise = true)
    {
        Gate = standing.Gate;
        _trialEnded = standing.TrialEnded;
        _subscriptionEnded = standing.SubscriptionEnded;
        if (raise) Raise();
    }

    /// <summary>Re-derives the standing from what is held; on the UI side.</summary>
    private void Refresh(DateTime now) => Apply(StandingNow(now));

    /// <summary>Raises <see cref="StateChanged"/> on the UI thread.</summary>
    private void Raise() => _ = _ui.Run(() =>
    {
        StateChanged?.Invoke();
        return Task.CompletedTask;
    });

    /// <summary>Runs a change of state on the UI side.</summary>
    private Task OnUi(Action change) => _ui.Run(() =>
    {
        change();
        return Task.CompletedTask;
    });

    /// <summary>
    /// Asks the server about the stored key and takes its answer: a verified entitlement renews the
    /// cache; a refusal blocks or falls back; no answer keeps the cache only within its grace.
    /// </summary>
    internal async Task ValidateAsync(CancellationToken cancel = default)
    {
        var key = _key;
        if (key is null) return;
        if (_api is null)
        {
            await OnUi(() => Unreachable(DateTime.UtcNow));
            return;
        }
        try
        {
            var response = await _api.Validate(key, _fingerprint, cancel);
            await OnUi(() => TakeValidation(key, response, DateTime.UtcNow));
        }
        catch (LicensingException refusal) when (refusal.Code is { } code)
        {
            await OnUi(() => Refused(code, DateTime.UtcNow));
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception)
        {
            await OnUi(() => Unreachable(DateTime.UtcNow));
        }
    }

    /// <summary>Retries the server from a blocked or checking gate (the gate window's retry).</summary>
    public Task RetryAsync()
    {
        if (_key is not null) return ValidateAsync();
        Refresh(DateTime.UtcNow);
        return Task.CompletedTask;
    }

    /// <summary>No answer from the server: the cache stands within its grace, else the gate blocks as offline.</summary>
    private void Unreachable(DateTime now)
    {
        _serverUnreachable = true;
        Refresh(now);
    }

    /// <summary>
    /// A validation answer. Valid with an entitlement that verifies for this machine: the cache is
    /// renewed and the standing follows it. Not valid: the licence's status decides the block or
    /// the fall-back, and the cached entitlement is dropped. Valid without a verifiable
    /// entitlement: blocked as invalid.
    /// </summary>
    private void TakeValidation(string key, ValidateResponse response, DateTime now)
    {
        if (key != _key) return;
        _serverUnreachable = false;
        _lastValidation = response;
        if (response.Error is { } error && !response.Valid)
        {
            Refused(error.Code, now);
            return;
        }
        Entitlement? verified = null;
        try { verified = EntitlementVerifier.Verify(response.SignedEntitlement, _fingerprint); }
        catch (Exception) { }
        if (response.Valid && verified is not null)
        {
            _entitlement = verified;
            Remember(response, response.SignedEntitlement!, now);
            Refresh(now);
            return;
        }
        Forget();
        if (!response.Valid)
        {
            switch (response.LicenseStatus)
            {
                case LicenseStatus.Revoked: Refused(LicensingErrorCode.LicenseRevoked, now); return;
                case LicenseStatus.Suspended: Refused(LicensingErrorCode.LicenseSuspended, now); return;
                case LicenseStatus.Expired: Refused(LicensingErrorCode.LicenseExpired, now); return;
            }
        }
        Apply(new Standing(LicenseGate.Blocked(new LicenseBlock(LicenseBlock.BlockKind.Invalid,
            Loc.T("This license could not be confirmed for this computer.")))));
    }

    /// <summary>A server refusal, by its code.</summary>
    private void Refused(LicensingErrorCode code, DateTime now)
    {
        _serverUnreachable = false;
        var edition = _entitlement?.Edition ?? _cache.LastKnownEdition ?? LicenseEdition.Unknown;
        var type = LicensingEnumMaps.LicenseTypeFromWire(_entitlement?.LicenseType ?? _cache.LastKnownLicenseType);
        LicenseBlock Block(LicenseBlock.BlockKind kind) =>
            new(kind, Loc.T(LicensingEnumMaps.UserMessageKey(code)), edition: edition);
        switch (code)
        {
            case LicensingErrorCode.LicenseExpired:
                Forget();
                Apply(Lapsed(edition, type, type, _cache.LastKnownExpiresAt));
                return;
            case LicensingErrorCode.TrialExpired:
                Forget();
                Apply(new Standing(LicenseGate.Exploring(), TrialEnded: true));
                return;
            case LicensingErrorCode.SubscriptionEnded:
                Forget();
                Apply(new Standing(LicenseGate.Exploring(), SubscriptionEnded: true));
                return;
            case LicensingErrorCode.LicenseRevoked:
                Forget();
                Apply(new Standing(LicenseGate.Blocked(Block(LicenseBlock.BlockKind.Revoked))));
                return;
            case LicensingErrorCode.LicenseSuspended:
                Forget();
                Apply(new Standing(LicenseGate.Blocked(Block(LicenseBlock.BlockKind.Suspended))));
                return;
            case LicensingErrorCode.LicenseSuperseded:
                Forget();
                Apply(new Standing(LicenseGate.Blocked(Block(LicenseBlock.BlockKind.Superseded))));
                return;
            case LicensingErrorCode.InvalidLicense:
            case LicensingErrorCode.MachineLimitExceeded:
            case LicensingErrorCode.MachineNotActivated:
            case LicensingErrorCode.MachineNotFound:
                Forget();
                Apply(new Standing(LicenseGate.Blocked(Block(LicenseBlock.BlockKind.Invalid))));
                return;
            case LicensingErrorCode.EulaRequired:
            case LicensingErrorCode.EulaVersionMismatch:
                Apply(new Standing(LicenseGate.NeedsEula()));
                return;
            case LicensingErrorCode.RateLimited when LicensingRules.RateLimitedAppliesOfflineGrace(Gate.Kind):
                Refresh(now);
                return;
            default:
                Unreachable(now);
                return;
        }
    }

    /// <summary>Renews the cache from a verified validation.</summary>
    private void Remember(ValidateResponse response, SignedEntitlement signed, DateTime now)
    {
        var e = signed.Entitlement;
        _cache.LastValidatedAt = now;
        _cache.LastKnownEdition = e.Edition;
        _cache.LastKnownStatus = e.LicenseStatus;
        _cache.LastKnownExpiresAt = e.ExpiresAt;
        _cache.LastServerTime = response.ServerTime ?? _cache.LastServerTime;
        _cache.LastEulaVersionAccepted = e.EulaAccepted ? e.EulaVersion : _cache.LastEulaVersionAccepted;
        _cache.LastKnownLicenseType = e.LicenseType;
        _cache.LastKnownSubscriptionPeriodEnd = response.Subscription?.CurrentPeriodEnd;
        _cache.LastKnownSubscriptionRenews = response.Subscription?.Renews;
        _cache.LastKnownFeatures = e.Features;
        _cache.EntitlementCanonicalB64 = Convert.ToBase64String(signed.CanonicalJson);
        _cache.EntitlementSignatureB64 = signed.SignatureB64;
        _cache.EntitlementKeyId = signed.KeyId;
        _cache.Save();
    }

    /// <summary>Drops the cached entitlement, so nothing stands on it offline any more.</summary>
    private void Forget()
    {
        _entitlement = null;
        _cache.EntitlementCanonicalB64 = null;
        _cache.EntitlementSignatureB64 = null;
        _cache.EntitlementKeyId = null;
        _cache.LastValidatedAt = null;
        _cache.Save();
    }

    /// <summary>
    /// The background: validates a stored key at once, then every tick outside Explore (and its trial
    /// invitation) re-derives the standing (so an expiry or a lapsed provisional trial takes effect),
    /// counts the provisional trial's use, revalidates when due and offers a provisional trial to the
    /// server.
    /// </summary>
    private async Task RunBackgroundAsync(CancellationToken stop)
    {
        try
        {
            NoteSessionStart();
            if (_key is not null) await ValidateAsync(stop);
            await ReportFirstLaunchAsync(stop);
            var lastTick = DateTime.UtcNow;
            var lastSync = DateTime.MinValue;
            while (!stop.IsCancellationRequested)
            {
                await Task.Delay(LicenseRevalidation.Tick, stop);
                var now = DateTime.UtcNow;
                var elapsed = now - lastTick;
                lastTick = now;
                // Explore stands until the user leaves it (a trial, a key, or quit), and so does the
                // trial invitation shown over it: no re-derived standing and no unanswered validation
                // replaces either.
                if (Gate.Kind == LicenseGate.GateKind.Exploring
                    || (_invitedFromExplore && Gate.Kind == LicenseGate.GateKind.NeedsActivation)) continue;
                if (_provisional is not null && _key is null)
                {
                    await OnUi(() => CountProvisional(elapsed < TimeSpan.Zero ? TimeSpan.Zero : elapsed, now));
                    if ((now - lastSync).TotalSeconds >= LicensingConfig.ProvisionalSyncSeconds
                        && Gate.Kind == LicenseGate.GateKind.Licensed)
                    {
                        lastSync = now;
                        await SyncProvisionalAsync(stop);
                    }
                }
                else
                {
                    // A key whose standing needs the server, or whose validation is due, is validated;
                    // otherwise the standing is re-derived, so an expiry takes effect on its own.
                    var standing = StandingNow(now);
                    if (_key is not null && (standing.Gate.Kind == LicenseGate.GateKind.Checking
                            || LicenseRevalidation.IsDue(LicenseRevalidation.Trigger.Tick, now, _cache.LastValidatedAt,
                                _entitlement?.ExpiresAt, LicensingConfig.PeriodicValidationInterval)))
                        await ValidateAsync(stop);
                    else if (!standing.Gate.Equals(Gate))
                        await OnUi(() => Apply(standing));
                }
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception) { }
    }
}
