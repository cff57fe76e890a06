/*
 * Four Pareto-chart option bits, 0 to 3, combined with OR.
 */
namespace StratumWin.Native;

/// <summary>Pareto-chart option bits.</summary>
public static class ParetoFlags
{
    public const int Horizontal = 1 << 0;
    public const int IncludeMissing = 1 << 1;
    public const int Cumulative = 1 << 2;
    public const int Line80 = 1 << 3;
}
