using System.Collections.Generic;

namespace StratumWin.Native;

/// <summary>One ANOVA body section: a heading plus the table beneath it.</summary>
public sealed class AnovaSection
{
    public string Label { get; set; } = "";
    public ReportTable Table { get; set; } = new ReportTable();

    /// <summary>Stable key identifying the section independent of its display label.</summary>
    public string SectionKey { get; set; } = "";
}

/// <summary>ANOVA results: a results table rooted at the response banner, plus its body sections.</summary>
public sealed class AnovaReport
{
    /// <summary>
    /// Nullable, so a report can have no banner at all.
    /// </summary>
    public string? Banner { get; set; }
    public List<List<string>> RowKeys { get; set; } = new();
    public List<AnovaSection> Sections { get; set; } = new();
}

/// <summary>Reliability Analysis settings: the selected items, the reversed items, and the deletion mode.</summary>
public sealed class ReliabilityConfig
{
    public List<string> Items { get; set; } = new();
    public List<string> Reversed { get; set; } = new();
    /// <summary>
    /// Stored as text rather than an enum, so the persisted value is the literal "Listwise".
    /// </summary>
    public string Deletion { get; set; } = "Listwise";
    public bool Omega { get; set; }
}

/// <summary>Reliability Analysis results: either report sections or a message.</summary>
public sealed class ReliabilityReport
{
    public string? Banner { get; set; }
    /// <summary>
    /// Set when the analysis returns a message instead of sections.
    /// </summary>
    public string? Message { get; set; }
    public List<AnovaSection> Sections { get; set; } = new();
    public List<string> Items { get; set; } = new();
    /// <summary>
    /// Reversed is a list of flags and Items a list of names, so the two are expected to line up
    /// index by index.
    /// </summary>
    public List<bool> Reversed { get; set; } = new();
}

public sealed class ResultsReport
{
    public List<AnovaSection> Sections { get; set; } = new();
}
