namespace StratumWin.Native;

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
