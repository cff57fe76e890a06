/*
 * Holds the saved dialog settings and report containers for the one-way ANOVA, correlation,
 * two-way ANOVA, repeated-measures and MANOVA tasks. Every type is a sealed set of auto-properties
 * with initial values and no methods, so each instance is only a bag of values for other code to
 * fill and read. List properties start empty rather than null, so a fresh instance can be
 * enumerated without a null check.
 */
using System.Collections.Generic;

namespace StratumWin.Native;

/// <summary>Persistent defaults for the One-Way ANOVA dialog.</summary>
public sealed class AnovaDefaults
{
    public List<string> Responses { get; set; } = new();
    public bool Robust { get; set; }
    public bool Transposed { get; set; }
    public string ByVariable { get; set; } = "";
    public List<string> SubGroups { get; set; } = new();
    /// <summary>
    /// Starts at 1, the same default as the two-way ANOVA and MANOVA settings.
    /// </summary>
    public int MinGroupSize { get; set; } = 1;
    public bool ShowMeans { get; set; } = true;
    public bool ShowLevene { get; set; }
    /// <summary>
    /// Held as free text rather than an enum, so any string is accepted here; it starts as
    /// "median".
    /// </summary>
    public string LeveneCenter { get; set; } = "median";
    public bool ShowTukey { get; set; }
    public bool ShowWelch { get; set; }
    public bool ShowGamesHowell { get; set; }
    public bool ShowDunn { get; set; }
    public List<string> EffectSizes { get; set; } = new();
    /// <summary>
    /// Holds 95 rather than 0.95, which matches the percent scale of ConfidencePercent in the
    /// two-sample defaults.
    /// </summary>
    public double PostHocConfidence { get; set; } = 95;

    public List<string> Covariates { get; set; } = new();
    public string LsMeansAdjustment { get; set; } = "";
}

/// <summary>Persistent defaults for the Correlations dialog.</summary>
public sealed class CorrelationDefaults
{
    public List<string> Columns { get; set; } = new();
    /// <summary>
    /// Method, Correction, CellContents and Deletion are plain int codes that all start at 0.
    /// </summary>
    public int Method { get; set; }
    public bool HighlightP { get; set; }
    public int Correction { get; set; }
    public int CellContents { get; set; }
    public int Deletion { get; set; }
}

/// <summary>Persistent defaults for the Two-Way ANOVA dialog.</summary>
public sealed class Anova2Defaults
{
    public List<string> Responses { get; set; } = new();
    public List<string> Factors { get; set; } = new();
    public bool Robust { get; set; }
    /// <summary>
    /// Starts true, unlike Robust, so a new instance has the interaction switched on.
    /// </summary>
    public bool Interaction { get; set; } = true;
    public int MinGroupSize { get; set; } = 1;
    /// <summary>
    /// A text key that starts as "typeIII" and is not checked against any fixed set here.
    /// </summary>
    public string SsType { get; set; } = "typeIII";
    public bool ShowCellMeans { get; set; } = true;

    public List<string> Covariates { get; set; } = new();
    public string LsMeansAdjustment { get; set; } = "";
}

/// <summary>The Repeated Measures results report.</summary>
public sealed class RepeatedMeasuresReport
{
    /// <summary>
    /// Banner and EmptyMessage have no initializer, so they stay null until something assigns them.
    /// </summary>
    public string? Banner { get; set; }
    public List<AnovaSection> Sections { get; set; } = [];
    public string? EmptyMessage { get; set; }
}

/// <summary>One sphericity-correction key with its display label.</summary>
public sealed class RepeatedMeasuresCorrection
{
    /// <summary>
    /// Raw is the correction key and Label is its display text, so the two can differ without
    /// changing the key.
    /// </summary>
    public string Raw { get; set; } = "";
    public string Label { get; set; } = "";
}

/// <summary>Report vocabulary for the repeated-measures output.</summary>
public sealed class RepeatedMeasuresVocabulary
{
    public string FactorsLabel { get; set; } = "";
    public string SphericityLabel { get; set; } = "";
    public string DescriptivesLabel { get; set; } = "";

    /// <summary>
    /// Starts as an empty collection expression, so it holds no key and label pairs until it is
    /// filled.
    /// </summary>
    public List<RepeatedMeasuresCorrection> Corrections { get; set; } = [];
}

/// <summary>Persistent defaults for the MANOVA dialog.</summary>
public sealed class ManovaDefaults
{
    public List<string> Responses { get; set; } = new();
    public bool Robust { get; set; }
    public List<string> SubGroups { get; set; } = new();
    public int MinGroupSize { get; set; } = 1;
    /// <summary>The multivariate-statistic checkboxes that are on.</summary>
    public List<string> Tests { get; set; } = new() { "wilks" };
    /// <summary>
    /// Starts false, like the Transposed switch in the one-way ANOVA and two-sample defaults.
    /// </summary>
    public bool Transposed { get; set; }
}
