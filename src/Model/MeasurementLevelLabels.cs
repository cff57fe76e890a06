namespace StratumWin.Model
{
    /// <summary>
    /// The level this install reads on-device. Reporting stays English, so the reported constant
    /// remains English while this chip reads on-device in the locale.
    /// </summary>
    internal static class MeasurementLevelLabels
    {
        /// <summary>Empty token: the override cleared. The engine's InferMeasurementLevel infers
        /// the level from the data.</summary>
        internal const string AutomaticToken = "";

        /// <summary>
        /// Unknown tokens are shown as-is rather than translated, so a new engine level still
        /// displays something.
        /// </summary>
        internal static string Label(string token) => token switch
        {
            "continuous" => Loc.T("Continuous"),
            "nominal"    => Loc.T("Nominal"),
            "ordinal"    => Loc.T("Ordinal"),
            AutomaticToken => Loc.T("Automatic"),
            var other => other,
        };
    }
}
