using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace StratumWin.Native;

/// <summary>Worksheet cell text for the workbook import: number formats and text escapes resolved by the engine, the used range, and the separators the import writes between cells and rows.</summary>
internal static partial class ExcelSheetCells
{
	private const string Dll = "StratumBridge";

	internal const int KindNumber = 0;
	/// <summary>
	/// Fractions of overall progress, as the names suggest for the scan and write phases.
	/// </summary>
	internal const double ScanShare = 0.25;
	internal const double WriteShare = 0.8;
	/// <summary>
	/// Progress is reported once per this many rows rather than on every row.
	/// </summary>
	private const int ReportStride = 1000;
	/// <summary>
	/// Unit and record separators are control characters that ordinary cell text rarely holds, so
	/// they can delimit cells and rows without escaping.
	/// </summary>
	internal const char CellSeparator = '\u001F';
	internal const char RowSeparator = '\u001E';

	private static string TakeString(IntPtr ptr)
	{
		// A null pointer means the engine gave no string; callers then fall back to their own
		// value.
		if (ptr == IntPtr.Zero) return null;
		try
		{
			return Marshal.PtrToStringUTF8(ptr);
		}
		finally
		{
			// The engine owns the buffer and frees it through its own call; this runs even if
			// marshalling throws, so every non-null pointer is released once.
			StringFree(ptr);
		}
	}

	/// <summary>The engine's number-format kind for a cell formatted with <paramref name="code"/>: a builtin id, otherwise the code.</summary>
	internal static int NumberFormatKind(uint numFmtId, string code) =>
		stratum_excel_number_format_kind((int)Math.Min(numFmtId, int.MaxValue), code);

	/// <summary>A numeric cell's worksheet text as the engine renders it for <paramref name="kind"/>; <paramref name="raw"/> itself when the engine gives none.</summary>
	internal static string NumberCellText(string raw, int kind, bool date1904) =>
		TakeString(stratum_excel_number_cell_text(raw, kind, date1904 ? 1 : 0)) ?? raw;

	/// <summary>Decodes the <c>_xHHHH_</c> character escapes OOXML writes for control characters in text.</summary>
	internal static string DecodeText(string text)
	{
		// A string without "_x" holds no escape.
		if (text.IndexOf("_x", StringComparison.OrdinalIgnoreCase) < 0) return text;
		return TakeString(stratum_excel_decode_text(text)) ?? text;
	}

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern int stratum_excel_number_format_kind(
		int numFmtId,
		[MarshalAs(UnmanagedType.LPUTF8Str)] string code);

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr stratum_excel_number_cell_text(
		[MarshalAs(UnmanagedType.LPUTF8Str)] string raw,
		int kind,
		int date1904);

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr stratum_excel_decode_text(
		[MarshalAs(UnmanagedType.LPUTF8Str)] string text);

	/// <summary>True when <paramref name="rowNumber"/> lies inside the declared used range, from row 1 to <paramref name="declaredLastRow"/>; false when no range is declared.</summary>
	internal static bool RowIsInUsedRange(long rowNumber, long declaredLastRow) =>
		declaredLastRow > 0 && rowNumber >= 1 && rowNumber <= declaredLastRow;

	/// <summary>The last row a cell range reaches, from a worksheet dimension's reference (<c>A1:G18</c>, or a single address). Zero when the reference is empty or holds no row number.</summary>
	internal static long LastRow(string range)
	{
		if (string.IsNullOrEmpty(range)) return 0;
		// Takes the part after the last colon, so "A1:G18" gives "G18" and a single address "B7"
		// is kept whole.
		var corner = range[(range.LastIndexOf(':') + 1)..];
		var digits = 0;
		while (digits < corner.Length && !char.IsDigit(corner[digits])) digits++;
		// Skips the column letters before parsing; "G18" gives 18, and a corner with no digits,
		// such as "G", parses as empty and gives 0.
		return long.TryParse(corner[digits..], out var row) ? row : 0;
	}

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern long stratum_excel_omitted_rows(long rowNumber, long previous, long rowsSoFar);

