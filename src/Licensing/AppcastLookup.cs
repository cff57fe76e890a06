using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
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

    /// <summary>
    /// The newest release the feed carries that was published by <paramref name="publishedBy"/>, or
    /// null when there is none. The read is bounded by <see cref="LicensingConfig.AppcastFetchTimeout"/>;
    /// a failed read or an unreadable feed throws.
    /// </summary>
    public static async Task<AppcastEntry?> LatestAsync(DateTime publishedBy, CancellationToken cancel = default)
    {
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancel);
        limit.CancelAfter(LicensingConfig.AppcastFetchTimeout);
        var feed = await Fetch(AppInfo.AppcastFeedUrl, limit.Token);
        return Parse(feed).Where(e => e.PubDate <= publishedBy).OrderByDescending(e => e.PubDate).FirstOrDefault();
    }

    /// <summary>Sparkle's namespace, which the feed's version elements and attributes live in.</summary>
    private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";

    /// <summary>
    /// The feed's items that name a short version (as an element or on the enclosure) and carry a
    /// readable pubDate; items missing either are skipped.
    /// </summary>
    internal static AppcastEntry[] Parse(byte[] feed)
    {
        using var stream = new System.IO.MemoryStream(feed);
        var doc = XDocument.Load(stream);
        return doc.Descendants("item").Select(item =>
        {
            var version = (string?)item.Element(Sparkle + "shortVersionString")
                          ?? (string?)item.Element("enclosure")?.Attribute(Sparkle + "shortVersionString");
            var date = (string?)item.Element("pubDate");
            return version is not null && date is not null
                   && DateTime.TryParse(date, CultureInfo.InvariantCulture,
                       DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var published)
                ? new AppcastEntry(version.Trim(), published)
                : null;
        }).OfType<AppcastEntry>().ToArray();
    }
}

/// <summary>The newest release the feed carries: its short version and its publication date.</summary>
public sealed record AppcastEntry(string ShortVersion, DateTime PubDate);
