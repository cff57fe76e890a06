using System.Runtime.InteropServices;

namespace StratumWin.Model;

// Whether the Datasheet's cached column widths, measured at one font size and family, still apply.
public static class DatasheetTypography
{
    /// <summary>
    /// The native side returns nonzero for stale.
    /// </summary>
    [DllImport("StratumBridge", CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_datasheet_widths_are_stale(
        int hasMeasured, double measuredSize,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string measuredFamily,
        double size,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string family);

    /// <summary>The native decision: false (the cache may apply) when the size and family still match what
    /// the widths were measured at.</summary>
    public static bool WidthsAreStale(double? measuredSize, string? measuredFamily,
                                      double size, string family)
        => stratum_datasheet_widths_are_stale(
            measuredSize.HasValue ? 1 : 0, measuredSize ?? 0,
            measuredFamily, size, family) != 0;
}
