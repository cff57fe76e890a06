using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Native;

namespace StratumWin.Model;

/// <summary>
/// One analysis the app can run: its key, its name, its kind and whether it
/// is implemented.
/// </summary>
/// <remarks>
/// Declared as a record for equality and value semantics, so modes compare
/// by value, not reference.
/// </remarks>
public sealed record AnalysisMode(string Key, string Name, AnalysisKind Kind, bool Implemented = false)
{
    /// <summary>
    /// The display-facing name, derived from <see cref="Name"/>.
    /// </summary>
    public string DisplayName => ModeDisplayName.Of(Name);
}

/// <summary>
/// The one table of analysis modes.
/// </summary>
public static class Analyses
{
    /// <summary>
    /// Grid keeps Implemented false, unlike every other entry.
    /// </summary>
    public static readonly AnalysisMode Grid = new("grid", "grid", AnalysisKind.Datasheet);

    /// <summary>
    /// The report modes of the Analyze menu, in catalogue order.
    /// </summary>
    public static readonly AnalysisMode[] AnalyzeTop = {
        new("summary", "Summary", AnalysisKind.Report, Implemented: true),
        new("frequencies", "Frequencies", AnalysisKind.Report, Implemented: true),
        new("missingData", "Missing Data", AnalysisKind.Report, Implemented: true),
        new("correlation", "Correlation", AnalysisKind.Report, Implemented: true),
        new("contingencyTable", "Contingency Table", AnalysisKind.Report, Implemented: true),
        new("differences", "Differences", AnalysisKind.Report, Implemented: true),
        new("twoSample", "Two Sample Comparison", AnalysisKind.Report, Implemented: true),
        new("anova", "One-Way ANOVA", AnalysisKind.Report, Implemented: true),
        new("anova2", "Two-Way ANOVA", AnalysisKind.Report, Implemented: true),
        new("manova", "MANOVA", AnalysisKind.Report, Implemented: true),
        new("repeatedMeasures", "Repeated Measures", AnalysisKind.Report, Implemented: true),
        new("regression", "Regression", AnalysisKind.Report, Implemented: true),
        new("modelComparison", "Model Comparison", AnalysisKind.Report, Implemented: true),
        new("results", "Results", AnalysisKind.Report, Implemented: true),
        new("reliability", "Reliability", AnalysisKind.Report, Implemented: true),
        new("pca", "PCA", AnalysisKind.Report, Implemented: true),
        new("correspondence", "Correspondence Analysis", AnalysisKind.Report, Implemented: true),
        new("processCapability", "Process Capability", AnalysisKind.Report, Implemented: true),
    };

