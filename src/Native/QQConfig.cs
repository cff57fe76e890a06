/*
 * Q–Q plot options: a distribution code, three strings starting empty, and flags.
 */
namespace StratumWin.Native
{
    public sealed class QQConfig
    {
        public int Dist { get; set; }
        public string ParamsCsv { get; set; } = "";
        public string PartitionsCsv { get; set; } = "";
        public string GalleryCsv { get; set; } = "";
        public int Flags { get; set; }
    }
}
