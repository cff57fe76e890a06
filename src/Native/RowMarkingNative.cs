/*
 * Declares the managed entry points into the StratumBridge native library and decodes what some of
 * them return. The calls fall into three groups: handle-free begin/end guards, one mark-gesture
 * call per chart kind, and the label, row-selection and datasheet calls. Every import uses the
 * cdecl convention, and every string argument is marshaled as a null-terminated UTF-8 buffer.
 * Calls ending in Ptr, and the gesture calls, return an IntPtr that callers pass to
 * StratumNative.TakeString or to Reply, which parses JSON into a RowMarkReply and falls back to
 * RowMarkReply.None. Csv builds the comma-joined row lists that the rowsCsv parameters take.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>
/// Pinvoke over the mark-gesture / page-title / single-export loop-guard / row-marking / chart-label /
/// datasheet ABI. Replies are read through the string/JSON seam via
/// <see cref="StratumNative.TakeString(IntPtr)"/>.
/// </summary>
internal static class RowMarkingNative
{
    /// <summary>
    /// Every import binds to this one library name, so renaming it retargets the whole class. The
    /// bare name has no extension, which lets the runtime's native-library probing add the platform
    /// suffix, such as .dll on Windows.
    /// </summary>
    private const string Dll = "StratumBridge";
    /// <summary>
    /// This must match how the native exports were built. On 32-bit x86 a mismatch unbalances the
    /// stack after each call; x64 has only one convention, so a mismatch there shows no symptom.
    /// </summary>
    private const CallingConvention Cc = CallingConvention.Cdecl;

    #region Single-export loop guard (stratum_single_export_begin/end)

    /// <summary>
    /// Neither call takes a handle, so this guard is not tied to any dataset. The managed side
    /// keeps no counter, so pairing each Begin with an End is entirely up to the caller.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_single_export_begin", CallingConvention = Cc)] public static extern void SingleExportBegin();
    [DllImport(Dll, EntryPoint = "stratum_single_export_end", CallingConvention = Cc)] public static extern void SingleExportEnd();

    #endregion

    #region Page-title guard (stratum_page_title_begin/end/active)

    /// <summary>
    /// Like the export guard, these calls are handle-free and hold no managed state.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_page_title_begin", CallingConvention = Cc)] public static extern void PageTitleBegin();
    [DllImport(Dll, EntryPoint = "stratum_page_title_end", CallingConvention = Cc)] public static extern void PageTitleEnd();
    /// <summary>
    /// Returns a raw int rather than a marshaled bool, so callers must test it against zero
    /// themselves.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_page_title_active", CallingConvention = Cc)] public static extern int PageTitleActive();

    #endregion

    #region Mark gestures (stratum_*_mark_gesture)

    /// <summary>
    /// This is the template most gesture calls follow: the handle h, the analysis id, an optional
    /// gallery key and panel label, cellMode, the canvas size w and hgt, the op code, the two
    /// corners of the gesture rectangle, and a measure callback. The marshaler keeps the delegate's
    /// function pointer valid only for the duration of the call. P/Invoke binds arguments by
    /// position, so the parameter order must match the native export exactly.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_scatter_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Scatter(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the same argument layout as Scatter.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_bubble_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Bubble(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// There is no galleryRawKey here, so panelLabel follows id directly. Passing Scatter-style
    /// arguments would shift every later value by one.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_biplot_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Biplot(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the same reduced layout as Biplot: id and panelLabel, with no gallery key.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_regression_plot_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr RegressionPlot(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the full Scatter layout with both the gallery key and the panel label.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_trend_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Trend(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// The reverse of Biplot: galleryRawKey is present but panelLabel is absent, so cellMode comes
    /// right after the gallery key.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_controlchart_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr ControlChart(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the same argument layout as Scatter.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_qq_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr QQ(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Chart settings come first as ints, followed by four CSV strings. Unlike Scatter, id comes
    /// after galleryRawKey here, so the two strings are easy to swap by mistake. A null CSV string
    /// is marshaled as a null pointer, not as an empty string.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_boxwhisker_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr BoxWhisker(nint h, int col, int whiskerType, int flags, int trendType,
        int statsMask,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Only the id is passed, with no gallery key or panel label; the geometry and op arguments
    /// follow it directly.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_parallelplot_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr ParallelPlot(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int cellMode, double w, double hgt, int op, double x0, double y0, double x1, double y1,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// binCount is an int and binWidth a double, passed side by side. This call has no paramsCsv or
    /// dataGroupColsCsv, unlike BoxWhisker.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_histogram_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Histogram(nint h, int col, int ruleCode, int binCount, double binWidth,
        int flags, int statsMask, int showStats, int normalityCode,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// bandwidth is the only double among the leading settings, and it sits after the int
    /// bandwidthRule. The CSV group matches BoxWhisker: partition, gallery, params, then data-group
    /// columns.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_violin_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Violin(nint h, int col, int flags, int trendType, int statsMask,
        int inner, int scale, int bandwidthRule, double bandwidth,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Bar and the five imports after it (Pareto, Pie, Treemap, Mosaic, Heatmap) all use the
    /// Scatter layout unchanged.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_bar_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Bar(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the same argument layout as Scatter.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_pareto_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Pareto(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the same argument layout as Scatter.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_pie_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Pie(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the same argument layout as Scatter.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_treemap_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Treemap(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the same argument layout as Scatter.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_mosaic_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Mosaic(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the same argument layout as Scatter.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_heatmap_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Heatmap(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the same id-only layout as ParallelPlot.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_slopegraph_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Slopegraph(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int cellMode, double w, double hgt, int op, double x0, double y0, double x1, double y1,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Carries three CSV strings and has no dataGroupColsCsv, so it differs from Violin even though
    /// both take bandwidthRule and bandwidth.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_density_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Density(nint h, int col, int flags, int bandwidthRule, double bandwidth,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Only col and flags come before the CSV strings; the three CSV strings match Density's.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_ecdf_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Ecdf(nint h, int col, int flags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// The int layout sits between flags and the CSV strings. The CSV group matches BoxWhisker's
    /// four strings.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_dotstrip_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr DotStrip(nint h, int col, int flags, int layout,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the id-only layout, like ParallelPlot.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_process_capability_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr ProcessCapability(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int cellMode, double w, double hgt, int op, double x0, double y0, double x1, double y1,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the id-plus-panelLabel layout, like Biplot.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_clustering_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Clustering(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the same layout as Biplot.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_correspondence_map_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr CorrespondenceMap(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double w, double hgt,
        int op, double x0, double y0, double x1, double y1, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the id-only layout.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_decisiontree_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr DecisionTree(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int cellMode, double w, double hgt, int op, double x0, double y0, double x1, double y1,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>
    /// Uses the id-only layout, the same as DecisionTree.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_ensemble_mark_gesture", CallingConvention = Cc)]
    public static extern IntPtr Ensemble(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int cellMode, double w, double hgt, int op, double x0, double y0, double x1, double y1,
        DisplayListReplayer.MeasureDelegate measure);

    #endregion

    #region Analysis label / row-mark state (datasheet row ops)

    /// <summary>
    /// Returns an int flag; callers test it against zero.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_analysis_offers_edit_label", CallingConvention = Cc)]
    public static extern int OffersEditLabel(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>
    /// Takes only the dataset handle, with no analysis id. The returned pointer is a string for
    /// TakeString, not a RowMarkReply.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_dataset_selection_status", CallingConvention = Cc)]
    public static extern IntPtr SelectionStatusPtr(nint h);

    /// <summary>
    /// After the three strings come ten doubles, passed in pairs (rx, ry), (rw, rh), (ax, ay), (gx,
    /// gy), (cx, cy), and then the phase int. Every value is positional, so reordering a pair
    /// silently swaps coordinates.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_analysis_drag_label", CallingConvention = Cc)]
    public static extern int DragLabel(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panel,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string key,
        double rx, double ry, double rw, double rh, double ax, double ay,
        double gx, double gy, double cx, double cy, int phase);

    /// <summary>
    /// Targets one label, identified by panel and key. The next import resets all labels for the
    /// analysis.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_analysis_reset_label_position", CallingConvention = Cc)]
    public static extern int ResetLabelPosition(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panel,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    [DllImport(Dll, EntryPoint = "stratum_analysis_reset_label_positions", CallingConvention = Cc)]
    public static extern int ResetLabelPositions(nint h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    [DllImport(Dll, EntryPoint = "stratum_analysis_has_label_offsets", CallingConvention = Cc)]
    public static extern int HasLabelOffsets(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>
    /// The before-state is sent as a JSON string, which is marshaled as UTF-8 like every other
    /// string argument.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_analysis_register_notes_undo", CallingConvention = Cc)]
    public static extern int RegisterNotesUndo(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panel,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string beforeJson);

    /// <summary>
    /// Reports at dataset level; it takes no analysis id.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_dataset_has_row_marks", CallingConvention = Cc)]
    public static extern int HasRowMarks(nint h);

    /// <summary>
    /// Row indices cross the boundary as 64-bit long values, so the native parameters must be
    /// 64-bit too. hideFiltered is passed as an int flag.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_datasheet_row_click", CallingConvention = Cc)]
    public static extern long RowClick(nint h, long displayRow, int click, int hideFiltered,
        long cursorDisplayRow);

    /// <summary>
    /// The row is a 64-bit index, like the others on the datasheet calls.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_datasheet_row_is_selected", CallingConvention = Cc)]
    public static extern int RowIsSelected(nint h, long row);

    [DllImport(Dll, EntryPoint = "stratum_datasheet_row_selection_count", CallingConvention = Cc)]
    public static extern long RowSelectionCount(nint h);

    [DllImport(Dll, EntryPoint = "stratum_datasheet_row_selection_clear", CallingConvention = Cc)]
    public static extern void RowSelectionClear(nint h);

    /// <summary>
    /// Returns a string pointer in the same comma-separated form that Csv produces.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_dataset_selected_rows_csv", CallingConvention = Cc)]
    public static extern IntPtr SelectedRowsCsvPtr(nint h);

    /// <summary>
    /// rowsCsv is expected in the form Csv builds, for example rows 3, 7 and 9 become "3,7,9".
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_dataset_select_for_context_menu", CallingConvention = Cc)]
    public static extern int SelectForContextMenu(nint h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsCsv);

    /// <summary>
    /// Returns a long, unlike the int flags nearby.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_dataset_select_matching", CallingConvention = Cc)]
    public static extern long SelectMatching(nint h, long row,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string column);

    [DllImport(Dll, EntryPoint = "stratum_analysis_select_matching_columns_json", CallingConvention = Cc)]
    public static extern IntPtr SelectMatchingColumnsJsonPtr(nint h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>
    /// Takes no handle: the route depends only on these int flags. The returned route code is what
    /// PressReleasePtr expects as its first argument.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_chart_press_route", CallingConvention = Cc)]
    public static extern int PressRoute(int onLabel, int selects, int zooms, int shift, int command,
        int clickCount);

    /// <summary>
    /// Receives the route from PressRoute, plus the press rectangle and modifier flags. The result
    /// is a string pointer, not a reply for Reply.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_chart_press_release", CallingConvention = Cc)]
    public static extern IntPtr PressReleasePtr(int route, double x0, double y0, double x1, double y1,
        int shift, int command);

    /// <summary>
    /// Mixes int flags and 64-bit row indices in an interleaved order that must be kept.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_rows_menu_availability_json", CallingConvention = Cc)]
    public static extern IntPtr RowsMenuAvailabilityJsonPtr(nint h, int hasFocusedGrid, long cursorRow,
        long clickedRow, int hasFocusedDataset,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string matchColumn);

    /// <summary>
    /// tag selects the command as a UTF-8 string. Row arguments are 64-bit, like those of RowClick.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_datasheet_rows_command", CallingConvention = Cc)]
    public static extern long RowsCommand(nint h, [MarshalAs(UnmanagedType.LPUTF8Str)] string tag,
        long cursorRow, long clickedRow, int hideFiltered,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string matchColumn);

    [DllImport(Dll, EntryPoint = "stratum_dataset_row_marks_affect_data", CallingConvention = Cc)]
    public static extern int RowMarksAffectData(nint h);

    [DllImport(Dll, EntryPoint = "stratum_dataset_sort_reads_row_marks", CallingConvention = Cc)]
    public static extern int SortReadsRowMarks(nint h);

    /// <summary>
    /// Takes no handle at all, so its JSON does not depend on any dataset.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_sort_row_keys_json", CallingConvention = Cc)]
    public static extern IntPtr SortRowKeysJsonPtr();

    [DllImport(Dll, EntryPoint = "stratum_analysis_offers_row_marking", CallingConvention = Cc)]
    public static extern int OffersRowMarking(nint h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>
    /// The chart variant takes rows as a CSV string. The datasheet variant on the next import takes
    /// cursor and clicked rows instead.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_analysis_label_edit_prompt_json", CallingConvention = Cc)]
    public static extern IntPtr ChartLabelEditPromptPtr(nint h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsCsv);

    [DllImport(Dll, EntryPoint = "stratum_datasheet_label_edit_prompt_json", CallingConvention = Cc)]
    public static extern IntPtr DatasheetLabelEditPromptPtr(nint h, long cursorRow, long clickedRow);

    /// <summary>
    /// Returns a string pointer for the text currently held in column for those rows.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_label_edit_text", CallingConvention = Cc)]
    public static extern IntPtr LabelEditTextPtr(nint h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string column);

    /// <summary>
    /// The id is passed with the rows, column and new text. The result comes back as a string
    /// pointer.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_label_edit_write", CallingConvention = Cc)]
    public static extern IntPtr LabelEditWritePtr(nint h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string column,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    #endregion

    #region Decoding (string seam -> typed records)

    /// <summary>
    /// Matching ignores case, so keys such as "rows" or "allMarked" bind to the PascalCase
    /// properties. One shared instance lets System.Text.Json reuse its cached metadata across
    /// replies.
    /// </summary>
    private static readonly JsonSerializerOptions Opts =
        new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Any key missing from the JSON leaves its default value: Rows and Label stay null, and the
    /// numbers and AllMarked stay 0 and false. A numeric value that does not fit an int, such as
    /// 2.5 or 3000000000, throws JsonException, which Reply turns into None.
    /// </summary>
    private sealed class ReplyDto
    {
        public List<int> Rows { get; set; }
        public bool AllMarked { get; set; }
        public int Changed { get; set; }
        public int Selected { get; set; }
        public LabelDto Label { get; set; }
    }

    /// <summary>
    /// Rect and Anchor arrive as plain number arrays. ToLabel reads them by position and only after
    /// checking their lengths.
    /// </summary>
    private sealed class LabelDto
    {
        public string Panel { get; set; }
        public string Key { get; set; }
        public List<double> Rect { get; set; }
        public List<double> Anchor { get; set; }
        public bool Manual { get; set; }
    }

    /// <summary>
    /// Returns null when the label is absent, has no Key, or has a Rect shorter than 4 or an Anchor
    /// shorter than 2; extra elements are ignored. For example, Rect [10,20,30,40] with Anchor
    /// [5,6] and no Panel gives a PlacedLabel("", key, 10, 20, 30, 40, 5, 6, manual).
    /// </summary>
    private static PlacedLabel ToLabel(LabelDto l) =>
        l?.Key == null || l.Rect == null || l.Rect.Count < 4 || l.Anchor == null || l.Anchor.Count < 2
            ? null
            : new PlacedLabel(l.Panel ?? "", l.Key, l.Rect[0], l.Rect[1], l.Rect[2], l.Rect[3],
                l.Anchor[0], l.Anchor[1], l.Manual);

    /// <summary>Read the malloc'd reply and decode it into a record; <see cref="RowMarkReply.None"/> on
    /// an empty reply or a malformed payload.</summary>
    public static RowMarkReply Reply(IntPtr ptr)
    {
        // The pointer is read before any check, so every path through Reply reads it, including
        // the paths that return None.
        string raw = StratumNative.TakeString(ptr);
        // Returning early here avoids JSON parsing of an empty string, which would throw.
        if (string.IsNullOrEmpty(raw)) return RowMarkReply.None;
        try
        {
            // A literal "null" payload deserializes to a null dto, which the next line maps to
            // None.
            var dto = JsonSerializer.Deserialize<ReplyDto>(raw, Opts);
            // The constructor takes Selected last, after the label, which differs from the DTO's
            // property order. A missing Rows array becomes an empty list, so the reply never holds
            // null rows.
            return dto == null
                ? RowMarkReply.None
                : new RowMarkReply(dto.Rows ?? new List<int>(), dto.AllMarked, dto.Changed,
                    ToLabel(dto.Label), dto.Selected);
        }
        catch (JsonException)
        {
            // Only JsonException is caught. Anything else thrown by TakeString or the deserializer
            // propagates to the caller.
            return RowMarkReply.None;
        }
    }

    #endregion

    #region Wire helpers

    /// <summary>Canonical comma-separated form of some row indices — the shape the datasheet-row exports
    /// expect.</summary>
    public static string Csv(IEnumerable<int> rows) => string.Join(",", rows);

    #endregion
}
