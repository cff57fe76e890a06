/*
 * Four dot-plot option bits, 0 to 3, combined with OR.
 */
namespace StratumWin.Native;

/// <summary>Dot-plot option bits.</summary>
public static class DotFlags
{
    public const int Box = 1 << 0;
    public const int Mean = 1 << 1;
    public const int Median = 1 << 2;
    public const int DataGroupSymbols = 1 << 3;
}
