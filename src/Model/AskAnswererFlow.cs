namespace StratumWin.Model;

using StratumWin.Licensing;
using StratumWin.Native;

/// <summary>The answerer's host-side flow (spiral 435.3): the effective-provider pair with its
/// readiness, the panel's decision reading, and the consent facts. Engine logic is the seam's
/// (Rust's AskFlow), never re-derived here (spiral 434).</summary>
public static partial class AskAnswererFlow
{
    // ---- Naming and availability ----

    public static string Answerer(Preferences prefs) => AskAnswererNative.Read(prefs.AskAnswerer).Token;

    /// <summary>
    /// Reads the same parsed answerer as Answerer, so the token and its leaves-computer fact always
    /// come from one preferences value.
    /// </summary>
    public static bool LeavesComputer(Preferences prefs) =>
        AskAnswererNative.Read(prefs.AskAnswerer).LeavesComputer;

    /// <summary>The documented CloudReadingPipeline store the panel projects — nothing for the
    /// engine's default pipeline (empty free-form string included).</summary>
    private static string? Pipeline(Preferences prefs) =>
        string.IsNullOrEmpty(prefs.CloudReadingPipeline) ? null : prefs.CloudReadingPipeline;

    /// <summary>The panel's measured provider for the active pipeline (the one the proposal prompt
    /// uses) — the last resort behind a requestable resolution's choice handoffs.</summary>
    private static CloudReadingNative.Provider? MeasuredProvider(Preferences prefs) =>
        CloudReadingNative.ProviderFor(
            CloudReadingNative.Default.ProviderId, "", "", Pipeline(prefs), "");

    /// <summary>The effective provider for the chosen answerer, via the answerer's own literal
    /// form — never its displayed label. Falls back to the measured provider.</summary>
    public static CloudReadingNative.Provider? AnswererProvider(Preferences prefs) =>
        AskAnswererNative.ProviderFor(Answerer(prefs), prefs.CloudReadingProvider,
                prefs.CloudReadingCustomEndpoint, prefs.CloudReadingCustomModel,
                prefs.AskOllamaModel, Pipeline(prefs))
            ?? MeasuredProvider(prefs);

    /// <summary>The provider the own-key answerer would use. Falls back to the measured provider.</summary>
    public static CloudReadingNative.Provider? OwnKeyProvider(Preferences prefs) =>
        AskAnswererNative.ProviderFor("own_key", prefs.CloudReadingProvider,
                prefs.CloudReadingCustomEndpoint, prefs.CloudReadingCustomModel,
                prefs.AskOllamaModel, Pipeline(prefs))
            ?? MeasuredProvider(prefs);

    /// <summary>Readiness of one provider's metadata against the local credential store —
    /// Rust's <c>provider_readiness</c>, the keyring lookup on this side.</summary>
    public static string ReadinessOf(CloudReadingNative.Provider? provider) =>
        AskAnswererNative.Readiness(provider?.ProviderJson,
            provider is { NeedsKey: true } && ProviderCredentialStore.HasKey(provider.Id));

    /// <summary>The effective provider's readiness — the stratum-hosted pseudo-provider is
    /// always ready. Shared by the panel proposal prompt and the answerer decision.</summary>
    public static string ProviderReadiness(Preferences prefs) =>
        Answerer(prefs) == "stratum"
            ? "ready"
            : ReadinessOf(AnswererProvider(prefs));

    /// <summary>The selection-type ask's "your own key" option's readiness — the measured
    /// provider's, whatever pipeline the documented store holds (spiral 243 fetch fallback).</summary>
    public static string OwnKeyReadiness(Preferences prefs) => ReadinessOf(OwnKeyProvider(prefs));

    /// <summary>The panel's send decision (spiral 404): the answerer, the account's cloud
    /// entitlement, the license's own answer availability, the local readiness fact, the cloud
    /// consent fact, the stratum-hosted allowance reading (spiral 476), and the own-key swap's
    /// preferences — all inputs the host has; the decision is the artifact's.</summary>
    public static AskAnswererNative.Decision Decide(Preferences prefs, ICloudReadingLicense? license) =>
        AskAnswererNative.Decide(
            Answerer(prefs),
            license?.CloudReadingState ?? "other",
            (AskEntitlementNative.Availability)(license is null ? 3 : (int)license.AskEntitlement),
            ProviderReadiness(prefs), prefs.CloudReadingsAllowed, prefs.AskCloudConsentAsked,
            CloudReadingFlow.Allowance, prefs.AskOwnKeyWhenUsedUp, OwnKeyReadiness(prefs));

    /// <summary>The current-culture thousands rendering of a count.</summary>
    private static string Count(int n) => n.ToString("N0", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>Cloud explicitly allowed (panel follow-up / settings) — allowance notices
    /// resume, and the exchange that was waiting on this answer proceeds on the next send.</summary>
    public static void Allow(Preferences prefs)
    {
        // Allowing also marks consent as asked, so the consent prompt does not reappear once cloud
        // is on.
        prefs.CloudReadingsAllowed = true;
        prefs.AskCloudConsentAsked = true;
        // Saved straight away so the consent choice outlives the session even if the app closes
        // before any later save.
        prefs.Save();
    }

    /// <summary>Cloud declined — no request may leave silently afterwards.</summary>
    public static void Decline(Preferences prefs)
    {
        // Declining records only that consent was asked; CloudReadingsAllowed is left as it was,
        // so a decline never turns cloud on.
        prefs.AskCloudConsentAsked = true;
        prefs.Save();
    }

    /// <summary>Restores a returned plan through its restore token, or forgets the token when no
    /// plan came back. Yields the restored plan, or the refusal that stands in for it.</summary>
    private static (string? Plan, string? Refusal) Restored(string restore, string? plan, string? refusal)
    {
        // With no plan the restore token is forgotten, and a missing refusal defaults to
        // "not_reached", so the caller always gets either a plan or a refusal code.
        if (plan is null)
        {
            AskAnswererNative.Forget(restore);
            return (null, refusal ?? "not_reached");
        }
        var restored = AskAnswererNative.RestorePlan(restore, plan);
        if (restored is not null)
            return (restored, null);
        // A plan came back but could not be restored through its token, so it is refused as
        // "unusable_plan" rather than passed on raw.
        return (null, "unusable_plan");
    }

    /// <summary>The accepted plan, its admission code with the local continuation token, and
    /// the answerer's identity (cloud + pipeline + model) with the fallback chain's one explicit
    /// disclosure string (spiral 427) — the panel's chat line says it aloud, and the audit
    /// reading carries both as data.</summary>
    public sealed record SendResult(string? PlanJson, AskGateCode? Refusal,
        string? FollowupToken, string? AnsweredBy, string? AllowanceNotice = null);
}
