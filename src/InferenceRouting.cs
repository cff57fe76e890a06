using System.Diagnostics;
using System.Net.Http;
using System.Text;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.UI;

namespace StratumWin;

/// <summary>Posts local answerer requests to the local model server, at the address the preferences
/// give (the engine's local chat address when none is set).</summary>
public static class InferenceRouting
{
    /// <summary>One client for every routed request; a request may wait for a model to load.</summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(120) };

    /// <summary>The server's address for routed requests.</summary>
    internal static Uri Endpoint()
    {
        var custom = (Preferences.Load().AskStratumLocalChatURL ?? "").Trim();
        return new Uri(custom.Length > 0 ? custom : EngineConstants.Ask.LocalChatURL);
    }

    /// <summary>Posts <paramref name="json"/> to <paramref name="route"/> and returns the reply body;
    /// null when the server is not reached in time or answers with a failure. The exchange goes to the ask
    /// exchange log when it is on.</summary>
    public static async Task<string?> PostJsonAsync(string route, string json)
    {
        var url = new Uri(Endpoint().AbsoluteUri.TrimEnd('/') + "/" + route.TrimStart('/'));
        var clock = Stopwatch.StartNew();
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json"),
            };
            using var response = await Http.SendAsync(request).ConfigureAwait(false);
            var reply = response.IsSuccessStatusCode
                ? await response.Content.ReadAsStringAsync().ConfigureAwait(false)
                : null;
            AskExchangeLog.Write(AskExchangeLog.Directory, route, url.ToString(), json, reply,
                (int)response.StatusCode, clock.Elapsed.TotalMilliseconds);
            return reply;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            AppLog.Write($"ask.route.failed route={route} {ex.GetType().Name}");
            AskExchangeLog.Write(AskExchangeLog.Directory, route, url.ToString(), json, "error", 0,
                clock.Elapsed.TotalMilliseconds);
            return null;
        }
    }
}
