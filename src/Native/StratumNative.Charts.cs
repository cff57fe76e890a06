using System.Runtime.InteropServices;

namespace StratumWin.Native;

// Chart bridge calls: each chart kind's settings, display list, hit tests, zoom, galleries.
internal static partial class StratumNative
{
    /// <summary>Annotation default dashes; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_annotation_default_dashes", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnnotationDefaultDashesPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Annotation default widths; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_annotation_default_widths", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnnotationDefaultWidthsPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Annotation defaults; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_annotation_defaults", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AnnotationDefaultsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Axis columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_axis_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AxisColumnsPtr(nint ds);

    /// <summary>Axis kinds JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_axis_kinds_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AxisKindsJson(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int classificationCode);

    /// <summary>Bar display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bar_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BarDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Bar gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bar_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BarGalleryKeysPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Bar gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bar_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BarGalleryLegendPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Bar hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bar_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BarHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Bar is transposed: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bar_is_transposed", CallingConvention = CallingConvention.Cdecl)]
    public static extern int BarIsTransposed(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Bar stats JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bar_stats_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BarStatsJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Bar zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bar_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BarZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double w,
        double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Biplot axis choices; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_biplot_axis_choices", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BiplotAxisChoicesPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Biplot display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_biplot_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BiplotDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Biplot hit row.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_biplot_hit_row", CallingConvention = CallingConvention.Cdecl)]
    public static extern int BiplotHitRow(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Biplot hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_biplot_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BiplotHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Biplot loupe rects; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_biplot_loupe_rects", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BiplotLoupeRectsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Biplot zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_biplot_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BiplotZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double w,
        double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Box whisker display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_boxwhisker_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BoxWhiskerDisplayListPtr(nint ds, int col, int whiskerType, int flags, int trendType,
        int statsMask, [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Box whisker gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_boxwhisker_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BoxWhiskerGalleryLegendPtr(nint ds, int col, int whiskerType, int flags, int trendType,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv, int paramGallery,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Box whisker hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_boxwhisker_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BoxWhiskerHitTestPtr(nint ds, int col, int whiskerType, int flags, int trendType,
        int statsMask, [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Box whisker zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_boxwhisker_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BoxWhiskerZoomGeometryPtr(nint ds, int col, int whiskerType, int flags, int trendType,
        int statsMask, [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double w, double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Bubble display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bubble_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BubbleDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Bubble gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bubble_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BubbleGalleryKeysPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Bubble gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bubble_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BubbleGalleryLegendPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Bubble hit reveal; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bubble_hit_reveal", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BubbleHitRevealPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Bubble hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bubble_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BubbleHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Bubble loupe rects; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bubble_loupe_rects", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BubbleLoupeRectsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Bubble zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bubble_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint BubbleZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double w,
        double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Chart is zoomed: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chart_is_zoomed", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ChartIsZoomed(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Chart zoom axes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chart_zoom_axes", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ChartZoomAxes(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Chart zoom pan: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chart_zoom_pan", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ChartZoomPan(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string geometryJson, double dx, double dy);

    /// <summary>Chart zoom reset: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chart_zoom_reset", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ChartZoomReset(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Chart zoom to: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chart_zoom_to", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ChartZoomTo(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string geometryJson, double px0, double py0, double px1, double py1);

    /// <summary>Cluster centers JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_cluster_centers_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ClusterCentersJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Clustering add column; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_clustering_add_column", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ClusteringAddColumnPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    /// <summary>Clustering display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_clustering_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ClusteringDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Clustering hit reveal; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_clustering_hit_reveal", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ClusteringHitRevealPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Clustering hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_clustering_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ClusteringHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Clustering zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_clustering_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ClusteringZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double w, double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Contour plot display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_contour_plot_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ContourPlotDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Contour plot empty message; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_contour_plot_empty_message", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ContourPlotEmptyMessagePtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Contour plot gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_contour_plot_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ContourPlotGalleryKeysPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Contour plot hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_contour_plot_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ContourPlotHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Contour plot plot rect; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_contour_plot_plot_rect", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ContourPlotPlotRectPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Contour zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_contour_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ContourZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double w,
        double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Control bar summaries; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_control_bar_summaries", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlBarSummariesPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Control chart accepts custom center: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_accepts_custom_center", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ControlChartAcceptsCustomCenter(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double v);

    /// <summary>Control chart all rules mask.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_all_rules_mask", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ControlChartAllRulesMask();

    /// <summary>Control chart auto title; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_auto_title", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlChartAutoTitlePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Control chart clear exclusions.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_clear_exclusions", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ControlChartClearExclusions(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Control chart default rules mask.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_default_rules_mask", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ControlChartDefaultRulesMask();

    /// <summary>Control chart display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlChartDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Control chart excluded count.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_excluded_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ControlChartExcludedCount(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Control chart exclusion state.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_exclusion_state", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ControlChartExclusionState(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double width, double height, double px, double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Control chart gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlChartGalleryKeysPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Control chart gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlChartGalleryLegendPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Control chart hit reveal; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_hit_reveal", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlChartHitRevealPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Control chart hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlChartHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Control chart is gallery: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_is_gallery", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ControlChartIsGallery(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Control chart panels; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_panels", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlChartPanelsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Control chart phase values; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_phase_values", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlChartPhaseValuesPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Control chart rule details; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_rule_details", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlChartRuleDetailsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Control chart rule run lengths; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_rule_run_lengths", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlChartRuleRunLengthsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Control chart toggle exclusion: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_toggle_exclusion", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ControlChartToggleExclusion(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double width, double height, double px, double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Control chart western electric rules mask.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_western_electric_rules_mask", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ControlChartWesternElectricRulesMask();

    /// <summary>Control chart zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_controlchart_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ControlChartZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, int cellMode, double w, double h,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Curve gallery cells; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_curve_gallery_cells", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CurveGalleryCellsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Density display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_density_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DensityDisplayListPtr(nint ds, int col, int flags, int bandwidthRule, double bandwidth,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Density gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_density_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DensityGalleryLegendPtr(nint ds, int col, int flags, int bandwidthRule, double bandwidth,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Density hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_density_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DensityHitTestPtr(nint ds, int col, int flags, int bandwidthRule, double bandwidth,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Density plot rect; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_density_plot_rect", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DensityPlotRectPtr(nint ds, int col, int flags, int bandwidthRule, double bandwidth,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Density zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_density_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DensityZoomGeometryPtr(nint ds, int col, int flags, int bandwidthRule, double bandwidth,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double w, double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Dist gallery cells; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dist_gallery_cells", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DistGalleryCellsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Dist has multiple boxes: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dist_has_multiple_boxes", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DistHasMultipleBoxes(nint ds, int col,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv, int paramGallery);

    /// <summary>Dot strip display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dotstrip_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DotStripDisplayListPtr(nint ds, int col, int flags, int layout,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Dot strip gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dotstrip_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DotStripGalleryLegendPtr(nint ds, int col, int flags, int layout,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Dot strip hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dotstrip_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DotStripHitTestPtr(nint ds, int col, int flags, int layout,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Dot strip plot rect; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dotstrip_plot_rect", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DotStripPlotRectPtr(nint ds, int col, int flags, int layout,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Dot strip zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_dotstrip_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint DotStripZoomGeometryPtr(nint ds, int col, int flags, int layout,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double w, double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Ecdf display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ecdf_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EcdfDisplayListPtr(nint ds, int col, int flags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Ecdf gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ecdf_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EcdfGalleryLegendPtr(nint ds, int col, int flags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Ecdf hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ecdf_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EcdfHitTestPtr(nint ds, int col, int flags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Ecdf loupe rects; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ecdf_loupe_rects", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EcdfLoupeRectsPtr(nint ds, int col, int flags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Ecdf plot rect; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ecdf_plot_rect", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EcdfPlotRectPtr(nint ds, int col, int flags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Ecdf zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ecdf_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint EcdfZoomGeometryPtr(nint ds, int col, int flags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double w,
        double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Fetch shape.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_fetch_shape", CallingConvention = CallingConvention.Cdecl)]
    public static extern void FetchShape(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Gallery legend display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_gallery_legend_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GalleryLegendDisplayListPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string json,
        double width, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Gallery legend height.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_gallery_legend_height", CallingConvention = CallingConvention.Cdecl)]
    public static extern double GalleryLegendHeight([MarshalAs(UnmanagedType.LPUTF8Str)] string json, double width);

    /// <summary>Get bar; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_bar", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetBarPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get biplot; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_biplot", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetBiplotPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get box whisker; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_boxwhisker", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetBoxWhiskerPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get bubble; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_bubble", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetBubblePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get clustering; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_clustering", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetClusteringPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get contour plot; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_contour_plot", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetContourPlotPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get control chart; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_controlchart", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetControlChartPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get density; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_density", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetDensityPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get dot strip; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_dotstrip", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetDotStripPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get ecdf; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_ecdf", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetEcdfPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get gallery; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_gallery", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetGalleryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Get heatmap; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_heatmap", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetHeatmapPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get histogram; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_histogram", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetHistogramPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get interaction.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_interaction", CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetInteraction(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, out int z,
        out int t);

    /// <summary>Get mosaic; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_mosaic", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetMosaicPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get parallel plot; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_parallelplot", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetParallelPlotPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get pareto; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_pareto", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetParetoPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get pie; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_pie", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetPiePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get point labels; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_point_labels", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetPointLabelsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get process capability; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_process_capability", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetProcessCapabilityPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get QQ; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_qq", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetQQPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get scatter; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_scatter", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetScatterPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get slopegraph; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_slopegraph", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetSlopegraphPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get style; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_style", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetStylePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel);

    /// <summary>Get treemap; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_treemap", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetTreemapPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get trend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_trend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetTrendPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Get violin; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_get_violin", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint GetViolinPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Heatmap auto bins x.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_heatmap_auto_bins_x", CallingConvention = CallingConvention.Cdecl)]
    public static extern int HeatmapAutoBinsX(nint ds);

    /// <summary>Heatmap display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_heatmap_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint HeatmapDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Heatmap gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_heatmap_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint HeatmapGalleryKeysPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Heatmap hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_heatmap_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint HeatmapHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Heatmap zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_heatmap_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint HeatmapZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double w,
        double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Histogram display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_histogram_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint HistogramDisplayListPtr(nint ds, int col, int ruleCode, int binCount, double binWidth,
        int flags, int statsMask, int showStats, int normalityCode,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel,
        int cellMode, double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Histogram gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_histogram_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint HistogramGalleryLegendPtr(nint ds, int col, int flags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Histogram hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_histogram_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint HistogramHitTestPtr(nint ds, int col, int ruleCode, int binCount, double binWidth,
        int flags, int statsMask, int showStats, int normalityCode,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel,
        int cellMode, double width, double height, double px, double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Histogram JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_histogram_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint HistogramJsonPtr(nint ds, int col, int ruleCode, int binCount, double binWidth);

    /// <summary>Histogram zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_histogram_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint HistogramZoomGeometryPtr(nint ds, int col, int ruleCode, int binCount, double binWidth,
        int flags, int statsMask, int showStats, int normalityCode,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel,
        int cellMode, double w, double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Legend tab shows: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_legend_tab_shows", CallingConvention = CallingConvention.Cdecl)]
    public static extern int LegendTabShows(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Mosaic display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_mosaic_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MosaicDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Mosaic gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_mosaic_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MosaicGalleryKeysPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Mosaic gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_mosaic_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MosaicGalleryLegendPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Mosaic hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_mosaic_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MosaicHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Mosaic plot rect; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_mosaic_plot_rect", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MosaicPlotRectPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Note base font size.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_note_base_font_size", CallingConvention = CallingConvention.Cdecl)]
    public static extern double NoteBaseFontSize();

    /// <summary>Parallel plot color continuous: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_parallelplot_color_continuous", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ParallelPlotColorContinuous(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Parallel plot display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_parallelplot_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ParallelPlotDisplayListPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Parallel plot hit reveal; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_parallelplot_hit_reveal", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ParallelPlotHitRevealPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        int cellMode, double width, double height, double px, double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Parallel plot hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_parallelplot_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ParallelPlotHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        int cellMode, double width, double height, double px, double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Parallel plot plot rect; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_parallelplot_plot_rect", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ParallelPlotPlotRectPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        int cellMode, double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Pareto display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pareto_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ParetoDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Pareto gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pareto_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ParetoGalleryKeysPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Pareto gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pareto_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ParetoGalleryLegendPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Pareto hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pareto_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ParetoHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Pie display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pie_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint PieDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Pie gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pie_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint PieGalleryKeysPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Pie gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pie_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint PieGalleryLegendPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Pie hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_pie_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint PieHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Process capability display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_process_capability_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ProcessCapabilityDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int cellMode, double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Process capability export text; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_process_capability_export_text", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ProcessCapabilityExportTextPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int fmt);

    /// <summary>Process capability JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_process_capability_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ProcessCapabilityJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Process capability zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_process_capability_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ProcessCapabilityZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double w, double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>QQ display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_qq_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint QQDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>QQ distributions JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_qq_distributions_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint QQDistributionsJsonPtr(nint ds);

    /// <summary>QQ gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_qq_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint QQGalleryKeysPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>QQ gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_qq_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint QQGalleryLegendPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>QQ hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_qq_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint QQHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>QQ loupe rects; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_qq_loupe_rects", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint QQLoupeRectsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>QQ overlay keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_qq_overlay_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint QQOverlayKeys(int dist);

    /// <summary>QQ zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_qq_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint QQZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double w,
        double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Scatter axis revert column; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_axis_revert_column", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScatterAxisRevertColumnPtr(nint ds);

    /// <summary>Scatter correlations are drawn: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_correlations_are_drawn", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ScatterCorrelationsAreDrawn(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Scatter display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScatterDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Scatter fits JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_fits_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScatterFitsJsonPtr(nint ds);

    /// <summary>Scatter gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScatterGalleryKeysPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Scatter gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScatterGalleryLegendPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv);

    /// <summary>Scatter gallery sections; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_gallery_sections", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScatterGallerySectionsPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId);

    /// <summary>Scatter hit reveal; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_hit_reveal", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScatterHitRevealPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Scatter hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScatterHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Scatter JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScatterJsonPtr(nint ds, int xcol, int ycol);

    /// <summary>Scatter loupe rects; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_loupe_rects", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScatterLoupeRectsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Scatter zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_scatter_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ScatterZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double w,
        double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Series tab rows; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_series_tab_rows", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SeriesTabRowsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Set bar.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_bar", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetBar(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int statCode,
        int seriesType, int sort, int flags, int barMark, int errorBars, double qPercent, double confidencePercent,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv);

    /// <summary>Set biplot.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_biplot", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetBiplot(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int standardise,
        int pc1, int pc2, [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string groupsCsv);

    /// <summary>Set box whisker.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_boxwhisker", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetBoxWhisker(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int col,
        int whiskerType, int flags, int trendType, int statsMask, int paramGallery,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv);

    /// <summary>Set bubble.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_bubble", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetBubble(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int fitCode, int flags,
        double smooth, int sizeModeCode, double minDiameter, double maxDiameter,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string refLines, int xCol, int yCol, int sizeCol,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string groupsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv);

    /// <summary>Set category order: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_column_set_category_order", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetCategoryOrder(nint ds, int col, [MarshalAs(UnmanagedType.LPUTF8Str)] string orderJson);

    /// <summary>Set clustering.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_clustering", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetClustering(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int method,
        int distance, int linkage, int view, int axisMode, int flags, int k, int restarts, int seed, int elbowKMax,
        int dendroLeaves, [MarshalAs(UnmanagedType.LPUTF8Str)] string variablesCsv, int axisXIdx, int axisYIdx,
        int algorithm, double tolerance);

    /// <summary>Set contour plot.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_contour_plot", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetContourPlot(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int xIdx,
        int yIdx, int zIdx, int aggIdx, int levels, int filled, int showPoints, int paletteIdx, double bandwidth,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv);

    /// <summary>Set control chart.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_controlchart", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetControlChart(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int valueCol,
        int subgroupCol, int sampleSizeCol, int orderCol, int subgroupSize, int dispersionMode, int limitsSource,
        int rulesMask, int flags, double customCenter, double customSigma, double cusumK, double cusumH,
        double ewmaLambda, double ewmaL, [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv, int phaseCol,
        int phaseMode, [MarshalAs(UnmanagedType.LPUTF8Str)] string baselinePhase, double kSigma, int mrSpan,
        int mrMethod, [MarshalAs(UnmanagedType.LPUTF8Str)] string ruleRunLengthsCsv);

    /// <summary>Set density.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_density", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetDensity(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int col, int flags,
        int bandwidthRule, double bandwidth, int paramGallery,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv);

    /// <summary>Set dot.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_dot", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetDot(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int lollipop,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string groupByCsv, int rawLabelIdx);

    /// <summary>Set dot strip.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_dotstrip", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetDotStrip(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int col, int flags,
        int layout, int paramGallery, [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv);

    /// <summary>Set dumbbell.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_dumbbell", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetDumbbell(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string endpointsCsv, int rawLabelIdx, int inputForm, int endpointColIdx,
        int valueIdx);

    /// <summary>Set ecdf.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_ecdf", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetEcdf(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int col, int flags,
        int paramGallery, [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv);

    /// <summary>Set gallery: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_gallery", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetGallery(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Set heatmap.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_heatmap", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetHeatmap(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int xIndex,
        int yIndex, int zIndex, int aggCode, int shapeCode, int paletteCode, int binsX, double aspect,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv);

    /// <summary>Set histogram.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_histogram", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetHistogram(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int col, int rule,
        int bins, double binWidth, int flags, int statsMask, int showStats, int normalityCode,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv);

    /// <summary>Set histogram anchor.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_histogram_anchor", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetHistogramAnchor(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int hasValue,
        double anchor);

    /// <summary>Set interaction.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_interaction", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetInteraction(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId, int zoom,
        int tooltips);

    /// <summary>Set mosaic.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_mosaic", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetMosaic(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int xCol, int yCol,
        int colorMode, int label, int flags, [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv, int frequency);

    /// <summary>Set parallel plot.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_parallelplot", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetParallelPlot(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string varsCsv, int colorByIdx, int normalization,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string invertedCsv, int rampIdx);

    /// <summary>Set pareto.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_pareto", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetPareto(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int topN, int sort,
        int seriesType, int barMark, int flags, [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv);

    /// <summary>Set pareto threshold.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_pareto_threshold", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetParetoThreshold(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double percent);

    /// <summary>Set pie.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_pie", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetPie(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int categoryCol,
        int measureCol, int sort, int sliceLabels, int legendDetail, int flags, double otherPct,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv);

    /// <summary>Set pie geometry.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_pie_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetPieGeometry(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double startAngle,
        int clockwise, double holeSize);

    /// <summary>Set point labels; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_point_labels", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SetPointLabelsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string columnsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string scope);

    /// <summary>Set process capability.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_process_capability", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetProcessCapability(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        int valueCol, int subgroupCol, int orderCol, int subgroupSize, int dispersionMode, int unbiasWithin,
        int unbiasOverall, int distribution, int hasLSL, int hasUSL, int hasTarget, double lsl, double usl,
        double target, int binRule, int binCount, double binWidth, int showIntervals, double confidencePercent,
        int showSigmaShift);

    /// <summary>Set QQ.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_qq", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetQQ(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int dist, int flags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv);

    /// <summary>Set scatter.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_scatter", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetScatter(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int fitCode,
        int flags, double smooth, [MarshalAs(UnmanagedType.LPUTF8Str)] string refLines,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string xsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string ysCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string groupsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv,
        int orderByCol, int corrMask);

    /// <summary>Set slopegraph.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_slopegraph", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetSlopegraph(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int inputForm,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string stagesCsv, int labelIdx, int entityIdx, int stageColIdx,
        int valueIdx, int statCode, int colorMode, [MarshalAs(UnmanagedType.Bool)] bool showYAxis, int wideLines);

    /// <summary>Set style: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_style", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetStyle(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Set treemap.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_treemap", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetTreemap(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int categoryCol,
        int measureCol, int tileLabels, int legendDetail, int flags, double otherPct,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string levelsCsv);

    /// <summary>Set trend.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_trend", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetTrend(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string depVarsJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string indepCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryCsv, int fitCode, int flags, double fitSmooth, int maWindow);

    /// <summary>Set violin.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_analysis_set_violin", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetViolin(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int col, int flags,
        int trendType, int statsMask, int inner, int scale, int bandwidthRule, double bandwidth, int paramGallery,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv);

    /// <summary>Slopegraph display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_slopegraph_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SlopegraphDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        int cellMode, double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Slopegraph hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_slopegraph_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SlopegraphHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        int cellMode, double width, double height, double px, double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Slopegraph plot rect; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_slopegraph_plot_rect", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SlopegraphPlotRectPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        int cellMode, double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Slopegraph zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_slopegraph_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SlopegraphZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double w, double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Treemap display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_treemap_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TreemapDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Treemap gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_treemap_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TreemapGalleryKeysPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Treemap gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_treemap_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TreemapGalleryLegendPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Treemap hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_treemap_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TreemapHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Trend display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TrendDisplayListPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Trend fits JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_fits_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TrendFitsJsonPtr(nint ds);

    /// <summary>Trend gallery keys; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_gallery_keys", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TrendGalleryKeysPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Trend gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TrendGalleryLegendPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Trend hit reveal; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_hit_reveal", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TrendHitRevealPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Trend hit row.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_hit_row", CallingConvention = CallingConvention.Cdecl)]
    public static extern int TrendHitRow(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Trend hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TrendHitTestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Trend loupe rects; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_loupe_rects", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TrendLoupeRectsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisId,
        double width, double height, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Trend new dep var JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_new_dep_var_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TrendNewDepVarJsonPtr();

    /// <summary>Trend stat label; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_stat_label", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TrendStatLabelPtr(int code, double qPercent, double confidence);

    /// <summary>Trend stats JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_stats_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TrendStatsJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Trend zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_trend_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint TrendZoomGeometryPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double w,
        double h, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Violin display list; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_violin_displaylist", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ViolinDisplayListPtr(nint ds, int col, int flags, int trendType, int statsMask, int inner,
        int scale, int bandwidthRule, double bandwidth, [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height,
        DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Violin gallery legend; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_violin_gallery_legend", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ViolinGalleryLegendPtr(nint ds, int col, int flags, int trendType,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv, int paramGallery,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>Violin hit reveal; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_violin_hit_reveal", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ViolinHitRevealPtr(nint ds, int col, int flags, int trendType, int statsMask, int inner,
        int scale, int bandwidthRule, double bandwidth, [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Violin hit test; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_violin_hit_test", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ViolinHitTestPtr(nint ds, int col, int flags, int trendType, int statsMask, int inner,
        int scale, int bandwidthRule, double bandwidth, [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryRawKey, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string panelLabel, int cellMode, double width, double height, double px,
        double py, DisplayListReplayer.MeasureDelegate measure);

    /// <summary>Violin zoom geometry; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_violin_zoom_geometry", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ViolinZoomGeometryPtr(nint ds, int col, int flags, int trendType, int statsMask,
        int inner, int scale, int bandwidthRule, double bandwidth,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partitionColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string galleryColsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string paramsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dataGroupColsCsv, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        double w, double h, DisplayListReplayer.MeasureDelegate measure);
}
