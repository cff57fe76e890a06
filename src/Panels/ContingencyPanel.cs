using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

// Contingency Tables analysis. The control bar carries the per-column
// pickers — Sub-Group (rows) / Parameter (columns) / Layer / Frequency — and
// the "Cells" / "Show" option chips. The result is the engine's
// cross-tabulation report, shown in a scrolling report view.
public sealed partial class ContingencyPanel : AnalysisPanel
{
    private readonly List<(string Name, int GlobalIdx)> _discrete;

    /// <summary>
    /// These hold global column indices, with -1 meaning nothing is picked, and are written back
    /// from the selection sets on every Persist.
    /// </summary>
    private int _subGroup, _parameter;            // persisted raw global column indices
    private bool _inclMissing;

    // Option-chip state.
    private int _cells = 1;
    /// <summary>
    /// Sparse means cells whose expected count is below 5.
    /// </summary>
    private bool _showSparse;       // "Show Sparse Cell Percentage" — expected < 5
    private bool _showStatistics;   // "Show Statistics" — the tests / measures family

    private StratumControlBar.LiveChipHandle _cellsChip;
    private StratumControlBar.LiveChipHandle _showChip;
    private ControlBarSummaries _summaries = new ControlBarSummaries(null);

    private ReportTable _currentReport;
    private string _currentBanner;
    private List<(string, ReportTable)> _currentSections;
    private readonly string _analysisId;

    public override string AnalysisId => _analysisId;
    public override ReportTable CurrentReport => _currentReport;
    public override IReadOnlyList<(string, ReportTable)> CurrentReportSections => _currentSections;
    public override string CurrentReportSubtitle => _currentBanner;

    // Per-column picker selections. The row / column pickers are single;
    // Frequency and Layer may hold more.
    private readonly HashSet<string> _subGroupSel = new();
    private readonly HashSet<string> _paramSel = new();
    private readonly HashSet<string> _layerSel = new();
    private readonly HashSet<string> _freqSel = new();
    private int _frequency = -1, _layer = -1;
    private readonly ReportView _report = Hints.WithPlotHints(new ReportView(),
        Hints.PlotHintSet("contingencyTable.interpret", false, false, "universal.zoom", false, false));

    private readonly List<ReportView> _sectionViews = new();
    private readonly List<TextBlock> _sectionHeaders = new();
    private readonly StackPanel _stack = new StackPanel
    {
        Orientation = Orientation.Vertical,
        HorizontalAlignment = HorizontalAlignment.Left
    };
    private readonly ScrollViewer _scroll = new ScrollViewer
    {
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
    };

