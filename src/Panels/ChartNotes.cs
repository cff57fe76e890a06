using System;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;

namespace StratumWin.Panels
{
    // Editor-only note construction + hit testing, shared by the journal and the
    // optimizer charts. The cross-platform attribute vocabulary (label, fontSize,
    // color, bg, target anchor/corner/inset, arrow to, shape) lives in stratum.json
    // and is read/painted by stratum-core / Skia, not here. No Addin/strategy dependency.
    public static partial class ChartNotes
    {
        // The note baseline font comes from the core (chart.notes.baseFontSize)
        // so the hit rect tracks the renderer on every platform.
        public static double BaseFontSize => StratumNative.NoteBaseFontSize();

        // Per-note label size in points (chart.notes.fontSize). A note without a
        // positive size falls back to the baseline size.
        public static double FontSize(JsonObject note)
        {
            // A missing, non-numeric, zero or negative fontSize all fall back to the baseline, so
            // a saved 0 never yields an invisible label.
            return note["fontSize"] is JsonValue v && v.TryGetValue<double>(out var d) && d > 0 ? d : BaseFontSize;
        }

        public static bool IsLoupe(JsonObject note)
            => note["shape"]?.GetValue<string>() == "loupe";

        public static bool IsShape(JsonObject note)
        {
            var s = note["shape"]?.GetValue<string>();
            // Only these three shape values count as shapes; any other or missing shape value
            // makes the note a label.
            return s == "rectangle" || s == "ellipse" || s == "loupe";
        }

        public static (double x, double y) Anchor(JsonObject note)
            => Pair(note, "anchor", (0.5, 0.5));

        /// <summary>
        /// A shape without a corner collapses onto its anchor, giving a zero-size rect rather than
        /// an error.
        /// </summary>
        public static (double x, double y) Corner(JsonObject note)
            => Pair(note, "corner", Anchor(note));

        private static (double x, double y) Pair(JsonObject note, string key, (double x, double y) fallback)
        {
            // Anything but a two-element array with both entries present falls back, so a
            // malformed pair never throws here.
            if (note[key] is JsonArray a && a.Count == 2 && a[0] != null && a[1] != null)
                return (a[0].GetValue<double>(), a[1].GetValue<double>());
            return fallback;
        }

        public static void SetAnchor(JsonObject note, double fx, double fy)
            => note["anchor"] = new JsonArray(fx, fy);

        public static void SetCorner(JsonObject note, double fx, double fy)
            => note["corner"] = new JsonArray(fx, fy);

        /// <summary>
        /// A note with no arrowTo points at its own anchor, so arrow drawing needs no special case.
        /// </summary>
        public static (double x, double y) ArrowTarget(JsonObject note)
            => Pair(note, "arrowTo", Anchor(note));

        public static void SetArrow(JsonObject note, double fx, double fy)
            => note["arrowTo"] = new JsonArray(fx, fy);

        public static bool IsLabel(JsonObject note)
            => !IsShape(note);

        /// <summary>
        /// Only the presence of the array counts; its contents are not checked.
        /// </summary>
        public static bool HasArrow(JsonObject note)
            => note["arrowTo"] is JsonArray;

