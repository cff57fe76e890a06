using System.Text.Json;

namespace StratumWin.Model;

public static partial class GuidedTour
{
    /// <summary>The engine's tour JSON: camelCase names, read case-insensitively.</summary>
    private static readonly JsonSerializerOptions TourJson = new(JsonSerializerDefaults.Web);

    /// <summary>The stops, in the engine's order; empty for an empty or unreadable reply.</summary>
    internal static IReadOnlyList<Step> ParseSteps(string json) =>
        ParseList<StepWire>(json).Select(s => new Step(s.Token ?? "", s.RailLabel ?? "", s.Showing ?? "",
            (s.Spots ?? []).Select(p => new Spot(p.Hint ?? "", p.Action ?? "", p.ActionLabel ?? "", p.Anchor ?? ""))
                .ToList())).ToList();

    /// <summary>The narrator copy per step; empty for an empty or unreadable reply.</summary>
    internal static IReadOnlyList<Copy> ParseCopy(string json) =>
        ParseList<CopyWire>(json).Select(c => new Copy(c.Step ?? "", c.Title ?? "", c.Subtitle ?? "")).ToList();

    /// <summary>The catalogue's sections; empty for an empty or unreadable reply.</summary>
    internal static IReadOnlyList<CatalogSection> ParseCatalog(string json) =>
        ParseList<CatalogWire>(json).Select(c => new CatalogSection(c.Title ?? "", c.Modes ?? [])).ToList();

    /// <summary>The example pair <c>{"a":…,"b":…}</c>; null when the reply is empty, null,
    /// unreadable or lacks either side.</summary>
    internal static (string a, string b)? ParseFormulaExample(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            return JsonSerializer.Deserialize<FormulaWire>(json, TourJson) is { A: { } a, B: { } b } ? (a, b) : null;
        }
        catch (JsonException) { return null; }
    }

    private static List<T> ParseList<T>(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return [];
        try { return JsonSerializer.Deserialize<List<T>>(json, TourJson) ?? []; }
        catch (JsonException) { return []; }
    }

    private sealed record SpotWire(string? Hint, string? Action, string? ActionLabel, string? Anchor);
    private sealed record StepWire(string? Token, string? RailLabel, string? Showing, List<SpotWire>? Spots);
    private sealed record CopyWire(string? Step, string? Title, string? Subtitle);
    private sealed record CatalogWire(string? Title, List<string>? Modes);
    private sealed record FormulaWire(string? A, string? B);
}
