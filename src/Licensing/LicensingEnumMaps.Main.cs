/*
 * Holds fixed lookup tables from the licensing enums to their wire strings, plus helpers that
 * classify checkout intents and pick display and message keys. FeatureByWire is built from Feature
 * when the class initialises, and Granted uses it to turn a signed list of names back into
 * features. Static fields start in their written order within this file, so Feature must stay
 * above FeatureByWire. An indexer lookup of a member missing from a map throws, so each new enum
 * member needs its entry here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StratumWin.Licensing;

/// <summary>
/// This version's wire and display maps of the licensing enums. The wire strings are the
/// snake_case of the member names; the display keys are English text for <see cref="Loc.T(string)"/>.
/// </summary>
public static partial class LicensingEnumMaps
{
    /// <summary>
    /// Unknown has a wire string of its own, so every listed edition can be written out.
    /// </summary>
    public static readonly IReadOnlyDictionary<LicenseEdition, string> Edition =
        new Dictionary<LicenseEdition, string>
        {
            [LicenseEdition.Trial] = "trial",
            [LicenseEdition.Standard] = "standard",
            [LicenseEdition.Pro] = "pro",
            [LicenseEdition.Unknown] = "unknown",
        };

    /// <summary>
    /// Status keeps the same snake_case pattern, with Unknown included.
    /// </summary>
    public static readonly IReadOnlyDictionary<LicenseStatus, string> Status =
        new Dictionary<LicenseStatus, string>
        {
            [LicenseStatus.Active] = "active",
            [LicenseStatus.Suspended] = "suspended",
            [LicenseStatus.Revoked] = "revoked",
            [LicenseStatus.Expired] = "expired",
            [LicenseStatus.Unknown] = "unknown",
        };

    /// <summary>
    /// UserMessageKey never passes the server's text through. Codes with no message of their own,
    /// such as InvalidRequest, BackendUnavailable, KeygenUnavailable and Unrecognized, fall to the
    /// generic "could not complete the request" text, and several pairs share one message, for
    /// example MachineNotActivated and MachineNotFound.
    /// </summary>
    public static readonly IReadOnlyDictionary<LicensingErrorCode, string> ErrorCode =
        new Dictionary<LicensingErrorCode, string>
        {
            [LicensingErrorCode.InvalidRequest] = "invalid_request",
            [LicensingErrorCode.InvalidLicense] = "invalid_license",
            [LicensingErrorCode.LicenseExpired] = "license_expired",
            [LicensingErrorCode.LicenseRevoked] = "license_revoked",
            [LicensingErrorCode.LicenseSuspended] = "license_suspended",
            [LicensingErrorCode.LicenseSuperseded] = "license_superseded",
            [LicensingErrorCode.TrialExpired] = "trial_expired",
            [LicensingErrorCode.TrialAlreadyUsed] = "trial_already_used",
            [LicensingErrorCode.EulaRequired] = "eula_required",
            [LicensingErrorCode.EulaVersionMismatch] = "eula_version_mismatch",
            [LicensingErrorCode.MachineLimitExceeded] = "machine_limit_exceeded",
            [LicensingErrorCode.MachineNotActivated] = "machine_not_activated",
            [LicensingErrorCode.MachineNotFound] = "machine_not_found",
            [LicensingErrorCode.RateLimited] = "rate_limited",
            [LicensingErrorCode.CheckoutUnavailable] = "checkout_unavailable",
            [LicensingErrorCode.BackendUnavailable] = "backend_unavailable",
            [LicensingErrorCode.KeygenUnavailable] = "keygen_unavailable",
            [LicensingErrorCode.StripeUnavailable] = "stripe_unavailable",
            [LicensingErrorCode.TrialUnavailable] = "trial_unavailable",
            [LicensingErrorCode.EmailInUse] = "email_in_use",
            [LicensingErrorCode.NotASubscription] = "not_a_subscription",
            [LicensingErrorCode.DeactivationLimit] = "deactivation_limit",
            [LicensingErrorCode.SubscriptionNotFound] = "subscription_not_found",
            [LicensingErrorCode.SubscriptionEnded] = "subscription_ended",
            [LicensingErrorCode.PaymentFailed] = "payment_failed",
            [LicensingErrorCode.IntentMismatch] = "intent_mismatch",
            [LicensingErrorCode.UpgradeNotFound] = "upgrade_not_found",
            [LicensingErrorCode.Unrecognized] = "unrecognized",
        };

    /// <summary>
    /// The intent helpers below depend on this set of eleven. Only the four annual intents are
    /// subscriptions. Annual pairs each new and trial-upgrade intent with its annual form, while
    /// StandardToPro and the renewals map to null. ActsOnExistingLicense is true for every trial
    /// upgrade, StandardToPro and the renewals, but never for a New intent. For example, NewPro
    /// gives annual NewProAnnual, not a subscription, not acting on a held licence; TrialToPro
    /// gives annual TrialToProAnnual, and both act on a held licence.
    /// </summary>
    public static readonly IReadOnlyDictionary<CheckoutIntent, string> Intent =
        new Dictionary<CheckoutIntent, string>
        {
            [CheckoutIntent.NewStandard] = "new_standard",
            [CheckoutIntent.NewPro] = "new_pro",
            [CheckoutIntent.TrialToStandard] = "trial_to_standard",
            [CheckoutIntent.TrialToPro] = "trial_to_pro",
            [CheckoutIntent.StandardToPro] = "standard_to_pro",
            [CheckoutIntent.RenewStandard] = "renew_standard",
            [CheckoutIntent.RenewPro] = "renew_pro",
            [CheckoutIntent.NewStandardAnnual] = "new_standard_annual",
            [CheckoutIntent.NewProAnnual] = "new_pro_annual",
            [CheckoutIntent.TrialToStandardAnnual] = "trial_to_standard_annual",
            [CheckoutIntent.TrialToProAnnual] = "trial_to_pro_annual",
        };

    /// <summary>The features' wire names, as the signed entitlement lists them.</summary>
    public static readonly IReadOnlyDictionary<LicenseFeature, string> Feature =
        new Dictionary<LicenseFeature, string>
        {
            [LicenseFeature.Charts] = "charts",
            [LicenseFeature.ControlCharts] = "control_charts",
            [LicenseFeature.SummaryReports] = "summary_reports",
            [LicenseFeature.DescriptiveStatistics] = "descriptive_statistics",
            [LicenseFeature.AnovaOneWay] = "anova_one_way",
            [LicenseFeature.AnovaTwoWay] = "anova_two_way",
            [LicenseFeature.Manova] = "manova",
            [LicenseFeature.RepeatedMeasures] = "repeated_measures",
            [LicenseFeature.Ancova] = "ancova",
            [LicenseFeature.Correlation] = "correlation",
            [LicenseFeature.ContingencyTables] = "contingency_tables",
            [LicenseFeature.Regression] = "regression",
            [LicenseFeature.GeneralizedRegression] = "generalized_regression",
            [LicenseFeature.Pca] = "pca",
            [LicenseFeature.CorrespondenceAnalysis] = "correspondence_analysis",
            [LicenseFeature.MissingData] = "missing_data",
            [LicenseFeature.Reliability] = "reliability",
            [LicenseFeature.Clustering] = "clustering",
            [LicenseFeature.RandomForest] = "random_forest",
            [LicenseFeature.DataMining] = "data_mining",
            [LicenseFeature.ExportPdf] = "export_pdf",
            [LicenseFeature.AskAssistant] = "ask_assistant",
            [LicenseFeature.Workflows] = "workflows",
        };

    /// <summary>
    /// The ordinal comparer makes the match exact and case-sensitive, so "Charts" finds nothing and
    /// "charts" finds Charts. ToDictionary throws on a repeated key, so two features given the same
    /// wire name would make the class fail to initialise.
    /// </summary>
    private static readonly Dictionary<string, LicenseFeature> FeatureByWire =
        Feature.ToDictionary(p => p.Value, p => p.Key, StringComparer.Ordinal);

    /// <summary>
    /// A plain indexer lookup, so a value outside the Intent map, such as an undefined cast number,
    /// throws KeyNotFoundException rather than giving a default.
    /// </summary>
    public static string Raw(this CheckoutIntent intent) => Intent[intent];

    /// <summary>Intents that change a licence already held, so the checkout carries its key.</summary>
    public static bool ActsOnExistingLicense(this CheckoutIntent intent) => intent is
        CheckoutIntent.TrialToStandard or CheckoutIntent.TrialToPro or CheckoutIntent.StandardToPro
        or CheckoutIntent.RenewStandard or CheckoutIntent.RenewPro
        or CheckoutIntent.TrialToStandardAnnual or CheckoutIntent.TrialToProAnnual;

    /// <summary>The four annual intents are subscriptions; the rest are one-time purchases.</summary>
    public static bool IsSubscription(CheckoutIntent intent) => intent is
        CheckoutIntent.NewStandardAnnual or CheckoutIntent.NewProAnnual
        or CheckoutIntent.TrialToStandardAnnual or CheckoutIntent.TrialToProAnnual;

    /// <summary>The annual form of an intent (an annual intent is its own), or null when it has none.</summary>
    public static CheckoutIntent? Annual(CheckoutIntent intent) => intent switch
    {
        CheckoutIntent.NewStandard or CheckoutIntent.NewStandardAnnual => CheckoutIntent.NewStandardAnnual,
        CheckoutIntent.NewPro or CheckoutIntent.NewProAnnual => CheckoutIntent.NewProAnnual,
        CheckoutIntent.TrialToStandard or CheckoutIntent.TrialToStandardAnnual => CheckoutIntent.TrialToStandardAnnual,
        CheckoutIntent.TrialToPro or CheckoutIntent.TrialToProAnnual => CheckoutIntent.TrialToProAnnual,
        _ => null,
    };

    /// <summary>
    /// The features an entitlement grants: those its signed list names. An edition this app does not
    /// know grants none; unknown wire names are dropped.
    /// </summary>
    public static HashSet<LicenseFeature> Granted(LicenseEdition edition, IEnumerable<string>? wire)
    {
        // Only the Unknown edition is refused; Trial, Standard and Pro all go through the list.
        // Each call returns a new set, so the caller may change it.
        if (edition == LicenseEdition.Unknown || wire is null) return new HashSet<LicenseFeature>();
        // Null names are skipped before ContainsKey, which would throw on a null key. Unknown
        // names drop out, and repeats collapse in the set. For example, ["charts", "pca",
        // "charts", "Pca", null] gives {Charts, Pca}.
        return new HashSet<LicenseFeature>(wire.Where(w => w is not null && FeatureByWire.ContainsKey(w))
            .Select(w => FeatureByWire[w]));
    }

    /// <summary>The licence type a wire string names; anything else is Unknown.</summary>
    public static LicenseType LicenseTypeFromWire(string? wire) => wire?.ToLowerInvariant() switch
    {
        "perpetual" => LicenseType.Perpetual,
        "subscription" => LicenseType.Subscription,
        "trial" => LicenseType.Trial,
        _ => LicenseType.Unknown,
    };

    /// <summary>The display key of a licence type, or null when it has none.</summary>
    public static string? DisplayKey(LicenseType type) => type switch
    {
        LicenseType.Perpetual => "Perpetual",
        LicenseType.Subscription => "Subscription",
        LicenseType.Trial => "Trial",
        _ => null,
    };

    /// <summary>The display key of an edition.</summary>
    public static string EditionDisplayKey(LicenseEdition edition) => edition switch
    {
        LicenseEdition.Trial => "Trial",
        LicenseEdition.Standard => "Standard",
        LicenseEdition.Pro => "Pro",
        _ => "None",
    };

    /// <summary>Whether the account section shows its live rows: not after the subscription ended.</summary>
    public static bool AccountShowsLiveRows(bool subscriptionEnded) => !subscriptionEnded;

    /// <summary>The message shown for a backend error code; the server's own text is never shown.</summary>
    public static string UserMessageKey(LicensingErrorCode code) => code switch
    {
        LicensingErrorCode.InvalidLicense => "This license key is not valid.",
        LicensingErrorCode.LicenseExpired => "This license has expired.",
        LicensingErrorCode.LicenseRevoked => "This license has been revoked.",
        LicensingErrorCode.LicenseSuspended => "This license is suspended.",
        LicensingErrorCode.LicenseSuperseded => "This license has been replaced by a newer one.",
        LicensingErrorCode.TrialExpired => "Your trial has ended.",
        LicensingErrorCode.TrialAlreadyUsed => "A trial has already been used on this computer.",
        LicensingErrorCode.EulaRequired or LicensingErrorCode.EulaVersionMismatch =>
            "Please accept the current license agreement.",
        LicensingErrorCode.MachineLimitExceeded => "This license is already active on the most computers it allows.",
        LicensingErrorCode.MachineNotActivated or LicensingErrorCode.MachineNotFound =>
            "This computer is not activated for this license.",
        LicensingErrorCode.RateLimited => "Too many attempts. Please wait a moment and try again.",
        LicensingErrorCode.EmailInUse => "This email address is already in use.",
        LicensingErrorCode.NotASubscription => "This license is not a subscription.",
        LicensingErrorCode.DeactivationLimit => "This computer cannot be deactivated again yet.",
        LicensingErrorCode.SubscriptionNotFound or LicensingErrorCode.SubscriptionEnded =>
            "No active subscription was found for this license.",
        LicensingErrorCode.PaymentFailed => "The payment did not go through.",
        LicensingErrorCode.CheckoutUnavailable or LicensingErrorCode.StripeUnavailable =>
            "Checkout is not available right now. Please try again later.",
        LicensingErrorCode.TrialUnavailable => "A trial cannot be started right now. Please try again later.",
        LicensingErrorCode.IntentMismatch or LicensingErrorCode.UpgradeNotFound =>
            "This purchase does not match your license.",
        _ => "The licensing server could not complete the request. Please try again later.",
    };
}
