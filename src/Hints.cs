using System.Collections.Generic;
using System.Windows;

namespace StratumWin;

/// <summary>The self-nomination surface of the universal hint
/// layer: one attached <c>Hint.Id</c> value names an element in
/// the catalog.</summary>
internal static class Hints
{
    /// <summary>
    /// A null default means the element names no catalog entry.
    /// </summary>
    public static readonly DependencyProperty IdProperty =
        DependencyProperty.RegisterAttached("Id", typeof(string), typeof(Hints),
            new PropertyMetadata(null));

    /// <summary>Whether a hint strip sits above its host.</summary>
    public static readonly DependencyProperty AboveProperty =
        DependencyProperty.RegisterAttached("Above", typeof(bool), typeof(Hints),
            new PropertyMetadata(false));

    /// <summary>The hint pins placed on a surface: an id and its relative
    /// position.</summary>
    public static readonly DependencyProperty PlotHintsProperty =
        DependencyProperty.RegisterAttached("PlotHints", typeof(IReadOnlyList<(string Id, double X, double Y)>), typeof(Hints),
            new PropertyMetadata(null));

    public static void SetId(DependencyObject o, string v) => o.SetValue(IdProperty, v);
    public static string GetId(DependencyObject o) => (string)o.GetValue(IdProperty);

    /// <summary>
    /// Returns the element itself, so a hint can be attached inline where an element is built.
    /// </summary>
    public static T WithHint<T>(this T element, string id) where T : DependencyObject
    {
        element.SetValue(IdProperty, id);
        return element;
    }

    public static void SetAbove(DependencyObject o, bool v) => o.SetValue(AboveProperty, v);
    public static bool GetAbove(DependencyObject o) => (bool)o.GetValue(AboveProperty);

    /// <summary>The point a catalog entry points AT when its element is
    /// not directly clickable, preferred over the host's own box.</summary>
    public static readonly DependencyProperty AtProperty =
        DependencyProperty.RegisterAttached("At", typeof(System.Nullable<Point>), typeof(Hints),
            new PropertyMetadata(null));

    public static void SetAt(DependencyObject o, System.Nullable<Point> v) => o.SetValue(AtProperty, v);
    /// <summary>
    /// Null means no override point, and the host's own box is used.
    /// </summary>
    public static System.Nullable<Point> GetAt(DependencyObject o) => (System.Nullable<Point>)o.GetValue(AtProperty);

    public static void SetPlotHints(DependencyObject o, IReadOnlyList<(string Id, double X, double Y)> v)
        => o.SetValue(PlotHintsProperty, v);
    /// <summary>
    /// The tuple names are compile-time only, so the cast to the unnamed tuple list matches the
    /// stored value.
    /// </summary>
    public static IReadOnlyList<(string Id, double X, double Y)> GetPlotHints(DependencyObject o)
        => (IReadOnlyList<(string, double, double)>)o.GetValue(PlotHintsProperty);

    public static T WithPlotHints<T>(this T element, IReadOnlyList<(string Id, double X, double Y)> pins) where T : DependencyObject
    {
        element.SetValue(PlotHintsProperty, pins);
        return element;
    }

    /// <summary>
    /// The shared plot-surface set: the opening tip, the annotation,
    /// the zoom cluster, optionally the image loupe, last the data sheet.
    /// </summary>
    public static IReadOnlyList<(string Id, double X, double Y)> PlotHintSet(
        string interpret, bool annotate = true, bool zoom = true,
        string zoomId = "universal.zoom", bool loupe = false,
        bool datasheet = true)
    {
        // Positions are fractions of the surface: 0.42, 0.15 is 42% across and 15% down.
        var set = new List<(string, double, double)>();
        // The opening tip is always present and always first. Each of the others is added only
        // when its flag is set.
        set.Add((interpret, 0.42, 0.15));
        if (annotate) set.Add(("universal.annotate", 0.24, 0.30));
        if (zoom) set.Add((zoomId, 0.56, 0.30));
        if (loupe) set.Add(("universal.loupe", 0.30, 0.44));
        // With the loupe at 0.30, the data sheet shifts to 0.50 on the same 0.44 row, so the two
        // pins do not overlap. Without the loupe it stays at 0.42.
        if (datasheet) set.Add(("universal.datasheet", loupe ? 0.50 : 0.42, 0.44));
        return set;
    }
}