        // Shared "note here" menu attachment (journal + optimizer). The caller resolves
        // where the right-click landed (a hit note, or the data-space point under the
        // cursor) and supplies the data-space add/edit/delete/commit operations; onChart
        // gates the Add items. supportsLoupe (default off) adds a zoom-loupe item when
        // the caller can position one on its chart's plot.
        public static void AttachNoteMenu(System.Windows.Controls.ContextMenu menu,
            Func<bool> onChart, Func<(int i, JsonObject note, JsonArray notes)?> hit,
            Action addNoteHere, Action<string> addShape, Action<JsonObject, JsonArray, int> editNote,
            Action<JsonArray, JsonObject, int> deleteNote, Action<JsonObject> commit,
            Func<bool> supportsLoupe = null, Action addLoupe = null)
        {
            MenuItem addNote = new MenuItem { Header = Loc.T("Add Note Here") };
            addNote.Click += (_, _) => addNoteHere();

            MenuItem addRect = new MenuItem { Header = Loc.T("Add Rectangle Highlight") };
            addRect.Click += (_, _) => addShape("rectangle");

            MenuItem addOval = new MenuItem { Header = Loc.T("Add Oval Highlight") };
            addOval.Click += (_, _) => addShape("ellipse");

            MenuItem addLoupeItem = null;
            if (supportsLoupe != null && addLoupe != null)
            {
                addLoupeItem = new MenuItem { Header = Loc.T("Add Zoom Loupe") };
                addLoupeItem.Click += (_, _) => addLoupe();
            }

            MenuItem editNoteItem = new MenuItem { Header = Loc.T("Edit Note") };
            editNoteItem.Click += (_, _) =>
            {
                // The hit is resolved again on click instead of reusing the one from Opened, so
                // the action targets whatever is under the cursor now.
                var h = hit();
                if (h is { } sel) editNote(sel.note, sel.notes, sel.i);
            };

            MenuItem arrowItem = new MenuItem { Header = Loc.T("Add Arrow") };
            arrowItem.Click += (_, _) =>
            {
                var h = hit();
                if (h is { } sel)
                {
                    // A new arrow starts at the bottom-right corner (1.0, 1.0) and is committed at
                    // once so the change persists without an edit dialog.
                    ChartNotes.SetArrow(sel.note, 1.0, 1.0);
                    commit(sel.note);
                }
            };

            MenuItem deleteItem = new MenuItem { Header = Loc.T("Delete Note") };
            deleteItem.Click += (_, _) =>
            {
                var h = hit();
                if (h is { } sel) deleteNote(sel.notes, sel.note, sel.i);
            };

            // A separator already at the end of the menu is captured before the note items are
            // appended, so it can be hidden along with them.
            var leadSeparator = menu.Items.Count > 0 ? menu.Items[menu.Items.Count - 1] as System.Windows.Controls.Separator : null;
            menu.Items.Add(addNote);
            menu.Items.Add(addRect);
            menu.Items.Add(addOval);
            if (addLoupeItem != null) menu.Items.Add(addLoupeItem);
            menu.Items.Add(editNoteItem);
            menu.Items.Add(arrowItem);
            menu.Items.Add(deleteItem);
            // The first assignments to edit and arrow visibility are overwritten below; the later
            // lines decide what shows.
            menu.Opened += (_, _) =>
            {
                bool onC = onChart();
                var h = onC ? hit() : null;
                bool editable = h is { } sel && !ChartNotes.IsLabel(sel.note);
                bool touchesData = h is { } sel2 && ChartNotes.Touches(sel2.note);
                // The separator shows only when some note item can show, avoiding a dangling
                // divider.
                if (leadSeparator != null) leadSeparator.Visibility = (onC || h != null) ? Visibility.Visible : Visibility.Collapsed;
                addNote.Visibility = deleteItem.Visibility = editNoteItem.Visibility = arrowItem.Visibility = onC ? Visibility.Visible : Visibility.Collapsed;
                // supportsLoupe is queried on every open, since the plot's ability to host a loupe
                // can change.
                if (addLoupeItem != null) addLoupeItem.Visibility = onC && supportsLoupe() ? Visibility.Visible : Visibility.Collapsed;
                // Highlight items show on the chart, or when the hit is a shape without an inset
                // rect.
                addRect.Visibility = addOval.Visibility = (onC || (h is { } sel3 && !ChartNotes.IsLabel(sel3.note) && !ChartNotes.HasInsetRect(sel3.note))) ? Visibility.Visible : Visibility.Collapsed;
                // Edit and Add Arrow show only for labels or notes that already carry an arrow.
                editNoteItem.Visibility = arrowItem.Visibility = h is { } sel4 && (ChartNotes.IsLabel(sel4.note) || ChartNotes.HasArrow(sel4.note)) ? Visibility.Visible : Visibility.Collapsed;
                // Edit Note opens a hit label's editor; Add Arrow gives a hit label without an
                // arrow one.
                editNoteItem.IsEnabled = h is { } sel5 && ChartNotes.IsLabel(sel5.note);
                arrowItem.IsEnabled = h is { } sel6 && ChartNotes.IsLabel(sel6.note) && !ChartNotes.HasArrow(sel6.note);
                // Delete needs a hit: a shape always, a label only when it touches no data.
                deleteItem.IsEnabled = h != null && (editable || !touchesData);
            };
        }

        public static bool HasInsetRect(JsonObject note)
            => note["insetAnchor"] is JsonArray && note["insetCorner"] is JsonArray;

        // A shape hit bounds its shape; a label hit bounds its card.
        public static Rect HitRect(JsonObject note, (double left, double top, double plotW, double plotH) plot)
            => IsShape(note) ? ShapeRect(note, plot) : CardRect(note, plot);
    }
}
