/*
 * Process capability settings and the report built for them. The config carries column slots,
 * subgroup and dispersion choices, histogram binning, specification limits with presence flags,
 * and interval options. The report groups three ReportTable sections under two subtitle strings.
 */
namespace StratumWin.Native
{
    public sealed class ProcessCapabilityConfig
    {
        public int ValueCol { get; set; } = -1;
        public int SubgroupCol { get; set; } = -1;
        public int OrderCol { get; set; } = -1;
        public int SubgroupSize { get; set; } = 1;
        public bool UnbiasWithin { get; set; } = true;
        public bool UnbiasOverall { get; set; }
        public int DispersionMode { get; set; }
        public int Distribution { get; set; }
        /// <summary>
        /// This uses the "Freedman-Diaconis" label, whereas HistogramConfig.Rule uses "Sturges", so
        /// the two bin-rule defaults can differ.
        /// </summary>
        public int BinRule { get; set; } = EngineConstants.PickerIndex("histBinRule", "Freedman-Diaconis");
        public int BinCount { get; set; } = 20;
        public double BinWidth { get; set; } = 1;
        /// <summary>
        /// Each limit has its own Has flag because LSL, USL and Target all start at 0, which is
        /// also an ordinary limit value.
        /// </summary>
        public bool HasLSL { get; set; }
        public bool HasUSL { get; set; }
        public bool HasTarget { get; set; }
        public double LSL { get; set; }
        public double USL { get; set; }
        public double Target { get; set; }
        public bool ShowIntervals { get; set; } = true;
        public double ConfidencePercent { get; set; } = 95;
        public bool ShowSigmaShift { get; set; }
    }

    public sealed class ProcessCapabilityReport
    {
        public string Subtitle { get; set; } = "";
        public string DisplaySubtitle { get; set; } = "";
        public ReportTable Indices { get; set; } = new();
        public ReportTable Performance { get; set; } = new();
        public ReportTable Fit { get; set; } = new();
    }
}
