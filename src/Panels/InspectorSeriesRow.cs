using System.Text.Json.Nodes;
using System.Windows.Media;

namespace StratumWin.Panels;

/// <summary>A static row in the series table — name, default color, field count.</summary>
public readonly record struct InspectorSeriesRow(string Key, string Display, Color Default, int Fields, JsonObject DefaultStyle);