    public ContingencyPanel(Dataset ds, string analysisId)
        : base(ds)
    {
        // Seed into a selection set, resolving the saved name against whatever
        // columns are on the active dataset.
        void Seed(HashSet<string> sel, int globalIdx)
        {
            // A saved index that no longer names a column resolves to an empty name and is
            // skipped, so the picker starts empty rather than holding a stale entry.
            var n = SavedName(globalIdx);
            if (!string.IsNullOrEmpty(n)) sel.Add(n);
        }

        _analysisId = analysisId;
        _discrete = ds.DiscreteColumns();
        // A stored config for this analysis id takes precedence; the dataset defaults apply only
        // when none has been saved yet.
        var defaults = ds.ContingencyConfig(analysisId) ?? ds.ContingencyDefaults();
        _subGroup = IndexOfName(defaults.SubGroup);
        _parameter = IndexOfName(defaults.Parameter);
        _inclMissing = defaults.InclMissing;
        _cells = defaults.Cells;
        _showSparse = defaults.ShowSparse;
        _showStatistics = defaults.ShowStatistics;
        Seed(_subGroupSel, _subGroup);
        Seed(_paramSel, _parameter);
        // Frequency and Layer are stored by name, so an empty string means "none"; only a
        // non-empty name is seeded into the picker.
        if (defaults.Frequency.Length > 0) _freqSel.Add(defaults.Frequency);
        if (defaults.Layer.Length > 0) _layerSel.Add(defaults.Layer);

        var names = _discrete.ConvertAll(x => x.Name);
        // Rows and columns are single picks; Layer and Frequency may hold more.
        // Every picker stores its selection and rebuilds on change, and excludes
        // the columns picked in the other pickers.
        Hints.WithHint(Bar.AddColumnPicker("Sub-Group (Rows)", names, _subGroupSel, RebuildPersisted, false, 1, true, null,
                            ExcludedByOthers(_paramSel, _freqSel, _layerSel)).Button, "contingencyTable.row");
        // The last argument on each picker passes the union of the other three pickers'
        // selections, so one column cannot fill two roles at once.
        Hints.WithHint(Bar.AddColumnPicker("Parameter (Columns)", names, _paramSel, RebuildPersisted, false, 1, true, null,
                            ExcludedByOthers(_subGroupSel, _freqSel, _layerSel)).Button, "contingencyTable.column");
        Hints.WithHint(Bar.AddColumnPicker("Layer", names, _layerSel, RebuildPersisted, true, 1, false, null,
                            ExcludedByOthers(_subGroupSel, _paramSel, _freqSel)).Button, "contingencyTable.layer");
        // Frequency offers the dataset's weight columns.
        Hints.WithHint(Bar.AddColumnPicker("Frequency", ds.FrequencyColumns().ConvertAll(x => x.Name), _freqSel, RebuildPersisted, true, 1, false, null,
                            ExcludedByOthers(_subGroupSel, _paramSel, _layerSel)).Button, "contingencyTable.frequency");
        Bar.AddDivider();
        // Missing values — a toggle on Analysis.
        Hints.WithHint(Bar.AddToggle("Include Missing", _inclMissing, on => { _inclMissing = on; RebuildPersisted(); }),
                       "contingencyTable.includeMissing");
        // Cells / Show — the option chips.
        AddOptionsFacet();
        // Summaries can only be read and refreshed once AddOptionsFacet has created both chips;
        // moving this above that call would leave the chip handles unset.
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _cellsChip.RefreshSummary();
        _showChip.RefreshSummary();

        // The report view is created before the constructor runs, but it is only wired into the
        // scroll host here, after the bar is built. The first Rebuild runs last, once every picker
        // and chip holds its seeded state.
        _report.Embedded = true;
        _stack.Children.Add(_report);
        _scroll.Content = _stack;
        AddColumnVisibility(_report, Rebuild);
        _report.Heading = ReportHeadingLine;
        Host.Content = _scroll;
        Rebuild();
    }

    protected override void ReloadContent()
    {
        Rebuild();
    }

    /// <summary>Lays out the cross-tabulation: one table, or with a layer one titled table per
    /// section, the first in the main view.</summary>
    private void Rebuild()
    {
        RebuildRaise();
        ResolveSelection();
        var b = Ds.Contingency(_subGroup, _parameter, _inclMissing, _cells, _showSparse, _showStatistics, _frequency, _layer);
        foreach (var h in _sectionHeaders) _stack.Children.Remove(h);
        foreach (var v in _sectionViews) _stack.Children.Remove(v);
        _sectionHeaders.Clear();
        _sectionViews.Clear();
        var sections = b?.Sections is { Count: > 0 } s ? s
            : b != null && b.Table.CellTexts.Count > 0 ? new List<AnovaSection> { new AnovaSection { Table = b.Table } } : null;
        if (sections == null)
        {
            _currentReport = null;
            _currentBanner = null;
            _currentSections = null;
            Host.Content = Placeholder(Loc.T("Select a sub-group and a parameter, each with at least two levels."));
            return;
        }
        ApplyCardNotes(sections);
        _currentSections = sections.Select(x => (x.Label, x.Table)).ToList();
        _currentReport = sections[0].Table;
        _currentBanner = b.Banner;
        _report.SectionKey = sections[0].SectionKey;
        _report.SectionLabel = sections[0].Label;
        SeedReportHidden(_report, Rebuild);
        _report.Load(sections[0].Table, b.Banner);
        foreach (var x in sections.Skip(1))
        {
            var (header, view) = AddReportSection(_stack, x.Label, x.SectionKey, x.Table, Rebuild);
            _sectionHeaders.Add(header);
            _sectionViews.Add(view);
        }
        Host.Content = _scroll;
    }

