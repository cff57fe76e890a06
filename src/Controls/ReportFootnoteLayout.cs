/*
 * Lays out a report table's footnotes. It derives the note font size and spacing from the report's
 * font size, then word-wraps each note to a given width using a caller-supplied text measure.
 * Measure builds a Block from the wrapped notes and sums its height. Wrap breaks a note at spaces,
 * and when one word alone is too wide it cuts the word at the longest prefix FitChars finds that
 * fits.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace StratumWin.Controls
{
    // Footnote layout, shared by every renderer of a report table.
    public static partial class ReportFootnoteLayout
    {
        public const float FontSizeRatio = 0.9166667f; // of the report's font size
        public const float LineHeightRatio = 1.35f; // line advance, of that size
        public const float GapAboveRatio = 0.60f;   // between the table and its notes
        public const float NoteSpacingRatio = 0.35f;

        /// <summary>
        /// Never below 5, so small report sizes still give readable notes.
        /// </summary>
        public static float FontSize(float reportFontSize)
            => Math.Max(5f, reportFontSize * FontSizeRatio);

        // Wraps every note at the table's width. Without a measure each note stays
        // on one line.
        public static Block Measure(IReadOnlyList<string>? notes, float width, float reportFontSize,
                                    Func<string, float>? measure)
        {
            float fs = FontSize(reportFontSize);
            var b = new Block { FontSize = fs, LineHeight = fs * LineHeightRatio,
                                GapAbove = fs * GapAboveRatio, NoteSpacing = fs * NoteSpacingRatio };
            // With no notes the block keeps its derived sizes but holds no lines, so Height stays
            // 0 and IsEmpty is true.
            if (notes == null || notes.Count == 0) return b;
            foreach (string n in notes) b.Notes.Add(Wrap(n, width, measure));
            // Example: at a report size of 12 the notes are about 11, so two notes of one and two
            // lines give 6.6 + 3 × 14.85 + 3.85 = 55.
            b.Height = b.GapAbove + b.LineCount * b.LineHeight
                     + (b.Notes.Count - 1) * b.NoteSpacing;
            return b;
        }

        public static List<string> Wrap(string? text, float width, Func<string, float>? measure)
        {
            var lines = new List<string>();
            string t = (text ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ').Trim();
            // An empty or blank note still yields one empty line, so it keeps its place in the
            // block.
            if (t.Length == 0) { lines.Add(string.Empty); return lines; }
            if (measure == null || width <= 0) { lines.Add(t); return lines; }

            var cur = new StringBuilder();
            foreach (string word in t.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string trial = cur.Length == 0 ? word : cur + " " + word;
                if (measure(trial) <= width) { cur.Clear(); cur.Append(trial); continue; }
                // The line so far is flushed first. The word then stays whole if it fits, or is
                // cut at FitChars prefix ends while it has more than one text element and is still
                // too wide; the last piece opens the next line.
                if (cur.Length > 0) { lines.Add(cur.ToString()); cur.Clear(); }
                string rest = word;
                while (TextElements.Ends(rest).Length > 1 && measure(rest) > width)
                {
                    int n = FitChars(rest, width, measure);
                    lines.Add(rest.Substring(0, n));
                    rest = rest.Substring(n);
                }
                cur.Append(rest);
            }
            if (cur.Length > 0) lines.Add(cur.ToString());
            if (lines.Count == 0) lines.Add(t);
            return lines;
        }

        private static int FitChars(string s, float width, Func<string, float> measure)
        {
            var ends = TextElements.Ends(s);
            int lo = 0, hi = ends.Length - 1;
            while (lo < hi)
            {
                int mid = lo + (hi - lo + 1) / 2;
                if (measure(s.Substring(0, ends[mid])) <= width) lo = mid; else hi = mid - 1;
            }
            // Binary search for the last element end whose prefix fits. If none fits, lo stays 0
            // and the first element's end comes back, so each cut takes at least one element.
            return ends[lo];
        }

        public sealed partial class Block
        {
            public float FontSize, LineHeight, GapAbove, NoteSpacing, Height;
            public List<List<string>> Notes = new();
            public bool IsEmpty => Notes.Count == 0;

            /// <summary>Wrapped lines over every note.</summary>
            public int LineCount
            {
                get { int n = 0; foreach (var note in Notes) n += note.Count; return n; }
            }
        }
    }
}
