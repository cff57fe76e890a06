/*
 * Draws a scrollable ruler made of a status strip docked above a canvas that shows column ticks,
 * the supplied lines in a monospace face, and one full-height marker per break column. Redraw
 * clears the canvas and rebuilds every child from _lines, _breaks and _selected, so changes to
 * those fields appear only after it runs. The canvas is focusable so the wired key handler can
 * receive input alongside the mouse handlers.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// Ruler over fixed-width lines with draggable column-break markers.
/// Records where lines would break, never what they contain.
/// </summary>
public sealed partial class FixedWidthRuler : Border
{
    public Action<List<int>>? BreaksChanged              { get; set; }
    public Action? BreaksCommitted                       { get; set; }

    private readonly Canvas _canvas = new Canvas { Background = System.Windows.Media.Brushes.Transparent };
    private readonly ScrollViewer _scroller;
    private readonly TextBlock _status = new();

    private List<string> _lines = new();
    private List<int> _breaks = new();
    private int? _dragging;
    private int? _selected;                      // highlighted break
    /// <summary>
    /// Width of one character cell in device-independent units; Redraw calls MeasureAdvance before
    /// any drawing uses it, so 8 only stands until then.
    /// </summary>
    private double _advance = 8;                 // one character cell

    public FixedWidthRuler()
    {
        BorderThickness = new Thickness(0);
        _canvas.Focusable = true;
        _scroller = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = _canvas
        };
        var dock = new DockPanel();
        var status = new Border { Padding = new Thickness(8, 4, 8, 4), Child = _status };
        DockPanel.SetDock(status, Dock.Top);
        dock.Children.Add(status);
        dock.Children.Add(_scroller);
        Child = dock;

        _canvas.MouseLeftButtonDown += OnMouseDown;
        _canvas.MouseMove += OnMouseMove;
        _canvas.MouseLeftButtonUp += OnMouseUp;
        _canvas.KeyDown += OnKeyDown;
    }

    private double FontSizeScaled => 12 * StratumTheme.InterfaceScale;

    private Typeface Face => new(new FontFamily("Consolas, Courier New"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

    private double LineHeight => FontSizeScaled * 1.35;
    /// <summary>
    /// Widest line length, never below 1, so an empty list or all-empty lines still yields a
    /// one-column ruler.
    /// </summary>
    private int LineWidth => Math.Max(1, _lines.Count == 0 ? 1 : _lines.Max(l => l.Length));

    /// <summary>
    /// Maps a canvas x to a fractional column, clamping negatives to 0 and keeping the divisor at
    /// least 1; with an advance of 8, x = 20 gives 2.5.
    /// </summary>
    private double CharacterPosition(double x) => Math.Max(0d, x / Math.Max(_advance, 1d));

    private void Redraw()
    {
        MeasureAdvance();
        _canvas.Children.Clear();
        // Height of the ruler band above the text: label size plus an 8-unit margin, and row 0
        // starts here.
        var top = FontSizeScaled + 8;
        // Two spare cells keep the last tick and a break at LineWidth inside the canvas; a
        // 40-character widest line at advance 8 gives 336.
        _canvas.Width = _advance * (LineWidth + 2);
        _canvas.Height = top + _lines.Count * LineHeight + 4;

        // Ticks every five characters, numbered every ten.
        for (var col = 0; col <= LineWidth; col += 5)
        {
            var x = _advance * col;
            var tick = new Rectangle { Width = 1, Height = col % 10 == 0 ? 6 : 3, Fill = new SolidColorBrush(Color.FromRgb(0x99, 0x99, 0x99)) };
            // Both tick heights are offset so every tick ends one unit above the text band
            // (top-7+6 and top-4+3).
            _canvas.Children.Add(Place(tick, x, top - (col % 10 == 0 ? 7 : 4)));
            if (col % 10 == 0 && col > 0)
                _canvas.Children.Add(Place(new TextBlock { Text = col.ToString(CultureInfo.CurrentCulture), FontSize = FontSizeScaled * 0.8, Foreground = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88)) }, x + 2, 0));
        }

        for (var row = 0; row < _lines.Count; row++)
            _canvas.Children.Add(Place(new TextBlock { Text = _lines[row], FontFamily = Face.FontFamily, FontSize = FontSizeScaled }, 0, top + row * LineHeight));

        foreach (var at in _breaks)
        {
            var marker = new Rectangle
            {
                Width = at == _selected ? 2 : 1,
                Height = Math.Max(_canvas.Height, 1),
                Fill = at == _selected ? SystemColors.HighlightBrush : new SolidColorBrush(StratumTheme.AccentAlpha(140))
            };
            _canvas.Children.Add(Place(marker, _advance * at, 0));
        }

        _status.Inlines.Clear();
        _status.FontSize = 11 * StratumTheme.InterfaceScale;
        _status.Foreground = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
        // Column count is breaks plus one, so two breaks report three columns.
        _status.Text = Loc.T("Column breaks") + "   " + Loc.T("Columns:") + " " + (_breaks.Count + 1)
            + (_selected is not null ? "   " + Loc.T("Selected:") + " " + _selected.Value : "");
    }

    /// <summary>
    /// Sets the attached Canvas position and returns the element so it can be added in the same
    /// expression.
    /// </summary>
    static UIElement Place(UIElement element, double x, double y)
    {
        Canvas.SetLeft(element, x);
        Canvas.SetTop(element, y);
        return element;
    }
}
