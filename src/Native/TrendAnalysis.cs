/*
 * Trend settings and statistic choices. TrendConfig holds the independent variables as a string
 * and a list of TrendDepVarInfo, each pairing a column with its own statistic, Q, confidence, type
 * and Right flag. TrendStatInfo describes one selectable statistic.
 */
using System;
using System.Collections.Generic;

namespace StratumWin.Native
{
    public sealed class TrendDepVarInfo
    {
        public int Col { get; set; }
        public int Stat { get; set; }
        /// <summary>
        /// Q starts at 95 here, not at the 25 used by BarConfig.QPercent.
        /// </summary>
        public double Q { get; set; } = 95;
        public double Conf { get; set; } = 95;
        public int Type { get; set; }
        public bool Right { get; set; }
    }

    public sealed class TrendConfig
    {
        public string IndepCsv { get; set; } = "";
        public List<TrendDepVarInfo> DepVars { get; set; } = new();
        public string PartitionCsv { get; set; } = "";
        public string GalleryCsv { get; set; } = "";
        public int Flags { get; set; }
        public int FitCode { get; set; }
        public double FitSmooth { get; set; } = 0.5;
        /// <summary>
        /// MaWindow starts at 5, and FitSmooth at 0.5, the same as ScatterConfig.Smooth.
        /// </summary>
        public int MaWindow { get; set; } = 5;
    }

    /// <summary>One Statistics-catalogue item shown in the Trend panel.</summary>
    public sealed class TrendStatInfo : IStatChoice
    {
        public int Code { get; set; }
        public string Label { get; set; } = "";
        public string Group { get; set; } = "";
        public bool NeedsPercentile { get; set; }
        public bool NeedsConfidence { get; set; }
        public int Column { get; set; }
        public int GridOrder { get; set; }
    }
}
