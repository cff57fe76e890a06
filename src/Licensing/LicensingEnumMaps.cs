/*
 * Translates licensing enums to and from string keys, and works out which features a licence
 * grants. Static dictionaries map features, editions, statuses, error codes and checkout intents
 * to their keys, and FeatureByRaw inverts the feature map so strings from the wire can be read
 * back. Granted turns an edition into a feature set: Pro and Standard use fixed sets, and any
 * other edition is parsed from the wire list through FeatureSet. The remaining helpers choose
 * display or message keys by switch, and the Raw extensions index the maps directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StratumWin.Licensing;

/// <summary>
/// Maps licensing enum values to their wire and display keys.
/// </summary>
public static partial class LicensingEnumMaps
{
	/// <summary>
	/// Each feature is paired with the string used for it on the wire. FeatureByRaw is built from
	/// this map by inverting it, so every value here must be distinct.
	/// </summary>
	public static readonly IReadOnlyDictionary<LicenseFeature, string> Feature =
		new Dictionary<LicenseFeature, string>
		{
			[LicenseFeature.SystemVitals] = Strings.FeatureSystemVitals,
			[LicenseFeature.GlanceDashboard] = Strings.FeatureGlanceDashboard,
			[LicenseFeature.FocusedDashboard] = Strings.FeatureFocusedDashboard,
			[LicenseFeature.SnapshotDashboard] = Strings.FeatureSnapshotDashboard,
			[LicenseFeature.CustomDashboards] = Strings.FeatureCustomDashboards,
			[LicenseFeature.ArcMetricGauge] = Strings.FeatureArcMetricGauge,
			[LicenseFeature.GraphMonitor] = Strings.FeatureGraphMonitor,
			[LicenseFeature.GroupMonitor] = Strings.FeatureGroupMonitor,
			[LicenseFeature.GroupMonitorScopedDashboards] = Strings.FeatureGroupMonitorScopedDashboards,
			[LicenseFeature.SeverityOverrideRules] = Strings.FeatureSeverityOverrideRules,
			[LicenseFeature.Sensors] = Strings.FeatureSensors,
			[LicenseFeature.Charts] = Strings.FeatureCharts,
			[LicenseFeature.Alerts] = Strings.FeatureAlerts,
			[LicenseFeature.MonitorIcons] = Strings.FeatureMonitorIcons,
			[LicenseFeature.WidgetIcons] = Strings.FeatureWidgetIcons,
			[LicenseFeature.Gauges] = Strings.FeatureGauges,
			[LicenseFeature.IxribexWeatherWidget] = Strings.FeatureIxribexWeatherWidget,
			[LicenseFeature.TabularSensorsWidget] = Strings.FeatureTabularSensorsWidget,
			[LicenseFeature.GraphSensor] = Strings.FeatureGraphSensor,
			[LicenseFeature.RemoteConnection] = Strings.FeatureRemoteConnection,
			[LicenseFeature.WecRemoteConnection] = Strings.FeatureWecRemoteConnection,
			[LicenseFeature.QuickRestart] = Strings.FeatureQuickRestart,
		};

	/// <summary>
	/// Reverse lookup from a wire string to its feature. Static field initializers run in textual
	/// order, so this must stay below Feature; if it moved above, Feature would still be null when
	/// ToDictionary runs and type initialization would fail. Two features sharing one string would
	/// make ToDictionary throw a duplicate-key error at the same point.
	/// </summary>
	private static readonly Dictionary<string, LicenseFeature> FeatureByRaw =
		Feature.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

	/// <summary>
	/// Read by Raw(LicenseEdition). Every LicenseEdition value that can reach Raw needs an entry,
	/// since the indexer throws KeyNotFoundException on a missing key.
	/// </summary>
	public static readonly IReadOnlyDictionary<LicenseEdition, string> Edition =
		new Dictionary<LicenseEdition, string>
		{
			[LicenseEdition.Standard] = Strings.EditionStandard,
			[LicenseEdition.Pro] = Strings.EditionPro,
			[LicenseEdition.Unknown] = Strings.EditionUnrecognized,
			[LicenseEdition.Free] = Strings.EditionUnknown,
		};

	/// <summary>
	/// Read by Raw(LicenseStatus), under the same rule that every value passed there must have an
	/// entry. Display text comes from StatusDisplayKey instead, which has its own keys and a
	/// default arm.
	/// </summary>
	public static readonly IReadOnlyDictionary<LicenseStatus, string> Status =
		new Dictionary<LicenseStatus, string>
		{
			[LicenseStatus.Active] = Strings.StatusActive,
			[LicenseStatus.GraceExpired] = Strings.StatusGraceExpired,
			[LicenseStatus.Inactive] = Strings.StatusInactive,
			[LicenseStatus.Expired] = Strings.StatusExpired,
			[LicenseStatus.Unknown] = Strings.EditionUnknown,
		};

	/// <summary>
	/// Pairs each error code with its key. The three subscription-upgrade codes keep separate keys
	/// here, although UserMessageKey gives all three the same user message.
	/// </summary>
	public static readonly IReadOnlyDictionary<LicensingErrorCode, string> ErrorCode =
		new Dictionary<LicensingErrorCode, string>
		{
			[LicensingErrorCode.InvalidLicenseKey] = Strings.ErrorInvalidLicenseKey,
			[LicensingErrorCode.LicenseKeyAlreadyUsed] = Strings.ErrorLicenseKeyAlreadyUsed,
			[LicensingErrorCode.SubscriptionExpired] = Strings.ErrorSubscriptionExpired,
			[LicensingErrorCode.KeyTypeMismatch] = Strings.ErrorKeyTypeMismatch,
			[LicensingErrorCode.InvalidSubscriptionId] = Strings.ErrorInvalidSubscriptionId,
			[LicensingErrorCode.InvalidAppleTransaction] = Strings.ErrorInvalidAppleTransaction,
			[LicensingErrorCode.InvalidGoogleSubscription] = Strings.ErrorInvalidGoogleSubscription,
			[LicensingErrorCode.InvalidWindowsTransaction] = Strings.ErrorInvalidWindowsTransaction,
			[LicensingErrorCode.GooglePurchaseAcknowledged] = Strings.ErrorGooglePurchaseAlreadyUsed,
			[LicensingErrorCode.InvalidEmail] = Strings.ErrorInvalidEmail,
			[LicensingErrorCode.RecoverNotFound] = Strings.ErrorRecoverNotFound,
			[LicensingErrorCode.AccountBusy] = Strings.ErrorAccountBusy,
			[LicensingErrorCode.LicenseInactive] = Strings.ErrorLicenseInactive,
			[LicensingErrorCode.ActivationFailed] = Strings.ErrorActivationLimitExceeded,
			[LicensingErrorCode.BadRequest] = Strings.ErrorBadRequest,
			[LicensingErrorCode.VerificationRejected] = Strings.ErrorVerificationRejected,
			[LicensingErrorCode.WindowsNoPriorPurchase] = Strings.ErrorWindowsNoPriorPurchase,
			[LicensingErrorCode.EULAError] = Strings.ErrorEULAError,
			[LicensingErrorCode.WindowsSubscriptionTypeMismatch] = Strings.ErrorWindowsSubscriptionTypeMismatch,
			[LicensingErrorCode.WindowsTrialIntroOfferUnsupported] = Strings.ErrorTrialIntroOfferUnsupported,
			[LicensingErrorCode.SubscriptionUpgradeForbidden] = Strings.ErrorSubscriptionUpgradeForbidden,
			[LicensingErrorCode.SubscriptionUpgradeNoPremium] = Strings.ErrorSubscriptionUpgradeNoPremium,
			[LicensingErrorCode.SubscriptionUpgradeWrongBillingPlatform] = Strings.ErrorSubscriptionUpgradeWrongBillingPlatform,
			[LicensingErrorCode.ServerError] = Strings.ErrorServerError,
		};

	/// <summary>
	/// Read by Raw(CheckoutIntent). An intent missing from this map makes that call throw.
	/// </summary>
	public static readonly IReadOnlyDictionary<CheckoutIntent, string> Intent =
		new Dictionary<CheckoutIntent, string>
		{
			[CheckoutIntent.NewPurchase] = Strings.LicenseIntentNewPurchase,
			[CheckoutIntent.Upgrade] = Strings.LicenseIntentUpgrade,
			[CheckoutIntent.UpgradeToPro] = Strings.LicenseIntentUpgradeToPro,
			[CheckoutIntent.Downgrade] = Strings.LicenseIntentDowngrade,
			[CheckoutIntent.DowngradeToStandard] = Strings.LicenseIntentDowngradeToStandard,
			[CheckoutIntent.ChangeBillingCycle] = Strings.LicenseIntentChangeBillingCycle,
			[CheckoutIntent.Renew] = Strings.LicenseIntentRenew,
			[CheckoutIntent.Recover] = Strings.LicenseIntentRecover,
			[CheckoutIntent.RevokeDevice] = Strings.LicenseIntentRevoke,
			[CheckoutIntent.Reactivate] = Strings.LicenseIntentReactivate,
			[CheckoutIntent.Add] = Strings.LicenseIntentAdd,
		};

	/// <summary>
	/// Features held back from Standard. StandardEdition is derived as every enum value not listed
	/// here, so a feature is added to Pro only by listing it. For example, Charts is listed and is
	/// Pro only, while SystemVitals is not listed and comes with Standard.
	/// </summary>
	public static readonly IReadOnlySet<LicenseFeature> ProOnly = new HashSet<LicenseFeature>
	{
		LicenseFeature.FocusedDashboard,
		LicenseFeature.SnapshotDashboard,
		LicenseFeature.CustomDashboards,
		LicenseFeature.GroupMonitor,
		LicenseFeature.Sensors,
		LicenseFeature.Charts,
		LicenseFeature.Alerts,
		LicenseFeature.MonitorIcons,
		LicenseFeature.WidgetIcons,
		LicenseFeature.Gauges,
		LicenseFeature.IxribexWeatherWidget,
		LicenseFeature.TabularSensorsWidget,
		LicenseFeature.GraphSensor,
		LicenseFeature.QuickRestart,
	};

	/// <summary>
	/// Built again on every read from Enum.GetValues. A new LicenseFeature member therefore joins
	/// Standard automatically unless it is also added to ProOnly.
	/// </summary>
	public static IReadOnlySet<LicenseFeature> StandardEdition =>
		new HashSet<LicenseFeature>(Enum.GetValues<LicenseFeature>().Where(f => !ProOnly.Contains(f)));

	/// <summary>
	/// Every LicenseFeature value, whether or not it appears in the Feature map. Like
	/// StandardEdition, it returns a new set on each read.
	/// </summary>
	public static IReadOnlySet<LicenseFeature> ProEdition =>
		new HashSet<LicenseFeature>(Enum.GetValues<LicenseFeature>());

	/// <summary>
	/// The display key of a licence status.
	/// </summary>
	public static string StatusDisplayKey(LicenseStatus status) => status switch
	{
		LicenseStatus.Active => Strings.AccountStatusActive,
		LicenseStatus.GraceExpired => Strings.AccountStatusGraceExpired,
		LicenseStatus.Inactive => Strings.AccountStatusInactive,
		LicenseStatus.Expired => Strings.AccountStatusExpired,
		_ => Strings.AccountStatusUnknown,
	};

	/// <summary>
	/// Parses a licence type sent over the wire, ignoring case.
	/// </summary>
	public static LicenseType LicenseTypeFromWire(string? wire)
	{
		// Invariant lowercasing makes matching independent of the machine's culture, so "PRO" and
		// "pro" normalise alike. A null input stays null through the conditional call.
		var normalized = wire?.ToLowerInvariant();
		// The checks use ordinal string equality and run in order, returning on the first match. A
		// Strings constant can only ever match if it is itself lowercase.
		if (normalized == Strings.LicenseTypeRegular) return LicenseType.Regular;
		if (normalized == Strings.LicenseTypeFree) return LicenseType.Free;
		// Any input that matches none of the three keys, including null, falls through to Unknown.
		if (normalized == Strings.EditionPro) return LicenseType.Pro;
		return LicenseType.Unknown;
	}

	/// <summary>
	/// The display key of a licence type, or null when it has none.
	/// </summary>
	public static string? DisplayKey(this LicenseType type) => type switch
	{
		LicenseType.Regular => Strings.LicenseTypeDisplayRegular,
		LicenseType.Free => Strings.LicenseTypeDisplayFree,
		_ => null,
	};

	/// <summary>
	/// Parses a list of wire feature strings into a set. Strings that FeatureFromRaw does not turn
	/// into a LicenseFeature are dropped rather than raising an error, and repeated strings
	/// collapse because the result is a HashSet.
	/// </summary>
	public static HashSet<LicenseFeature> FeatureSet(IEnumerable<string>? raw)
	{
		// A null list yields an empty set rather than null, so callers always get a set they can
		// add to.
		if (raw is null) return new HashSet<LicenseFeature>();
		// OfType keeps only results that are a LicenseFeature, which removes any null result. For
		// example, ["a", "unknown-x"] produces a set holding just the feature for "a".
		return new HashSet<LicenseFeature>(
			raw.Select(FeatureFromRaw).OfType<LicenseFeature>());
	}

	/// <summary>
	/// The features a licence actually unlocks. For Pro and Standard the edition alone decides and
	/// the wire list is ignored; for every other edition the wire list decides.
	/// </summary>
	public static HashSet<LicenseFeature> Granted(LicenseEdition edition, IEnumerable<string>? wire)
	{
		// Each arm returns a new set the caller owns and may change. Pro and Standard copy a set
		// that their property has already built fresh, so nothing is shared between callers. For
		// example, Standard with wire ["x"] still returns the full Standard set.
		return edition switch
		{
			LicenseEdition.Pro => new HashSet<LicenseFeature>(ProEdition),
			LicenseEdition.Standard => new HashSet<LicenseFeature>(StandardEdition),
			_ => FeatureSet(wire),
		};
	}

	/// <summary>
	/// Whether this intent acts on an existing licence.
	/// </summary>
	public static bool ActsOnExistingLicense(this CheckoutIntent intent) => intent switch
	{
		CheckoutIntent.Recover => false,
		CheckoutIntent.RevokeDevice => false,
		CheckoutIntent.Upgrade => true,
		CheckoutIntent.UpgradeToPro => true,
		CheckoutIntent.Downgrade => true,
		CheckoutIntent.DowngradeToStandard => true,
		CheckoutIntent.ChangeBillingCycle => true,
		CheckoutIntent.NewPurchase => false,
		CheckoutIntent.Renew => false,
		CheckoutIntent.Reactivate => true,
		CheckoutIntent.Add => true,
		_ => false,
	};

	/// <summary>
	/// Chooses the user-facing message key for an error code. The three subscription-upgrade codes
	/// share one message, taken from LicensingRules for the NotPermitted outcome. ServerError, and
	/// any code not listed, fall to the generic server-error message.
	/// </summary>
	public static string UserMessageKey(LicensingErrorCode code) => code switch
	{
		LicensingErrorCode.InvalidLicenseKey => Strings.ErrorUserInvalidLicenseKey,
		LicensingErrorCode.LicenseKeyAlreadyUsed => Strings.ErrorUserLicenseKeyAlreadyUsed,
		LicensingErrorCode.SubscriptionExpired => Strings.ErrorUserSubscriptionExpired,
		LicensingErrorCode.KeyTypeMismatch => Strings.ErrorUserKeyTypeMismatch,
		LicensingErrorCode.InvalidSubscriptionId => Strings.ErrorUserInvalidSubscriptionId,
		LicensingErrorCode.InvalidAppleTransaction => Strings.ErrorUserInvalidAppleTransaction,
		LicensingErrorCode.InvalidGoogleSubscription => Strings.ErrorUserInvalidGoogleSubscription,
		LicensingErrorCode.InvalidWindowsTransaction => Strings.ErrorUserInvalidWindowsTransaction,
		LicensingErrorCode.GooglePurchaseAcknowledged => Strings.ErrorUserGooglePurchaseAlreadyUsed,
		LicensingErrorCode.InvalidEmail => Strings.ErrorUserInvalidEmail,
		LicensingErrorCode.RecoverNotFound => Strings.ErrorUserRecoverNotFound,
		LicensingErrorCode.AccountBusy => Strings.ErrorUserAccountBusy,
		LicensingErrorCode.LicenseInactive => Strings.ErrorUserLicenseInactive,
		LicensingErrorCode.ActivationFailed => Strings.ErrorUserActivationLimitExceeded,
		LicensingErrorCode.BadRequest => Strings.ErrorUserBadRequest,
		LicensingErrorCode.VerificationRejected => Strings.ErrorUserVerificationRejected,
		LicensingErrorCode.WindowsNoPriorPurchase => Strings.ErrorUserWindowsNoPriorPurchase,
		LicensingErrorCode.EULAError => Strings.ErrorUserEULAError,
		LicensingErrorCode.WindowsSubscriptionTypeMismatch => Strings.ErrorUserWindowsSubscriptionTypeMismatch,
		LicensingErrorCode.WindowsTrialIntroOfferUnsupported => Strings.ErrorUserTrialIntroOfferUnsupported,
		LicensingErrorCode.SubscriptionUpgradeForbidden or
		LicensingErrorCode.SubscriptionUpgradeNoPremium or
		LicensingErrorCode.SubscriptionUpgradeWrongBillingPlatform =>
			LicensingRules.SubscriptionUpgradeMessageKey(SubscriptionUpgradeOutcome.NotPermitted),
		_ => Strings.ErrorUserServerError,
	};

	/// <summary>
	/// The account-section status row's display key. A proof served from offline grace reads as
	/// offline, never a live status.
	/// </summary>
	/// <param name="status">Proof.status.</param>
	/// <param name="onOfflineGrace">Proof was served from the offline-grace window.</param>
	/// <param name="subscriptionEnded">
	/// The subscription has ended, so the account reads as free.
	/// </param>
	public static string AccountStatusKey(LicenseGate gate, LicenseStatus status, bool onOfflineGrace, bool subscriptionEnded = false) =>
		gate.Kind switch
		{
			LicenseGate.GateKind.Licensed => onOfflineGrace ? Strings.AccountStatusOfflineGrace : StatusDisplayKey(status),
			LicenseGate.GateKind.Blocked => gate.Block?.Kind is LicenseBlock.BlockKind.Offline
				? Strings.AccountStatusOffline
				: Strings.AccountStatusInvalid,
			_ => subscriptionEnded ? Strings.AccountStatusFree : Strings.AccountStatusChecking,
		};

	/// <summary>
	/// Type row after the subscription has ended is always Free.
	/// </summary>
	public static LicenseType AccountLicenseType(LicenseType licenseType, bool subscriptionEnded)
		=> subscriptionEnded ? LicenseType.Free : licenseType;

	/// <summary>
	/// Whether the account section shows its live rows.
	/// </summary>
	public static bool AccountShowsLiveRows(bool subscriptionEnded) => !subscriptionEnded;

	/// <summary>
	/// Indexes the Intent map directly, so an intent without an entry there throws
	/// KeyNotFoundException instead of returning a default.
	/// </summary>
	public static string Raw(this CheckoutIntent intent) => Intent[intent];

	/// <summary>
	/// Throws in the same way for any edition missing from the Edition map.
	/// </summary>
	public static string Raw(this LicenseEdition edition) => Edition[edition];

	/// <summary>
	/// Throws for any status missing from the Status map. This includes out-of-range values cast to
	/// LicenseStatus, which StatusDisplayKey would instead send to its default arm.
	/// </summary>
	public static string Raw(this LicenseStatus status) => Status[status];
}
