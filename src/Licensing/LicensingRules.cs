using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace StratumWin.Licensing;

// CheckoutIntent / LockedFeatureUpgrade live in LicenseIdentity.cs; the rules below
// compose them verbatim.
public static class LicensingRules
{
    // Copy shown while a subscription upgrade is confirmed in the browser.
    public const string SubscriptionUpgradeConfirmInBrowserKey =
        "Confirm the upgrade on Stripe's page in your browser. Stratum switches to Pro when you're done.";

    /// <summary>
    /// Order matters: awaitingValidation wins over everything and provisional wins over
    /// subscription, so a provisional key still gets the new-purchase intents even when
    /// subscription is true.
    /// </summary>
    public static CheckoutIntent[] UpgradeIntents(LicenseEdition edition, bool provisional, bool awaitingValidation, bool subscription = false)
    {
        if (awaitingValidation)
            return Array.Empty<CheckoutIntent>();
        if (provisional)
            return new[] { CheckoutIntent.NewStandard, CheckoutIntent.NewPro };

        // A connected subscription is recurring — paying again while connected would create a
        // SECOND subscription under one local stored key. Subscriptions change edition through
        // the subscription upgrade or on the Stripe page.
        if (subscription)
            return Array.Empty<CheckoutIntent>();

        // Any edition outside Trial, Standard and Pro, including None, falls to the new-purchase
        // pair.
        return edition switch
        {
            LicenseEdition.Trial => new[] { CheckoutIntent.TrialToStandard, CheckoutIntent.TrialToPro },
            LicenseEdition.Standard => new[] { CheckoutIntent.StandardToPro },
            LicenseEdition.Pro => Array.Empty<CheckoutIntent>(),
            LicenseEdition.None or _ => new[] { CheckoutIntent.NewStandard, CheckoutIntent.NewPro },
        };
    }

    // Email keys are trimmed and lower-cased.
    public static string NormalizedTrialEmail(string email)
        => email.Trim().ToLowerInvariant();

    // The email for the trial_start API call; null when missing or blank.
    public static string? NormalizedOptionalTrialEmail(string? email)
    {
        if (email is null) return null;
        // Trimming happens first, so an all-whitespace email becomes empty here.
        var normalized = NormalizedTrialEmail(email);
        // Empty after trimming returns null, so "   " and a missing email are treated the same.
        return normalized.Length == 0 ? null : normalized;
    }

    // The resume that is revealed must cover the identity and the server
    // state: the resume must be for the SAME email as the state that issued it.
    // The pending and stored keys must ALSO still be that resume — after the
    // license popup a provisional resume may have been swapped into the stored file, and a
    // stale StartedTrial* pair could then look "kept".
    public static string? TrialResumeKey(
        string email,
        string? startedEmail,
        string? startedKey,
        string? pendingKey,
        string? storedKey)
    {
        // Every check must pass, and a failing check returns null rather than throwing.
        if (startedKey is null) return null;                     // no resume
        // Compares against the normalised email, so startedEmail must be stored normalised; a
        // blank email only matches a null startedEmail.
        if (startedEmail != NormalizedOptionalTrialEmail(email)) return null; // verdicted for another inbox
        // Both keys must equal startedKey; a null pending or stored key never matches a non-null
        // startedKey.
        if (pendingKey != startedKey || storedKey != startedKey) return null; // swapped away or overwritten
        return startedKey;
    }

    // A resume must never swap the identity a consent was verdicted for: the popup decline
    // removes a RESUME, never the licensed key it replaced. Returns whether accepting
    // newKey genuinely replaces the key that was in force.
    public static bool IsKeyReplacement(string? newKey, string? storedKey)
        => newKey is not null && storedKey is not null && newKey != storedKey;

    // A pending key that turns out to be a replacement is kept, never silently removed.
    public static bool DeclineRemovesKey(string? pendingKey, string? storedKey)
        => !IsKeyReplacement(pendingKey, storedKey);

    // A cancelled/expired renewal (or an entitlement that no longer grants the
    // lock) falls back to Explore when it was demonstrably a subscription.
    public static bool LapsedSubscriptionFallsBackToExplore(
        bool knownSubscription,
        LicenseType sessionType,
        LicenseType cachedType) =>
        knownSubscription || sessionType == LicenseType.Subscription
        || cachedType == LicenseType.Subscription;

    // The subscription upgrade offer's gate: an active Standard subscription that is not
    // running on offline grace. `validate` is the authoritative fence; the desktop never
    // treats network loss as authority.
    //
    // UNKNOWN RENEWS IS A DENIAL, not a wildcard.
    public static bool CanUpgradeSubscription(
        LicenseType type, LicenseEdition edition, LicenseStatus status, bool runningOnOfflineGrace,
        bool? renews = null) =>
        type == LicenseType.Subscription
        && edition == LicenseEdition.Standard
        && status == LicenseStatus.Active
        && !runningOnOfflineGrace
        && renews != null
        && renews == true;

