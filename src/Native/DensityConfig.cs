/*
 * Density plot options. Bandwidth starts at 1 and sits beside BandwidthRule, which starts at 0,
 * and the three strings start empty.
 */
using System;

namespace StratumWin.Native
{
    public sealed class DensityConfig
    {
        public int Col { get; set; } = -1;
        public int BandwidthRule { get; set; } = 0;
        public double Bandwidth { get; set; } = 1;
        public int Flags { get; set; } = 0;
        public int ParamGallery { get; set; } = 1;
        public string PartitionsCsv { get; set; } = "";
        public string GalleryCsv { get; set; } = "";
        public string ParamsCsv { get; set; } = "";
    }
}
