/*
 * Handles the delayed hover tooltip and the teardown of in-progress drags for the chart view. Rows
 * and a key wait in the pending fields until the 600 ms hover timer fires. The tick then moves
 * them into the shown fields and asks only for a tooltip-overlay repaint. ClearHover discards both
 * the pending and the shown state and closes the native tooltip. CancelActiveDrag runs whenever
 * mouse capture is lost, so every marquee, label drag, note resize or loupe edit must be able to
 * end there.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using StratumWin.Native;

namespace StratumWin.Charts
{
    public sealed partial class DisplayListChartView
    {
        // The rows the tooltip was built from and where it was shown.
        private List<TooltipRow>? _hoverRows;
        private Point _hoverPos;
        /// <summary>
        /// Takes four doubles and returns tooltip rows; the HitTester setter only stores it, with
        /// no repaint or cache reset.
        /// </summary>
        private Func<double, double, double, double, List<TooltipRow>>? _hitTester;

        public Func<double, double, double, double, List<TooltipRow>>? HitTester
        {
            get => _hitTester;
            set => _hitTester = value;
        }

        /// <summary>
        /// Also gates zooming, because ZoomWired requires it.
        /// </summary>
        public bool EnableMarquee { get; set; }

        // ── Tooltip hover delay ─────────────────────────────────────────
        private readonly DispatcherTimer _hoverTimer;   // arms the show
        private List<TooltipRow>? _pendingRows;       // so pending state rides along
        private Point _pendingPos;
        private ZoomResetAdorner? _zoomReset;

        /// <summary>
        /// Stopping first makes each arming show at most one tooltip; if ClearHover emptied the
        /// pending rows before the tick, nothing is shown.
        /// </summary>
        private void OnHoverTimerTick(object? sender, EventArgs e)
        {
            _hoverTimer.Stop();
            if (_pendingRows is null) return;
            _hoverRows = _pendingRows;
            _hoverPos = _pendingPos;
            _shownKey = _pendingKey;
            _pendingRows = null; _pendingKey = null;
            InvalidateTooltipOverlay();
        }

        private void CancelActiveDrag()
        {
            // Sends a synthetic left-button-up through the marquee handler so an open marquee
            // finishes as if released; nothing happens when no handler is stored.
            _marqueeUp?.Invoke(this, new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount,
                MouseButton.Left) { RoutedEvent = Mouse.MouseUpEvent });
            _pressRoute = 0;
            if (_labelDrag != null) FinishLabelDrag(Mouse.GetPosition(this), LabelPhaseCancel);
            // Runs before the early return so a press snapshot is never left behind.
            CommitNoteUndo();
            // A note edit is in progress when a loupe style is held or a resize index is 0 or
            // more; with neither and no drag, nothing is repainted.
            bool editingNote = _loupeStyle is not null || _resizeIndex >= 0;
            if (!editingNote && !_dragging) return;
            _dragging = false;
            _loupeStyle = null; _loupeNote = null; _loupeResizing = false;
            _resizeIndex = -1; _resizeStyle = null; _resizeNotes = null; _resizeIsArrow = false;
            // Cleared so the repaint below is a full one, not overlay-only.
            _tooltipRepaint = false;
            // The finalize callback runs only for note edits, after all edit state has been reset.
            if (editingNote) _noteFinalize?.Invoke();
            InvalidateVisual();
        }

        /// <summary>
        /// Pending state is always dropped, but the native tip and overlay are touched only when a
        /// tooltip is actually shown, so repeated calls do not repaint.
        /// </summary>
        private void ClearHover()
        {
            _hoverTimer.Stop();
            _pendingRows = null; _pendingKey = null;
            if (_hoverRows is null) return;
            _hoverRows = null; _shownKey = null;
            ClearNativeTip();
            InvalidateTooltipOverlay();
        }
    }
}
