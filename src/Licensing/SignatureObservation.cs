namespace StratumWin.Licensing;

using System.Collections.Generic;

// One sweep reading of the running executable.
internal sealed record SignatureObservation(
    DateTimeOffset At,
    string? Pin,
    IReadOnlyList<ModuleObservation> Modules)
{
    // The publisher named by the first signed module.
    internal string? ObservedPublisher
    {
        get
        {
            // Unsigned modules are skipped; module order decides which publisher is reported.
            foreach (var m in Modules)
            {
                if (m.State != ModuleState.Signed) continue;
                // Common name is preferred over organization within a module.
                if (!string.IsNullOrWhiteSpace(m.CommonName)) return m.CommonName;
                if (!string.IsNullOrWhiteSpace(m.Organization)) return m.Organization;
            }
            return null;
        }
    }
}
