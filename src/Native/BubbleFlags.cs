
/*
 * Four bubble-chart option bits, bits 0 to 3, combined with bitwise OR.
 */
namespace StratumWin.Native;

/// <summary>Bubble-builder option bits.</summary>
public static class BubbleFlags
{
    public const int LogX = 1 << 0;
    public const int LogY = 1 << 1;
    public const int FitPerGroup = 1 << 2;
    public const int FitShowOverall = 1 << 3;
}
