/*
 * P/Invoke bindings into the StratumBridge native library for chart page layout; each call takes
 * the native handle and a chart id sent as UTF-8 text.
 */
using System;
using System.Runtime.InteropServices;

namespace StratumWin.Native;

internal static class ChartAspectNative
{
    private const string Dll = "StratumBridge";
    private const CallingConvention Cc = CallingConvention.Cdecl;

    /// <summary>
    /// Returns an IntPtr rather than a string, so the caller reads the JSON from unmanaged memory
    /// itself.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_chart_export_layout_json", CallingConvention = Cc)]
    public static extern IntPtr ExportLayoutJson(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string globalAspect,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string exportAspect);

    /// <summary>
    /// Answers as an int rather than a bool, so callers compare it with zero.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_chart_page_body_is_montage", CallingConvention = Cc)]
    public static extern int PageBodyIsMontage(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>
    /// Also takes the preferred aspect as text, and answers as an int.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_chart_print_opens_landscape", CallingConvention = Cc)]
    public static extern int PrintOpensLandscape(
        IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
}
