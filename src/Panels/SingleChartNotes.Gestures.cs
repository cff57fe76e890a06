using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Input;

namespace StratumWin.Panels;

// Adding notes (from the menu or a dropped chip), hit-testing them, and dragging them.
internal sealed partial class SingleChartNotes
{
    // Half the side of a new highlight, as a fraction of the plot.
    private const double ShapeHalf = 0.1;

    // How far outside a note's rect a press still hits it.
    private const double HitSlack = 3;

    private JsonObject ReadStyle() =>
        JsonNode.Parse(_ds.GetStyleJson(_analysisId, "") is { Length: > 0 } s ? s : "{}") as JsonObject ?? new JsonObject();

    private static JsonArray NotesOf(JsonObject style)
    {
        if (style["notes"] is JsonArray notes) return notes;
        var created = new JsonArray();
        style["notes"] = created;
        return created;
    }

    /// <summary>The point as fractions of the plot, clamped to it.</summary>
    private static (double X, double Y) Fraction(Point p, (double x0, double y0, double w, double h) plot) =>
        (plot.w > 0 ? Clamp01((p.X - plot.x0) / plot.w) : 0.5, plot.h > 0 ? Clamp01((p.Y - plot.y0) / plot.h) : 0.5);

    /// <summary>
    /// The topmost note under the point, with the style and list it sits in; null when the chart
    /// is not shown or no note is hit.
    /// </summary>
    private (int i, JsonObject style, JsonArray notes)? HitTest(Point p)
    {
        if (!_chartShown() || _plot() is not { } plot) return null;
        var style = ReadStyle();
        if (style["notes"] is not JsonArray notes) return null;
        for (int i = notes.Count - 1; i >= 0; i--)
        {
            if (notes[i] is not JsonObject note) continue;
            var rect = ChartNotes.HitRect(note, plot);
            rect.Inflate(HitSlack, HitSlack);
            if (rect.Contains(p)) return (i, style, notes);
        }
        return null;
    }

    /// <summary>A press on a note starts dragging it; a double-click on a label edits its text.</summary>
    private void OnDown(object sender, MouseButtonEventArgs e)
    {
        // A press the chart already took (a grip, the rows line) is left to it.
        if (e.Handled || _plot() is not { } plot || HitTest(e.GetPosition(_chart)) is not { } hit) return;
        if (hit.notes[hit.i] is not JsonObject note) return;
        if (e.ClickCount == 2)
        {
            BeginEdit(hit.style, hit.notes, hit.i);
            e.Handled = true;
            return;
        }
        _dragging = hit.i;
        _dragStyle = hit.style;
        _dragNotes = hit.notes;
        _dragPlot = plot;
        _dragStartFrac = Fraction(e.GetPosition(_chart), plot);
        _dragOrigAnchor = ChartNotes.Anchor(note);
        _dragOrigCorner = ChartNotes.IsShape(note) ? ChartNotes.Corner(note) : null;
        _chart.CaptureMouse();
        e.Handled = true;
    }

    /// <summary>Moves the dragged note (a shape with its corner) by the pointer's travel, written live.</summary>
    private void OnMove(object sender, MouseEventArgs e)
    {
        if (_dragging < 0 || _dragStyle is null || _dragNotes is null) return;
        if (_dragging >= _dragNotes.Count || _dragNotes[_dragging] is not JsonObject note) return;
        var now = Fraction(e.GetPosition(_chart), _dragPlot);
        double dx = now.X - _dragStartFrac.X, dy = now.Y - _dragStartFrac.Y;
        ChartNotes.SetAnchor(note, Clamp01(_dragOrigAnchor.X + dx), Clamp01(_dragOrigAnchor.Y + dy));
        if (_dragOrigCorner is { } corner)
            ChartNotes.SetCorner(note, Clamp01(corner.X + dx), Clamp01(corner.Y + dy));
        _ds.SetStyleJson(_analysisId, "", _dragStyle.ToJsonString());
        _chart.InvalidateVisual();
        e.Handled = true;
    }

    /// <summary>A chip dropped on the chart: a note, a highlight, or an annotation kind.</summary>
    private void AddAt(string kind, Point p)
    {
        switch (kind)
        {
            case "note": AddNote(p); break;
            case "rectangle":
            case "ellipse": AddShape(kind, p); break;
            default: StampAnnotation(kind, p); break;
        }
    }

    private void AddAtMenuPoint() => AddNote(_menuPoint);

    private void AddShapeAtMenuPoint(string shape) => AddShape(shape, _menuPoint);

    private void AddLoupeAtMenuPoint() => AddShape("loupe", _menuPoint);

    /// <summary>A label at the point, opened for its text at once.</summary>
    private void AddNote(Point p)
    {
        if (!_chartShown() || _plot() is not { } plot) return;
        var style = ReadStyle();
        var notes = NotesOf(style);
        var (fx, fy) = Fraction(p, plot);
        var note = new JsonObject { ["text"] = Loc.T("Note") };
        ChartNotes.SetAnchor(note, fx, fy);
        notes.Add(note);
        Commit(style);
        BeginEdit(style, notes, notes.Count - 1);
    }

    /// <summary>A highlight (or a loupe's region) centred on the point.</summary>
    private void AddShape(string shape, Point p)
    {
        if (!_chartShown() || _plot() is not { } plot) return;
        var style = ReadStyle();
        var (fx, fy) = Fraction(p, plot);
        var note = new JsonObject { ["shape"] = shape };
        ChartNotes.SetAnchor(note, Clamp01(fx - ShapeHalf), Clamp01(fy - ShapeHalf));
        ChartNotes.SetCorner(note, Clamp01(fx + ShapeHalf), Clamp01(fy + ShapeHalf));
        NotesOf(style).Add(note);
        Commit(style);
    }

    /// <summary>An annotation kind dropped on the chart: shown, anchored where it was dropped.</summary>
    private void StampAnnotation(string kind, Point p)
    {
        if (!_chartShown() || _plot() is not { } plot) return;
        var style = ReadStyle();
        if (style["annotations"] is not JsonObject all) style["annotations"] = all = new JsonObject();
        if (all[kind] is not JsonObject ann) all[kind] = ann = new JsonObject();
        var (fx, fy) = Fraction(p, plot);
        ann["visible"] = true;
        ChartNotes.SetAnchor(ann, fx, fy);
        Commit(style);
    }
}
