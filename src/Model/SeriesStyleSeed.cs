using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StratumWin.Model;

/// <summary>
/// Reconciles the seeded preference file (#121) with the `seriesStyles` entries a flush wrote a beat earlier.
/// </summary>
public static class SeriesStyleSeed
{
    /// <summary>
    /// One pending `seriesStyles` entry: the key it belongs under, the entry itself, and the JSON the flush WROTE for it.
    /// The edit test lives on the pending record because the record is the thing that holds the entry and its written form together.
    /// </summary>
    public sealed record Pending(string Key, JsonObject Entry, string SeedJson);

    /// <summary>
    /// Attach each edited entry under its key when no entry is there yet, and drop it from the pending list. An entry that still
    /// renders exactly as the flush wrote it was never edited and stays pending; an edited one never overwrites an existing entry.
    /// </summary>
    public static void AttachEdited(JsonObject seriesStyles, List<Pending> pending)
    {
        // RemoveAll both tests and removes in one pass, so an entry drops from the list exactly
        // when the predicate returns true, whether or not it was attached.
        pending.RemoveAll(p =>
        {
            // Compares serialized forms, so an entry whose properties were rewritten to the same
            // values still counts as unedited.
            if (p.Entry.ToJsonString() == p.SeedJson)
                return false;            // not edited
            // A key already present keeps its entry; the edited one is dropped from pending
            // without being written.
            if (seriesStyles[p.Key] is null)
                seriesStyles[p.Key] = p.Entry;
            return true;
        });
    }
}