    // With no checkout intents, an upgradable subscription goes to the portal; everything
    // else is a managed sale.
    public static LockedFeatureUpgrade LockedFeatureUpgradeFor(CheckoutIntent[] intents, bool canUpgradeSubscription) =>
        intents.Length > 0 ? LockedFeatureUpgrade.PriceNotLoaded
        : canUpgradeSubscription ? LockedFeatureUpgrade.SubscriptionPortal
        : LockedFeatureUpgrade.ManagedSale;

#pragma warning disable S1066 // SubscriptionUpgradeResolve / SubscriptionUpgradeMessageKey are
    // the upgrade-resolution rules, one-invariant-one-home.
    public static SubscriptionUpgradeOutcome SubscriptionUpgradeResolve(
        LicenseEdition edition, bool runningOnOfflineGrace, bool licensed) =>
        (licensed && edition == LicenseEdition.Standard)
            ? SubscriptionUpgradeOutcome.PaidUpdating
            : SubscriptionUpgradeOutcome.ConfirmPriorInvoiceInBrowser;

    // Outcome copy in one home; the offline label must name what happens next.
    public static string SubscriptionUpgradeMessageKey(SubscriptionUpgradeOutcome outcome) =>
        outcome switch
        {
            SubscriptionUpgradeOutcome.PaidUpdating =>
                SubscriptionUpgradeConfirmInBrowserKey,
            SubscriptionUpgradeOutcome.CheckoutRetryRestored =>
                "Checkout is available again. Try again to finish confirming the upgrade.",
            _ => SubscriptionUpgradeConfirmInBrowserKey,
        };
#pragma warning restore S1066

    private static readonly Regex IsoInstant =
        new Regex(@"\A\d{4}-\d{2}-\d{2}[Tt]\d{2}:\d{2}:\d{2}(?:\.\d+)?(?:[Zz]|[+-]\d{2}:?\d{2})\z", RegexOptions.CultureInvariant);

    // Polls GET /v1/subscription/upgrade/{token} every `interval` until `covered`
    // or until the attempt `limit` runs out. "not_found" is terminal and surfaces
    // verbatim; an exhausted limit returns null. Transport errors propagate — caller
    // owns the failure UI.
    public static async Task<string?> WaitForSubscriptionUpgrade(
        Func<CancellationToken, Task<SubscriptionUpgradeStatusResponse?>> ask,
        TimeSpan interval, int limit, CancellationToken cancel = default)
    {
        // A limit of zero or less never calls ask and returns null at once.
        for (var i = 1; i <= limit; i++)
        {
            // The delay runs before every ask, so the first poll happens one interval in. For
            // example, an interval of 2s and a limit of 5 means up to about 10s of waiting plus
            // the time the calls take. Cancelling throws from here rather than returning null.
            await Task.Delay(interval, cancel);
            // A null response or an unrecognised Status does not end the loop; it only uses up one
            // attempt.
            var status = await ask(cancel);
            if (status?.Status is "not_found")
                return "not_found";
            // "upgraded" is folded into "covered", so callers only ever see "covered", "not_found"
            // or null.
            if (status?.Status is "upgraded" or "covered")
                return "covered";
        }
        return null;
    }

    // Login paths run the bounded retry; this is the shared predicate so
    // the login path cannot diverge.
    // A running trial is a Licensed gate with the Trial edition.
    public static bool RateLimitedAppliesOfflineGrace(LicenseGate.GateKind gate) =>
        gate == LicenseGate.GateKind.Licensed;

    // Licensed output is refused once the signed entitlement is past its local expiry,
    // unless bypassed.
    public static bool OutputRefusedAtLocalExpiry(LicenseGate.GateKind gate, bool bypass, bool locallyExpired) =>
        gate is LicenseGate.GateKind.Licensed && !bypass && locallyExpired;

    // Trial offline grace deliberately lapses at the embargo; paying states keep the longer
    // tolerance and re-contact with their own identity.
    public static bool OfflineExpiryEndsTheLicence(LicenseType type) =>
        type != LicenseType.Subscription;

#pragma warning disable S1066 // The subscription/cache identity seams below stay grep-proven.
    /// <summary>
    /// No period end means no cached subscription at all. The third argument is true only when
    /// renews is explicitly false, so an unknown renews maps to false.
    /// </summary>
    public static SubscriptionInfo? CachedSubscription(DateTime? periodEnd, bool? renews) =>
        periodEnd is not DateTime end ? null
        : new SubscriptionInfo(null, end, renews == false);
#pragma warning restore S1066

    // Freshness of a cached identity for an OFFLINE local-validity verdict.
    // The point is detecting a clock cranked FORWARD to re-open the inside window,
    // and DateTime.UtcNow can only ever see the host date. A blob that expires
    // before the newest signed serverTime is one this clock cannot vouch for:
    // quarantine, never re-verdict.
    public static SignatureFreshness Freshness(DateTime? expiresAt, DateTime localNow, DateTime? serverTime)
    {
        // The local-expiry check comes first, so a blob that is both past local now and older than
        // serverTime reports LocallyExpired, not StaleClock.
        if (expiresAt is DateTime expiry && expiry < localNow)
            return SignatureFreshness.LocallyExpired;
        // Catches a clock wound back: with expiresAt 10:00, serverTime 12:00 and local now 09:00,
        // the first check passes but this one returns StaleClock. A null serverTime skips this
        // check.
        if (serverTime is DateTime floor && expiresAt is DateTime e && e < floor)
            return SignatureFreshness.StaleClock;
        // A null expiresAt always lands here, whatever the clocks say.
        return SignatureFreshness.Fresh;
    }
}
