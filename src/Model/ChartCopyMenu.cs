namespace StratumWin.Model;

using System.Collections.Generic;
using System.Linq;
using StratumWin.Native;

/// <summary>The copy-for-export menu's geometry (spiral 429): its default row is the last format
/// the user chose to save, so the act the menu serves starts one click from where it ended last
/// time.</summary>
public static class ChartCopyMenu
{
    /// <summary>What a machine whose local store cannot be read opens to — Rust's fallback,
    /// which the frozen vocabulary makes the only row a copy can mean (spiral 152).</summary>
    public const string ClipboardFallback = "PNG";

    /// <summary>The row the submenu opens to: the remembered format, or the clipboard row
    /// where the store has none. The value withholds only the ANNOUNCEMENT — the newer row
    /// still takes the keyboard land, so a first open and a remembered-stale open look alike.</summary>
    public static string HintRow(string? defaultFormat) =>
        defaultFormat is not null && Array.IndexOf(Formats, defaultFormat) >= 0
            ? defaultFormat
            : ClipboardFallback;

    /// <summary>
    /// The fallback "PNG" must stay in this list, or HintRow could return a row the menu does not
    /// have.
    /// </summary>
    public static readonly string[] Formats = ["PNG", "JPEG", "TIFF"];
}

/// <summary>How the two family buttons read at a chart's current role binding (spiral 136.4).
/// The core owns the crosswalks (Rust's ChartRoleBinding, SPEC-150); this binding keeps the
/// consumer's own column list per role, so the buttons follow what the panes hold without the
/// model learning card types.</summary>
public sealed class ChartRoleBinding(string modeRawValue)
{
    /// <summary>
    /// Each role maps to a closure rather than a list, so columns are read when asked; With
    /// replaces any earlier binding for the same role.
    /// </summary>
    private readonly string _modeRawValue = modeRawValue;
    private readonly Dictionary<string, Func<IEnumerable<string>>> _columns =
        new(StringComparer.Ordinal);

    /// <summary>Binds a role's values by reference — the closure is read when a question is
    /// asked, so a pane editing its columns faces the buttons as edited.</summary>
    public ChartRoleBinding With(string role, IReadOnlyCollection<string> columns) =>
        With(role, () => columns);

    public ChartRoleBinding With(string role, Func<IEnumerable<string>> columns)
    {
        _columns[role] = columns;
        return this;
    }

    /// <summary>The values the other mode's entry point would hold — every other role the
    /// mode would receive (its separate role feeding the other button, not this one) moves to
    /// the carried set, the target's own role included: the target takes the slot of the
    /// role it carried (842b), and what that slot held is the source family's own content —
    /// an engine structure reference, the source's Result column — never an input for the
    /// other family to plot. Drawn empty: the button checks whether the data's own type
    /// honours every role carried there (crosswalks 32–35), unknown column types counting as
    /// graphable, and an error's own message names the structure's not-yet-supported headline
    /// when the host actually draws. A static crosswalk would disable the buttons in modes
    /// the frontier does not yet separate — the same over-claiming class 815.2 existed to
    /// retire on spec swaps.</summary>
    public ISet<string> Excluded(string role)
    {
        // Gathers the column values of every role the engine excludes for this mode and role, then
        // removes the role's own values, so a value shared by both stays available.
        var into = new HashSet<string>(StringComparer.Ordinal);
        foreach (var excludedRole in EngineConstants.ExcludedRoles(_modeRawValue, role))
            Add(into, excludedRole);
        var carried = new HashSet<string>(StringComparer.Ordinal);
        Add(carried, role);
        into.ExceptWith(carried);
        return into;
    }

    private void Add(HashSet<string> into, string role)
    {
        // An unbound role, or a closure that returns null, adds nothing; empty or null column
        // names are always skipped.
        if (!_columns.TryGetValue(role, out var columns) || columns() is not { } values) return;
        foreach (var value in values)
            if (!string.IsNullOrEmpty(value)) into.Add(value);
    }
}

/// <summary>HTML clipboard (Chromium CF_HTML) marker framing for the chart copy paths.
/// Lives in Model (not Views) so the framing stays unit-testable without a WPF host; the
/// view-side caller in <c>Ask/ChartView.xaml.cs</c> remaps to <c>Clipboard.SetData</c>'s
/// output. See task-361 investigation 2026-07-12.</summary>
public static class CfHtml
{
    /// <summary>Synthetic HTML marker openers. An earlier version tried to extract the chart's own
    /// open + close tags via string search, but chart HTML carries no HTML comments (the D3
    /// renderer writes zero <c>&lt;!--</c> bytes), and <c>Build</c> returned <c>""</c> on every
    /// export attempt with the Word-side symptom "open, type a character, close, blank."</summary>
    private const string StartFragmentMarker = "<!--StartFragment-->";
    private const string EndFragmentMarker = "<!--EndFragment-->";

    /// <summary>Padded zeros byte-offset placeholder. Gecko rejects unpadded values (task-365).</summary>
    private const int OffsetDigits = 10;

