using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls
{
    // Face samples a table's layout needs: the advance of one "0" and the height of
    // a line. Cached — the face does not change between rows.
    internal static class ReportTableMetrics
    {
        internal const double HPadding = 8.0;
        internal const double VPadding = 3.0;
        internal const double WidthSlack = 1.0;

        // Width of the widest sort glyph at the header's reduced size.
        private static double SortGlyphWidth(double fontSize, double dpi)
        {
            // The header sort glyphs draw SemiBold at two below the header size, so width is
            // sampled the same way.
            var face = new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal,
                                    FontWeights.SemiBold, FontStretches.Normal);
            double width = 0;
            foreach (string g in ReportView.SortGlyphs)
                width = Math.Max(width, new FormattedText(
                    g, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, face,
                    Math.Max(1.0, fontSize - 2.0), Brushes.Black, dpi).Width);
            // WidthSlack absorbs rounding so the glyph never clips against its column.
            return width + WidthSlack;
        }

        /// <summary>
        /// The engine's measurement inputs for a table drawn at <paramref name="fontSize"/> on
        /// <paramref name="visual"/>'s display: paddings, line height, rule and bar allowances,
        /// and the measured widths of the header and row-label texts the facts name.
        /// </summary>
        internal static ReportTableGeometry.Metrics Metrics(ReportGeometryFacts facts, double fontSize, Visual visual)
        {
            double dpi = VisualTreeHelper.GetDpi(visual).PixelsPerDip;
            var sample = SampleFor(fontSize, dpi);
            var metrics = new ReportTableGeometry.Metrics
            {
                HPadding = HPadding,
                VPadding = VPadding,
                LineHeight = sample.LineHeight,
                RowDividerWidth = ReportView.RowRuleAllowance,
                PValueBarAllowance = EngineConstants.PValueBarWidth + fontSize * 0.5,
                HeaderChromeAllowance = ReportView.SortGlyphGap + SortGlyphWidth(fontSize, dpi)
                                        + ReportView.ColumnRuleWidth,
                MonospacedAdvance = sample.MonoAdvance,
                WidthSlack = WidthSlack,
                RowLabelWidths = new Dictionary<string, double>(StringComparer.Ordinal),
            };
            var regular = new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal,
                                       FontWeights.Normal, FontStretches.Normal);
            var emphasis = new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal,
                                        StratumTheme.ReportEmphasisWeight, FontStretches.Normal);
            double Width(string text, Typeface face) => new FormattedText(
                text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, face,
                fontSize, Brushes.Black, dpi).WidthIncludingTrailingWhitespace;
            // Headers draw in the emphasis weight; each distinct text is measured once.
            var texts = ReportTableGeometry.MeasuredTexts(facts, metrics.RowLabelLines);
            foreach (string header in texts.Header)
                metrics.HeaderWidths[header] = Width(header, emphasis);
            foreach (string label in texts.RowLabel)
                metrics.RowLabelWidths[label] = Width(label, emphasis);
            return metrics;
        }

        /// <summary>The face sample at this size and display scale, measured once.</summary>
        private static Sample SampleFor(double fontSize, double dpi)
        {
            lock (Samples)
            {
                if (Samples.TryGetValue((fontSize, dpi), out var cached)) return cached;
                var face = new Typeface(new FontFamily("Consolas"), FontStyles.Normal,
                                        FontWeights.Normal, FontStretches.Normal);
                var zero = new FormattedText("0", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                             face, fontSize, Brushes.Black, dpi);
                var body = new FormattedText("0", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                             new Typeface("Segoe UI"), fontSize, Brushes.Black, dpi);
                var sample = new Sample(zero.WidthIncludingTrailingWhitespace, body.Height);
                Samples[(fontSize, dpi)] = sample;
                return sample;
            }
        }

        private readonly struct Sample
        {
            public Sample(double monoAdvance, double lineHeight)
            { MonoAdvance = monoAdvance; LineHeight = lineHeight; }
            public double MonoAdvance { get; }
            public double LineHeight { get; }
        }
        /// <summary>
        /// Keyed by a pair of doubles, since the samples depend only on face size and scale, not on
        /// the row.
        /// </summary>
        private static readonly Dictionary<(double, double), Sample> Samples = new();
    }
}
