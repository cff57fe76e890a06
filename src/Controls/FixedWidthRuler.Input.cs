using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Rules = StratumWin.Model.ImportFixedWidthRules;

namespace StratumWin.Controls;

/// <summary>
/// The ruler's content and its gestures: a click adds a break, a drag moves one, a double-click
/// removes one, and the arrow and Delete keys nudge or remove the selected one.
/// </summary>
public sealed partial class FixedWidthRuler : Border
{
    /// <summary>Shows <paramref name="lines"/> with <paramref name="breaks"/> marked.</summary>
    public void SetContent(IReadOnlyList<string> lines, IEnumerable<int> breaks)
    {
        _lines = lines.ToList();
        _breaks = Rules.Normalized(breaks);
        _selected = null;
        _dragging = null;
        Redraw();
    }

    /// <summary>The width of one character cell in the ruler's fixed-pitch face.</summary>
    private void MeasureAdvance()
    {
        var text = new FormattedText("0", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Face,
            FontSizeScaled, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        _advance = text.WidthIncludingTrailingWhitespace;
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        _canvas.Focus();
        var position = CharacterPosition(e.GetPosition(_canvas).X);
        if (Rules.HitTest(_breaks, position) is { } hit)
        {
            if (e.ClickCount == 2)
            {
                _selected = null;
                Commit(Rules.Removing(hit, _breaks));
            }
            else
            {
                _selected = hit;
                _dragging = hit;
                _canvas.CaptureMouse();
                Redraw();
            }
        }
        else
        {
            int at = Rules.PositionFor(position);
            var added = Rules.Adding(at, _breaks, LineWidth);
            _selected = added.Contains(at) ? at : null;
            Commit(added);
        }
        e.Handled = true;
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (_dragging is not { } target || e.LeftButton != MouseButtonState.Pressed) return;
        int at = Rules.PositionFor(CharacterPosition(e.GetPosition(_canvas).X));
        if (Rules.ClampedPosition(target, at, _breaks, LineWidth) is not { } moved || moved == target) return;
        _breaks = Rules.Moving(target, moved, _breaks, LineWidth);
        _dragging = moved;
        _selected = moved;
        Redraw();
        // Live: the caller updates its layout without rebuilding the ruler mid-drag.
        BreaksChanged?.Invoke(_breaks);
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (_dragging is null) return;
        _dragging = null;
        _canvas.ReleaseMouseCapture();
        BreaksCommitted?.Invoke();
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (_selected is not { } target) return;
        switch (e.Key)
        {
            case Key.Delete:
            case Key.Back:
                _selected = null;
                Commit(Rules.Removing(target, _breaks));
                break;
            case Key.Left:
            case Key.Right:
                int delta = e.Key == Key.Left ? -1 : 1;
                var nudged = Rules.Nudging(target, delta, _breaks, LineWidth);
                _selected = nudged.Contains(target + delta) ? target + delta : target;
                Commit(nudged);
                break;
            default:
                return;
        }
        e.Handled = true;
    }

    /// <summary>Installs a finished change of the breaks and reports it, live and committed.</summary>
    private void Commit(List<int> breaks)
    {
        _breaks = breaks;
        Redraw();
        BreaksChanged?.Invoke(_breaks);
        BreaksCommitted?.Invoke();
    }
}
