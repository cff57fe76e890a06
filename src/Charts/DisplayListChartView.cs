/*
 * A SkiaSharp WPF element that paints a display list of DrawOps built by Builder for the current
 * size. The cached ops are tied to a width and height, and setting Builder drops the cache and
 * repaints. The constructor attaches all of the mouse, key, capture and drag-drop handlers defined
 * across this class. Of the three left-press preview handlers, the rows-line one is attached
 * first. _tooltipRepaint is set by InvalidateTooltipOverlay and cleared before every full
 * invalidation, so it marks a pending repaint as overlay-only.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using StratumWin.Native;

namespace StratumWin.Charts
{
    public sealed partial class DisplayListChartView : SKElement, IChartImageSource
    {
        private Func<double, double, List<DrawOp>>? _builder;
        private List<DrawOp>? _cachedOps;
        /// <summary>
        /// −1 matches no real size, so the first build is never mistaken for a cached one.
        /// </summary>
        private double _cachedOpsW = -1, _cachedOpsH = -1;
        private bool _tooltipRepaint;
        private Action? _plotSpanChanged;
        public Func<double, double, List<DrawOp>>? Builder
        {
            get => _builder;
            // Dropping the cache forces the next paint to rebuild from the new builder.
            set { _builder = value; _cachedOps = null; InvalidateVisual(); }
        }

        public (double Height, double Padding)? PlotSpan { get; private set; }

        public Rect? RowsLineRect { get; private set; }

        public static readonly RoutedEvent RowsLineChangedEvent =
            EventManager.RegisterRoutedEvent("RowsLineChanged", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(DisplayListChartView));
        public static readonly RoutedEvent RowsLineClickedEvent =
            EventManager.RegisterRoutedEvent("RowsLineClicked", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(DisplayListChartView));

        public DisplayListChartView()
        {
            Focusable = true;
            // The tooltip appears after 600 ms of hover.
            _hoverTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(600) };
            _hoverTimer.Tick += OnHoverTimerTick;
            MouseMove += OnMouseMoveTooltip;
            MouseLeave += OnMouseLeaveTooltip;
            MouseLeftButtonDown += OnMarqueeDown;
            MouseLeftButtonUp += OnMarqueeUp;
            // Any loss of capture, including release by other code, ends the current drag.
            LostMouseCapture += (_, _) => CancelActiveDrag();
            // Attached first, so when it marks a press on the rows line as handled, the later
            // plain handlers, including note resize, undo snapshot and marquee down, do not run.
            PreviewMouseLeftButtonDown += OnRowsLineDown;
            PreviewMouseLeftButtonDown += OnNoteResizeDown;
            PreviewMouseLeftButtonDown += OnNoteUndoPress;
            // Registered with handledEventsToo, so the undo commit runs even when another handler
            // marks the button-up handled.
            AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler((_, _) => CommitNoteUndo()), true);
            ContextMenuOpening += OnPointMenuOpening;
            KeyDown += (_, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    ResetZoom();
                    e.Handled = true;
                }
            };
            AllowDrop = true;
            DragOver += (_, e) =>
            {
                // Only annotation drags are accepted; any other data keeps the default effects.
                if (!e.Data.GetDataPresent(AnnotationDragFormat)) return;
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            };
            Drop += (_, e) =>
            {
                // The annotation kind goes out with the drop point in this element's coordinates.
                if (e.Data.GetData(AnnotationDragFormat) is string kind)
                {
                    AnnotationDropped?.Invoke(kind, e.GetPosition(this));
                    e.Handled = true;
                }
            };
        }

        /// <summary>
        /// The event fires only when the rows line appears or disappears, not when it moves, and it
        /// is queued on the dispatcher instead of being raised during the build.
        /// </summary>
        private void NoteRowsLine(List<DrawOp> ops)
        {
            var rect = RowsLineOf(ops);
            bool changed = rect.HasValue != RowsLineRect.HasValue;
            RowsLineRect = rect;
            if (changed)
                Dispatcher.BeginInvoke(() => RaiseEvent(new RoutedEventArgs(RowsLineChangedEvent, this)));
        }

        /// <summary>
        /// Handled in the preview stage so the press goes to RowsLineClicked and not to the marquee
        /// or note handlers.
        /// </summary>
        private void OnRowsLineDown(object sender, MouseButtonEventArgs e)
        {
            if (!OverRowsLine(e.GetPosition(this))) return;
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(RowsLineClickedEvent, this));
        }

        /// <summary>
        /// Keys for the shown and pending tooltip, moved and cleared together with the row lists.
        /// </summary>
        private string? _shownKey;
        private string? _pendingKey;
        private void InvalidateTooltipOverlay()
        {
            _tooltipRepaint = true;
            InvalidateVisual();
        }

        public string? EmptyMessage { get; set; }
        public string? EmptyTitle { get; set; }
    }
}
