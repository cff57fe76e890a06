using System.Net;
using System.Net.Http;
using System.Threading;

namespace StratumWin.Licensing;

/// <summary>The shell's HTTP client for the cloud and local reading
/// providers.</summary>
public static class CloudReadingProviderClient
{
    /// <summary>One client for the whole process: connection pooling,
    /// no per-call timeout (a reading is not capped).</summary>
    private static readonly HttpClient Shared = new() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

    /// <summary>The network seam the sends go through.</summary>
    internal static Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> Send =
        (request, cancel) => Shared.SendAsync(request, cancel);

    /// <summary>The local model server's listed model tags, or null
    /// when it does not answer in time.</summary>
    public static async Task<string?> LocalModelTagsAsync(
        CancellationToken cancel = default)
    {
        try
        {
            using var request = new HttpRequestMessage(
                HttpMethod.Get, CloudExchangeRequest.LocalModelTagsUrl);
            // The 3-second cap is linked to the caller's token, so either the caller cancelling or
            // the timeout firing ends the send.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancel);
            timeout.CancelAfter(TimeSpan.FromSeconds(3));
            using var response = await Shared.SendAsync(request, timeout.Token).ConfigureAwait(false);
            // Any status other than 200, including other 2xx codes, counts as no answer.
            if (response.StatusCode != HttpStatusCode.OK)
                return null;
            var body = await response.Content.ReadAsStringAsync(cancel).ConfigureAwait(false);
            // The body is re-encoded to UTF-8 bytes because ListedTagsText takes bytes, not a
            // string.
            return CloudExchangeRequest.ListedTagsText(System.Text.Encoding.UTF8.GetBytes(body));
        }
        catch (OperationCanceledException)
        {
            // This covers both the 3-second timeout and cancellation by the caller. Either way the
            // method returns null and does not throw.
            return null;
        }
        catch (HttpRequestException)
        {
            // A refused connection, meaning no local server is running, ends here as null.
            return null;
        }
    }
}
