using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using StratumWin.Licensing;
using StratumWin.Native;

namespace StratumWin.Model;

/// <summary>The answerer's routes and the send of one question on a route that leaves the panel.</summary>
public static partial class AskAnswererFlow
{
    /// <summary>Where one question goes.</summary>
    public enum Route
    {
        /// <summary>The local answerer on this computer (<see cref="ILocalAskProvider"/>).</summary>
        Local,
        /// <summary>The Stratum-hosted service, through the licence.</summary>
        Stratum,
        /// <summary>The chosen answerer's own provider: a cloud model with the person's key, or a model
        /// server on this computer.</summary>
        Provider,
        /// <summary>The own-key provider the decision swaps in when the included answers are used up.</summary>
        OwnKey,
        /// <summary>The person must first say whether the question may leave the computer.</summary>
        Consent,
        /// <summary>Nothing is sent; the refusal token says why.</summary>
        Refused,
    }

    /// <summary>The decision read as a route: consent first; a decision that does not send is refused with
    /// its reason; a decision through the local answerer needs one; the own-key swap; then the hosted
    /// service for the stratum answerer, else the answerer's own provider.</summary>
    public static (Route Route, string? Refusal) RouteOf(AskAnswererNative.Decision decision, string answerer, bool hasLocal)
    {
        if (decision.Kind == AskAnswererNative.Decision.AskConsent) return (Route.Consent, null);
        if (decision.Kind != AskAnswererNative.Decision.Send)
            return (Route.Refused, string.IsNullOrEmpty(decision.Reason) ? RefusalToken(AskGateCode.NotEntitled) : decision.Reason);
        if (decision.Via == AskAnswererNative.Decision.ViaLocal)
            return hasLocal ? (Route.Local, null) : (Route.Refused, RefusalToken(AskGateCode.LocalNotRunning));
        if (decision.Via == AskAnswererNative.OwnKey) return (Route.OwnKey, null);
        return answerer == AskAnswererNative.Stratum ? (Route.Stratum, null) : (Route.Provider, null);
    }

    /// <summary>The refusal a token names (the snake_case of its code); UnknownGate for a token no code
    /// has, null for none.</summary>
    public static AskGateCode? RefusalOf(string? token)
    {
        if (string.IsNullOrEmpty(token)) return null;
        foreach (var code in Enum.GetValues<AskGateCode>())
            if (RefusalToken(code) == token) return code;
        return AskGateCode.UnknownGate;
    }

    /// <summary>A refusal's wire token: <c>NotReached</c> is "not_reached".</summary>
    public static string RefusalToken(AskGateCode code)
    {
        var name = code.ToString();
        var token = new StringBuilder(name.Length + 4);
        for (var i = 0; i < name.Length; i++)
        {
            if (i > 0 && char.IsUpper(name[i])) token.Append('_');
            token.Append(char.ToLowerInvariant(name[i]));
        }
        return token.ToString();
    }

    /// <summary>The engine's local decision: the plan to build ("create"), the answer's text
    /// ("answerText") and a refusal ("err"); nulls for what it does not hold.</summary>
    public static (string? Plan, string? Text, string? Error) LocalDecision(string? json)
    {
        if (string.IsNullOrEmpty(json)) return (null, null, null);
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return (null, null, null);
            return (Field(doc.RootElement, "create"), Field(doc.RootElement, "answerText"), Field(doc.RootElement, "err"));
        }
        catch (JsonException) { return (null, null, null); }

