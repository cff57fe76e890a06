
/*
 * Ten histogram option bits, 0 to 9, combined with OR into one int.
 */
namespace StratumWin.Native;

/// <summary>
/// Counts and CountsPercent are separate bits, so both can be set at once.
/// </summary>
public static class HistFlags
{
    public const int Percent = 1 << 0;
    public const int NormalCurve = 1 << 1;
    public const int Kde = 1 << 2;
    public const int Mean = 1 << 3;
    public const int Median = 1 << 4;
    public const int Sigma = 1 << 5;
    public const int Cumulative = 1 << 6;
    public const int Counts = 1 << 7;
    public const int CountsPercent = 1 << 8;
    public const int Density = 1 << 9;
}
