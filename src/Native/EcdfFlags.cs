/*
 * Four ECDF-chart option bits, 0 to 3, combined with bitwise OR.
 */
namespace StratumWin.Native;

/// <summary>ECDF-chart option bits.</summary>
public static class EcdfFlags
{
    public const int Step = 1 << 0;
    public const int Complementary = 1 << 1;
    public const int JumpMarks = 1 << 2;
    public const int NormalFit = 1 << 3;
}
