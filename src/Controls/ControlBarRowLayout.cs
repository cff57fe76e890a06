using System;
using System.Collections.Generic;

namespace StratumWin.Controls;

/// <summary>
/// The control bar's wrapping rule, free of WPF: controls flow left to right, a control that does not
/// fit the rest of the row starts the next row, and a group break puts the group spacing in place of
/// the control spacing before the next control on the same row.
/// </summary>
public static class ControlBarRowLayout
{
    /// <summary>One child of the bar; <paramref name="IsBreak"/> marks a group break.</summary>
    public readonly record struct Item(bool IsBreak);

    /// <summary>A placed control: its child index, its left edge within the row, and its size.</summary>
    public readonly record struct Placed(int Index, double X, double Width, double Height);

    /// <summary>One row of placed controls, with its width and height.</summary>
    public sealed record Row(List<Placed> Items, double Width, double Height);

    /// <summary>
    /// Lays the items into rows no wider than <paramref name="maxWidth"/> (a single control wider than
    /// that still gets a row of its own). <paramref name="measure"/> takes a child index and the width
    /// offered and returns the child's size. Breaks are not measured and place nothing.
    /// </summary>
    public static List<Row> Rows(IReadOnlyList<Item> items, double maxWidth, double controlSpacing,
        double groupSpacing, Func<int, double, (double Width, double Height)> measure)
    {
        var rows = new List<Row>();
        var current = new List<Placed>();
        double x = 0, height = 0;
        bool afterBreak = false;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].IsBreak)
            {
                // A break at the start of a row has nothing to separate.
                if (current.Count > 0) afterBreak = true;
                continue;
            }
            var (w, h) = measure(i, maxWidth);
            double gap = current.Count == 0 ? 0 : afterBreak ? groupSpacing : controlSpacing;
            if (current.Count > 0 && x + gap + w > maxWidth)
            {
                rows.Add(new Row(current, x, height));
                current = new List<Placed>();
                x = 0;
                height = 0;
                gap = 0;
            }
            current.Add(new Placed(i, x + gap, w, h));
            x += gap + w;
            height = Math.Max(height, h);
            afterBreak = false;
        }
        if (current.Count > 0) rows.Add(new Row(current, x, height));
        return rows;
    }
}
