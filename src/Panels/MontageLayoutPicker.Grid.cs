using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using StratumWin.Native;

namespace StratumWin.Panels;

internal static partial class MontageSketch
{
    /// <summary>The layout's page sketch: the page outlined, each slot filled.</summary>
    public static FrameworkElement View(MontageLayoutChoice c, double w, double h) => Draw(c, w, h, 3);

    /// <summary>The sketch at menu-icon size, with a finer gap.</summary>
    public static FrameworkElement Icon(MontageLayoutChoice c, double w, double h) => Draw(c, w, h, 2);

    private static FrameworkElement Draw(MontageLayoutChoice c, double w, double h, double gap)
    {
        var canvas = new Canvas { Width = w, Height = h, SnapsToDevicePixels = true };
        canvas.Children.Add(new Rectangle
        {
            Width = w, Height = h, Stroke = new SolidColorBrush(Gray), StrokeThickness = 1,
            RadiusX = 2, RadiusY = 2, Fill = Brushes.White,
        });
        // Each slot is inset by half the gap so neighbours stay apart; one too small for the gap
        // keeps no width or height.
        foreach (var (x, y, sw, sh) in c.Sketch)
        {
            var slot = new Rectangle
            {
                Width = Math.Max(0, sw * w - gap), Height = Math.Max(0, sh * h - gap), RadiusX = 1.5, RadiusY = 1.5,
                Fill = new SolidColorBrush(Gray) { Opacity = 0.45 },
            };
            Canvas.SetLeft(slot, x * w + gap / 2);
            Canvas.SetTop(slot, y * h + gap / 2);
            canvas.Children.Add(slot);
        }
        return canvas;
    }
}

internal sealed partial class MontageLayoutPicker
{
    /// <summary>The choices as cells, <see cref="_columns"/> to a row.</summary>
    private UIElement Grid(List<MontageLayoutChoice> choices)
    {
        var grid = new UniformGrid { Columns = _columns, HorizontalAlignment = HorizontalAlignment.Left };
        foreach (var c in choices) grid.Children.Add(Cell(c));
        return grid;
    }
}
