/*
 * Draws a measured report table and its notes and headings onto a Skia canvas in table units. Draw
 * and DrawFootnotes set the thread-static APA italic marks for the duration of the call and clear
 * them in a finally block. While the marks are set, DrawRich splits each line into upright and
 * italic runs and drops the marks. DrawTable computes column edges and builds one PaintState that
 * it shares with the cell helpers. It then paints, in order, the header background, band rows,
 * base header, body rows with stripes and tints, and last the grid lines or APA rules.
 * DrawSubtitle and DrawBanner place headings whose heights match SubtitleHeight and BannerHeight.
 */
using System;
using System.Collections.Generic;
using StratumWin.Export;
using StratumWin.Native;
using StratumWin.Theme;
using SkiaSharp;

namespace StratumWin.Controls
{
    public static partial class ReportTableSkiaRenderer
    {
        /// <summary>The APA italic marks while an APA table is drawn on this thread; null
        /// otherwise, when text draws as it stands.</summary>
        [ThreadStatic] private static (string Open, string Close)? _apaMarks;

        /// <summary>The width the notes wrap at: the table's drawn width on the page.</summary>
        private static float FootnoteWidth(ReportTableLayout layout, SKRect content)
            => ReportTablePlacement.FootnoteWidth(layout.TotalWidth, content.Width);

        /// <summary>Draw one line at the paint's alignment. In an APA table the runs between
        /// the italic marks draw in italic and the marks themselves do not print.</summary>
        private static void DrawRich(SKCanvas canvas, string text, float x, float y, SKPaint paint)
        {
            // The fast path covers non-APA drawing, empty text and lines with no open mark; such
            // text is drawn as it stands.
            if (_apaMarks is not { } marks || string.IsNullOrEmpty(text)
                || !text.Contains(marks.Open, StringComparison.Ordinal))
            {
                SvgEncoder.DrawText(canvas, text, x, y, paint);
                return;
            }
            // The loop toggles between looking for the open and the close mark. For x + Open + y +
            // Close + z the runs are (x, upright), (y, italic), (z, upright). An open mark with no
            // close makes the rest of the line italic.
            var runs = new List<(string Text, bool Italic)>();
            bool italic = false;
            for (int i = 0; i < text.Length;)
            {
                string mark = italic ? marks.Close : marks.Open;
                int at = text.IndexOf(mark, i, StringComparison.Ordinal);
                if (at < 0) { runs.Add((text[i..], italic)); break; }
                // Adjacent marks produce no empty run.
                if (at > i) runs.Add((text[i..at], italic));
                i = at + mark.Length;
                italic = !italic;
            }
            // The italic face keeps the paint's family, weight and width, falling back to the
            // regular theme face when the paint has none.
            var face = paint.Typeface ?? StratumTheme.Regular;
            using var slanted = paint.Clone();
            slanted.Typeface = SKTypeface.FromFamilyName(face.FamilyName, face.FontWeight, face.FontWidth,
                                                         SKFontStyleSlant.Italic);
            // The whole line is measured first, so right or centre alignment places the combined
            // runs as one line.
            float width = 0;
            foreach (var run in runs) width += (run.Italic ? slanted : paint).MeasureText(run.Text);
            var align = paint.TextAlign;
            // Example: right-aligned at x = 200 with runs measuring 30 and 20 gives left = 150.
            float left = align == SKTextAlign.Right ? x - width : align == SKTextAlign.Center ? x - width / 2f : x;
            // The runs are then drawn left to right from that computed start, so both paints are
            // switched to left alignment.
            paint.TextAlign = SKTextAlign.Left;
            slanted.TextAlign = SKTextAlign.Left;
            // The caller's paint alignment is restored even if drawing throws. The slanted clone
            // is disposed by its using declaration.
            try
            {
                foreach (var run in runs)
                {
                    var p = run.Italic ? slanted : paint;
                    SvgEncoder.DrawText(canvas, run.Text, left, y, p);
                    left += p.MeasureText(run.Text);
                }
            }
            finally { paint.TextAlign = align; }
        }

