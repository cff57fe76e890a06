using System;
using System.Collections.Generic;
using StratumWin.Charts;
using StratumWin.Controls;

namespace StratumWin.Panels;

/// <summary>
/// A piece the distribution chart panels share: the plot a single chart's notes sit on.
/// </summary>
internal static class ChartPanelParts
{
    /// <summary>The plot of the chart <paramref name="chart"/> draws at its present size: the
    /// clip of its display list, or the whole chart when the list clips nothing. Null before
    /// layout or without a builder.</summary>
    public static (double x0, double y0, double w, double h)? PlotOf(DisplayListChartView chart)
    {
        double w = chart.ActualWidth, h = chart.ActualHeight;
        if (w <= 0 || h <= 0 || chart.Builder is not { } build) return null;
        return (build(w, h) is { } ops ? DisplayListGeometry.Plot(ops) : null) ?? (0, 0, w, h);
    }
}
