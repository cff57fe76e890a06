using System;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;

namespace StratumWin.Panels
{
    // Where notes sit on the plot: a label's card, a shape's rect, and the inline editor over a card.
    public static partial class ChartNotes
    {
        // Room between a label's text and its card edge.
        private const double CardPadding = 6;

        // The narrowest inline editor, so a short label still has room to type.
        private const double MinEditorWidth = 80;

        /// <summary>
        /// Whether the point is on the plot, widened by slack on every side; false without a plot.
        /// </summary>
        public static bool PlotContains((double x0, double y0, double w, double h)? plot, Point p, double slack)
            => plot is { } r && p.X >= r.x0 - slack && p.X <= r.x0 + r.w + slack
               && p.Y >= r.y0 - slack && p.Y <= r.y0 + r.h + slack;

        /// <summary>A shape's rect: between its anchor and its corner, either way round.</summary>
        public static Rect ShapeRect(JsonObject note, (double left, double top, double plotW, double plotH) plot)
        {
            var (ax, ay) = Anchor(note);
            var (cx, cy) = Corner(note);
            return new Rect(new Point(plot.left + ax * plot.plotW, plot.top + ay * plot.plotH),
                new Point(plot.left + cx * plot.plotW, plot.top + cy * plot.plotH));
        }

        /// <summary>A label's card: its text measured at the note's size, padded, centred on the anchor.</summary>
        public static Rect CardRect(JsonObject note, (double left, double top, double plotW, double plotH) plot)
        {
            var (ax, ay) = Anchor(note);
            var (w, h) = MeasureText(note["text"]?.GetValue<string>() ?? "", FontSize(note));
            w += 2 * CardPadding;
            h += 2 * CardPadding;
            return new Rect(plot.left + ax * plot.plotW - w / 2, plot.top + ay * plot.plotH - h / 2, w, h);
        }

        /// <summary>Whether the note is pinned to data through a target.</summary>
        public static bool Touches(JsonObject note)
            => note["target"] is JsonObject;

        /// <summary>
        /// Lays the inline editor over the card, at least MinEditorWidth wide, kept inside the overlay.
        /// </summary>
        public static void ConfigureNoteEditor(TextBox editor, Rect card, Canvas overlay)
        {
            editor.Width = Math.Max(card.Width, MinEditorWidth);
            editor.Height = card.Height;
            double left = card.X - (editor.Width - card.Width) / 2;
            Canvas.SetLeft(editor, Math.Clamp(left, 0, Math.Max(0, overlay.ActualWidth - editor.Width)));
            Canvas.SetTop(editor, Math.Clamp(card.Y, 0, Math.Max(0, overlay.ActualHeight - editor.Height)));
        }

        // The text's advance width and line height in the faces the chart draws with.
        private static (double w, double h) MeasureText(string text, double size)
        {
            var utf8 = Marshal.StringToCoTaskMemUTF8(text);
            try
            {
                DisplayListReplayer.Measure(utf8, size, 0, 0, out _, out _, out var w, out var h);
                return (w, h);
            }
            finally { Marshal.FreeCoTaskMem(utf8); }
        }
    }
}
