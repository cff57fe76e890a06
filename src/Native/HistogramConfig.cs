/*
 * Histogram options: a bin rule, a fixed bin count and width, a statistics mask and display
 * switch, and an optional anchor.
 */
using System;

namespace StratumWin.Native
{
    public sealed class HistogramConfig
    {
        public int Col { get; set; } = -1;
        /// <summary>
        /// The default is looked up through EngineConstants.PickerIndex, by picker key and option
        /// label, each time an instance is built.
        /// </summary>
        public int Rule { get; set; } = EngineConstants.PickerIndex("histBinRule", "Sturges");
        public int Bins { get; set; } = 20;
        public double BinWidth { get; set; } = 1;
        public int Flags { get; set; } = 0;
        public int NormalityCode { get; set; } = 0;
        public int StatsMask { get; set; } = 519;
        public int ShowStats { get; set; } = 1;
        public string PartitionsCsv { get; set; } = "";
        public string ParamsCsv { get; set; } = "";
        public string GalleryCsv { get; set; } = "";
        /// <summary>
        /// HasAnchor is kept beside Anchor because Anchor's default of 0 is also an ordinary value,
        /// so the number alone cannot show whether an anchor was given.
        /// </summary>
        public bool HasAnchor { get; set; }
        public double Anchor { get; set; }
    }
}
