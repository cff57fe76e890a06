using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>Shared query syntax for searching a column list. A plain substring matches the name, its
/// display name and its plain-language label. A bracketed token limits the rest to one kind of column,
/// and the two combine.</summary>
public static partial class ColumnFilterQuery
{
    /// <summary>The letters live in <see cref="ColumnSearchNative"/>. Keeping these names here means
    /// no call site has to know where they come from.</summary>
    public static char? LetterFor(string typeKey) => Letter(ColumnSearchNative.Letters().Types, typeKey);
    public static char? LetterForLevel(string levelKey) => Letter(ColumnSearchNative.Letters().Levels, levelKey);
    public static char? LetterForMarker(string markerKey) => Letter(ColumnSearchNative.Letters().Markers, markerKey);

    /// <summary>The first letter a letter table gives <paramref name="key"/>, or null when it gives
    /// none.</summary>
    internal static char? Letter(Dictionary<string, string> table, string key)
        => table.TryGetValue(key, out var letter) && !string.IsNullOrEmpty(letter)
            ? letter[0] : null;

    /// <summary>Every matching decision is delegated to the native search engine. This only supplies
    /// each column's matchable text: its stored name, its resolved name, its plain label, its level
    /// string and its marker keys.
    ///
    /// The resolved name, label, level and markers are computed only when the active query uses them,
    /// so an ordinary query never pays to compute them. <paramref name="matchNames"/> is passed on to
    /// the engine unchanged.
    /// </summary>
    public static List<string> Filter(IEnumerable<string> names, string query,
        Func<string, string> resolve, Func<string, string>? label = null,
        Func<string, string>? level = null, Func<string, IEnumerable<string>>? markers = null,
        bool matchNames = true)
    {
        // A list input is used as is; any other sequence is enumerated once here, so a lazy source
        // is not re-run per row.
        var all = names as IReadOnlyList<string> ?? names.ToList();
        query ??= "";
        // An empty column list returns an empty result without parsing the query or calling the
        // engine.
        if (all.Count == 0) return new List<string>();
        var parsed = ColumnSearchNative.Parse(query);

        // An empty query never reads labels, so a blank search costs no label calls.
        var wantLabel = label is not null && query.Length > 0;
        // The resolved name is computed only when the query carries a kind token, since only that
        // token needs it.
        var wantCategory = parsed.Types is not null;
        var wantLevel = level is not null && parsed.Levels is not null;
        var wantMarkers = markers is not null && parsed.Markers is not null;

        var rows = new List<ColumnSearchNative.Row>(all.Count);
        foreach (var n in all)
            rows.Add(new ColumnSearchNative.Row(n,
                wantCategory ? resolve(n) : null,
                wantLabel ? label!(n) : null,
                wantLevel ? level!(n) : null,
                wantMarkers ? markers!(n).ToList() : null));
        // The engine is told which optional sources exist even when their values were skipped, so
        // it can tell "not asked for" apart from "not available".
        return ColumnSearchNative.Filter(rows, query, label is not null, level is not null, markers is not null, matchNames);
    }

    /// <summary>The engine's predicate, exposed so places that work row by row match with the same
    /// answer.</summary>
    public static bool Contains(string? value, string text) => ColumnSearchNative.Contains(value, text);

    /// <summary>Every value tested against one query in a single engine call, rather than one call
    /// per value.</summary>
    public static bool[] Matches(IReadOnlyList<string?> values, string text) => ColumnSearchNative.Matches(values, text);
    
    /// <summary>Select All's additions, as decided by the engine. Shared so every Select All button
    /// gives the same answer.</summary>
    public static List<string> SelectAllAdditions(IEnumerable<string> visible, ISet<string> chosen, ISet<string>? excluded = null, int? cap = null)
        => ColumnSearchNative.SelectAllAdditions(visible.ToList(), chosen.ToList(), excluded?.ToList(), cap);

    /// <summary>The columns still on offer given those already selected, as decided by the engine.</summary>
    public static List<string> Offerable(IReadOnlyList<string> columns, IEnumerable<string> selected)
        => ColumnSearchNative.Offerable(columns, selected.ToList());
}
