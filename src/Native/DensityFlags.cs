
/*
 * Distribution-overlay options at bits 0 to 3: ridgeline layout plus mean, median and rug marks.
 */
namespace StratumWin.Native;

/// <summary>Distribution-overlay chart option bits.</summary>
public static class DensityFlags
{
    public const int Ridgeline = 1 << 0;
    public const int Mean = 1 << 1;
    public const int Median = 1 << 2;
    public const int Rug = 1 << 3;
}
