
/*
 * Violin option bits that reuse the BoxFlags bit positions for shared names; bits 2 and 6 are
 * unassigned here.
 */
namespace StratumWin.Native;

/// <summary>Violin-chart option bits.</summary>
public static class ViolinFlags
{
    public const int Jitter = 1 << 0;
    public const int Mean = 1 << 1;
    public const int DataGroupSep = 1 << 3;
    public const int DataGroupSymbols = 1 << 4;
    public const int ShowStats = 1 << 5;
    public const int Horizontal = 1 << 7;
}
