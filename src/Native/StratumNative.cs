using System.Runtime.InteropServices;

namespace StratumWin.Native;

/// <summary>
/// Direct P/Invoke surface for bridge functions whose result is a string, bytes or a status code.
/// Every pointer the bridge returns is released with its matching free exactly once.
/// </summary>
internal static partial class StratumNative
{
    /// <summary>
    /// The follow-up toggle's label for a follow-up value. The caller owns the result and must
    /// release it with <see cref="StringFree"/>.
    /// </summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_follow_up_toggle_label", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint FollowUpToggleLabelPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string followUp);

    /// <summary>
    /// Did the report's first heading echo the report's title? Nonzero means yes.
    /// </summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_report_heading_says", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    private static extern int ReportHeadingSaysRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? title,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? heading);

    /// <summary>
    /// The validation hints' whole catalog, localised, as a JSON object mapping each hint key to its
    /// translated text. The caller owns the result and must release it with <see cref="StringFree"/>.
    /// </summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_hint_catalog_json", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint HintCatalogJsonPtr();

    /// <summary>Frees bytes previously returned by the bridge.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_bytes_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void BytesFree(IntPtr ptr);

    /// <summary>Frees a UTF-8 string previously returned by the bridge.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_string_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void StringFree(IntPtr ptr);

    [DllImport("StratumBridge", EntryPoint = "stratum_help_page_path", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr HelpPagePathPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string modeRaw);

    [DllImport("StratumBridge", EntryPoint = "stratum_help_anchor_page", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr HelpAnchorPagePtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string anchor);

    [DllImport("StratumBridge", EntryPoint = "stratum_help_supported_locales", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr HelpSupportedLocalesPtr();

    [DllImport("StratumBridge", EntryPoint = "stratum_help_resolved_locale", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr HelpResolvedLocalePtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string preferredCsv);

    [DllImport("StratumBridge", EntryPoint = "stratum_ui_language_options", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr UiLanguageOptionsPtr();

    [DllImport("StratumBridge", EntryPoint = "stratum_ui_language_activate", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr UiLanguageActivatePtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string preference,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string systemCsv);

    [DllImport("StratumBridge", EntryPoint = "stratum_ui_language_needs_relaunch", CallingConvention = CallingConvention.Cdecl)]
    private static extern int UiLanguageNeedsRelaunchRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string preference,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string systemCsv);

    [DllImport("StratumBridge", EntryPoint = "stratum_localization_catalog_root", CallingConvention = CallingConvention.Cdecl)]
    private static extern int LocalizationCatalogRootRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string root);

    public static string FollowUpToggleLabel(string followUp)
    {
        // A null result from the bridge becomes an empty label, so callers never see null.
        return TakeString(FollowUpToggleLabelPtr(followUp)) ?? "";
    }

    public static bool HeadingSays(string title, string heading)
    {
        // Null or empty arguments answer false without crossing into the bridge.
        if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(heading)) return false;
        return ReportHeadingSaysRaw(title, heading) != 0;
    }

    /// <summary>
    /// Falls back to an empty JSON object so callers can always parse the result.
    /// </summary>
    public static string HintCatalogJson()
        => TakeString(HintCatalogJsonPtr()) ?? "{}";

    /// <summary>Takes ownership of a bridge byte buffer and frees it with the matching release.</summary>
    public static byte[]? TakeBytes(IntPtr ptr, long length)
    {
        if (ptr == IntPtr.Zero) return null;
        try
        {
            // The array is sized before the null-length check so a zero length yields an empty
            // array rather than null; null is kept for a null pointer.
            var bytes = new byte[length];
            if (length > 0)
            {
                // checked makes a length above int.MaxValue throw OverflowException instead of
                // truncating; the finally still frees the buffer.
                Marshal.Copy(ptr, bytes, 0, checked((int)length));
            }
            return bytes;
        }
        finally
        {
            // Runs on success and on any copy failure, so the buffer is released exactly once
            // whichever way the method exits.
            BytesFree(ptr);
        }
    }

    /// <summary>Takes ownership of a bridge string and frees it with the matching release.</summary>
    public static string? TakeString(IntPtr ptr)
    {
        // A null pointer is never passed to the free function; null tells the caller the bridge
        // gave nothing.
        if (ptr == IntPtr.Zero) return null;
        try
        {
            return Marshal.PtrToStringUTF8(ptr);
        }
        finally
        {
            // The managed copy is already made by PtrToStringUTF8, so freeing here leaves the
            // returned string valid.
            StringFree(ptr);
        }
    }

    /// <summary>Takes the detail text recorded by the last failing bridge call.</summary>
    public static string? LastError()
        => BridgeError.Take(Loc.T);

    public static string? HelpPagePath(string modeRaw)
        => TakeString(HelpPagePathPtr(modeRaw));

    public static string? HelpAnchorPage(string anchor)
        => TakeString(HelpAnchorPagePtr(anchor));

    public static string? HelpSupportedLocalesJson()
        => TakeString(HelpSupportedLocalesPtr());

    /// <summary>
    /// Falls back to "en" when the bridge returns nothing.
    /// </summary>
    public static string HelpResolvedLocale(string preferredCsv)
        => TakeString(HelpResolvedLocalePtr(preferredCsv)) ?? "en";

    public static string? UiLanguageOptionsJson()
        => TakeString(UiLanguageOptionsPtr());

    public static string? UiLanguageActivateJson(string preference, string systemCsv)
        => TakeString(UiLanguageActivatePtr(preference, systemCsv));

    /// <summary>
    /// Any nonzero status means a relaunch is needed.
    /// </summary>
    public static bool UiLanguageNeedsRelaunch(string preference, string systemCsv)
        => UiLanguageNeedsRelaunchRaw(preference, systemCsv) != 0;

    /// <summary>
    /// Returns the bridge's raw status code unchanged.
    /// </summary>
    public static int LocalizationCatalogRoot(string root)
        => LocalizationCatalogRootRaw(root);
}
