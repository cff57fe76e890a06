/*
 * Wraps functions of the native StratumBridge library that turn numbers and counts into display
 * text and read numbers back out of typed field text. Every native call that returns text hands
 * back a pointer, and Take copies that pointer into a managed string and then releases it through
 * the library's own free function. The parsing helpers add more steps on top of the raw calls:
 * validity checks first, NaN or the current value to mean "no result", and rounding plus range
 * checks for whole-number results. Null strings are replaced with empty strings before they cross
 * to native code.
 */
using System;
using System.Runtime.InteropServices;

namespace StratumWin.Native;

public static class StatsFormat
{
    /// <summary>
    /// The runtime resolves this library name when the first native call is made, so one missing
    /// library makes every member fail.
    /// </summary>
    private const string Dll = "StratumBridge";

    /// <summary>
    /// Each text-returning import hands back a native-owned pointer that must pass through Take
    /// exactly once, or the string is leaked or freed twice.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_format_number(double value);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_format_fixed(double value, int fractionDigits);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_format_integer(long value);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_format_percent(double value, int fractionDigits);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_format_p_value(double value);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_row_count_status(long passing, long total);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_filter_row_summary(long passing, long total, int filterCount);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_sample_size_text(double value, int isPercentMode);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_join_filter_scope(long visible, long total, long rightCount);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_replacements_made(long count);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_columns_selected_for_deletion(long count);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_ci_level_label(double alpha);

    /// <summary>
    /// LPUTF8Str marshals the managed string as NUL-terminated UTF-8 for the duration of the call;
    /// native code receives a temporary buffer, not the string itself.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_number_preview(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string mode, int digits, int useGrouping);

