/*
 * Describes a failed trial start: the server's display content, flags about the trial and address,
 * and a message key.
 */
namespace StratumWin.Licensing;

public sealed class TrialStartFailure
{
    readonly ServerDisplay display;

    public ServerDisplay Display => display;
    public bool TrialUsed { get; }
    public bool StillRunning { get; }
    public bool AddressRefused { get; }
    public string MessageKey { get; }
}
