/*
 * Ten decision-tree option bits, 0 to 9, covering pruning, node display and validation, combined
 * with bitwise OR into one int; e.g. Pruning | ShowNodeCounts is 1 + 2 = 3.
 */
namespace StratumWin.Native;

/// <summary>Decision-tree option bits.</summary>
public static class DecisionTreeFlags
{
    public const int Pruning = 1 << 0;
    public const int ShowNodeCounts = 1 << 1;
    public const int ShowYesNo = 1 << 2;
    public const int ColorNodes = 1 << 3;
    public const int PrefixResponse = 1 << 4;
    public const int TopNodeScore = 1 << 5;
    public const int ShowProbability = 1 << 6;
    public const int MinErrorPruning = 1 << 7;
    public const int Unstratified = 1 << 8;
    public const int ManualCpPruning = 1 << 9;
}
