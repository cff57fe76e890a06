using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace StratumWin.Native;

/// <summary>
/// The engine-built cell table every report writer reads, so a layout decision lives here once
/// rather than once per writer.
/// </summary>
public sealed class ReportTable
{
    public List<ReportColumn> Columns { get; set; } = new();
    /// <summary>
    /// The titles of the row-label columns, one per column.
    /// </summary>
    public List<string> RowLabelTitles { get; set; } = new();
    /// <summary>
    /// The per-column sort keys, parallel to <see cref="RowLabelTitles"/>.
    /// </summary>
    public List<string> RowLabelSortKeys { get; set; } = new();
    /// <summary>
    /// The row-label column values, one row per table row.
    /// </summary>
    public List<List<string>> RowLabels { get; set; } = new();
    public List<List<string>> CellTexts { get; set; } = new();
    /// <summary>
    /// Parallel to <see cref="CellTexts"/>: the numeric value of each cell, <c>null</c> where
    /// it is not one.
    /// </summary>
    public List<List<double?>> RawValues { get; set; } = new();
    /// <summary>
    /// Parallel to <see cref="CellTexts"/>, one per row.
    /// </summary>
    /// <remarks>
    /// A style is <c>0</c> (ordinary), <c>1</c> (p-value) or <c>2</c> (screen), for the whole row
    /// rather than per cell. A missing entry, or <c>0</c>, means ordinary.
    /// </remarks>
    public List<int> RowStyles { get; set; } = new();
    /// <summary>
    /// Rows the engine marked once for the whole table row.
    /// </summary>
    public List<int> MarkedRows { get; set; } = new();
    /// <summary>
    /// The spanning column-header rows (empty for a single-row header).
    /// </summary>
    public List<List<string>> ColumnHeaderRows { get; set; } = new();
    public List<string> ColumnHeaderRowTitles { get; set; } = new();
    /// <summary>
    /// Parallel to <see cref="CellTexts"/>, <c>null</c> where a cell is untinted.
    /// </summary>
    public List<List<CellTint>> Tints { get; set; } = new();
    /// <summary>
    /// The engine's literal table notes, in the order the engine emitted them.
    /// </summary>
    public List<string> Footnotes { get; set; } = new();

    /// <summary>
    /// The engine's footnote records.
    /// </summary>
    public List<string> EngineFootnotes { get; set; } = new();

    /// <summary>
    /// The engine's own display order; null when unknown.
    /// </summary>
    public int? EngineOrder { get; set; }
    /// <summary>
    /// The family-level result magnitude, null when unknown.
    /// </summary>
    public string? BodyQuantity { get; set; }

    [JsonIgnore]
    public bool ApaStyled { get; set; }

    /// <summary>
    /// The number of data rows when the table is dimension-backed. 0 when CellTexts is populated.
    /// </summary>
    public int RowCount { get; set; }

    /// <summary>
    /// The dimension-backed statistic source; null for an in-memory table.
    /// </summary>
    public IReportCellSource? CellSource { get; set; }

    /// <summary>
    /// The row count whether the table is in-memory or dimension-backed.
    /// </summary>
    [JsonIgnore]
    public int Rows => CellSource != null ? RowCount : CellTexts.Count;

    /// <summary>
    /// One block of this table's cells, from the source when there is one, else from the in-memory cells.
    /// </summary>
    public ReportCellBlock Cells(IReadOnlyList<int> rows, IReadOnlyList<int> cols)
        => CellSource?.Fetch(rows, cols) ?? ReportCellBlock.From(this, rows, cols);

    /// <summary>
    /// Materialize a dimension-backed table into CellTexts/RawValues/Tints and drop the source.
    /// </summary>
    public ReportTable Materialize()
    {
        // An in-memory table is already materialized, so it is returned as is and its cells stay
        // untouched.
        if (CellSource == null) return this;
        // Fetches every row and every column in one block, so the source is asked once; Rows still
        // reads RowCount here because CellSource is cleared only afterwards.
        var all = Cells(Enumerable.Range(0, Rows).ToList(), Enumerable.Range(0, Columns.Count).ToList());
        CellTexts    = all.Texts;
        RawValues    = all.Raws;
        Tints        = all.Tints;
        // Clearing the source last switches Rows over to CellTexts.Count, which now holds the same
        // number of rows the source returned.
        CellSource   = null;
        return this;
    }