    // The "Cells" chip lists the engine's cell-content choices as bit flags;
    // the "Show" chip holds the sparse-cell and statistics toggles.
    private void AddOptionsFacet()
    {
        _cellsChip = Bar.AddLiveOptionsChip("Cells", () => _summaries.Get("cells"), list =>
        {
            foreach (var choice in EngineConstants.PickerChoices("contingencyCells"))
            {
                // Each choice's raw value is parsed as a single bit of the _cells mask;
                // CellTooltip maps 1, 2, 4, 8, 16 and 32 to their texts, and any other value gets
                // an empty tooltip.
                int bit = int.Parse(choice.Raw, CultureInfo.InvariantCulture);
                var check = StratumControlBar.ChipCheck(choice.Label, (_cells & bit) != 0, on =>
                {
                    // Toggles only this choice's bit and leaves the rest. For example, with _cells
                    // = 5 (observed and row %), turning on bit 2 gives 7, and turning off bit 4
                    // then gives 3.
                    _cells = on ? _cells | bit : _cells & ~bit;
                    RebuildPersisted();
                });
                check.ToolTip = CellTooltip(bit);
                list.Children.Add(check);
            }
        });
        Hints.WithHint(_cellsChip.Button, "contingencyTable.cells");

        _showChip = Bar.AddLiveOptionsChip("Show", () => _summaries.Get("show"), list =>
        {
            var sparse = StratumControlBar.ChipCheck("Sparse Cell %", _showSparse, on =>
            {
                _showSparse = on;
                RebuildPersisted();
            });
            sparse.ToolTip = Loc.T("Show the percentage of cells with expected count below 5 — a chi-square validity check");
            list.Children.Add(sparse);
            var statistics = StratumControlBar.ChipCheck("Statistics", _showStatistics, on =>
            {
                _showStatistics = on;
                RebuildPersisted();
            });
            statistics.ToolTip = Loc.T("Show the tests of independence, the measures of association, on a 2 × 2 table the odds ratio and relative risks, and with a layer the Cochran–Mantel–Haenszel tests");
            list.Children.Add(statistics);
        });
        Hints.WithHint(_showChip.Button, "contingencyTable.show");
    }

    private static string CellTooltip(int bit)
    {
        switch (bit)
        {
            case 1: return Loc.T("Show each cell's observed count");
            case 2: return Loc.T("Show the expected count under independence");
            case 4: return Loc.T("Show each cell as a percentage of its row (sub-group) total");
            case 8: return Loc.T("Show each cell as a percentage of its column (parameter) total");
            case 16: return Loc.T("Show each cell as a percentage of the grand total");
            case 32: return Loc.T("Show each cell's adjusted standardized residual");
            default: return "";
        }
    }

    /// <summary>The exclusion predicate passed to each column picker — the
    /// columns picked in the other pickers, so no column serves two roles.</summary>
    private Func<ISet<string>> ExcludedByOthers(params HashSet<string>[] others) =>
        () => new HashSet<string>(others.SelectMany(s => s));

    /// <summary>The on-change action each picker is wired to — store the fresh
    /// selection, then rebuild the cross-tabulation.</summary>
    private void RebuildPersisted() { Persist(); Rebuild(); }


    // ---- Initialisation / state --------------------------------------------
    private int IndexOfName(string name) => PickIndex(name);

    // Single-pick rows/columns resolve their set's head (an emptied pick is -1);
    // the multi Frequency/Layer pick their first.
    private void ResolveSelection()
    {
        // The sets are HashSets, so "first" carries no defined order; that only holds up while the
        // row and column pickers are capped at one pick. An emptied set resolves to -1, which is
        // what the engine is sent as "no column".
        _subGroup = _subGroupSel.Count > 0 ? IndexOfName(_subGroupSel.First()) : -1;
        _parameter = _paramSel.Count > 0 ? IndexOfName(_paramSel.First()) : -1;
        // Layer and Frequency are multi-pick sets, but only one index of each is persisted or
        // exported. With several picked, which one counts is whatever the set enumerates first.
        _frequency = _freqSel.Count > 0 ? PickIndex(_freqSel.First()) : -1;
        _layer = _layerSel.Count > 0 ? PickIndex(_layerSel.First()) : -1;
    }

    private void Persist()
    {
        // The persisted indices are refreshed from the selection sets first, so the saved config
        // and ExportText see the same columns the pickers show.
        ResolveSelection();
        Ds.SetContingencyConfig(_analysisId, _subGroup, _parameter, _inclMissing,
                                _cells, _showSparse, _showStatistics, _frequency, _layer);
        // The chip summaries are reloaded after saving so that the chips reflect the state just
        // stored. The null checks cover a Persist call that could come before AddOptionsFacet has
        // created the chips.
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _cellsChip?.RefreshSummary();
        _showChip?.RefreshSummary();
    }

    // ---- Aggregates & export ------------------------------------------------
    /// <summary>The exported table text, regenerated by the engine from the
    /// current selection.</summary>
    public string ExportText(int fmt) =>
        Ds.ExportContingencyText(_subGroup, _parameter, _inclMissing, _cells,
                                 _showSparse, _showStatistics, _frequency, _layer, fmt,
                                 AnalysisId);
}
