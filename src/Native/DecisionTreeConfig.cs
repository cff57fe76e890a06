/*
 * Holds the Decision Tree task options as plain settable properties with starting values and no
 * logic. ComplexityParameter starts at 0.01, which lies between the default ComplexityParameterMin
 * of 0 and ComplexityParameterMax of 1.0.
 */
namespace StratumWin.Native;

/// <summary>The Decision Tree task options.</summary>
public sealed class DecisionTreeConfig
{
    public int ResponseKind { get; set; }
    public int ResponseIdx { get; set; } = -1;
    public string PredictorsCsv { get; set; } = "";
    public int Criterion { get; set; }
    public double PreferSimple { get; set; }
    public int View { get; set; }
    public int MinNodeSize { get; set; } = 5;
    public int MaxDepth { get; set; } = 6;
    public int MaxBranches { get; set; } = 2;
    public double MinPurity { get; set; }
    public double Holdback { get; set; }
    public int Diagnostic { get; set; }
    public string ValidationColumn { get; set; } = "";
    public double ComplexityParameterMin { get; set; }
    public int ExportFit { get; set; }
    /// <summary>
    /// A bit-style int that starts at 6, unlike the other int options, which start at 0, -1 or
    /// small counts.
    /// </summary>
    public int Flags { get; set; } = 6;
    public string FocusClass { get; set; } = "";
    public double ComplexityParameter { get; set; } = 0.01;
    public double ComplexityParameterMax { get; set; } = 1.0;
    public int ComplexityParameterDigits { get; set; } = 3;
    public double TestFraction { get; set; }
}
