/*
 * P/Invoke declarations for the WinSparkle auto-update library, loaded from WinSparkle.dll with
 * the cdecl convention. The set_* calls configure the feed URL, the EdDSA public key, the app
 * details and the check schedule, and they belong before win_sparkle_init, which starts the
 * updater. win_sparkle_cleanup shuts it down, and the two check_update calls start a check with or
 * without a user interface.
 */
using System.Runtime.InteropServices;

namespace StratumWin.Native;

internal static class WinSparkle
{
    private const string Dll = "WinSparkle.dll";

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    public static extern void win_sparkle_set_appcast_url(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string url);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    public static extern void win_sparkle_set_eddsa_public_key(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string base64PublicKey);

    /// <summary>
    /// CharSet.Unicode sends these three strings as UTF-16, unlike the UTF-8 URL and key above.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void win_sparkle_set_app_details(
        string companyName, string appName, string appVersion);

    /// <summary>
    /// state goes across as an int switch, not a bool.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    public static extern void win_sparkle_set_automatic_check_for_updates(int state);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    public static extern void win_sparkle_set_update_check_interval(int intervalSeconds);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    public static extern void win_sparkle_init();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    public static extern void win_sparkle_cleanup();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    public static extern void win_sparkle_check_update_with_ui();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    public static extern void win_sparkle_check_update_without_ui();
}
