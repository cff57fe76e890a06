using System.Runtime.InteropServices;

namespace StratumWin.Native;

// Bridge calls behind the Dataset members that other folders call (drill-down children, Summary,
// column metadata, the Define column draft, the data edit counter).
internal static partial class StratumNative
{
    /// <summary>The dataset's columns and row count as JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_columns_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetColumnsJsonPtr(nint ds);

    /// <summary>The data edit counter.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_data_seq", CallingConvention = CallingConvention.Cdecl)]
    public static extern long DataSeq(nint ds);

    /// <summary>The Define column draft JSON laid over the seed.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_definition_draft_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnDefinitionDraftPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string seedJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string typeKey, int isIdentifier,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string levelToken, [MarshalAs(UnmanagedType.LPUTF8Str)] string orderJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string labelsJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string? stylesJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string missingJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string formatJson);

    /// <summary>The Summary report as JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_summary_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SummaryJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subgroupsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string picksJson,
        int formatParamRow, int formatSubgroupRow, int formatStatCol, int weightCol);

    /// <summary>Stores a Summary query under an analysis id.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_summary_set_config", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SummarySetConfig(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string subgroupsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string picksJson, int formatParamRow, int formatSubgroupRow,
        int formatStatCol, int weightCol);

    /// <summary>The Summary report as text in a format.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_summary_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SummaryExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subgroupsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string picksJson,
        int formatParamRow, int formatSubgroupRow, int formatStatCol, int weightCol, int fmt,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>A new table made from the Summary stored under an analysis id; zero when the engine refuses.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_summary_create_dataset", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SummaryCreateDataset(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Adds a Scatter child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_scatter_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddScatterChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string xName, [MarshalAs(UnmanagedType.LPUTF8Str)] string yName);

    /// <summary>Adds a Reliability Plot child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_reliability_plot_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddReliabilityPlotChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId);

    /// <summary>Adds a Mosaic child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_mosaic_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddMosaicChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string columns, [MarshalAs(UnmanagedType.LPUTF8Str)] string stacked,
        int inclMissing);

    /// <summary>Adds a Contingency Table child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_contingency_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddContingencyChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string subGroup, [MarshalAs(UnmanagedType.LPUTF8Str)] string parameter,
        int inclMissing, int showSparse);

    /// <summary>Adds a PCA Biplot child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_biplot_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddBiplotChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv, int standardise);

    /// <summary>Adds a PCA Scree Plot child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_scree_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddScreeChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv, int standardise);

    /// <summary>Adds a Correspondence Map child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_correspondence_map_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddCorrespondenceMapChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId,
        int rowVar, int colVar, int inclMissing, int frequency);

    /// <summary>Adds a Correspondence Scree child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_correspondence_scree_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddCorrespondenceScreeChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId,
        int rowVar, int colVar, int inclMissing, int frequency);

    /// <summary>Adds a Cluster Centers child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_cluster_centers_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddClusterCentersChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId);

    /// <summary>Adds a Regression Plot child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_regression_plot_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddRegressionPlotChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId,
        int responseIdx, [MarshalAs(UnmanagedType.LPUTF8Str)] string numericCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string categoricalCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string formulasJson,
        int intercept, [MarshalAs(UnmanagedType.LPUTF8Str)] string plotKind, int predictorIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string referencesJson);

    /// <summary>Adds a Box-Whisker child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_box_whisker_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddBoxWhiskerChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId,
        int responseIdx, [MarshalAs(UnmanagedType.LPUTF8Str)] string groupsCsv, int restrictIdx,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string restrictValue);

    /// <summary>Adds a One-Way ANOVA child; {id, title} JSON.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_anova_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddAnovaChildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string parentId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string responsesCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string subGroupCsv,
        int minGroupSize, int robust);
}
