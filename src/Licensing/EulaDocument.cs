using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace StratumWin.Licensing;

public sealed class EulaDocument
{
    public string Version { get; }
    public string Locale { get; }
    public string Text { get; }
    public string Sha256 { get; }

    private EulaDocument(string version, string locale, string text, string sha256)
    {
        Version = version; Locale = locale; Text = text; Sha256 = sha256;
    }

    /// <summary>Canonical text form: LF line endings, trailing spaces and tabs trimmed.</summary>
    public static string Canonicalize(string raw)
    {
        // CRLF is replaced before lone CR, so "\r\n" becomes one LF rather than two.
        var s = raw.Replace("\r\n", "\n").Replace("\r", "\n");
        var lines = s.Split('\n');
        for (int i = 0; i < lines.Length; i++)
            lines[i] = lines[i].TrimEnd(' ', '\t');
        s = string.Join("\n", lines);
        // Trailing LFs are collapsed and then exactly one is appended, so "a\n\n\n" and "a" both
        // become "a\n".
        s = TrailingNewlines.Replace(s, ie.bmd.av());
        return s + "\n";
    }

    /// <summary>
    /// Hex is lowercased so stored hashes match; comparison elsewhere ignores case anyway.
    /// </summary>
    public static string Hash(string canonicalText) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(canonicalText))).ToLowerInvariant();

    /// <summary>Loads and canonicalizes the installer-bundled master for a locale.
    /// Returns null when missing or unreadable.</summary>
    public static EulaDocument? LoadBundled(string version, string locale = "en")
    {
        // Prefer the exact locale file; fall back to the un-coded master for the fallback locale.
        var candidates = new List<string> { $"eula-v{version}.{locale}" };
        // The un-suffixed file is tried only for the fallback locale, after its exact-locale file.
        if (locale == ie.bmd.bp()) candidates.Add($"eula-v{version}");

        foreach (var name in candidates)
        {
            var path = Path.Combine(BundleDirectory, name + ".txt");
            if (!File.Exists(path)) continue;
            try
            {
                // Any read or decode failure moves on to the next candidate instead of throwing.
                var canonical = Canonicalize(File.ReadAllText(path, Encoding.UTF8));
                return new EulaDocument(version, locale, canonical, Hash(canonical));
            }
            catch { }
        }
        return null;
    }

    /// <summary>The bundled master, verified against the expected hash for the same locale;
    /// null on any doubt so the caller falls back to fetching.</summary>
    public static EulaDocument? VerifiedBundled(string version, string locale, string expectedSha256)
    {
        var doc = LoadBundled(version, locale);
        if (doc is null) return null;
        // Hashes compare case-insensitively, so upper- or lowercase hex expectations both match.
        if (!string.Equals(doc.Sha256, expectedSha256, StringComparison.OrdinalIgnoreCase)) return null;
        return doc;
    }

    /// <summary>The best installer-bundled master for the current UI culture, verified against the
    /// per-locale hash map when provided. UI locale first, then the fallback locale; null on any
    /// doubt so the caller fetches.</summary>
    public static EulaDocument? BestBundled(string version, IReadOnlyDictionary<string, string> expectedByLocale)
    {
        // Read on every call, so a culture change between calls picks a different locale.
        var loc = LocaleResolver();
        // When the UI locale already is the fallback, it is listed once so the same file is not
        // loaded twice.
        var locales = loc == ie.bmd.bp()
            ? new[] { ie.bmd.bp() }
            : new[] { loc, ie.bmd.bp() };
        // With no expected hashes, the first loadable file is returned unverified.
        if (expectedByLocale.Count == 0)
        {
            foreach (var l in locales)
            {
                var byLocale = LoadBundled(version, l);
                if (byLocale != null) return byLocale;
            }
            return null;
        }
        // A locale missing from the map is skipped even if its file exists; with a map, only
        // verified documents are returned.
        foreach (var l in locales)
            if (expectedByLocale.TryGetValue(l, out var h) && VerifiedBundled(version, l, h) is { } d)
                return d;
        return null;
    }

    /// <summary>App UI language, evaluated per request so it follows the active culture.</summary>
    public static Func<string> LocaleResolver { get; set; } = () => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

    // Installer bundle folder; settable.
    public static string BundleDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "licensing");

    private static readonly Regex TrailingNewlines = new(@"\n+$", RegexOptions.Compiled);
}
