using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using StratumWin.Model;

namespace StratumWin.Model;

/// <summary>What an opened chooser starts from: every measure the data offers, plus the analysis already asked
/// for.</summary>
public sealed partial class ChooserSeed
{
    public List<string> Measures
    {
        get => measures;
        set => measures = value;
    }
    public string AskedJson { get; set; } = "";
    public bool CompareModels
    {
        // Reads the "options" list inside the asked JSON; a missing, malformed or non-list entry
        // counts as off.
        get => AskedOptions().Contains("compareModels");
        set
        {
            var options = AskedOptions();
            // Setting the value it already has leaves AskedJson untouched, so its text is not
            // re-serialized for nothing.
            if (value == options.Contains("compareModels")) return;
            if (value) options.Add("compareModels"); else options.Remove("compareModels");
            var widget = AskedObject().ToDictionary(kv => kv.Key, kv => (object)kv.Value);
            widget["options"] = options;
            // Clearing the last option from an ask that held nothing else returns to the empty
            // string, so MeasuresJson falls back to the bare array.
            AskedJson = (!value && widget.Count == 1 && options.Count == 0)
                ? ""
                : JsonSerializer.Serialize(widget);
        }
    }
    private Dictionary<string, JsonElement> AskedObject()
    {
        // Empty or unparseable asked JSON reads as an empty object rather than throwing.
        if (AskedJson.Length == 0) return [];
        try { return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(AskedJson) ?? []; }
        catch (JsonException) { return []; }
    }
    /// <summary>The chooser's Data argument: names beside the asks already chosen. A bare array while there's
    /// no ask.</summary>
    public string MeasuresJson => AskedJson.Length == 0
        ? JsonSerializer.Serialize(Measures)
        : "{\"names\":" + JsonSerializer.Serialize(Measures) + ",\"asked\":" + AskedJson + "}";

    public string Outcome { get; set; } = "";
    public string Split { get; set; } = "";
    public string SecondFactor { get; set; } = "";
    public string Partner { get; set; } = "";
    // The arguments the engine posted, decoded. JsonSerializer, not string splitting: a name is free to
    // hold braces and commas.
    public static List<string> NamesFromJson(string json) => NamesFromJsonKeepingBlanks(json)
        .Where(n => !string.IsNullOrEmpty(n)).ToList();
    // Names keep their position, so a blank among them is a real entry.
    public static List<string> NamesFromJsonKeepingBlanks(string json)
    {
        // Null, empty or malformed JSON yields an empty list, never an exception.
        if (string.IsNullOrEmpty(json)) return [];
        try { return JsonSerializer.Deserialize<List<string>>(json) ?? []; }
        catch (JsonException) { return []; }
    }
    private List<string> measures = new List<string>();
}
