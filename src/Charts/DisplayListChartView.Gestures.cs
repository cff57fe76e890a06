/*
 * Routes the chart's mouse input into one of several modes: dragging a placed label, moving or
 * resizing a loupe panel, dragging a note's grip, drawing a select or zoom box, or showing a
 * delayed hover tooltip. The press handlers each start one mode by setting its field (_labelDrag,
 * _loupeNote, _resizeIndex, _dragging) and capturing the mouse. The move handler feeds only the
 * first active mode, and the release handler ends it, always clearing the mode's state before
 * releasing capture. Row marks and labels go through the engine callback _markGesture, box
 * releases through the native PressRelease call, and the right-click menu is built from the
 * marking dataset's commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SkiaSharp;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Charts;

public partial class DisplayListChartView
{
    /// <summary>
    /// Property names match regardless of case, and enums are read as camelCase strings, so a reply
    /// field such as "kind": "zoom" becomes PressKind.Zoom in the outcome.
    /// </summary>
    private static readonly JsonSerializerOptions PressJson = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) },
    };

    /// <summary>One row-mark gesture on the drawn chart; no gesture, or a failing one, marks nothing.</summary>
    private RowMarkReply Gesture(int op, double x0, double y0, double x1, double y1)
    {
        // Passes the current ActualWidth and ActualHeight so the engine hit-tests against the size
        // the chart is drawn at now.
        if (_markGesture is null) return RowMarkReply.None;
        // A null reply and any exception both become RowMarkReply.None, so callers read .Label,
        // .Changed or .Rows without checking for null.
        try { return _markGesture(ActualWidth, ActualHeight, op, x0, y0, x1, y1) ?? RowMarkReply.None; }
        catch { return RowMarkReply.None; }
    }

    // ── Hover and drags in progress ─────────────────────────────────

    private void OnMouseMoveTooltip(object sender, MouseEventArgs e)
    {
        var p = e.GetPosition(this);
        // The modes are checked in a fixed order: label drag, loupe, note grip, then marquee. The
        // first active one takes the move, and hover runs only when none is active.
        if (_labelDrag is not null) { FinishLabelDrag(p, LabelPhaseLive); return; }
        if (_loupeNote is not null) { DragLoupe(p); return; }
        if (_resizeIndex >= 0) { DragNoteHandle(p); return; }
        if (_dragging)
        {
            _dragCurX = p.X;
            _dragCurY = p.Y;
            InvalidateTooltipOverlay();
            return;
        }
        HoverNoteHandle(p);
        // While the left button is down, no hover tip is shown, even before a press has claimed a
        // mode.
        if (_hitTester is null || e.LeftButton == MouseButtonState.Pressed) { ClearHover(); return; }
        List<TooltipRow> rows;
        // If the hit tester throws or returns null, that counts as no rows, which hides any tip.
        try { rows = _hitTester(p.X, p.Y, ActualWidth, ActualHeight) ?? []; }
        catch { rows = []; }
        if (rows.Count == 0) { ClearHover(); return; }
        // Each row becomes Label, tab, Value, and the rows are joined with newlines. For example,
        // rows (X,3) and (Y,5) give "X\t3\nY\t5", so two hovers match only when all their rows are
        // identical.
        var key = string.Join("\n", rows.Select(r => r.Label + "\t" + r.Value));
        // The same rows keep the shown tip where it is, or keep waiting for the delay.
        if (key == _shownKey || key == _pendingKey) return;
        // A different set of rows hides the tip already shown straight away, rather than leaving
        // it up while the new tip waits.
        if (_hoverRows is not null)
        {
            _hoverRows = null;
            _shownKey = null;
            ClearNativeTip();
            InvalidateTooltipOverlay();
        }
        _pendingRows = rows;
        _pendingPos = p;
        _pendingKey = key;
        // Stopping before starting restarts the delay, so the new rows wait the full interval from
        // this move.
        _hoverTimer.Stop();
        _hoverTimer.Start();
    }

    private void OnMouseLeaveTooltip(object sender, MouseEventArgs e)
    {
        // A drag that leaves the element keeps its capture and its state.
        if (_dragging || _labelDrag is not null || _loupeNote is not null || _resizeIndex >= 0) return;
        // Leaving the element also drops any grip highlight and the cursor shape it set.
        ClearHover();
        if (_noteHandle is null) return;
        _noteHandle = null;
        Cursor = null;
        InvalidateTooltipOverlay();
    }

    // ── Marquee, zoom, reveal and label press ───────────────────────

    private void OnMarqueeDown(object sender, MouseButtonEventArgs e)
    {
        // A press that an earlier handler has already claimed, such as a note grip press, is left
        // alone.
        if (e.Handled) return;
        var p = e.GetPosition(this);
        Focus();
        bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
        bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        // A single Ctrl-click on a reveal target jumps to the datasheet. It wins over label drags
        // and the marquee.
        if (ctrl && e.ClickCount == 1 && _revealHit?.Invoke(p) is { } target)
        {
            RevealInDatasheet(this, target);
            e.Handled = true;
            return;
        }
        // A zero-size box at the press point asks the engine which label, if any, lies under the
        // pointer.
        var label = _markGesture is null ? null : Gesture(RowMarkOp.LabelAt, p.X, p.Y, p.X, p.Y).Label;
        bool selects = EnableMarquee && _markGesture is not null;
        // ChartPressRoute.For picks the route from these flags. A route the switch does not match
        // leaves the press unhandled and starts no drag.
        int route = ChartPressRoute.For(label is not null, selects, ZoomWired, shift, ctrl, e.ClickCount);
        switch (route)
        {
            case ChartPressRoute.DragLabel when label is not null:
                BeginLabelDrag(label, p);
                e.Handled = true;
                break;
            case ChartPressRoute.ResetZoom:
                ResetZoom();
                e.Handled = true;
                break;
            case ChartPressRoute.Select or ChartPressRoute.SelectOrZoom or ChartPressRoute.Zoom:
                _pressRoute = route;
                // The geometry is read at the press, against the frame the box is drawn on.
                _pressGeometry = route == ChartPressRoute.Select ? "" : CurrentZoomGeometry();
                _dragging = true;
                _dragStartX = _dragCurX = p.X;
                _dragStartY = _dragCurY = p.Y;
                ClearHover();
                // Capturing the mouse keeps moves and the release arriving here even when the
                // pointer leaves the chart during the drag.
                CaptureMouse();
                e.Handled = true;
                break;
        }
    }

    private void OnMarqueeUp(object sender, MouseButtonEventArgs e)
    {
        var p = e.GetPosition(this);
        if (_labelDrag is not null)
        {
            FinishLabelDrag(p, LabelPhaseCommit);
            e.Handled = true;
            return;
        }
        if (_loupeNote is not null || _resizeIndex >= 0)
        {
            EndNoteEdit();
            e.Handled = true;
            return;
        }
        if (!_dragging) return;
        // The route and geometry are copied first, because the fields are reset just below.
        int route = _pressRoute;
        string geometry = _pressGeometry;
        // Cleared before the capture goes, so the capture-lost path finds no drag to cancel.
        _dragging = false;
        _pressRoute = 0;
        _pressGeometry = "";
        if (IsMouseCaptured) ReleaseMouseCapture();
        e.Handled = true;
        // The start point comes from the press, but the end point and modifier keys come from the
        // release. For a SelectOrZoom route, the engine's outcome decides which one applies.
        var outcome = PressRelease(route, _dragStartX, _dragStartY, p.X, p.Y,
            (Keyboard.Modifiers & ModifierKeys.Shift) != 0, (Keyboard.Modifiers & ModifierKeys.Control) != 0);
        // If a selection gesture changes no rows, it falls through to the overlay repaint at the
        // end, which only removes the box.
        if (outcome.Kind == PressKind.Select && _markGesture is not null)
        {
            if (Gesture(outcome.Op, outcome.X0, outcome.Y0, outcome.X1, outcome.Y1).Changed > 0)
            {
                AfterSelectionChanged();
                return;
            }
        }
        else if (outcome.Kind == PressKind.Zoom && ZoomWired && geometry.Length > 0)
        {
            _tooltipRepaint = false;
            // _zoomChanged fires only when ChartZoomTo reports a change, but the chart repaints
            // either way.
            if (_zoomDs!.ChartZoomTo(_zoomId, geometry, outcome.X0, outcome.Y0, outcome.X1, outcome.Y1))
                _zoomChanged?.Invoke();
            InvalidateVisual();
            return;
        }
        // Nothing changed: only the box goes.
        InvalidateTooltipOverlay();
    }

    /// <summary>The engine's reading of a release on <paramref name="route"/>; nothing on an
    /// empty or unreadable reply.</summary>
    private static PressOutcome PressRelease(int route, double x0, double y0, double x1, double y1,
        bool shift, bool ctrl)
    {
        var json = StratumNative.TakeString(
            RowMarkingNative.PressReleasePtr(route, x0, y0, x1, y1, shift ? 1 : 0, ctrl ? 1 : 0));
        // A null or empty native string means nothing happened. So does unparseable JSON, and so
        // does the literal JSON null, through the ?? fallback.
        if (string.IsNullOrEmpty(json)) return PressOutcome.Nothing;
        try { return JsonSerializer.Deserialize<PressOutcome?>(json, PressJson) ?? PressOutcome.Nothing; }
        catch (JsonException) { return PressOutcome.Nothing; }
    }

    /// <summary>
    /// Moves the dragged label to <paramref name="p"/>: live while the button is down, committed
    /// on release, put back on cancel. Commit and cancel end the drag.
    /// </summary>
    private void FinishLabelDrag(Point p, int phase)
    {
        var label = _labelDrag;
        if (label is null) return;
        bool moved = false;
        // The grab point from the press and the current point both go to the engine. A missing
        // mark dataset, a false reply or an exception all leave moved false.
        try { moved = _markDs?.DragLabel(_markAnalysisId, label, _labelGrab.X, _labelGrab.Y, p.X, p.Y, phase) == true; }
        catch { /* the label stays where it was drawn */ }
        if (phase != LabelPhaseLive)
        {
            // Cleared before the capture goes, so the capture-lost path does not cancel it again.
            _labelDrag = null;
            if (IsMouseCaptured) ReleaseMouseCapture();
        }
        // Only a committed move that the engine accepted runs AfterLabelsMoved. Live moves,
        // cancels and rejected commits just repaint.
        if (moved && phase == LabelPhaseCommit)
        {
            AfterLabelsMoved();
            return;
        }
        _tooltipRepaint = false;
        InvalidateVisual();
    }

    // ── Note grips and loupe panels ─────────────────────────────────

    private JsonObject? ReadNoteStyle()
    {
        // Missing or empty style text is parsed as "{}". A JSON value that is not an object
        // becomes null through the as cast, and malformed text also gives null.
        try { return JsonNode.Parse(_noteReadStyle?.Invoke() is { Length: > 0 } s ? s : "{}") as JsonObject; }
        catch (JsonException) { return null; }
    }

    private static double Clamp01(double v) => Math.Clamp(v, 0, 1);

    /// <summary>A note's point given as fractions of the plot, on the display.</summary>
    private static Point PlotPoint((double x, double y) f, (double X0, double Y0, double W, double H) plot) =>
        new(plot.X0 + f.x * plot.W, plot.Y0 + f.y * plot.H);

    /// <summary>
    /// Reads a two-number array; for example, "arrowTo": [0.25, 0.5] gives (0.25, 0.5). A missing
    /// key, a different length or a non-numeric item gives null.
    /// </summary>
    private static (double x, double y)? Pair(JsonObject note, string key) =>
        note[key] is JsonArray { Count: 2 } a && a[0] is JsonValue x && a[1] is JsonValue y
            && x.TryGetValue<double>(out var fx) && y.TryGetValue<double>(out var fy)
            ? (fx, fy) : null;

    /// <summary>
    /// The grip under <paramref name="p"/>, topmost note first: an arrow's tip, or the corner of
    /// a resizable shape.
    /// </summary>
    private (int Index, bool Arrow, Point At)? NoteGripAt(JsonArray notes, (double, double, double, double) plot, Point p)
    {
        for (int i = notes.Count - 1; i >= 0; i--)
        {
            if (notes[i] is not JsonObject note) continue;
            // An arrow tip is tested before the note's corner, so a note with both offers its tip
            // first. For example, plot (10, 20, 200, 100) with tip (0.5, 0.5) puts the grip at
            // (110, 70).
            if (Pair(note, "arrowTo") is { } tip && (PlotPoint(tip, plot) - p).Length <= NoteHandleHit)
                return (i, true, PlotPoint(tip, plot));
            // If a resizable note has no corner, its anchor is used as the grip, so a shape that
            // was never resized still has a handle.
            if (IsResizable(note) && (Pair(note, "corner") ?? Pair(note, "anchor")) is { } corner
                && (PlotPoint(corner, plot) - p).Length <= NoteHandleHit)
                return (i, false, PlotPoint(corner, plot));
        }
        return null;
    }

    /// <summary>The loupe panel under <paramref name="p"/>: its note, its rect and whether the
    /// press is on its resize corner.</summary>
    private (int Index, Rect Panel, bool Corner)? LoupePanelAt(Point p)
    {
        foreach (var r in LoupeRectsForHover())
        {
            // Negative sizes are clamped to zero because a WPF Rect rejects a negative width or
            // height.
            var panel = new Rect(r.Panel.Item1, r.Panel.Item2, Math.Max(0, r.Panel.Item3), Math.Max(0, r.Panel.Item4));
            // The corner is hit by distance, so a press slightly outside the panel's bottom-right
            // still counts. The first rect that matches wins.
            bool corner = (panel.BottomRight - p).Length <= LoupeCornerHit;
            if (corner || panel.Contains(p)) return (r.Index, panel, corner);
        }
        return null;
    }

    private void HoverNoteHandle(Point p)
    {
        SKPoint? handle = null;
        bool arrow = false;
        // A loupe corner takes precedence over note grips that lie under the same point.
        if (LoupePanelAt(p) is { Corner: true } loupe)
            handle = new SKPoint((float)loupe.Panel.Right, (float)loupe.Panel.Bottom);
        else if (_notePlot?.Invoke() is { } plot && ReadNoteStyle()?["notes"] is JsonArray notes
                 && NoteGripAt(notes, plot, p) is { } grip)
        {
            handle = new SKPoint((float)grip.At.X, (float)grip.At.Y);
            arrow = grip.Arrow;
        }
        // If the highlighted grip and its kind are unchanged, the cursor and overlay are not
        // touched again.
        if (handle == _noteHandle && arrow == _noteHandleIsArrow) return;
        _noteHandle = handle;
        _noteHandleIsArrow = arrow;
        // Arrow tips get a crosshair, and shape and loupe corners get a diagonal resize cursor.
        // Null restores the default.
        Cursor = handle is null ? null : arrow ? Cursors.Cross : Cursors.SizeNWSE;
        InvalidateTooltipOverlay();
    }

    /// <summary>
    /// A press on a loupe panel moves it, on its corner resizes it; a press on a note's grip
    /// drags that grip. Either takes the press from the marquee.
    /// </summary>
    private void OnNoteResizeDown(object sender, MouseButtonEventArgs e)
    {
        if (e.Handled || _noteReadStyle is null || _notePlot is null) return;
        var p = e.GetPosition(this);
        var style = ReadNoteStyle();
        if (style?["notes"] is not JsonArray notes) return;
        // The loupe's index is checked against the notes just read. Because the whole panel counts
        // as a hit, a press anywhere on a loupe beats any note grip beneath it.
        if (LoupePanelAt(p) is { } loupe && loupe.Index >= 0 && loupe.Index < notes.Count
            && notes[loupe.Index] is JsonObject loupeNote)
        {
            // The parsed style and the note node are kept, and later moves edit them in place,
            // then write the whole style back.
            _loupeStyle = style;
            _loupeNote = loupeNote;
            _loupeResizing = loupe.Corner;
            _loupeGrab = p;
            _loupeOrig = loupe.Panel;
            // The top-left corner stays fixed while resizing, and only the bottom-right corner
            // follows the pointer.
            _loupeFixed = loupe.Panel.TopLeft;
        }
        else if (_notePlot() is { } plot && NoteGripAt(notes, plot, p) is { } grip)
        {
            _resizeStyle = style;
            _resizeNotes = notes;
            _resizeIndex = grip.Index;
            _resizeIsArrow = grip.Arrow;
        }
        else return;
        // Marking the press handled keeps the marquee handler from starting a box for it.
        Focus();
        ClearHover();
        CaptureMouse();
        e.Handled = true;
    }

    private void DragNoteHandle(Point p)
    {
        // Returns early if the note list has shrunk since the press, or if the plot has zero size,
        // which would otherwise divide by zero.
        if (_resizeNotes is null || _resizeStyle is null || _notePlot?.Invoke() is not { } plot
            || _resizeIndex >= _resizeNotes.Count || _resizeNotes[_resizeIndex] is not JsonObject note
            || plot.Item3 <= 0 || plot.Item4 <= 0) return;
        // Converts the pointer to plot fractions. With plot (10, 20, 200, 100), p (60, 70) gives
        // (0.25, 0.5); points past an edge clamp to 0 or 1.
        double fx = Clamp01((p.X - plot.Item1) / plot.Item3), fy = Clamp01((p.Y - plot.Item2) / plot.Item4);
        // A corner drag always writes "corner", even if the grip was found from "anchor", and
        // leaves the anchor where it was.
        note[_resizeIsArrow ? "arrowTo" : "corner"] = new JsonArray(fx, fy);
        _noteWriteStyle?.Invoke(_resizeStyle.ToJsonString());
        // The highlight follows the clamped position, so it stays on the plot edge while the
        // pointer goes past it.
        _noteHandle = new SKPoint((float)(plot.Item1 + fx * plot.Item3), (float)(plot.Item2 + fy * plot.Item4));
        _tooltipRepaint = false;
        InvalidateVisual();
    }

    private void DragLoupe(Point p)
    {
        if (_loupeNote is null || _loupeStyle is null || _notePlot?.Invoke() is not { } plot
            || plot.Item3 <= 0 || plot.Item4 <= 0) return;
        // A resize keeps the top-left corner and gives each side at least LoupeMinPanel. A move
        // shifts the original rect by the pointer's offset from the grab point and keeps its size.
        var rect = _loupeResizing
            ? new Rect(_loupeFixed.X, _loupeFixed.Y,
                Math.Max(LoupeMinPanel, p.X - _loupeFixed.X), Math.Max(LoupeMinPanel, p.Y - _loupeFixed.Y))
            : new Rect(_loupeOrig.X + p.X - _loupeGrab.X, _loupeOrig.Y + p.Y - _loupeGrab.Y,
                _loupeOrig.Width, _loupeOrig.Height);
        // These fractions are not clamped, so a loupe panel can be placed outside the plot. For
        // example, a left edge of 5 against a plot x0 of 10 and width 200 gives -0.025.
        double Fx(double x) => (x - plot.Item1) / plot.Item3;
        double Fy(double y) => (y - plot.Item2) / plot.Item4;
        _loupeNote["insetAnchor"] = new JsonArray(Fx(rect.Left), Fy(rect.Top));
        _loupeNote["insetCorner"] = new JsonArray(Fx(rect.Right), Fy(rect.Bottom));
        _noteWriteStyle?.Invoke(_loupeStyle.ToJsonString());
        _loupeRectCache = null;
        _tooltipRepaint = false;
        InvalidateVisual();
    }

    private void EndNoteEdit()
    {
        // Read before the fields are cleared below, so finalizing still knows whether an edit was
        // under way.
        bool edited = _loupeStyle is not null || _resizeIndex >= 0;
        // Cleared before the capture goes, so the capture-lost path finalizes nothing twice.
        _loupeStyle = null; _loupeNote = null; _loupeResizing = false;
        _resizeIndex = -1; _resizeStyle = null; _resizeNotes = null; _resizeIsArrow = false;
        if (IsMouseCaptured) ReleaseMouseCapture();
        // The moves already wrote the style as they went, so finalizing runs once per gesture,
        // after the capture is released.
        if (edited) _noteFinalize?.Invoke();
        _tooltipRepaint = false;
        InvalidateVisual();
    }

    // ── Point menu ──────────────────────────────────────────────────

    /// <summary>
    /// A right-click on marks selects them for the menu and adds the row commands, Select
    /// Matching and Edit Label for them; a right-click on a placed label adds its reset.
    /// </summary>
    private void OnPointMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // Without a mark callback and dataset, the chart adds no items and the menu opens as it
        // is.
        if (_markGesture is null || _markDs is null) return;
        var ds = _markDs;
        var id = _markAnalysisId;
        var p = Mouse.GetPosition(this);
        // Marks under the pointer are selected before the menu is built, so the row commands apply
        // to them.
        var reply = Gesture(RowMarkOp.ContextSelect, p.X, p.Y, p.X, p.Y);
        if (reply.Changed > 0) AfterSelectionChanged();
        // This snapshot of the rows is captured by the click handlers below, so they act on the
        // rows from when the menu opened.
        var rows = reply.Rows.ToList();
        var label = Gesture(RowMarkOp.LabelForMenu, p.X, p.Y, p.X, p.Y).Label;
        var items = new List<object>();
        var tail = new List<object>();
        if (rows.Count > 0)
        {
            if (RowsMenu(ds, rows) is { } rowsMenu) items.Add(rowsMenu);
            var matching = ds.SelectMatchingColumns(id);
            if (matching.Count > 0)
            {
                var select = new MenuItem { Header = Loc.T("Select Matching") };
                foreach (var (name, title) in matching)
                {
                    var mi = new MenuItem { Header = title };
                    // Matching uses only the first row under the click. A negative reply means
                    // nothing was selected.
                    mi.Click += (_, _) => { if (ds.SelectMatching(rows[0], name) >= 0) AfterSelectionChanged(); };
                    select.Items.Add(mi);
                }
                items.Add(select);
            }
            if (ds.OffersEditLabel(id))
            {
                var edit = new MenuItem { Header = Loc.T("Edit Label…") };
                edit.Click += (_, _) => EditLabel(ds, id, rows);
                items.Add(edit);
            }
        }
        if (label is not null)
        {
            var reset = new MenuItem { Header = Loc.T("Reset Label Position") };
            reset.Click += (_, _) => { if (ds.ResetLabelPosition(id, label)) AfterLabelsMoved(); };
            tail.Add(reset);
        }
        // "Reset All" appears whenever the analysis has offsets, even if the click was not on a
        // label.
        if (ds.HasLabelOffsets(id))
        {
            var resetAll = new MenuItem { Header = Loc.T("Reset All Label Positions") };
            resetAll.Click += (_, _) => { if (ds.ResetLabelPositions(id)) AfterLabelsMoved(); };
            tail.Add(resetAll);
        }
        SpliceMenu(items, tail);
    }

    /// <summary>
    /// The data menu's Rows submenu for the rows under the click: style items restyle them,
    /// the other commands mark them.
    /// </summary>
    private MenuItem? RowsMenu(Dataset ds, List<int> rows)
    {
        // Flattens the data menu's sections and takes the first entry tagged as Rows that has a
        // submenu.
        var entry = EngineConstants.DataMenu.SelectMany(s => s)
            .FirstOrDefault(m => m.Tag == DataGridContextMenu.RowsTag && m.Submenu is not null);
        if (entry is null) return null;
        var available = ds.RowsMenuAvailability(false, -1, -1, true, "");
        var states = ds.RowStyleStates(rows);
        var menu = new MenuItem { Header = entry.Title };
        AddRowItems(menu, entry.Submenu, ds, rows, available, states);
        // If every section was empty, no Rows item is added rather than an empty submenu.
        return menu.Items.Count > 0 ? menu : null;
    }

    private void AddRowItems(MenuItem parent, List<List<DataMenuEntry>> sections, Dataset ds, List<int> rows,
        Dictionary<string, bool> available, Dictionary<string, string> states)
    {
        foreach (var section in sections)
        {
            if (section.Count == 0) continue;
            // Separators go only between non-empty sections, never before the first item.
            if (parent.Items.Count > 0) parent.Items.Add(new Separator());
            foreach (var e in section)
            {
                var mi = new MenuItem { Header = e.Title };
                if (e.Submenu is { } sub)
                {
                    // A nested submenu is built recursively with the same rows and states, and
                    // gets no click handler of its own.
                    AddRowItems(mi, sub, ds, rows, available, states);
                    parent.Items.Add(mi);
                    continue;
                }
                string tag = e.Tag;
                bool style = DataGridContextMenu.IsStyleItem(tag);
                // Tags that the availability map does not mention stay enabled.
                if (available.TryGetValue(tag, out var on)) mi.IsEnabled = on;
                // A style item's icon shows the current style state for the clicked rows, drawn
                // over its 14-pixel glyph.
                if (style)
                    mi.Icon = RowStyleGlyphs.StateIcon(states.TryGetValue(tag, out var state) ? state : null,
                        RowStyleGlyphs.For(e.Glyph, e.Swatch, 14));
                // Each item captures its own tag and the clicked rows. Style items restyle those
                // rows, while other commands count as done only when the reply is not negative.
                mi.Click += (_, _) =>
                {
                    if (style)
                    {
                        ds.ApplyRowStyle(tag, rows);
                        AfterRowStylesChanged();
                    }
                    else if (ds.DatasheetRowsCommand(tag, -1, -1, false) >= 0)
                        AfterMarksChanged(ds.RowMarksAffectData);
                };
                parent.Items.Add(mi);
            }
        }
    }

    private void EditLabel(Dataset ds, string id, List<int> rows)
    {
        var prompt = ds.ChartLabelEditPrompt(id, rows);
        // Does nothing when there is no prompt, the prompt has no rows, or the chart has no owner
        // window to centre the dialog on.
        if (prompt is null || prompt.Rows.Count == 0 || Window.GetWindow(this) is not { } owner) return;
        if (!LabelEditDialog.Run(ds, prompt, id, owner, out bool columnAdded)) return;
        // A new column needs a wider refresh than a changed label. Otherwise, the marks are
        // refreshed with data affected.
        if (columnAdded) AfterColumnsAdded();
        else AfterMarksChanged(true);
    }
}