    /// <summary>
    /// Facts the engine table model derives for the table's geometry.
    /// </summary>
    public ReportGeometryFacts GeometryFacts { get; set; } = new();

    public bool BoldRowLabels { get; set; } = true;

    /// <summary>
    /// This is a linear search, and a duplicate entry in MarkedRows marks nothing more.
    /// </summary>
    public bool IsMarkedRow(int row) => MarkedRows.Contains(row);

    /// <summary>
    /// The screen style also draws the p-value bar, so style 2 passes both this check and
    /// IsScreenStyle.
    /// </summary>
    public static bool DrawsPValueBar(int style) =>
        style == 1 || style == 2;

    public static bool IsScreenStyle(int style) => style == 2;

    /// <summary>
    /// A cell's effective style: the column's wins when it has one, the row's otherwise and only for a
    /// cell with content.
    /// </summary>
    public int EffectiveCellStyle(int row, int columnStyle, bool hasContent)
    {
        // Any nonzero column style overrides the row style, even for an empty cell.
        if (columnStyle != 0) return columnStyle;
        // A row style applies only to a cell with content; a row past the end of RowStyles, or
        // styled 0, counts as ordinary. For example, columnStyle 0, row 3 styled 1 and an empty
        // cell gives 0.
        if (!hasContent || row >= RowStyles.Count || RowStyles[row] == 0) return 0;
        return RowStyles[row];
    }

    public List<int> SectionBreakAfterRows { get; set; } = new();

    public string SectionKey { get; set; } = "";
    public string SectionLabel { get; set; } = "";

    /// <summary>
    /// Whether a row opens a new row-label block — its first row label being a nonempty string.
    /// </summary>
    public bool RowStartsBlock(int r) => RowLabelTitles.Count == 0
        || (r < RowLabels.Count && RowLabels[r].Count > 0 ? RowLabels[r][0] : "").Length > 0;

    /// <summary>
    /// Whether any row continues a block rather than opening one.
    /// </summary>
    public bool HasRowGroups
    {
        get
        {
            // With no row-label columns every row opens a block, and a single row cannot continue
            // one, so neither case has groups.
            if (RowLabelTitles.Count == 0 || CellTexts.Count <= 1) return false;
            // Scans CellTexts rather than Rows, so a dimension-backed table reports no groups
            // until it is materialized.
            for (int r = 0; r < CellTexts.Count; r++)
                if (!RowStartsBlock(r)) return true;
            return false;
        }
    }
}

/// <summary>
/// The engine's cell text split into lines.
/// </summary>
public static class ReportCellText
{
    /// <summary>
    /// \r\n is folded first so that a Windows line break gives one split rather than two; empty or
    /// null text gives one empty line.
    /// </summary>
    public static string[] Lines(string? s)
        => (s ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');

    /// <summary>One line, with newlines flattened to spaces.</summary>
    public static string OneLine(string? s) => (s ?? "").Replace('\n', ' ').Replace('\r', ' ');

    /// <summary>A wrapping cell's lines, or the flattened one-line text for every other cell.</summary>
    public static string[] CellLines(bool wraps, string? text)
        => wraps ? Lines(text) : new[] { OneLine(text) };
}

/// <summary>
/// Text and height facts for the table's label and data columns.
/// </summary>
public sealed class ReportGeometryFacts
{
    public List<ReportGeometryLabelColumn> LabelColumns { get; set; } = new();
    public List<ReportGeometryDataColumn> DataColumns { get; set; } = new();
    public int HeaderBandCount { get; set; }
    public int RowCount { get; set; }

    /// <summary>
    /// Each of these calls measures all the texts again and keeps one part, so a caller needing
    /// several parts pays for each call.
    /// </summary>
    public IReadOnlyList<string> ProportionalTexts(int rowLabelLines)
        => ReportTableGeometry.MeasuredTexts(this, rowLabelLines).All;