        /// <summary>
        /// Draw the header and the body rows [<paramref name="rowStart"/>,
        /// <paramref name="rowStart"/> + <paramref name="rowCount"/>) of a measured table, its
        /// top-left corner at the canvas origin, in the table's own units.
        /// </summary>
        public static void Draw(SKCanvas canvas, ReportTable rt, ReportTableLayout layout, int rowStart, int rowCount)
        {
            // The marks are cleared in finally so that later text drawn on this thread does not
            // pick up italic splitting.
            _apaMarks = rt.ApaStyled ? EngineConstants.ApaItalicMarks : null;
            // A negative row count is treated as zero, so the header still draws.
            try { DrawTable(canvas, rt, layout, rowStart, Math.Max(0, rowCount)); }
            finally { _apaMarks = null; }
        }

        private static void DrawTable(SKCanvas canvas, ReportTable rt, ReportTableLayout layout, int rowStart, int rowCount)
        {
            // Column edges are running sums of the widths, for example widths 50 and 30 give edges
            // 0, 50 and 80.
            float f = layout.FontUnits;
            int cols = layout.ColWidths.Length;
            var xEdges = new float[cols + 1];
            for (int c = 0; c < cols; c++) xEdges[c + 1] = xEdges[c] + layout.ColWidths[c];
            float totalW = xEdges[cols];
            float lineH = ReportExportGeometry.LineHeight(f);

            using var regular = MakePaint(StratumTheme.Regular, f);
            // APA tables use the regular face for emphasis, so headers and bold labels do not draw
            // heavier.
            using var bold = MakePaint(rt.ApaStyled ? StratumTheme.Regular : StratumTheme.ReportEmphasis, f);
            using var mono = MakePaint(StratumTheme.MonoDigit, f);
            using var fill = new SKPaint { Style = SKPaintStyle.Fill };
            using var stroke = new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = true };
            // lineOffset centres the font's ascent-to-descent height in a line. Because Ascent is
            // negative, subtracting it moves down to the baseline.
            var fm = regular.FontMetrics;
            var s = new PaintState
            {
                xEdges = xEdges, layout = layout, hPad = ReportExportGeometry.HPadding(f), lineH = lineH,
                canvas = canvas, lineOffset = (lineH - (fm.Descent - fm.Ascent)) / 2f - fm.Ascent,
                bold = bold, f = f, rowH = layout.RowHeight, mono = mono, fill = fill,
            };

            int bands = layout.HeaderBands;
            float bandH = layout.HeaderRowHeight;
            // Band rows sit on top, and the base header row takes whatever header height remains
            // below them, never negative.
            float baseTop = bands * bandH;
            float baseH = Math.Max(0f, layout.HeaderHeight - baseTop);
            float tableH = layout.HeaderHeight + rowCount * layout.RowHeight;
            // The label and data counts are clamped to the measured columns, so a layout narrower
            // than the table draws no cells past its edges.
            int labels = Math.Min(layout.LabelCols, cols);
            int data = Math.Min(Math.Min(layout.DataCols, rt.Columns.Count), cols - labels);

            if (!rt.ApaStyled)
            {
                fill.Color = HeaderBg;
                canvas.DrawRect(new SKRect(0, 0, totalW, layout.HeaderHeight), fill);
            }

            // Band rows: the first label column carries the band's title; the data columns
            // carry one caption per span.
            for (int b = 0; b < bands; b++)
            {
                float top = b * bandH;
                // A band's title goes in the first label column only, and only when a title exists
                // for that band.
                if (labels > 0 && b < layout.BandTitles.Length)
                    DrawCell(ref s, layout.BandTitles[b], 0, top, bandH, bold, 0, wraps: true);
                // Empty spans, blank captions and spans that would run past the last column are
                // skipped.
                foreach (var span in BandSpans(rt, layout, b, data))
                    if (span.Count > 0 && span.Text.Length > 0 && labels + span.Start + span.Count <= cols)
                        DrawBannerLabel(ref s, span.Text, labels + span.Start, span.Count, top, bandH, bold);
            }

            // The base header row.
            for (int lc = 0; lc < labels; lc++)
                DrawCell(ref s, lc < layout.LabelTitles.Length ? layout.LabelTitles[lc] : "", lc, baseTop, baseH, bold, 0, wraps: true);
            for (int dc = 0; dc < data; dc++)
            {
                // The base header uses the first measured header line when one exists, otherwise
                // the column's label.
                string head = dc < layout.HeaderTexts.Length && layout.HeaderTexts[dc].Length > 0
                    ? layout.HeaderTexts[dc][0] : rt.Columns[dc].Label;
                DrawCell(ref s, head, labels + dc, baseTop, baseH, bold, rt.Columns[dc].Alignment, wraps: true);
            }

