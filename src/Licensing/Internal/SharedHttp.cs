namespace StratumWin.Licensing.Internal;

using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

internal static class SharedHttp
{
    // The single shared client for all licensing HTTP; its own timeout is disabled,
    // so the effective limit is the cancellation token passed to each send.
    public static readonly HttpClient Client = new() { Timeout = Timeout.InfiniteTimeSpan };

    /// <summary>
    /// Replaceable delegate so every send goes through one hook; by default it forwards to the
    /// shared client.
    /// </summary>
    public static Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>>
        Send = (req, ct) => Client.SendAsync(req, ct);
}
