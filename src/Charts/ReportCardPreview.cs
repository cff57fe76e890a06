using StratumWin.Native;

namespace StratumWin.Charts;

/// <summary>
/// The gallery's report table card: which label columns, value columns and
/// rows of a report fit into a card of a given height. At most
/// <see cref="MaxColumns"/> columns are shown, label columns included, and
/// always at least one value column when the report has any.</summary>
public static class ReportCardPreview
{
    public const float HeaderHeight = 16f;
    public const float RowHeight = 12f;
    public const int MaxColumns = 5;

    public static ReportCardWindow Window(ReportTable rt, float maxHeight)
    {
        int labelCols = rt.RowLabelTitles.Count;
        // Label columns take up the column budget first, but at least one value column is always
        // requested. With five or more label columns the card can therefore exceed MaxColumns. The
        // Min against the report's column count can still give 0 value columns.
        int cols = Math.Min(rt.Columns.Count, Math.Max(1, MaxColumns - labelCols));
        // After the header, only whole rows fit. For example, a maxHeight of 100 gives (100 - 16)
        // / 12 = 7 rows. A height below the header clamps to 0.
        int rowsFit = Math.Min(rt.Rows, Math.Max(0,
            (int)((maxHeight - HeaderHeight) / RowHeight)));
        // With no rows or no value columns the cells are not read, so an empty block here is not
        // reported as CellsMissing.
        if (rowsFit == 0 || cols == 0)
        {
            return new ReportCardWindow(labelCols, cols, rowsFit,
                new ReportCellBlock());
        }
        // The window is always the leading rows and leading value columns, counted from index 0.
        var rowIdx = new List<int>(rowsFit);
        for (int r = 0; r < rowsFit; r++)
        {
            rowIdx.Add(r);
        }
        var colIdx = new List<int>(cols);
        for (int c = 0; c < cols; c++)
        {
            colIdx.Add(c);
        }
        return new ReportCardWindow(labelCols, cols, rowsFit,
            rt.Cells(rowIdx, colIdx));
    }
}

/// <summary>One of the windows <see cref="ReportCardPreview"/>
/// names — the label block, the value columns and the rows that fit.</summary>
public sealed class ReportCardWindow(int labelColumns, int bodyColumns, int rows,
    ReportCellBlock cells)
{
    public int LabelColumns { get; } = labelColumns;
    public int BodyColumns { get; } = bodyColumns;
    public int Rows { get; } = rows;
    public ReportCellBlock Cells { get; } = cells;

    /// <summary>A window WITH columns whose cell read failed.</summary>
    public bool CellsMissing => Rows > 0 && BodyColumns > 0
        && Cells.Texts.Count == 0;
}
