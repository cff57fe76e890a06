using System.Collections.Generic;
using StratumWin.Charts;
using StratumWin.Native;

namespace StratumWin.Panels
{
    /// <summary>The scree panel's construction, control bar and rebuild.</summary>
    public sealed partial class ScreePanel
    {
        private static readonly List<string> ScreeAnnotationKinds = new List<string>();

        public ScreePanel(Dataset ds, string analysisId) : base(ds)
        {
            _analysisId = analysisId;
            _numeric = ds.NumericColumns();
            _discrete = ds.DiscreteColumns();
            var cfg = ds.GetScree(analysisId) ?? new ScreeConfig();
            _isCorrespondence = cfg.Source == "correspondence";
            RestoreSaved(cfg.ParamsCsv, _params);
            _standardise = cfg.Standardise != 0;
            _cumulative = cfg.Cumulative != 0;
            _kaiser = cfg.Kaiser != 0;
            _barMarks = cfg.BarMarks != 0;
            _rowVar = SavedName(cfg.RowVar);
            _colVar = SavedName(cfg.ColVar);
            _freq = SavedName(cfg.Frequency);
            _inclMissing = cfg.InclMissing != 0;

            BuildBar();
            _plotGrid.Children.Add(_contentHost);
            _plotGrid.Children.Add(_noteOverlay);
            _chartArea.Children.Add(_plotGrid);
            Host.Content = _chartArea;

            _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
                IsChartShown, () => ChartPanelParts.PlotOf(_chart), OnDisplayChanged);
            AttachChartContextMenu(BuildChartContextMenu());
            _chart.EnableMarquee = true;
            _chart.EnableZoom(Ds, _analysisId, ZoomGeometry, _chart.InvalidateVisual);

            Rebuild();
            _built = true;
        }

        /// <summary>The source's pickers (parameters, or the correspondence table's columns),
        /// then the display toggles.</summary>
        private void BuildBar()
        {
            Bar.Clear();
            if (_isCorrespondence)
            {
                Bar.AddCorrespondenceColumnControls(_discrete.ConvertAll(d => d.Name),
                    Ds.FrequencyColumns().ConvertAll(d => d.Name),
                    GetRowVar, SetRowVar, GetColVar, SetColVar, GetFreq, SetFreq,
                    _inclMissing, SetInclMissing, Rebuild);
            }
            else
            {
                Bar.AddColumnPicker("Parameters", _numeric.ConvertAll(n => n.Name), _params, Rebuild, allowNone: false);
                Bar.AddToggle("Standardise", _standardise, SetStandardise);
                Bar.AddDivider();
            }
            Bar.AddToggle("Cumulative", _cumulative, SetCumulative);
            if (!_isCorrespondence) Bar.AddToggle("Kaiser Line", _kaiser, SetKaiser);
            Bar.AddToggle("Bar Marks", _barMarks, SetBarMarks);
        }

        /// <summary>Writes the options to the engine and redraws the chart.</summary>
        private void Rebuild()
        {
            RebuildRaise();
            if (_isCorrespondence)
                Ds.SetCorrespondenceScree(_analysisId, DiscreteIdx(_rowVar), DiscreteIdx(_colVar), _inclMissing,
                    PickIndex(_freq), _cumulative, _barMarks);
            else
                Ds.SetScree(_analysisId, _standardise, _cumulative, _barMarks, _kaiser, PickCsv(new(), _params));
            _chart.Builder = ZoomDisplayList;
            _chart.HitTester = HitTest;
            _contentHost.Content = _chart;
            ComputeInspectorConfig();
            if (_inspectorVisible) ConfigureInspector();
            ContentSettled();
        }

        private void ConfigureInspector()
        {
            if (_inspector == null) return;
            _inspector.Configure(new List<(string, string)>(), 1, _seriesKeysForInspector, ScreeAnnotationKinds,
                Ds.LegendTabShows(_analysisId), Ds.AnalysisAutoTitle(_analysisId), Ds.AxisKinds(_analysisId));
        }
    }
}
