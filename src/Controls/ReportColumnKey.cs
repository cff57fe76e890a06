/*
 * Keys each report column by its section and column names, and turns whole-report hidden sets and
 * order lists into one section's view or strips one section out of them. VisibleColumnIndices
 * merges a section's saved order and hidden names into a list of column indices. Projecting uses
 * that list to copy a table with only those columns in every per-column list, and ForExport
 * materializes the table before projecting it. SettingOrder and Moving build new whole-report
 * order lists after a column-picker confirm or a drag. The empty section owns exactly the keys
 * that do not contain the separator.
 */
using System;
using System.Collections.Generic;

namespace StratumWin.Controls;

public static partial class ReportColumnKey {
    public const string Separator = "\u241F";

    /// <summary>
    /// An empty section gives the bare column name, so top-level keys carry no separator; section
    /// "A" with column "n" gives "A", the separator, then "n".
    /// </summary>
    public static string Qualified(string section, string column) =>
        section.Length == 0 ? column : section + Separator + column;

    /// <summary>
    /// A section's hidden columns (bare names).
    /// </summary>
    public static HashSet<string> HiddenColumns(string section, IReadOnlySet<string> hidden) {
        var result = new HashSet<string>();
        if (hidden.Count == 0) {
            return result;
        }

        // In the empty section, any key holding the separator belongs to some named section, so
        // only unqualified keys are returned.
        if (section.Length == 0) {
            foreach (var key in hidden) {
                if (!key.Contains(Separator)) {
                    result.Add(key);
                }
            }
            return result;
        }

        // The prefix includes the separator, so section "A" does not claim keys of section "AB";
        // the match is ordinal and case-sensitive.
        var prefix = section + Separator;
        foreach (var key in hidden) {
            if (key.StartsWith(prefix, StringComparison.Ordinal)) {
                result.Add(key.Substring(prefix.Length));
            }
        }
        return result;
    }

    /// <summary>
    /// The whole report's hidden set with this section's keys removed.
    /// </summary>
    public static HashSet<string> ClearingSection(string section, IReadOnlySet<string> hidden) {
        var result = new HashSet<string>();
        if (hidden.Count == 0) {
            return result;
        }

        // Clearing the empty section keeps only qualified keys, which drops every bare one.
        if (section.Length == 0) {
            foreach (var key in hidden) {
                if (key.Contains(Separator)) {
                    result.Add(key);
                }
            }
            return result;
        }

        var prefix = section + Separator;
        foreach (var key in hidden) {
            if (!key.StartsWith(prefix, StringComparison.Ordinal)) {
                result.Add(key);
            }
        }
        return result;
    }

    /// <summary>
    /// Filters the same way as HiddenColumns but keeps list order and any repeats, returning bare
    /// names.
    /// </summary>
    public static List<string> OrderedColumns(string section, IReadOnlyList<string> order) {
        var result = new List<string>();
        if (order.Count == 0) {
            return result;
        }

        if (section.Length == 0) {
            foreach (var key in order) {
                if (!key.Contains(Separator)) {
                    result.Add(key);
                }
            }
            return result;
        }

        var prefix = section + Separator;
        foreach (var key in order) {
            if (key.StartsWith(prefix, StringComparison.Ordinal)) {
                result.Add(key.Substring(prefix.Length));
            }
        }
        return result;
    }

    public static List<int> VisibleColumnIndices(
            Native.ReportTable rt,
            string section,
            IReadOnlySet<string> hidden,
            IReadOnlyList<string> order) {
        var natural = new List<int>();
        for (var i = 0; i < rt.Columns.Count; i++) natural.Add(i);

        // Columns named in the section's order come first, in that order, and the rest follow in
        // natural order; with keys [a,b,c] and ordered [c,x,a], arranged is [2,0,1], and x is
        // skipped because it matches no column.
        var ordered = OrderedColumns(section, order);
        List<int> arranged;
        if (ordered.Count == 0) {
            arranged = natural;
        }
        else {
            var remaining = new List<int>(natural);
            arranged = new List<int>(rt.Columns.Count);
            foreach (var key in ordered) {
                // The search runs over the not-yet-placed indices, so each column is placed once
                // and a repeated order key matches the next column with that key, if any.
                var at = remaining.FindIndex(i => rt.Columns[i].Key == key);
                if (at >= 0) {
                    arranged.Add(remaining[at]);
                    remaining.RemoveAt(at);
                }
            }
            arranged.AddRange(remaining);
        }

        // Hiding filters the arranged list and keeps its order.
        var hide = HiddenColumns(section, hidden);
        if (hide.Count == 0) return arranged;
        var kept = new List<int>(arranged.Count);
        foreach (var i in arranged) {
            if (!hide.Contains(rt.Columns[i].Key)) kept.Add(i);
        }
        // A sheet never loses every column.
        return kept.Count == 0 ? arranged : kept;
    }

    /// <summary>
    /// The single shaping entry for every review-table export — see
    /// <see cref="Projecting"/>.
    /// </summary>
    public static Native.ReportTable ForExport(
            Native.ReportTable rt,
            IReadOnlySet<string> hidden,
            IReadOnlyList<string> order) =>
        Projecting(rt.Materialize(), hidden, order);

    /// <summary>
    /// The new whole-report order list after a column-picker confirm: this
    /// section's entries replaced by <paramref name="bareKeys"/>, qualified.
    /// </summary>
    public static List<string> SettingOrder(
            IReadOnlyList<string> bareKeys,
            string section,
            IReadOnlyList<string> order) {
        // The section's old entries are removed and the new qualified ones are appended, so this
        // section's entries move to the end of the list.
        var result = ClearingSection(section, order);
        foreach (var key in bareKeys) {
            result.Add(Qualified(section, key));
        }
        return result;
    }

