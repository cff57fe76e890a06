/*
 * Describes one selectable statistic through IStatChoice: a code, label, group, grid position and
 * percentile or confidence needs. It adds SupportsErrorBars and IsRaw beyond TrendStatInfo's
 * fields.
 */
namespace StratumWin.Native
{
    public sealed class BarStatInfo : IStatChoice
    {
        public int Code { get; set; }
        public string Label { get; set; } = "";
        public string Group { get; set; } = "";
        public bool NeedsPercentile { get; set; }
        public bool NeedsConfidence { get; set; }
        public bool SupportsErrorBars { get; set; }
        public bool IsRaw { get; set; }
        public int Column { get; set; }
        public int GridOrder { get; set; }
    }
}