            // Body rows, fetched as one block.
            var rows = new List<int>(rowCount);
            for (int i = 0; i < rowCount; i++) rows.Add(rowStart + i);
            var colIdx = new List<int>(data);
            for (int dc = 0; dc < data; dc++) colIdx.Add(dc);
            var block = rt.Cells(rows, colIdx);
            var labelPaint = rt.BoldRowLabels ? bold : regular;
            for (int i = 0; i < rowCount; i++)
            {
                int r = rowStart + i;
                float top = layout.HeaderHeight + i * layout.RowHeight;
                // Stripes follow the absolute row number r rather than i, so the pattern stays
                // continuous when a table is split across pages.
                if (!rt.ApaStyled && r % 2 == 1)
                {
                    fill.Color = Stripe;
                    canvas.DrawRect(new SKRect(0, top, totalW, top + layout.RowHeight), fill);
                }
                for (int lc = 0; lc < labels; lc++)
                {
                    // A missing row label draws as an empty cell.
                    string label = r < rt.RowLabels.Count && lc < rt.RowLabels[r].Count ? rt.RowLabels[r][lc] : "";
                    // Only the first label column is checked for a row mark.
                    var (mark, rest) = lc == 0 ? ReportRowMark.Split(label, rt.IsMarkedRow(r)) : (null, label);
                    if (mark != null) DrawRowMarkedCell(ref s, mark, rest, lc, top, layout.RowHeight, labelPaint);
                    else DrawCell(ref s, label, lc, top, layout.RowHeight, labelPaint, 0, wraps: true);
                }
                for (int dc = 0; dc < data; dc++)
                {
                    var col = rt.Columns[dc];
                    string text = block.Text(i, dc);
                    // A raw value selects the monospaced digit paint. A cell with no raw value is
                    // drawn in the regular face.
                    double? raw = i < block.Raws.Count && dc < block.Raws[i].Count ? block.Raws[i][dc] : null;
                    if (block.Tint(i, dc) is { } tint)
                    {
                        // Opacity is clamped to 0 through 1 and scaled to a byte: 0.5 gives 127.5,
                        // which rounds to 128.
                        fill.Color = (tint.Positive ? TintPositive : TintNegative)
                            .WithAlpha((byte)Math.Round(Math.Clamp(tint.Opacity, 0, 1) * 255));
                        canvas.DrawRect(new SKRect(xEdges[labels + dc], top, xEdges[labels + dc + 1], top + layout.RowHeight), fill);
                    }
                    // The effective style chooses between a p-value bar cell and ordinary text.
                    int style = rt.EffectiveCellStyle(r, col.Style, text.Length > 0);
                    if (ReportTable.DrawsPValueBar(style))
                        DrawPValueCell(ref s, labels + dc, top, raw, text, ReportTable.IsScreenStyle(style));
                    else
                        DrawCell(ref s, text, labels + dc, top, layout.RowHeight, raw != null ? mono : regular,
                                 col.Alignment, col.Wraps);
                }
            }

            // APA tables get their horizontal rules instead of the grid, stripes and outer box.
            if (rt.ApaStyled)
            {
                DrawApaRules(canvas, stroke, rt, rowStart, rowCount, bands, bandH, layout.HeaderHeight, totalW, tableH);
                return;
            }
            stroke.StrokeWidth = InnerWidth;
            stroke.Color = ColumnRule;
            // Rules beside label columns run the full height. Rules between data columns start at
            // the base header, so they do not cut through band captions that span columns.
            for (int c = 1; c < cols; c++)
                canvas.DrawLine(xEdges[c], c > labels ? baseTop : 0, xEdges[c], tableH, stroke);
            // Band lines are drawn under every band row, including the last one, which separates
            // the bands from the base header.
            for (int b = 1; b <= bands; b++)
                canvas.DrawLine(0, b * bandH, totalW, b * bandH, stroke);
            stroke.Color = RowDivider;
            // Dividers are drawn only between body rows; the header rule and outer box cover the
            // top and bottom.
            for (int i = 1; i < rowCount; i++)
            {
                float y = layout.HeaderHeight + i * layout.RowHeight;
                canvas.DrawLine(0, y, totalW, y, stroke);
            }
            stroke.StrokeWidth = HeaderWidth;
            stroke.Color = HeaderRule;
            // The header rule is drawn after the thinner lines so it sits on top of them.
            canvas.DrawLine(0, layout.HeaderHeight, totalW, layout.HeaderHeight, stroke);
            stroke.StrokeWidth = OuterWidth;
            stroke.Color = OuterRule;
            canvas.DrawRect(new SKRect(0, 0, totalW, tableH), stroke);
        }

