using System.Text.Json.Serialization;

namespace StratumWin.Licensing;

// Wire contracts for POST /v1/licenses/{validate,machines/ack,checkout,
// subscription/portal,subscription/upgrade,trial/start,eula/accept}. Property
// names match the C# side's camelCase serializer policy directly — no per-property overrides
// needed.

// Canonical backend error body: { code, message } — the codes this app keys off
// are the LicensingErrorCode values.
public sealed class BackendErrorBody
{
    // Raw wire string (back-compat for readers that compared codes as strings).
    public string Message { get; set; } = "";

    // The enum the C# side keys off — the wire
    // string is parsed ONCE at this boundary (BackendApi's GetFailure), never
    // string-compared downstream. Map to a user message ONLY via
    // LicensingEnumMaps.UserMessageKey — never surface Message raw.
    public LicensingErrorCode Code { get; set; }

    /// <summary>
    /// Derived from Code on every read and kept out of JSON, so it never travels on the wire and
    /// cannot disagree with Code.
    /// </summary>
    [JsonIgnore]
    public string UserMessageKey => LicensingEnumMaps.UserMessageKey(Code);
}

// Non-200 responses share this envelope { ok:false, error:{ code, message } }; the parsed
// body rides here alongside the HTTP status so callers keep the error CODE (to
// distinguish e.g. subscription_required from subscription_past_due).
public sealed class BackendErrorEnvelope
{
    /// <summary>
    /// A non-nullable bool, so a body that omits "ok" reads as false and is never taken as success.
    /// </summary>
    public bool Ok { get; set; }

    /// <summary>
    /// Can be null even on a failed response; readers must check it before using Code or
    /// UserMessageKey.
    /// </summary>
    public BackendErrorBody? Error { get; set; }

    // Untrusted; quarantine/clean transition is ruled by entitlement errors.
    public string? LicenseType { get; set; }
}

public sealed class EulaInfo
{
    public bool Accepted { get; set; }

    public string? Version { get; set; }

    public bool Required { get; set; }

    public string? CurrentEulaSha256 { get; set; }

    // Per-edition hash map; consumers select by session/trial edition, never the active single hash.
    public Dictionary<string, string>? CurrentEulaSha256s { get; set; }
}

// Response to POST /v1/trial/start (also returned when resuming a trial
// for the same email — never an error, so callers get the key + state).
public sealed class TrialStartResponse
{
    public bool Ok { get; set; }

    public bool TrialAllowed { get; set; }

    public string? LicenseKey { get; set; }

    public string? LicenseType { get; set; }

    /// <summary>
    /// Nullable so an absent or null edition stays null instead of collapsing to the enum's default
    /// member.
    /// </summary>
    public LicenseEdition? Edition { get; set; }

    public int? TrialDays { get; set; }

    public DateTime? StartsAt { get; set; }

    public DateTime? ExpiresAt { get; set; }

    public int? MachineLimit { get; set; }

    public bool? EulaRequired { get; set; }

    public string? CurrentEulaVersion { get; set; }

    public string? CurrentEulaSha256 { get; set; }

    // Per-edition hash map parsed by the backend; hash signing reads the trial's edition entry.
    public Dictionary<string, string>? CurrentEulaSha256s { get; set; }

    public bool? EmailDropped { get; set; }

    /// <summary>
    /// Null means the server did not say; only an explicit true marks a resumed trial.
    /// </summary>
    public bool? Resumed { get; set; }
}

// Response to POST /v1/licenses/validate. The signed entitlement travels
// INSIDE (signed_entitlement) — a wrapped envelope the server
// canonical-signs; verified offline by EntitlementSignature. Valid:true routes
// through the entitlement-only verify path; valid:false is a REVOCATION that
// forces them to exit even inside their offline window; network failure is the
// only case that keeps the cache.
public sealed class ValidateResponse
{
    /// <summary>
    /// Ok and Valid are separate flags: Ok reports the request, Valid reports the licence, so Ok
    /// can be true while Valid is false.
    /// </summary>
    public bool Ok { get; set; }

    public bool Valid { get; set; }

    public LicenseStatus? LicenseStatus { get; set; }

    // Untrusted hint, never an edition (quarantine/clean transition is ruled by entitlement errors).
    public string? LicenseType { get; set; }

    /// <summary>
    /// Nullable like the other enums here, so a missing field is distinguishable from a real
    /// edition value.
    /// </summary>
    public LicenseEdition? Edition { get; set; }

    public string? LicenseId { get; set; }

