/*
 * Two mosaic-chart option bits, combinable with bitwise OR.
 */
namespace StratumWin.Native;

/// <summary>Mosaic-chart option bits.</summary>
public static class MosaicFlags
{
    public const int IncludeMissing = 1 << 0;
    public const int ShowChiSquare = 1 << 1;
}
