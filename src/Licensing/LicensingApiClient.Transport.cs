using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using StratumWin.Licensing.Internal;

namespace StratumWin.Licensing;

// The calls the request bodies imply, and the transport every call shares. Paths follow the
// neighbouring ones ("/api/v1/<area>/<action>").
public sealed partial class LicensingApiClient
{
    /// <summary>`POST /api/v1/license/validate`: the licence's standing and its signed entitlement.</summary>
    public Task<ValidateResponse> Validate(string licenseKey, string fingerprint, CancellationToken cancel = default) =>
        PostJson<ValidateResponse>(
            "/api/v1/license/validate",
            new ValidateBody(licenseKey, fingerprint, LicensingConfig.AppVersion,
                CodeSignatureGuard.RunningBuildHash ?? "", LicensingConfig.Platform),
            cancel);

    /// <summary>`POST /api/v1/license/deactivate`: frees this machine's activation.</summary>
    public Task<AckResponse> Deactivate(string licenseKey, string fingerprint, CancellationToken cancel = default) =>
        PostJson<AckResponse>("/api/v1/license/deactivate", new LicenseMachineBody(licenseKey, fingerprint), cancel);

    /// <summary>`POST /api/v1/checkout`: a checkout session for the intent, opened in the browser.</summary>
    public Task<CheckoutResponse> Checkout(CheckoutIntent intent, string? licenseKey, string? email,
        string? fingerprint, CancellationToken cancel = default) =>
        PostJson<CheckoutResponse>("/api/v1/checkout", BuildCheckoutBody(intent, licenseKey, email, fingerprint), cancel);

    /// <summary>`POST /api/v1/checkout/claim`: the licence key a paid checkout session issued.</summary>
    public Task<SubscriptionUpgradeStatusResponse> CheckoutClaim(string sessionId, string? licenseKey,
        string? claimToken, CancellationToken cancel = default) =>
        PostJson<SubscriptionUpgradeStatusResponse>("/api/v1/checkout/claim",
            new CheckoutClaimBody(sessionId, licenseKey, claimToken), cancel);

    /// <summary>`POST /api/v1/marketing-consent`: an email given later, with the consent choice.</summary>
    public Task<AckResponse> MarketingConsent(string licenseKey, string fingerprint, string email, bool consent,
        string? locale, string? consentRegion, string? surface, CancellationToken cancel = default) =>
        PostJson<AckResponse>("/api/v1/marketing-consent",
            new MarketingConsentBody(licenseKey, fingerprint, email, consent, locale, consentRegion, surface), cancel);

    /// <summary>`POST /api/v1/first-launch`: the one-time report of a new install.</summary>
    public Task<AckResponse> FirstLaunch(string fingerprint, string? locale, CancellationToken cancel = default) =>
        PostJson<AckResponse>("/api/v1/first-launch",
            new FirstLaunchBody(fingerprint, LicensingConfig.AppVersion, LicensingConfig.Platform,
                LicensingConfig.OsVersion, locale), cancel);

    /// <summary>
    /// `POST /api/v1/explore`: a batch of usage events under the installation id (the machine
    /// fingerprint). True when the server took them; any failure is false, so the batch is kept.
    /// </summary>
    public async Task<bool> ExploreTelemetry(string installationId,
        IReadOnlyList<(string Event, string? Subject, double? ElapsedMs)> events)
    {
        try
        {
            var body = new ExploreTelemetryBody(installationId, LicensingConfig.Platform, LicensingConfig.OsVersion,
                LicensingConfig.AppVersion,
                events.Select(e => new ExploreTelemetryEvent(e.Event, e.Subject ?? "", e.ElapsedMs)).ToList());
            return (await PostJson<AckResponse>("/api/v1/explore", body)).Ok;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>`POST /api/v1/subscription/portal`: the page where a subscription is managed.</summary>
    public Task<SubscriptionPortalResponse> SubscriptionPortal(string licenseKey, string fingerprint,
        CancellationToken cancel = default) =>
        PostJson<SubscriptionPortalResponse>("/api/v1/subscription/portal",
            new LicenseMachineBody(licenseKey, fingerprint), cancel);

    /// <summary>`POST /api/v1/subscription/upgrade`: moves a Standard subscription to Pro.</summary>
    public Task<SubscriptionUpgradeResponse> SubscriptionUpgrade(string licenseKey, string fingerprint,
        CancellationToken cancel = default) =>
        PostJson<SubscriptionUpgradeResponse>("/api/v1/subscription/upgrade",
            new LicenseMachineBody(licenseKey, fingerprint), cancel);

    private async Task<TResponse> PostJson<TResponse>(string path, object body, CancellationToken cancel = default) =>
        Decode<TResponse>(await PostRaw(path, body, cancel));

    /// <summary>
    /// Sends through <see cref="SharedHttp.Send"/> within <paramref name="timeout"/> seconds and returns
    /// the body of a 2xx answer. No answer (or the timeout) is a Transport failure; another status is
    /// a Backend failure when its body carries an error code, else an Http failure. The caller's own
    /// cancellation propagates as it is.
    /// </summary>
    private static async Task<byte[]> SendRaw(HttpRequestMessage request, CancellationToken cancel,
        double timeout = TimeoutSeconds)
    {
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancel);
        limit.CancelAfter(TimeSpan.FromSeconds(timeout));
        int status;
        bool success;
        byte[] data;
        try
        {
            using var response = await SharedHttp.Send(request, limit.Token);
            status = (int)response.StatusCode;
            success = response.IsSuccessStatusCode;
            data = await response.Content.ReadAsByteArrayAsync(limit.Token);
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception error) when (error is HttpRequestException or OperationCanceledException or IOException)
        {
            throw LicensingException.Transport(error);
        }
        if (success) return data;
        var envelope = TryDecodeError<BackendErrorEnvelope>(data);
        if (envelope?.Error is { } backend)
            throw LicensingException.Backend(backend.Code, backend.Message, envelope.LicenseType);
        throw LicensingException.Http(status);
    }

    /// <summary>An instant as the wire writes it: UTC, ISO 8601, with a Z.</summary>
    private static string IsoUtc(DateTime value) =>
        value.ToUniversalTime().ToString(FormatUtcDateConverter.Format, CultureInfo.InvariantCulture);
}
