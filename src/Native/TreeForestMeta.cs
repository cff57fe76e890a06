/*
 * Holds the tree-model options and the metadata for Decision Tree, Random Forest and Boosted Trees
 * as property bags with starting values. The only computed members are the two IsClassification
 * getters, which are derived from Kind. DecisionTreeDiagOpt is shared by both metadata types for
 * their diagnostic option lists.
 */
using System.Collections.Generic;

namespace StratumWin.Native;

/// <summary>Decision Tree task metadata.</summary>
public sealed class DecisionTreeMeta
{
    public bool HasResponse { get; set; }
    public bool ResponseIsNumeric { get; set; }
    /// <summary>
    /// Starts at -1, so IsClassification reads false until Kind is set to 0.
    /// </summary>
    public int Kind { get; set; } = -1;          // 0=classification
    public List<DecisionTreeFocusChoice> FocusClassChoices { get; set; } = new();
    public List<DecisionTreeDiagOpt> Diagnostics { get; set; } = new();
    public int NodeCount { get; set; }
    public string FitFailure { get; set; } = "";
    public List<string> Warnings { get; set; } = new();
    /// <summary>
    /// Computed from Kind on every read and never stored, so it always agrees with Kind.
    /// </summary>
    public bool IsClassification => Kind == 0;
}

/// <summary>
/// A Value with a separate display Label, so the shown text can change without changing the stored
/// value.
/// </summary>
public sealed class DecisionTreeFocusChoice
{
    public string Value { get; set; } = "";
    public string Label { get; set; } = "";
}

/// <summary>
/// Pairs an int Index with its Label; the list of these is used by both DecisionTreeMeta and
/// EnsembleMeta.
/// </summary>
public sealed class DecisionTreeDiagOpt
{
    public int Index { get; set; }
    public string Label { get; set; } = "";
}

/// <summary>The Random Forest task options.</summary>
public sealed class RandomForestConfig
{
    public int ResponseKind { get; set; }
    public int ResponseIdx { get; set; } = -1;
    public string PredictorsCsv { get; set; } = "";
    public int NumTrees { get; set; } = 100;
    public int View { get; set; }
    public int Diagnostic { get; set; }
    public int MinNodeSize { get; set; } = 5;
    /// <summary>
    /// Starts at 1.0, the same starting value as Subsample in the boosted-trees options.
    /// </summary>
    public double SampleFraction { get; set; } = 1.0;
    public int ImportanceMode { get; set; }
    public int Mtry { get; set; }
    public int MaxDepth { get; set; }
    /// <summary>
    /// Starts at -1 rather than 0, while TreeIndex below starts at 1.
    /// </summary>
    public int PdpPredictorIdx { get; set; } = -1;
    public int TreeIndex { get; set; } = 1;
    public string ValidationColumn { get; set; } = "";
    public double ValidationFraction { get; set; }
    public double TestFraction { get; set; }
    public int HeldOutFlags { get; set; }
}

/// <summary>The Boosted Trees task options.</summary>
public sealed class BoostedTreesConfig
{
    public int ResponseKind { get; set; }
    public int ResponseIdx { get; set; } = -1;
    public string PredictorsCsv { get; set; } = "";
    public int NumTrees { get; set; } = 100;
    public int View { get; set; }
    public int Diagnostic { get; set; }
    /// <summary>
    /// Starts at 0.1, with MaxDepth at 3 here, whereas the decision tree option starts MaxDepth at
    /// 6.
    /// </summary>
    public double LearningRate { get; set; } = 0.1;
    public int MaxDepth { get; set; } = 3;
    public int MinNodeSize { get; set; } = 5;
    public double Subsample { get; set; } = 1.0;
    public int Loss { get; set; }
    public int PdpPredictorIdx { get; set; } = -1;
    public int TreeIndex { get; set; } = 1;
    public string ValidationColumn { get; set; } = "";
    public double ValidationFraction { get; set; }
    public double TestFraction { get; set; }
    public int HeldOutFlags { get; set; }
    /// <summary>
    /// Present only in the boosted-trees options and not in the random-forest options.
    /// </summary>
    public string ValidationSummary { get; set; } = "";
}

/// <summary>Tree ensemble metadata: diagnostic plot options and class levels.</summary>
public sealed class EnsembleMeta
{
    public bool HasResponse { get; set; }
    public bool ResponseIsNumeric { get; set; }
    public int Kind { get; set; } = -1;
    public int TreeCount { get; set; }
    public List<DecisionTreeDiagOpt> Diagnostics { get; set; } = new();
    public List<string> ClassLabels { get; set; } = new();
    public string FitFailure { get; set; } = "";
    public bool Fitted { get; set; }
    public string NoTreesMessage { get; set; } = "";
    /// <summary>
    /// An int that starts at 62 rather than 0.
    /// </summary>
    public int DisplayFlags { get; set; } = 62;
    public string PdpPredictor { get; set; } = "";
    /// <summary>
    /// Follows the same rule as DecisionTreeMeta: true only when Kind is 0.
    /// </summary>
    public bool IsClassification => Kind == 0;
}
