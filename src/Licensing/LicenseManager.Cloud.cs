using System;
using System.Threading;
using System.Threading.Tasks;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Licensing;

// The licence's cloud side: the hosted Ask answers and the cloud readings, sent under the held key
// and this machine's fingerprint. The server decides what they allow; a refusal or no answer is
// never read as allowed.
public sealed partial class LicenseManager : ICloudReadingLicense
{
    /// <summary>
    /// The licence state the engine reads: "trial" or "licensed" under a Licensed gate, "explore" in
    /// Explore, else "other".
    /// </summary>
    public string CloudReadingState => Gate.Kind switch
    {
        LicenseGate.GateKind.Licensed =>
            Edition == LicenseEdition.Trial || LicenseType == LicenseType.Trial ? "trial" : "licensed",
        LicenseGate.GateKind.Exploring => "explore",
        _ => "other",
    };

    /// <summary>
    /// The Ask's availability as the engine reads it from the state, the licence's grant of the Ask
    /// assistant (only under a Licensed gate) and its update coverage.
    /// </summary>
    public AskEntitlementNative.Availability AskEntitlement => AskEntitlementNative.Entitlement(
        CloudReadingState,
        Gate.Kind == LicenseGate.GateKind.Licensed && Features.Contains(LicenseFeature.AskAssistant),
        UpdatesUntil, DateTime.UtcNow);

    /// <summary>The included readings as the server reports them; unknown when it gives no readable answer.</summary>
    public async Task<CloudReadingNative.Allowance> CloudReadingAllowanceAsync()
    {
        if (_api is null) return CloudReadingNative.Allowance.Unknown;
        try
        {
            var body = CloudReadingNative.AllowanceBody(_key, _fingerprint, LicensingConfig.AppVersion);
            if (body is null) return CloudReadingNative.Allowance.Unknown;
            return CloudReadingNative.ServerAllowance(await _api.ExplainAllowance(body))
                   ?? CloudReadingNative.Allowance.Unknown;
        }
        catch (Exception)
        {
            return CloudReadingNative.Allowance.Unknown;
        }
    }

    /// <summary>
    /// One cloud reading from the server, with the allowance its reply reports. No reply is the
    /// retryable "provider_failed" refusal with no allowance (null).
    /// </summary>
    public async Task<(CloudReadingNative.Outcome outcome, CloudReadingNative.Allowance allowance)> CloudReadingAsync(
        string requestJson, CancellationToken cancel = default)
    {
        string? reply = null;
        if (_api is not null)
        {
            try
            {
                var body = CloudReadingNative.ServerBody(requestJson, _key, _fingerprint, LicensingConfig.AppVersion);
                if (body is not null) reply = await _api.ExplainReading(body, cancel);
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception) { }
        }
        var outcome = reply is null
            ? CloudReadingNative.Refusal("provider_failed")
            : CloudReadingNative.ServerOutcome(reply);
        return (outcome, CloudReadingNative.ServerAllowance(reply)!);
    }

    /// <summary>
    /// One question to the hosted Ask under the held key. Without a key or a server, and on any
    /// refusal or failure, the reply is <see cref="AskAnswererNative.ServerReply.NotReached"/>.
    /// </summary>
    public async Task<AskAnswererNative.ServerReply> AskCloudAsync(string requestJson, string followupToken)
    {
        if (_api is null || _key is not { } key) return AskAnswererNative.ServerReply.NotReached;
        try
        {
            return AskAnswererNative.ReadServerReply(await _api.Ask(key, _fingerprint, requestJson, followupToken));
        }
        catch (Exception)
        {
            return AskAnswererNative.ServerReply.NotReached;
        }
    }
}
