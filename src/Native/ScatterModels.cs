/*
 * Scatter settings, plus point-label state and small code-label records for scopes and fits.
 * PointLabelsState builds its one-line Summary from its own lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace StratumWin.Native
{
    public sealed class ScatterConfig
    {
        public int FitCode { get; set; }
        public double Smooth { get; set; } = 0.5;
        public string RefLines { get; set; } = "";
        public string XsCsv { get; set; } = "";
        public string YsCsv { get; set; } = "";
        public string GroupsCsv { get; set; } = "";
        public string GalleryCsv { get; set; } = "";
        /// <summary>
        /// OrderByCol starts at -1, while FitCode and CorrMask start at 0.
        /// </summary>
        public int OrderByCol { get; set; } = -1;
        public int Flags { get; set; }
        public int CorrMask { get; set; }
    }

    public sealed class PointLabelsState
    {
        public string Scope { get; set; } = "";
        public List<int> Columns { get; set; } = new();
        public List<string> ColumnNames { get; set; } = new();
        public string ScopeLabel { get; set; } = "";
        public List<PointLabelScopeInfo> Offered { get; set; } = new();
    
        /// <summary>
        /// Columns decides which form is used, but ColumnNames supplies the text. With names Batch
        /// and Site and ScopeLabel Lot, the result is "Batch, Site · " followed by Loc.T("Lot").
        /// With no columns it is Loc.T("None").
        /// </summary>
        public string Summary => Columns.Count == 0
            ? Loc.T("None")
            : string.Join(", ", ColumnNames) + " · " + Loc.T(ScopeLabel);
    }

    public sealed class PointLabelScopeInfo
    {
        public string Token { get; set; } = "";
        public string Label { get; set; } = "";
    }

    public sealed class ScatterFitInfo
    {
        public int Code { get; set; }
        public string Label { get; set; } = "";
        public bool IsSmoother { get; set; }
    }
}
