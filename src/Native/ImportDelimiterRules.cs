/*
 * Asks the native bridge whether a delimiter, or a change from one delimiter to another, should
 * switch the consecutive-delimiters option on or off. Each wrapper passes its strings as UTF-8 and
 * reads a non-zero int result as true.
 */
using System.Runtime.InteropServices;

namespace StratumWin.Native;

/// <summary>
/// The interlock between the delimiter and the consecutive-delimiters switch. The
/// native bridge owns the rule; this calls it.
/// </summary>
public static class ImportDelimiterRules
{
    /// <summary>
    /// Library name the runtime resolves for every import in this class.
    /// </summary>
    private const string Dll = "StratumBridge";

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_import_implies_consecutive_delimiters(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string delimiter);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_import_should_turn_on_consecutive_delimiters(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string oldDelimiter,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string newDelimiter);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_import_should_turn_off_consecutive_delimiters(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string oldDelimiter,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string newDelimiter,
        int wasImplied);

    public static bool ImpliesConsecutiveDelimiters(string delimiter) =>
        stratum_import_implies_consecutive_delimiters(delimiter) != 0;

    public static bool ShouldTurnOnConsecutiveDelimiters(string oldDelimiter, string newDelimiter) =>
        stratum_import_should_turn_on_consecutive_delimiters(oldDelimiter, newDelimiter) != 0;

    /// <summary>
    /// The flag crosses as 1 or 0 because the export takes an int. ImportConfig passes true only
    /// while the option is on because a delimiter switched it on.
    /// </summary>
    public static bool ShouldTurnOffConsecutiveDelimiters(string oldDelimiter, string newDelimiter, bool wasImplied) =>
        stratum_import_should_turn_off_consecutive_delimiters(oldDelimiter, newDelimiter, wasImplied ? 1 : 0) != 0;
}
