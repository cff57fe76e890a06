using System.Runtime.InteropServices;

namespace StratumWin.Native;

// Model-family bridge calls: regression, trees and ensembles, correspondence, PCA, scree, reliability.
internal static partial class StratumNative
{
    /// <summary>Correspondence config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correspondence_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrespondenceConfigJsonPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Correspondence defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correspondence_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrespondenceDefaultsJsonPtr(nint ds);

    /// <summary>Correspondence export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correspondence_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrespondenceExportTextPtr(nint ds, int rowVar, int colVar, int inclMissing,
        int frequency, int dims, int fmt, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Correspondence map dimensions; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correspondence_map_dimensions", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrespondenceMapDimensionsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Correspondence map display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correspondence_map_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrespondenceMapDisplayListPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel,
        int cellMode, double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Correspondence map hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correspondence_map_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrespondenceMapHitTestPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel,
        int cellMode, double width, double height, double px, double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Correspondence map loupe rects; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correspondence_map_loupe_rects", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrespondenceMapLoupeRectsPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Correspondence map zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correspondence_map_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrespondenceMapZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double w, double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Correspondence offers dimension choice: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correspondence_offers_dimension_choice", CallingConvention = CallingConvention.Cdecl)]
    public static extern int CorrespondenceOffersDimensionChoice(int dims);

    /// <summary>Correspondence sections JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correspondence_sections_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrespondenceSectionsJsonPtr(nint ds, int rowVar, int colVar, int inclMissing,
        int frequency, int dims, [MarshalAs(UnmanagedType.LPUTF8Str)] string hiddenJson);

    /// <summary>Decision tree add prediction column; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_add_prediction_column", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DecisionTreeAddPredictionColumnPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
        int asFormula);

    /// <summary>Decision tree auto title; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_auto_title", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DecisionTreeAutoTitlePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Decision tree display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DecisionTreeDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int cellMode, int selectedNodeId, double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Decision tree export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DecisionTreeExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int fmt);

    /// <summary>Decision tree hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DecisionTreeHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int cellMode, double width, double height, double px, double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Decision tree meta; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_meta", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DecisionTreeMetaPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Decision tree natural size; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_natural_size", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DecisionTreeNaturalSizePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Decision tree node at.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_node_at", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DecisionTreeNodeAt(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double width,
        double height, double px, double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Decision tree page count.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_page_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DecisionTreePageCount(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double contentW, double contentH);

    /// <summary>Decision tree page display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_page_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DecisionTreePageDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int pageIndex, double contentW, double contentH, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Decision tree set export fit.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_set_export_fit", CallingConvention = CallingConvention.Cdecl)]
    public static extern void DecisionTreeSetExportFit(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int fit);

    /// <summary>Decision tree zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_decisiontree_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DecisionTreeZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double w, double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Ensemble add prediction column; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ensemble_add_prediction_column", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EnsembleAddPredictionColumnPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    /// <summary>Ensemble display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ensemble_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EnsembleDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int cellMode, int selectedNodeId, double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Ensemble hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ensemble_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EnsembleHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int cellMode,
        double width, double height, double px, double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Ensemble meta; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ensemble_meta", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EnsembleMetaPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Ensemble natural size; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ensemble_natural_size", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EnsembleNaturalSizePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Ensemble node at.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ensemble_node_at", CallingConvention = CallingConvention.Cdecl)]
    public static extern int EnsembleNodeAt(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double width,
        double height, double px, double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Ensemble plot rect; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ensemble_plot_rect", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EnsemblePlotRectPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Ensemble tree auto title; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ensemble_tree_auto_title", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EnsembleTreeAutoTitlePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Ensemble zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ensemble_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EnsembleZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double w,
        double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Get boosted trees; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_boosted_trees", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetBoostedTreesPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get correspondence map; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_correspondence_map", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetCorrespondenceMapPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get decision tree; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_decisiontree", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetDecisionTreePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get random forest; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_random_forest", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetRandomForestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get regression plot; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_regression_plot", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetRegressionPlotPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get regression; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_regression", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetRegressionPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get scree; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_scree", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetScreePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Model save validation column; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_save_validation_column", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ModelSaveValidationColumnPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Model validation column; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_validation_column", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ModelValidationColumnPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>PCA add components; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pca_add_components", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint PCAAddComponentsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv, int standardise, int count,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefix, int standardizedScores);

    /// <summary>PCA columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pca_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint PCAColumnsPtr(nint ds);

    /// <summary>PCA config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pca_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint PCAConfigJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>PCA defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pca_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint PCADefaultsJsonPtr(nint ds);

    /// <summary>PCA export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pca_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint PCAExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        int standardise, int highlightLoadings, [MarshalAs(UnmanagedType.LPUTF8Str)] string loadingScale, int retain,
        int fmt, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>PCA extracted count.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pca_extracted_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern int PCAExtractedCount(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        int standardise, int retain);

    /// <summary>PCA sections JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pca_sections_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint PCASectionsJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        int standardise, int highlightLoadings, [MarshalAs(UnmanagedType.LPUTF8Str)] string loadingScale, int retain,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string hiddenJson);

    /// <summary>PCA set config.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pca_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern void PCASetConfig(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv, int standardise, int highlightLoadings,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string loadingScale, int retain);

    /// <summary>Polynomial bases; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_polynomial_bases", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint PolynomialBasesPtr();

    /// <summary>Polynomial degree range.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_polynomial_degree_range", CallingConvention = CallingConvention.Cdecl)]
    public static extern void PolynomialDegreeRange(out int lo, out int hi);

    /// <summary>Regression add glm predictions; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_add_glm_predictions", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionAddGlmPredictionsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Regression add predictions; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_add_predictions", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionAddPredictionsPtr(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string fittedName,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string residualName,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson, double validation, double test,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string column, int operation,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Regression defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionDefaultsJsonPtr(nint ds);

    /// <summary>Regression export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionExportTextPtr(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept, int operation, int criterion,
        int subsetCap, double ciAlpha, int fmt, [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, double validation, double test,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string column, [MarshalAs(UnmanagedType.LPUTF8Str)] string displayJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson);

    /// <summary>Regression factor levels; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_factor_levels", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionFactorLevelsPtr(nint ds, int col);

    /// <summary>Regression glm prediction names; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_glm_prediction_names", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionGlmPredictionNamesPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Regression JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionJsonPtr(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept, int operation, int criterion,
        int subsetCap, double ciAlpha, [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson, double validation,
        double test, [MarshalAs(UnmanagedType.LPUTF8Str)] string column,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string displayJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson);

    /// <summary>Regression observation columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_observation_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionObservationColumnsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string query);

    /// <summary>Regression offers fit plot: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_offers_fit_plot", CallingConvention = CallingConvention.Cdecl)]
    public static extern int RegressionOffersFitPlot(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson);

    /// <summary>Regression plot display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_plot_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionPlotDisplayListPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel,
        int cellMode, double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Regression plot hit row.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_plot_hit_row", CallingConvention = CallingConvention.Cdecl)]
    public static extern int RegressionPlotHitRow(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Regression plot hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_plot_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionPlotHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Regression plot zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_plot_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionPlotZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double w, double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Regression predict columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_predict_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionPredictColumnsPtr(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson, double validation, double test,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string column, int operation,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson);

    /// <summary>Regression predict levels; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_predict_levels", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionPredictLevelsPtr(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson, double validation, double test,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string column, int operation,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson);

    /// <summary>Regression predict; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_predict", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionPredictPtr(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string valuesJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string levelsJson,
        double alpha, [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson, double validation, double test,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string column, int operation,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson);

    /// <summary>Regression predictor options; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_predictor_options", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionPredictorOptionsPtr(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson);

    /// <summary>Regression reference columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_reference_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionReferenceColumnsPtr(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson);

    /// <summary>Regression residual predictor; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_residual_predictor", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionResidualPredictorPtr(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson, double validation, double test,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string column, int coefficientIndex, int operation,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson);

    /// <summary>Regression response levels; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_response_levels", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionResponseLevelsPtr(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson);

    /// <summary>Regression set observation columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_set_observation_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionSetObservationColumnsPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string namesJson,
        int shown);

    /// <summary>Regression subsets free.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_subsets_job_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void RegressionSubsetsFree(nint job);

    /// <summary>Regression subsets prepare; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_subsets_job_prepare", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionSubsetsPrepare(nint ds, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept, int criterion, int subsetCap,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson);

    /// <summary>Regression subsets report JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_subsets_job_report_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionSubsetsReportJsonPtr(nint job);

    /// <summary>Regression subsets run.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_subsets_job_run", CallingConvention = CallingConvention.Cdecl)]
    public static extern void RegressionSubsetsRun(nint job);

    /// <summary>Regression tables; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_tables", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionTablesPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Regression toggle observation column; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_toggle_observation_column", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionToggleObservationColumnPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    /// <summary>Regression toggle table; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_regression_toggle_table", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RegressionToggleTablePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    /// <summary>Reliability export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_reliability_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ReliabilityExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int fmt);

    /// <summary>Reliability get config; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_reliability_get_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ReliabilityGetConfigPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Reliability plot display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_reliability_plot_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ReliabilityPlotDisplayListPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel,
        int cellMode, double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Reliability plot hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_reliability_plot_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ReliabilityPlotHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Reliability plot rect; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_reliability_plot_rect", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ReliabilityPlotRectPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Reliability plot zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_reliability_plot_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ReliabilityPlotZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double w, double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Reliability sections JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_reliability_sections_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ReliabilitySectionsJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string hiddenJson);

    /// <summary>Reliability set config.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_reliability_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ReliabilitySetConfig(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Remove covariates.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_remove_covariates", CallingConvention = CallingConvention.Cdecl)]
    public static extern void RemoveCovariates(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Scree display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scree_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScreeDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Scree hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scree_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScreeHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Scree zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scree_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScreeZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double w,
        double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Set boosted trees.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_boosted_trees", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetBoostedTrees(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string predictorsCsv, int responseKind, int view, int diagnostic,
        int numTrees, double learningRate, int maxDepth, int minNodeSize, double subsample, int pdpPredictorIdx,
        int treeIndex, double validationFraction, double testFraction, int heldOutFlags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string validationColumn);

    /// <summary>Set boosted trees loss.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_boosted_trees_loss", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetBoostedTreesLoss(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int loss);

    /// <summary>Set correspondence.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_correspondence", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetCorrespondence(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int rowVar,
        int colVar, int inclMissing, int frequency, int dims);

    /// <summary>Set correspondence map.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_correspondence_map", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetCorrespondenceMap(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int rowVar,
        int colVar, int dim1, int dim2, int inclMissing, int frequency, int ellipses, double ellipsePercent);

    /// <summary>Set correspondence scree.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_correspondence_scree", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetCorrespondenceScree(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int rowVar, int colVar, int inclMissing, int frequency, int cumulative, int barMarks);

    /// <summary>Set decision tree.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_decisiontree", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetDecisionTree(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string predictorsCsv, int responseKind, int criterion, int view,
        int diagnostic, int minNodeSize, int maxDepth, int maxBranches, double preferSimple, double minPurity,
        double holdback, double testFraction, int flags, [MarshalAs(UnmanagedType.LPUTF8Str)] string focusClass,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string validationColumn);

    /// <summary>Set decision tree cp.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_decisiontree_cp", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetDecisionTreeCp(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double cp);

    /// <summary>Set ensemble display.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_ensemble_display", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetEnsembleDisplay(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int flags);

    /// <summary>Set random forest.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_random_forest", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetRandomForest(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string predictorsCsv, int responseKind, int view, int diagnostic,
        int importanceMode, int numTrees, int mtry, int maxDepth, int minNodeSize, double sampleFraction,
        int pdpPredictorIdx, int treeIndex, double validationFraction, double testFraction, int heldOutFlags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string validationColumn);

    /// <summary>Set regression.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_regression", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetRegression(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int responseIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson, int intercept, int operation, int criterion,
        int subsetCap, double ciAlpha, [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson, double validation,
        double test, [MarshalAs(UnmanagedType.LPUTF8Str)] string column,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string displayJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string modelJson);

    /// <summary>Set regression model.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_regression_model", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetRegressionModel(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string model);

    /// <summary>Set regression plot.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_regression_plot", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetRegressionPlot(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string plotKind, int predictorIdx);

    /// <summary>Set scree.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_scree", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetScree(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int standardise,
        int cumulative, int barMarks, int kaiser, [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv);

    /// <summary>Tree class weights; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_tree_class_weights", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TreeClassWeightsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Tree set class weights.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_tree_set_class_weights", CallingConvention = CallingConvention.Cdecl)]
    public static extern void TreeSetClassWeights(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int mode,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string weightsJson);
}
