/*
 * Scree options. Source starts at "pca", and the row, column, missing and frequency fields sit
 * beside ParamsCsv and Standardise in the same object.
 */
namespace StratumWin.Native
{
    public sealed class ScreeConfig
    {
        public string Source { get; set; } = "pca";
        public string ParamsCsv { get; set; } = "";
        public int Standardise { get; set; } = 1;
        public int Cumulative { get; set; } = 1;
        public int Kaiser { get; set; } = 1;
        public int BarMarks { get; set; }
        public int RowVar { get; set; } = -1;
        public int ColVar { get; set; } = -1;
        public int InclMissing { get; set; }
        public int Frequency { get; set; } = -1;
    }
}
