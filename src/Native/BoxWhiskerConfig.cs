/*
 * Box-and-whisker options as plain settable properties. Col starts at -1, StatsMask at 519 and
 * ParamGallery at 1, and the four strings start empty.
 */
using System;

namespace StratumWin.Native
{
    public sealed class BoxWhiskerConfig
    {
        public int Col { get; set; } = -1;
        public int WhiskerType { get; set; } = 0;
        public int StatsMask { get; set; } = 519;
        public int Flags { get; set; } = 0;
        public int ParamGallery { get; set; } = 1;
        public int TrendType { get; set; } = 0;
        public string PartitionsCsv { get; set; } = "";
        public string GalleryCsv { get; set; } = "";
        public string ParamsCsv { get; set; } = "";
        public string DataGroupsCsv { get; set; } = "";
    }
}