        static string? Field(JsonElement root, string name) =>
            !root.TryGetProperty(name, out var value) ? null
            : value.ValueKind == JsonValueKind.String ? value.GetString()
            : value.ValueKind is JsonValueKind.Object or JsonValueKind.Array ? value.GetRawText()
            : null;
    }

    /// <summary>Sends one question on the Stratum, Provider or OwnKey route: the question goes through
    /// the seam (names hidden as the preferences say), and the plan that comes back is restored. A
    /// hosted refusal that the decision says resends on the person's own key is sent again there.</summary>
    public static async Task<SendResult> SendAsync(Preferences prefs, ICloudReadingLicense? license, nint handle,
        string requestJson, Route route, string? followupToken, CancellationToken cancel = default)
    {
        var seam = AskAnswererNative.SeamQuestion(handle, requestJson, prefs.AskHidesNames);
        if (seam is null) return new SendResult(null, AskGateCode.NotReached, null, null);
        if (route == Route.Stratum)
        {
            if (license is null)
            {
                AskAnswererNative.Forget(seam.Restore);
                return new SendResult(null, AskGateCode.NotEntitled, null, null);
            }
            var reply = await license.AskCloudAsync(seam.Sent, followupToken);
            // A reply that was not reached carries no allowance.
            var notice = reply.Allowance is null ? null : CloudReadingFlow.NoteAllowance(reply.Allowance, fromReply: true);
            if (reply.Plan is null && reply.Refusal is { } refused
                && AskAnswererNative.ResendsOnOwnKey(refused, Answerer(prefs), prefs.AskOwnKeyWhenUsedUp,
                    OwnKeyReadiness(prefs), alreadyResent: false))
            {
                AskAnswererNative.Forget(seam.Restore);
                var own = await SendAsync(prefs, license, handle, requestJson, Route.OwnKey, null, cancel);
                return own with { AllowanceNotice = notice };
            }
            var (hostedPlan, hostedRefusal) = Restored(seam.Restore, reply.Plan, reply.Refusal);
            return new SendResult(hostedPlan, RefusalOf(hostedRefusal), reply.FollowupToken,
                AnswererProvider(prefs)?.DisplayName, notice);
        }
        var provider = route == Route.OwnKey ? OwnKeyProvider(prefs) : AnswererProvider(prefs);
        if (provider is null)
        {
            AskAnswererNative.Forget(seam.Restore);
            return new SendResult(null, AskGateCode.ProviderUnset, null, null);
        }
        var key = provider.NeedsKey ? ProviderCredentialStore.Load(provider.Id) ?? "" : "";
        var post = AskAnswererNative.ProviderPost(provider.ProviderJson, seam.Sent, key,
            provider.OnThisComputer && EngineConstants.Ask.LocalThinks);
        if (post is null)
        {
            AskAnswererNative.Forget(seam.Restore);
            return new SendResult(null, RefusalOf(provider.UnusableRefusal), null, provider.DisplayName);
        }
        var (status, body) = await PostAsync(post, cancel);
        var outcome = AskAnswererNative.ProviderOutcome(provider.ProviderJson, status, body);
        var (plan, refusal) = Restored(seam.Restore, outcome.Plan, outcome.Refusal);
        return new SendResult(plan, RefusalOf(refusal), null, provider.DisplayName);
    }

    /// <summary>Posts a provider request as the engine built it; the status and body, or nulls when the
    /// provider was not reached in time. The exchange goes to the ask exchange log when it is on.</summary>
    private static async Task<(int? Status, string? Body)> PostAsync(AskAnswererNative.Post post, CancellationToken cancel)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, post.Url)
        {
            Content = new StringContent(post.Body, Encoding.UTF8, "application/json"),
        };
        foreach (var (name, value) in post.Headers ?? new Dictionary<string, string>())
        {
            // Content headers (Content-Type) are refused on the request and go on the content.
            if (request.Headers.TryAddWithoutValidation(name, value)) continue;
            request.Content.Headers.Remove(name);
            request.Content.Headers.TryAddWithoutValidation(name, value);
        }
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancel);
        if (post.Timeout > 0) timeout.CancelAfter(TimeSpan.FromSeconds(post.Timeout));
        var clock = Stopwatch.StartNew();
        int? status = null;
        string? body = null;
        try
        {
            using var response = await CloudReadingProviderClient.Send(request, timeout.Token);
            status = (int)response.StatusCode;
            body = await response.Content.ReadAsStringAsync(timeout.Token);
        }
        catch (OperationCanceledException) when (!cancel.IsCancellationRequested) { }
        catch (HttpRequestException) { }
        AskExchangeLog.Cloud("ask", post.Url, post.Body, body ?? "", status ?? 0, clock.Elapsed.TotalSeconds);
        return (status, body);
    }
}
