using System;
using System.Collections.Generic;

namespace StratumWin.Panels
{
    /// The rules under AnalysisPanel's saved selections and report order, apart from the panel so
    /// they run without a window or the engine.
    internal static class AnalysisPanelRules
    {
        /// The names of a saved comma-separated index list, in saved order, resolved by savedName.
        internal static IEnumerable<string> SavedNames(string csv, Func<int, string> savedName)
        {
            // A null csv reads as empty; fields that don't parse, or indices out of range, are
            // skipped.
            foreach (var field in (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                if (int.TryParse(field, out int i) && savedName(i) is { Length: > 0 } n)
                    yield return n;
        }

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

        /// A restored distribution's (primary, parameters): the parameter set persists, and the
        /// primary reconciles into it (an empty set takes the saved primary alone).
        internal static (int primary, HashSet<string> parameters) RestoreDistribution(
            List<(string name, int level)> axis, int savedCol, string paramsCsv, Func<int, string> savedName)
        {
            var parameters = new HashSet<string>(SavedNames(paramsCsv, savedName));
            // An out-of-range saved column gives -1.
            int primary = savedName(savedCol).Length > 0 ? savedCol : -1;
            // An empty saved parameter set takes the saved primary as its one member.
            if (parameters.Count == 0 && primary >= 0) parameters.Add(savedName(primary));
            // With a non-empty set the primary is resolved against it, so it can change from the
            // saved value.
            if (parameters.Count > 0) primary = PrimaryPick(axis, parameters, primary);
            return (primary, parameters);
        }

        /// Puts sections in the engine's presentation order: present[i] is the old position of the
        /// section that goes to slot i.
        internal static void Present<T>(IList<T> sections, IReadOnlyList<int> present)
        {
            // The snapshot is taken first because sections is rewritten in place while the old
            // order is read.
            var snapshot = new List<T>(sections);
            // present[i] is the old position of the section that goes to slot i; e.g. present
            // [2,0,1] turns A,B,C into C,A,B.
            for (int i = 0; i < snapshot.Count; i++) sections[i] = snapshot[present[i]];
        }
    }
}
