/*
 * Column type codes; Double and CatText are aliases of Numeric and Categorical.
 */
namespace StratumWin.Native;

/// <summary>A dataset column's type.</summary>
public enum StratumColumnType
{
    Numeric = 0,
    Categorical = 1,
    Date = 2,
    Unknown = -1,
    Double = Numeric, CatText = Categorical,
}
