using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Model
{
    /// <summary>
    /// The tour's target column index, resolved by the engine.
    /// </summary>
    public static class OnboardingTourTarget
    {
        /// <summary>
        /// The flags cross as UTF-8 JSON text rather than a native array, so no buffer length has
        /// to be marshalled.
        /// </summary>
        [DllImport("StratumBridge", CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_onboarding_tour_target_index(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string isSampleJson);

        /// <summary>
        /// Index of the preferred first column, as the engine resolves it from the per-column
        /// sample flags, serialized as a JSON array with default options.
        /// </summary>
        public static int PreferredIndex(IReadOnlyList<bool> isSample)
        {
            // Default options produce a bare array such as [true,false,true]; an empty list sends
            // [] and the index comes from the engine.
            var json = JsonSerializer.Serialize(isSample.ToArray());
            return stratum_onboarding_tour_target_index(json);
        }
    }
}
