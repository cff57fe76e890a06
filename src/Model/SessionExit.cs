namespace StratumWin.Model;

/// <summary>
/// The recovery signal that closes a launch hang (#134): how the app last stopped. A marker surviving into a launch means the
/// last run ended before its session closed.
/// </summary>
public static class SessionExit
{
    /// <summary>
    /// The format Detail recognises: any marker without "stage=" is reported as unknown on both
    /// fields.
    /// </summary>
    public static string Marker(string stage, string appVersion) => $"stage={stage};version={appVersion}";

    /// <summary>True when the preceding run ended without closing its session — the launch continues into recovery.</summary>
    public static bool EndedUncleanly(string marker) => !string.IsNullOrWhiteSpace(marker);

    /// <summary>What the error report attaches: stage and version, <c>unknown</c> when the marker predates this format.</summary>
    public static string Detail(string marker)
    {
        // A null or whitespace-only marker trims to empty, lacks "stage=", and reports unknown.
        var m = (marker ?? string.Empty).Trim();
        return m.Contains("stage=") ? m : "stage=unknown;version=unknown";
    }

    /// <summary>The launch stages a session passes, in order — the hang recovery names the last one reached.</summary>
    public static class Stage
    {
        /// <summary>
        /// Declared in launch order; All keeps that order, so an index into it compares how far a
        /// session got.
        /// </summary>
        public const string Launching = "launching", Choice = "choice", Explore = "explore", Licensed = "licensed";
        public static readonly string[] All = [Launching, Choice, Explore, Licensed];
    }
}
