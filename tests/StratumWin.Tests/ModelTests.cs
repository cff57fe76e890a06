/*
 * Checks stored-file reading and writing, first-run tokens, the tour JSON parsers, measurement
 * entry and preference-scope routing, each on literal input. AtomicFile runs against a temporary
 * directory that the constructor creates and Dispose removes, so each case sees only its own
 * files. The measurement test pins the invariant culture and restores it afterwards.
 */
using System.Globalization;
using StratumWin.Model;
using StratumWin.Storage;
using Xunit;

namespace StratumWin.Tests;

/// <summary>Stored files, the first-run token, the tour parsers and the enum names callers rely on.
/// Preferences itself is not built here: its initialisers read EngineConstants (the native engine).</summary>
public class ModelTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "stratum-model-" + Guid.NewGuid().ToString("N"));

    public ModelTests() => Directory.CreateDirectory(_dir);

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void ReadJson_TellsAbsentFromDamagedFromPresent()
    {
        var path = Path.Combine(_dir, "recents.json");
        // A missing file reads as Absent, with no value.
        var absent = AtomicFile.ReadJson<List<string>>(path);
        Assert.Equal(StoredFileState.Absent, absent.State);
        Assert.Null(absent.Value);

        // An empty file, malformed JSON and a literal null all read as Failed with no value, and
        // none of them is flagged Unavailable.
        foreach (var damaged in new[] { "", "{not json", "null" })
        {
            File.WriteAllText(path, damaged);
            var failed = AtomicFile.ReadJson<List<string>>(path);
            Assert.Equal(StoredFileState.Failed, failed.State);
            Assert.Null(failed.Value);
            Assert.False(failed.Unavailable);
        }

        // A leading byte-order mark is accepted, and the stored order is kept.
        File.WriteAllText(path, "\uFEFF[\"/b.stratum\",\"/a.stratum\"]");
        var present = AtomicFile.ReadJson<List<string>>(path);
        Assert.Equal(StoredFileState.Present, present.State);
        Assert.Equal(new[] { "/b.stratum", "/a.stratum" }, present.Value);

        // A file moved aside as unreadable keeps the next launch from passing for a first run.
        File.Move(path, path + AtomicFile.QuarantineSuffix);
        Assert.Equal(StoredFileState.Failed, AtomicFile.ReadJson<List<string>>(path).State);
    }

    [Fact]
    public void AtomicWrite_ReplacesWholeLeavesNoScratchAndSparesAnUnreadFile()
    {
        // The sub directory does not exist yet, so the write must create it.
        var path = Path.Combine(_dir, "sub", "prefs.json");
        AtomicFile.WriteJson(path, new List<string> { "one" });
        File.WriteAllText(path + AtomicFile.QuarantineSuffix, "old damaged copy");
        AtomicFile.WriteJson(path, new List<string> { "two" });
        Assert.Equal(new[] { "two" }, AtomicFile.ReadJson<List<string>>(path).Value);
        // The save cleared the quarantine sibling and left no scratch file behind.
        Assert.Equal(new[] { path }, Directory.GetFiles(Path.Combine(_dir, "sub")));

        // Once the file is marked unread, a write throws and the stored content stays. The finally
        // block restores the mark.
        AtomicFile.MarkUnread(path);
        try
        {
            Assert.Throws<StratumFileWriteException>(() => AtomicFile.WriteJson(path, new List<string> { "defaults" }));
            Assert.Equal("[\"two\"]", File.ReadAllText(path));
        }
        finally { AtomicFile.MarkReadable(path); }
    }

    [Fact]
    public void FirstRunToken_RoundTripsAndUnknownIsUnchosen()
    {
        // Every choice round-trips through its token. Null and an enum name that is not a token
        // both read as no choice.
        foreach (var choice in Enum.GetValues<FirstRunFlow.Choice>())
            Assert.Equal(choice, FirstRunFlow.ChoiceFromToken(FirstRunFlow.ChoiceToken(choice)));
        Assert.Null(FirstRunFlow.ChoiceFromToken(null));
        Assert.Null(FirstRunFlow.ChoiceFromToken("OwnData"));
    }

    [Fact]
    public void GuidedTourParsers_ReadTheEngineJsonAndEmptyOnAnythingElse()
    {
        // The second spot's anchor becomes its AnchorId, while the first spot has none and uses
        // its hint.
        var steps = GuidedTour.ParseSteps(
            "[{\"token\":\"look\",\"railLabel\":\"Look\",\"showing\":\"grid\",\"spots\":[" +
            "{\"hint\":\"sidebar\",\"action\":\"open\",\"actionLabel\":\"Open\"}," +
            "{\"hint\":\"h2\",\"action\":\"\",\"actionLabel\":\"\",\"anchor\":\"card\"}]}]");
        var step = Assert.Single(steps);
        Assert.Equal(("look", "Look", "grid"), (step.Token, step.RailLabel, step.Showing));
        Assert.Equal(new[] { "sidebar", "card" }, step.Spots.Select(s => s.AnchorId));
        // Hint and action are joined by a bar and spots by a newline, so an empty action still
        // leaves h2| behind.
        Assert.Equal("sidebar|open\nh2|", GuidedTour.SpotsSignature(step.Spots));

        var copy = Assert.Single(GuidedTour.ParseCopy("[{\"step\":\"look\",\"title\":\"T\",\"subtitle\":\"S\"}]"));
        Assert.Equal(new GuidedTour.Copy("look", "T", "S"), copy);
        var section = Assert.Single(GuidedTour.ParseCatalog("[{\"title\":\"Compare\",\"modes\":[\"anova\",\"twoSample\"]}]"));
        Assert.Equal(new[] { "anova", "twoSample" }, section.Modes);

        // A formula example needs both a and b, otherwise the result is null. The list parsers
        // return empty on empty, malformed or non-array input.
        Assert.Equal(("x", "x * 2"), GuidedTour.ParseFormulaExample("{\"a\":\"x\",\"b\":\"x * 2\"}"));
        Assert.Null(GuidedTour.ParseFormulaExample("{\"a\":\"x\"}"));
        Assert.Null(GuidedTour.ParseFormulaExample("null"));
        Assert.Null(GuidedTour.ParseFormulaExample(""));
        Assert.Empty(GuidedTour.ParseSteps(""));
        Assert.Empty(GuidedTour.ParseCopy("{broken"));
        Assert.Empty(GuidedTour.ParseCatalog("{}"));
    }

    [Fact]
    public void MeasurementField_ReadsCultureNumbersOnly()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            // Surrounding spaces are trimmed, but a unit suffix, empty text or NaN gives null.
            Assert.Equal(2.5, MeasurementFieldEdit.Read(" 2.5 "));
            Assert.Null(MeasurementFieldEdit.Read(""));
            Assert.Null(MeasurementFieldEdit.Read("2.5 in"));
            Assert.Null(MeasurementFieldEdit.Read("NaN"));
            double committed = 0;
            // Commit returns false for abc. For 3 it returns true and passes 3 to the callback.
            Assert.False(new MeasurementFieldEdit(2).Commit("abc", v => committed = v));
            Assert.True(new MeasurementFieldEdit(2).Commit("3", v => committed = v));
            Assert.Equal(3, committed);
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void EnumAliases_RouteAndRefreshAsTheCallersExpect()
    {
        // General never marks a card stale; Appearance (Interface) reaches every card.
        Assert.False(PreferenceRefresh.Affects(PreferenceScope.General, CardContent.Chart | CardContent.Report | CardContent.Grid));
        Assert.True(PreferenceRefresh.Affects(PreferenceScope.Interface, CardContent.None));
        // The main window's Chart/Report content and the mode kinds meet the Graphics/Numbers/Typography scopes.
        Assert.True(PreferenceRefresh.Affects(PreferenceScope.Graphics, CardContent.Chart));
        // Scopes are matched against both CardContent flags and AnalysisKind values. Numbers meets
        // report content but not the chart kind.
        Assert.True(PreferenceRefresh.Affects(PreferenceScope.Chart, AnalysisKind.Chart));
        Assert.True(PreferenceRefresh.Affects(PreferenceScope.Numbers, CardContent.Report));
        Assert.True(PreferenceRefresh.Affects(PreferenceScope.Typography, AnalysisKind.Data));
        Assert.False(PreferenceRefresh.Affects(PreferenceScope.Numbers, AnalysisKind.Chart));
    }
}
