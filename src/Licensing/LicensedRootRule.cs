using System;

namespace StratumWin.Licensing
{
    // The pure rule over the LicenseGate: whether the main shell (top nav + content area)
    // may show. Shown for Licensed and Exploring; the licensing surface (or the neutral
    // Checking response) for the other four. Every GateKind is named explicitly.
    public static class LicensedRootRule
    {
        public static bool ShowsAppContent(LicenseGate.GateKind kind)
        {
            // No default arm maps to a bool; a new GateKind reaches the throw until it is given
            // its own arm here.
            return kind switch
            {
                LicenseGate.GateKind.Licensed => true,

                // Explore mode is a permitted run mode: the app content shows.
                LicenseGate.GateKind.Exploring => true,

                LicenseGate.GateKind.Checking => false,
                LicenseGate.GateKind.NeedsActivation => false,
                LicenseGate.GateKind.NeedsEula => false,
                LicenseGate.GateKind.Blocked => false,
                _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null),
            };
        }

        /// <summary>
        /// Defined as the negation, so exactly one of the two surfaces applies to every kind.
        /// </summary>
        public static bool ShowsLicensingSurface(LicenseGate.GateKind kind) =>
            !ShowsAppContent(kind);
    }
}
