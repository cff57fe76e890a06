using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Model;

namespace StratumWin;

/// <summary>
/// The registry behind the click-to-explain layer: elements
/// self-nominate with <see cref="Hints.IdProperty"/>, and each
/// registered id has a label and a help text.
/// </summary>
internal static partial class HintCatalog
{
    private static Dictionary<string, (string Label, string Help)> _map;
    private static Dictionary<string, (string Label, string Help)> Map
    {
        get
        {
            // Loaded on first access. Load must assign _map, or this getter returns null.
            if (_map is null) Load();
            return _map;
        }
    }
    /// <summary>Fills the map from the engine's localised hint catalog (a JSON object of hint id to
    /// its text, or to its label and help); an unreadable catalog leaves it empty.</summary>
    private static void Load()
    {
        var map = new Dictionary<string, (string Label, string Help)>();
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(Native.StratumNative.HintCatalogJson());
            foreach (var entry in doc.RootElement.EnumerateObject())
            {
                var e = entry.Value;
                string Read(string name) => e.TryGetProperty(name, out var v) ? v.GetString() ?? "" : "";
                // A hint is either its text alone or a label with its help text.
                map[entry.Name] = e.ValueKind == System.Text.Json.JsonValueKind.String
                    ? ("", e.GetString() ?? "")
                    : e.ValueKind == System.Text.Json.JsonValueKind.Object ? (Read("label"), Read("help")) : ("", "");
            }
        }
        catch (System.Text.Json.JsonException) { }
        _map = map;
    }

    /// <summary>The label and help registered for a hint id.</summary>
    internal static bool TryGet(string id, out (string Label, string Help) hint)
    {
        hint = default;
        return id != null && Map.TryGetValue(id, out hint);
    }
}
