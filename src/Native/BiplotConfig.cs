/*
 * Holds biplot options, plus a separate count-and-pair record for axis choices.
 */
namespace StratumWin.Native
{
    public sealed class BiplotConfig
    {
        public string ParamsCsv { get; set; } = "";
        public int Standardise { get; set; } = 1;
        public string GroupsCsv { get; set; } = "";
        public int Pc1 { get; set; }
        /// <summary>
        /// Pc1 starts at 0 and Pc2 at 1, so a fresh config picks two different indices.
        /// </summary>
        public int Pc2 { get; set; } = 1;
    }

    public sealed class BiplotAxisChoices
    {
        public int Count { get; set; }
        public int Pc1 { get; set; }
        public int Pc2 { get; set; }
    }
}
