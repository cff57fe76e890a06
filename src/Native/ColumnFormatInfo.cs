/*
 * Mutable display settings for one column; by default four decimals, fixed style and yyyy-MM-dd
 * dates.
 */
namespace StratumWin.Native;

public sealed class ColumnFormatInfo
{
    public bool IsInteger { get; set; }
    public int Decimals { get; set; } = 4;
    public string Style { get; set; } = "fixed";
    public bool UseGrouping { get; set; }
    public string DateFormat { get; set; } = "yyyy-MM-dd";

    public bool HasFormat { get; set; }
}
