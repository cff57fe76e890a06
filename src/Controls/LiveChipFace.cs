using System.Windows.Controls;

namespace StratumWin.Controls;

public sealed partial class StratumControlBar : Border
{
    /// <summary>
    /// Appearance styles for a live chip; the summary text alone, a title above the summary, or a
    /// value with step buttons.
    /// </summary>
    public enum LiveChipFace
    {
        PlainSummary,
        TitleOverSummary,
        ValueUpDown,
    }
}
