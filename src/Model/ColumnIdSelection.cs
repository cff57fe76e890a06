using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Native;
using StratumWin.Model;

namespace StratumWin.Model;

// The Datasheet's selection across a model swap: selections cross by column id rather than by position, so
// one that names a departed column selects nothing.
public static class ColumnIdSelection
{
    /// <summary>The id at a position, or null past the list's end.</summary>
    public static string? IdAt(int index, IReadOnlyList<string> columnIds) =>
        index >= 0 && index < columnIds.Count ? columnIds[index] : null;

    /// <summary>
    /// Matching is ordinal, and the first occurrence wins when ids repeat.
    /// </summary>
    public static int IndexOf(string? id, IReadOnlyList<string> columnIds)
    {
        if (id == null) return -1;
        for (int i = 0; i < columnIds.Count; i++)
            if (string.Equals(columnIds[i], id, StringComparison.Ordinal)) return i;
        return -1;
    }

    /// <summary>Selected indices, as ids — positions without ids simply leave no mark.</summary>
    public static HashSet<string> Ids(IEnumerable<int> indices, IReadOnlyList<string> columnIds)
    {
        var ids = new HashSet<string>(StringComparer.Ordinal);
        // Out-of-range indices are skipped, and repeated ids collapse into one entry.
        foreach (var i in indices) if (IdAt(i, columnIds) is { } id) ids.Add(id);
        return ids;
    }

    /// The positions of the ids requested — ids not present are dropped; an empty request names nothing.
    public static HashSet<int> Indices(IReadOnlySet<string> ids, IReadOnlyList<string> columnIds)
    {
        var indices = new HashSet<int>();
        // Returns early when no ids are asked for, so the column scan is skipped.
        if (ids.Count == 0) return indices;
        for (int i = 0; i < columnIds.Count; i++)
            if (ids.Contains(columnIds[i])) indices.Add(i);
        return indices;
    }
}
