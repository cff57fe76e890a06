using System.Collections.Generic;

namespace StratumWin.Model;

/// <summary>
/// The third-party works the app links against, with their licence texts as resources. Every production-linked
/// dependency is listed here.
/// </summary>
public sealed record ThirdPartyLicense(string Component, string Version, string License, string Resource)
{
    /// <summary>The licence and its version — "MIT · 2.88.8".</summary>
    public string Display => $"{License} · {Version}";

    /// <summary>The licence text, read from the embedded resource named by <see cref="Resource"/>.
    /// Throws when this build carries no such resource.</summary>
    public string Text
    {
        get
        {
            using var stream = typeof(ThirdPartyLicense).Assembly.GetManifestResourceStream(Resource)
                ?? throw new System.InvalidOperationException(
                    $"The licence text '{Resource}' for {Component} is not embedded in this build.");
            using var reader = new System.IO.StreamReader(stream);
            return reader.ReadToEnd();
        }
    }
}

/// <summary>
/// Shown in this order. A "—" version means none is recorded; Display then reads like "BSD-3-Clause
/// · —".
/// </summary>
public static class ThirdPartyLicenses
{
    /// <summary>
    /// Resource names the embedded licence text; each must match a resource, or that credit has no
    /// text to show.
    /// </summary>
    public static readonly IReadOnlyList<ThirdPartyLicense> All =
    [
        new("SkiaSharp",            "2.88.8", "MIT",                "SkiaSharp-LICENSE"),
        new("Skia",                 "—",      "BSD-3-Clause",       "Skia-LICENSE"),
        new("WinSparkle",           "—",      "MIT (+ Expat, OpenSSL)", "WinSparkle-COPYING"),
        new("DocumentFormat.OpenXml", "3.1.0","MIT",                "OpenXml-LICENSE"),
        new(".NET Runtime",         "8.0",    "MIT",                "DotNetRuntime-LICENSE"),
        new("Swift runtime",        "—",      "Apache-2.0 w/ Exception", "SwiftRuntime-LICENSE"),
        new("SQLite",               "—",      "Public Domain",      "SQLite-BLESSING"),
    ];
}
