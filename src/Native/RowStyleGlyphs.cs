using System.Windows;
using System.Windows.Media;

namespace StratumWin.Native;

public static partial class RowStyleGlyphs
{
    /// <summary>A menu entry's image: its marker glyph in its swatch colour, else a plain swatch,
    /// else null.</summary>
    public static ImageSource? For(string? glyph, double[]? swatch, double size)
    {
        var color = StyleColor.From(swatch);
        if (!string.IsNullOrEmpty(glyph)) return Render(glyph, color, size);
        return color is { } c ? Render("", c, size) : null;
    }

    /// <summary>A marker shape (circle, square, diamond, triangle, invertedTriangle, cross, plus,
    /// asterisk, star; any other name draws a circle) in a square image of the given size; an
    /// empty shape is a rounded colour block. No colour draws black.</summary>
    public static ImageSource Render(string shape, StyleColor? color, double size)
    {
        var key = $"{shape}|{color}|{size}";
        if (Cache.TryGetValue(key, out var cached)) return cached;
        var brush = new SolidColorBrush(color?.ToColor() ?? Colors.Black);
        var group = new DrawingGroup();
        // A transparent frame keeps every image the full size, whatever the shape covers.
        group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, size, size))));
        double c = size / 2, r = size * 0.35;
        var pen = new Pen(brush, Math.Max(1, size / 8)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
        Geometry Poly(params Point[] pts) =>
            new PathGeometry(new[] { new PathFigure(pts[0], pts.Skip(1).Select(p => (PathSegment)new LineSegment(p, true)), true) });
        Geometry Lines(params (Point A, Point B)[] segs)
        {
            var g = new GeometryGroup();
            foreach (var (a, b) in segs) g.Children.Add(new LineGeometry(a, b));
            return g;
        }
        double d = r * Math.Sqrt(0.5);
        group.Children.Add(shape switch
        {
            "" => new GeometryDrawing(brush, null, new RectangleGeometry(new Rect(size * 0.1, size * 0.1, size * 0.8, size * 0.8), size * 0.15, size * 0.15)),
            "square" => new GeometryDrawing(brush, null, new RectangleGeometry(new Rect(c - d, c - d, 2 * d, 2 * d))),
            "diamond" => new GeometryDrawing(brush, null, Poly(new(c, c - r), new(c + r, c), new(c, c + r), new(c - r, c))),
            "triangle" => new GeometryDrawing(brush, null, Poly(new(c, c - r), new(c + r, c + r * 0.8), new(c - r, c + r * 0.8))),
            "invertedTriangle" => new GeometryDrawing(brush, null, Poly(new(c, c + r), new(c + r, c - r * 0.8), new(c - r, c - r * 0.8))),
            "plus" => new GeometryDrawing(null, pen, Lines((new(c - r, c), new(c + r, c)), (new(c, c - r), new(c, c + r)))),
            "cross" => new GeometryDrawing(null, pen, Lines((new(c - d, c - d), new(c + d, c + d)), (new(c - d, c + d), new(c + d, c - d)))),
            "asterisk" => new GeometryDrawing(null, pen, Lines((new(c - r, c), new(c + r, c)), (new(c, c - r), new(c, c + r)),
                (new(c - d, c - d), new(c + d, c + d)), (new(c - d, c + d), new(c + d, c - d)))),
            "star" => new GeometryDrawing(brush, null, Poly(Enumerable.Range(0, 10).Select(i =>
            {
                double a = -Math.PI / 2 + i * Math.PI / 5, radius = i % 2 == 0 ? r * 1.15 : r * 0.5;
                return new Point(c + radius * Math.Cos(a), c + radius * Math.Sin(a));
            }).ToArray())),
            _ => new GeometryDrawing(brush, null, new EllipseGeometry(new Point(c, c), r, r)),
        });
        var image = new DrawingImage(group);
        image.Freeze();
        Cache[key] = image;
        return image;
    }
}