    // ISO UTC instant — the license end. signed + not past ⇒ the app goes quiet
    // (silence by default); the drift tripwire keeps running in the background.
    public DateTime? ExpiresAt { get; set; }

    /// <summary>
    /// Server clock reading, nullable; when absent there is no floor to compare a cached expiry
    /// against.
    /// </summary>
    public DateTime? ServerTime { get; set; }

    // Per-license activation flag (single licensed edition path): true when the polled
    // machine has an ACTIVE license_machines row for the queried license key (GET
    // /entitlement only answers for a machine with an upstream licensed path).
    // The identity modal gates real patient work on true so it can't outpace the
    // async trial_start/MachineAck. Ok/Valid already report on the SAME query,
    // so no separate source exists and this ruling is backend truth; null means
    // no query was made (no key yet / transport failure).
    public bool? MachineActivated { get; set; }

    // Distinct activated machines and the license cap (null = unlimited —
    // Pro). Terse counts for the Account surface; never enforced here (the
    // backend refuses a 4th distinct machine at activation).
    public int? MachineLimit { get; set; }

    public int? MachineCount { get; set; }

    /// <summary>
    /// Null (field absent) and an empty array are different states; code reading this must handle
    /// both.
    /// </summary>
    public string[]? Features { get; set; }

    public EulaInfo? Eula { get; set; }

    // The support address is shown only when the server says so. Render as a
    // mailto: link, never auto-opened, and never a current-customer promise.
    public string? SupportEmail { get; set; }

    public string? EulaUrl { get; set; }

    // Backend `subscription_required` / `subscription_past_due` arrive via the
    // error ENVELOPE (BackendErrorEnvelope) with a null signed_entitlement —
    // that's how ReadSignedEntitlement sees "no entitlement for this response".
    public BackendErrorBody? Error { get; set; }

    // Null for a perpetual license; filled by the backend for ACTIVE
    // subscriptions. The app only ever reads it — local rule
    // enforcement still keys off expires_at, unchanged.
    public SubscriptionInfo? Subscription { get; set; }

    /// <summary>
    /// Null whenever the response carries no entitlement, including the error-envelope case
    /// described on Error.
    /// </summary>
    public SignedEntitlement? SignedEntitlement { get; set; }
}

public sealed class AckResponse
{
    /// <summary>
    /// Defaults to false when absent, like every Ok flag in these contracts.
    /// </summary>
    public bool Ok { get; set; }

    public BackendErrorBody? Error { get; set; }
}

public sealed class CheckoutResponse
{
    public bool Ok { get; set; }

    public string? CheckoutUrl { get; set; }

    public string? CheckoutSessionId { get; set; }

    // POST /v1/checkout creates this before redirecting;
    // WaitForPaidChange compares it to GET /v1/checkout/status.paid.
    public string? ClaimToken { get; set; }

    public BackendErrorBody? Error { get; set; }
}

public sealed class SubscriptionPortalResponse
{
    public bool Ok { get; set; }

    public string? PortalUrl { get; set; }

    public BackendErrorBody? Error { get; set; }
}

// POST /v1/subscription/upgrade succeeds with NO checkout step: the
// resulting higher-edition License row is returned immediately (the
// response DELIVERS the new code, validate never will). A non-ok result
// carries a {code,message} error and optionally a recovery portal_url.
public sealed class SubscriptionUpgradeResponse
{
    public bool Ok { get; set; }

    public LicenseEdition? Edition { get; set; }

    public string? LicenseKey { get; set; }

    public string? PortalUrl { get; set; }

    // POST /v1/subscription/upgrade mints this opaque claim; the nested
    // GET .../status route polls it.
    public string? UpgradeToken { get; set; }

    public BackendErrorBody? Error { get; set; }
}

public sealed class SubscriptionUpgradeStatusResponse
{
    /// <summary>
    /// Ok reports the HTTP exchange; Status is the upgrade state, and a poller reads Status only.
    /// </summary>
    public bool Ok { get; set; }

    // Covered and the rerun backend all return upgraded.
    public string? Status { get; set; }

    public string? LicenseKey { get; set; }

    public BackendErrorBody? Error { get; set; }
}

public sealed class CheckoutSessionStatusResponse
{
    public bool Ok { get; set; }

    // incomplete | complete | expired; paid / payment_status are supplementary.
    public string? Status { get; set; }

    /// <summary>
    /// Nullable: absent means unknown, not unpaid.
    /// </summary>
    public bool? Paid { get; set; }

    public string? PaymentStatus { get; set; }

    public BackendErrorBody? Error { get; set; }
}
