using System;
using System.Collections.Generic;

namespace StratumWin.Panels
{
    /// The primary-pick rule under AnalysisPanel's distribution panels, apart from the panel so it
    /// runs without a window or the engine.
    internal static class AnalysisPanelRules
    {
        /// The primary column for a parameter set: current while its axis entry is still picked,
        /// else the first picked axis entry, else -1.
        internal static int PrimaryPick(List<(string Name, int Index)> axis, ISet<string> picked, int current)
        {
            foreach (var a in axis)
                if (a.Index == current && picked.Contains(a.Name)) return current;
            foreach (var a in axis)
                if (picked.Contains(a.Name)) return a.Index;
            return -1;
        }
    }
}
