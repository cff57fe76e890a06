using System.Runtime.InteropServices;

namespace StratumWin.Model;

/// <summary>Process-capability rules answered by the native bridge:
/// which within-subgroup controls are inert for a distribution or
/// dispersion, and whether supplied specification limits are coherent.</summary>
public static class ProcessCapabilityRules
{
    // The native validity codes, as zero-based ordinals.
    public enum SpecValidity
    {
        /// <summary>
        /// These values must match the native codes; the result is cast straight to this enum
        /// without any check.
        /// </summary>
        Valid = 0,
        ReversedLimits = 1,
        TargetOutsideLimits = 2,
    }

    /// <summary>
    /// Every entry point in this class loads from this one library, and a missing library surfaces
    /// on the first call.
    /// </summary>
    private const string Dll = "StratumBridge";
    /// <summary>
    /// These are the only distribution and dispersion codes this class names; any other int is
    /// passed to the native side unchanged.
    /// </summary>
    public const int DistributionNormal = 0, DispersionRange = 1, DistributionBestFit = 4;

    /// <summary>
    /// The native functions return int flags, and the wrappers treat any nonzero value as true.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_process_capability_within_controls_inert(int distribution);
    /// <summary>
    /// -1 stands for "no distribution" in the three-argument overload below.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_process_capability_within_unbiasing_inert(
        int dispersionMode, int hasSubgroupColumn, int subgroupSize, int distribution);
    /// <summary>
    /// Each has-flag tells the native side whether the value beside it was supplied; an unsupplied
    /// value is still passed.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_process_capability_spec_validity(
        int hasLSL, double lsl, int hasTarget, double target, int hasUSL, double usl);

    /// <summary>True when the within-subgroup controls have no effect for
    /// <paramref name="distribution"/>, as the engine decides.</summary>
    public static bool WithinControlsInert(int distribution) =>
        stratum_process_capability_within_controls_inert(distribution) != 0;

    /// <summary>True when SD unbiasing has no effect for the given
    /// dispersion and subgrouping; no distribution is passed.</summary>
    public static bool WithinUnbiasingInert(int dispersionMode, bool hasSubgroupColumn, int subgroupSize) =>
        stratum_process_capability_within_unbiasing_inert(
            dispersionMode, hasSubgroupColumn ? 1 : 0, subgroupSize, -1) != 0;

    /// <summary>The overload that carries the distribution
    /// (Specification 5b).</summary>
    public static bool WithinUnbiasingInert(int dispersionMode, bool hasSubgroupColumn,
                                            int subgroupSize, int distribution) =>
        stratum_process_capability_within_unbiasing_inert(
            dispersionMode, hasSubgroupColumn ? 1 : 0, subgroupSize, distribution) != 0;

    /// <summary>The specification limit check: supplied target outside
    /// supplied limits / supplied upper limit below supplied lower limit /
    /// valid.</summary>
    public static SpecValidity SpecCoherence(bool hasLSL, double lsl,
                                             bool hasTarget, double target,
                                             bool hasUSL, double usl) =>
        (SpecValidity)stratum_process_capability_spec_validity(
            hasLSL ? 1 : 0, lsl, hasTarget ? 1 : 0, target, hasUSL ? 1 : 0, usl);
}
