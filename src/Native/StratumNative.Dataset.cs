using System.Runtime.InteropServices;

namespace StratumWin.Native;

// Dataset-level bridge calls: loading, cells, columns, undo, formulas, labels, selections.
internal static partial class StratumNative
{
    /// <summary>Add column; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_column", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AddColumnPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string typeKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string expr,
        int asIdentifier);

    /// <summary>Add descriptor row: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_add_descriptor_row", CallingConvention = CallingConvention.Cdecl)]
    public static extern int AddDescriptorRow(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    /// <summary>Apply column definition.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_apply_column_definition", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ApplyColumnDefinition(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string seedJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string draftJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string targetNamesJson);

    /// <summary>Can redo: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_can_redo", CallingConvention = CallingConvention.Cdecl)]
    public static extern int CanRedo(nint ds);

    /// <summary>Can reorder analyses: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_can_reorder_analyses", CallingConvention = CallingConvention.Cdecl)]
    public static extern int CanReorderAnalyses(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string draggedId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string targetId, int after);

    /// <summary>Can undo: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_can_undo", CallingConvention = CallingConvention.Cdecl)]
    public static extern int CanUndo(nint ds);

    /// <summary>Categorical columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_categorical_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CategoricalColumnsPtr(nint ds);

    /// <summary>Categorical columns with identifiers; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_categorical_columns_with_identifiers", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CategoricalColumnsWithIdentifiersPtr(nint ds);

    /// <summary>Cell is user missing: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_cell_is_user_missing", CallingConvention = CallingConvention.Cdecl)]
    public static extern int CellIsUserMissing(nint ds, long row, int col);

    /// <summary>Cell; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_cell", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CellPtr(nint ds, long row, int col);

    /// <summary>Clamp column rail detail height.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_clamp_column_rail_detail_height", CallingConvention = CallingConvention.Cdecl)]
    public static extern double ClampColumnRailDetailHeight(double height, double available, double roomWithWholeList,
        double content);

    /// <summary>Column accepts rescale: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_accepts_rescale", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ColumnAcceptsRescale(nint ds, int col);

    /// <summary>Column click selection; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_click_selection", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnClickSelectionPtr(int clicked, int extend, int toggle,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string selectionCsv, int anchor);

    /// <summary>Column definition replaces; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_definition_replaces", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnDefinitionReplacesPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string seedJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string draftJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string targetNamesJson);

    /// <summary>Column definition sections; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_definition_sections", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnDefinitionSectionsPtr();

    /// <summary>Column definition seed; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_definition_seed", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnDefinitionSeedPtr(nint ds, int col);

    /// <summary>Column descriptor entries; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_descriptor_entries", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnDescriptorEntriesPtr(nint ds, int col);

    /// <summary>Column descriptors; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_descriptors", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnDescriptorsPtr(nint ds, int col);

    /// <summary>Column distinct values; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_distinct_values", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnDistinctValuesPtr(nint ds, int col);

    /// <summary>Column format kind for type; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_format_kind_for_type", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnFormatKindForTypePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string typeKey);

    /// <summary>Column format preview; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_format_preview", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnFormatPreviewPtr(nint ds, int col,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formatJson);

    /// <summary>Column formula; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_formula", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnFormulaPtr(nint ds, int col);

    /// <summary>Column header width samples; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_header_width_samples", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnHeaderWidthSamplesPtr(nint ds, int col);

    /// <summary>Column is orderable: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_is_orderable", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ColumnIsOrderable(nint ds, int col);

    /// <summary>Column level provenance; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_level_provenance", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnLevelProvenancePtr(nint ds, int col);

    /// <summary>Column level rule; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_level_rule", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnLevelRulePtr(nint ds, int col);

    /// <summary>Column markers; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_markers", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnMarkersPtr(nint ds, int col);

    /// <summary>Column measurement level; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_measurement_level", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnMeasurementLevelPtr(nint ds, int col);

    /// <summary>Column missing provenance; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_missing_provenance", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnMissingProvenancePtr(nint ds, int col);

    /// <summary>Column name available: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_name_available", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ColumnNameAvailable(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    /// <summary>Column order state; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_order_state", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnOrderStatePtr(nint ds, int col);

    /// <summary>Column own format; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_own_format", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnOwnFormatPtr(nint ds, int col);

    /// <summary>Column rail deliberate; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_rail_deliberate", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnRailDeliberatePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string selectionCsv);

    /// <summary>Column rail detail metrics; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_rail_detail_metrics", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnRailDetailMetricsPtr();

    /// <summary>Column rail following; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_rail_following", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnRailFollowingPtr(int cursor,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string selectionCsv);

    /// <summary>Column rail metrics; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_rail_metrics", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnRailMetricsPtr();

    /// <summary>Column rail selection change; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_rail_selection_change", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnRailSelectionChangePtr(int previousFocus,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string oldCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string nowCsv);

    /// <summary>Column stats free.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_stats_job_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ColumnStatsFree(nint job);

    /// <summary>Column stats prepare; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_stats_job_prepare", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnStatsPrepare(nint ds, int col);

    /// <summary>Column stats; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_stats", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnStatsPtr(nint ds, int col);

    /// <summary>Column stats run.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_stats_job_run", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ColumnStatsRun(nint job);

    /// <summary>Column stats scope; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_stats_scope", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnStatsScopePtr(nint ds, int col);

    /// <summary>Column stats store; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_stats_job_store", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnStatsStorePtr(nint ds, nint job);

    /// <summary>Column type info; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_type_info", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnTypeInfoPtr(nint ds, int col);

    /// <summary>Column type label; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_type_label", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnTypeLabelPtr(nint ds, int col);

    /// <summary>Column unformatted format; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_unformatted_format", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnUnformattedFormatPtr(nint ds, int col);

    /// <summary>Column width samples; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_width_samples", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ColumnWidthSamplesPtr(nint ds, int col);

    /// <summary>Columns hash key.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_columns_hash_key", CallingConvention = CallingConvention.Cdecl)]
    public static extern long ColumnsHashKey(nint ds);

    /// <summary>Convert column type: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_convert_column_type", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ConvertColumnType(nint ds, int col, [MarshalAs(UnmanagedType.LPUTF8Str)] string typeKey);

    /// <summary>Curate showcase.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_curate_showcase", CallingConvention = CallingConvention.Cdecl)]
    public static extern void CurateShowcase(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Current column.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_current_column", CallingConvention = CallingConvention.Cdecl)]
    public static extern int CurrentColumn(nint ds);

    /// <summary>Dataset active markers; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_active_markers", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetActiveMarkersPtr(nint ds);

    /// <summary>Dataset claim as own document.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_claim_as_own_document", CallingConvention = CallingConvention.Cdecl)]
    public static extern void DatasetClaimAsOwnDocument(nint ds);

    /// <summary>Dataset clear import summary.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_clear_import_summary", CallingConvention = CallingConvention.Cdecl)]
    public static extern void DatasetClearImportSummary(nint ds);

    /// <summary>Dataset export bytes; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_export_bytes", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetExportBytesPtr(nint ds, int fmt, out nint dataPtr, out long dataLen);

    /// <summary>Dataset export file name; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_export_file_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetExportFileNamePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string suffix);

    /// <summary>Dataset export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetExportTextPtr(nint ds, int fmt);

    /// <summary>Dataset follow up; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_follow_up", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetFollowUp(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string followUp,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string valueName,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string descriptorName);

    /// <summary>Dataset free.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void DatasetFree(nint ds);

    /// <summary>Dataset has unsaved changes: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_has_unsaved_changes", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DatasetHasUnsavedChanges(nint ds);

    /// <summary>Dataset is sample: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_is_sample", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DatasetIsSample(nint ds);

    /// <summary>Dataset load CSV; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_load_csv", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetLoadCsv([MarshalAs(UnmanagedType.LPUTF8Str)] string path,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    /// <summary>Dataset load CSV with progress; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_load_csv_with_progress", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetLoadCsvWithProgress([MarshalAs(UnmanagedType.LPUTF8Str)] string path,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name, nint progress);

    /// <summary>Dataset load sheet cells in range; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_load_sheet_cells_in_range", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetLoadSheetCellsInRange([MarshalAs(UnmanagedType.LPUTF8Str)] string path,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name, long usedRows, nint progress);

    /// <summary>Dataset load stratum; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_load_stratum", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetLoadStratum([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    /// <summary>Dataset name; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetNamePtr(nint ds);

    /// <summary>Dataset new empty; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_new_empty", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetNewEmpty();

    /// <summary>Dataset note saved.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_note_saved", CallingConvention = CallingConvention.Cdecl)]
    public static extern void DatasetNoteSaved(nint ds);

    /// <summary>Dataset run then; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_run_then", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DatasetRunThen(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string planJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string plannedName,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string actualName);

    /// <summary>Dataset save as: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_save_as", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DatasetSaveAs(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    /// <summary>Dataset set dirty.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_dirty", CallingConvention = CallingConvention.Cdecl)]
    public static extern void DatasetSetDirty(nint ds, int dirty);

    /// <summary>Dataset set is sample.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_is_sample", CallingConvention = CallingConvention.Cdecl)]
    public static extern void DatasetSetIsSample(nint ds, int value);

    /// <summary>Descriptor row names; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_descriptor_row_names", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DescriptorRowNamesPtr(nint ds);

    /// <summary>Discrete columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_discrete_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DiscreteColumnsPtr(nint ds);

    /// <summary>Drag column: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_drag_column", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DragColumn(nint ds, int from, int to);

    /// <summary>Filtered cell; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_filtered_cell", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FilteredCellPtr(nint ds, long displayRow, int col);

    /// <summary>Filtered row count.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_filtered_row_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern long FilteredRowCount(nint ds);

    /// <summary>Find replace.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_find_replace", CallingConvention = CallingConvention.Cdecl)]
    public static extern int FindReplace(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Formula column reference; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_formula_column_reference", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FormulaColumnReferencePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    /// <summary>Formula function catalog; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_formula_function_catalog", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FormulaFunctionCatalogPtr();

    /// <summary>Formula insert text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_formula_insert_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FormulaInsertTextPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string signature,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string column);

    /// <summary>Formula preview; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_formula_preview", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FormulaPreviewPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string expr);

    /// <summary>Frequency columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_frequency_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FrequencyColumnsPtr(nint ds);

    /// <summary>Get column rail width.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_get_column_rail_width", CallingConvention = CallingConvention.Cdecl)]
    public static extern double GetColumnRailWidth(nint ds);

    /// <summary>Get parameter label formula; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_get_parameter_label_formula", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetParameterLabelFormulaPtr(nint ds);

    /// <summary>Grid absolute row.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_grid_absolute_row", CallingConvention = CallingConvention.Cdecl)]
    public static extern long GridAbsoluteRow(nint ds, long displayRow);

    /// <summary>Grid display row.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_grid_display_row", CallingConvention = CallingConvention.Cdecl)]
    public static extern long GridDisplayRow(nint ds, long absoluteRow);

    /// <summary>Has column identifiers: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_has_column_identifiers", CallingConvention = CallingConvention.Cdecl)]
    public static extern int HasColumnIdentifiers(nint ds);

    /// <summary>Has parameter label: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_has_parameter_label", CallingConvention = CallingConvention.Cdecl)]
    public static extern int HasParameterLabel(nint ds);

    /// <summary>Has value labels or missing: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_has_value_labels_or_missing", CallingConvention = CallingConvention.Cdecl)]
    public static extern int HasValueLabelsOrMissing(nint ds);

    /// <summary>Label formula preview; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_label_formula_preview", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint LabelFormulaPreviewPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string expr);

    /// <summary>Level options for type; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_level_options_for_type", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint LevelOptionsForTypePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string typeKey);

    /// <summary>Measurement candidates; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_measurement_candidates", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MeasurementCandidatesPtr(nint ds);

    /// <summary>Measurement columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_measurement_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MeasurementColumnsPtr(nint ds);

    /// <summary>Move columns: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_move_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern int MoveColumns(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string indicesCsv, int toStart);

    /// <summary>Move descriptor row: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_move_descriptor_row", CallingConvention = CallingConvention.Cdecl)]
    public static extern int MoveDescriptorRow(nint ds, int from, int to);

    /// <summary>Navigator column widths; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_navigator_column_widths", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint NavigatorColumnWidthsPtr(nint ds);

    /// <summary>Navigator descriptor width key; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_navigator_descriptor_width_key", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint NavigatorDescriptorWidthKeyPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    /// <summary>Numeric columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_numeric_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint NumericColumnsPtr(nint ds);

    /// <summary>Numeric columns with identifiers; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_numeric_columns_with_identifiers", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint NumericColumnsWithIdentifiersPtr(nint ds);

    /// <summary>Orderable levels arranged; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_orderable_levels_arranged", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint OrderableLevelsArrangedPtr(nint ds, int col, int orderSource);

    /// <summary>Parameter label; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_parameter_label", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ParameterLabelPtr(nint ds, int col);

    /// <summary>Raw cell; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_raw_cell", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RawCellPtr(nint ds, long row, int col);

    /// <summary>Redo: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_redo", CallingConvention = CallingConvention.Cdecl)]
    public static extern int Redo(nint ds);

    /// <summary>Redo action name; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_redo_action_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RedoActionNamePtr(nint ds);

    /// <summary>Remove columns.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_remove_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern int RemoveColumns(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string indicesCsv);

    /// <summary>Remove descriptor row: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_remove_descriptor_row", CallingConvention = CallingConvention.Cdecl)]
    public static extern int RemoveDescriptorRow(nint ds, int index);

    /// <summary>Remove duplicate rows.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_remove_duplicate_rows", CallingConvention = CallingConvention.Cdecl)]
    public static extern int RemoveDuplicateRows(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string keysCsv,
        int keepLast);

    /// <summary>Rename column; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_rename_column", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint RenameColumnPtr(nint ds, int col, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    /// <summary>Rename descriptor row: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_rename_descriptor_row", CallingConvention = CallingConvention.Cdecl)]
    public static extern int RenameDescriptorRow(nint ds, int index, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    /// <summary>Reorder columns: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_reorder_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ReorderColumns(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string newOrderCsv);

    /// <summary>Rescale: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_rescale", CallingConvention = CallingConvention.Cdecl)]
    public static extern int Rescale(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Row filtered out: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_row_filtered_out", CallingConvention = CallingConvention.Cdecl)]
    public static extern int RowFilteredOut(nint ds, long absoluteRow);

    /// <summary>Row is marked: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_row_is_marked", CallingConvention = CallingConvention.Cdecl)]
    public static extern int RowIsMarked(nint ds, long row);

    /// <summary>Selection targets; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_selection_targets", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SelectionTargetsPtr(nint ds, int clicked,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string selectionCsv);

    /// <summary>Set cell.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_cell", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetCell(nint ds, long row, int col, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

    /// <summary>Set column rail width.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_column_rail_width", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetColumnRailWidth(nint ds, double value);

    /// <summary>Set formula output: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_set_formula_output", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetFormulaOutput(nint ds, int col, [MarshalAs(UnmanagedType.LPUTF8Str)] string typeKey);

    /// <summary>Set navigator column width.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_navigator_column_width", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetNavigatorColumnWidth(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string key,
        double width);

    /// <summary>Set parameter label formula: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_parameter_label_formula", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetParameterLabelFormula(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string expr);

    /// <summary>Set preferences.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_set_preferences", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetPreferences([MarshalAs(UnmanagedType.LPUTF8Str)] string preferencesJson);

    /// <summary>Set use labels in pickers.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_set_use_labels_in_pickers", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetUseLabelsInPickers(nint ds, int value);

    /// <summary>Shows derived label row: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_shows_derived_label_row", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ShowsDerivedLabelRow(nint ds);

    /// <summary>Split columns: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_split_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SplitColumns(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string reqJson);

    /// <summary>Split columns check; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_split_columns_check", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SplitColumnsCheckPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string reqJson);

    /// <summary>Spreadsheet XLSX bytes; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_spreadsheet_xlsx_bytes", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SpreadsheetXlsxBytesPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string exporter,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string sheetName, out nint dataPtr, out long dataLen);

    /// <summary>Stage columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_stage_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint StageColumnsPtr(nint ds);

    /// <summary>Subgroup columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_subgroup_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SubgroupColumnsPtr(nint ds);

    /// <summary>Supports inspector dock: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_supports_inspector_dock", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SupportsInspectorDock(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Undo: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_undo", CallingConvention = CallingConvention.Cdecl)]
    public static extern int Undo(nint ds);

    /// <summary>Undo action name; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_undo_action_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint UndoActionNamePtr(nint ds);

    /// <summary>Unique column name; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_unique_column_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint UniqueColumnNamePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string baseName);

    /// <summary>Update column descriptor: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_update_column_descriptor", CallingConvention = CallingConvention.Cdecl)]
    public static extern int UpdateColumnDescriptor(nint ds, int col, int rowIndex,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

    /// <summary>Update formula; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_update_formula", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint UpdateFormulaPtr(nint ds, int col, [MarshalAs(UnmanagedType.LPUTF8Str)] string expr);

    /// <summary>Use labels in pickers: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dataset_use_labels_in_pickers", CallingConvention = CallingConvention.Cdecl)]
    public static extern int UseLabelsInPickers(nint ds);

    /// <summary>Value labels; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_value_labels", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ValueLabelsPtr(nint ds, int col);

    /// <summary>Value labels summary; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_value_labels_summary", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ValueLabelsSummaryPtr(nint ds, int col);
}
