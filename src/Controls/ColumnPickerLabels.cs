using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>How a multi-select column picker words what it holds, shared so every picker on every dialog
/// says it the same way.</summary>
public static class ColumnPickerLabels
{
    /// <summary>Summary text for a picker trigger. `none`, `multiple` and the counted form are the
    /// caller's words; `show` maps a column to its display name. `counted` reads the count, so a
    /// language needing number agreement works. Which form is used is the engine's choice.</summary>
    public static string Summary(IReadOnlyCollection<string> selection, string none, Func<string, string> show, bool showsCount, Func<int, string> counted, string multiple)
        => ColumnSearchNative.PickerSummaryKind(selection.Count, showsCount) switch
        {
            0 => none,
            1 => show(selection.First()),
            2 => counted(selection.Count),
            _ => multiple,
        };

    /// <summary>Tooltip text for a picker entry, as worded by the engine.</summary>
    public static string Tooltip(string label, string? name) => ColumnSearchNative.PickerTooltip(label, name);

    /// <summary>The names stay in first-seen order, so an engine answer joins back to them by position.</summary>
    public static Dictionary<string, string> Display(IEnumerable<string> names, Func<string, string>? label)
    {
        // A list input is used as is; any other sequence is enumerated once.
        var all = names as IReadOnlyList<string> ?? names.ToList();
        // Without a label function, or when it returns null, a column shows its raw name.
        var shown = all.Select(n => label?.Invoke(n) ?? n).ToList();
        var far = ColumnSearchNative.PickerDisplay(all, shown);
        var map = new Dictionary<string, string>(all.Count, StringComparer.Ordinal);
        // The engine answer is read by position, so it must hold one entry per name in the same
        // order; a repeated name keeps its last entry.
        for (var i = 0; i < all.Count; i++) map[all[i]] = far[i];
        return map;
    }

    /// <summary>Name to its display string under a label template, falling back to the raw name. The
    /// shape every multi-select picker needs: a factory hands the result straight to the control as its
    /// text function.</summary>
    public static Func<string, string> Resolver(IEnumerable<string> names, Func<string, string>? label)
    {
        var map = Display(names, label);
        // A name outside the original set still resolves through the label, then the raw name, so
        // the control never gets null.
        return n => map.TryGetValue(n, out var hit) ? hit : label?.Invoke(n) ?? n;
    }
}
