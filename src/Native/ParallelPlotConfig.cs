/*
 * Parallel plot options: chosen and inverted variables as strings, a colour-by slot starting at
 * -1, and normalisation and ramp indices.
 */
namespace StratumWin.Native
{
    public sealed class ParallelPlotConfig
    {
        public string VarsCsv { get; set; } = "";
        public int ColorByIdx { get; set; } = -1;
        public int Normalization { get; set; }
        public string InvertedCsv { get; set; } = "";
        public int RampIdx { get; set; }
    }
}
