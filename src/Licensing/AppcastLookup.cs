using System;
using System.Threading;
using System.Threading.Tasks;
using StratumWin.Model;

namespace StratumWin.Licensing;

/// <summary>
/// The status receipt's recorded update check: a read of the update feed the app's own check reads (DECISIONS #98).
/// </summary>
public static class AppcastLookup
{
    /// <summary>
    /// Replaceable so the lookup can run without network; the default reads through a shared
    /// HttpClient and passes cancellation through.
    /// </summary>
    internal static Func<string, CancellationToken, Task<byte[]>> Fetch = (u, c) => Http.Shared.GetByteArrayAsync(u, c);
}

/// <summary>The newest release the feed carries: its short version and its publication date.</summary>
public sealed record AppcastEntry(string ShortVersion, DateTime PubDate);
