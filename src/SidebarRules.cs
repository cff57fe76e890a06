using System;
using System.Collections.Generic;

namespace StratumWin;

/// <summary>The window sidebar's pure rules: where a dropped card lands, and the card rows in the
/// engine's order.</summary>
internal static class SidebarRules
{
    /// <summary>A drop over a row goes after it when the pointer is past the row's middle; the
    /// insertion line sits on the row's bottom edge then, else on its top edge.</summary>
    public static (bool After, double LineY) DropAt(double rowTop, double rowHeight, double pointerY)
    {
        bool after = pointerY > rowTop + rowHeight / 2;
        return (after, after ? rowTop + rowHeight : rowTop);
    }

    /// <summary>
    /// The rows for the engine's ids, in the engine's order: a row already held is kept (the same
    /// object), a missing one is made by <paramref name="make"/> (skipped when it makes none), and
    /// rows whose id the engine no longer lists are left out.
    /// </summary>
    public static List<T> InEngineOrder<T>(IReadOnlyList<T> rows, Func<T, string> idOf,
        IReadOnlyList<string> engineIds, Func<string, T?> make) where T : class
    {
        var held = new Dictionary<string, T>();
        foreach (var row in rows) held.TryAdd(idOf(row), row);
        var order = new List<T>(engineIds.Count);
        foreach (string id in engineIds)
        {
            if (held.TryGetValue(id, out var row) || (row = make(id)) is not null)
                order.Add(row);
        }
        return order;
    }

    /// <summary>The ids some row names as its parent.</summary>
    public static HashSet<string> Parents(IEnumerable<string?> parentIds)
    {
        var parents = new HashSet<string>();
        foreach (var id in parentIds)
            if (!string.IsNullOrEmpty(id)) parents.Add(id);
        return parents;
    }
}
