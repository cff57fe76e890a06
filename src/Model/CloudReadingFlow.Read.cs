using StratumWin.Native;
using static StratumWin.Native.AskAnswererNative;
using static StratumWin.Native.CloudReadingNative;
using Outcome = StratumWin.Native.CloudReadingNative.Outcome;

namespace StratumWin.Model;

/// <summary>The cloud reading of one card.</summary>
public static partial class CloudReadingFlow
{
    /// <summary>Reads one analysis through the licence's reading service. Owes consent (and sends
    /// nothing) while <see cref="ConsentNeeded"/>; otherwise the request goes through the seam (names
    /// hidden as the preferences say), the allowance is noted, and the reading is restored.</summary>
    public static async Task<Result> ReadAsync(Preferences prefs, ICloudReadingLicense license, nint handle,
        string analysisID, CancellationToken cancel = default)
    {
        if (ConsentNeeded(prefs)) return new Result(true, new Outcome(null, "consent", null, false, false), "");
        var request = CloudReadingNative.Request(handle, analysisID);
        if (string.IsNullOrEmpty(request)) return new Result(false, Refusal("unavailable"), "");
        var seam = SeamReading(request, prefs.AskHidesNames, NameMask(handle));
        var (outcome, allowance) = await license.CloudReadingAsync(seam?.Sent ?? request, cancel);
        var notice = allowance is null ? null : NoteAllowance(allowance, fromReply: true);
        if (seam is not null) outcome = Restored(outcome, seam.Restore);
        var footer = Provider(prefs) is { } provider ? Footer(provider.ProviderJson) : "";
        return new Result(false, outcome, footer, notice);
    }
}
