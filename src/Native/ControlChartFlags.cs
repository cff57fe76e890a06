
/*
 * Control-chart option bits; Laney takes bit 4, and no constant here uses bit 3.
 */
namespace StratumWin.Native;

/// <summary>Control-chart option bits.</summary>
public static class ControlChartFlags
{
    public const int AttrNormalize = 1 << 0;
    public const int CusumFIR = 1 << 1;
    public const int ShowZones = 1 << 2;
    public const int Laney = 1 << 4;
}
