using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// Layout flags for a summary: whether it shows a parameter row, a subgroup row, and a statistic column.
/// </summary>
public sealed class SummaryFormatModel
{
    /// <summary>
    /// These are public fields, not properties, so setting one raises no change notification.
    /// </summary>
    public bool ParamRow;
    public bool SubgroupRow;
    public bool StatCol;
}
