using System.Text.Json;

namespace StratumWin.Model;

public sealed partial class ChooserSeed
{
    /// <summary>The "options" list of the asked object; empty when it is missing, malformed or not a
    /// list. A fresh list each call, so a caller may change it.</summary>
    private List<string> AskedOptions() =>
        AskedObject().TryGetValue("options", out var options) && options.ValueKind == JsonValueKind.Array
            ? options.EnumerateArray().Where(o => o.ValueKind == JsonValueKind.String).Select(o => o.GetString()!).ToList()
            : [];

    /// <summary>Decodes the engine's seed: <c>outcome</c>, <c>split</c>, <c>secondFactor</c> and
    /// <c>partner</c> names, and <c>measures</c> in the shape <see cref="MeasuresJson"/> sends back (a
    /// bare array, or <c>{"names":[…],"asked":{…}}</c>). Empty or malformed JSON gives an empty seed.</summary>
    public static ChooserSeed Parse(string? json)
    {
        var seed = new ChooserSeed();
        if (string.IsNullOrEmpty(json)) return seed;
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return seed;
            var root = doc.RootElement;
            seed.Outcome = Text(root, "outcome");
            seed.Split = Text(root, "split");
            seed.SecondFactor = Text(root, "secondFactor");
            seed.Partner = Text(root, "partner");
            if (root.TryGetProperty("measures", out var measures))
            {
                var names = measures;
                if (measures.ValueKind == JsonValueKind.Object)
                {
                    measures.TryGetProperty("names", out names);
                    if (measures.TryGetProperty("asked", out var asked) && asked.ValueKind == JsonValueKind.Object)
                        seed.AskedJson = asked.GetRawText();
                }
                if (names.ValueKind == JsonValueKind.Array)
                    seed.Measures = NamesFromJson(names.GetRawText());
            }
        }
        catch (JsonException) { return new ChooserSeed(); }
        return seed;
    }

    private static string Text(JsonElement root, string name) =>
        root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString()! : "";
}
