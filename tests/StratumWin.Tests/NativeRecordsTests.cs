/*
 * Exercises the parsers that turn the engine's JSON replies into document records, and the
 * workflow DTOs read with Dataset.JsonOpts. Each parser is checked on a well-formed reply and on
 * missing, empty or malformed input, where it yields an empty or "asks nothing" result instead of
 * throwing. The workflow checks serialize what was deserialized and compare the text, so a form
 * must survive the round trip exactly.
 */
using System.Text.Json;
using StratumWin.Native;
using Xunit;

namespace StratumWin.Tests;

/// <summary>The readers of the document replies (tabs, alias groups, delete and rebuild questions)
/// and the workflow forms carried back to the engine.</summary>
public class NativeRecordsTests
{
    [Fact]
    public void DocumentTabs_ReadsTheTabsAndFallsBackToEmpty()
    {
        var tabs = DocumentTabs.Parse("""
            {"current":"b","tables":[{"key":"a","name":"Alpha","hasRecipe":false},
                                     {"key":"b","name":"Beta","hasRecipe":true,"rebuildRefusal":"gone"}]}
            """);
        Assert.Equal("b", tabs.Current);
        Assert.Equal(new[] { "a", "b" }, tabs.Tables.Select(t => t.Key));
        Assert.True(tabs.Tables[1].HasRecipe);
        // An absent refusal stays null: a rebuild is offered only then.
        Assert.Null(tabs.Tables[0].RebuildRefusal);
        Assert.Equal("gone", tabs.Tables[1].RebuildRefusal);
        // StripDescriptor writes a header line, then one tab line per table in order. It tags the
        // table whose key matches Current with [current] and a table with HasRecipe with [made
        // from another]; Alpha has neither tag.
        Assert.Equal("strip: shown\ntab: Alpha\ntab: Beta [current] [made from another]", tabs.StripDescriptor());

        // A reply without a tables array still parses, and gives an empty list rather than null.
        Assert.Empty(DocumentTabs.Parse("""{"current":"a"}""").Tables);
        // Null text, a JSON null and unparsable text all return the one shared DocumentTabs.Empty,
        // so a failed reply can be recognised by reference.
        Assert.Same(DocumentTabs.Empty, DocumentTabs.Parse(null));
        Assert.Same(DocumentTabs.Empty, DocumentTabs.Parse("null"));
        Assert.Same(DocumentTabs.Empty, DocumentTabs.Parse("{not json"));
    }

    [Fact]
    public void AliasGroups_ReadTheCardsAndGiveNoGroupsOnABadReply()
    {
        var groups = AliasGroup.ParseList("""
            [{"key":"t2","name":"Sales","cards":[{"id":"c1","mode":"scatter","title":"Sales: x by y"}]},
             {"key":"t3","name":"Empty"}]
            """);
        Assert.Equal(2, groups.Count);
        // Assert.Equal against a freshly built AliasCard passes only if AliasCard compares by
        // value.
        Assert.Equal(new AliasCard("c1", "scatter", "Sales: x by y"), Assert.Single(groups[0].Cards));
        // A group with no cards property gets an empty card list, not null.
        Assert.Empty(groups[1].Cards);

        Assert.Empty(AliasGroup.ParseList(""));
    }

    [Fact]
    public void DeleteQuestion_AsksOnlyWhenItHasLines()
    {
        var q = DeleteQuestion.Parse("""{"title":"Delete Sales?","lines":["3 cards use it","A merge reads it"]}""");
        Assert.True(q.Asks);
        Assert.Equal("Delete Sales?", q.Title);
        Assert.Equal(2, q.Lines.Count);

        // Asks depends on the lines alone: a title with an empty or missing lines array, or a null
        // reply, asks nothing.
        Assert.False(DeleteQuestion.Parse("""{"title":"Delete Sales?","lines":[]}""").Asks);
        Assert.False(DeleteQuestion.Parse("""{"title":"Delete Sales?"}""").Asks);
        Assert.False(DeleteQuestion.Parse(null).Asks);
    }

    [Fact]
    public void RebuildQuestion_ReadsTheSnakeCaseKindAndTheWorkflowGates()
    {
        var q = RebuildQuestion.Parse("""
            {"kind":"filter_changed","name":"Sales","message":"The filter changed.","writes":["out.csv"],
             "workflow":{"readsFromDisk":true,"callsCode":false,"file":"w.stratum-wf","id":"w1"}}
            """);
        Assert.Equal(RebuildQuestion.Kinds.FilterChanged, q.Kind);
        Assert.Equal("Sales", q.Name);
        Assert.Equal(new[] { "out.csv" }, q.Writes);
        // The workflow object maps onto RebuildWorkflowGates in the order readsFromDisk,
        // callsCode, file, id.
        Assert.Equal(new RebuildWorkflowGates(true, false, "w.stratum-wf", "w1"), q.Workflow);

        Assert.Equal(RebuildQuestion.Kinds.EditsReplaced, RebuildQuestion.Parse("""{"kind":"edits_replaced"}""").Kind);
        // An empty reply still yields a question whose Writes is an empty list, so callers can
        // enumerate it without a null check.
        var none = RebuildQuestion.Parse("");
        Assert.Equal(RebuildQuestion.Kinds.None, none.Kind);
        Assert.Empty(none.Writes);
        // An unknown kind is an unreadable reply: nothing is asked.
        Assert.Equal(RebuildQuestion.Kinds.None, RebuildQuestion.Parse("""{"kind":"exploded"}""").Kind);
    }

    [Fact]
    public void WorkflowForms_GoBackToTheEngineUnchanged()
    {
        // The options the workflow readers use.
        var opts = Dataset.JsonOpts;
        const string form = """{"kind":"filter","parts":[{"column":"Age","op":"atLeast","value":18}],"negate":false}""";

        var open = JsonSerializer.Deserialize<WorkflowRuleOpenDto>("""{"ok":true,"form":""" + form + "}", opts)!;
        // Form is written back with the same key order and number format it arrived in; the next
        // line shows that WorkflowAskFormDto also keeps them when it is read directly.
        Assert.Equal(form, JsonSerializer.Serialize(open.Form, opts));
        Assert.Equal(form, JsonSerializer.Serialize(JsonSerializer.Deserialize<WorkflowAskFormDto>(form, opts), opts));

        // Setup and dataset handles are 64-bit numbers: nothing above 32 bits may be lost.
        var setup = JsonSerializer.Deserialize<WorkflowCardSetupDto>("""{"ok":true,"setup":140737488355328,"dataset":4294967297}""", opts)!;
        // 140737488355328 is 2^47 and 4294967297 is 2^32 + 1, so cutting either to 32 bits would
        // give 0 and 1 and fail here.
        Assert.Equal(140737488355328L, (long)setup.Setup);
        Assert.Equal(4294967297L, (long)setup.Dataset);
    }
}
