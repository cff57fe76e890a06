/*
 * Builds and refreshes a control chart panel whose kind (Imr, Xbar, Proportion, Count, Cusum or
 * Ewma) comes from the mode key. The constructor maps the key to a kind, gathers the column lists,
 * restores the saved config into fields and builds a bar whose column roles and chips depend on
 * the kind. It then stacks the plot layers and wires notes, row marking, reveal and zoom before
 * the first Rebuild. Rebuild sends every option to the engine in one call, reads back the bar
 * summaries, and shows either a gallery of keyed charts or the single chart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Panels;

// The control chart panel's construction, control bar, rebuild and inspector.
public sealed partial class ControlChartPanel
{
    public ControlChartPanel(Dataset ds, string analysisId, string modeKey) : base(ds)
    {
        _analysisId = analysisId;
        _modeKey = modeKey;
        // Any key not listed, including an empty one, falls back to Kind.Imr; for example "pChart"
        // gives Kind.Proportion and "runChart" gives Kind.Imr.
        _kind = modeKey switch
        {
            "xbarChart" => Kind.Xbar,
            "pChart" => Kind.Proportion,
            "cChart" => Kind.Count,
            "cusumChart" => Kind.Cusum,
            "ewmaChart" => Kind.Ewma,
            _ => Kind.Imr,
        };
        _numeric.AddRange(ds.NumericColumns());
        _discrete.AddRange(ds.DiscreteColumns());
        _subgroup.AddRange(ds.SubgroupColumns());
        _axis.AddRange(ds.AxisColumns());
        // The subgroup and phase roles bind through their binding members. The gallery role binds
        // the _gallery set itself, which is the same set the Gallery picker edits.
        _roles = new ChartRoleBinding(modeKey)
            .With(ChartRole.Subgroup, SubgroupBinding).With(ChartRole.Phase, PhaseBinding).With(ChartRole.Gallery, _gallery);
        // Summaries start from a null source so the chips have something to show; Rebuild replaces
        // them with the engine's summaries after each write.
        _summaries = new ControlBarSummaries(null);

        var cfg = ds.GetControlChart(analysisId) ?? new ControlChartConfig();
        _valueCol = cfg.ValueCol;
        _subgroupCol = cfg.SubgroupCol;
        _sampleSizeCol = cfg.SampleSizeCol;
        _orderCol = cfg.OrderCol;
        _subgroupSize = cfg.SubgroupSize;
        _dispersionMode = cfg.DispersionMode;
        _limitsSource = cfg.LimitsSource;
        _rulesMask = cfg.RulesMask;
        // The flag word is split into four booleans here, and Rebuild packs the same four back
        // into the word it sends. Only these four bits are written on the next rebuild.
        _attrNormalize = (cfg.Flags & ControlChartFlags.AttrNormalize) != 0;
        _cusumFIR = (cfg.Flags & ControlChartFlags.CusumFIR) != 0;
        _showZones = (cfg.Flags & ControlChartFlags.ShowZones) != 0;
        _laney = (cfg.Flags & ControlChartFlags.Laney) != 0;
        _customCenter = cfg.CustomCenter;
        _customSigma = cfg.CustomSigma;
        _cusumK = cfg.CusumK;
        _cusumH = cfg.CusumH;
        _ewmaLambda = cfg.EwmaLambda;
        _ewmaL = cfg.EwmaL;
        RestoreSaved(cfg.GalleryCsv, _gallery);
        _phaseCol = cfg.PhaseCol;
        _phaseMode = cfg.PhaseMode;
        _baselinePhase = cfg.BaselinePhase ?? "";
        _kSigma = cfg.KSigma;
        _mrSpan = cfg.MrSpan;
        _mrMethod = cfg.MrMethod;
        // An empty saved map leaves the field's starting value in place rather than clearing it.
        if (!string.IsNullOrEmpty(cfg.RuleRunLengths)) _ruleRunLengths = cfg.RuleRunLengths;

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content = _chartArea;

        _notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId, IsChartShown, CurrentPlot, AfterRebuild);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee = true;
        _chart.EnableRowMarking(Ds, _analysisId, Ds.ControlChartRowMarker(_analysisId));
        _chart.EnableReveal(p => Ds.ControlChartHitReveal(_analysisId, _chart.ActualWidth, _chart.ActualHeight, p.X, p.Y));
        _chart.EnableZoom(Ds, _analysisId, ZoomGeometry, _chart.InvalidateVisual);

        Rebuild();
        _built = true;
    }

    /// <summary>The column roles of the chart kind, its chart-type and dispersion choices, the
    /// limits, rules and moving-range chips, the zones toggle and the gallery picker.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        string valueLabel = _kind switch
        {
            Kind.Proportion => "Defectives",
            Kind.Count => "Defects",
            _ => "Value",
        };
        AddColumnRole(valueLabel, _numeric, ValueColumn, SetValueColumn, required: true);
        switch (_kind)
        {
            case Kind.Proportion:
                AddColumnRole("Sample Size", _numeric, AttributeSampleSizeColumn, SetAttributeSampleSizeColumn);
                AddColumnRole("Subgroup", _subgroup, SubgroupColumn, SetSubgroupColumn);
                // The menu index comes from two flags, in this menu's own order: not normalised
                // gives 1, normalised with Laney gives 2, and normalised without Laney gives 0.
                // The count menu below maps the same three cases to 0, 2 and 1, so the two
                // mappings are not interchangeable.
                Bar.AddMenuPicker("Chart", EngineConstants.PickerLabels(EngineConstants.Picker.AttributeRateChart),
                    !_attrNormalize ? 1 : _laney ? 2 : 0, SetAttributeMode);
                break;
            case Kind.Count:
                Bar.AddMenuPicker("Chart", EngineConstants.PickerLabels(EngineConstants.Picker.AttributeCountChart),
                    !_attrNormalize ? 0 : _laney ? 2 : 1, SetCountMode);
                _unitsPicker = AddColumnRole("Units", _numeric, SampleSizeColumn, SetSampleSizeColumn);
                AddColumnRole("Subgroup", _subgroup, SubgroupColumn, SetSubgroupColumn);
                break;
            case Kind.Imr:
                break;
            // Xbar, Cusum and Ewma share the subgroup column and a size stepper over 2 to 50; only
            // Xbar also gets the dispersion menu.
            default:
                AddColumnRole("Subgroup", _subgroup, SubgroupColumn, SetSubgroupColumn);
                _subgroupSizeStepper = Bar.AddStepper("Subgroup Size", _subgroupSize, 2, 50, SetSubgroupSize);
                if (_kind == Kind.Xbar)
                    Bar.AddMenuPicker("Dispersion", EngineConstants.PickerLabels(EngineConstants.Picker.ControlChartDispersion),
                        _dispersionMode, SetDispersionMode);
                break;
        }
        AddColumnRole("Order", _axis, OrderColumn, SetOrderColumn);
        AddColumnRole("Phase", _discrete, PhaseColumn, SetPhaseColumn);
        Bar.AddDivider();
        _limitsChip = Bar.AddLiveOptionsChip("Limits", LimitsSummary, BuildLimitsRows);
        if (!IsSmallShift)
        {
            _rulesChip = Bar.AddLiveOptionsChip("Rules", RulesSummary, BuildRulesRows);
            Bar.AddToggle("Zones", _showZones, SetShowZones);
        }
        // The moving-range chip is created only for Imr. Rebuild refreshes it through a null
        // check.
        if (_kind == Kind.Imr)
            _movingRangeChip = Bar.AddLiveOptionsChip("Moving Range", MovingRangeSummary, BuildMovingRangeRows);
        Bar.AddDivider();
        Bar.AddColumnPicker("Gallery", _discrete.ConvertAll(d => d.name), _gallery, Rebuild,
            allowNone: true, excluded: GalleryExcluded);
        UpdateControlVisibility();
    }

    /// <summary>The rules rows: one check and run-length stepper per rule, then the presets.</summary>
    private void BuildRulesRows(StackPanel list)
    {
        foreach (var r in Ds.ControlChartRuleRunLengths(_analysisId))
        {
            int rule = r.Rule;
            list.Children.Add(StratumControlBar.ChipCheck(r.Label, IsRuleEnabled(r),
                on => { ToggleRuleBit(1 << (rule - 1), on); _rulesChip?.Rebuild(); }));
            // A run-length stepper appears only when the rule allows more than one length.
            if (r.Max > r.Min)
                list.Children.Add(StratumControlBar.ChipStepper("Run Length", r.K, r.Min, r.Max, 1,
                    k => ApplyRuleRunLength(rule, k)));
        }
        list.Children.Add(new Separator());
        list.Children.Add(StratumControlBar.ChipActionRow("All Rules", EnableAllRules));
        list.Children.Add(StratumControlBar.ChipActionRow("Western Electric Rules", UseWesternElectricRules));
        list.Children.Add(StratumControlBar.ChipActionRow("No Rules", DisableAllRules));
    }

    /// <summary>Records one rule's run length in the per-rule map (a JSON object keyed by rule
    /// number) sent to the engine; an empty or unreadable map starts afresh.</summary>
    private void SetRunLength(int rule, int k)
    {
        JsonObject lengths;
        // A parse that yields something other than an object, such as an array, also starts from
        // an empty object through the as cast.
        try { lengths = JsonNode.Parse(string.IsNullOrEmpty(_ruleRunLengths) ? "{}" : _ruleRunLengths) as JsonObject ?? new JsonObject(); }
        catch (JsonException) { lengths = new JsonObject(); }
        // Keys are rule numbers in invariant culture, so rule 2 at length 9 sets "2": 9. This
        // overwrites any earlier length for that rule and keeps the other rules.
        lengths[rule.ToString(CultureInfo.InvariantCulture)] = k;
        // The compact JSON is only stored here; it reaches the engine on the next Rebuild.
        _ruleRunLengths = lengths.ToJsonString();
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
    /// engine makes one.</summary>
    private void Rebuild()
    {
        if (!_renderOnly) RebuildRaise();
        int flags = (_attrNormalize ? ControlChartFlags.AttrNormalize : 0) | (_cusumFIR ? ControlChartFlags.CusumFIR : 0)
            | (_showZones ? ControlChartFlags.ShowZones : 0) | (_laney ? ControlChartFlags.Laney : 0);
        Ds.SetControlChart(_analysisId, _valueCol, _subgroupCol, _sampleSizeCol, _orderCol, _subgroupSize,
            _dispersionMode, _limitsSource, _rulesMask, flags, _customCenter, _customSigma, _cusumK, _cusumH,
            _ewmaLambda, _ewmaL, PickCsv(new(), _gallery), _phaseCol, _phaseMode, _baselinePhase, _kSigma,
            _mrSpan, _mrMethod, _ruleRunLengths);
        // Summaries are read after the write so the chips below show the settings just sent.
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _limitsChip?.RefreshSummary();
        _rulesChip?.RefreshSummary();
        _movingRangeChip?.RefreshSummary();
        UpdateControlVisibility();

        _galleryActive = IsGalleryMode;
        if (_galleryActive)
        {
            var keys = Ds.ControlChartGalleryKeys(_analysisId);
            // Row markers and reveal callbacks are built once per rebuild, one per key in key
            // order. WireGalleryCell gets them with each cell's index and picks out that cell's
            // own.
            var markers = keys.ConvertAll(k => Ds.ControlChartRowMarker(_analysisId, k.Raw, 1));
            var reveals = keys.ConvertAll<Func<double, double, double, double, (int, string)?>>(k =>
                (w, h, px, py) => KeyedHitReveal(k.Raw, w, h, px, py));
            _galleryPanelDisplay = keys.ConvertAll(k => (k.Raw, k.Display));
            _galleryView.ConfigureCell = (i, cell) => WireGalleryCell(i, cell, markers, reveals);
            _galleryView.SetCells(
                keys.ConvertAll<Func<double, double, List<DrawOp>>>(k => (w, h) => KeyedDisplayList(k.Raw, w, h) ?? new()),
                Ds.ControlChartGalleryLegend(_analysisId), _galleryView.Columns,
                keys.ConvertAll<Func<double, double, double, double, List<TooltipRow>>>(k => (px, py, w, h) =>
                    KeyedHitTest(k.Raw, px, py, w, h)),
                GalleryComposer.ReadChrome(Ds, _analysisId, Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles: _galleryPanelDisplay);
            _contentHost.Content = _galleryView;
        }
        else
        {
            _galleryPanelDisplay = new();
            _chart.EmptyMessage = EmptyMessage();
            // With no value column the chart draws nothing, and a null display list also draws as
            // empty.
            _chart.Builder = (w, h) => _valueCol < 0 ? new() : GalleryCellDisplayList(w, h) ?? new();
            _chart.HitTester = QueryHit;
            _contentHost.Content = _chart;
        }
        ComputeInspectorConfig();
        if (_inspectorVisible) ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        string title = Ds.ControlChartAutoTitle(_analysisId);
        // In a gallery, the inspector gets the cell panels and column count; for the single chart
        // it gets the panel titles instead.
        if (_galleryActive)
            _inspector.Configure(_galleryPanelDisplay, _galleryView.Columns, _seriesKeysForInspector, AnnotationKinds(),
                Ds.LegendTabShows(_analysisId), title, Ds.AxisKinds(_analysisId));
        else
            _inspector.ConfigurePanels(_panelTitlesForInspector, _seriesKeysForInspector, AnnotationKinds(),
                Ds.LegendTabShows(_analysisId), title, Ds.AxisKinds(_analysisId));
    }

    /// <summary>The plot the notes sit on: the clipped plot of the drawn chart, or the whole chart.</summary>
    private (double x0, double y0, double w, double h)? CurrentPlot()
    {
        double w = _chart.ActualWidth, h = _chart.ActualHeight;
        // Returns null before layout or without a value column, so notes have no plot until both
        // exist. Otherwise the result is the display list's clip, or the whole chart, e.g. (0, 0,
        // 400, 300) for a 400 by 300 chart whose list clips nothing.
        if (w <= 0 || h <= 0 || _valueCol < 0) return null;
        return (GalleryCellDisplayList(w, h) is { } ops ? DisplayListGeometry.Plot(ops) : null) ?? (0, 0, w, h);
    }
}
