namespace StratumWin.Native
{
    /// <summary>
    /// Slopegraph options for narrow or wide input; only the matching fields are read.
    /// </summary>
    public sealed class SlopegraphConfig
    {
        public int InputForm { get; set; }     // 0 = narrow, 1 = wide
        public int LabelIdx { get; set; } = -1;                // narrow input only
        public int EntityIdx { get; set; } = -1;               // narrow input only
        public int StageColIdx { get; set; } = -1;             // narrow input only
        public int ValueIdx { get; set; } = -1;                // narrow input only
        public string StagesCsv { get; set; } = "";            // wide input only
        public int StatCode { get; set; }
        public int ColorMode { get; set; }
        public bool ShowYAxis { get; set; }
        public int WideLines { get; set; }
    }
}
