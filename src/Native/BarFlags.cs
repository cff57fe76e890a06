/*
 * Bit values combined with bitwise OR to pass bar-chart options as one int.
 */
namespace StratumWin.Native;

/// <summary>Bar-chart option bits.</summary>
public static class BarFlags
{
    public const int Horizontal = 1 << 0;
    public const int IncludeMissing = 1 << 1;
}
