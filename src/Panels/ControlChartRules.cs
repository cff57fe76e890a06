using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StratumWin.Panels;

/// <summary>The rules under the control chart panel's settings, apart from the panel so they run
/// without a window or the engine.</summary>
internal static class ControlChartRules
{
    /// <summary>The run-length map (a JSON object keyed by rule number) with one rule set to
    /// <paramref name="k"/>; an empty or unreadable map starts afresh.</summary>
    internal static string WithRunLength(string map, int rule, int k)
    {
        JsonObject lengths;
        try { lengths = JsonNode.Parse(string.IsNullOrEmpty(map) ? "{}" : map) as JsonObject ?? new JsonObject(); }
        catch (JsonException) { lengths = new JsonObject(); }
        lengths[rule.ToString(CultureInfo.InvariantCulture)] = k;
        return lengths.ToJsonString();
    }
}
