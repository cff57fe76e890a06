// SingleChartNotes.cs — notes interaction for single-chart panels. Attaches the note
// context menu, inline text edit, delete, and drag/resize of notes to a
// DisplayListChartView. Hit-testing and persistence live in ChartNotes; this class
// is the gesture handling for a single chart.
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using StratumWin.Charts;
using StratumWin.Native;

namespace StratumWin.Panels;

internal sealed partial class SingleChartNotes
{
    private readonly DisplayListChartView _chart;
    private readonly Canvas _overlay;
    private readonly Dataset _ds;
    private readonly string _analysisId;
    private readonly Func<bool> _chartShown;
    private readonly Func<(double x0, double y0, double w, double h)?> _plot;
    private readonly Action _changed;
    private readonly Func<bool>? _supportsLoupe;

    public SingleChartNotes(DisplayListChartView chart, Canvas overlay, Dataset ds, string analysisId,
        Func<bool> chartShown, Func<(double x0, double y0, double w, double h)?> plot, Action changed,
        Func<bool>? supportsLoupe = null, Action? wireBetween = null)
    {
        _chart = chart;
        _overlay = overlay;
        _ds = ds;
        _analysisId = analysisId;
        _chartShown = chartShown;
        _plot = plot;
        _changed = changed;
        _supportsLoupe = supportsLoupe;

        _chart.PreviewMouseLeftButtonDown += OnDown;
        _chart.EnableNoteUndo(ds, analysisId);                                   // per-note undo
        _chart.EnableNoteResize(() => _plot(), () => ds.GetStyleJson(analysisId, ""),
            s => ds.SetStyleJson(analysisId, "", s), _changed);                  // drag corner grips
        wireBetween?.Invoke();
        _chart.PreviewMouseMove += OnMove;
        _chart.PreviewMouseLeftButtonUp += OnUp;
        _chart.DragCaptureLost += OnUp;
        _chart.AnnotationDropped += AddAt;
    }

    // Route the chart's context menu. When it opens, the click point and the note
    // under it are recorded; the menu's actions act on that hit.
    private Point _menuPoint;
    public void AttachTo(ContextMenu menu)
    {
        menu.Opened += (_, _) =>
        {
            // The point is captured when the menu opens, not when an item is chosen, because the
            // mouse will be over the menu by then.
            _menuPoint = Mouse.GetPosition(_chart);
            _menuHit = HitTest(_menuPoint);
        };
        ChartNotes.AttachNoteMenu(menu,
            () => _chartShown() && ChartNotes.PlotContains(_plot(), _menuPoint, 4.0),
            // The menu reads the hit note; editing, deleting and committing write the style it
            // sits in.
            () => _menuHit is { } h && h.notes[h.i] is JsonObject n ? (h.i, n, h.notes) : null,
            AddAtMenuPoint, AddShapeAtMenuPoint,
            (_, notes, i) => BeginEdit(_menuHit.Value.style, notes, i),
            (notes, _, i) => Delete(notes, _menuHit.Value.style, i),
            _ => Commit(_menuHit.Value.style),
            _supportsLoupe,
            _supportsLoupe == null ? null : AddLoupeAtMenuPoint);
    }
    private (int i, JsonObject style, JsonArray notes)? _menuHit;

    // Index of the note being dragged; -1 when no drag is active.
    private int _dragging = -1;
    /// <summary>
    /// Also wired to DragCaptureLost, so losing capture ends a drag the same way as releasing the
    /// button.
    /// </summary>
    private void OnUp(object sender, MouseButtonEventArgs e)
    {
        if (_dragging < 0) return;
        // The drag state is cleared before _changed runs, so a second OnUp returns early and no
        // extra snapshot is taken.
        _dragging = -1; _dragStyle = null; _dragNotes = null;
        _chart.ReleaseMouseCapture();
        _changed();
        e.Handled = true;
    }

    // ----- Edit / delete ----------------------------------------------------

    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    private void BeginEdit(JsonObject style, JsonArray notes, int index)
    {
        if (!_chartShown() || _plot() is not { } p) return;
        if (index < 0 || index >= notes.Count || notes[index] is not JsonObject note) return;
        // Shapes carry no text, so no editor opens for them.
        if (ChartNotes.IsShape(note)) return;                                   // shapes have no text
        // Only one inline editor exists at a time; any earlier one is removed before this one is
        // added.
        RemoveEditor();
        var rect = ChartNotes.CardRect(note, p);
        var tb = new TextBox { Text = note["text"]?.GetValue<string>() ?? "",
            TextAlignment = TextAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center, FontSize = ChartNotes.FontSize(note) };
        ChartNotes.ConfigureNoteEditor(tb, rect, _overlay);
        // Enter, Escape and focus loss can all fire for one edit; done makes sure only the first
        // of them takes effect.
        bool done = false;
        void Commit(bool commit)
        {
            if (done) return; done = true;
            if (commit)
            {
                // note is the live object inside notes, which is part of style, so serializing
                // style picks up the new text.
                note["text"] = tb.Text;                                            // value edit: live JsonObject in notes
                _ds.SetStyleJson(_analysisId, "", style.ToJsonString());
            }
            RemoveEditor(); _chart.InvalidateVisual();
            // _changed runs only on commit, so one edit makes one undo snapshot and a cancel makes
            // none.
            if (commit) _changed(); // single undoable snapshot for this edit
        }
        tb.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) { Commit(true); e.Handled = true; }
            else if (e.Key == Key.Escape) { Commit(false); e.Handled = true; }
        };
        // Clicking away keeps the typed text, the same as pressing Enter.
        tb.LostFocus += (_, _) => Commit(true);
        _overlay.Children.Add(tb);
        _editor = tb;
        // Focus is deferred until Loaded, because a TextBox that is not yet in the visual tree
        // cannot take focus.
        tb.Loaded += (_, _) => { tb.Focus(); tb.SelectAll(); };
    }
    private TextBox? _editor;
    private void RemoveEditor() { if (_editor != null) { _overlay.Children.Remove(_editor); _editor = null; } }

    private void Delete(JsonArray notes, JsonObject style, int index)
    {
        // The index comes from the menu hit, taken when the menu opened.
        notes.RemoveAt(index);
        Commit(style);
    }

    /// <summary>
    /// Writes the whole style back to the dataset, redraws, then reports one change for undo.
    /// </summary>
    private void Commit(JsonObject style)
    {
        _ds.SetStyleJson(_analysisId, "", style.ToJsonString());
        _chart.InvalidateVisual();
        _changed();
    }

    // ----- drag / resize / undo -------------------------------------------
    private JsonObject? _dragStyle;
    private JsonArray? _dragNotes;
    private (double x0, double y0, double w, double h) _dragPlot;
    private (double X, double Y) _dragStartFrac;
    private (double X, double Y) _dragOrigAnchor;
    private (double X, double Y)? _dragOrigCorner;
}
