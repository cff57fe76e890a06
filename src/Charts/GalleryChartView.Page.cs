using SkiaSharp;
using StratumWin.Native;
using StratumWin.Theme;
using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Charts;

// The gallery's heading alignment, cell titles and page drawing.
public sealed partial class GalleryChartView
{
    private const float SectionLabelSize = 13;

    /// <summary>
    /// Centres the heading across the plots rather than the whole width: from the left edge of
    /// the leftmost realized cell's plot to the right edge of the rightmost cell.
    /// </summary>
    private void LayHeadingAcrossPlots()
    {
        if (_heading.Visibility != Visibility.Visible || ActualWidth <= 0) return;
        var (target, right) = GalleryHeading.FullWidthSpan(ActualWidth);
        double left = double.MaxValue, end = double.MinValue;
        ForEachCellFrame((_, frame) =>
        {
            if (frame.Child is not DisplayListChartView chart || !frame.IsVisible) return;
            var origin = frame.TranslatePoint(new Point(0, 0), this);
            var inset = frame.BorderThickness;
            left = Math.Min(left, origin.X + inset.Left + (chart.PlotSpan?.Padding ?? 0));
            end = Math.Max(end, origin.X + frame.ActualWidth - inset.Right);
        });
        // No realized cell: the bar keeps the full-width span.
        if (left == double.MaxValue) { left = target; end = right; }
        var m = _heading.Margin;
        _heading.Margin = new Thickness(Math.Max(target, left), m.Top, Math.Max(target, ActualWidth - end), m.Bottom);
    }

    /// <summary>Cell <paramref name="index"/>'s card title as the host gave it; null without one.</summary>
    private string? CellTitle(int index) =>
        index >= 0 && index < _cellTitles.Count && _cellTitles[index].Title.Length > 0
            ? _cellTitles[index].Title : null;

    /// <summary>
    /// The page: the heading, rows line and legend strip across the top, then
    /// <paramref name="count"/> cells from <paramref name="start"/> in
    /// <paramref name="rows"/> × <paramref name="cols"/>.
    /// </summary>
    private void DrawGrid(SKCanvas canvas, float w, float h, int start, int count, int rows, int cols, bool fit)
    {
        float top = GalleryComposer.DrawChrome(canvas, w, _headingModel, RowsBand(w), _strip);
        DrawCellsFrom(canvas, top, w, h - top, start, count, rows, cols, fit);
    }

    private void DrawCellsFrom(SKCanvas canvas, float top, float w, float h, int start, int count, int rows,
        int cols, bool fit) =>
        GalleryComposer.DrawCells(canvas, 0, top, w, h, count, cols, rows, fit,
            (i, cw, ch) => start + i < _builders.Count ? _builders[start + i](cw, ch) : null);

    /// <summary>Page <paramref name="page"/> of the cells, <paramref name="rows"/> ×
    /// <paramref name="cols"/> a page, under the chrome, into the rectangle.</summary>
    public void RenderCellPageInto(SKCanvas canvas, float x, float y, float w, float h, int page, int rows, int cols)
    {
        int start = page * rows * cols;
        canvas.Save();
        canvas.Translate(x, y);
        canvas.ClipRect(new SKRect(0, 0, w, h));
        DrawGrid(canvas, w, h, start, Math.Min(rows * cols, _builders.Count - start), rows, cols, true);
        canvas.Restore();
    }

    /// <summary>One section's page: the chrome, the section's parent label, and its cells fitted
    /// to the rest.</summary>
    private void DrawSection(SKCanvas canvas, float w, float h, int i)
    {
        var (start, count) = SectionRange(i);
        float top = GalleryComposer.DrawChrome(canvas, w, _headingModel, RowsBand(w), _strip);
        top += DrawSectionLabel(canvas, w, top, _sections[i].Request);
        DrawCellsFrom(canvas, top, w, h - top, start, count, GalleryGridLayout.Rows(count, Columns), Columns, true);
    }

    /// <summary>Every section on one page: the chrome, then one band per section holding its
    /// label and its cells at the density column count.</summary>
    private void DrawSectionedPage(SKCanvas canvas, float w, float h)
    {
        float top = GalleryComposer.DrawChrome(canvas, w, _headingModel, RowsBand(w), _strip);
        float band = (h - top) / Math.Max(1, _sections.Count);
        int cols = Math.Max(1, _densityColumns);
        for (int i = 0; i < _sections.Count; i++)
        {
            var (start, count) = SectionRange(i);
            float y = top + i * band;
            float label = DrawSectionLabel(canvas, w, y, _sections[i].Request);
            DrawCellsFrom(canvas, y + label, w, band - label, start, count, GalleryGridLayout.Rows(count, cols), cols, true);
        }
    }

    /// <summary>Section <paramref name="i"/>'s cells: from its start up to the next section's.</summary>
    private (int Start, int Count) SectionRange(int i)
    {
        int start = Math.Clamp(_sections[i].Start, 0, _builders.Count);
        int end = i + 1 < _sections.Count ? Math.Clamp(_sections[i + 1].Start, start, _builders.Count) : _builders.Count;
        return (start, end - start);
    }

    private static float DrawSectionLabel(SKCanvas canvas, float w, float y, string text)
    {
        if (string.IsNullOrEmpty(text)) return 0;
        using var paint = new SKPaint
        {
            Color = SKColors.Black, IsAntialias = true, TextSize = SectionLabelSize, Typeface = StratumTheme.Bold,
        };
        canvas.DrawText(text, GalleryComposer.CellSpacing * 2, y + 6 + SectionLabelSize, paint);
        return SectionLabelSize + 10;
    }
}
