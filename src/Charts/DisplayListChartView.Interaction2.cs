/*
 * Row marking, reveal, change notifications, context-menu splicing and the note-editing fields.
 * Every After* helper clears _tooltipRepaint so that the next paint is full, then invalidates. It
 * then raises its event, where it has one, and tells the hosting MainWindow. RedrawSelection does
 * the same repaint for every chart under a visual-tree root. SpliceMenu adds entries to the
 * nearest context menu for one opening and removes them when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SkiaSharp;
using StratumWin.Native;

namespace StratumWin.Charts;

public partial class DisplayListChartView
{
    private RowMarkGesture? _markGesture;
    private Dataset? _markDs;
    private string _markAnalysisId = "";

    public void EnableRowMarking(Dataset ds, string analysisId, RowMarkGesture gesture)
    {
        // When the dataset does not offer marking for this analysis, a null gesture switches
        // marking off.
        if (!ds.OffersRowMarking(analysisId))
        {
            _markGesture = null;
            return;
        }
        _markDs = ds;
        _markAnalysisId = analysisId;
        _markGesture = gesture;
    }

    // Ctrl+click reveal: opens the chart's dataset window scrolled to the hit row.
    private Func<Point, (int Id, string Column)?>? _revealHit;

    public void EnableReveal(Func<Point, (int Id, string Column)?> hitReveal) => _revealHit = hitReveal;

    /// <summary>
    /// The window is looked up now, but the reveal is queued at ContextIdle so it runs after the
    /// current input has been handled; without a MainWindow it does nothing, and exceptions are
    /// swallowed.
    /// </summary>
    public static void RevealInDatasheet(FrameworkElement from, (int Id, string Column) target)
    {
        var win = Window.GetWindow(from) as MainWindow;
        from.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, () =>
        {
            try { win?.RevealDatasheetRow(target.Id, target.Column); }
            catch { /* best-effort: chart stays usable */ }
        });
    }

    // Marks repaint in place, never rebuild.
    public event Action<bool>? RowMarksChanged;

    private void AfterSelectionChanged()
    {
        _tooltipRepaint = false;
        InvalidateVisual();
        (Window.GetWindow(this) as MainWindow)?.OnRowSelectionChanged();
    }

    // Repaints every hosted chart under root.
    public static void RedrawSelection(DependencyObject root)
    {
        if (root is DisplayListChartView chart) {
            chart._tooltipRepaint = false;
            chart.InvalidateVisual();
        }
        int count = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++)
            RedrawSelection(VisualTreeHelper.GetChild(root, i));
    }

    private void AfterColumnsAdded()
    {
        _tooltipRepaint = false;
        InvalidateVisual();
        // True: adding columns counts as a data change for listeners.
        RowMarksChanged?.Invoke(true);
        (Window.GetWindow(this) as MainWindow)?.AfterColumnsAdded();
    }

    // ── Per-row styling (Style rows) ────────────────────────────────────
    private void AfterRowStylesChanged()
    {
        _tooltipRepaint = false;
        InvalidateVisual();
        // False: only styling changed, not data.
        RowMarksChanged?.Invoke(false);
        (Window.GetWindow(this) as MainWindow)?.OnRowStylesChanged();
    }

    private void AfterMarksChanged(bool dataChanged)
    {
        _tooltipRepaint = false;
        InvalidateVisual();
        RowMarksChanged?.Invoke(dataChanged);
        (Window.GetWindow(this) as MainWindow)?.OnChartRowMarksChanged(dataChanged);
    }

    /// <summary>
    /// Puts items at the top and tail at the bottom of the nearest context menu, found by walking
    /// up from this element. Example: with 3 existing entries, 2 items and 1 tail, items gain a
    /// separator and sit at 0–2, then the tail gains a leading separator and is appended, giving 8
    /// entries.
    /// </summary>
    private void SpliceMenu(List<object> items, List<object> tail)
    {
        // With nothing to add, no menu is touched and no Closed handler is attached.
        if (items.Count + tail.Count == 0) return;
        ContextMenu? menu = null;
        // The walk stops at the first element with a menu, which may be this element itself.
        for (var d = (DependencyObject?)this; d is not null && menu is null; d = VisualTreeHelper.GetParent(d))
            if (d is FrameworkElement fe) menu = fe.ContextMenu;
        bool owned = menu is null;
        // With no menu anywhere, one is created on this element and removed again on close.
        if (owned) { menu = new ContextMenu(); ContextMenu = menu; }
        else if (menu!.Items.Count > 0 && items.Count > 0) items.Add(new Separator());
        for (int i = 0; i < items.Count; i++) menu!.Items.Insert(i, items[i]);
        if (tail.Count > 0 && menu!.Items.Count > 0) tail.Insert(0, new Separator());
        foreach (var t in tail) menu!.Items.Add(t);
        // A local function so it can unsubscribe itself; it runs once per splice.
        void cleanup(object? _, RoutedEventArgs __)
        {
            menu!.Closed -= cleanup;
            foreach (var i in items) menu.Items.Remove(i);
            foreach (var t in tail) menu.Items.Remove(t);
            // The owned menu is cleared only if it is still the one assigned here.
            if (owned && ReferenceEquals(ContextMenu, menu)) ContextMenu = null;
        }
        menu!.Closed += cleanup;
    }

    // ── Note editing ────────────────────────────────────────────────
    private const double NoteHandleHit = 9;
    private Func<(double, double, double, double)?>? _notePlot;
    private Func<string>? _noteReadStyle;
    private Action<string>? _noteWriteStyle;
    private Action? _noteFinalize;
    private JsonObject? _resizeStyle;
    private JsonArray? _resizeNotes;
    private bool _resizeIsArrow;
    /// <summary>
    /// −1 means no resize is in progress; CancelActiveDrag treats 0 or more as a note edit.
    /// </summary>
    private int _resizeIndex = -1;
    private SKPoint? _noteHandle;
    private bool _noteHandleIsArrow;
    private JsonObject? _loupeStyle;
    private bool _loupeResizing;

    public static readonly RoutedEvent LabelsMovedEvent = EventManager.RegisterRoutedEvent(
        nameof(LabelsMoved), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DisplayListChartView));
    /// <summary>
    /// A bubbling routed event, so ancestors can handle it for any chart inside them.
    /// </summary>
    public event RoutedEventHandler LabelsMoved { add => AddHandler(LabelsMovedEvent, value); remove => RemoveHandler(LabelsMovedEvent, value); }

    private void AfterLabelsMoved()
    {
        _tooltipRepaint = false;
        InvalidateVisual();
        // Makes WPF ask commands to re-check whether they can execute after labels moved.
        CommandManager.InvalidateRequerySuggested();
        RaiseEvent(new RoutedEventArgs(LabelsMovedEvent, this));
    }
}
