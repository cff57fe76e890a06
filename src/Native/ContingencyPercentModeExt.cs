namespace StratumWin.Native;

/// <summary>What a contingency table's cell percentages are taken of.</summary>
public enum ContingencyPercentMode { Off, Total, Row, Column }

public static class ContingencyPercentModeExt
{
    /// <summary>
    /// Any string other than exactly Total, Row or Column, including a different letter case, maps
    /// to Off.
    /// </summary>
    public static ContingencyPercentMode FromRaw(string raw) => raw switch
    {
        "Total" => ContingencyPercentMode.Total,
        "Row" => ContingencyPercentMode.Row,
        "Column" => ContingencyPercentMode.Column,
        _ => ContingencyPercentMode.Off,
    };
}
