using System;
using System.Threading;
using System.Threading.Tasks;
namespace StratumWin.Licensing;
/// <summary>
/// Reasons an assistant question can be refused or fail, covering entitlement, usage limits, cloud
/// provider and local model states.
/// </summary>
public enum AskGateCode
{
    NotEntitled,
    UpdatesLapsed,
    DailyCap,
    BudgetReached,
    ModelUnavailable,
    NotReached,
    UnknownGate,
    ColumnMisused,
    UnusablePlan,
    AllowanceUsed,
    NotAllowed,
    NoKey,
    ProviderUnset,
    LocalModelUnset,
    KeyRejected,
    ProviderLimited,
    ProviderRejected,
    LocalNotRunning,
    LocalModelMissing,
}
/// <summary>
/// Each intent pairs a starting state with a target edition; the Annual variants mirror the first
/// four for yearly billing.
/// </summary>
public enum CheckoutIntent
{
    NewStandard,
    NewPro,
    TrialToStandard,
    TrialToPro,
    StandardToPro,
    RenewStandard,
    RenewPro,
    NewStandardAnnual,
    NewProAnnual,
    TrialToStandardAnnual,
    TrialToProAnnual,
}
/// <summary>
/// Event names fall into groups by prefix (Onboarding, Choice, Trial, Paid, Guide, Start) for each
/// stage of use.
/// </summary>
public enum ExploreEvent
{
    Started,
    AnalysisRun,
    LockedHit,
    TrialPrompted,
    TrialDismissed,
    TrialStarted,
    Heartbeat,
    ExploreQuit,
    OnboardingShown,
    OnboardingStepViewed,
    OnboardingStarterClicked,
    OnboardingFirstAnalysis,
    OnboardingAutoResult,
    OnboardingDismissed,
    OnboardingCompleted,
    OnboardingSpotlightViewed,
    OnboardingTryIt,
    ChoiceInteraction,
    ChoiceShown,
    ChoiceTrialClicked,
    ChoiceTrialAbandoned,
    ChoiceQuit,
    ChoiceEulaOpened,
    ChoiceConsentToggled,
    TrialSessionStarted,
    TrialAnalysisRun,
    TrialDataImported,
    TrialOutputSaved,
    TrialHeartbeat,
    PaidSessionStarted,
    PaidAnalysisRun,
    PaidDataImported,
    PaidOutputSaved,
    PaidHeartbeat,
    ExploreInteraction,
    TrialInteraction,
    PaidInteraction,
    ChoiceMade,
    GuidePickerOpened,
    GuideFileChosen,
    GuideImportFailed,
    GuidePickerCancelled,
    GuideFileUnreadable,
    GuideImportReviewed,
    CheckoutOpened,
    CheckoutResolved,
    AppGeometry,
    UncleanExit,
    StartShown,
    StartAgreeChecked,
    StartDisabledClick,
    StartTrialStarted,
    StartQuit,
    StartKeyEntry,
    StartBuy,
    TrialProvisionalExpired,
    TrialOfflineRetry,
    AskQuestion,
    AskRoute,
    MachineFit,
    /// <summary>A load-data attempt from the welcome or the File menu (no code of its own: the fallback).</summary>
    PickAttempt,
    /// <summary>The welcome's load button pressed with the import guide open (the fallback code).</summary>
    PickButton,
    /// <summary>Other names of OnboardingFirstAnalysis and GuidePickerOpened.</summary>
    FirstAnalysisMade = OnboardingFirstAnalysis,
    ImportPickerOpened = GuidePickerOpened,
}
public interface ILocalAskProvider
{
    Task<bool> IsAvailableAsync();
    Task<string> AvailabilityAsync();
    Task<string> PullAsync(IProgress<string> progress, CancellationToken cancel);
    Task<bool> RemoveAsync();
    /// <summary>
    /// Discards any remembered availability so the next availability call checks again.
    /// </summary>
    void ForgetAvailability();
    Task<string> RouteAsync(string requestJson);
    Task<string> GateAsync(string requestJson);
    Task<string> NameStackAsync(string body);
    /// <summary>
    /// Default implementation does nothing, so providers need no warm-up unless they choose to.
    /// </summary>
    Task WarmUpAsync() { return Task.CompletedTask; }
}
/// <summary>
/// The paid editions are Standard and Pro. Free and None are other names of Unknown: no edition held.
/// </summary>
public enum LicenseEdition { Trial, Standard, Pro, Unknown, Free = Unknown, None = Unknown }
public enum LicenseFeature
{
    Charts, ControlCharts, SummaryReports, DescriptiveStatistics,
    AnovaOneWay, AnovaTwoWay, Manova, RepeatedMeasures, Ancova,
    Correlation, ContingencyTables, Regression, GeneralizedRegression, Pca,
    CorrespondenceAnalysis, MissingData, Reliability, Clustering,
    RandomForest, DataMining, ExportPdf, AskAssistant, Workflows,
}
public enum LicenseStatus { Active, Suspended, Revoked, Expired, Unknown }
public enum LicenseType { Perpetual, Subscription, Trial, Unknown }
/// <summary>
/// Values are numbered explicitly so each code keeps its number if members are added or reordered;
/// new codes go after Unrecognized.
/// </summary>
public enum LicensingErrorCode
{
    InvalidRequest = 0,
    InvalidLicense = 1,
    LicenseExpired = 2,
    LicenseRevoked = 3,
    LicenseSuspended = 4,
    LicenseSuperseded = 5,
    TrialExpired = 6,
    TrialAlreadyUsed = 7,
    EulaRequired = 8,
    EulaVersionMismatch = 9,
    MachineLimitExceeded = 10,
    MachineNotActivated = 11,
    MachineNotFound = 12,
    RateLimited = 13,
    CheckoutUnavailable = 14,
    BackendUnavailable = 15,
    KeygenUnavailable = 16,
    StripeUnavailable = 17,
    TrialUnavailable = 18,
    EmailInUse = 19,
    NotASubscription = 20,
    DeactivationLimit = 21,
    SubscriptionNotFound = 22,
    SubscriptionEnded = 23,
    PaymentFailed = 24,
    IntentMismatch = 25,
    UpgradeNotFound = 26,
    Unrecognized = 27,
    /// <summary>Another name of Unrecognized: the code read when the wire holds none this app knows.</summary>
    None = Unrecognized,
}
/// <summary>
/// PriceNotLoaded, SubscriptionPortal and ManagedSale are other names of Checkout, SubscriptionUpgrade
/// and None.
/// </summary>
public enum LockedFeatureUpgrade
{
    Checkout, SubscriptionUpgrade, None,
    PriceNotLoaded = Checkout, SubscriptionPortal = SubscriptionUpgrade, ManagedSale = None,
}
/// <summary>
/// Lifetime is another name of OneTime; Default (the billing a chooser starts on) of Annual.
/// </summary>
public enum PurchaseBilling { Annual, OneTime, Lifetime = OneTime, Default = Annual, }
/// <summary>
/// Observe presumably checks signatures without blocking, while Enforce acts on the result.
/// </summary>
public enum SignatureCheckMode { Off, Observe, Enforce, RequireSigned = Enforce, }
/// <summary>
/// LocallyExpired and StaleClock are other names of Expired and LocalClockAhead.
/// </summary>
public enum SignatureFreshness { Fresh, Expired, LocalClockAhead, LocallyExpired = Expired, StaleClock = LocalClockAhead, }
/// <summary>
/// PaidUpdating and ConfirmPriorInvoiceInBrowser are other names of NowPro and NotConfirmed;
/// CheckoutRetryRestored: checkout is available again after a failed confirmation.
/// </summary>
public enum SubscriptionUpgradeOutcome
{
    NowPro, Pending, NotConfirmed, CheckoutRetryRestored,
    PaidUpdating = NowPro, ConfirmPriorInvoiceInBrowser = NotConfirmed,
}
