using System;
using StratumWin.Charts;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The slopegraph panel's rebuild and inspector configuration.</summary>
public sealed partial class SlopegraphPanel
{
    /// <summary>Writes the options to the engine and shows the chart with the bar's interaction
    /// settings.</summary>
    private void Rebuild()
    {
        RebuildRaise();
        UpdateControlVisibility();
        Ds.SetSlopegraph(_analysisId, _inputForm, PickCsvOrdered(_stages), PickIndex(_labelSet, _discrete),
            PickIndex(_entitySet, _discrete), PickIndex(_stageColSet, _stage), PickIndex(_valueSet, _numeric),
            _statCode, _colorMode, _showYAxis, _wideLines);
        var (zoom, tooltips) = Ds.GetInteraction(_analysisId);
        _chart.EnableMarquee = zoom;
        _chart.Builder = (w, h) => DrawOps(w, h) ?? new();
        _chart.HitTester = tooltips ? HitTest : null;
        _chart.EnableRowMarking(Ds, _analysisId, Ds.SlopegraphRowMarker(_analysisId));
        _chart.EnableZoom(Ds, _analysisId, ZoomGeometry, _chart.InvalidateVisual);
        _contentHost.Content = _chart;
        ComputeInspectorConfig();
        if (_inspectorVisible) ConfigureInspector();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        _inspector.Configure(Array.Empty<(string, string)>(), 1, _seriesKeysForInspector, Array.Empty<string>(),
            _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId), Ds.AxisKinds(_analysisId));
    }

    /// <summary>The plot the notes sit on, from the engine.</summary>
    private (double x0, double y0, double w, double h)? CurrentPlot()
    {
        double w = _chart.ActualWidth, h = _chart.ActualHeight;
        if (w <= 0 || h <= 0) return null;
        return Ds.SlopegraphPlotRect(w, h, _analysisId) is { } r ? (r.X, r.Y, r.W, r.H) : null;
    }
}
