using System;

namespace StratumWin.Native
{
    /// <summary>A histogram result computed by the native library.</summary>
    public sealed class Histogram
    {
        public string Column { get; set; } = "";
        /// <summary>
        /// One entry per bin; bin i spans Lower + i*Width to Lower + (i+1)*Width, e.g. Lower 10,
        /// Width 2 puts bin 3 at 16 to 18.
        /// </summary>
        public int[] Counts { get; set; } = Array.Empty<int>();
        public double Lower { get; set; }
        public double Width { get; set; }
        public double Mean { get; set; }
        public double Sd { get; set; }
        /// <summary>
        /// Number of values behind the counts; it can differ from the sum of Counts only if the
        /// native side drops values from bins.
        /// </summary>
        public int N { get; set; }
    }

    /// <summary>A scatter result computed by the native library.</summary>
    public sealed class ScatterData
    {
        public string XName { get; set; } = "";
        public string YName { get; set; } = "";
        /// <summary>
        /// X and Y are paired by index, so both arrays are expected to have the same length.
        /// </summary>
        public double[] X { get; set; } = Array.Empty<double>();
        public double[] Y { get; set; } = Array.Empty<double>();
    }

    /// <summary>
    /// One node of the analysis tree; rows link to their parent through ParentID.
    /// </summary>
    public sealed class AnalysisRow
    {
        public string Id { get; set; } = "";
        /// <summary>
        /// Null or empty marks a root row, as IsRoot checks.
        /// </summary>
        public string? ParentID { get; set; }
        public string Mode { get; set; } = "";
        public string Title { get; set; } = "";
        /// <summary>Root row — no parent in the analysis tree.</summary>
        public bool IsRoot => string.IsNullOrEmpty(ParentID);
    }
}
