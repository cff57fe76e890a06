/*
 * Holds the settings and results that pass between the Windows front end and the engine for
 * heatmap, Pareto, regression, frequency, differences and contingency work. Nearly every type is a
 * mutable property bag whose defaults stand in until a value is set: -1 for unset indices, empty
 * strings, or common choices such as alpha 0.05 and a subset cap of 12. Regression options go to
 * the engine as JSON. RegressionStored.ModelJson packs the model-panel and F/G options through
 * RegressionModelSettings, RegressionFormulaTerm.ToPayload shapes each term, and RegressionDisplay
 * writes and reads back the results checklist. FrequencyOrderExt turns display strings into
 * FrequencyOrder values.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
namespace StratumWin.Native
{
/// <summary>
/// Heatmap options. The three axis indices start at -1 before any column is assigned, and Aspect
/// starts at 1.0.
/// </summary>
public sealed class HeatmapConfig
{
    public int AggCode { get; set; }
    public int BinsX { get; set; }
    public int ShapeCode { get; set; }
    public double Aspect { get; set; } = 1.0;
    public int PaletteCode { get; set; }
    public int XIndex { get; set; } = -1;
    public int YIndex { get; set; } = -1;
    public int ZIndex { get; set; } = -1;
    public string GalleryCsv { get; set; } = "";
}
/// <summary>
/// Pareto options. The defaults are TopN 20 and Threshold 80.0. The list-like inputs are carried as
/// plain strings.
/// </summary>
public sealed class ParetoConfig
{
    public int Sort { get; set; }
    public int SeriesType { get; set; }
    public int BarMark { get; set; }
    public int Flags { get; set; }
    public int TopN { get; set; } = 20;
    public double Threshold { get; set; } = 80.0;
    public string ParamsCsv { get; set; } = "";
    public string PartitionsCsv { get; set; } = "";
    public string GalleryCsv { get; set; } = "";
}
public sealed class TooltipRow
{
    public string Label { get; set; } = "";
    public string Value { get; set; } = "";
}
public sealed class ModelComparisonCandidate
{
    public bool Chosen { get; set; }
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
}
/// <summary>
/// Report payload where a null member means that part is absent. DefaultSortAscending is a nullable
/// bool, so null (no preference) is kept apart from false (descending).
/// </summary>
public sealed class ReportBundle
{
    public string? Banner { get; set; }
    public ReportTable Table { get; set; } = new ReportTable();
    public List<List<string>>? RowKeys { get; set; }
    public List<AnovaSection>? Sections { get; set; }
    public string? DefaultSortKey { get; set; }
    public bool? DefaultSortAscending { get; set; }
}
public sealed class RegressionDefaults
{
    public string Response { get; set; } = "";
    public List<string> Numeric { get; set; } = new List<string>();
    public List<string> Categorical { get; set; } = new List<string>();
    public bool Intercept { get; set; } = true;
    public int Operation { get; set; }
    public int Criterion { get; set; }
    public int SubsetCap { get; set; } = 12;
    public double CiAlpha { get; set; } = 0.05;
}
public sealed class PolynomialBasisOption
{
    public string Value { get; set; } = "";
    public string Label { get; set; } = "";
    public string Explanation { get; set; } = "";
}
public sealed class RegressionFormulaTerm
{
    public string Expression { get; set; } = "";
    public string Label { get; set; } = "";
    public string? Kind { get; set; }
    public string? Column { get; set; } // plain column OR the inner column of a transform
    public int? Degree { get; set; } // polynomial only
    public string? Basis { get; set; } // polynomial only
    /// <summary>
    /// True only when Kind is exactly "poly", compared case-sensitively. A null Kind, or any other
    /// text, gives false.
    /// </summary>
    public bool IsPolynomial => Kind == "poly";
    /// <summary>
    /// Polynomial terms send an empty expression and describe themselves by column, degree and
    /// basis instead, filling in "", 2 and "Centered" when those are null. Other terms send only
    /// expression and label, so Kind, Column, Degree and Basis are dropped. The cast to object lets
    /// the two differently shaped anonymous types share one conditional.
    /// </summary>
    public object ToPayload() => IsPolynomial
        ? (object)new { expression = "", label = Label, kind = "poly", column = Column ?? "", degree = Degree ?? 2, basis = Basis ?? "Centered" }
        : new { expression = Expression, label = Label };
}
/// <summary>
/// Saved regression setup. Columns are held as integer indices, and ResponseIdx stays at -1 until a
/// response is set. Intercept defaults to on, and the alpha and subset-cap defaults match
/// RegressionDefaults.
/// </summary>
public sealed class RegressionStored
{
    public bool HasModel { get; set; }
    public int ResponseIdx { get; set; } = -1;
    public List<int> Numeric { get; set; } = new List<int>();
    public List<int> Categorical { get; set; } = new List<int>();
    public List<RegressionFormulaTerm> Formulas { get; set; } = new List<RegressionFormulaTerm>(); // buildable terms
    public bool Intercept { get; set; } = true;
    public int Operation { get; set; }
    public int Criterion { get; set; }
    public int SubsetCap { get; set; } = 12;
    public double CiAlpha { get; set; } = 0.05;
    public Dictionary<string, string> References { get; set; } = new Dictionary<string, string>(); // column name -> reference level ("" = auto first)
    // Validation holdout (v1.5); empty/zero off.
    public string ValidationColumn { get; set; } = "";
    /// <summary>
    /// A fraction here and in TestFraction is a share between 0 and 1, so 0.2 means a fifth of the
    /// rows.
    /// </summary>
    public double ValidationFraction { get; set; } // 0-1; 0 = off
    public double TestFraction { get; set; } // 0-1; 0 = off
    public string ValidationSummary { get; set; } = ""; // "Trained on N, validated on M" — empty off
    // The Model-panel options (model family, response level, offset, cutoff).
    public string Model { get; set; } = "Linear";
    public string ResponseLevel { get; set; } = ""; // "" = engine default
    public string Offset { get; set; } = "";
    public double Cutoff { get; set; } = 0.5;
    // The exploratory F/G options (v1.5).
    public string Contrasts { get; set; } = "Indicator"; // Indicator | Sum/deviation | Helmert | Difference
    public string Scaling { get; set; } = "As Is"; // F: As Is | Standardized X | Orthogonal X | Standardized X,Y | Orthogonal X,Y
    public string StandardErrors { get; set; } = "Classical"; // F: Classical | Robust
    public string StepCriterion { get; set; } = "AIC"; // G: AIC | AICc | BIC | F tests; Rsq reuses Criterion above
    public double EnterP { get; set; } = 0.05;
    public double RemoveP { get; set; } = 0.10;
    // The Results-panel checklist.
    public RegressionDisplay Display { get; set; } = new RegressionDisplay();
    // The model spec — Model, ResponseLevel, Offset, Cutoff, Contrasts, Scaling,
    // StandardErrors, StepCriterion, EnterP, RemoveP — as a JSON blob for the engine.
    public string ModelJson => RegressionModelSettings.Json(Model, ResponseLevel, Offset, Cutoff, Contrasts, Scaling, StandardErrors, StepCriterion, EnterP, RemoveP);
}
public sealed class RegressionDisplay
{
    public List<string> ToggledSections { get; set; } = new List<string>();
    public List<string> ObservationColumns { get; set; } = new List<string>();
    /// <summary>
    /// The keys are the camelCase names of the anonymous members. The card flag is written
    /// alongside the two lists, but RegressionDisplay has no property to hold it.
    /// </summary>
    public string Json(bool card = false) => JsonSerializer.Serialize(new
    {
        toggledSections = ToggledSections,
        observationColumns = ObservationColumns,
        card,
    });
    /// <summary>
    /// Gives null for null or empty input, for any exception thrown while deserializing, and for
    /// the JSON literal null. Callers therefore cannot tell malformed text from absent text.
    /// Whether the camelCase keys written by Json bind back to the properties depends on
    /// Dataset.JsonOpts.
    /// </summary>
    public static RegressionDisplay? Parse(string? json)
    {
        if (string.IsNullOrEmpty(json))
            return null;
        try
        {
            return JsonSerializer.Deserialize<RegressionDisplay>(json, Dataset.JsonOpts);
        }
        catch
        {
            return null;
        }
    }
}
public sealed class RegressionTableRow
{
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    public bool IsShown { get; set; }
    public bool IsEnabled { get; set; }
    public string? Note { get; set; }
}
public sealed class RegressionDataColumnChoice
{
    public string Name { get; set; } = "";
    public string Label { get; set; } = "";
    public bool IsOn { get; set; }
}
/// <summary>
/// Two overloads share the same leading keys. The four-argument form writes only the Model panel
/// fields. The ten-argument form adds contrasts, scaling, standard errors, the step criterion and
/// the enter and remove p-values. Doubles are written as JSON numbers and strings as JSON strings.
/// </summary>
public static class RegressionModelSettings
{
    public static string Json(string model, string responseLevel, string offset, double cutoff) => JsonSerializer.Serialize(new
    {
        model,
        responseLevel,
        offset,
        cutoff,
    });
    // The Model panel + its F/G options.
    public static string Json(string model, string responseLevel, string offset, double cutoff, string contrasts, string scaling, string standardErrors, string stepCriterion, double enterP, double removeP) => JsonSerializer.Serialize(new
    {
        model,
        responseLevel,
        offset,
        cutoff,
        contrasts,
        scaling,
        standardErrors,
        stepCriterion,
        enterP,
        removeP,
    });
}
public sealed class RegressionPredictInputs
{
    public List<string> Values { get; set; } = new List<string>();
    public List<string> Factors { get; set; } = new List<string>();
    /// <summary>
    /// When this is true, callers can expect Factors to be empty.
    /// </summary>
    public bool HasFormula { get; set; } // true when the model's RHS is a formula/polynomial (no factor fields then)
}
public sealed class RegressionSection
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public ReportTable Table { get; set; } = new ReportTable();
    public List<int> DatasetRows { get; set; } = new List<int>(); // per table row, the source dataset row
}
public sealed class RegressionSubsetPick
{
    public string NumericCsv { get; set; } = "";
    public string CategoricalCsv { get; set; } = "";
    /// <summary>
    /// Defaults to "[]" rather than "", so an unset subset still carries a valid empty JSON array.
    /// </summary>
    public string FormulasJson { get; set; } = "[]"; // the subset's buildable terms (v1.5)
}
/// <summary>
/// Regression output, holding ordered sections, drill-down state, the live sort and an optional
/// Failure message that stays null when nothing failed.
/// </summary>
public sealed class RegressionReport
{
    public string? Banner { get; set; }
    public string? Note { get; set; }
    public List<RegressionSection> Sections { get; set; } = new List<RegressionSection>();
    // Drilling further down regressions.
    public int Mode { get; set; }
    public bool CanDrill { get; set; }
    /// <summary>
    /// Null when no drill-down subsets were supplied, which is different from an empty list.
    /// </summary>
    public List<RegressionSubsetPick>? Picks { get; set; }
    // The live ANOVA table's sort (v1.5).
    public string SortColumnKey { get; set; } = "";
    public bool SortAscending { get; set; }
    public string? Failure { get; set; }
}
public sealed class RegressionPrediction
{
    public double Fit { get; set; }
    public double CiLower { get; set; }
    public double CiUpper { get; set; }
    public double PiLower { get; set; }
    public double PiUpper { get; set; }
    public string CiLabel { get; set; } = "";
    public string PiLabel { get; set; } = "";
}
/// <summary>
/// PlotKind is the kind requested, while ShownKind is the one last computed. The two differ after
/// the request changes and before the plot is recomputed.
/// </summary>
public sealed class RegressionPlotConfig
{
    public string PlotKind { get; set; } = "Residuals vs Fitted";
    public string ShownKind { get; set; } = "Residuals vs Fitted"; // the currently computed kind
    public List<string> Kinds { get; set; } = new List<string>();
    public int PredictorIdx { get; set; } = -1;
    public List<int> PredictorChoices { get; set; } = new List<int>();
    public int ResponseIdx { get; set; } = -1; // for conditional effects-plot facets

    // A failure message when the engine could not fit the model for plotting;
    // empty otherwise.
    public string FitFailure { get; set; } = "";
}

public static class FrequencyOrderExt
{
    /// <summary>
    /// Matches the text exactly and case-sensitively. Any other string falls back to ValueAsc,
    /// including "", null or "count (ascending)" in lower case. For example, "Count (descending)"
    /// gives CountDesc, but "Count (Descending)" gives ValueAsc.
    /// </summary>
    public static FrequencyOrder FromRaw(string raw) => raw switch
    {
        "Value (descending)" => FrequencyOrder.ValueDesc,
        "Count (ascending)" => FrequencyOrder.CountAsc,
        "Count (descending)" => FrequencyOrder.CountDesc,
        _ => FrequencyOrder.ValueAsc,
    };
}
public sealed class FrequencyEditableLevels
{
    public string ColumnName { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public List<FrequencyLevelChoice> Levels { get; set; } = new List<FrequencyLevelChoice>();
    public int ValidCount { get; set; }
    public double EqualShare { get; set; }
}
public sealed class FrequencyLevelChoice
{
    public string Key { get; set; } = "";
    public string Value { get; set; } = "";
    public string Label { get; set; } = "";
}
public sealed class TreeClassWeights
{
    public List<string> Modes { get; set; } = new List<string>();
    public int Mode { get; set; }
    public int CustomMode { get; set; }
    public List<string> Classes { get; set; } = new List<string>();
    public List<double> Weights { get; set; } = new List<double>();
}
public sealed class FrequenciesDefaults
{
    public List<string> Parameters { get; set; } = new List<string>();
    public List<string> Subgroups { get; set; } = new List<string>();
    public bool GoodnessOfFit { get; set; }
    public string Order { get; set; } = "";
    public Dictionary<string, Dictionary<string, double>> Expected { get; set; } = new Dictionary<string, Dictionary<string, double>>();
    /// <summary>
    /// Recomputed from Order on each read, so the default empty Order yields ValueAsc.
    /// </summary>
    public FrequencyOrder Mode => FrequencyOrderExt.FromRaw(Order);
}
public sealed class DifferencesDefaults
{
    public List<string> SubGroups { get; set; } = new List<string>();
    public List<string> Parameters { get; set; } = new List<string>();
    public bool InclMissing { get; set; }
    public bool ShowSparse { get; set; }
}
public sealed class ContingencyDefaults
{
    public string SubGroup { get; set; } = "";
    public string Parameter { get; set; } = "";
    public string Frequency { get; set; } = "";
    public string Layer { get; set; } = "";
    /// <summary>
    /// Defaults to 1 rather than 0.
    /// </summary>
    public int Cells { get; set; } = 1;
    public bool InclMissing { get; set; }
    public bool ShowSparse { get; set; }
    public bool ShowStatistics { get; set; }
}
}