    public IReadOnlyList<string> HeaderTexts(int rowLabelLines)
        => ReportTableGeometry.MeasuredTexts(this, rowLabelLines).Header;

    public IReadOnlyList<string> RowLabelTexts(int rowLabelLines)
        => ReportTableGeometry.MeasuredTexts(this, rowLabelLines).RowLabel;
}

public sealed class ReportGeometryLabelColumn
{
    public List<string> LabelTexts { get; set; } = new();
    public string TitleText { get; set; } = "";
    public List<string> BandTitleTexts { get; set; } = new();
    public int MonospacedChars { get; set; }
}

public sealed class ReportGeometryDataColumn
{
    public string Key { get; set; } = "";
    public List<string> HeaderTexts { get; set; } = new();
    public List<string> BandLabels { get; set; } = new();
    public List<string> BandWrapped { get; set; } = new();
    public int MonospacedChars { get; set; }
    public int LineCount { get; set; }
    public bool Wraps { get; set; }
    public bool DrawsPValueBar { get; set; }
}

/// <summary>
/// One cell's tint.
/// </summary>
public sealed class CellTint
{
    public bool Positive { get; set; }
    public double Opacity { get; set; }
}

/// <summary>
/// Preformatted text and raw values for a rectangle of cells.
/// </summary>
public sealed class ReportCellBlock
{
    public List<List<string>> Texts { get; set; } = new();
    public List<List<double?>> Raws { get; set; } = new();
    /// <summary>Parallel to Texts; null where a cell is untinted.</summary>
    public List<List<CellTint>> Tints { get; set; } = new();
    /// <summary>
    /// Out-of-range slots give an empty string rather than throwing.
    /// </summary>
    public string Text(int rowSlot, int colSlot)
        => rowSlot < Texts.Count && colSlot < Texts[rowSlot].Count ? Texts[rowSlot][colSlot] : "";

    /// <summary>The tint for one cell, or null.</summary>
    public CellTint? Tint(int rowSlot, int colSlot)
        => rowSlot < Tints.Count && colSlot < Tints[rowSlot].Count ? Tints[rowSlot][colSlot] : null;

    public static ReportCellBlock From(ReportTable rt, IReadOnlyList<int> rows, IReadOnlyList<int> cols)
    {
        var block = new ReportCellBlock();
        foreach (int r in rows)
        {
            List<string>? texts = r < rt.CellTexts.Count ? rt.CellTexts[r] : null;
            List<double?>? raws = r < rt.RawValues.Count ? rt.RawValues[r] : null;
            List<CellTint?>? tints = r < rt.Tints.Count ? rt.Tints[r] : null;
            // Rows or columns past the stored cells read as empty text, so a caller may ask for
            // any rectangle without a range check.
            block.Texts.Add(cols.Select(c => texts != null && c < texts.Count ? texts[c] : "").ToList());
            // Missing raw values come back as null, the same as a non-numeric cell.
            block.Raws.Add(cols.Select(c => raws != null && c < raws.Count ? raws[c] : (double?)null).ToList());
            // A row with no tint list adds no tint row, so Tints can end up shorter than Texts;
            // Tint() treats missing slots as null.
            if (tints != null)
                block.Tints.Add(cols.Select(c => c < tints.Count ? tints[c] : null).ToList()!);
        }
        // A block with no tinted cell keeps an empty Tints list, so writers can test Tints.Count
        // to skip tint drawing entirely.
        if (block.Tints.All(row => row.All(t => t == null))) block.Tints.Clear();
        return block;
    }
}

public sealed class ReportColumn
{
    public string Label { get; set; } = "";
    public string Key { get; set; } = "";
    public int Alignment { get; set; }
    public bool IsInteger { get; set; }
    public string? SortKey { get; set; }
    /// <summary>
    /// The column's cell style: 0 none, 1 p-value, 2 screen.
    /// </summary>
    public int Style { get; set; }
    public bool Wraps { get; set; }

    public bool SortsByMagnitude { get; set; }

    public string? EngineLabel { get; set; }
}
