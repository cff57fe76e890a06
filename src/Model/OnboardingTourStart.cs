using System.Runtime.InteropServices;

namespace StratumWin.Model
{
    /// <summary>
    /// The guided tour's "auto action", as the bridge decides it: whether the tour runs the first
    /// analysis once, unasked, on the current data file.
    ///
    /// Exists so the product changes at the one place that says what "the auto action" is,
    /// instead of inside every guide that happens to perform it first.
    ///
    /// <paramref name="hasResult"/> is what the caller knows about <i>this</i> attempt, not about
    /// the data file: a run that came back empty recorded no result, and decides identically
    /// whenever it is retried.
    /// </summary>
    public static class OnboardingTourStart
    {
        /// <summary>
        /// Booleans cross as 32-bit ints, 1 or 0, and any non-zero result reads as true.
        /// </summary>
        [DllImport("StratumBridge", CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_onboarding_tour_auto_runs_first_analysis(
            [MarshalAs(UnmanagedType.I4)] int isSample,
            [MarshalAs(UnmanagedType.I4)] int hasResult);

        /// <summary>
        /// Pure pass-through: the decision itself lives in the native bridge, so both inputs must
        /// describe the current attempt.
        /// </summary>
        public static bool AutoRunsFirstAnalysis(bool isSample, bool hasResult)
        {
            return stratum_onboarding_tour_auto_runs_first_analysis(
                isSample ? 1 : 0, hasResult ? 1 : 0) != 0;
        }
    }
}
