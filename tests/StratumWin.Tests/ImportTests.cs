/*
 * Checks the spreadsheet import rules with no engine involved. A small workbook is built on disk
 * with the Open XML SDK. ExcelSheetCells reads it back into a UTF-8 memory stream, and the result
 * is compared as a single string. The used-range arithmetic, the summary and route JSON parsers
 * and the file-dialog filter are each checked on literal inputs.
 */
using System.IO;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using StratumWin.Native;
using Xunit;

namespace StratumWin.Tests;

/// <summary>The import rules that run without the engine: the worksheet reader, the summary and
/// route answers, and the file-dialog filter.</summary>
public class ImportTests
{
    /// <summary>
    /// The value is an index into the shared string table, so C3 with index 99 below points past
    /// the table's three entries.
    /// </summary>
    static Cell Shared(string r, int i) => new() { CellReference = r, DataType = CellValues.SharedString, CellValue = new CellValue(i.ToString()) };
    static Cell Number(string r, string v) => new() { CellReference = r, CellValue = new CellValue(v) };

    /// <summary>
    /// Opens the file read-only and lets WriteFirstSheet stream the first sheet into a buffer. It
    /// returns that buffer decoded as UTF-8 and hands back the reported row count through rows.
    /// </summary>
    static string Write(string path, out long rows)
    {
        using var doc = SpreadsheetDocument.Open(path, false);
        using var buffer = new MemoryStream();
        // The writer uses UTF-8 with no byte-order mark and leaves the buffer open. Disposing the
        // writer flushes it before ToArray reads the bytes. With a BOM, the decoded string would
        // start with an extra U+FEFF.
        using (var writer = new StreamWriter(buffer, new UTF8Encoding(false), leaveOpen: true))
            rows = ExcelSheetCells.WriteFirstSheet(doc, writer, null);
        return Encoding.UTF8.GetString(buffer.ToArray());
    }

