/*
 * Immutable result of one module's signature check: its state, optional HRESULT, certificate
 * names, pin match and a detail text.
 */
namespace StratumWin.Licensing;

internal sealed record ModuleObservation(
    string Module,
    ModuleState State,
    int? Hresult,
    string? Subject,
    string? CommonName,
    string? Organization,
    bool? PinMatches,
    string Detail)
{
}

/// <summary>What checking a module's signature found.</summary>
internal enum ModuleState { Signed }
