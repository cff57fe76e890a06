using System.Runtime.InteropServices;

namespace StratumWin.Native;

/// <summary>
/// P/Invoke surface for the Bridge's aggregate outlier-parameter exports.
/// </summary>
public static class AggregateOutlierRule
{
    /// <summary>
    /// Name given without extension; the runtime resolves the platform file, such as
    /// StratumBridge.dll on Windows. Both entry points below must be exported from it with Cdecl,
    /// or the first call throws.
    /// </summary>
    private const string Dll = "StratumBridge";

    // Values in this class are scenario-runner configuration, not canonical
    // formula policy. The native library owns the bounds and the default;
    // this class keeps helpers aligned with the same rule.

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_aggregate_outlier_n_is_valid")]
    private static extern int IsValidRaw(double n);
    /// <summary>
    /// No caching here: every read of DefaultN calls into the library, so its current default is
    /// always returned.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_aggregate_default_outlier_n")]
    private static extern double DefaultRaw();

    /// <summary>Default outlier parameter.</summary>
    public static double DefaultN => DefaultRaw();

    /// <summary>Whether <paramref name="n"/> is valid under the native bounds rule.</summary>
    public static bool IsValid(double n) => IsValidRaw(n) != 0;

    /// <summary>The N an aggregate request carries: the default when the outlier statistic is not
    /// chosen, else the typed N; null when that is not a number or not valid.</summary>
    public static double? Resolve(bool outlierChosen, string text)
    {
        if (!outlierChosen) return DefaultN;
        if (!StatsFormat.FieldIsValid(text)) return null;
        var n = StatsFormat.FieldValue(text, DefaultN);
        return IsValid(n) ? n : null;
    }
}
