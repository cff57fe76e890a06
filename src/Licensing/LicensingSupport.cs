using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using StratumWin.Licensing.Internal;

namespace StratumWin.Licensing;

/// <summary>File names of the licence cache.</summary>
internal static class CacheFileHelpers
{
    /// <summary>The app's folder under LocalAppData, the same one the install flags use.</summary>
    internal const string AppDataFolderName = "Stratum";
    internal const string LicenseCacheFileName = "license-cache.json";
}

/// <summary>Names the licence shares with Windows.</summary>
internal static class LicenseInterop
{
    /// <summary>The Credential Manager target the licence key is stored under.</summary>
    internal const string LicenseCredentialTarget = LicensingConfig.CredentialTarget;
}

/// <summary>The HTTP client licensing reads through.</summary>
internal static class Http
{
    internal static HttpClient Shared => SharedHttp.Client;
}

/// <summary>The marketing-consent default at the EULA: opted in only where the law lets it start so.</summary>
internal static class MarketingConsent
{
    /// <summary>The current region's two-letter code, sent with the consent.</summary>
    internal static string Region
    {
        get
        {
            try { return RegionInfo.CurrentRegion.TwoLetterISORegionName; }
            catch (ArgumentException) { return ""; }
        }
    }

    /// <summary>Opt-out consent is the default in the United States only; everywhere else it starts unticked.</summary>
    internal static bool DefaultOptInForCurrentRegion => Region == "US";
}

/// <summary>What the EULA form says when accepting failed.</summary>
internal static class EulaToDisplay
{
    /// <summary>The block's own message (or a general one) and where to ask for help.</summary>
    internal static string StatusText(LicenseBlock block, string supportEmail)
    {
        var what = string.IsNullOrWhiteSpace(block.Message)
            ? Loc.T("The license agreement could not be accepted.")
            : block.Message;
        return what + " " + Loc.T("If this persists, write to {0}.", supportEmail);
    }
}

/// <summary>The EULA's plain text as a small styled HTML page for the document view.</summary>
internal static class MarkdownToHtml
{
    /// <summary>
    /// Blank lines separate paragraphs; a line starting with '#' is a heading. Everything is
    /// HTML-escaped, so the text can carry no markup of its own.
    /// </summary>
    internal static string StyledDocument(string markdown)
    {
        var sb = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><style>"
            + "body{font-family:'Segoe UI',Arial,sans-serif;font-size:13px;line-height:1.45;margin:12px;color:#222}"
            + "h1,h2,h3{font-size:15px;margin:14px 0 6px}p{margin:0 0 10px}</style></head><body>");
        foreach (var block in markdown.Replace("\r\n", "\n").Split("\n\n", StringSplitOptions.RemoveEmptyEntries))
        {
            var text = block.Trim();
            if (text.Length == 0) continue;
            if (text.StartsWith('#'))
                sb.Append("<h3>").Append(WebUtility.HtmlEncode(text.TrimStart('#').Trim())).Append("</h3>");
            else
                sb.Append("<p>").Append(WebUtility.HtmlEncode(text).Replace("\n", "<br>")).Append("</p>");
        }
        return sb.Append("</body></html>").ToString();
    }
}

/// <summary>Opens licensing pages (checkout, portal, download) in the default browser.</summary>
internal static class LicensingBrowser
{
    /// <summary>A browser that cannot be started is not an error the licence can act on, so it is ignored.</summary>
    internal static void Open(string url)
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception) { }
    }
}
