
namespace StratumWin.Native;

/// <summary>Trend-chart option bits.</summary>
public static class TrendFlags
{
    /// <summary>
    /// The order comments give each bit's value: 1, 2, 4, 8.
    /// </summary>
    public const int ShowMarks = 1 << 0; // order 1
    public const int ParamGallery = 1 << 1; // order 2
    public const int RemoveEmpty = 1 << 2; // order 4
    public const int MaCentered = 1 << 3; // order 8
}