    /// <summary>Builds an ASCII-safe CF_HTML payload.
    /// Returns empty when the input is empty or the framing can't be computed.</summary>
    public static string Build(string html, bool asciiOnly = true)
    {
        if (string.IsNullOrEmpty(html)) return string.Empty;

        var framed = InsertFragmentMarkers(asciiOnly ? ToAsciiReferences(html) : html);

        // Offsets are counted in UTF-8 bytes. A header measured with zero offsets has the same
        // length as the final one, because every number is padded to a fixed 10 digits.
        var dummyHeaderByteLength = System.Text.Encoding.UTF8.GetByteCount(Header(0, 0, 0, 0));

        var framedBytes = System.Text.Encoding.UTF8.GetBytes(framed);
        var startFragmentBytes = System.Text.Encoding.UTF8.GetBytes(StartFragmentMarker);
        var endFragmentBytes = System.Text.Encoding.UTF8.GetBytes(EndFragmentMarker);

        var startFragmentInFramed = IndexOf(framedBytes, startFragmentBytes);
        var endFragmentInFramed = IndexOf(framedBytes, endFragmentBytes);
        // The markers are always inserted, so a miss here means the framing could not be located
        // and the result is empty rather than wrong.
        if (startFragmentInFramed < 0 || endFragmentInFramed < 0) return string.Empty;

        var startHtml = dummyHeaderByteLength;
        var endHtml = dummyHeaderByteLength + framedBytes.Length;
        // StartFragment points just past the start marker and EndFragment at the end marker's
        // first byte, so only the content between them is the fragment. For example, with a
        // 106-byte header and the start marker at byte 12 of the framed text, StartFragment = 106
        // + 12 + 20 = 138.
        var startFragmentTotal = dummyHeaderByteLength + startFragmentInFramed
                                 + System.Text.Encoding.UTF8.GetByteCount(StartFragmentMarker);
        var endFragmentTotal = dummyHeaderByteLength + endFragmentInFramed;

        var finalizedHeader = Header(startHtml, endHtml, startFragmentTotal, endFragmentTotal);

        // If any offset needs more than 10 digits, the header grows and every offset would be
        // shifted, so the build returns empty instead.
        if (System.Text.Encoding.UTF8.GetByteCount(finalizedHeader) != dummyHeaderByteLength)
            return string.Empty;

        return finalizedHeader + framed;
    }

    private static string Header(int startHtml, int endHtml, int startFragment, int endFragment)
    {
        // The "0000000000" custom format pads to 10 digits; the invariant culture keeps locale
        // digit settings out of the header.
        string Pad(int v) => v.ToString(new string('0', OffsetDigits), System.Globalization.CultureInfo.InvariantCulture);
        return "Version:0.9\r\n"
             + "StartHTML:" + Pad(startHtml) + "\r\n"
             + "EndHTML:" + Pad(endHtml) + "\r\n"
             + "StartFragment:" + Pad(startFragment) + "\r\n"
             + "EndFragment:" + Pad(endFragment) + "\r\n";
    }

    /// <summary>Inserts the fragment markers around the HTML body content; falls back to a
    /// minimal <c>&lt;html&gt;&lt;body&gt;...</c> wrapper when the body tag is missing.</summary>
    private static string InsertFragmentMarkers(string html)
    {
        const char CloseAngle = '>';

        var bodyOpen = html.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
        // The fragment starts after the first '>' following "<body", so attributes on the body tag
        // stay outside the fragment.
        var bodyOpenClose = bodyOpen < 0 ? -1 : html.IndexOf(CloseAngle, bodyOpen);

        var bodyClose = html.LastIndexOf("</body", StringComparison.OrdinalIgnoreCase);

        // With a missing or inverted body boundary, the whole input is wrapped as the fragment.
        if (bodyOpenClose < 0 || bodyClose < 0 || bodyClose < bodyOpenClose)
        {
            // No clean body boundary — wrap with a fallback envelope.
            return "<html><body>" + StartFragmentMarker + html + EndFragmentMarker + "</body></html>";
        }

        // Only the last "</body" counts as the close, so a nested or earlier occurrence does not
        // cut the fragment short.
        return html[..(bodyOpenClose + 1)]
               + StartFragmentMarker
               + html[(bodyOpenClose + 1)..bodyClose]
               + EndFragmentMarker
               + html[bodyClose..];
    }

    /// <summary>Byte-level search for first occurrence of <c>needle</c> in <c>hay</c>; −1 if none.</summary>
    private static int IndexOf(byte[] hay, byte[] needle)
    {
        if (needle.Length == 0 || hay.Length < needle.Length) return -1;

        for (var i = 0; i <= hay.Length - needle.Length; i++)
        {
            int j;
            for (j = 0; j < needle.Length && hay[i + j] == needle[j]; j++) { }
            if (j == needle.Length) return i;
        }
        return -1;
    }

    /// <summary>Replaces non-ASCII codepoints with decimal HTML character references.
    /// Chart XAML carries tokens like <c>&#9998;</c> (pen) and <c>&#x26F6;</c> (compare-lane
    /// open-replace); raw non-ASCII bytes in the HTML clipboard fragment leaked as <c>A–</c>,
    /// <c>AЩ</c>, <c>A-</c> blocks visible in the pasted document. Emitting the codepoint as
    /// an explicit <c>&#NNNN;</c> entity keeps the source ASCII while Word decodes to the
    /// original glyph (task-365).</summary>
    private static string ToAsciiReferences(string s)
    {
        var builder = new System.Text.StringBuilder(s.Length);
        for (var i = 0; i < s.Length; i++)
        {
            var ch = s[i];
            // ASCII passes through unchanged, so in ASCII mode UTF-8 byte counts equal character
            // counts.
            if (ch < 128)
            {
                builder.Append(ch);
                continue;
            }
            int codepoint = ch;
            // UTF-16 surrogate-pair handling for chars above U+FFFF.
            if (char.IsHighSurrogate(ch) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
            {
                codepoint = char.ConvertToUtf32(ch, s[i + 1]);
                i++;
            }
            builder.Append("&#").Append(codepoint.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(';');
        }
        return builder.ToString();
    }
}
