/*
 * Wraps native font-size routines: Text formats an optional size, Read classifies typed text as
 * inherit, a size or reject, and RowPoints maps a stored size within a range. Native strings are
 * copied, then freed by the bridge.
 */
using System;
using System.Runtime.InteropServices;

namespace StratumWin.Model;

/// <summary>
/// The Font panel's size field, over the native owner of its grammar and its ladder.
/// </summary>
public static class FontSizeField
{
    private const string Dll = "StratumBridge";

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_font_size_field_text(double size, int hasSize);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_font_size_field_entry(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text, out double size);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void stratum_string_free(IntPtr p);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_font_row_points(double stored, int lo, int hi);

    /// <summary>Never null.</summary>
    public static string Text(double? size)
    {
        // The hasSize flag is what tells a null size apart from a real 0, because both are sent as
        // 0.
        IntPtr p = stratum_font_size_field_text(size ?? 0d, size is null ? 0 : 1);
        if (p == IntPtr.Zero) return "";
        try { return Marshal.PtrToStringUTF8(p) ?? ""; }
        finally { stratum_string_free(p); }
    }

    public static int RowPoints(double stored, int min, int max) => stratum_font_row_points(stored, min, max);

    public static Result Read(string text, out double size)
    {
        int status = stratum_font_size_field_entry(text ?? "", out double v);
        // The out value is zeroed unless the status is Size, so callers never receive a native
        // value from a rejected or inheriting entry.
        size = status == (int)Result.Size ? v : 0;
        // Any status code other than 0 or 1 becomes Reject.
        return status switch
        {
            (int)Result.Inherit => Result.Inherit,
            (int)Result.Size => Result.Size,
            _ => Result.Reject,
        };
    }

    public enum Result
    {
        Inherit = 0,
        Size = 1,
        Reject = 2,
    }
}
