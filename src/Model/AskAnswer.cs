using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Model;

/// <summary>
/// One answer turn's card, decoded from JSON.
/// </summary>
public sealed class AskAnswer
{
    /// <summary>The refusal text, when the question was declined.</summary>
    [JsonPropertyName("refusal")] public string? Refusal { get; set; }
    /// <summary>
    /// No JsonPropertyName here; Parse matches "cards" only because it turns on case-insensitive
    /// names.
    /// </summary>
    public List<AskCard> Cards { get; set; } = new();

    /// <summary>The root calculation kinds that were built.</summary>
    public List<string>? Built { get; set; }

    /// <summary>Whether a choice was offered; null when unspecified.</summary>
    public bool? Offered { get; set; }

    /// <summary>
    /// Sent as a free string; the trailing note lists the two values seen, and nothing here checks
    /// for them.
    /// </summary>
    [JsonPropertyName("stepKind")] public string? StepKind { get; set; } // addColumn | addDecorator
    [JsonPropertyName("stepDetail")] public string? StepDetail { get; set; }

    /// <summary>The interpreter's one-line read of the user's intent.</summary>
    [JsonPropertyName("intent")] public string? Intent { get; set; }

    /// <summary>The picks that were pruned from the plan.</summary>
    public List<string> PrunedPicks { get; set; } = new();

    /// <summary>Reason identifiers parallel to <see cref="PrunedPicks"/>.</summary>
    public List<string> PrunedReasons { get; set; } = new();

    /// <summary>The columns the answer completed.</summary>
    public List<string> CompletedColumns { get; set; } = new();

    /// <summary>The answer's one-line account of what it did.</summary>
    [JsonPropertyName("say")] public string? Say { get; set; }

    /// <summary>Whether a longer explanation is available.</summary>
    [JsonPropertyName("explain")] public bool Explain { get; set; }

    /// <summary>Whether the answer asks the user something further.</summary>
    [JsonPropertyName("ask")] public bool Ask { get; set; }

    /// <summary>The reply options, one complete question each.</summary>
    public List<string> Replies { get; set; } = new();

    /// <summary>Optional openers parallel to <see cref="Replies"/>.</summary>
    public List<string> ReplyOpens { get; set; } = new();

    /// <summary>The plain-language report of the turn.</summary>
    [JsonPropertyName("turnLine")] public string? TurnLine { get; set; }

    /// <summary>Plans held until the user taps their reply.</summary>
    public List<AskPendingPlan> Pending { get; set; } = new();

    /// <summary>
    /// Returns null rather than "[]" when nothing is pending, so callers can tell an empty plan
    /// list apart by a null check alone.
    /// </summary>
    public string? PendingJson() => Pending.Count == 0 ? null : JsonSerializer.Serialize(Pending);

    /// <summary>Every card the answer offers.</summary>
    public IEnumerable<AskCard> ChooserCards
    {
        // Yields every card unfiltered and in order, and reads Cards lazily on each enumeration.
        get
        {
            foreach (var card in Cards) yield return card;
        }
    }

    /// <summary>Decode the answer's JSON, or null when it is empty or
    /// malformed.</summary>
    public static AskAnswer? Parse(string json)
    {
        // Null, empty or whitespace-only input returns null before the serializer runs.
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            // A JSON literal null also yields null; errors other than JsonException are not caught
            // and reach the caller.
            return JsonSerializer.Deserialize<AskAnswer>(json,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException) { return null; }
    }
}

/// <summary>The answer of the continuation after a doubt: where the work
/// stands, where the hand-off runs, and an optional plan held for a tap.</summary>
public sealed class AskAfterDoubt
{
    /// <summary>An embedded answer, when one is carried.</summary>
    public AskAnswer? Answer { get; set; }

    /// <summary>A plan held for a tap; null when none.</summary>
    [JsonPropertyName("plan")] public string? Plan { get; set; }

    /// <summary>
    /// Same contract as AskAnswer.Parse: blank or malformed input gives null, and names match
    /// regardless of case.
    /// </summary>
    public static AskAfterDoubt? Parse(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            return JsonSerializer.Deserialize<AskAfterDoubt>(json,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException) { return null; }
    }

    /// <summary>Where the work stands; "book" by default.</summary>
    [JsonPropertyName("after")] public string After { get; set; } = "book";

    /// <summary>Where the hand-off step runs.</summary>
    [JsonPropertyName("handOff")] public string HandOff { get; set; } = "";

    /// <summary>The doubt being answered.</summary>
    [JsonPropertyName("doubt")] public string Doubt { get; set; } = "";

    /// <summary>The plain-language reply the hand-off names.</summary>
    [JsonPropertyName("line")] public string Line { get; set; } = "";
}

/// <summary>One pending plan: the reply text and the plan it runs.</summary>
public sealed class AskPendingPlan
{
    /// <summary>
    /// A missing "reply" or "plan" leaves an empty string, never null.
    /// </summary>
    [JsonPropertyName("reply")] public string Reply { get; set; } = "";
    [JsonPropertyName("plan")] public string Plan { get; set; } = "";
}

/// <summary>What comes back for a follow-up: the cards already present, a
/// line, and the analysis. An empty or malformed body reads as an empty
/// run.</summary>
public sealed class AskFollowUpRun
{
    /// <summary>
    /// Never returns null: empty or malformed input, or a JSON null, gives a fresh run with empty
    /// Cards and Line.
    /// </summary>
    public static AskFollowUpRun Parse(string? json)
    {
        // Unlike the other Parse methods, whitespace-only input is not caught here; it reaches the
        // serializer and is turned into an empty run by the catch.
        if (string.IsNullOrEmpty(json)) return new AskFollowUpRun();
        // Default options: names match case-sensitively, so "cards" must be written in PascalCase
        // as "Cards" to bind; "line" and "analysis" bind through their attributes.
        try { return JsonSerializer.Deserialize<AskFollowUpRun>(json) ?? new AskFollowUpRun(); }
        catch (JsonException) { return new AskFollowUpRun(); }
    }

    /// <summary>
    /// With default options this binds only to a property named exactly "Cards".
    /// </summary>
    public List<string> Cards { get; set; } = new();

    /// <summary>The one plain-language line the reply prints.</summary>
    [JsonPropertyName("line")] public string Line { get; set; } = "";
    /// <summary>
    /// Null when absent, unlike Line, which defaults to an empty string.
    /// </summary>
    [JsonPropertyName("analysis")] public string? Analysis { get; set; }
}
