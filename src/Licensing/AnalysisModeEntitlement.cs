using System;
using System.Collections.Generic;
using System.Text.Json;
using StratumWin.Model;

namespace StratumWin.Licensing;

/// The entitlement reads the analysis screens make — separated so the
/// rule is tested without a live engine (#116).
public static class AnalysisModeEntitlement
{
    /// True when the covariate picker's current selection is empty and the
    /// purchaser is not entitled to ANCOVA: the Ask then locks new
    /// covariates.
    public static bool LocksNewCovariates(ICollection<string> current, bool ancovaEntitled) =>
        current.Count == 0 && !ancovaEntitled;

    /// The Ask screen's lock set as JSON: the name of every mode the live
    /// entitlement does not enable, and whether generalized regression and
    /// ANCOVA are locked.
    public static string AskLocksJson(Func<AnalysisMode, bool> modeEnabled,
        bool generalizedRegressionEnabled, bool ancovaEnabled)
    {
        // Follows the order of Analyses.AllModes(), so the JSON list order is stable across calls.
        var hiddenModes = new List<string>();
        foreach (var mode in Analyses.AllModes())
            if (!modeEnabled(mode))
                hiddenModes.Add(mode.Name);
        // The anonymous type's member names become the JSON keys; renaming hiddenModes, gLocked or
        // qkLocked changes what the Ask screen reads.
        return JsonSerializer.Serialize(
            new { hiddenModes, gLocked = !generalizedRegressionEnabled,
                qkLocked = !ancovaEnabled });
    }
}
