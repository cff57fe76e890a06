using System;
using System.Collections.Generic;
using System.Linq;

namespace StratumWin.Controls;

/// <summary>
/// The export half of the report-table text sizing: the column widths, the
/// row height and the header height resolved from one font size, with the
/// cell paddings taken from the on-screen metrics
/// (<see cref="Native.EngineConstants.ReportTableSizing"/>).
/// </summary>
public static partial class ReportExportGeometry {
    /// <summary>The nominal font size as a fraction of the requested size.</summary>
    public const float MonoAdvanceRatio = 0.91633326f;

    /// <summary>
    /// Header and row-label texts are sized for at most two lines before the geometry resolves
    /// them.
    /// </summary>
    private const int HeaderLineLimit = 2;
    private const int RowLabelLineLimit = 2;

    /// <summary>The horizontal cell padding, shared with the on-screen grid's
    /// <see cref="Native.EngineConstants.ReportTableSizing"/>.</summary>
    public static float HPadding(float f) => (float)Native.EngineConstants.ReportTableSizing.CellHPadding;

    /// <summary>The nominal font size — the font size times
    /// <see cref="MonoAdvanceRatio"/>.</summary>
    public static float NominalFontSize(float f) => f * MonoAdvanceRatio;

    /// <summary>The line height: the nominal size times the one-step line
    /// spacing (1.2).</summary>
    public static float LineHeight(float f) => NominalFontSize(f) * 1.2f;

    private static float VPadding(float f) => (float)Native.EngineConstants.ReportTableSizing.CellVPadding;

    /// <summary>
    /// Zero or negative line counts are treated as one line; the box is the lines plus padding
    /// above and below.
    /// </summary>
    private static float BoxHeight(float f, int lines) => Math.Max(1, lines) * LineHeight(f) + 2 * VPadding(f);

    /// <summary>Measures the table's header and row-label texts and resolves
    /// the column widths, the row height, the header height, the total width
    /// and the line counts; falls back to <see cref="Unmeasured"/> when the
    /// geometry cannot be resolved.</summary>
    public static ReportTableLayout Resolve(
            Native.ReportTable rt,
            float f,
            Func<string, float> measureHeader,
            Func<string, float> measureLabel,
            float monoAdvance,
            float pValueBarAllowance) {
        var facts = DrawnFacts(rt);

        // Column keys in table order, handed to the geometry resolver.
        var widths = rt.Columns.Select(c => c.Key).ToList();

        var metrics = new Native.ReportTableGeometry.Metrics {
            HPadding = HPadding(f),
            VPadding = VPadding(f),
            LineHeight = LineHeight(f),
            RowDividerWidth = 0,
            PValueBarAllowance = pValueBarAllowance,
            MonospacedAdvance = monoAdvance,
            WidthSlack = 0,
            HeaderLines = HeaderLineLimit,
            RowLabelLines = RowLabelLineLimit,
            RowLabelWidths = new Dictionary<string, double>(StringComparer.Ordinal),
        };

        // Only the texts the resolver will wrap or place are measured, each once, keyed by ordinal
        // string.
        var text = Native.ReportTableGeometry.MeasuredTexts(facts, metrics.RowLabelLines);
        foreach (var header in text.Header) {
            metrics.HeaderWidths[header] = measureHeader(header);
        }
        foreach (var label in text.RowLabel) {
            metrics.RowLabelWidths[label] = measureLabel(label);
        }

        // A null result means the geometry cannot be resolved, and the fallback layout is
        // returned.
        var geom = Native.ReportTableGeometry.Resolve(facts, widths, metrics);
        if (geom is null) {
            return Unmeasured(facts, f);
        }

        var labelCols = facts.LabelColumns.Count;
        var colWidths = new float[geom.ColumnCount];
        // Label widths fill the front of the array and data widths follow from index labelCols.
        for (var i = 0; i < geom.LabelWidths.Count; i++) colWidths[i] = (float)geom.LabelWidths[i];
        for (var i = 0; i < geom.DataWidths.Count; i++) colWidths[labelCols + i] = (float)geom.DataWidths[i];

        return new ReportTableLayout {
            FontUnits = f,
            ColWidths = colWidths,
            RowHeight = (float)geom.RowHeight,
            HeaderRowHeight = (float)geom.HeaderBandHeight,
            HeaderHeight = (float)geom.HeaderHeight,
            TotalWidth = (float)geom.TotalWidth,
            LabelCols = labelCols,
            DataCols = geom.DataWidths.Count,
            HeaderBands = geom.HeaderBandCount,
            BodyLines = geom.BodyLineCount,
            HeaderLines = geom.HeaderLineCount,
            RowLabelLines = geom.RowLabelLineCount,
            HeaderTexts = facts.DataColumns.Select(dc => dc.HeaderTexts.ToArray()).ToArray(),
            LabelTitles = facts.LabelColumns.Select(lc => lc.TitleText).ToArray(),
            BandTitles = labelCols > 0 ? facts.LabelColumns[0].BandTitleTexts.ToArray() : [],
            BandSpans = geom.BandSpans,
        };
    }

