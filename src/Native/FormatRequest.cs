/*
 * Mutable request applying a mode, decimals, style, grouping and date pattern to the columns
 * listed in Cols.
 */
namespace StratumWin.Native;

public sealed class FormatRequest
{
    public List<int> Cols { get; set; } = [];
    public string Mode { get; set; } = "numeric";
    public int Decimals { get; set; }
    public string Style { get; set; } = "fixed";
    public bool UseGrouping { get; set; }
    public string DateFormat { get; set; } = "yyyy-MM-dd";
}
