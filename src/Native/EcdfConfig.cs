/*
 * ECDF options. Flags starts at 1 and ParamGallery at 0, the reverse of the Density, DotStrip,
 * BoxWhisker and Violin configs.
 */
using System;

namespace StratumWin.Native
{
    public sealed class EcdfConfig
    {
        public int Col { get; set; } = -1;
        public int Flags { get; set; } = 1;
        public int ParamGallery { get; set; }
        public string PartitionsCsv { get; set; } = "";
        public string GalleryCsv { get; set; } = "";
        public string ParamsCsv { get; set; } = "";
    }
}
