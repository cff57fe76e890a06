/*
 * Checks Loc's printf-style filling and its enum labels, and BridgeError's rendering of the
 * engine's JSON messages. An identity translator is used so that keys come back as written. The
 * Fill test pins the invariant culture, because integer grouping follows the current culture, and
 * restores the culture in finally.
 */
using System.Globalization;
using StratumWin.Native;
using Xunit;

namespace StratumWin.Tests;

/// <summary>Filling the program's words and rendering the bridge's structured messages.</summary>
public class LocTests
{
    [Fact]
    public void Fill_PlacesEachArgumentAndGroupsIntegers()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            // %lld groups digits, so 1234 becomes 1,234. %2$@ takes the second argument, %% leaves
            // one percent sign, and a placeholder with no argument stays as written.
            Assert.Equal("1,234 of 5 selected", Loc.Fill("%lld of %lld selected", 1234, 5));
            Assert.Equal("Drill Down to Scatter — b vs. a", Loc.Fill("Drill Down to Scatter — %@ vs. %@", "b", "a"));
            Assert.Equal("y then x, 100%", Loc.Fill("%2$@ then %1$@, 100%%", "x", "y"));
            Assert.Equal("Version %@", Loc.Fill("Version %@"));
            Assert.Equal("3: x", Loc.T("{0}: {1}", 3, "x"));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void EnumLabel_SplitsHumpsAndCapitalises()
    {
        Assert.Equal("Filled square", Loc.EnumLabel("filledSquare"));
        Assert.Equal("", Loc.EnumLabel(""));
    }

    [Fact]
    public void OpMessage_RendersReplyEnvelopeOrBareMessage_NullOtherwise()
    {
        Func<string, string> t = s => s;
        // A message may sit in an ok:false reply, stand bare, or be wrapped as localized. A nested
        // message argument is rendered first and put in its slot.
        Assert.Equal("Column x already exists",
            BridgeError.RenderOpMessage("{\"ok\":false,\"error\":\"e\",\"message\":{\"key\":\"Column %@ already exists\",\"args\":[\"x\"]}}", t));
        Assert.Equal("3 rows", BridgeError.RenderOpMessage("{\"key\":\"%lld rows\",\"args\":[{\"int\":3}]}", t));
        Assert.Equal("Row 2 of Sheet: bad",
            BridgeError.RenderOpMessage("{\"kind\":\"localized\",\"message\":{\"key\":\"Row %lld of %@\",\"args\":[2,{\"message\":{\"key\":\"Sheet: %@\",\"args\":[\"bad\"]}}]}}", t));
        Assert.Equal("raw detail", BridgeError.RenderOpMessage("{\"kind\":\"diagnostic\",\"text\":\"raw detail\"}", t));
        Assert.Null(BridgeError.RenderOpMessage("{\"ok\":true}", t));
        Assert.Null(BridgeError.RenderOpMessage("not json", t));
        // Notes render in order. The key %lld dropped translates to N:%lld dropped before 1 is
        // filled in, and a reply without notes yields an empty list.
        Assert.Equal(new[] { "N:1 dropped", "kept" },
            BridgeError.RenderNotes("{\"ok\":true,\"notes\":[{\"key\":\"%lld dropped\",\"args\":[1]},\"kept\"]}", s => s.StartsWith('%') ? "N:" + s : s));
        Assert.Empty(BridgeError.RenderNotes("{\"ok\":true}", t));
    }
}