    /// <summary>
    /// The whole report's order list with this section's qualified entries
    /// removed.
    /// </summary>
    public static List<string> ClearingSection(string section, IReadOnlyList<string> order) {
        var result = new List<string>();
        if (order.Count == 0) {
            return result;
        }

        if (section.Length == 0) {
            foreach (var key in order) {
                if (key.Contains(Separator)) {
                    result.Add(key);
                }
            }
            return result;
        }

        var prefix = section + Separator;
        foreach (var key in order) {
            if (!key.StartsWith(prefix, StringComparison.Ordinal)) {
                result.Add(key);
            }
        }
        return result;
    }

    /// <summary>
    /// A copy of <paramref name="rt"/> with only the columns its section shows, in the
    /// section's order: every per-column list (columns, cells, raw values, tints, header
    /// rows and the geometry's data columns) keeps the same columns in the same order.
    /// </summary>
    public static Native.ReportTable Projecting(
            Native.ReportTable rt,
            IReadOnlySet<string> hidden,
            IReadOnlyList<string> order) {
        // The kept indices come from the table's own SectionKey, so hidden and order entries for
        // other sections have no effect here. Column, cell, raw-value, header-row and tint lists
        // are rebuilt by those indices, and a short row gets a blank where an index runs past its
        // end. Per-row lists and the other fields are passed through unchanged. The geometry's
        // data columns are projected only when their count equals the column count; otherwise they
        // are kept as given.
        var keep = VisibleColumnIndices(rt, rt.SectionKey, hidden, order);
        var facts = rt.GeometryFacts;
        return new Native.ReportTable {
            Columns = ApplyColumnKeep(rt.Columns, new Native.ReportColumn(), keep),
            RowLabelTitles = rt.RowLabelTitles,
            RowLabelSortKeys = rt.RowLabelSortKeys,
            RowLabels = rt.RowLabels,
            CellTexts = rt.CellTexts.ConvertAll(row => ApplyColumnKeep(row, "", keep)),
            RawValues = rt.RawValues.ConvertAll(row => ApplyColumnKeep(row, null, keep)),
            RowStyles = rt.RowStyles,
            MarkedRows = rt.MarkedRows,
            ColumnHeaderRows = rt.ColumnHeaderRows.ConvertAll(row => ApplyColumnKeep(row, "", keep)),
            ColumnHeaderRowTitles = rt.ColumnHeaderRowTitles,
            Tints = rt.Tints.ConvertAll(row => ApplyColumnKeep(row, null, keep)),
            Footnotes = rt.Footnotes,
            EngineFootnotes = rt.EngineFootnotes,
            EngineOrder = rt.EngineOrder,
            BodyQuantity = rt.BodyQuantity,
            ApaStyled = rt.ApaStyled,
            RowCount = rt.RowCount,
            GeometryFacts = new Native.ReportGeometryFacts {
                LabelColumns = facts.LabelColumns,
                DataColumns = facts.DataColumns.Count == rt.Columns.Count
                    ? ApplyColumnKeep(facts.DataColumns, new Native.ReportGeometryDataColumn(), keep)
                    : facts.DataColumns,
                HeaderBandCount = facts.HeaderBandCount,
                RowCount = facts.RowCount,
            },
            BoldRowLabels = rt.BoldRowLabels,
            SectionBreakAfterRows = rt.SectionBreakAfterRows,
            SectionKey = rt.SectionKey,
            SectionLabel = rt.SectionLabel,
        };
    }

    /// <summary>
    /// The column order after moving <paramref name="key"/> to insertion point
    /// <paramref name="insertion"/> among the <paramref name="visible"/> columns: before the
    /// visible column at that index, or after the last one past the end. Hidden columns keep
    /// their places; a drop that moves nothing gives the order unchanged.
    /// </summary>
    public static List<string> Moving(
            IReadOnlyList<string> all,
            IReadOnlyList<string> visible,
            string key,
            int insertion) {
        // The key is taken out first. The original order comes back unchanged for a negative
        // insertion point, an empty visible list or a key not in the order.
        var result = new List<string>(all);
        if (insertion < 0 || visible.Count == 0 || !result.Remove(key)) {
            return new List<string>(all);
        }
        // Past the end, the anchor is the last visible column and the key goes after it. For all
        // [a,b,h,c], visible [a,b,c], key a: insertion 3 gives [b,h,c,a], and insertion 2 gives
        // [b,h,a,c] with hidden h unmoved.
        var anchor = insertion < visible.Count ? visible[insertion] : visible[visible.Count - 1];
        // Dropping a key just before itself, or after itself when it is last visible, moves
        // nothing.
        if (anchor == key) {
            return new List<string>(all);
        }
        var to = result.IndexOf(anchor);
        // An anchor that is visible but missing from the order list leaves the order unchanged.
        if (to < 0) {
            return new List<string>(all);
        }
        result.Insert(insertion < visible.Count ? to : to + 1, key);
        return result;
    }

    /// <summary>
    /// The result always has one entry per kept index, in keep order. An index outside the row
    /// gives the blank value, so rows of any length project to equal widths.
    /// </summary>
    private static List<T> ApplyColumnKeep<T>(List<T> row, T blank, List<int> keep) {
        var projected = new List<T>(keep.Count);
        foreach (var source in keep) {
            projected.Add(source >= 0 && source < row.Count ? row[source] : blank);
        }
        return projected;
    }
}
