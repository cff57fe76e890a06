/*
 * Violin options. It shares BandwidthRule and Bandwidth with DensityConfig, and StatsMask (519),
 * TrendType and DataGroupsCsv with BoxWhiskerConfig, then adds Inner and Scale.
 */
using System;

namespace StratumWin.Native
{
    public sealed class ViolinConfig
    {
        public int Col { get; set; } = -1;
        public int BandwidthRule { get; set; } = 0;
        public double Bandwidth { get; set; } = 1;
        public int Inner { get; set; }
        public int Scale { get; set; } = 0;
        public int Flags { get; set; } = 0;
        public int StatsMask { get; set; } = 519;
        public int TrendType { get; set; } = 0;
        public int ParamGallery { get; set; } = 1;
        public string PartitionsCsv { get; set; } = "";
        public string GalleryCsv { get; set; } = "";
        public string ParamsCsv { get; set; } = "";
        public string DataGroupsCsv { get; set; } = "";
    }
}
