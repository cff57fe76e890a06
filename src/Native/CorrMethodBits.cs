
/*
 * Bits choosing the correlation methods to compute; several may be set together.
 */
namespace StratumWin.Native;

/// <summary>Correlation-analysis option bits.</summary>
public static class CorrMethodBits
{
    public const int Pearson = 1 << 0;
    public const int Spearman = 1 << 1;
    public const int Kendall = 1 << 2;

    /// <summary>
    /// Pairs each bit with its AnalysisStrings label, in the order Pearson, Spearman, Kendall.
    /// </summary>
    public static readonly (string Label, int Bit)[] All =
    {
        (AnalysisStrings.OptPearson, Pearson),
        (AnalysisStrings.OptSpearman, Spearman),
        (AnalysisStrings.OptKendall, Kendall),
    };
}
