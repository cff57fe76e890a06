using System.Collections.Generic;

namespace StratumWin.Controls;

/// <summary>
/// Every glyph-box, row, column, and header metric resolved from one font size —
/// the single layout both the on-screen grid and the export consume.
/// </summary>
public sealed class ReportTableLayout {
    /// <summary>
    /// The font size every other metric here was resolved from.
    /// </summary>
    public float FontUnits;
    public float RowHeight;

    /// <summary>
    /// The height of one header band row.
    /// </summary>
    public float HeaderRowHeight;
    /// <summary>
    /// The full header block, covering all bands and the header line rows.
    /// </summary>
    public float HeaderHeight;
    public float TotalWidth;
    /// <summary>
    /// Label columns always precede data columns in ColWidths, so data column i sits at
    /// ColWidths[LabelCols + i].
    /// </summary>
    public int LabelCols;
    public int DataCols;
    public int HeaderBands;

    /// <summary>
    /// Lines a body row needs.
    /// </summary>
    public int BodyLines = 1;

    /// <summary>
    /// Lines the tallest header needs.
    /// </summary>
    public int HeaderLines = 1;
    /// <summary>
    /// Lines a row label needs.
    /// </summary>
    public int RowLabelLines = 1;

    /// <summary>
    /// The resolved column widths, label columns first.
    /// </summary>
    public float[] ColWidths = [];

    /// <summary>
    /// Stacked header lines per data column.
    /// </summary>
    public string[][] HeaderTexts = [];

    /// <summary>
    /// Title of each label column.
    /// </summary>
    public string[] LabelTitles = [];

    /// <summary>
    /// The band titles of the first label column.
    /// </summary>
    public string[] BandTitles = [];

    /// <summary>
    /// The spans of each header band.
    /// </summary>
    public List<List<Native.ReportTableGeometry.BandSpan>> BandSpans = [];
}
