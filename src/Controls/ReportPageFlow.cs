/*
 * Splits a report's sections across pages of a fixed content height. Each section places its
 * label, header and as many rows as fit, then continues on new pages with the label and header
 * repeated, and its footnotes go under its last rows. Flow walks the sections in order while
 * tracking the current page and the y where the next block starts. A finished section advances y
 * past its footnotes plus the gap.
 */
using System.Collections.Generic;

namespace StratumWin.Controls
{
    // How a report's tables divide between pages.
    public static class ReportPageFlow
    {
        // When fewer rows than this fit, a section that fits whole on a fresh page
        // moves there instead of stranding a few rows.
        public const int MinRowsToLeaveBehind = 3;

        public sealed class SectionMetrics
        {
            public int RowCount;
            public float RowHeight = 1; // never 0: the division below needs a divisor
            public float LabelHeight;
            public float HeaderHeight;
            public float FootnoteHeight;
        }

        // One run of a section's rows placed on a page.
        public sealed class Block
        {
            public int Section;
            public int Start;
            public int Count;
            public bool Label, Footnotes;
            public float Y;
            public float NotesTop, Bottom;
        }

        public static List<List<Block>> Flow(
            IReadOnlyList<SectionMetrics> sections, float contentHeight,
            float firstPageReserve = 0f, float gap = 0f)
        {
            float content = System.Math.Max(1f, contentHeight);
            var pages = new List<List<Block>>();
            var cur = new List<Block>();
            // Only the first page is offset by the reserve; NewPage resets y to 0.
            float y = System.Math.Max(0f, firstPageReserve);

            void NewPage() { pages.Add(cur); cur = new List<Block>(); y = 0f; }

            for (int s = 0; s < (sections != null ? sections.Count : 0); s++)
            {
                var sec = sections[s];
                int rows = System.Math.Max(0, sec.RowCount);
                float rowH = System.Math.Max(0.001f, sec.RowHeight);
                float foot = System.Math.Max(0f, sec.FootnoteHeight);
                int next = 0;

                while (true)
                {
                    float label = System.Math.Max(0f, sec.LabelHeight);
                    float y0 = y;
                    float notesTop = y0 + label + System.Math.Max(0f, sec.HeaderHeight);
                    int remaining = rows - next;
                    bool pageEmpty = cur.Count == 0;
                    // Rows that fit below the header, counted first without and then with room for
                    // the footnotes.
                    int fitWithNotes = (int)System.Math.Floor((content - notesTop) / rowH);
                    int fitBare = (int)System.Math.Floor((content - notesTop - foot) / rowH);

                    if (rows == 0)
                    {
                        // A section with no rows is a single block of label, header and notes. It
                        // moves to a fresh page when it overflows, but on an empty page it is
                        // placed anyway.
                        if (!pageEmpty && content - notesTop - foot < 0) { NewPage(); continue; }
                        cur.Add(new Block { Section = s, Start = 0, Count = 0, Label = true, Footnotes = true,
                                            Y = y0, NotesTop = notesTop, Bottom = notesTop + foot });
                        y = notesTop + foot + gap;
                        break;
                    }
                    // Example: content 100, y 80, label and header 5 each and rows 5 high leave
                    // room for 2 rows. With 4 rows left and notes of 8, the whole section needs 38
                    // and fits a fresh page, so it moves there.
                    if (!pageEmpty && remaining > fitWithNotes
                        && fitWithNotes < MinRowsToLeaveBehind
                        && label + System.Math.Max(0f, sec.HeaderHeight) + remaining * rowH + foot <= content)
                    {
                        NewPage();
                        continue;
                    }

                    int take = System.Math.Min(fitWithNotes, remaining);
                    bool done = take >= remaining;
                    // If the rows would finish here but their notes would not fit below them, only
                    // the rows that leave room for the notes stay. The rest carry the notes to the
                    // next page.
                    if (done && take > fitBare && fitBare >= 1) { take = fitBare; done = false; }

                    if (take <= 0 || (done && fitBare <= 0))
                    {
                        if (!pageEmpty) { NewPage(); continue; }
                        // On an empty page at least one row is placed even if it overflows, so the
                        // loop always advances.
                        take = System.Math.Max(1, System.Math.Min(take, remaining));
                        done = take >= remaining;
                    }

                    float boxBottom = notesTop + take * rowH;
                    cur.Add(new Block { Section = s, Start = next, Count = take, Label = true, Footnotes = done,
                                        Y = y0, NotesTop = boxBottom, Bottom = boxBottom + (done ? foot : 0) });
                    next += take;
                    if (done) { y = boxBottom + foot + gap; break; }
                    NewPage();
                }
            }
            if (cur.Count > 0) pages.Add(cur);
            if (pages.Count == 0) pages.Add(new List<Block>());
            return pages;
        }
    }
}