    /// <summary>
    /// A data column for a table column headed by its own label, borrowing
    /// the given column's wrap, monospace, line-count and P-value-bar facts
    /// when there is one.</summary>
    private static Native.ReportGeometryDataColumn Unnamed(Native.ReportColumn col, Native.ReportGeometryDataColumn dc) =>
        new() {
            Key = col.Key,
            HeaderTexts = { col.Label },
            MonospacedChars = dc?.MonospacedChars ?? 0,
            LineCount = dc?.LineCount ?? 1,
            Wraps = dc?.Wraps ?? col.Wraps,
            DrawsPValueBar = dc?.DrawsPValueBar ?? false,
        };

    /// <summary>The facts the export draws: one data column per table column, in table
    /// order, taken from the engine's facts by key; a column the facts do not head is headed
    /// by its own label.</summary>
    private static Native.ReportGeometryFacts DrawnFacts(Native.ReportTable rt) {
        var facts = rt.GeometryFacts;
        var data = new List<Native.ReportGeometryDataColumn>(rt.Columns.Count);
        foreach (var col in rt.Columns) {
            var dc = facts.DataColumns.Find(d => d.Key == col.Key);
            data.Add(dc is { HeaderTexts.Count: > 0 } ? dc : Unnamed(col, dc));
        }
        return new Native.ReportGeometryFacts {
            LabelColumns = facts.LabelColumns,
            DataColumns = data,
            HeaderBandCount = facts.HeaderBandCount,
            RowCount = rt.Rows,
        };
    }

    /// <summary>Fallback layout when measuring is unavailable: every column
    /// just its two paddings wide and every row one line high, so a consumer
    /// always receives a complete layout.</summary>
    private static ReportTableLayout Unmeasured(Native.ReportGeometryFacts facts, float f) {
        var labelCols = facts.LabelColumns.Count;
        var dataCols = facts.DataColumns.Count;
        var colWidths = new float[labelCols + dataCols];
        for (var i = 0; i < colWidths.Length; i++) {
            colWidths[i] = 2 * HPadding(f);
        }

        return new ReportTableLayout {
            FontUnits = f,
            ColWidths = colWidths,
            RowHeight = BoxHeight(f, 1),
            HeaderRowHeight = BoxHeight(f, 1),
            HeaderHeight = (facts.HeaderBandCount + 1) * BoxHeight(f, 1),
            TotalWidth = colWidths.Length * 2 * HPadding(f),
            LabelCols = labelCols,
            DataCols = dataCols,
            HeaderBands = facts.HeaderBandCount,
            HeaderTexts = facts.DataColumns.Select(dc => dc.HeaderTexts.ToArray()).ToArray(),
            LabelTitles = facts.LabelColumns.Select(lc => lc.TitleText).ToArray(),
            BandTitles = labelCols > 0 ? facts.LabelColumns[0].BandTitleTexts.ToArray() : [],
        };
    }
}
