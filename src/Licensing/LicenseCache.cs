using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using StratumWin.Storage;

namespace StratumWin.Licensing;

/// <summary>
/// Last-known-good license state. Stored in <c>%LocalAppData%</c> under the app's data folder
/// so the app keeps working briefly when offline and so launch can render
/// gating immediately rather than blocking on a fresh validation.
///
/// The license *key* is not stored here — it lives in Credential Locker.
/// This cache holds only non-secret derived state.
/// </summary>
public sealed partial class LicenseCache
{
    public DateTime? LastValidatedAt { get; set; }
    public LicenseEdition? LastKnownEdition { get; set; }
    public LicenseStatus? LastKnownStatus { get; set; }
    public DateTime? LastKnownExpiresAt { get; set; }
    public DateTime? LastServerTime { get; set; }
    public bool? LastMarketingConsent { get; set; }
    /// <summary>
    /// Null until the server reports an accepted EULA version.
    /// </summary>
    public string LastEulaVersionAccepted { get; set; }
    /// <summary>License type from server: "beta", "subscription", "perpetual".</summary>
    public string LastKnownLicenseType { get; set; }
    /// <summary>Subscription billing period end — cached client-side for the
    /// subscription banner.</summary>
    public DateTime? LastKnownSubscriptionPeriodEnd { get; set; }
    /// <summary>Renewal flag from server for the subscription ending at
    /// <see cref="LastKnownSubscriptionPeriodEnd"/>.</summary>
    public bool? LastKnownSubscriptionRenews { get; set; }
    /// <summary>Last-known features list. Optional — null/empty arrays are valid.</summary>
    public string[] LastKnownFeatures { get; set; } = Array.Empty<string>();

    // Entitlement envelope verification. These fields persist the
    // canonical entitlement record bytes (base64-encoded), the
    // signature (base64-encoded), and the signing-key id
    // for the entitlements envelope. They are nullable.
    public string EntitlementCanonicalB64 { get; set; }
    /// <summary>
    /// Stored alongside EntitlementCanonicalB64; the canonical bytes, signature and key id are only
    /// meaningful together.
    /// </summary>
    public string EntitlementSignatureB64 { get; set; }
    public string EntitlementKeyId { get; set; }

    /// <summary>
    /// Test injection point. When set, reads/writes target this directory instead of
    /// the real <c>%LocalAppData%</c> folder. Remains <c>internal</c> so shipping code
    /// can never redirect the cache.
    /// </summary>
    internal static string DirectoryOverride { get; set; }

    /// <summary>
    /// Resolved on every access rather than cached, so a test that sets DirectoryOverride after
    /// startup still redirects later reads and writes.
    /// </summary>
    private static string CacheDirectory =>
        DirectoryOverride ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            CacheFileHelpers.AppDataFolderName);

    /// <summary>
    /// On-disk cache path — not configurable by the end user. The <see cref="DirectoryOverride"/>
    /// seam remains for unit-test injection only and is <c>internal</c>, so shipping
    /// code can never set it.
    /// </summary>
    internal static string FilePath => Path.Combine(CacheDirectory, CacheFileHelpers.LicenseCacheFileName);

    /// <summary>
    /// Discards the file state; callers that need to know whether the file was missing or
    /// unreadable should use LoadWithState instead.
    /// </summary>
    public static LicenseCache Load() => LoadWithState().Cache;

    public readonly record struct LoadResult(LicenseCache Cache, StoredFileState State);

    public bool Save()
    {
        try
        {
            // Written through AtomicFile so an interrupted save leaves the previous cache in place
            // rather than a partial JSON file.
            AtomicFile.WriteJson(FilePath, this, LicensingJson.Options);
            return true;
        }
        catch (StratumFileWriteException)
        {
            // Cache write failures must never break the app — the caller learns
            // that the write didn't land from the return value.
            return false;
        }
    }

    /// <summary>
    /// Safe to call when no cache file exists; a failed delete is swallowed so the quarantine
    /// cleanup below still runs.
    /// </summary>
    public static void Clear()
    {
        try { File.Delete(FilePath); }
        catch (Exception) { /* best-effort */ }

        // Factory-reset semantic: clear the cache must drop both the primary file
        // and any .corrupt sidecars so a "forget me" operation really forgets.
        AtomicFile.ClearQuarantine(FilePath);
    }
}
