using System.Collections.Generic;

namespace StratumWin.Controls;

/// <summary>One statistic: its raw key, its display text, and how its level is shown.</summary>
public sealed record StatLeafVM(string Raw, string Display, bool QPercent, bool Confidence = false, string LevelPrefix = "", string LevelSuffix = "");

/// <summary>A statistics group: its key, its label, and the statistics it holds.</summary>
public sealed record StatGroupVM(string Group, string Label, IReadOnlyList<StatLeafVM> Leaves);
