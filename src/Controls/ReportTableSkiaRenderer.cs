/*
 * Draws report tables with SkiaSharp in black ink at a few opacities and stroke widths, and
 * measures what the shared layout code needs: column widths through ReportExportGeometry, footnote
 * wrapping through ReportFootnoteLayout, and heading and banner heights. The cell painters share a
 * PaintState that carries the canvas, column edges, paints and line metrics. Each painter clips to
 * its cell between Save and Restore, so overflowing text stays inside the cell. P-value cells draw
 * the value before a small bar whose width scales with the font size, the same room
 * PValueBarAllowance reserves while measuring.
 */
using System;
using System.Linq;
using StratumWin.Native;
using StratumWin.Theme;
using SkiaSharp;

namespace StratumWin.Controls
{
    /// <summary>
    /// One monochrome ink at several weights, so band lines never compete with the numbers.
    /// </summary>
    public static partial class ReportTableSkiaRenderer
    {
        private const float PagePointScale = 1.00f;
        /// <summary>
        /// Black at opacity o; for example 0.55 gives alpha round(140.25) = 140.
        /// </summary>
        private static SkiaSharp.SKColor Blk(double o) => new SkiaSharp.SKColor(0, 0, 0,
            (byte)Math.Round(o * 255));

        private static readonly SkiaSharp.SKColor OuterRule = Blk(0.55);
        private static readonly SkiaSharp.SKColor HeaderRule = Blk(0.55);
        private static readonly SkiaSharp.SKColor ColumnRule = Blk(0.30);
        private static readonly SkiaSharp.SKColor RowDivider = Blk(0.18);
        private static readonly SkiaSharp.SKColor Stripe = Blk(0.07);
        private static readonly SkiaSharp.SKColor HeaderBg = new SkiaSharp.SKColor(245, 245, 245);
        private static readonly SkiaSharp.SKColor TextColor = SkiaSharp.SKColors.Black;
        private static readonly SkiaSharp.SKColor TintPositive = new SkiaSharp.SKColor(0, 122, 255);
        private static readonly SkiaSharp.SKColor TintNegative = new SkiaSharp.SKColor(255, 59, 48);
        private const float OuterWidth = 1.5f; // table outline, header rules
        private const float HeaderWidth = 1.5f;
        private const float InnerWidth = 0.75f; // column rules, row dividers

        // Exports paint into pages; the viewport paints into device pixels at this body
        // size, while ReportFontSize scales only the page.
        private const float ScreenBodyFontSize = 13f;

        // P-value bar: a faint track, filled in the theme accent when significant and
        // in grey otherwise.
        private static readonly SkiaSharp.SKColor PBarTrack = Blk(0.08);
        private static readonly SkiaSharp.SKColor PBarSecondary = new SkiaSharp.SKColor(136, 136, 136);
        private static readonly SkiaSharp.SKColor PBarAccent = StratumTheme.AccentSk();

        // State the cell painters share while a table is drawn.
        private struct PaintState
        {
            /// <summary>
            /// Column left edges. A span of count columns reads its right edge from entry col +
            /// count, so that entry must exist.
            /// </summary>
            public float[] xEdges;
            public ReportTableLayout layout;
            public float hPad;
            public float lineH;
            public SkiaSharp.SKCanvas canvas;
            /// <summary>
            /// Added to each line's top to reach the baseline, since DrawText places text on its
            /// baseline.
            /// </summary>
            public float lineOffset;
            public SkiaSharp.SKPaint bold;
            /// <summary>
            /// The font size the P-value bar scales with; rowH is the body row height the bar
            /// centres in.
            /// </summary>
            public float f;
            public float rowH;
            public SkiaSharp.SKPaint mono;
            public SkiaSharp.SKPaint fill;
        }