        /// <summary>A band's spans: the resolved ones, else runs of equal captions across the
        /// data columns.</summary>
        private static List<ReportTableGeometry.BandSpan> BandSpans(ReportTable rt, ReportTableLayout layout, int band, int data)
        {
            // Spans resolved in the layout take precedence; the rest are grouped here from the raw
            // header captions.
            if (band < layout.BandSpans.Count) return layout.BandSpans[band];
            var spans = new List<ReportTableGeometry.BandSpan>();
            var texts = band < rt.ColumnHeaderRows.Count ? rt.ColumnHeaderRows[band] : new List<string>();
            string At(int c) => c < texts.Count ? texts[c] : "";
            // Runs of equal captions merge, for example A, A, B gives spans (0, 2, A) and (2, 1,
            // B). Missing captions read as empty and merge with each other.
            for (int c = 0; c < data;)
            {
                int n = 1;
                while (c + n < data && At(c + n) == At(c)) n++;
                spans.Add(new ReportTableGeometry.BandSpan { Start = c, Count = n, Text = At(c) });
                c += n;
            }
            return spans;
        }

        /// <summary>Draw the measured notes below a table: <paramref name="top"/> is the
        /// table's bottom edge, the gap above the first note included.</summary>
        public static void DrawFootnotes(SKCanvas canvas, ReportTable rt, ReportFootnoteLayout.Block notes,
                                         float left, float top)
        {
            // An empty block returns before the marks are set, so there is nothing to clear.
            if (notes.IsEmpty) return;
            _apaMarks = rt.ApaStyled ? EngineConstants.ApaItalicMarks : null;
            try
            {
                using var paint = MakePaint(StratumTheme.Regular, notes.FontSize);
                paint.Color = new SKColor(85, 85, 85);
                var fm = paint.FontMetrics;
                // The same centring as table lines, here using the notes' own line height.
                float offset = (notes.LineHeight - (fm.Descent - fm.Ascent)) / 2f - fm.Ascent;
                float y = top + notes.GapAbove;
                // Each note's wrapped lines advance by one line height, and NoteSpacing follows
                // every note, the last one included.
                foreach (var note in notes.Notes)
                {
                    foreach (var line in note)
                    {
                        DrawRich(canvas, line, left, y + offset, paint);
                        y += notes.LineHeight;
                    }
                    y += notes.NoteSpacing;
                }
            }
            finally { _apaMarks = null; }
        }

        /// <summary>Draw a heading, one line per line break, at the heading size shrunk to fit
        /// <paramref name="width"/>; it takes <see cref="SubtitleHeight"/>.</summary>
        public static void DrawSubtitle(SKCanvas canvas, string? text, float left, float top, float width,
                                        float reportFontSize)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Line spacing and baseline come from the unfitted heading size, at least 6, so the
            // height matches SubtitleHeight even when the text is shrunk to fit the width.
            float head = Math.Max(6f, ReportHeadingMetrics.HeadingFontSize(reportFontSize) * PagePointScale);
            using var paint = MakePaint(StratumTheme.ReportEmphasis, HeadingFitSize(text, reportFontSize, width));
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
                SvgEncoder.DrawText(canvas, ReportCellText.OneLine(lines[i]), left, top + head * 1.5f * i + head * 1.15f, paint);
        }

        /// <summary>Draw a banner: the heading with, when <paramref name="rule"/>, a thin rule
        /// below it; it takes <see cref="BannerHeight"/>.</summary>
        public static void DrawBanner(SKCanvas canvas, string? text, float left, float top, float width,
                                      float reportFontSize, bool rule = true)
        {
            DrawSubtitle(canvas, text, left, top, width, reportFontSize);
            if (!rule) return;
            // The rule sits a fixed gap below the heading's full height, so it lines up with
            // BannerHeight's accounting.
            float y = top + SubtitleHeight(reportFontSize, text) + ReportHeadingMetrics.BannerRuleGap;
            using var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke, StrokeWidth = ReportHeadingMetrics.BannerRuleWidth, IsAntialias = true,
                Color = Blk(ReportHeadingMetrics.BannerRuleOpacity),
            };
            canvas.DrawLine(left, y, left + width, y, paint);
        }
    }
}
