namespace StratumWin.Native;

/// <summary>One function of the formula library: its signature and summary, its category, and the column kinds it applies to.</summary>
public sealed class FormulaFunctionEntry { public string Name { get; set; } = ""; public string Signature { get; set; } = ""; public string Summary { get; set; } = ""; public string Category { get; set; } = ""; public string CategoryLabel { get; set; } = ""; public List<string> Applies { get; set; } = []; }

/// <summary>A formula tried against the data: ok, or why not, and the first values it gives.</summary>
public sealed class FormulaPreviewResult { public bool Ok { get; set; } public string Error { get; set; } = ""; public List<string> Preview { get; set; } = []; }

/// <summary>The reply to a committed column add.</summary>
public sealed class AddColumnResult { public bool Ok { get; set; } public string Error { get; set; } = ""; }
