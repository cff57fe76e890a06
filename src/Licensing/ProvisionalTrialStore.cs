using System;
using System.IO;
using System.Text;
using System.Text.Json;
using App.Strings;
using StratumWin.Storage;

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

    /// <summary>
    /// The provisional trial as stored: the Credential Manager record merged with the mirror file.
    /// With the record gone, the mirror alone still counts, so deleting one of the two never
    /// restarts the trial. Unreadable when the record exists but cannot be read or decoded.
    /// </summary>
    public static (LookupKind Kind, Record? Record) Lookup()
    {
        var raw = LicenseCredentialStore.ReadRaw(Target);
        var mirror = ReadMirror();
        if (raw.ThrewUnexpectedly || (!raw.Ok && raw.Win32Error != NotFound))
            return (LookupKind.Unreadable, null);
        if (!raw.Ok || raw.Blob is null)
            return mirror is null
                ? (LookupKind.Absent, null)
                : (LookupKind.Found, Merged(new Record(mirror.StartedAt, null), mirror));
        try
        {
            var record = JsonSerializer.Deserialize<Record>(raw.Blob, LicensingJson.Options);
            return record is null ? (LookupKind.Unreadable, null) : (LookupKind.Found, Merged(record, mirror));
        }
        catch (Exception)
        {
            return (LookupKind.Unreadable, null);
        }
    }

    /// <summary>Writes the record and its mirror; true only when both landed.</summary>
    public static bool Save(Record record)
    {
        bool stored = LicenseCredentialStore.WithCredential(Target, "provisional_trial",
            JsonSerializer.SerializeToUtf8Bytes(record, LicensingJson.Options));
        try
        {
            AtomicFile.WriteJson(MirrorPath, new Mirror(record.StartedAt, record.UsedSeconds ?? 0, record.LapseNoted),
                LicensingJson.Options);
            return stored;
        }
        catch (StratumFileWriteException)
        {
            return false;
        }
    }

    /// <summary>The mirror file, or null when it is absent or unreadable.</summary>
    private static Mirror? ReadMirror() =>
        AtomicFile.ReadJson<Mirror>(MirrorPath, LicensingJson.Options).Value;

    /// <summary>ERROR_NOT_FOUND: no record stored.</summary>
    private const int NotFound = 1168;
}
