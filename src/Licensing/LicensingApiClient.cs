/*
 * Builds JSON request bodies for the Cloud licensing endpoints, sends them over HTTP and turns the
 * replies into typed responses or a single answer string. Typed calls hand a body record to
 * PostJson. GetJson sends a GET and decodes the reply through Decode. Ask and the two explain
 * calls go through PostNative, which posts an already prepared JSON string and extracts its answer
 * field. PostRaw, PostNative and GetJson join the constructor's base URL to a path that starts
 * with a slash. Decode and PostNative rethrow any decoding failure through
 * LicensingException.Decoding.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using StratumWin.Native;

namespace StratumWin.Licensing;

/// <summary>
/// Client for the Cloud licensing API. Request bodies are sent as JSON
/// serialized with <c>LicensingJson.Options</c>; the base URL defaults to
/// <c>LicensingConfig.ApiBaseUrl</c>.
/// </summary>
public sealed partial class LicensingApiClient
{
    /// <summary>
    /// This prefix is joined to each path by plain string concatenation, so a base URL that ends in
    /// a slash gives a doubled slash.
    /// </summary>
    private readonly string _baseUrl;

    /// <summary>
    /// Passed as PostNative's timeout by Ask and ExplainAllowance, while ExplainReading uses the
    /// server timeout instead.
    /// </summary>
    private const int TimeoutSeconds = 20;

    /// <summary>
    /// Create a client for the given base URL, or for the configured default
    /// when none is given.
    /// </summary>
    public LicensingApiClient(string? baseUrl = null)
    {
        // Only null selects the configured default; any other value, including an empty string, is
        // used exactly as given.
        _baseUrl = baseUrl ?? LicensingConfig.ApiBaseUrl;
    }

    // -----------------------------------------------------------------
    // Calls
    // -----------------------------------------------------------------

    public Task<TrialStartResponse> TrialStart(
        string email,
        string fingerprint,
        string? locale = null,
        bool fromExplore = false,
        DateTime? provisionalStartedAt = null,
        CancellationToken cancel = default)
    {
        // Platform is fixed to Windows, and the app and OS versions come from LicensingConfig
        // rather than the caller. A provisional start time is formatted by IsoUtc, and when it is
        // absent the field is sent as null.
        return PostJson<TrialStartResponse>(
            "/api/v1/trial/start",
            new TrialStartBody(
                email,
                fingerprint,
                LicensingConfig.AppVersion,
                "Windows",
                LicensingConfig.OsVersion,
                locale,
                fromExplore,
                provisionalStartedAt.HasValue
                    ? IsoUtc(provisionalStartedAt.Value)
                    : null),
            cancel);
    }

    /// <summary>
    /// Report the licence agreement version the user accepted, together with
    /// the marketing consent choice.
    /// </summary>
    public Task<AckResponse> EulaAccept(
        string licenseKey,
        string fingerprint,
        string eulaVersion,
        string eulaSha256,
        string eulaLocale,
        bool marketingConsent,
        string? locale = null,
        string? consentRegion = null,
        bool? consentDefault = null,
        CancellationToken cancel = default)
        => PostJson<AckResponse>(
            "/api/v1/v1/license/eula-accept",
            new EulaAcceptBody(
                licenseKey,
                fingerprint,
                LicensingConfig.AppVersion,
                eulaVersion,
                eulaSha256,
                eulaLocale,
                marketingConsent,
                locale,
                consentRegion,
                consentDefault),
            cancel);

    /// <summary>
    /// Record activation of a license on this machine.
    /// </summary>
    public Task<AckResponse> Activate(
        string licenseKey,
        string fingerprint,
        string machineName,
        CancellationToken cancel = default)
        => PostJson<AckResponse>(
            "/api/v1/v1/license/activate",
            new ActivateBody(
                licenseKey,
                fingerprint,
                machineName,
                LicensingConfig.AppVersion,
                "Windows",
                LicensingConfig.OsVersion),
            cancel);

    /// <summary>
    /// Build the body for a licence checkout. The machine fingerprint is only
    /// attached when present and, for intents acting on an existing license,
    /// when a license key is given.
    /// </summary>
    internal static CheckoutBody BuildCheckoutBody(
        CheckoutIntent intent,
        string? licenseKey,
        string? email,
        string? machineFingerprint)
    {
        // Example: for an intent where ActsOnExistingLicense is true, a null licenseKey with
        // fingerprint "abc" gives false, so the fingerprint is dropped. The same intent with any
        // non-null key, even an empty one, keeps it. An empty or null fingerprint is never
        // attached.
        bool attachFingerprint = !string.IsNullOrEmpty(machineFingerprint)
                                 && (!LicensingEnumMaps.ActsOnExistingLicense(intent) || licenseKey != null);
        // The intent is sent as the raw string from LicensingEnumMaps.Raw rather than as the enum
        // value.
        return new CheckoutBody(
            LicensingEnumMaps.Raw(intent),
            licenseKey,
            email,
            attachFingerprint ? machineFingerprint : null);
    }

    /// <summary>
    /// Normalises an empty fingerprint to null, so the server sees an empty fingerprint and a
    /// missing one the same way.
    /// </summary>
    internal static LicenseStatusBody BuildLicenseStatusBody(
        string licenseKey,
        string? machineFingerprint)
    {
        return new LicenseStatusBody(
            licenseKey,
            string.IsNullOrEmpty(machineFingerprint) ? null : machineFingerprint);
    }

    /// <summary>`POST /api/v1/subscription-upgrade-status`: poll after an upgrade checkout.</summary>
    public Task<SubscriptionUpgradeStatusResponse> SubscriptionUpgradeStatus(
        string upgradeToken,
        CancellationToken cancel = default)
    {
        // Unlike CheckoutSessionStatus, this poll uses POST and carries its token in the body.
        return PostJson<SubscriptionUpgradeStatusResponse>(
            "/api/v1/subscription-upgrade-status",
            new SubscriptionUpgradeStatusBody(upgradeToken),
            cancel);
    }

    /// <summary>
    /// Poll the status of a checkout session by its session id.
    /// </summary>
    public Task<CheckoutSessionStatusResponse> CheckoutSessionStatus(string sessionId)
    {
        // The session id is appended to the query string as given. No cancellation token is
        // accepted, so GetJson runs with its default token.
        return GetJson<CheckoutSessionStatusResponse>(
            "/api/v1/checkout/session-status?session_id=" + sessionId);
    }

    // -----------------------------------------------------------------
    // Transport
    // -----------------------------------------------------------------

    private async Task<byte[]> PostRaw(
        string path,
        object body,
        CancellationToken cancel = default)
    {
        // The body is serialized with LicensingJson.Options, the same options Decode uses for
        // replies, so a serialization error throws before a request exists.
        var data = JsonSerializer.SerializeToUtf8Bytes(body, LicensingJson.Options);

        // The request is disposed when this method returns, after SendRaw has completed.
        using var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + path)
        {
            Content = new ByteArrayContent(data),
        };
        // ByteArrayContent carries no media type of its own, so the JSON content type must be set
        // explicitly.
        request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
        return await SendRaw(request, cancel);
    }

    /// <summary>
    /// For a reference-type TResponse, a JSON null literal deserializes to null and is rejected as
    /// an empty response. Malformed JSON and type mismatches fail as well, and every failure is
    /// rethrown through LicensingException.Decoding.
    /// </summary>
    private static TResponse Decode<TResponse>(byte[] data)
    {
        try
        {
            return JsonSerializer.Deserialize<TResponse>(data, LicensingJson.Options)
                   ?? throw new JsonException("empty response");
        }
        catch (Exception error)
        {
            throw LicensingException.Decoding(error);
        }
    }

    /// <summary>
    /// Decode <paramref name="data"/> as <typeparamref name="TResponse"/>, returning the
    /// default value instead of throwing when it cannot be decoded.
    /// </summary>
    private static TResponse? TryDecodeError<TResponse>(byte[] data)
    {
        // Any failure yields default, which is null for reference types and the zero value for
        // value types. A caller therefore cannot tell an undecodable body from a JSON null.
        try
        {
            return JsonSerializer.Deserialize<TResponse>(data, LicensingJson.Options);
        }
        catch
        {
            return default;
        }
    }

    /// <summary>
    /// Send a question built by the native answerer, with the license envelope,
    /// and return the answer.
    /// </summary>
    public Task<string> Ask(
        string licenseKey,
        string fingerprint,
        string requestJson,
        string? followupToken,
        CancellationToken cancel = default)
    {
        // The native answerer builds the whole body from the caller's request JSON, the license
        // key, the fingerprint, the app version and the optional followup token. A null result
        // becomes an InvalidOperationException before any request is made.
        var body = AskAnswererNative.ServerBody(requestJson, licenseKey, fingerprint, LicensingConfig.AppVersion, followupToken)
            ?? throw new InvalidOperationException("Native ask body failed");
        return PostNative("/api/v1/ask", body, TimeoutSeconds, cancel);
    }

    /// <summary>
    /// POST a prepared JSON body and return the non-empty <c>answer</c> field of the
    /// response.
    /// </summary>
    private async Task<string> PostNative(
        string path,
        string body,
        double timeout,
        CancellationToken cancel)
    {
        // The prepared body is encoded as UTF-8 bytes without being reserialized, so the server
        // receives the caller's JSON verbatim.
        using var request = new HttpRequestMessage(
            HttpMethod.Post,
                _baseUrl + path)
        {
            Content = new ByteArrayContent(Encoding.UTF8.GetBytes(body)),
        };
        request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
        // Only this path passes an explicit timeout as SendRaw's third argument; PostRaw and
        // GetJson leave it at its default.
        var data = await SendRaw(request, cancel, timeout);
        try
        {
            // Parse errors and the missing-answer case below both reach the catch and are rethrown
            // through LicensingException.Decoding.
            using var doc = JsonDocument.Parse(data);
            // Example: {"answer":"hi"} yields "hi". {"answer":5}, {"answer":null} and a reply
            // without the field all yield null.
            var answer = doc.RootElement.TryGetProperty("answer", out var value) && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
            // An empty string is rejected along with null, so callers only receive a non-empty
            // answer.
            if (string.IsNullOrEmpty(answer))
            {
                throw new JsonException("Missing answer");
            }
            return answer;
        }
        catch (Exception error)
        {
            throw LicensingException.Decoding(error);
        }
    }

    // -----------------------------------------------------------------
    // Explain allowance / Explain reading
    //
    // Each carries the caller's already-shaped JSON body verbatim.
    // -----------------------------------------------------------------

    public Task<string> ExplainAllowance(
        string bodyJson,
        CancellationToken cancel = default)
    {
        // The path comes from CloudReadingNative.Default, but the timeout is the local
        // TimeoutSeconds.
        var c = CloudReadingNative.Default;
        return PostNative(c.AllowancePath, bodyJson, TimeoutSeconds, cancel);
    }

    public Task<string> ExplainReading(
        string bodyJson,
        CancellationToken cancel = default)
    {
        var c = CloudReadingNative.Default;
        // Both the path and the timeout come from the same CloudReadingNative instance, here the
        // server timeout.
        return PostNative(c.ReadingPath, bodyJson, c.ServerTimeout, cancel);
    }

    /// <summary>`POST /api/v1/feedback`: a note the user chose to send.</summary>
    public Task<AckResponse> AskFeedback(
        string licenseKey,
        string fingerprint,
        JsonElement payload,
        CancellationToken cancel = default)
    {
        // Because payload is a JsonElement, the caller's JSON is embedded within the body as it
        // stands.
        return PostJson<AckResponse>(
            "/api/v1/feedback",
            new AskFeedbackBody(licenseKey, fingerprint, LicensingConfig.AppVersion, payload),
            cancel);
    }

    /// <summary>
    /// GETs a path and decodes the JSON response.
    /// </summary>
    private async Task<TResponse> GetJson<TResponse>(string path, CancellationToken cancel = default)
    {
        // A bare GET with no content; the path, including any query string, is appended to the
        // base URL.
        using var req = new HttpRequestMessage(HttpMethod.Get, _baseUrl + path);
        var data = await SendRaw(req, cancel);
        // Decoding through Decode means a JSON null reply throws rather than returning null.
        return Decode<TResponse>(data);
    }

    // -----------------------------------------------------------------
    // Request bodies
    // -----------------------------------------------------------------

    private sealed record TrialStartBody(
        string Email,
        string MachineFingerprint,
        string AppVersion,
        string Platform,
        string OsVersion,
        string? Locale,
        bool FromExplore,
        string? ProvisionalStartedAt);

    private sealed record MarketingConsentBody(
        string LicenseKey,
        string MachineFingerprint,
        string Email,
        bool MarketingConsent,
        string? Locale,
        string? ConsentRegion,
        string? Surface);

    /// <summary>
    /// At is nullable, so an event may be sent without a timestamp.
    /// </summary>
    private sealed record ExploreTelemetryEvent(
        string Event,
        string Detail,
        double? At);

    /// <summary>
    /// Events are nested in the body as a list of ExploreTelemetryEvent records.
    /// </summary>
    private sealed record ExploreTelemetryBody(
        string MachineFingerprint,
        string Platform,
        string OsVersion,
        string AppVersion,
        IReadOnlyList<ExploreTelemetryEvent> Events);

    private sealed record FirstLaunchBody(
        string MachineFingerprint,
        string AppVersion,
        string Platform,
        string OsVersion,
        string? Locale);

    /// <summary>
    /// ConsentDefault is nullable and may be sent as null, whereas MarketingConsent always carries
    /// a value.
    /// </summary>
    private sealed record EulaAcceptBody(
        string LicenseKey,
        string MachineFingerprint,
        string AppVersion,
        string EulaVersion,
        string EulaSha256,
        string EulaLocale,
        bool MarketingConsent,
        string? Locale,
        string? ConsentRegion,
        bool? ConsentDefault);

    private sealed record ActivateBody(
        string LicenseKey,
        string MachineFingerprint,
        string MachineName,
        string AppVersion,
        string Platform,
        string OsVersion);

    private sealed record ValidateBody(
        string LicenseKey,
        string MachineFingerprint,
        string AppVersion,
        string BuildHash,
        string Platform);

    private sealed record LicenseMachineBody(
        string LicenseKey,
        string MachineFingerprint);

    /// <summary>
    /// This record must be internal, like the status bodies below, because the internal
    /// BuildCheckoutBody returns it.
    /// </summary>
    internal sealed record CheckoutBody(
        string Intent,
        string? LicenseKey,
        string? Email,
        string? MachineFingerprint);

    /// <summary>
    /// MachineFingerprint is null whenever BuildLicenseStatusBody received an empty or missing
    /// fingerprint.
    /// </summary>
    internal sealed record LicenseStatusBody(
        string LicenseKey,
        string? MachineFingerprint);

    /// <summary>
    /// Only SessionId is required; LicenseKey and ClaimToken may be null.
    /// </summary>
    private sealed record CheckoutClaimBody(
        string SessionId,
        string? LicenseKey,
        string? ClaimToken);

    /// <summary>
    /// The upgrade token is the only field that SubscriptionUpgradeStatus sends.
    /// </summary>
    internal sealed record SubscriptionUpgradeStatusBody(
        string UpgradeToken);
}
