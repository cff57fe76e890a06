using System.Globalization;
using System.IO;

namespace StratumWin.Charts;

// Scroll-perf bench instrumentation for the chart gallery (ADR-0121), ported field-for-field
// from mac's StratumApp/GalleryBench.swift so the machine line comes out identical under both
// spellings. Off by default; set STRATUM_GALLERY_BENCH=1 to time every full gallery build -
// realized cell count, settle time, heap delta - and append one line per build to
// %TEMP%\stratum-gallery-bench.log. STRATUM_GALLERY_BENCH=eager runs the same bench with
// virtualization off, so the before/after pair of ADR-0121 §13 is two runs of one build.
public static class GalleryBench
{
    public const string EnvironmentVariable = "STRATUM_GALLERY_BENCH";

    // Read once from this process's environment.
    private static readonly string Setting = Environment.GetEnvironmentVariable(EnvironmentVariable) ?? "";
    /// <summary>
    /// Both "1" and "eager" enable the bench. Any other value, including an empty or unset
    /// variable, leaves it off.
    /// </summary>
    public static bool Enabled { get; } = Setting == "1" || Setting == "eager";
    public static bool ForceEager { get; } = Setting == "eager";

    public static string LogPath { get; } = Path.Combine(Path.GetTempPath(), "stratum-gallery-bench.log");

    // Cells realized across all row grids since the last ResetRealizedCount (bench only).
    private static int _realized;
    /// <summary>
    /// The counters only move while the bench is on, so outside the bench the realized count stays
    /// 0.
    /// </summary>
    public static void ResetRealizedCount() { if (Enabled) _realized = 0; }
    public static void CountRealized(int cells) { if (Enabled) _realized += cells; }
    public static int RealizedCount => _realized;

    public static string Label(string? heading)
    {
        if (string.IsNullOrWhiteSpace(heading)) return "gallery";
        var flat = heading.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
        // Tabs and line breaks are flattened so a heading cannot split the tab-separated log line.
        // The result is cut to 40 characters.
        return flat.Length <= 40 ? flat : flat[..40];
    }

    public static string Line(string chart, int panels, int columns, int realizedCells,
        double settleMs, double heapMb)
    {
        // Invariant culture keeps the numbers written with "." decimals whatever the user's
        // locale, so log lines from different machines compare directly.
        var inv = CultureInfo.InvariantCulture;
        return string.Join('\t', new[]
        {
            "chart=" + chart,
            "panels=" + panels.ToString(inv),
            "columns=" + columns.ToString(inv),
            "realizedCells=" + realizedCells.ToString(inv),
            "settleMs=" + settleMs.ToString("F1", inv),
            "heapMB=" + heapMb.ToString("F1", inv),
        });
    }

    public static void Append(string line)
    {
        // Logging is best-effort: a locked or unwritable temp file drops the line and does not
        // fail the gallery build.
        try { File.AppendAllText(LogPath, line + Environment.NewLine); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
