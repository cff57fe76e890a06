/*
 * Builds the biplot panel. The constructor restores the saved parameters, groups, standardise flag
 * and two axis choices, builds the control bar and plot area, and wires notes, marking, zoom and
 * loupe drag. It then rebuilds once. Rebuild writes the options to the engine first and then reads
 * back the axis choices, so the X and Y pickers list the components the engine reports for the
 * current parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StratumWin.Charts;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The biplot panel's construction, control bar and rebuild.</summary>
public sealed partial class BiplotPanel
{
    /// <summary>
    /// This shared empty list gives the inspector no annotation kinds for the biplot.
    /// </summary>
    private static readonly List<string> BiplotAnnotationKinds = new();

    public BiplotPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _numeric = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();
        var cfg = ds.GetBiplot(analysisId) ?? new BiplotConfig();
        RestoreSaved(cfg.ParamsCsv, _params);
        RestoreSaved(cfg.GroupsCsv, _groups);
        _standardise = cfg.Standardise != 0;
        // Saved axis values below zero are raised to 0, so a saved -1 becomes 0.
        _pc1 = Math.Max(0, cfg.Pc1);
        _pc2 = Math.Max(0, cfg.Pc2);

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
            IsChartShown, () => ChartPanelParts.PlotOf(_chart), OnStyleChanged, SupportsLoupe);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        _chart.EnableRowMarking(Ds, _analysisId, Ds.BiplotRowMarker(_analysisId));
        _chart.EnableZoom(Ds, _analysisId, ZoomGeometry, _chart.InvalidateVisual);
        EnableLoupeDrag();

        Rebuild();
        _built = true;
    }

    /// <summary>
    /// The list always has at least one item: a count of 0 gives just PC1, and a count of 3 gives
    /// PC1, PC2, PC3.
    /// </summary>
    private static List<string> PcItems(int count) =>
        Enumerable.Range(1, Math.Max(1, count)).Select(i => "PC" + i).ToList();

    /// <summary>The parameter and group pickers, the standardise toggle and the two axis pickers.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        Bar.AddColumnPicker("Parameters", _numeric.ConvertAll(n => n.Name), _params, Rebuild, allowNone: false);
        Bar.AddColumnPicker("Groups", _discrete.ConvertAll(d => d.Name), _groups, Rebuild, allowNone: true);
        Bar.AddToggle("Standardise", _standardise, OnStandardiseToggled);
        Bar.AddDivider();
        // These first lists use _pcCount as it stands before any Rebuild, and Rebuild replaces
        // them once the engine reports its choices.
        _pc1Picker = Bar.AddMenuPickerH("X Axis", PcItems(_pcCount), _pc1, OnPc1Picked);
        _pc2Picker = Bar.AddMenuPickerH("Y Axis", PcItems(_pcCount), _pc2, OnPc2Picked);
    }

    /// <summary>Writes the options to the engine, refreshes the axis pickers from the engine's
    /// choices and redraws the chart.</summary>
    private void Rebuild()
    {
        RebuildRaise();
        string groupsCsv = PickCsv(new(), _groups);
        Ds.SetBiplot(_analysisId, _standardise, _pc1, _pc2, PickCsv(new(), _params), groupsCsv);
        // The engine may change the axes, so its Pc1, Pc2 and count replace the local values. When
        // it reports nothing, the previous values and picker items stay.
        if (Ds.BiplotAxisChoices(_analysisId) is { } choices)
        {
            _pcCount = Math.Max(1, choices.Count);
            _pc1 = choices.Pc1;
            _pc2 = choices.Pc2;
            _pc1Picker.SetItems(PcItems(_pcCount), _pc1);
            _pc2Picker.SetItems(PcItems(_pcCount), _pc2);
        }
        _chart.Builder = BuildDisplayList;
        _chart.HitTester = HitTestChart;
        _contentHost.Content = _chart;
        ComputeInspectorConfig(groupsCsv);
        if (_inspectorVisible) ConfigureInspector();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        // The biplot has no gallery, so the inspector gets an empty cell list and one column.
        _inspector.Configure(new List<(string, string)>(), 1, _seriesKeysForInspector ?? new(), BiplotAnnotationKinds,
            _hasLegendForInspector, Ds.AnalysisAutoTitle(_analysisId), Ds.AxisKinds(_analysisId));
    }
}
