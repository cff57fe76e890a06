using System.Runtime.InteropServices;

namespace StratumWin.Native;

// Table-analysis bridge calls: reports, correlation, comparisons, ANOVA, frequencies, summaries, cards.
internal static partial class StratumNative
{
    /// <summary>Add analysis; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_analysis", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddAnalysisPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string modeRawValue);

    /// <summary>Aggregate catalog; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_aggregate_catalog", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AggregateCatalogPtr();

    /// <summary>Aggregate data.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_aggregate_data", CallingConvention = CallingConvention.Cdecl)]
    public static extern int AggregateData(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string reqJson);

    /// <summary>Aggregate parameter columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_aggregate_parameter_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AggregateParameterColumnsPtr(nint ds);

    /// <summary>Analyses JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analyses_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnalysesJsonPtr(nint ds);

    /// <summary>Analysis auto title; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_auto_title", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnalysisAutoTitlePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Analysis export file name; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_export_file_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnalysisExportFileNamePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        int companion);

    /// <summary>Analysis export is empty: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_export_is_empty", CallingConvention = CallingConvention.Cdecl)]
    public static extern int AnalysisExportIsEmpty(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Analysis export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnalysisExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        int fmt);

    /// <summary>Analysis paired readers CSV; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_paired_readers_csv", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnalysisPairedReadersCsvPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Analysis supports loupe: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_supports_loupe", CallingConvention = CallingConvention.Cdecl)]
    public static extern int AnalysisSupportsLoupe(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Analysis uses ancova: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_uses_ancova", CallingConvention = CallingConvention.Cdecl)]
    public static extern int AnalysisUsesAncova(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Analysis uses generalized regression: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_uses_generalized_regression", CallingConvention = CallingConvention.Cdecl)]
    public static extern int AnalysisUsesGeneralizedRegression(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Anova2 config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova2_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint Anova2ConfigJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Anova2 defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova2_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint Anova2DefaultsJsonPtr(nint ds);

    /// <summary>Anova2 export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova2_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint Anova2ExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string responsesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string factorsCsv, int interaction, int minGroupSize, int robust,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string ssType, int showCellMeans, int fmt,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string covariatesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string lsMeansAdjustment);

    /// <summary>Anova2 JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova2_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint Anova2JsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string responsesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string factorsCsv, int interaction, int minGroupSize, int robust,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string ssType, [MarshalAs(UnmanagedType.LPUTF8Str)] string covariatesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string lsMeansAdjustment);

    /// <summary>Anova2 sections JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova2_sections_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint Anova2SectionsJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string responsesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string factorsCsv, int interaction, int minGroupSize, int robust,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string ssType, [MarshalAs(UnmanagedType.LPUTF8Str)] string hiddenJson,
        int showCellMeans, [MarshalAs(UnmanagedType.LPUTF8Str)] string covariatesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string lsMeansAdjustment);

    /// <summary>Anova2 set config; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova2_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint Anova2SetConfigPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string responsesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string factorsCsv, int interaction, int minGroupSize, int robust,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string ssType, int showCellMeans,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string covariatesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string lsMeansAdjustment);

    /// <summary>Anova config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnovaConfigJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Anova defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnovaDefaultsJsonPtr(nint ds);

    /// <summary>Anova export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnovaExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string responsesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string groupingsCsv, int byVarIdx, int minGroupSize, int robust,
        int transposed, [MarshalAs(UnmanagedType.LPUTF8Str)] string effectSizesCsv, int showMeans, int showLevene,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string leveneCenter, int showTukey, int showWelch, int showGamesHowell,
        int showDunn, double postHocConfidence, int fmt, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string covariatesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string lsMeansAdjustment);

    /// <summary>Anova section unavailable reason; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova_section_unavailable_reason", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnovaSectionUnavailableReasonPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string sectionKey,
        int robust, int adjusted);