        public static ReportTableLayout Measure(ReportTable rt, float reportFontSize)
        {
            float fontSize = Math.Max(6f, reportFontSize * PagePointScale);
            using var head = MakePaint(rt.ApaStyled ? StratumTheme.Regular : StratumTheme.ReportEmphasis, fontSize);
            using var bold = MakePaint(rt.ApaStyled ? StratumTheme.Regular : StratumTheme.ReportEmphasis, fontSize);
            using var mono = MakePaint(StratumTheme.MonoDigit, fontSize);
            // APA tables are measured on their text after ApaPlain strips the italic marks. These
            // delegates use paints that are disposed at return, so Resolve must be done with them
            // within this call.
            Func<string, float> head_width = head.MeasureText, bold_width = bold.MeasureText;
            if (rt.ApaStyled)
            {
                var marks = EngineConstants.ApaItalicMarks;
                head_width = t => head.MeasureText(EngineConstants.ApaPlain(t, marks));
                bold_width = t => bold.MeasureText(EngineConstants.ApaPlain(t, marks));
            }
            return ReportExportGeometry.Resolve(rt, fontSize, head_width, bold_width,
                                                mono.MeasureText("0"),
                                                PValueBarAllowance(fontSize));
        }

        public static ReportFootnoteLayout.Block MeasureFootnotes(
            ReportTable rt, ReportTableLayout layout, SKRect content, float reportFontSize)
        {
            var notes = rt.Footnotes;
            if (notes == null || notes.Count == 0)
                return ReportFootnoteLayout.Measure(null, 0f, reportFontSize, null);
            float fs = ReportFootnoteLayout.FontSize(reportFontSize);
            using var paint = MakePaint(StratumTheme.Regular, fs);
            Func<string, float> width = paint.MeasureText;
            if (rt.ApaStyled)
            {
                var marks = EngineConstants.ApaItalicMarks;
                width = t => paint.MeasureText(EngineConstants.ApaPlain(t, marks));
            }
            // The paint uses the same size ReportFootnoteLayout derives, so the wrapping matches
            // the drawn notes.
            return ReportFootnoteLayout.Measure(notes, FootnoteWidth(layout, content), reportFontSize, width);
        }

        // One line per line break in the title, at the heading size.
        public static float SubtitleHeight(float reportFontSize, string? text = null)
        {
            float head = Math.Max(6f, ReportHeadingMetrics.HeadingFontSize(reportFontSize) * PagePointScale);
            // Null or empty text counts as one line. Example: report size 10 gives a heading size
            // of 12, so two lines take 12 × 1.5 × 2 + 7.2 = 43.2.
            int lines = string.IsNullOrEmpty(text) ? 1 : text.Split('\n').Length;
            return head * 1.5f * lines + head * 0.6f;
        }

        // The heading size shrunk so the widest title line fits width, never below 6.
        private static float HeadingFitSize(string? text, float reportFontSize, float width)
        {
            float head = Math.Max(6f, ReportHeadingMetrics.HeadingFontSize(reportFontSize) * PagePointScale);
            if (width <= 0 || string.IsNullOrEmpty(text)) return head;
            using var p = MakePaint(StratumTheme.ReportEmphasis, head);
            float worst = 0;
            foreach (string raw in text.Split('\n'))
                worst = Math.Max(worst, p.MeasureText(ReportCellText.OneLine(raw)));
            if (worst <= width || worst <= 0) return head;
            return Math.Max(6f, head * (width / worst));
        }
        public static float BannerHeight(
            float reportFontSize, string? text = null, bool rule = true)
            => SubtitleHeight(reportFontSize, text) + (rule ? ReportHeadingMetrics.BannerRuleBand : 0f);
        // Gap plus bar width: the room a P-value cell reserves for its bar.
        public static float PValueBarAllowance(float f) => PBarGap(f) + PBarWidth(f);
        public static float FitScale(ReportTableLayout layout, float contentWidth)
            => ReportTablePlacement.FitScale(layout.TotalWidth, contentWidth);

