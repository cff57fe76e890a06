/*
 * Data shapes for a repeated-measures analysis: a within-subject factor, the saved configuration,
 * a draft in progress, a column choice and a computed design view. They hold no logic. Every
 * property is settable and starts non-null, apart from the two nullable message strings, so a
 * property left unset (for example, absent from JSON) reads as empty rather than null.
 */
using System.Text.Json.Serialization;

namespace StratumWin.Native;

/// <summary>
/// Levels and LevelNames are kept separately; nothing here keeps the count and the list in step.
/// </summary>
public sealed class RepeatedMeasuresFactor {
    public string Name { get; set; } = "";
    public int Levels { get; set; } = 0;
    public List<string> LevelNames { get; set; } = [];
}

public sealed class RepeatedMeasuresConfig {
    public List<RepeatedMeasuresFactor> WithinFactors { get; set; } = [];
    public List<string> CellColumns { get; set; } = [];
    public List<string> BetweenFactors { get; set; } = [];
    public List<string> Corrections { get; set; } = [];
    public bool ShowSphericity { get; set; } = false;
    public bool ShowDescriptives { get; set; } = false;
    /// <summary>
    /// ShowFactors is the only flag that starts on.
    /// </summary>
    public bool ShowFactors { get; set; } = true;
}

public sealed class RepeatedMeasuresDraft {
    public List<RepeatedMeasuresFactor> Factors { get; set; } = [];
    public List<string> Cells { get; set; } = [];
}

public sealed class RepeatedMeasuresColumnChoice {
    public string Name { get; set; } = "";
    public string Label { get; set; } = "";
}

public sealed class RepeatedMeasuresDesign {
    public List<string> Cells { get; set; } = [];
    public List<string> CellLabels { get; set; } = [];
    /// <summary>
    /// CellCount is stored apart from Cells and CellLabels, and nothing here ties them to each
    /// other.
    /// </summary>
    public int CellCount { get; set; } = 0;
    public int GridRowCount { get; set; } = 0;
    public List<string> GridRowLabels { get; set; } = [];
    public List<string> GridColumnLabels { get; set; } = [];
    public List<string> LevelNamesTexts { get; set; } = [];
    /// <summary>
    /// These two start null, unlike the other members of this class.
    /// </summary>
    public string? FailureMessage { get; set; }
    public string? AssignmentWarning { get; set; }
    /// <summary>
    /// Starts as a fresh factor with an empty name, zero levels and no level names.
    /// </summary>
    public RepeatedMeasuresFactor NextFactor { get; set; } = new();
    public bool CanAddFactor { get; set; }
    public bool CanRemoveFactor { get; set; }
    public int LevelMin { get; set; } = 0;
    public int LevelMax { get; set; } = 0;
    public int MaxCells { get; set; } = 0;
    public List<RepeatedMeasuresColumnChoice> Choices { get; set; } = [];
}
