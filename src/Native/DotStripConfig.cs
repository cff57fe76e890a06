/*
 * Dot strip options as plain settable properties. Col starts at -1, Layout and ParamGallery at 1,
 * Flags at 0, and all four strings start empty.
 */
using System;

namespace StratumWin.Native
{
    public sealed class DotStripConfig
    {
        public int Col { get; set; } = -1;
        public int Flags { get; set; } = 0;
        public int Layout { get; set; } = 1;
        public int ParamGallery { get; set; } = 1;
        public string PartitionsCsv { get; set; } = "";
        public string GalleryCsv { get; set; } = "";
        public string ParamsCsv { get; set; } = "";
        public string DataGroupsCsv { get; set; } = "";
    }
}
