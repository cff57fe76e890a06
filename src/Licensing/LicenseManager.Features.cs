using System;
using System.Collections.Generic;
using StratumWin.Model;

namespace StratumWin.Licensing;

// Which analyses and features the licence in force enables.
public sealed partial class LicenseManager
{
    /// <summary>
    /// The features in force: every feature for a provisional trial, else those the verified
    /// entitlement grants.
    /// </summary>
    private HashSet<LicenseFeature> Features =>
        ProvisionalActive ? new HashSet<LicenseFeature>(Enum.GetValues<LicenseFeature>())
        : _entitlement?.FeatureSet ?? new HashSet<LicenseFeature>();

    /// <summary>
    /// Whether the feature is open. Only a Licensed gate limits features; the other gates limit the
    /// whole app (outputs through <see cref="RequireUnlock"/>, the rest through the gate window).
    /// </summary>
    public bool IsFeatureEnabled(LicenseFeature feature) =>
        Gate.Kind != LicenseGate.GateKind.Licensed || Features.Contains(feature);

    /// <summary>Whether the licence enables the analysis (its feature, when it needs one).</summary>
    public bool IsEnabled(AnalysisMode mode) => FeatureFor(mode) is not { } feature || IsFeatureEnabled(feature);

    /// <summary>True when new covariates are locked: the zone is empty and ANCOVA is not licensed.</summary>
    public bool LocksNewCovariates(ICollection<string> current) =>
        AnalysisModeEntitlement.LocksNewCovariates(current, IsFeatureEnabled(LicenseFeature.Ancova));

    /// <summary>
    /// The feature an analysis needs, by its key where a feature names it, else by its chart family
    /// (control charts, or charts); null for the modes no feature names.
    /// </summary>
    internal static LicenseFeature? FeatureFor(AnalysisMode mode)
    {
        LicenseFeature? named = mode.Key switch
        {
            "summary" => LicenseFeature.SummaryReports,
            "frequencies" => LicenseFeature.DescriptiveStatistics,
            "missingData" => LicenseFeature.MissingData,
            "correlation" => LicenseFeature.Correlation,
            "contingencyTable" => LicenseFeature.ContingencyTables,
            "anova" => LicenseFeature.AnovaOneWay,
            "anova2" => LicenseFeature.AnovaTwoWay,
            "manova" => LicenseFeature.Manova,
            "repeatedMeasures" => LicenseFeature.RepeatedMeasures,
            "regression" or "modelComparison" or "regressionPlot" => LicenseFeature.Regression,
            "reliability" or "reliabilityPlot" => LicenseFeature.Reliability,
            "pca" or "biplot" or "scree" => LicenseFeature.Pca,
            "correspondence" or "correspondenceMap" => LicenseFeature.CorrespondenceAnalysis,
            "clustering" or "clusterCenters" => LicenseFeature.Clustering,
            "randomForest" => LicenseFeature.RandomForest,
            "decisionTree" or "boostedTrees" => LicenseFeature.DataMining,
            "processCapability" => LicenseFeature.ControlCharts,
            _ => null,
        };
        if (named is not null) return named;
        foreach (var (family, modes) in Analyses.ChartFamilies)
            if (Array.Exists(modes, m => m.Key == mode.Key))
                return family == "Control Charts" ? LicenseFeature.ControlCharts : LicenseFeature.Charts;
        return null;
    }
}
