using System;
using System.Runtime.InteropServices;

namespace StratumWin.Native;

/// <summary>
/// The two questions the gate poses (lat-009): whether cloud ships (fixed at build, not store
/// state) and which grant to read. This module hands `stratum_ask_entitlement` a `grantsToken`
/// rather than choosing between the grants itself.
/// </summary>
public static class AskEntitlementNative
{
    private const string Dll = "StratumBridge";

    // The gate's three cases plus the explore-cache tier.
    public enum Availability
    {
        Available = 0,
        /// Explore cache written recently enough to run the ask box with banner copy.
        Explore = 1,
        Lapsed = 2,
        Unlicensed = 3,
    }

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_ask_cloud_ships();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_ask_entitlement(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string state,
        int grantsToken,
        double updatesUntilUnix,
        double nowUnix);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void stratum_string_free(nint p);

    /// <summary>Whether this build contains cloud at all. Fixed at build, not store state.</summary>
    public static bool CloudShips => stratum_ask_cloud_ships() != 0;
}
