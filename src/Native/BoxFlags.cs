/*
 * Eight single-bit box-plot options at bits 0 through 7, OR-ed into one int and tested with flags
 * & BoxFlags.X.
 */
namespace StratumWin.Native;

/// <summary>Box-plot option bits.</summary>
public static class BoxFlags
{
    public const int Jitter = 1 << 0;
    public const int Mean = 1 << 1;
    public const int Notch = 1 << 2;
    public const int DataGroupSep = 1 << 3;
    public const int DataGroupSymbols = 1 << 4;
    public const int ShowStats = 1 << 5;
    public const int HideOutliers = 1 << 6;
    public const int Horizontal = 1 << 7;
}
