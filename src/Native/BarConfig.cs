/*
 * Options for a bar-type chart, held as one settable object. Each value is a plain int, double,
 * bool or string, and no setter checks ranges or how fields relate to each other.
 */
using System;

namespace StratumWin.Native
{
    public sealed class BarConfig
    {
        public int StatCode { get; set; }
        /// <summary>
        /// QPercent starts at 25 and ConfidencePercent at 95. They are separate from StatCode, so
        /// changing the statistic leaves them as they were.
        /// </summary>
        public double QPercent { get; set; } = 25;
        public double ConfidencePercent { get; set; } = 95;
        public string ParamsCsv { get; set; } = "";
        public string PartitionsCsv { get; set; } = "";
        public int SeriesType { get; set; }
        /// <summary>
        /// RawLabelIdx, DumbbellEndpointColIdx and DumbbellValueIdx start at -1, a value no
        /// zero-based index takes. Every other int starts at 0.
        /// </summary>
        public int RawLabelIdx { get; set; } = -1;
        public int Sort { get; set; }
        public string GalleryCsv { get; set; } = "";
        public int Flags { get; set; }
        public string DotGroupByCsv { get; set; } = "";
        public string DumbbellEndpointsCsv { get; set; } = "";
        public int DumbbellEndpointColIdx { get; set; } = -1;
        public int DumbbellInputForm { get; set; }
        public int DumbbellValueIdx { get; set; } = -1;
        public int BarMark { get; set; }
        public int ErrorBars { get; set; }
        public bool DotLollipop { get; set; }
    }
}