        // APA rules: top and bottom rules, the header's rules, and a rule at each row-block break.
        private static void DrawApaRules(SkiaSharp.SKCanvas canvas, SkiaSharp.SKPaint stroke,
            ReportTable rt, int rowStart, int rowCount,
            int bands, float headRowH, float headerH,
            float totalW, float tableH)
        {
            stroke.Color = SkiaSharp.SKColors.Black;

            stroke.StrokeWidth = OuterWidth;
            canvas.DrawLine(0, 0, totalW, 0, stroke);
            canvas.DrawLine(0, tableH, totalW, tableH, stroke);

            stroke.StrokeWidth = HeaderWidth;
            for (int b = 1; b <= bands; b++) // one interior edge per band, the last its under-rule
                canvas.DrawLine(0, b * headRowH, totalW, b * headRowH, stroke);
            canvas.DrawLine(0, headerH, totalW, headerH, stroke);

            bool grouped = rt.HasRowGroups;
            // Rows are treated as sharing one height, spread evenly over the body below the
            // header.
            float rowH = rowCount > 0 ? (tableH - headerH) / rowCount : 0f;
            stroke.StrokeWidth = InnerWidth;
            for (int i = 1; i < rowCount; i++)
            {
                // && binds before ||, so a rule is drawn where a row starts a group block in a
                // grouped table, or where the row before it ends a section. rowStart makes the
                // indices absolute: with rowStart 10 and i 1, the test is RowStartsBlock(11) or a
                // break after row 10.
                bool breaks = grouped && rt.RowStartsBlock(rowStart + i) || rt.SectionBreakAfterRows.Contains(rowStart + i - 1);
                if (breaks)
                    canvas.DrawLine(0, headerH + i * rowH, totalW, headerH + i * rowH, stroke);
            }
        }

        private static SkiaSharp.SKPaint MakePaint(SkiaSharp.SKTypeface face, float size) => new SkiaSharp.SKPaint
        {
            Typeface = face, TextSize = size, IsAntialias = true, Color = TextColor
        };

        private static void DrawCell(
            ref PaintState s, string text, int col, float rowTop, float boxH, SkiaSharp.SKPaint paint, int align, bool wraps = false)
        {
            float left = s.xEdges[col], w = s.layout.ColWidths[col];
            // align 2 is right, 1 is centred and any other value is left; right and left text stay
            // hPad inside the column.
            float tx = align == 2 ? left + w - s.hPad : align == 1 ? left + w / 2f : left + s.hPad;
            paint.TextAlign = align == 2 ? SkiaSharp.SKTextAlign.Right : align == 1 ? SkiaSharp.SKTextAlign.Center : SkiaSharp.SKTextAlign.Left;

            // Lines centre vertically in the box, clipped to the cell.
            string[] lines = ReportCellText.CellLines(wraps, text);
            // Example: a box 30 high holding two lines of 12 starts its text at rowTop + 3.
            float ty0 = rowTop + (boxH - lines.Length * s.lineH) / 2f;

            // Save and Restore bound the clip, so later cells are not clipped to this one.
            s.canvas.Save();
            s.canvas.ClipRect(new SkiaSharp.SKRect(left, rowTop, left + w, rowTop + boxH));
            for (int i = 0; i < lines.Length; i++)
                DrawRich(s.canvas, lines[i], tx, ty0 + i * s.lineH + s.lineOffset, paint);
            s.canvas.Restore();
        }

        private static void DrawRowMarkedCell(ref PaintState s, string mark, string rest, int col, float rowTop, float boxH, SkiaSharp.SKPaint paint)
        {
            float left = s.xEdges[col], w = s.layout.ColWidths[col];
            SkiaSharp.SKTextAlign old = paint.TextAlign;
            paint.TextAlign = SkiaSharp.SKTextAlign.Left;
            s.canvas.Save();
            s.canvas.ClipRect(new SkiaSharp.SKRect(left, rowTop, left + w, rowTop + boxH));

            string sep = mark + " ";
            string[] lines = ReportCellText.CellLines(true, rest);
            float ty0 = rowTop + (boxH - lines.Length * s.lineH) / 2f;
            // Every line of rest starts after the mark's width, so wrapped lines stay indented
            // past it; the mark itself sits only on the first line.
            float restX = left + s.hPad + paint.MeasureText(sep);

            // The mark draws in the row-mark colour, the rest in the paint's own.
            SkiaSharp.SKColor saved = paint.Color;
            paint.Color = new SkiaSharp.SKColor(ReportRowMark.Color.Item1, ReportRowMark.Color.Item2, ReportRowMark.Color.Item3);
            s.canvas.DrawText(sep, left + s.hPad, ty0 + s.lineOffset, paint);
            // The shared paint gets its colour back here and its alignment back at the end,
            // because later cells reuse it.
            paint.Color = saved;

            for (int i = 0; i < lines.Length; i++) s.canvas.DrawText(lines[i], restX, ty0 + i * s.lineH + s.lineOffset, paint);

            s.canvas.Restore();
            paint.TextAlign = old;
        }

