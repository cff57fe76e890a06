/*
 * Saves documents by writing the whole byte array to a randomly named scratch file in the
 * destination's directory and then swapping it over the destination, and reads JSON documents back
 * into a three-state result. Write and WriteJson both go through Replace. Replace tries
 * File.Replace and falls back to a move, and both run inside the shared retry loop, which pauses
 * 25 then 75 ms on transient IOExceptions. ReadJson and Write share a process-wide set of paths
 * that failed to read. A failed read adds the path, a successful read removes it, and Write
 * refuses any path still in the set whose file exists. A successful save also deletes the sibling
 * that Quarantine creates.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Storage;

/// <summary>Thrown when a stored document could not be saved (ADR-043 §6/H645). Carries the destination, so the
/// caller can name the file that was not written.</summary>
public sealed class StratumFileWriteException : Exception
{
    /// <summary>
    /// The destination exactly as the caller passed it to Write or Replace, not the normalized key
    /// used by the unread set.
    /// </summary>
    public string Path { get; }

    /// <summary>
    /// The message always says the previous file is unchanged; inner carries the underlying I/O or
    /// encoding exception when there is one.
    /// </summary>
    public StratumFileWriteException(string path, string detail, Exception? inner = null)
        : base($"{path} could not be written ({detail}). The previously saved file is unchanged.", inner)
        => Path = path;
}

/// <summary>Crash-safe persistence for the stored documents (ADR-043 §6).
///
/// <para><b>Replacement.</b> A document is written whole to a scratch file beside its
/// destination — same directory, therefore same volume — and only then swapped in,
/// so a failure between the two leaves either the intact previous file or the
/// complete new one and never a half-written destination.</para>
///
/// <para><b>Transient contention</b> — antivirus scanning, search indexing, a backup
/// snapshot — surfaces as an IOException such as a sharing violation, so
/// <see cref="Replace"/> retries it before falling back to a plain move.</para>
///
/// <para><b>The unreadable rule.</b> A file that exists but cannot be read is never
/// overwritten in the same session: <see cref="ReadJson{T}"/> records it and
/// <see cref="Write"/> refuses to replace it. A file that is merely absent is a
/// first run, never unreadable.</para>
///
/// <para>Serializing to bytes first means an encoding failure never reaches the file.</para></summary>
public static partial class AtomicFile
{
    /// <summary>The sibling an unreadable file is moved to, so it survives for
    /// recovery. <c>.unreadable</c> rather than <c>.bak</c>.</summary>
    public const string QuarantineSuffix = ".unreadable";

    /// <summary>Attempts per swap: the first try plus one per back-off pause.</summary>
    internal const int SwapAttempts = 3;

    /// <summary>Normalized full paths whose files could not be read this session (ADR-043 §6/H645).
    /// Process-wide; cleared when the file is read successfully. Keys are compared the way NTFS compares a path —
    /// case-insensitively, and with the separators <see cref="Path.GetFullPath(string)"/> normalizes.</summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte> UnreadDestinations
        = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Moves an unreadable file aside to its quarantine sibling. Returns the sibling's path, or null when
    /// there is nothing there and nothing could be moved.</summary>
    public static string? Quarantine(string path)
    {
        // The sibling is the path with the suffix appended, so a destination a.json becomes
        // a.json.unreadable in the same directory.
        string target = path + QuarantineSuffix;
        try
        {
            // When the file is already gone, a sibling left by an earlier quarantine still counts
            // as success and its path is returned.
            if (!File.Exists(path)) return File.Exists(target) ? target : null;
            // overwrite replaces any older quarantined copy, so only the most recent unreadable
            // file is kept beside the destination.
            File.Move(path, target, overwrite: true);
            return target;
        }
        catch (Exception)
        {
            // Any failure, such as a lock or a permission error, reports null rather than
            // throwing, the same answer as when there is nothing to move.
            return null;
        }
    }

    public static bool QuarantineExists(string path)
    {
        // A probe that throws reads as no sibling, which ReadJson then treats as a first run for
        // an absent file.
        try { return File.Exists(path + QuarantineSuffix); }
        catch { return false; }
    }

    internal static void ClearQuarantine(string path)
    {
        // File.Delete does not throw for an absent file, so Write can call this after every save
        // whether or not a quarantine exists.
        try { File.Delete(path + QuarantineSuffix); }
        catch (Exception) { /* best effort, a lock must not fail the save itself */ }
    }

    /// <summary>A scratch file left by a save that failed mid-publication would otherwise accumulate one per retry.</summary>
    public static void DiscardScratch(string path)
    {
        // Write calls this with its scratch path on any failure, including one before the scratch
        // file was created, which the absent-file behaviour of File.Delete covers.
        try { File.Delete(path); }
        catch (Exception) { /* best effort, as in ClearQuarantine */ }
    }

    /// <summary>A fresh scratch path in the destination's own directory (so the swap stays on one
    /// volume), named after the destination with a random suffix.</summary>
    public static string TemporaryPathBeside(string destination)
    {
        // Resolving first keeps a relative destination's scratch file in its real directory: for
        // a.json in directory D the result is D\.a.json.<32 hex digits>.tmp, since format N drops
        // the GUID's hyphens.
        string full = Path.GetFullPath(destination);
        // GetDirectoryName returns null for a root path, and combining with the empty string then
        // leaves just the scratch file name.
        return Path.Combine(Path.GetDirectoryName(full) ?? "",
            "." + Path.GetFileName(full) + "." + Guid.NewGuid().ToString("N") + ".tmp");
    }

    /// <summary>Retry pauses for transient contention, in order.</summary>
    internal static readonly int[] SwapBackoffMilliseconds = { 25, 75 };

    // True when <paramref name="ex"/> is momentary contention rather than a hard failure: any
    // IOException other than a missing file, a missing directory or an over-long path. A sharing
    // violation is what antivirus scanning, Windows Search indexing and backup surface while they
    // hold a handle for an instant. An absent file is deliberately not transient, so a first-run
    // save is not retried.
    //
    // Note: a GENUINE sharing lock (e.g. the user has the catalog open in Excel
    // with exclusive-read) will ALSO be retried — bounded to ~100 ms total, then
    // the original IOException is thrown. That trade is intended.
    internal static bool IsTransient(System.IO.IOException ex) =>
        ex is not System.IO.FileNotFoundException
        and not System.IO.DirectoryNotFoundException
        and not System.IO.PathTooLongException;

    // The Action form of the retry below.
    internal static void RetryingTransientIo(Action operation, Func<bool>? canRetry = null)
    {
        // Wrapping the Action as a function returning null lets both forms share one retry loop
        // and one back-off schedule.
        RetryingTransientIo<object>(() => { operation(); return null; }, canRetry);
    }

    /// <summary>Swaps <paramref name="source"/> in for <paramref name="destination"/>, retrying transient contention.
    /// A missing destination takes a plain move; a failed replacement falls back to moving the source over the
    /// destination while the source still exists. A failure throws <see cref="StratumFileWriteException"/>.</summary>
    public static void Replace(string destination, string source)
    {
        // canRetry ends the retry loop once the scratch source is gone, since no further attempt
        // could publish it.
        void Retrying(Action attempt) => RetryingTransientIo(attempt, canRetry: () => File.Exists(source));

        // The existence test decides between a first-run move and a real replacement before any
        // swap is attempted.
        if (!File.Exists(destination))
        {
            // First run. File.Replace on an absent destination comes back as ERROR_FILE_NOT_FOUND,
            // so the distinction is made here, by reading what is there.
            try { Retrying(() => File.Move(source, destination, overwrite: true)); }
            catch (Exception failure) { throw new StratumFileWriteException(destination, failure.Message, failure); }
            return;
        }

        // Kept so that, when the source has vanished, the reported failure is the replacement's
        // own rather than a secondary one.
        Exception firstFailure;
        try
        {
            // File.Replace is NTFS's ReplaceFileW; passing null keeps no backup file.
            Retrying(() => File.Replace(source, destination, destinationBackupFileName: null));
            return;
        }
        catch (Exception failure)
        {
            firstFailure = failure;
        }

        // Without the scratch file there is nothing left to publish, so the first failure is what
        // the caller sees.
        if (!File.Exists(source))
            throw new StratumFileWriteException(destination, firstFailure.Message, firstFailure);

        // The replacement failed but the scratch file survives; moving it over the destination
        // still publishes the complete new file.
        try
        {
            // overwrite: true is required here because the destination exists; without it the move
            // would fail immediately.
            Retrying(() => File.Move(source, destination, overwrite: true));
        }
        catch (Exception secondFailure)
        {
            throw new StratumFileWriteException(destination, secondFailure.Message, secondFailure);
        }
    }

    /// <summary>Normalizes the way <see cref="Path.GetFullPath(string)"/> resolves relative segments,
    /// so a path compares identically however a caller spells it; falls back to the path as given when
    /// it cannot be normalized at all.</summary>
    private static string NormalizedKey(string path)
    {
        // 'docs\..\a.json' and 'a.json' resolve to the same full path, and the dictionary's
        // OrdinalIgnoreCase comparer also folds 'A.JSON', so all three hit one entry.
        try { return Path.GetFullPath(path); }
        catch { return path; }
    }

    /// <summary>Whether <paramref name="path"/> failed to read this session and still exists, so a save must not
    /// overwrite it.</summary>
    public static bool IsUnreadThisSession(string path)
    {
        // A file that has since disappeared no longer needs protecting.
        if (!UnreadDestinations.ContainsKey(NormalizedKey(path))) return false;
        // An exception while probing errs toward refusing the save rather than overwriting.
        try { return File.Exists(path); }
        catch { return true; }
    }

    /// <summary>
    /// The byte value is never read; the dictionary serves as a concurrent set of keys.
    /// </summary>
    internal static void MarkUnread(string path) =>
        UnreadDestinations[NormalizedKey(path)] = 0;

    /// <summary>
    /// Removing a key that is not present is harmless, so every successful read can call this.
    /// </summary>
    internal static void MarkReadable(string path) =>
        UnreadDestinations.TryRemove(NormalizedKey(path), out _);

    /// <summary>The atomic replacement (ADR-043 §6/H645): write a scratch file beside the destination, then swap it
    /// in. A failed write or swap throws <see cref="StratumFileWriteException"/> and the
    /// previous file is untouched — a first-run destination gets plain move semantics in <see cref="Replace"/>.</summary>
    public static void Write(string destination, byte[] contents)
    {
        // The check comes before any directory or scratch file is created, so a refused save
        // leaves nothing new on disk.
        if (IsUnreadThisSession(destination))
            // Silent replacement would destroy state that exists on disk; the caller reports the failure, naming the file.
            throw new StratumFileWriteException(destination,
                "it exists but could not be read this session, so writing would replace real stored state with defaults", null);

        // Creating the directory lets a first save into a missing folder succeed; CreateDirectory
        // does nothing when the folder already exists.
        string? directory = Path.GetDirectoryName(Path.GetFullPath(destination));
        if (!string.IsNullOrEmpty(directory))
        {
            try { Directory.CreateDirectory(directory); }
            catch (Exception failure) { throw new StratumFileWriteException(destination, failure.Message, failure); }
        }

        // A new random name per call keeps repeated or concurrent saves to one destination from
        // writing the same scratch file.
        string scratch = TemporaryPathBeside(destination);
        try
        {
            // The whole array lands in the scratch file before any swap, so a failure here leaves
            // the destination untouched.
            try { File.WriteAllBytes(scratch, contents); }
            catch (Exception failure) { throw new StratumFileWriteException(destination, failure.Message, failure); }

            // Replace throws StratumFileWriteException on failure, which the catch below lets
            // through after discarding the scratch file.
            Replace(destination, scratch);
        }
        catch
        {
            // Without this, every failed save left one scratch file behind.
            DiscardScratch(scratch);
            // The original exception propagates unchanged; discarding the scratch file is best
            // effort and cannot replace it with another.
            throw;
        }

        // The next launch must find no file to complain about, and the path is no longer ours to protect.
        ClearQuarantine(destination);
    }

    /// <summary>The JSON form of <see cref="Write"/> used by every stored document. A value that cannot be
    /// encoded fails the save with <see cref="StratumFileWriteException"/>.</summary>
    public static void WriteJson<T>(string destination, T value, JsonSerializerOptions? options = null)
    {
        byte[] bytes;
        // Encoding before Write means a value the serializer rejects never creates a scratch file
        // or touches the destination.
        try { bytes = JsonSerializer.SerializeToUtf8Bytes(value, options); }
        catch (Exception failure)
        {
            throw new StratumFileWriteException(destination, "the value could not be encoded: " + failure.Message, failure);
        }

        Write(destination, bytes);
    }

    /// <summary>Reads a stored JSON document. The result is Present with the value on a success, Absent when
    /// the file is not there, or Failed when it cannot be read or decoded, or when an earlier copy was quarantined.
    /// A read failure marks the path unread for the session, so a later save refuses to overwrite it.</summary>
    public static StoredFile<T> ReadJson<T>(string path, JsonSerializerOptions? options = null) where T : class
    {
        // Windows Search indexing, antivirus scanning, and cloud-sync clients all hold
        // file handles while they work on a directory, and the read reports that as an
        // IOException. Transient I/O is retried with the back-off the save path already
        // uses ([ 25, 75 ] ms) before the unreadable handling below runs; a missing file
        // is not retried.
        byte[]? raw;
        try
        {
            // The existence check inside the lambda turns a missing file into null instead of an
            // exception, so an absent file costs one attempt; with no canRetry a sharing violation
            // gets three tries before it counts as unreadable.
            raw = RetryingTransientIo(
                operation: () => File.Exists(path) ? File.ReadAllBytes(path) : (byte[]?)null);
        }
        catch (Exception failure)
        {
            // Recorded under the same normalized key a save consults, so a later save
            // refuses to overwrite the file.
            MarkUnread(path);
            // The fourth argument is true only here, the one outcome that has just marked the path
            // unread and so blocks later saves.
            return new StoredFile<T>(StoredFileState.Failed, null, failure.Message, true);
        }

        // Any successful read, including finding no file, lifts an earlier refusal for this path.
        MarkReadable(path);

        // Null here means the file did not exist at read time, not that it held no data.
        if (raw is null)
        {
            // An earlier session may already have moved the real file out of the way;
            // a genuine first run simply has no quarantine sibling.
            return QuarantineExists(path)
                ? new StoredFile<T>(StoredFileState.Failed, null, "an earlier copy was quarantined as unreadable", false)
                : new StoredFile<T>(StoredFileState.Absent, null, null, false);
        }

        // An empty file is reported as a failure but, unlike an I/O failure, leaves the path
        // readable, so a later save may overwrite it.
        if (raw.Length == 0)
            return new StoredFile<T>(StoredFileState.Failed, null, "the file is empty", false);

        try
        {
            // Skip a UTF-8 byte order mark, which the span reader does not accept.
            ReadOnlySpan<byte> content = raw;
            // A file shorter than three bytes skips the check and goes to the deserializer
            // unchanged.
            if (content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF)
                content = content.Slice(3);

            var value = JsonSerializer.Deserialize<T>(content, options);
            // A document holding the literal null deserializes without error to null for a
            // reference type, so it is turned into a failure here.
            return value is null
                ? new StoredFile<T>(StoredFileState.Failed, null, "the file contains JSON null", false)
                : new StoredFile<T>(StoredFileState.Present, value, null, false);
        }
        catch (Exception failure)
        {
            // Malformed JSON fails the read without marking the path unread, so Write will still
            // replace it unless the caller quarantines it first.
            return new StoredFile<T>(StoredFileState.Failed, null, failure.Message, false);
        }
    }

    // Runs the operation, retrying transient IOExceptions after each back-off pause; the last
    // exception is rethrown when every attempt fails or canRetry reports the target gone.
    private static T? RetryingTransientIo<T>(Func<T?> operation, Func<bool>? canRetry = null)
    {
        // Attempts are the pauses plus one: with [25, 75], attempt 0 fails and sleeps 25 ms,
        // attempt 1 fails and sleeps 75 ms, and a failure at attempt 2 meets attempt >= 2 and
        // rethrows, giving three tries and 100 ms of pauses.
        var schedule = SwapBackoffMilliseconds; // [25, 75] ms
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                // Non-transient exceptions, and any exception that is not an IOException, skip the
                // filter below and leave on the first attempt.
                return operation();
            }
            catch (IOException failure) when (IsTransient(failure))
            {
                if (attempt >= schedule.Length)
                    throw;
                // canRetry is consulted after the pause, so a target that vanished during the wait
                // ends the loop with the last exception.
                System.Threading.Thread.Sleep(schedule[attempt]);
                // Retry only while the operation's target is still present.
                if (canRetry?.Invoke() == false)
                    throw;
            }
        }
    }
}
