/*
 * Sum-of-squares type names, passed across as strings.
 */
namespace StratumWin.Native;

/// <summary>Sum-of-squares type names.</summary>
public static class SumOfSquaresTypes
{
    public const string TypeIII = "typeIII";
}