    /// <summary>The chart families, each with its modes in catalogue order.</summary>
    public static readonly (string Family, AnalysisMode[] Modes)[] ChartFamilies =
    {
        ("Comparison", new[] {
            new AnalysisMode("boxWhisker", "Box-Whisker", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("barChart", "Bar Chart", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("dotPlot", "Dot Plot", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("dumbbell", "Dumbbell", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("slopegraph", "Slopegraph", AnalysisKind.Charts, Implemented: true),
        }),
        ("Distribution", new[] {
            new AnalysisMode("histogram", "Histogram", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("density", "Density", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("violin", "Violin", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("dotStrip", "Dot Strip", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("ecdf", "ECDF", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("qqPlot", "Q-Q Plot", AnalysisKind.Charts, Implemented: true),
        }),
        ("Relationship", new[] {
            new AnalysisMode("scatter", "Scatter", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("bubble", "Bubble", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("trend", "Trend", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("heatmap", "Heatmap", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("contourPlot", "Contour Plot", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("regressionPlot", "Regression Plot", AnalysisKind.Charts, Implemented: true),
        }),
        ("Counts & Composition", new[] {
            new AnalysisMode("mosaic", "Mosaic", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("pie", "Pie", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("treemap", "Treemap", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("pareto", "Pareto", AnalysisKind.Charts, Implemented: true),
        }),
        ("Multivariate", new[] {
            new AnalysisMode("parallelPlot", "Parallel Plot", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("biplot", "PCA Biplot", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("scree", "PCA Scree Plot", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("correspondenceMap", "Correspondence Map", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("reliabilityPlot", "Reliability Plot", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("clustering", "Clustering", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("decisionTree", "Decision Tree", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("randomForest", "Random Forest", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("boostedTrees", "Boosted Trees", AnalysisKind.Charts, Implemented: true),
        }),
        ("Control Charts", new[] {
            new AnalysisMode("xbarChart", "X-bar Chart", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("imrChart", "I-MR Chart", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("pChart", "P Chart", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("cChart", "C Chart", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("ewmaChart", "EWMA Chart", AnalysisKind.Charts, Implemented: true),
            new AnalysisMode("cusumChart", "CUSUM Chart", AnalysisKind.Charts, Implemented: true),
        }),
    };

    /// <summary>The montage chart mode, as one constant instead of a
    /// "montage" literal per consumer.</summary>
    public static readonly AnalysisMode Montage =
        new("montage", "Montage", AnalysisKind.Charts, Implemented: true);

    /// <summary>The text card chart mode, as one constant instead of an id
    /// literal per consumer.</summary>
    public static readonly AnalysisMode TextCard =
        new("text", "Text", AnalysisKind.Charts, Implemented: true);

    /// <summary>Modes kept out of the menus: cards opened only from a parent analysis.</summary>
    public static readonly AnalysisMode[] HiddenChildModes = {
        new("clusterCenters", "Cluster Centers", AnalysisKind.Report, Implemented: true),
    };

    /// <summary>Modes reached only through a workflow.</summary>
    public static readonly AnalysisMode[] WorkflowOnlyModes = { };

    /// <summary>Sorts modes by their display text, ignoring case.</summary>
    public static IEnumerable<AnalysisMode> InMenuOrder(IEnumerable<AnalysisMode> modes, Func<AnalysisMode, string>? display = null)
    {
        // Without a caller's display function the menu sorts by DisplayName, not by Name.
        display ??= m => m.DisplayName;
        // The sort follows the current UI culture and is stable, so entries whose text ties keep
        // their catalogue order.
        return modes.OrderBy(display, StringComparer.CurrentCultureIgnoreCase);
    }

    /// <summary>The Analyze menu: the top list in menu order.</summary>
    public static IEnumerable<AnalysisMode> AnalyzeMenu(Func<AnalysisMode, string>? display = null) =>
        InMenuOrder(AnalyzeTop, display);

    /// <summary>Every chart mode of every family, in family order.</summary>
    public static IEnumerable<AnalysisMode> AllChartModes()
    {
        // Families yield in array order and modes in their listed order, so "Comparison" charts
        // come first.
        foreach (var (_, modes) in ChartFamilies)
            foreach (var mode in modes)
                yield return mode;
    }

    /// <summary>Every mode in the catalogue.</summary>
    public static IEnumerable<AnalysisMode> AllModes()
    {
        // Each mode appears once, so ByKey and ByName do not depend on this order.
        yield return Grid;
        foreach (var mode in AnalyzeTop) yield return mode;
        foreach (var mode in AllChartModes()) yield return mode;
        yield return Montage;
        yield return TextCard;
        foreach (var mode in HiddenChildModes) yield return mode;
        foreach (var mode in WorkflowOnlyModes) yield return mode;
    }

    /// <summary>The first mode with this key, or null.</summary>
    public static AnalysisMode? ByKey(string key)
    {
        foreach (var mode in AllModes())
        {
            // Keys compare by ordinal, case-sensitive equality, so "Anova" finds nothing; an
            // unknown or empty key returns null rather than throwing.
            if (mode.Key == key) return mode;
        }
        return null;
    }

    /// <summary>The first mode with this name, or null.</summary>
    public static AnalysisMode? ByName(string name)
    {
        // Names are matched against Name, not DisplayName, so a lookup by the text shown in a menu
        // can miss when ModeDisplayName.Of changes it.
        foreach (var mode in AllModes())
        {
            // Ordinal comparison: "one-way anova" will not find "One-Way ANOVA".
            if (mode.Name == name) return mode;
        }
        return null;
    }
}
