/*
 * P/Invoke bindings to StratumBridge for row styles: menus, per-row states, applying markers or
 * custom colours, linking styles to a column, per-value column styles, and whether an analysis
 * uses row styles. Row sets go across as comma-separated text in rowsCsv, other text as UTF-8, and
 * colours as separate r, g, b doubles. JSON answers come back as an IntPtr that the caller reads
 * from unmanaged memory. The remaining calls return an int or a long.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;

namespace StratumWin.Native;

internal static class RowStyleNative
{
    private const string Dll = "StratumBridge";
    private const CallingConvention Cc = CallingConvention.Cdecl;
    /// <summary>
    /// Takes no handle, so the menu does not depend on any dataset.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_row_style_menu_json", CallingConvention = Cc)]
    public static extern IntPtr MenuJson();
    /// <summary>
    /// Answers for exactly the rows listed in rowsCsv.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_row_style_availability_json", CallingConvention = Cc)]
    public static extern IntPtr AvailabilityJson(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsCsv);
    /// <summary>
    /// Same row-list input as AvailabilityJson, but reports the current style states.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_row_style_states_json", CallingConvention = Cc)]
    public static extern IntPtr StatesJson(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsCsv);
    /// <summary>
    /// Datasheet variant: the rows are named by cursorRow and clickedRow as longs instead of by a
    /// CSV list.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_rows_menu_style_states_json", CallingConvention = Cc)]
    public static extern IntPtr DatasheetStatesJson(
        IntPtr h, long cursorRow, long clickedRow);
    /// <summary>
    /// tag is nullable; a null tag is passed as a null pointer.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_dataset_apply_row_style", CallingConvention = Cc)]
    public static extern int ApplyRowStyle(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? tag,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsCsv);
    /// <summary>
    /// Sets one colour, given as three double components, on every row in rowsCsv.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_dataset_set_rows_custom_color", CallingConvention = Cc)]
    public static extern int SetRowsCustomColor(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsCsv,
        double r, double g, double b);
    /// <summary>
    /// Datasheet counterpart of SetRowsCustomColor, with rows named by cursorRow and clickedRow.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_datasheet_set_custom_color", CallingConvention = Cc)]
    public static extern int DatasheetSetCustomColor(
        IntPtr h, long cursorRow, long clickedRow, double r, double g, double b);
    /// <summary>
    /// Starting data for a custom colour, keyed by the single row firstRow.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_row_style_custom_start_json", CallingConvention = Cc)]
    public static extern IntPtr CustomStartJson(
        IntPtr h, long firstRow);
    /// <summary>
    /// Datasheet counterpart of CustomStartJson, keyed by cursorRow and clickedRow.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_datasheet_custom_color_start_json", CallingConvention = Cc)]
    public static extern IntPtr DatasheetCustomStartJson(
        IntPtr h, long cursorRow, long clickedRow);
    [DllImport(Dll, EntryPoint = "stratum_row_style_link_prompt_json", CallingConvention = Cc)]
    public static extern IntPtr LinkPromptJson(
        IntPtr h, int markers);
    /// <summary>
    /// Same as LinkPromptJson, but narrowed to one column named by text.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_row_style_link_prompt_for_column_json", CallingConvention = Cc)]
    public static extern IntPtr LinkPromptForColumnJson(
        IntPtr h, int markers, [MarshalAs(UnmanagedType.LPUTF8Str)] string column);
    /// <summary>
    /// Takes a column index, whereas the link calls name the column by text.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_column_row_style_menu_json", CallingConvention = Cc)]
    public static extern IntPtr ColumnMenuJson(IntPtr h, int col);
    [DllImport(Dll, EntryPoint = "stratum_analysis_row_style_link_note_json", CallingConvention = Cc)]
    public static extern IntPtr LinkNoteJson(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);
    /// <summary>
    /// Takes scale as text and two RGB triples, lr/lg/lb and hr/hg/hb.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_row_style_link_apply", CallingConvention = Cc)]
    public static extern int LinkApply(
        IntPtr h, int markers, [MarshalAs(UnmanagedType.LPUTF8Str)] string column,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string scale,
        double lr, double lg, double lb, double hr, double hg, double hb);
    /// <summary>
    /// Returns an int rather than JSON.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_column_row_style_choose", CallingConvention = Cc)]
    public static extern int ColumnChoose(
        IntPtr h, int markers, [MarshalAs(UnmanagedType.LPUTF8Str)] string column);
    [DllImport(Dll, EntryPoint = "stratum_dataset_has_row_styles", CallingConvention = Cc)]
    public static extern int HasRowStyles(IntPtr h);
    /// <summary>
    /// Returns a plain long rather than JSON.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_dataset_row_styles_key", CallingConvention = Cc)]
    public static extern long RowStylesKey(IntPtr h);
    [DllImport(Dll, EntryPoint = "stratum_datasheet_row_looks_json", CallingConvention = Cc)]
    public static extern IntPtr RowLooksJson(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string rowsCsv);
    /// <summary>
    /// Takes no dataset handle; it draws one glyph from shape, RGBA doubles and size, and returns a
    /// native display-list pointer.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_row_style_glyph_displaylist", CallingConvention = Cc)]
    public static extern IntPtr GlyphDisplayList(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string shape, double r, double g, double b,
        double a, double size);
    [DllImport(Dll, EntryPoint = "stratum_row_state_filter_choices_json", CallingConvention = Cc)]
    public static extern IntPtr FilterChoicesJson(
        IntPtr h, int markers);
    /// <summary>
    /// Per-column query by index; ValueStylesJson below takes the same arguments.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_column_value_style_levels_json", CallingConvention = Cc)]
    public static extern IntPtr ValueStyleLevelsJson(IntPtr h, int col);
    [DllImport(Dll, EntryPoint = "stratum_column_value_styles_json", CallingConvention = Cc)]
    public static extern IntPtr ValueStylesJson(IntPtr h, int col);
    /// <summary>
    /// colsCsv lists columns as comma-separated text and stylesJson carries the styles, so one call
    /// applies one style set to many columns.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_column_apply_value_styles", CallingConvention = Cc)]
    public static extern int ApplyValueStyles(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string colsCsv,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string stylesJson);
    /// <summary>
    /// Analysis calls name the analysis by its id string.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_analysis_offers_row_styles", CallingConvention = Cc)]
    public static extern int OffersRowStyles(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);
    [DllImport(Dll, EntryPoint = "stratum_analysis_get_uses_row_styles", CallingConvention = Cc)]
    public static extern int GetUsesRowStyles(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);
    /// <summary>
    /// Setter paired with GetUsesRowStyles for the same id; on is passed as an int.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_analysis_set_uses_row_styles", CallingConvention = Cc)]
    public static extern int SetUsesRowStyles(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int on);
}
