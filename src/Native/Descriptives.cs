using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Native;

/// <summary>
/// Three fields are preformatted strings handed to the engine as they are: two CSV lists and a
/// picks JSON.
/// </summary>
public readonly record struct SummaryQuery(
    string ParamsCsv, string SubgroupsCsv, string PicksJson,
    bool FormatParamRow, bool FormatSubgroupRow, bool FormatStatCol, int WeightCol);

/// <summary>
/// One picked statistic: its registry id (<see cref="Stat"/>) and - for a LEVELED base
/// (Q1, Q3, Q9; bridge Rule 2) - the quantile level (0..1). <see cref="Level"/> is
/// null for non-leveled stats; the cell self-copies <see cref="Stat"/> and ignores
/// <see cref="Level"/> there. Mirror of v2 SummaryPick.
/// </summary>
public sealed record SummaryPick(string Stat, double? Level)
{
    /// <summary>One-call JSON (the bridge's StatPickItem shape): {"stat":"<id>","level":<L?>}.</summary>
    public static string ToJson(IEnumerable<SummaryPick> picks) =>
        JsonSerializer.Serialize(picks, Dataset.JsonOpts);

    /// <summary>
    /// Null, empty, or a JSON null literal all yield an empty list, so callers can iterate without
    /// null checks.
    /// </summary>
    public static List<SummaryPick> FromJson(string? json) =>
        string.IsNullOrEmpty(json) ? [] : JsonSerializer.Deserialize<List<SummaryPick>>(json, Dataset.JsonOpts) ?? [];

    /// <summary>Display name: the engine ledger string (v2 "identical to v1's").
    /// At "auto" it appends the level actually used - the displayed level IS the
    /// computed one (bridge Rule 19).</summary>
    public string DisplayName => Dataset.SummaryStatDisplayName(Stat, Level);
}
