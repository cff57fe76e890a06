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

    /// <summary>
    /// The availability the engine reads for the licence state, whether the licence grants the Ask,
    /// and its update coverage. A reply with no token of <see cref="AskAnswererNative.EntitlementToken"/>
    /// reads as <see cref="Availability.Unlicensed"/>.
    /// </summary>
    public static Availability Entitlement(string state, bool grants, DateTime? updatesUntil, DateTime now)
    {
        var p = stratum_ask_entitlement(state, grants ? 1 : 0,
            LicenseEngineNative.Unix(updatesUntil), LicenseEngineNative.Unix(now));
        if (p == nint.Zero) return Availability.Unlicensed;
        string? token;
        try { token = Marshal.PtrToStringUTF8(p); }
        finally { stratum_string_free(p); }
        foreach (var availability in Enum.GetValues<Availability>())
            if (AskAnswererNative.EntitlementToken(availability) == token) return availability;
        return Availability.Unlicensed;
    }
}
