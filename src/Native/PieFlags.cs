/*
 * Four pie-chart option bits, 0 to 3, combined with OR.
 */
namespace StratumWin.Native;

/// <summary>Pie-chart option bits.</summary>
public static class PieFlags
{
    public const int Donut = 1 << 0;
    public const int ExplodeLargest = 1 << 1;
    public const int GroupSmall = 1 << 2;
    public const int IncludeMissing = 1 << 3;
}
