/*
 * Sends the panel's axis list, color-by column, normalization, inverted axes and color ramp to the
 * engine, then points the chart's drawing, hit testing and plot geometry at the engine's output
 * for this analysis. The axis chips edit `_vars` and `_invertedSet`, which `Rebuild` reads.
 * Toggling an axis's inversion rebuilds the chart at once. Removing an axis goes through
 * `RebuildAxisEditor`, and dragging one goes through `MoveAxis`. The inspector is configured only
 * after `Rebuild` has recomputed its settings, and only while it is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using StratumWin.Charts;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/// <summary>The parallel plot panel's rebuild, axis chips and inspector configuration.</summary>
public sealed partial class ParallelPlotPanel
{
    /// <summary>Writes the options to the engine and shows the chart with the bar's interaction
    /// settings.</summary>
    private void Rebuild()
    {
        RebuildRaise();
        // Only the first color-by column is passed. With none chosen, an empty name is looked up
        // instead.
        Ds.SetParallelPlot(_analysisId, PickCsvOrdered(_vars), PickIndex(_colorBySet.FirstOrDefault() ?? ""),
            _normalization, PickCsv(new(), _invertedSet), _rampCode);
        // The interaction settings are read after the plot is set. Zoom turns the marquee on, and
        // with tooltips off the hit tester is null, so the chart shows no tooltips.
        var (zoom, tooltips) = Ds.GetInteraction(_analysisId);
        _chart.EnableMarquee = zoom;
        // The builder is called with the chart's size at draw time, so a resize redraws from the
        // engine. A null display list becomes an empty one.
        _chart.Builder = (w, h) => Ds.ParallelPlotDisplayList(w, h, _analysisId) ?? new();
        _chart.HitTester = tooltips ? (px, py, w, h) => Ds.ParallelPlotHitTest(w, h, px, py, _analysisId) : null;
        _contentHost.Content = _chart;
        // This must run before `ConfigureInspector`, which passes the series keys and legend flag
        // it sets.
        ComputeInspectorConfig();
        if (_inspectorVisible) ConfigureInspector();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        _inspector.Configure(Array.Empty<(string, string)>(), 1, _seriesKeysForInspector, Array.Empty<string>(),
            _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId), Ds.AxisKinds(_analysisId),
            legendColorScale: _lastContinuous);
    }

    /// <summary>The plot the notes sit on, from the engine.</summary>
    private (double x0, double y0, double w, double h)? CurrentPlot()
    {
        double w = _chart.ActualWidth, h = _chart.ActualHeight;
        // Before layout the chart's actual size is zero, so no plot is asked for and null is
        // returned.
        if (w <= 0 || h <= 0) return null;
        return Ds.ParallelPlotPlotRect(w, h, _analysisId) is { } r ? (r.X, r.Y, r.W, r.H) : null;
    }

    /// <summary>The row and column a Ctrl+click on the chart reveals.</summary>
    private (int, string)? HitRevealAt(Point p) =>
        Ds.ParallelPlotHitReveal(_chart.ActualWidth, _chart.ActualHeight, p.X, p.Y, _analysisId);

    /// <summary>The chip of axis <paramref name="i"/>: its name, an invert toggle and a remove
    /// button. Dragging a chip onto another moves the axis before or after it.</summary>
    private FrameworkElement BuildAxisChip(int i)
    {
        string name = _vars[i];
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        row.Children.Add(new TextBlock
        {
            Text = name, FontSize = StratumTheme.BodySize, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 4, 0),
        });
        var invert = new ToggleButton
        {
            Content = "⇅", IsChecked = _invertedSet.Contains(name), ToolTip = Loc.T("Invert Axis"),
            Padding = new Thickness(3, 0, 3, 0), FontSize = StratumTheme.BodySize,
        };
        invert.Checked += (_, _) => { _invertedSet.Add(name); Rebuild(); };
        invert.Unchecked += (_, _) => { _invertedSet.Remove(name); Rebuild(); };
        row.Children.Add(invert);
        var remove = new Button
        {
            Content = "✕", ToolTip = Loc.T("Remove"), Margin = new Thickness(2, 0, 0, 0),
            Padding = new Thickness(3, 0, 3, 0), FontSize = StratumTheme.BodySize,
        };
        // The name also leaves the invert set, so an axis that is added again starts uninverted.
        remove.Click += (_, _) => { _vars.Remove(name); _invertedSet.Remove(name); RebuildAxisEditor(); };
        row.Children.Add(remove);
        var chip = new Border
        {
            Child = row, Background = ChipBackground, BorderBrush = ChipBorder, BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 2, 4, 2), Margin = new Thickness(0, 0, 4, 4),
            AllowDrop = true, Cursor = Cursors.SizeAll,
        };
        // The press remembers which chip it hit and where, in axis-editor coordinates, so the move
        // handler can measure the drag distance from there.
        chip.PreviewMouseLeftButtonDown += (_, e) => { _axisDragName = name; _axisDragStart = e.GetPosition(_axisEditor); };
        chip.PreviewMouseMove += (_, e) =>
        {
            // Only the chip the press began on tracks the move, and only while the left button is
            // still held.
            if (_axisDragName != name || e.LeftButton != MouseButtonState.Pressed) return;
            var d = e.GetPosition(_axisEditor) - _axisDragStart;
            // A drag starts once the pointer passes the system minimum drag distance on either
            // axis; smaller moves leave the click alone.
            if (Math.Abs(d.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(d.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            // The name is cleared first, so after this drag ends another needs a fresh press.
            _axisDragName = null;
            DragDrop.DoDragDrop(chip, name, DragDropEffects.Move);
        };
        chip.PreviewMouseLeftButtonUp += (_, _) => _axisDragName = null;
        chip.Drop += (_, e) =>
        {
            // The drop carries the dragged axis's name. A drop on the right half places it after
            // this axis: on a 100-pixel chip, x = 60 means after, and x = 40 means before.
            if (e.Data.GetData(typeof(string)) is string src)
                MoveAxis(src, name, e.GetPosition(chip).X > chip.ActualWidth / 2);
        };
        return chip;
    }
}