    /// <summary>Anova sections JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova_sections_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnovaSectionsJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string responsesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string groupingsCsv, int byVarIdx, int minGroupSize, int robust,
        int transposed, [MarshalAs(UnmanagedType.LPUTF8Str)] string effectSizesCsv, int showMeans, int showLevene,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string leveneCenter, int showTukey, int showWelch, int showGamesHowell,
        int showDunn, double postHocConfidence, [MarshalAs(UnmanagedType.LPUTF8Str)] string hiddenJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string covariatesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string lsMeansAdjustment);

    /// <summary>Anova set config; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnovaSetConfigPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string responsesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string groupingsCsv, int byVarIdx, int minGroupSize, int robust,
        int transposed, int showMeans, double postHocConfidence,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string effectSizesCsv, int showLevene,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string leveneCenter, int showTukey, int showWelch, int showGamesHowell,
        int showDunn, [MarshalAs(UnmanagedType.LPUTF8Str)] string covariatesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string lsMeansAdjustment);

    /// <summary>Anova standard export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova_standard_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnovaStandardExportTextPtr(nint ds, int responseIdx, int subGroupIdx, int byVarIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string byVarValue, int minGroupSize, int robust,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string effectSizesCsv, int fmt);

    /// <summary>Anova standard JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_anova_standard_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnovaStandardJsonPtr(nint ds, int responseIdx, int subGroupIdx, int byVarIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string byVarValue, int minGroupSize, int robust,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string effectSizesCsv);

    /// <summary>Apply starter.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_apply_starter", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ApplyStarter(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modeRawValue);

    /// <summary>Best first analysis JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_best_first_analysis_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BestFirstAnalysisJsonPtr(nint ds);

    /// <summary>Best scatter pair JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_best_scatter_pair_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BestScatterPairJsonPtr(nint ds);

    /// <summary>Card display title; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_card_display_title", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CardDisplayTitlePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string mode,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string title);

    /// <summary>Contingency config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_contingency_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ContingencyConfigJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Contingency defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_contingency_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ContingencyDefaultsJsonPtr(nint ds);

    /// <summary>Contingency export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_contingency_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ContingencyExportTextPtr(nint ds, int subGroupIdx, int parameterIdx, int inclMissing,
        int cells, int showSparse, int showStatistics, int frequencyIdx, int layerIdx, int fmt,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Contingency JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_contingency_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ContingencyJsonPtr(nint ds, int subGroupIdx, int parameterIdx, int inclMissing, int cells,
        int showSparse, int showStatistics, int frequencyIdx, int layerIdx);

    /// <summary>Correlation columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correlation_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrelationColumnsPtr(nint ds);

    /// <summary>Correlation config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correlation_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrelationConfigJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Correlation defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correlation_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrelationDefaultsJsonPtr(nint ds);

    /// <summary>Correlation export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correlation_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrelationExportTextPtr(nint ds, int method, int highlightP, int correction,
        int cellContents, int deletion, int fmt, [MarshalAs(UnmanagedType.LPUTF8Str)] string columnsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Correlation free.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_corr_job_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void CorrelationFree(nint job);

    /// <summary>Correlation JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correlation_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrelationJsonPtr(nint ds, int method, int highlightP, int correction, int cellContents,
        int deletion, [MarshalAs(UnmanagedType.LPUTF8Str)] string columnsCsv);

    /// <summary>Correlation meta JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_corr_job_meta_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrelationMetaJsonPtr(nint job);

    /// <summary>Correlation prepare; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_corr_job_prepare", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrelationPrepare(nint ds, int method, int highlightP, int correction, int cellContents,
        int deletion, [MarshalAs(UnmanagedType.LPUTF8Str)] string columnsCsv);

    /// <summary>Correlation report JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_corr_job_report_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrelationReportJsonPtr(nint job);

    /// <summary>Correlation run.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_corr_job_run", CallingConvention = CallingConvention.Cdecl)]
    public static extern void CorrelationRun(nint job);

    /// <summary>Correlation set config; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_correlation_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrelationSetConfigPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int method, int highlightP, int correction, int cellContents, int deletion,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string columnsCsv);

    /// <summary>Correlation window JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_corr_job_window_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CorrelationWindowJsonPtr(nint job, [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string colsCsv);

    /// <summary>Differences config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_differences_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DifferencesConfigJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Differences defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_differences_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DifferencesDefaultsJsonPtr(nint ds);

    /// <summary>Differences export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_differences_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DifferencesExportTextPtr(nint ds, int inclMissing, int showSparse, int fmt,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subGroupsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string parametersCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Differences JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_differences_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DifferencesJsonPtr(nint ds, int inclMissing, int showSparse,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subGroupsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string parametersCsv);

    /// <summary>Differences set config; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_differences_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DifferencesSetConfigPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int inclMissing, int showSparse, [MarshalAs(UnmanagedType.LPUTF8Str)] string subGroupsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string parametersCsv);

    /// <summary>Duplicate analysis; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_duplicate_analysis", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DuplicateAnalysisPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Follow card title; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_follow_card_title", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FollowCardTitlePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Frequencies config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_frequencies_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FrequenciesConfigJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Frequencies defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_frequencies_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FrequenciesDefaultsJsonPtr(nint ds);

    /// <summary>Frequencies expected summary; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_frequencies_expected_summary", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FrequenciesExpectedSummaryPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string expectedJson);

    /// <summary>Frequencies export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_frequencies_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FrequenciesExportTextPtr(nint ds, int order, int goodnessOfFit, int fmt,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string parametersCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subgroupsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string expectedJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Frequencies levels JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_frequencies_levels_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FrequenciesLevelsJsonPtr(nint ds, int order,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string parametersCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subgroupsCsv);

    /// <summary>Frequencies sections JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_frequencies_sections_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FrequenciesSectionsJsonPtr(nint ds, int order, int goodnessOfFit,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string parametersCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subgroupsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string expectedJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string hiddenJson);

    /// <summary>Frequencies set config; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_frequencies_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FrequenciesSetConfigPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int order, int goodnessOfFit, [MarshalAs(UnmanagedType.LPUTF8Str)] string parametersCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subgroupsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string expectedJson);

    /// <summary>Get export chrome; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_export_chrome", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetExportChromePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Get organize; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_get_organize", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetOrganizePtr(nint ds);

    /// <summary>Get report column order; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_report_column_order", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetReportColumnOrderPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Get report hidden columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_report_hidden_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetReportHiddenColumnsPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Get window frame; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_get_window_frame", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetWindowFramePtr(nint ds);

    /// <summary>Has panel override: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_has_panel_override", CallingConvention = CallingConvention.Cdecl)]
    public static extern int HasPanelOverride(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel);

    /// <summary>Manova config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_manova_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ManovaConfigJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Manova defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_manova_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ManovaDefaultsJsonPtr(nint ds);

    /// <summary>Manova export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_manova_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ManovaExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string responsesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subGroupsCsv, int minGroupSize, int robust,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string testsCsv, int transposed, int fmt,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Manova JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_manova_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ManovaJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string responsesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subGroupsCsv, int minGroupSize, int robust,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string testsCsv, int transposed,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string hiddenJson);

    /// <summary>Manova set config; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_manova_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ManovaSetConfigPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string responsesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subGroupsCsv, int minGroupSize, int robust,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string testsCsv, int transposed);

    /// <summary>Merge operations; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_merge_operations", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MergeOperationsPtr();

    /// <summary>Missing data columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_data_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MissingDataColumnsPtr(nint ds);

    /// <summary>Missing data config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_data_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MissingDataConfigJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Missing data defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_data_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MissingDataDefaultsJsonPtr(nint ds);

    /// <summary>Missing data export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_data_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MissingDataExportTextPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string variablesCsv, int fmt,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Missing data sections JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_data_sections_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MissingDataSectionsJsonPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string variablesCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string hiddenJson);

    /// <summary>Missing data set config.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_data_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern void MissingDataSetConfig(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string variablesCsv);

    /// <summary>Missing default preview; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_default_preview", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MissingDefaultPreviewPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string specText);

    /// <summary>Missing default; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_default", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MissingDefaultPtr(nint ds);

    /// <summary>Missing preview; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_preview", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MissingPreviewPtr(nint ds, int col, [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Missing reason summary; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_reason_summary", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MissingReasonSummaryPtr(nint ds);

    /// <summary>Missing spec; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_spec", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MissingSpecPtr(nint ds, int col);

    /// <summary>Missing summary; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_missing_summary", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MissingSummaryPtr(nint ds, int col);

    /// <summary>Model comparison candidates; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_comparison_candidates", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ModelComparisonCandidatesPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Model comparison empty message; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_comparison_empty_message", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ModelComparisonEmptyMessagePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Model comparison export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_comparison_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ModelComparisonExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int fmt);

    /// <summary>Model comparison free.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_comparison_job_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ModelComparisonFree(nint job);

    /// <summary>Model comparison including CSV; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_comparison_including_csv", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ModelComparisonIncludingCsvPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modelId);

    /// <summary>Model comparison input key.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_comparison_input_key", CallingConvention = CallingConvention.Cdecl)]
    public static extern long ModelComparisonInputKey(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Model comparison job JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_comparison_job_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ModelComparisonJobJsonPtr(nint job);

    /// <summary>Model comparison JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_comparison_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ModelComparisonJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Model comparison prepare; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_comparison_job_prepare", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ModelComparisonPrepare(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Model comparison run.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_model_comparison_job_run", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ModelComparisonRun(nint job);

    /// <summary>Paged export counts as output: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_paged_export_counts_as_output", CallingConvention = CallingConvention.Cdecl)]
    public static extern int PagedExportCountsAsOutput(int pageCount, int failedCount);

    /// <summary>Remove analysis.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_remove_analysis", CallingConvention = CallingConvention.Cdecl)]
    public static extern void RemoveAnalysis(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Reorder analyses: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_reorder_analyses", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ReorderAnalyses(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string draggedId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string targetId, int after);

    /// <summary>Repeated measures apply level names; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_repeated_measures_apply_level_names", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RepeatedMeasuresApplyLevelNamesPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string factorJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    /// <summary>Repeated measures config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_repeated_measures_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RepeatedMeasuresConfigJsonPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Repeated measures defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_repeated_measures_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RepeatedMeasuresDefaultsJsonPtr(nint ds);

    /// <summary>Repeated measures design JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_repeated_measures_design_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RepeatedMeasuresDesignJsonPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string draftJson);

    /// <summary>Repeated measures draft JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_repeated_measures_draft_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RepeatedMeasuresDraftJsonPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Repeated measures fill cells; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_repeated_measures_fill_cells", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RepeatedMeasuresFillCellsPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string draftJson);

    /// <summary>Repeated measures match cells; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_repeated_measures_match_cells", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RepeatedMeasuresMatchCellsPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string draftJson);

    /// <summary>Repeated measures report JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_repeated_measures_report_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RepeatedMeasuresReportJsonPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, [MarshalAs(UnmanagedType.LPUTF8Str)] string hiddenJson);

    /// <summary>Repeated measures set config: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_repeated_measures_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern int RepeatedMeasuresSetConfig(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string configJson);

    /// <summary>Repeated measures vocabulary JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_repeated_measures_vocabulary_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RepeatedMeasuresVocabularyJsonPtr();

    /// <summary>Report apa style; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_report_apa_style", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ReportApaStylePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Report export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_report_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ReportExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string mode, int fmt);

    /// <summary>Report heading; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_report_heading", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ReportHeadingPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Report JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_report_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ReportJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string mode);

    /// <summary>Reset panel.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_reset_panel", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ResetPanel(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel);

    /// <summary>Resolved chrome; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_resolved_chrome", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ResolvedChromePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        int page, int totalPages);

    /// <summary>Results export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_results_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ResultsExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int fmt);

    /// <summary>Results JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_results_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ResultsJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Set analysis title.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_analysis_title", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetAnalysisTitle(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string title);

    /// <summary>Set contingency config.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_contingency_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetContingencyConfig(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int subGroupIdx, int parameterIdx, int inclMissing, int cells, int showSparse, int showStatistics,
        int frequencyIdx, int layerIdx);

    /// <summary>Set export chrome: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_export_chrome", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetExportChrome(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Set missing default.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_missing_default", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetMissingDefault(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string specJson);

    /// <summary>Set missing spec.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_missing_spec", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetMissingSpec(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string colsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string specJson);

    /// <summary>Set model comparison models.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_model_comparison_models", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetModelComparisonModels(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string idsCsv);

    /// <summary>Set organize: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_organize", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetOrganize(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Set report column order.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_report_column_order", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetReportColumnOrder(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Set report hidden columns.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_report_hidden_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetReportHiddenColumns(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Set window frame.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_window_frame", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetWindowFrame(nint ds, double x, double y, double w, double h);

    /// <summary>Starter columns JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_starter_columns_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint StarterColumnsJsonPtr(nint ds);

    /// <summary>Starters JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_starters_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint StartersJsonPtr(nint ds);

    /// <summary>Summary config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_summary_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SummaryConfigJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Summary defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_summary_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SummaryDefaultsJsonPtr(nint ds);

    /// <summary>Summary picker close; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_summary_picker_close", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SummaryPickerClosePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Summary picker open; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_summary_picker_open", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SummaryPickerOpenPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string picksJson);

    /// <summary>Summary picker step; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_summary_picker_step", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SummaryPickerStepPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string json, int op, int rowId,
        double level);

    /// <summary>Summary stat display name; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_summary_stat_display_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SummaryStatDisplayNamePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string? raw, double level);

    /// <summary>Text card add number card; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_text_card_add_number_card", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TextCardAddNumberCardPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string sectionKey, int row,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string columnKey);

    /// <summary>Text card content JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_text_card_content_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TextCardContentJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Text card set settings: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_text_card_set_settings", CallingConvention = CallingConvention.Cdecl)]
    public static extern int TextCardSetSettings(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string settingsJson);

    /// <summary>Text card settings JSON: what set_settings last stored; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_text_card_settings_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TextCardSettingsJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Text card sources JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_text_card_sources_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TextCardSourcesJsonPtr(nint ds);

    /// <summary>Text card tables JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_text_card_tables_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TextCardTablesJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string card);

    /// <summary>Two sample config JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_two_sample_config_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TwoSampleConfigJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Two sample defaults JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_two_sample_defaults_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TwoSampleDefaultsJsonPtr(nint ds);

    /// <summary>Two sample export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_two_sample_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TwoSampleExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        int groupIdx, [MarshalAs(UnmanagedType.LPUTF8Str)] string levelI,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string levelII, int altHyp, int normTest, int varianceMode, int pairData,
        int pairIdx, int swapGroups, double confidencePercent, double testValue, int showStudent, int showWilcoxon,
        int showVarianceTest, int showDifference, int showCohenD, int showHedgesG, int showTOST,
        double equivalenceLower, double equivalenceUpper, int showCount, int showMean, int showMedian, int showStdDev,
        int showSEM, int showVariance, int showNorm, int transposed, int fmt,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Two sample group levels JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_two_sample_group_levels_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TwoSampleGroupLevelsJsonPtr(nint ds, int groupIdx);

    /// <summary>Two sample JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_two_sample_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TwoSampleJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        int groupIdx, [MarshalAs(UnmanagedType.LPUTF8Str)] string levelI,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string levelII, int altHyp, int normTest, int varianceMode, int pairData,
        int pairIdx, int swapGroups, double confidencePercent, double testValue, int showStudent, int showWilcoxon,
        int showVarianceTest, int showDifference, int showCohenD, int showHedgesG, int showTOST,
        double equivalenceLower, double equivalenceUpper, int showCount, int showMean, int showMedian, int showStdDev,
        int showSEM, int showVariance, int showNorm, int transposed,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string hiddenCsv);

    /// <summary>Two sample pair choices JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_two_sample_pair_choices_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TwoSamplePairChoicesJsonPtr(nint ds, int groupIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv);

    /// <summary>Two sample set config; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_two_sample_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TwoSampleSetConfigPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv, int groupIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string levelI, [MarshalAs(UnmanagedType.LPUTF8Str)] string levelII,
        int altHyp, int normTest, int varianceMode, int pairData, int pairIdx, int swapGroups, double confidencePercent,
        double testValue, int showStudent, int showWilcoxon, int showVarianceTest, int showDifference, int showCohenD,
        int showHedgesG, int showTOST, double equivalenceLower, double equivalenceUpper, int showCount, int showMean,
        int showMedian, int showStdDev, int showSEM, int showVariance, int showNorm, int transposed);

    /// <summary>Update window frame: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_update_window_frame", CallingConvention = CallingConvention.Cdecl)]
    public static extern int UpdateWindowFrame([MarshalAs(UnmanagedType.LPUTF8Str)] string path, double x, double y,
        double w, double h);
}
