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
