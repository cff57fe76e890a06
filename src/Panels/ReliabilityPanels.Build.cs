/*
 * Rebuilds three panels from engine state held in Ds. The two report panels fetch sections for
 * their analysis id and remove the elements their previous layout added. They then show a
 * placeholder or lay the sections out below a fixed first header and view, recording the first
 * table, the banner and the section list for export. The reliability plot wires its chart's
 * builder and hit tester to the interaction settings, and reports the plot rect that notes sit on.
 * The repeated-measures constructor reads its config, vocabulary and summaries before building the
 * chips, and schedules the first rebuild last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// The reliability report's rebuild and its drill-down event.
public sealed partial class ReliabilityPanel
{
    /// <summary>Drill Down to Reliability Plot was picked from a row menu.</summary>
    public event Action PlotDrillRequested
    {
        // Handlers are stored in the _drillDown delegate, so adding the same handler twice makes
        // it run twice, and one removal drops only one copy.
        add => _drillDown += value;
        remove => _drillDown -= value;
    }

    /// <summary>Lays out the stored analysis's sections: the first under the main header, the rest
    /// as titled sections below it; the item rows offer reverse scoring.</summary>
    private void Rebuild()
    {
        RebuildRaise();
        var rep = Ds.ReliabilitySections(_analysisId, _report.HiddenColumnKeys);
        _last = rep;
        // Only the elements recorded by the previous layout callback are removed, so repeated
        // rebuilds don't pile up sections in the stack.
        foreach (var h in _sectionHeaders) _stack.Children.Remove(h);
        foreach (var v in _sectionViews) _stack.Children.Remove(v);
        _sectionHeaders.Clear();
        _sectionViews.Clear();
        // A null or empty report clears the first table, banner and section list, so
        // PrintSections-style export sees nothing. A non-empty engine message replaces the default
        // prompt.
        if (rep == null || rep.Sections.Count == 0)
        {
            _currentReport = null;
            _currentBanner = null;
            _currentSections = null;
            Host.Content = Placeholder(rep?.Message is { Length: > 0 } message ? message : Loc.T("Select at least two items."));
            return;
        }
        // The section list and first table are recorded only for a non-empty report; the empty
        // path above returns before reaching here.
        ApplyCardNotes(rep.Sections);
        _currentSections = rep.Sections.Select(s => (s.Label, s.Table)).ToList();
        _currentReport = rep.Sections[0].Table;
        _currentBanner = rep.Banner;
        // Item tables list one row per item, so their rows offer the scoring toggle.
        LayOutSections(_stack, _mainHeader, _report, rep.Sections, rep.Banner, Rebuild,
            (header, view) => { _sectionHeaders.Add(header); _sectionViews.Add(view); },
            s => s.SectionKey.Contains("item", StringComparison.OrdinalIgnoreCase) ? ItemMenu : SectionMenu);
        // Host gets the scroll viewer back, replacing any placeholder left by an earlier empty
        // rebuild.
        Host.Content = _scroll;
    }
}

/// The reliability plot's rebuild, inspector and note plot.
public sealed partial class ReliabilityPlotPanel
{
    /// <summary>Draws the plot for the stored item selection (the controls store it before they
    /// call here).</summary>
    private void Rebuild()
    {
        RebuildRaise();
        // Zoom turns the marquee on or off; with tooltips off the hit tester is null, so hovering
        // finds nothing.
        var (zoom, tooltips) = Ds.GetInteraction(_analysisId);
        _chart.EnableMarquee = zoom;
        _chart.Builder = Display;
        _chart.HitTester = tooltips ? Hover : null;
        _contentHost.Content = _chart;
        if (_inspectorVisible) ConfigureInspector();
        // Builder may be the same Display method as before, so the explicit invalidation makes the
        // chart redraw with the newly stored selection.
        _chart.InvalidateVisual();
        ContentSettled();
    }

    private void ConfigureInspector()
    {
        if (_inspector == null) return;
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
        // An empty list goes where the regression plot passes its annotation kinds.
        _inspector.Configure(new List<(string, string)>(), 1, _seriesKeysForInspector, new List<string>(),
            Ds.LegendTabShows(_analysisId), Ds.AnalysisAutoTitle(_analysisId), Ds.AxisKinds(_analysisId));
    }

    /// <summary>The plot rect the notes sit on, at the chart's current size.</summary>
    private (double, double, double, double)? CurrentPlot()
    {
        double w = _chart.ActualWidth, h = _chart.ActualHeight;
        // A chart not yet laid out has zero size, so it yields null instead of asking the engine
        // for a degenerate rect.
        if (w <= 0 || h <= 0) return null;
        return Ds.ReliabilityPlotRect(w, h, _analysisId);
    }
}

/// The repeated-measures panel's construction and rebuild.
public sealed partial class RepeatedMeasuresPanel
{
    public RepeatedMeasuresPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        // The stored config is used only when the id is non-empty and the engine returns one. A
        // new analysis with an empty id, or a null result, falls back to the defaults.
        _config = (analysisId.Length > 0 ? ds.RepeatedMeasuresConfig(analysisId) : null) ?? ds.RepeatedMeasuresDefaults();
        // This set is the Between Subjects picker's selection, seeded from the config's between
        // factors.
        _between = new HashSet<string>(_config.BetweenFactors);
        _vocab = Dataset.RepeatedMeasuresVocabulary();
        // The chips read their summaries as soon as they are made.
        _summaries = analysisId.Length > 0 ? ds.GetControlBarSummaries(analysisId) : new ControlBarSummaries(null);
        _sectionElements = new List<UIElement>();
        _first = new ReportView { Embedded = true };
        _firstHeader = new TextBlock
        {
            FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize),
            FontWeight = FontWeights.SemiBold, Foreground = Brushes.Black, Margin = new Thickness(0, 0, 0, 6),
        };
        _stack = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left };
        _scroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        _factorsChip = Bar.AddLiveOptionsChip("Within Factors", FactorsValue, list =>
        {
            var define = new Button { Content = Loc.T("Define Factors…"), HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(10, 3, 10, 3) };
            // Opened after the click returns, so the popover closes before the dialog shows.
            define.Click += (_, _) => Dispatcher.BeginInvoke(new Action(OpenDefineFactors));
            list.Children.Add(define);
        });
        Hints.WithHint(_factorsChip.Button, "repeatedMeasures.factors");
        Hints.WithHint(Bar.AddColumnPicker("Between Subjects", ds.DiscreteColumns().ConvertAll(c => c.Name), _between,
            BetweenRemoveVoid).Button, "repeatedMeasures.between");
        Bar.AddDivider();
        _sectionsChip = Bar.AddLiveOptionsChip("Show", SectionsSummary, list =>
        {
            list.Children.Add(StratumControlBar.ChipCheck(_vocab.FactorsLabel, _config.ShowFactors, SetShowFactors));
            list.Children.Add(StratumControlBar.ChipCheck(_vocab.SphericityLabel, _config.ShowSphericity, SetShowSphericity));
            list.Children.Add(StratumControlBar.ChipCheck(_vocab.DescriptivesLabel, _config.ShowDescriptives, SetShowDescriptives));
            // With no corrections in the vocabulary, the separator and caption are skipped as well
            // as the checks.
            if (_vocab.Corrections.Count == 0) return;
            list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
            list.Children.Add(StratumControlBar.ChipCaption("Sphericity Corrections"));
            foreach (var c in _vocab.Corrections)
            {
                var raw = c.Raw;
                list.Children.Add(StratumControlBar.ChipCheck(c.Label, _config.Corrections.Contains(raw), on =>
                    Write(cfg =>
                    {
                        // Kept in the vocabulary's order.
                        var picked = new HashSet<string>(cfg.Corrections);
                        if (on) picked.Add(raw); else picked.Remove(raw);
                        // The new list is rebuilt by walking the vocabulary. For example, with
                        // vocabulary A, B, C and a config of [C], checking A gives [A, C], not [C,
                        // A]. Any stored entry the vocabulary lacks is dropped.
                        cfg.Corrections = _vocab.Corrections.Select(k => k.Raw).Where(picked.Contains).ToList();
                    })));
            }
        });
        Hints.WithHint(_sectionsChip.Button, "repeatedMeasures.show");

        // The first header and view are added once and stay for the panel's life; Rebuild removes
        // only the elements recorded in _sectionElements.
        _stack.Children.Add(_firstHeader);
        _stack.Children.Add(_first);
        _scroll.Content = _stack;
        AddColumnVisibility(_first, Rebuild);
        Host.Content = _scroll;
        // The first rebuild is scheduled only after the chips, the stack and Host are set up,
        // since Rebuild writes to all of them.
        ScheduleInitialRebuild(Rebuild);
    }

    /// <summary>Lays out the stored design's report: the first section under its header, the rest
    /// as titled sections below.</summary>
    private void Rebuild()
    {
        RebuildRaise();
        var rep = Ds.RepeatedMeasuresReport(_analysisId, _first.HiddenColumnKeys);
        // Headers and views are tracked together in one list, so a single loop removes both.
        foreach (var e in _sectionElements) _stack.Children.Remove(e);
        _sectionElements.Clear();
        if (rep == null || rep.Sections.Count == 0)
        {
            _currentReport = null;
            _currentBanner = null;
            _currentSections = null;
            // Same placeholder rule as the reliability report: the engine's empty message when it
            // has one, else the prompt to define factors and cells.
            Host.Content = Placeholder(rep?.EmptyMessage is { Length: > 0 } message ? message
                : Loc.T("Define the within-subject factors and pick a column for every cell."));
            return;
        }
        ApplyCardNotes(rep.Sections);
        _currentSections = rep.Sections.Select(s => (s.Label, s.Table)).ToList();
        _currentReport = rep.Sections[0].Table;
        _currentBanner = rep.Banner;
        LayOutSections(_stack, _firstHeader, _first, rep.Sections, rep.Banner, Rebuild,
            (header, view) => { _sectionElements.Add(header); _sectionElements.Add(view); });
        Host.Content = _scroll;
    }
}
