namespace StratumWin.Panels;

/// <summary>A card whose picture comes from a comparison computed in the background (a model
/// comparison): the window redraws its thumbnail from a fresh computation while the data sequence
/// the supply was computed at lags the table's.</summary>
public interface IComparisonSupply
{
    /// <summary>The table's data sequence the supplied comparison was computed at.</summary>
    long SupplyReadySeq { get; }
}
