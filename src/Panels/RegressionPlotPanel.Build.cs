using System.Collections.Generic;
using StratumWin.Charts;
using StratumWin.Native;

namespace StratumWin.Panels
{
    /// <summary>The regression plot panel's rebuild, inspector configuration, plot and reveal.</summary>
    public sealed partial class RegressionPlotPanel
    {
        private static readonly List<string> RegressionPlotAnnotationKinds = new List<string>();

        /// <summary>Writes the plot kind and predictor to the engine and shows the plot, or the
        /// engine's fit failure.</summary>
        private void Rebuild()
        {
            RebuildRaise();
            Ds.SetRegressionPlot(_analysisId, _plotKind, _predictorIdx);
            var cfg = Ds.GetRegressionPlot(_analysisId);
            if (cfg != null && cfg.FitFailure.Length > 0)
            {
                _contentHost.Content = Placeholder(cfg.FitFailure);
            }
            else
            {
                var (zoom, tooltips) = Ds.GetInteraction(_analysisId);
                _chart.EnableMarquee = zoom;
                _chart.Builder = (w, h) => Ds.RegressionPlotDisplayList(w, h, _analysisId) ?? new List<DrawOp>();
                _chart.HitTester = tooltips ? (px, py, w, h) => Ds.RegressionPlotHitTest(w, h, px, py, _analysisId) : null;
                _contentHost.Content = _chart;
            }
            if (_inspectorVisible) ConfigureInspector();
            ContentSettled();
        }

        private void ConfigureInspector()
        {
            if (_inspector == null) return;
            _inspector.Configure(new List<(string, string)>(), 1, SeriesRows(Ds.SeriesTabRows(_analysisId)),
                RegressionPlotAnnotationKinds, Ds.LegendTabShows(_analysisId), Ds.AnalysisAutoTitle(_analysisId),
                Ds.AxisKinds(_analysisId));
        }

        /// <summary>The plot the notes sit on: the clipped plot of the drawn chart, or the whole chart.</summary>
        private (double x0, double y0, double w, double h)? CurrentPlot() => ChartPanelParts.PlotOf(_chart);

        /// <summary>The Ctrl+click reveal: the row under the point, at the response column.</summary>
        private (int Id, string Column)? HitRevealAt(System.Windows.Point p)
        {
            int row = Ds.RegressionPlotHitRow(_chart.ActualWidth, _chart.ActualHeight, p.X, p.Y, _analysisId);
            if (row < 0) return null;
            return (row, _responseIdx >= 0 && _responseIdx < Ds.ColumnCount ? Ds.ColumnNames[_responseIdx] : "");
        }
    }
}