    /// <summary>
    /// The managed names given through EntryPoint differ from the exported names, and only the
    /// EntryPoint value has to match the library.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_numeric_field_text")]
    private static extern nint FieldTextPtr(double value, int maximumFractionDigits);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_numeric_field_value")]
    private static extern double FieldValueRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text, double fallback);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_numeric_field_is_valid")]
    private static extern int FieldIsValidRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_numeric_field_exact_text")]
    private static extern nint FieldTextExactPtr(double value);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_filter_default_factor")]
    private static extern double FilterDefaultFactorRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string op);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_numeric_field_committed_draft")]
    private static extern double CommittedDraftRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text, int edited,
        double original, double lower, double upper);

    [DllImport(
        Dll,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "stratum_numeric_field_committed_integer_draft")]
    private static extern long CommittedIntegerDraftRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text, int edited,
        long original, long lower, long upper);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_numeric_field_percent_text")]
    private static extern nint PercentFieldTextPtr(double fraction, int fractionDigits);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_numeric_field_committed_percent_draft")]
    private static extern double CommittedPercentDraftRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text, int edited, double original,
        double lower, double upper, int fractionDigits);

    /// <summary>
    /// Frees strings returned by the text-producing imports; Take is the only caller.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void stratum_string_free(nint ptr);

    /// <summary>
    /// Copies the native string, then releases it in finally, so the pointer is freed even if
    /// decoding throws; a zero pointer is never passed to the free function.
    /// </summary>
    private static string Take(nint ptr)
    {
        if (ptr == 0)
            return "";
        try
        {
            // A null from the UTF-8 conversion becomes an empty string, so callers never receive
            // null.
            return Marshal.PtrToStringUTF8(ptr) ?? "";
        }
        finally
        {
            stratum_string_free(ptr);
        }
    }

    public static string Number(double value) => Take(stratum_format_number(value));

    public static string Fixed(double value, int fractionDigits) =>
        Take(stratum_format_fixed(value, fractionDigits));

    public static string Integer(long value) => Take(stratum_format_integer(value));

    public static string Percent(double value, int fractionDigits = 0) =>
        Take(stratum_format_percent(value, fractionDigits));

    public static string PValue(double value) => Take(stratum_format_p_value(value));

    public static string RowCountStatus(long passing, long total) =>
        Take(stratum_row_count_status(passing, total));

    public static string FilterRowSummary(long passing, long total, int filterCount) =>
        Take(stratum_filter_row_summary(passing, total, filterCount));

    /// <summary>
    /// Native code takes flags as ints, so true and false become 1 and 0 here and in NumberPreview.
    /// </summary>
    public static string SampleSizeText(double value, bool isPercentMode) =>
        Take(stratum_sample_size_text(value, isPercentMode ? 1 : 0));

    public static string JoinFilterScope(long visible, long total, long rightCount) =>
        Take(stratum_join_filter_scope(visible, total, rightCount));

    public static string ReplacementsMade(long count) =>
        Take(stratum_replacements_made(count));

    public static string ColumnsSelectedForDeletion(long count) =>
        Take(stratum_columns_selected_for_deletion(count));

    public static string CiLevelLabel(double alpha) =>
        Take(stratum_ci_level_label(alpha));

    /// <summary>
    /// A null mode is replaced with "Fixed" before the call, so native code always gets a string.
    /// </summary>
    public static string NumberPreview(string mode, int digits, bool useGrouping) =>
        Take(stratum_number_preview(mode ?? "Fixed", digits, useGrouping ? 1 : 0));

    public static string FieldText(double value, int maximumFractionDigits = 3) =>
        Take(FieldTextPtr(value, maximumFractionDigits));

    public static double FieldValue(string text, double fallback) =>
        FieldValueRaw(text ?? "", fallback);

    public static bool FieldIsValid(string text) => FieldIsValidRaw(text ?? "") != 0;

    public static string FieldTextExact(double value) => Take(FieldTextExactPtr(value));

    public static string PercentFieldText(double fraction, int fractionDigits = 0) =>
        Take(PercentFieldTextPtr(fraction, fractionDigits));

    /// <summary>The value a typed draft commits within the bounds; null when the draft is absent,
    /// does not parse or leaves <paramref name="current"/> as it is.</summary>
    public static double? CommittedDraft(string draft, double current, double min, double max)
    {
        // A null draft is sent as empty text with edited set to 0, which lets native code tell an
        // absent draft apart from an empty string the user typed.
        double v = CommittedDraftRaw(draft ?? "", draft is null ? 0 : 1, current, min, max);
        // NaN is tested first because NaN never equals current; without that test, a failed parse
        // would be returned as a value. A result equal to current, for example 5 when current is
        // 5, also yields null.
        return double.IsNaN(v) || v == current ? null : v;
    }

    /// <summary>The fraction a typed percent draft commits within the bounds; null as for
    /// <see cref="CommittedDraft"/>.</summary>
    public static double? CommittedPercentDraft(string draft, double current, double min, double max, int fractionDigits = 0)
    {
        // Uses the same null and edited convention as CommittedDraft, and also passes
        // fractionDigits so native code reads the percent text at that precision.
        double v = CommittedPercentDraftRaw(draft ?? "", draft is null ? 0 : 1, current, min, max, fractionDigits);
        return double.IsNaN(v) || v == current ? null : v;
    }

    /// <summary>The whole number a typed draft commits within the bounds; null as for
    /// <see cref="CommittedDraft"/>, so a caller passing int.MinValue as current learns only
    /// whether the draft parsed.</summary>
    public static int? CommittedIntegerDraft(string draft, int current, int min, int max)
    {
        // The int arguments widen to long for the call; the integer path has no NaN sentinel.
        long v = CommittedIntegerDraftRaw(draft ?? "", draft is null ? 0 : 1, current, min, max);
        // The comparison is done in long, before narrowing to int, and the only "no change" signal
        // is a result equal to current.
        return v == current ? null : (int)v;
    }

    /// <summary>The number valid field text reads as, else null.</summary>
    public static double? FieldNumber(string text)
    {
        // The validity check comes first, because FieldValue alone would return the fallback for
        // bad text just as it does for real input.
        if (!FieldIsValid(text)) return null;
        double v = FieldValue(text, double.NaN);
        return double.IsNaN(v) ? null : v;
    }

    /// <summary>Parses valid, finite field text into a whole number,
    /// rounding halves away from zero. Invalid → false.</summary>
    private static bool TryFieldWhole(string text, out double whole)
    {
        whole = 0;
        if (!FieldIsValid(text))
            return false;
        double v = FieldValue(text, double.NaN);
        if (double.IsNaN(v) || double.IsInfinity(v))
            return false;
        // Halves round away from zero: 2.5 becomes 3 and -2.5 becomes -3, while 2.4 becomes 2.
        whole = Math.Round(v, MidpointRounding.AwayFromZero);
        return true;
    }

    public static bool TryFieldInt(string text, out int value)
    {
        value = 0;
        // The range check runs on the rounded value, so "2147483647.4" gives 2147483647, but
        // "2147483647.5" rounds to 2147483648 and is rejected.
        if (!TryFieldWhole(text, out double w) || w < int.MinValue || w > int.MaxValue)
            return false;
        value = (int)w;
        return true;
    }

    public static bool TryFieldULong(string text, out ulong value)
    {
        value = 0;
        // The bound is 2^64 and is exclusive, because ulong.MaxValue has no exact double and any
        // double at or above 2^64 would overflow the cast. Text such as "-0.4" rounds to negative
        // zero, which is not below 0, so it yields 0.
        if (!TryFieldWhole(text, out double w) || w < 0 ||
            w >= 18446744073709551616.0)
            return false;
        value = (ulong)w;
        return true;
    }

    /// <summary>Field text of a value rendered with no fraction digits.</summary>
    public static string FieldTextWhole(double value) => FieldText(value, 0);
}
