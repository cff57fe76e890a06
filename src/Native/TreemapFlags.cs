/*
 * Two treemap option bits combined with bitwise OR.
 */
namespace StratumWin.Native;

/// <summary>Treemap-chart option bits.</summary>
public static class TreemapFlags
{
    public const int GroupSmall = 1 << 0;
    public const int IncludeMissing = 1 << 1;
}
