using System.Collections.Generic;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The correspondence map panel's rebuild and inspector configuration.</summary>
public sealed partial class CorrespondenceMapPanel
{
    private static readonly List<string> CorrespondenceMapAnnotationKinds = new();

    /// <summary>Writes the options to the engine, refreshes the dimension pickers and redraws the map.</summary>
    void Rebuild()
    {
        RebuildRaise();
        Ds.SetCorrespondenceMap(_analysisId, RowIdx(), ColIdx(), _dim1, _dim2, _inclMissing, FreqIdx(),
            _ellipses, _ellipsePercent);
        RefreshDimPickers();
        var (zoom, tooltips) = Ds.GetInteraction(_analysisId);
        _chart.EnableMarquee = zoom;
        _chart.Builder = (w, h) => BuildDisplayList(w, h) ?? new();
        _chart.HitTester = tooltips ? HitTestChart : null;
        _chart.EnableRowMarking(Ds, _analysisId, Ds.CorrespondenceMapRowMarker(_analysisId));
        _contentHost.Content = _chart;
        ComputeInspectorConfig();
        if (_inspectorVisible) ConfigureInspector();
        ContentSettled();
    }

    void ConfigureInspector()
    {
        if (_inspector == null) return;
        _inspector.Configure(new List<(string, string)>(), 1, _seriesKeysForInspector, CorrespondenceMapAnnotationKinds,
            Ds.LegendTabShows(_analysisId), Ds.AnalysisAutoTitle(_analysisId), Ds.AxisKinds(_analysisId), allowsAnnotationStamps: false);
    }
}