	[DllImport(Dll, EntryPoint = "stratum_string_free", CallingConvention = CallingConvention.Cdecl)]
	private static extern void StringFree(IntPtr ptr);

	/// <summary>Writes one row's cells joined by the cell separator, followed by the row separator. A separator inside a value is dropped first, since it could not survive the split.</summary>
	private static void WriteRow(StreamWriter writer, string[] rowText)
	{
		for (var c = 0; c < rowText.Length; c++)
		{
			// The separator goes before every cell but the first, so a row of n cells holds n-1
			// cell separators.
			if (c > 0) writer.Write('\u001F');
			var cell = rowText[c];
			// A separator inside a value would split the cell on reading, so it is removed; the
			// check avoids allocating for the usual case.
			if (cell.IndexOf('\u001F') >= 0 || cell.IndexOf('\u001E') >= 0)
				cell = cell.Replace('\u001F'.ToString(), "").Replace('\u001E'.ToString(), "");
			writer.Write(cell);
		}
		// Every row ends with a row separator, including the last, so an empty row is written as a
		// lone separator.
		writer.Write('\u001E');
	}

	/// <summary>The workbook's shared strings, read once through the part; empty when the workbook has none.</summary>
	internal static string[] ReadSharedStrings(WorkbookPart wbPart)
	{
		// Both the part and its table may be absent; either case gives an empty array, so indexing
		// by shared-string id must be bounds-checked.
		var sst = wbPart.SharedStringTablePart?.SharedStringTable;
		return sst == null
			? Array.Empty<string>()
			: sst.Elements<SharedStringItem>().Select(ItemText).ToArray();
	}

	/// <summary>A shared string's text: its plain text, else its rich-text runs joined (phonetic runs left out), with escapes decoded.</summary>
	internal static string ItemText(SharedStringItem item) => RichText(item);

	/// <summary>The text of a shared or inline string element.</summary>
	private static string RichText(OpenXmlElement item) =>
		DecodeText(item.GetFirstChild<Text>()?.Text ?? string.Concat(item.Elements<Run>().Select(r => r.Text?.Text)));

	/// <summary>Writes the workbook's first worksheet, one row per sheet row with the rows the engine counts as omitted in between, and returns the number of rows written. Reading the strings and styles is the scan phase, writing the rows the write phase; every <see cref="ReportStride"/> rows the progress advances and a cancel is honoured.</summary>
	internal static long WriteFirstSheet(SpreadsheetDocument doc, StreamWriter writer, ImportProgress? progress)
	{
		var wbPart = doc.WorkbookPart;
		if (wbPart?.Workbook?.Sheets?.Elements<Sheet>().FirstOrDefault()?.Id?.Value is not { } sheetId)
			throw new InvalidOperationException(Loc.T("The workbook has no worksheet."));
		var wsPart = (WorksheetPart)wbPart.GetPartById(sheetId);
		var date1904 = wbPart.Workbook.WorkbookProperties?.Date1904?.Value == true;
		var shared = ReadSharedStrings(wbPart);
		var stylesheet = wbPart.WorkbookStylesPart?.Stylesheet;
		var formats = stylesheet?.CellFormats?.Elements<CellFormat>().ToArray() ?? Array.Empty<CellFormat>();
		var codes = new Dictionary<uint, string>();
		foreach (var f in stylesheet?.NumberingFormats?.Elements<NumberingFormat>() ?? Enumerable.Empty<NumberingFormat>())
			if (f.NumberFormatId?.Value is { } id) codes.TryAdd(id, f.FormatCode?.Value ?? "");
		var kinds = new Dictionary<uint, int>();
		int KindOf(uint style)
		{
			if (kinds.TryGetValue(style, out var kind)) return kind;
			uint fmt = style < formats.Length ? formats[style].NumberFormatId?.Value ?? 0 : 0;
			// Format 0 is General, the plain number.
			kind = fmt == 0 ? KindNumber : NumberFormatKind(fmt, codes.TryGetValue(fmt, out var code) ? code : "");
			return kinds[style] = kind;
		}
		progress?.SetSpan(ScanShare, WriteShare);

		long declaredLastRow = 0, previous = 0, rows = 0;
		using var reader = OpenXmlReader.Create(wsPart);
		while (reader.Read())
		{
			if (!reader.IsStartElement) continue;
			if (reader.ElementType == typeof(SheetDimension))
				declaredLastRow = LastRow(((SheetDimension)reader.LoadCurrentElement()!).Reference?.Value ?? "");
			else if (reader.ElementType == typeof(Row))
			{
				var row = (Row)reader.LoadCurrentElement()!;
				long number = row.RowIndex?.Value ?? previous + 1;
				if (number != previous + 1)
					for (var gap = stratum_excel_omitted_rows(number, previous, rows); gap > 0; gap--, rows++)
						writer.Write(RowSeparator);
				WriteRow(writer, RowText(row, shared, KindOf, date1904));
				rows++;
				previous = number;
				if (progress != null && rows % ReportStride == 0)
				{
					progress.Token.ThrowIfCancellationRequested();
					if (RowIsInUsedRange(number, declaredLastRow))
						progress.SetSpan(ScanShare + (WriteShare - ScanShare) * number / declaredLastRow, WriteShare);
				}
			}
		}
		return rows;
	}

