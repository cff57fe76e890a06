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
    public static readonly AnalysisMode Grid = new("grid", "grid", AnalysisKind.Grid);
    /// <summary>
    /// Its Kind is Anova although its Name is "GLM"; AnalyzeMenu drops it by this key.
    /// </summary>
    public static readonly AnalysisMode Anova = new("anova", "GLM", AnalysisKind.Anova, Implemented: true);

    /// <summary>
    /// Declared before AnalyzeTop because static fields initialise in text order; placed after it,
    /// the Concat would meet a null array and throw at type load.
    /// </summary>
    private static readonly AnalysisMode[] AnovaSubCatalog = {
        new("anova_test", "ANOVA", AnalysisKind.Anova, Implemented: true),
        new("manova_test", "MANOVA", AnalysisKind.Anova, Implemented: true),
        new("ancova_test", "ANCOVA", AnalysisKind.Anova, Implemented: true),
        new("mancova_test", "MANCOVA", AnalysisKind.Anova, Implemented: true),
    };

    /// <summary>
    /// Built once at type load, in this order: Grid, GLM, the four ANOVA sub-modes, then the
    /// statistics modes; Grid and Anova must be declared above it or the array would hold nulls.
    /// </summary>
    public static readonly AnalysisMode[] AnalyzeTop =
        new AnalysisMode[] { Grid, Anova }
            .Concat(AnovaSubCatalog)
            .Concat(new AnalysisMode[] {
            new("mean_diff", "mean comparison", AnalysisKind.Stats, Implemented: true),
            new("wilcoxon_test", "Wilcoxon test", AnalysisKind.Stats, Implemented: true),
            new("vc_test", "Van der Corput", AnalysisKind.Stats, Implemented: true),
            new("f_test", "F-test", AnalysisKind.Stats, Implemented: true),
            new("chi_test", "χ2 test", AnalysisKind.Stats, Implemented: true),
            new("tost_test", "equivalence test", AnalysisKind.Stats, Implemented: true),
            new("fisher_test", "Fisher's exact test", AnalysisKind.Stats, Implemented: true),
            new("mcnemar_test", "McNemar's test", AnalysisKind.Stats, Implemented: true),
            new("studentized_range_test", "studentized range test", AnalysisKind.Stats, Implemented: true),
            new("g_means_test", "G-means test", AnalysisKind.Stats, Implemented: true),
            new("chauvenet_test", "Chauvenet criterion", AnalysisKind.Stats, Implemented: true),
            new("glejser_test", "Glejser test", AnalysisKind.Stats, Implemented: true),
            new("levene_test", "Levene's test", AnalysisKind.Stats, Implemented: true),
            new("durbin_watson_test", "Durbin–Watson test", AnalysisKind.Stats, Implemented: true),
            new("breusch_pagan_test", "Breusch–Pagan test", AnalysisKind.Stats, Implemented: true),
            new("white_test", "White's test", AnalysisKind.Stats, Implemented: true),
            new("kruskal_wallis_test", "Kruskal–Wallis test", AnalysisKind.Stats, Implemented: true),
            new("friedman_test", "Friedman test", AnalysisKind.Stats, Implemented: true),
            new("nemenyi_test", "Nemenyi test", AnalysisKind.Stats, Implemented: true),
            new("mood_test", "Mood's median test", AnalysisKind.Stats, Implemented: true),
            new("ks_test", "Kolmogorov–Smirnov test", AnalysisKind.Stats, Implemented: true),
            new("shapiro_test", "Shapiro–Wilk test", AnalysisKind.Stats, Implemented: true),
            new("jarque_bera_test", "Jarque–Bera test", AnalysisKind.Stats, Implemented: true),
            new("anderson_darling_test", "Anderson–Darling test", AnalysisKind.Stats, Implemented: true),
            new("lilliefors_test", "Lilliefors test", AnalysisKind.Stats, Implemented: true),
            new("dagostino_k2_test", "D'Agostino K² test", AnalysisKind.Stats, Implemented: true),
            new("adf_test", "ADF test", AnalysisKind.Stats, Implemented: true),
            new("acf_ljungbox", "lag effects", AnalysisKind.Stats, Implemented: true),
            new("exponential_smoothing", "exponential smoothing", AnalysisKind.Stats, Implemented: true),
            new("moving_average", "moving average", AnalysisKind.Stats, Implemented: true),
            new("linear_regression", "linear regression", AnalysisKind.Stats, Implemented: true),
            new("multiple_regression", "multiple regression", AnalysisKind.Stats, Implemented: true),
            new("pls_regression", "PLS regression", AnalysisKind.Stats, Implemented: true),
            new("logistic_regression", "logistic regression", AnalysisKind.Stats, Implemented: true),
            new("elastic_net_regression", "elastic net regression", AnalysisKind.Stats, Implemented: true),
            new("random_forest_regression", "random forest regression", AnalysisKind.Stats, Implemented: true),
            new("kmeans_clustering", "k-means clustering", AnalysisKind.Stats, Implemented: true),
            new("pca_decomposition", "PCA", AnalysisKind.Stats, Implemented: true),
            new("kalman_filter", "Kalman filter", AnalysisKind.Stats, Implemented: true),
            new("sprt_test", "SPRT", AnalysisKind.Stats, Implemented: true),
            new("mcmc_diagnostics", "MCMC diagnostics", AnalysisKind.Stats, Implemented: true),
            new("gelman_rubin_test", "Gelman-Rubin statistic", AnalysisKind.Stats, Implemented: true),
            new("odd_one_out", "odd one out", AnalysisKind.Stats, Implemented: true),
            new("tukey_five_number_summary", "five-number summary", AnalysisKind.Stats, Implemented: true),
            new("partial_correlation", "partial correlation", AnalysisKind.Stats, Implemented: true),
            new("cox_proportional_hazards", "survival", AnalysisKind.Stats, Implemented: true),
            new("decision_tree", "CHAID decision tree", AnalysisKind.Stats, Implemented: true),
            new("mca_analysis", "multiple correspondence analysis", AnalysisKind.Stats, Implemented: true),
            new("procrustes_test", "Procrustes test", AnalysisKind.Stats, Implemented: true),
            new("arima_forecast", "ARIMA forecast", AnalysisKind.Stats, Implemented: true),
            new("arma_sim", "ARMA simulation", AnalysisKind.Stats, Implemented: true),
            new("mann_whitney_test", "Mann–Whitney test", AnalysisKind.Stats, Implemented: true),
            new("lda_discriminant", "LDA", AnalysisKind.Stats, Implemented: true),
            new("radar_cell", "radar", AnalysisKind.Stats, Implemented: true),
        }).ToArray();

    /// <summary>
    /// Data mining modes are not part of AnalyzeTop, so AnalyzeMenu never lists them; they reach
    /// AllModes through their own loop.
    /// </summary>
    public static readonly AnalysisMode[] DataMining = {
        new("association_lift", "association lift", AnalysisKind.Stats, Implemented: true),
        new("advanced_anomaly_detection", "advanced anomaly detection", AnalysisKind.Stats, Implemented: true),
        new("hdbscan_clustering", "HDBSCAN", AnalysisKind.Stats, Implemented: true),
        new("bayesian_network", "Bayesian network", AnalysisKind.Stats, Implemented: true),
        new("naive_bayes", "naive Bayes", AnalysisKind.Stats, Implemented: true),
        new("gradient_boosting_predictor", "gradient boosting predictor", AnalysisKind.Stats, Implemented: true),
        new("random_forest_classifier", "random forest classifier", AnalysisKind.Stats, Implemented: true),
        new("svm_classifier", "SVM classifier", AnalysisKind.Stats, Implemented: true),
    };

    /// <summary>The chart families, each with its modes in catalogue order.</summary>
    public static readonly (string Family, AnalysisMode[] Modes)[] ChartFamilies =
    {
        ("1-var", new[] {
            new AnalysisMode("histogram", "histogram", AnalysisKind.Chart, Implemented: true),
            new AnalysisMode("lag_return", "return plot", AnalysisKind.Chart, Implemented: true),
            new AnalysisMode("ts", "time series", AnalysisKind.Chart, Implemented: true),
        }),
        ("2-var", new[] {
            new AnalysisMode("biplot", "biplot", AnalysisKind.Chart, Implemented: true),
            new AnalysisMode("qq_normality", "QQ-plot", AnalysisKind.Chart, Implemented: true),
            new AnalysisMode("rqq_check", "rQQ check", AnalysisKind.Chart, Implemented: true),
            new AnalysisMode("scatter", "scatter plot", AnalysisKind.Chart, Implemented: true),
        }),
        ("diagnostics", new[] {
            new AnalysisMode("influence_plot", "Leverage vs Studentized residuals", AnalysisKind.Chart, Implemented: true),
            new AnalysisMode("apa_residual_plot", "residual plot", AnalysisKind.Chart, Implemented: true),
        }),
    };

    /// <summary>The montage chart mode, as one constant instead of a
    /// "montage" literal per consumer.</summary>
    public static readonly AnalysisMode Montage =
        new("montage", "montage", AnalysisKind.Chart, Implemented: true);

    /// <summary>The text card chart mode, as one constant instead of an id
    /// literal per consumer.</summary>
    public static readonly AnalysisMode TextCard =
        new("text_card", "text card", AnalysisKind.Chart, Implemented: true);

    /// <summary>Modes kept out of the menus.</summary>
    public static readonly AnalysisMode[] HiddenChildModes = { };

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

    /// <summary>The Analyze menu: the top list without the GLM entry, in menu order.</summary>
    public static IEnumerable<AnalysisMode> AnalyzeMenu(Func<AnalysisMode, string>? display = null) =>
        InMenuOrder(AnalyzeTop.Where(m => m.Key != Anova.Key), display);

    /// <summary>Every chart mode of every family, in family order.</summary>
    public static IEnumerable<AnalysisMode> AllChartModes()
    {
        // Families yield in array order and modes in their listed order, so "1-var" charts come
        // first.
        foreach (var (_, modes) in ChartFamilies)
            foreach (var mode in modes)
                yield return mode;
    }

    /// <summary>Every mode in the catalogue.</summary>
    public static IEnumerable<AnalysisMode> AllModes()
    {
        // The order here decides which record ByKey and ByName return when a key or name repeats;
        // moving a block changes lookups only if two different records share one.
        yield return Grid;
        foreach (var mode in AnalyzeTop) yield return mode;
        foreach (var mode in AnovaSubCatalog) yield return mode;
        foreach (var mode in DataMining) yield return mode;
        foreach (var mode in AllChartModes()) yield return mode;
        yield return Montage;
        yield return TextCard;
        foreach (var mode in HiddenChildModes) yield return mode;
        foreach (var mode in WorkflowOnlyModes) yield return mode;
    }

    /// <summary>The first mode with this key, or null.</summary>
    public static AnalysisMode? ByKey(string key)
    {
        // AllModes lists Grid on its own and again inside AnalyzeTop, and the ANOVA sub-modes both
        // inside AnalyzeTop and on their own, so keys repeat; the first match wins, which is the
        // same record either way.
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
            // Ordinal comparison: "anova" will not find the "ANOVA" sub-mode.
            if (mode.Name == name) return mode;
        }
        return null;
    }
}
