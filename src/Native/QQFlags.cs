/*
 * Twelve QQ-chart option bits, 0 to 11, OR-ed into one int; e.g. CI | RefLine is 16 + 32 = 48, and
 * each option is read back with flags & QQFlags.X.
 */
namespace StratumWin.Native;

/// <summary>Normal-probability (QQ) chart option bits.</summary>
public static class QQFlags
{
    public const int VertParam = 1 << 0;
    public const int DistAxisScale = 1 << 1;
    public const int ProbLogAxis = 1 << 2;
    public const int InclMissing = 1 << 3;
    public const int CI = 1 << 4;
    public const int RefLine = 1 << 5;
    public const int Line45 = 1 << 6;
    public const int SubGroupSymbols = 1 << 7;
    public const int QuartileLine = 1 << 8;
    public const int LSLine = 1 << 9;
    public const int Detrended = 1 << 10;
    public const int GOF = 1 << 11;
}