	/// <summary>A row's cell texts by column; the columns a row skips are empty.</summary>
	private static string[] RowText(Row row, string[] shared, Func<uint, int> kindOf, bool date1904)
	{
		var cells = new List<string>();
		foreach (var cell in row.Elements<Cell>())
		{
			var col = ColumnIndex(cell.CellReference?.Value ?? "");
			// A cell without a reference follows the one before it.
			var at = col > 0 ? col - 1 : cells.Count;
			while (cells.Count < at) cells.Add("");
			var text = CellText(cell, shared, kindOf, date1904);
			if (at < cells.Count) cells[at] = text; else cells.Add(text);
		}
		return cells.ToArray();
	}

	/// <summary>One cell's text as the worksheet shows it: strings looked up and decoded, booleans as TRUE/FALSE, numbers in their number format.</summary>
	private static string CellText(Cell cell, string[] shared, Func<uint, int> kindOf, bool date1904)
	{
		var type = cell.DataType?.Value;
		if (type == CellValues.InlineString) return cell.InlineString is { } inline ? RichText(inline) : "";
		var raw = cell.CellValue?.Text ?? "";
		if (type == CellValues.SharedString)
			return int.TryParse(raw, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var i)
				&& i < shared.Length ? shared[i] : "";
		if (type == CellValues.Boolean) return raw == "1" ? "TRUE" : "FALSE";
		if (type == CellValues.String) return DecodeText(raw);
		if (type == CellValues.Error || type == CellValues.Date || raw.Length == 0) return raw;
		var kind = kindOf(cell.StyleIndex?.Value ?? 0);
		return kind == KindNumber ? raw : NumberCellText(raw, kind, date1904);
	}

	/// <summary>One-based column number from an A1-style reference: letters count in base 26 until the first other character. 0 for an empty or letter-less reference.</summary>
	private static int ColumnIndex(string cellRef)
	{
		if (string.IsNullOrEmpty(cellRef)) return 0;
		int n = 0;
		foreach (var ch in cellRef)
		{
			// Letters count in base 26 with A=1, so "AA" gives 1*26+1 = 27 and "B7" gives 2; the
			// first non-letter ends the scan.
			if (ch >= 'A' && ch <= 'Z') n = n * 26 + (ch - 'A' + 1);
			else if (ch >= 'a' && ch <= 'z') n = n * 26 + (ch - 'a' + 1);
			else break;
		}
		return n;
	}
}
