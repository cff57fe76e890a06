/*
 * Contour plot options: three column slots starting at -1, aggregation and palette indices, Levels
 * starting at 10, Filled on by default, and Bandwidth starting at 1.
 */
namespace StratumWin.Native
{
    public sealed class ContourPlotConfig
    {
        public int XIdx { get; set; } = -1;
        public int YIdx { get; set; } = -1;
        public int ZIdx { get; set; } = -1;
        public int AggIdx { get; set; }
        public int Levels { get; set; } = 10;
        public bool Filled { get; set; } = true;
        public bool ShowPoints { get; set; }
        public int PaletteIdx { get; set; }
        public double Bandwidth { get; set; } = 1;
        public string GalleryCsv { get; set; } = "";
    }
}
