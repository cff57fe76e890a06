/*
 * Native StratumBridge calls that build filter-rule data for a dataset column and hand it back as
 * JSON through an unmanaged pointer. Each call takes the native handle and a column index, and any
 * text goes across as UTF-8.
 */
using System;
using System.Runtime.InteropServices;

namespace StratumWin.Native;

internal static class FilterOperatorNative
{
    private const string Dll = "StratumBridge";
    private const CallingConvention Cc = CallingConvention.Cdecl;

    /// <summary>
    /// keepOp is nullable, so a null is marshalled as a null pointer; keepInverted goes across as
    /// an int.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_filter_operators_json", CallingConvention = Cc)]
    public static extern IntPtr OperatorsJson(
        IntPtr h, int col,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? keepOp, int keepInverted);

    /// <summary>
    /// from and to are doubles, so the date bounds travel as numbers rather than text.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_filter_date_rule_json", CallingConvention = Cc)]
    public static extern IntPtr DateRuleJson(
        IntPtr h, int col,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string token, double from, double to);

    /// <summary>
    /// lo and hi give the numeric bounds used with op.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_filter_date_days_json", CallingConvention = Cc)]
    public static extern IntPtr DateDaysJson(
        IntPtr h, int col,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string op,
        double lo, double hi);

    [DllImport(Dll, EntryPoint = "stratum_filter_new_rule_json", CallingConvention = Cc)]
    public static extern IntPtr NewRuleJson(IntPtr h, int col);

    /// <summary>
    /// Carries a rule's settings from fromCol to toCol; inverted, caseSensitive and useRegex are
    /// passed as ints, not bools.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_filter_column_switch_json", CallingConvention = Cc)]
    public static extern IntPtr ColumnSwitchJson(
        IntPtr h, int fromCol, int toCol,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string op, int inverted,
        int caseSensitive, int useRegex);
}