        private static void DrawBannerLabel(ref PaintState s, string text, int col, int count, float rowTop, float boxH, SkiaSharp.SKPaint paint)
        {
            // Needs col + count within xEdges; the label is centred between the span's outer
            // edges.
            float left = s.xEdges[col], right = s.xEdges[col + count];
            paint.TextAlign = SkiaSharp.SKTextAlign.Center;

            // Centred across the spanned columns and clipped to them.
            string[] lines = ReportCellText.CellLines(wraps: true, text);
            float ty0 = rowTop + (boxH - lines.Length * s.lineH) / 2f;

            s.canvas.Save();
            s.canvas.ClipRect(new SkiaSharp.SKRect(left, rowTop, right, rowTop + boxH));
            for (int i = 0; i < lines.Length; i++)
                DrawRich(s.canvas, lines[i], (left + right) / 2f, ty0 + i * s.lineH + s.lineOffset, paint);
            s.canvas.Restore();
        }

        /// <summary>The P value right-aligned before a bar: a track, a fill in the accent when significant, and a tick at the ink fraction.</summary>
        private static void DrawPValueCell(ref PaintState s, int col, float rowTop, double? pv, string text, bool screen)
        {
            float left = s.xEdges[col], w = s.layout.ColWidths[col];
            // The bar takes the allowance PValueBarAllowance reserves in each body cell.
            float barW = PBarWidth(s.f), gapW = PBarGap(s.f);
            // The bar ends hPad inside the column's right edge, and the value text ends gapW
            // before the bar.
            float barRight = left + w - s.hPad, tx = barRight - barW;
            float barH = s.f * 0.7f, barY = rowTop + (s.rowH - barH) / 2f;

            s.mono.TextAlign = SkiaSharp.SKTextAlign.Right;
            s.canvas.Save();
            // The clip stops at the gap, so a long value cannot run over the bar.
            s.canvas.ClipRect(new SkiaSharp.SKRect(left, rowTop, tx - gapW, rowTop + s.rowH));
            s.canvas.DrawText(ReportCellText.OneLine(text), tx - gapW, rowTop + (s.rowH - s.lineH) / 2f + s.lineOffset, s.mono);
            s.canvas.Restore();

            // Without a P value only the text is drawn.
            if (pv == null) return;
            EngineConstants.PValueGlyph(pv.Value, StratumTheme.DefaultAlpha, screen,
                out double hf, out double inkf, out int sig);
            float f0 = (float)hf, infe = (float)inkf;
            bool isSig = sig != 0;

            s.fill.IsAntialias = true;
            s.fill.Color = PBarTrack;
            // A pill-shaped track whose corner radius is half the bar height; at f 13 the bar is
            // 9.1 high.
            s.canvas.DrawRoundRect(new SkiaSharp.SKRect(tx, barY, tx + barW, barY + barH), barH / 2, barH / 2, s.fill);
            s.fill.Color = isSig ? PBarAccent : PBarSecondary;
            // At least 2 wide, so a tiny fill fraction still shows.
            float fillW = Math.Max(2f, barW * f0);
            s.canvas.DrawRoundRect(new SkiaSharp.SKRect(tx, barY, tx + fillW, barY + barH), barH / 2, barH / 2, s.fill);
            float lineH2 = s.f;
            float lineY = rowTop + (s.rowH - lineH2) / 2f;
            // A 1.2-wide tick, as tall as the font size, placed at the ink fraction of the bar's
            // width.
            float lineX = tx + barW * infe;
            s.fill.Color = PBarSecondary;
            s.canvas.DrawRect(new SkiaSharp.SKRect(lineX, lineY, lineX + 1.2f, lineY + lineH2), s.fill);
            // Antialiasing is turned back off on the shared fill paint after the bar is drawn.
            s.fill.IsAntialias = false;
        }

        private static float PBarWidth(float f)
            => (float)(EngineConstants.PValueBarWidth / 13.0) * f;
        private static float PBarGap(float f) => f * 0.5f;
    }
}
