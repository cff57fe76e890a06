/*
 * Mosaic chart options. The XCol, YCol and Frequency slots start at -1, and Flags starts at 2.
 */
namespace StratumWin.Native
{
    public sealed class MosaicConfig
    {
        public int XCol { get; set; } = -1;
        public int YCol { get; set; } = -1;
        public int ColorMode { get; set; } = 0;
        public int Label { get; set; } = 0;
        public int Flags { get; set; } = 2;
        public string GalleryCsv { get; set; } = "";
        public int Frequency { get; set; } = -1;
    }
}
