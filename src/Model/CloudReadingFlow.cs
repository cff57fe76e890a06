using System.Collections.Generic;
using StratumWin.Native;
using static StratumWin.Native.AskAnswererNative;
using static StratumWin.Native.CloudReadingNative;
using Outcome = StratumWin.Native.CloudReadingNative.Outcome;

namespace StratumWin.Model;

/// <summary>What sits above the connection to the cloud endpoint: the consent and the usage allowance live
/// here; the call itself is native's.</summary>
public static partial class CloudReadingFlow
{
    private static readonly Dictionary<string, (string, string)> Kept = new();
    /// <summary>This process's token, so an allowance with no reset date warns once per session.</summary>
    internal static readonly string SessionToken = System.Guid.NewGuid().ToString("N");

    public static Allowance Allowance { get; private set; } = Allowance.Unknown;

    /// <summary>The program answering right now.</summary>
    public static Provider Provider(Preferences prefs) => AskAnswererFlow.AnswererProvider(prefs);

    /// <summary>Consent is owed while the reading would leave the computer and the user has never allowed
    /// cloud readings.</summary>
    public static bool ConsentNeeded(Preferences prefs) =>
        !prefs.CloudReadingsAllowed && AskAnswererFlow.LeavesComputer(prefs);

    private static Provider? WriterFor(string source, Preferences prefs) =>
        source == "own_key" ? AskAnswererFlow.OwnKeyProvider(prefs) : Provider(prefs);

    /// Merges the latest allowance; from a reply, returns the warning line once per period when it is due,
    /// else null.
    public static string? NoteAllowance(Allowance allowance, bool fromReply = false)
    {
        // The new allowance is merged with the stored one rather than replacing it outright.
        Allowance = Merged(allowance, Allowance);
        var prefs = Preferences.Load();
        // A reply carried the current pipeline: keep it for the next run.
        if (!string.IsNullOrEmpty(allowance.PipelineJson) && prefs.CloudReadingPipeline != allowance.PipelineJson)
            { prefs.CloudReadingPipeline = allowance.PipelineJson; prefs.Save(); }
        // Only a reply that carries a known remaining count can raise a warning; other calls just
        // merge.
        if (!fromReply || Allowance.Remaining is not { } n) return null;
        var key = AllowancePeriodKey(Allowance.ResetsOn, SessionToken);
        // The period key is stored once the warning is shown, so the same period warns no more
        // than once.
        if (!AllowanceSaysLine(AllowanceLevel(Allowance), key, prefs.AskAllowanceWarnedFor)) return null;
        prefs.AskAllowanceWarnedFor = key;
        prefs.Save();
        var own = prefs.AskOwnKeyWhenUsedUp && AskAnswererFlow.OwnKeyReadiness(prefs) == "ready";
        // The count is formatted with grouping in the user's culture, for example 12345 becomes
        // "12,345" in en-US.
        return AllowanceWarningLine(n.ToString("N0", System.Globalization.CultureInfo.CurrentCulture),
            Allowance.IsTrial, own ? AskAnswererFlow.OwnKeyProvider(prefs)?.DisplayName : null);
    }

    public static bool AllowanceIsLow(Preferences prefs) =>
        AskAnswererFlow.Answerer(prefs) == "stratum" && AllowanceLevel(Allowance) == "low";

    private static Outcome Restored(Outcome outcome, string restore)
    {
        // A non-reading outcome needs no restoring, so the kept entry is dropped at once.
        if (!outcome.IsReading)
        {
            Forget(restore);
            return outcome;
        }
        var reading = RestoreReading(restore, outcome.Reading);
        // A reading that cannot be restored is turned into an "unavailable" refusal instead of
        // being passed through.
        if (reading == null) return Refusal("unavailable");
        return outcome with { Reading = reading };
    }

    internal static void Reset()
    {
        Allowance = Allowance.Unknown;
        // Kept is locked on every use, and clearing it here under the same lock keeps a concurrent
        // access from seeing a half-cleared map.
        lock (Kept)
        {
            Kept.Clear();
        }
    }

    public sealed record Result(
        bool ConsentOwed, Outcome Outcome, string Footer, string? AllowanceNotice = null);
}
