using System;
using System.IO;
using App.Strings;

namespace StratumWin.Licensing;

public static class ProvisionalTrialStore
{
    public const string MirrorFileName = "provisional-trial.json";

    private static string MirrorPath => Path.Combine(StratumWin.Model.InstallFlags.StoreDirectory, StringTable.GetString637());

    public sealed record Record(DateTime StartedAt, string? Email, bool? LapseNoted = null, string? HeldKey = null, bool? HeldKeyStored = null, double? UsedSeconds = null, bool? MarketingConsent = null);

    public sealed record Mirror(DateTime StartedAt, double UsedSeconds, bool? LapseNoted = null);

    /// <summary>
    /// Each field takes the value that uses up more of the trial: the earlier start and the larger
    /// usage. For example, 120 stored seconds and 300 mirrored give 300. A missing stored usage
    /// counts as 0.
    /// </summary>
    public static Record Merged(Record record, Mirror? mirror)
    {
        if (mirror is null) return record;
        Record merged = record with { StartedAt = mirror.StartedAt < record.StartedAt ? mirror.StartedAt : record.StartedAt, UsedSeconds = Math.Max(record.UsedSeconds ?? 0, mirror.UsedSeconds) };
        // The mirror can set the lapse flag but never clears one.
        return mirror.LapseNoted == true ? merged with { LapseNoted = true } : merged;
    }

    public enum LookupKind
    {
        Found,
        Absent,
        Unreadable
    }

    private static string Target => StringTable.GetString638();
}
