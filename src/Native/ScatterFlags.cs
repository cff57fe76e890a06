
/*
 * Scatter-plot option bits, mostly single bits, except for a two-bit arrows field at bits 10 and
 * 11.
 */
namespace StratumWin.Native;

/// <summary>Scatter-plot / XY option bits.</summary>
public static class ScatterFlags
{
    public const int LogX = 1 << 0;
    public const int LogY = 1 << 1;
    public const int SymbolsByGroup = 1 << 2;
    public const int FitPerGroup = 1 << 3;
    public const int Matrix = 1 << 4;
    public const int MarginalHistograms = 1 << 5;
    public const int Connect = 1 << 6;
    public const int CorrPerGroup = 1 << 7;
    public const int EndMarkers = 1 << 8;
    public const int SeriesLabels = 1 << 9;
    /// <summary>
    /// The arrows field holds 0 to 3 and is read with (flags &amp; ArrowsMask) &gt;&gt;
    /// ArrowsShift; e.g. 2 is stored as 2 &lt;&lt; 10 = 2048.
    /// </summary>
    public const int ArrowsShift = 10; // two bits
    /// <summary>
    /// 3 &lt;&lt; 10 = 3072 covers bits 10 and 11, so the next flag starts at bit 12.
    /// </summary>
    public const int ArrowsMask = 3 << ArrowsShift;
    public const int FitShowOverall = 1 << 12;

    public const int CorrShowOverall = 1 << 13;
}
