/*
 * Holds the saved settings of the two-sample t-test dialog as plain properties with starting
 * values and no logic. A new instance has the Student test, variance test, difference, Cohen's d,
 * count, mean and standard deviation switches on.
 */
using System.Collections.Generic;

namespace StratumWin.Native;

/// <summary>Persistent defaults for the two-sample t-test dialog.</summary>
public sealed class TwoSampleDefaults
{
    public string GroupColumn { get; set; } = "";
    public string GroupLevelI { get; set; } = "";
    public string GroupLevelII { get; set; } = "";
    public int AltHyp { get; set; }
    public int NormTest { get; set; }

    public int VarianceMode { get; set; }
    public bool PairData { get; set; }
    public string PairColumn { get; set; } = "";
    /// <summary>
    /// Holds 95 on a percent scale, not the fraction 0.95.
    /// </summary>
    public double ConfidencePercent { get; set; } = 95;
    public double TestValue { get; set; }
    public bool ShowStudent { get; set; } = true;
    public bool ShowVarianceTest { get; set; } = true;
    public bool ShowWilcoxon { get; set; }
    public bool ShowDifference { get; set; } = true;
    public bool ShowCohenD { get; set; } = true;
    public bool ShowHedgesG { get; set; }
    public bool ShowTOST { get; set; }
    /// <summary>
    /// EquivalenceLower and EquivalenceUpper both start at 0, so they form an empty interval until
    /// set.
    /// </summary>
    public double EquivalenceLower { get; set; }
    public double EquivalenceUpper { get; set; }
    public bool ShowCount { get; set; } = true;
    public bool ShowMean { get; set; } = true;
    public bool ShowMedian { get; set; }
    public bool ShowSEM { get; set; }
    public bool ShowStdDev { get; set; } = true;
    public bool ShowVariance { get; set; }
    public bool ShowNorm { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<string> Params { get; set; } = new();
    public bool SwapGroups { get; set; }
    public bool Transposed { get; set; }
}