    [Fact]
    public void ExcelSheet_WritesEachRowsCellTextByColumn()
    {
        var path = Path.Combine(Path.GetTempPath(), $"import-{Guid.NewGuid():N}.xlsx");
        try
        {
            using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook(new Sheets(new Sheet { Id = "rSheet", SheetId = 1, Name = "Data" }));
                var sst = wb.AddNewPart<SharedStringTablePart>();
                // Entry 1 is split into two runs plus a phonetic run. The expected abc shows that
                // the runs are joined and the phonetic text is dropped.
                sst.SharedStringTable = new SharedStringTable(
                    new SharedStringItem(new Text("name")),
                    new SharedStringItem(new Run(new Text("ab")), new Run(new Text("c")),
                        new PhoneticRun(new Text("ignored")) { BaseTextStartIndex = 0, EndingBaseIndex = 1 }),
                    new SharedStringItem(new Text("xy")));
                var ws = wb.AddNewPart<WorksheetPart>("rSheet");
                // Row 1 leaves B1 out. Row 2 holds a number, a boolean and an inline string. Row 3
                // skips A3 and uses a shared index that has no entry.
                ws.Worksheet = new Worksheet(new SheetDimension { Reference = "A1:C3" }, new SheetData(
                    new Row(Shared("A1", 0), Shared("C1", 1)) { RowIndex = 1 },
                    new Row(Number("A2", "2.5"),
                        new Cell { CellReference = "B2", DataType = CellValues.Boolean, CellValue = new CellValue("1") },
                        new Cell { CellReference = "C2", DataType = CellValues.InlineString, InlineString = new InlineString(new Text("inline")) })
                    { RowIndex = 2 },
                    new Row(Shared("B3", 2), Shared("C3", 99)) { RowIndex = 3 }));
            }
            var text = Write(path, out var rows);
            Assert.Equal(3, rows);
            // Every row yields three cells separated by U+001F and ends with U+001E. Absent cells
            // and the out-of-range shared index come out empty, and boolean 1 becomes TRUE.
            Assert.Equal("name\u001F\u001Fabc\u001E2.5\u001FTRUE\u001Finline\u001E\u001Fxy\u001F\u001E", text);

            // With every sheet entry removed there is no first sheet, and the reader throws
            // instead of writing nothing.
            using (var doc = SpreadsheetDocument.Open(path, true))
                doc.WorkbookPart!.Workbook.Sheets!.RemoveAllChildren();
            Assert.Throws<InvalidOperationException>(() => Write(path, out _));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void ExcelSheet_UsedRangeComesFromTheDimension()
    {
        // The digits of the dimension's last reference give the row: A1:G18 gives 18 and B7 gives
        // 7. A reference with no digits, or no reference at all, gives 0.
        Assert.Equal(18, ExcelSheetCells.LastRow("A1:G18"));
        Assert.Equal(7, ExcelSheetCells.LastRow("B7"));
        Assert.Equal(0, ExcelSheetCells.LastRow("G"));
        Assert.Equal(0, ExcelSheetCells.LastRow(""));
        // A row counts as in range only up to the last row, and a last row of 0 excludes even row
        // 1.
        Assert.True(ExcelSheetCells.RowIsInUsedRange(18, 18));
        Assert.False(ExcelSheetCells.RowIsInUsedRange(19, 18));
        Assert.False(ExcelSheetCells.RowIsInUsedRange(1, 0));
    }

    [Fact]
    public void ImportSummary_ReadsReviewPartsAndSource()
    {
        // The int wrapper {"int":12} fills %lld, and the keyless third part adds nothing. Rendered
        // parts are joined by " · ".
        var readout = ImportSummary.Parse("""
            {"review":"one_column_despite_delimiters","source_path":"C:\\data\\a.csv",
             "parts":[{"key":"%lld rows","args":[{"int":12}]},{"key":"from %@","args":["a.csv"]},{"nokey":1}]}
            """);
        Assert.NotNull(readout);
        Assert.Equal(ImportReviewReason.OneColumnDespiteDelimiters, readout!.Review);
        Assert.Equal(@"C:\data\a.csv", readout.SourcePath);
        Assert.Equal("12 rows · from a.csv", readout.Render(s => s));
        Assert.Null(ImportSummary.Parse(null));
        Assert.Null(ImportSummary.Parse("[1]"));
        Assert.Null(ImportSummary.Parse("{broken"));

        // Every reason round-trips through its raw name, and ParseReason also accepts that name
        // still wrapped in JSON quotes.
        foreach (var reason in Enum.GetValues<ImportReviewReason>())
            Assert.Equal(reason, ImportSummary.ParseReason(ImportSummary.RawValue(reason)));
        Assert.Equal(ImportReviewReason.UndecodableBytes, ImportSummary.ParseReason("\"undecodable_bytes\""));
        Assert.Null(ImportSummary.ParseReason("something_else"));
        Assert.Null(ImportSummary.ParseReason(null));
    }

    [Fact]
    public void ImportRoute_ReadsKindAndUnreadableMessage()
    {
        Assert.Equal(new ImportFormatSupport.Decision(ImportRouteKind.Labelled, null), ImportFormatSupport.Parse("[\"labelled\"]"));
        Assert.Equal(ImportRouteKind.Text, ImportFormatSupport.Parse("[\"dataset\"]")!.Kind);

        // An unreadable route's message may arrive inside a localized envelope or bare as a key
        // object, and both forms end up in Message.
        var envelope = ImportFormatSupport.Parse("""["unreadable",{"kind":"localized","message":{"key":"“%@” is damaged.","args":["a.sav"]}}]""");
        Assert.Equal(ImportRouteKind.Unreadable, envelope!.Kind);
        Assert.Equal("“a.sav” is damaged.", BridgeError.Render(envelope.Message!, s => s));
        var bare = ImportFormatSupport.Parse("""["unreadable",{"key":"Unreadable"}]""");
        Assert.Equal("Unreadable", bare!.Message!.Key);

        Assert.Null(ImportFormatSupport.Parse("[\"spreadsheetish\"]"));
        Assert.Null(ImportFormatSupport.Parse("[]"));
        Assert.Null(ImportFormatSupport.Parse("{}"));
        Assert.Null(ImportFormatSupport.Parse(""));
    }

    [Fact]
    public void ImportFilter_OneEntryForTheFormatsThenAllFilesLast()
    {
        // Extensions are lower-cased, given a dot, deduplicated in first-seen order, and blank
        // entries are dropped, so these four inputs become *.csv;*.xlsx.
        var filter = ImportFileFilter.Build(new[] { ".CSV", "xlsx", "csv", " " });
        Assert.Equal("Supported files (*.csv;*.xlsx)|*.csv;*.xlsx|All files (*.*)|*.*", filter);
        // The index is one-based over label|pattern pairs: All files is entry 2 here and entry 3
        // once another entry is put in front.
        Assert.Equal(2, ImportFileFilter.AllFilesIndex(filter));
        Assert.Equal(3, ImportFileFilter.AllFilesIndex("Stratum documents (*.stratum)|*.stratum|" + filter));
    }
}
