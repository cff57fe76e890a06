using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Licensing;

// The per-card check, which reads the card's settings from the dataset.
public sealed partial class LicenseManager
{
    /// <summary>
    /// Whether the card may show: its analysis is enabled, and a generalized regression model or
    /// covariates it uses are licensed too.
    /// </summary>
    public bool IsEnabled(Dataset dataset, string analysisId, AnalysisMode mode) =>
        IsEnabled(mode)
        && (!dataset.UsesGeneralizedRegression(analysisId) || IsFeatureEnabled(LicenseFeature.GeneralizedRegression))
        && (!dataset.UsesAncova(analysisId) || IsFeatureEnabled(LicenseFeature.Ancova));
}
