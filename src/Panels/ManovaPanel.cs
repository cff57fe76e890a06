using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Native;
using Native = StratumWin.Native;

namespace StratumWin.Panels
{
    /// <summary>
    /// Multivariate (MANOVA) — responses + one discrete sub-group + minGroup.
    /// </summary>
    public sealed class ManovaPanel : AnalysisPanel
    {
        private readonly ReportView _report;
        private readonly string _analysisId;
        private readonly List<(string name, int col)> _numeric;
        private readonly List<(string name, int col)> _discrete;
        private readonly HashSet<string> _responses;
        private readonly HashSet<string> _subGroups;
        private readonly HashSet<string> _testLabels; // multi-select: "Wilks" | "Pillai" | "Hotelling" | "Roy"
        private int _minGroupSize = 10;
        private bool _robust = false;
        private bool _transposed = false;
        private ReportTable _currentReport;
        private List<List<string>> _rowKeys;
        public event Action<string, int, int, bool> AnovaDrillRequested;

        public override string AnalysisId => _analysisId;
        public override ReportTable CurrentReport => _currentReport;

        // Per-control-bar summary chips. Chip text flows through the engine.
        private StratumControlBar.LiveChipHandle         _testsChip;
        private Native.ControlBarSummaries               _summaries = new();
        // MANOVA's full test family.
        private static readonly (string Raw, string Label)[] TestDefs =
        {
            ("Wilks",    "Wilks' Lambda (λ)"),
            ("Pillai",   "Pillai's Trace (V)"),
            ("Hotelling","Hotelling-Lawley Trace (T²)"),
            ("Roy",      "Roy's Maximum Root (θ)"),
        };

        private ContextMenu BuildRowMenu(int srcRow)
        {
            // No drill on transposed reports — srcRow indexes the un-transposed table.
            if (_transposed) return null;
            if (_rowKeys == null || srcRow < 0 || srcRow >= _rowKeys.Count) return null;
            var keys = _rowKeys[srcRow];
            // The first key holds the sub-group column; an empty key list gives no menu.
            if (keys.Count < 1) return null;
            int subGroupIdx = PickIndex(keys[0]);
            if (subGroupIdx < 0) return null;

            var menu = new ContextMenu();
            var item = new MenuItem { Header = Loc.T("Drill Down to One-Way ANOVA") };
            // Responses, minimum group size and robust are read when the item is clicked, so the
            // drill uses the settings current at that moment.
            item.Click += (_, _) => AnovaDrillRequested?.Invoke(ResponsesCsv(), subGroupIdx, _minGroupSize, _robust);
            menu.Items.Add(item);
            return menu;
        }

        public ManovaPanel(Dataset ds, string analysisId) : base(ds)
        {
            _analysisId = analysisId;
            _report = new ReportView();
            _numeric = ds.NumericColumns();
            _discrete = ds.DiscreteColumns();
            var d = (analysisId.Length > 0 ? ds.ManovaConfig(analysisId) : null) ?? ds.ManovaDefaults();
            _responses = new HashSet<string>(d.Responses);
            _subGroups = new HashSet<string>(d.SubGroups);
            // Stored test keys are matched without regard to case against the canonical raw names.
            _testLabels = new HashSet<string>(TestDefs.Where(t => d.Tests.Contains(t.Raw, StringComparer.OrdinalIgnoreCase)).Select(t => t.Raw));
            _minGroupSize = d.MinGroupSize;
            _robust = d.Robust;
            _transposed = d.Transposed;
            if (analysisId.Length > 0) _summaries = ds.GetControlBarSummaries(analysisId);

            Hints.WithHint(Bar.AddColumnPicker("Responses", _numeric.ConvertAll(c => c.name), _responses, Rebuild,
                excluded: () => _subGroups).Button, "manova.responses");
            Hints.WithHint(Bar.AddColumnPicker("Sub-Group", _discrete.ConvertAll(c => c.name), _subGroups, Rebuild,
                true, 1, excluded: () => _responses).Button, "manova.subGroup");
            Bar.AddDivider();
            Bar.AddStepper("Min Group Size", _minGroupSize, 1, 1000, OnMinGroupSizeChanged);
            Hints.WithHint(Bar.AddToggle("Robust", _robust, OnRobustChanged), "manova.robust");
            _testsChip = Bar.AddLiveOptionsChip("Tests", TestsChipBanner, list =>
            {
                foreach (var (raw, label) in TestDefs)
                    list.Children.Add(StratumControlBar.ChipCheck(label, _testLabels.Contains(raw), on =>
                    {
                        if (on) _testLabels.Add(raw); else _testLabels.Remove(raw);
                        Rebuild();
                    }));
            });
            Hints.WithHint(_testsChip.Button, "manova.tests");
            Hints.WithHint(Bar.AddToggle("Transposed", _transposed, OnTransposedChanged), "manova.transposed");
            _report.RowContextMenu = BuildRowMenu;
            AddColumnVisibility(_report, Rebuild);
            ScheduleInitialRebuild(Rebuild);
        }

        // ── AnalysisPanel hooks ─────────────────────────────────────
        protected override void ReloadContent() => Rebuild();
        /// <summary>Comma-separated source indices of the selected response columns. Values are the ORIGINAL column indices from Dataset.Columns.</summary>
        private string ResponsesCsv()    => PickCsv(_numeric, _responses);
        /// <summary>Comma-separated source indices of the selected discrete sub-group column (just one for MANOVA).</summary>
        private string SubGroupsCsv()     => PickCsv(_discrete, _subGroups);

        /// <summary>CSV of test labels in canonical order (Wilks, Pillai, Hotelling, Roy). Empty if no tests selected.</summary>
        private string TestsCsv()    => string.Join(",", TestDefs.Where(d => _testLabels.Contains(d.Raw)).Select(d => d.Raw));
        public string ExportText(int fmt)
        {
            return Ds.ExportManovaText(ResponsesCsv(), SubGroupsCsv(), _minGroupSize, _robust, TestsCsv(), _transposed, fmt, AnalysisId);
        }
        // ── Rebuild ────────────────────────────────────────────────
        private void Rebuild()
        {
            // RebuildRaise runs before any config or report work.
            RebuildRaise();
            // With an empty analysis id, nothing is saved and the chips are not refreshed, but the
            // report is still computed.
            if (_analysisId.Length > 0)
            {
                Ds.SetManovaConfig(_analysisId, ResponsesCsv(), SubGroupsCsv(),
                                   _minGroupSize, _robust, TestsCsv(), _transposed);

                // Chip refresh: re-pull the engine banner AFTER the config is
                // committed, so the chip shows the post-rebuild setting.
                _summaries = Ds.GetControlBarSummaries(_analysisId);
                _testsChip?.RefreshSummary();
            }

            // Hidden column keys are passed so the engine builds the table without the columns the
            // user hid.
            var bundle = Ds.Manova(ResponsesCsv(), SubGroupsCsv(), _minGroupSize, _robust, TestsCsv(), _transposed, _report.HiddenColumnKeys);
            // A null bundle and an empty table are treated the same. Row keys are cleared as well,
            // so stale keys cannot drive a drill-down on the placeholder.
            if (bundle is null || bundle.Table.CellTexts.Count == 0)
            { _currentReport = null; _rowKeys = null; Host.Content = Placeholder(Loc.T("Select at least two numeric responses and one discrete sub-group with ≥ 2 surviving levels.")); return; }
            // Card notes are applied before the table is stored and loaded, so the view shows the
            // annotated table.
            ApplyCardNotes(bundle.Table);
            _currentReport = bundle.Table;
            _rowKeys = bundle.RowKeys;
            _report.Load(bundle.Table, bundle.Banner);
            Host.Content = _report;
        }

        // ── Wheel handlers ─────────────────────────────────────────
        private void OnMinGroupSizeChanged(int v) { _minGroupSize = v; Rebuild(); }

        private void OnRobustChanged(bool on)     { _robust     = on; Rebuild(); }

        private string TestsChipBanner() => _summaries.Get("tests");

        private void OnTransposedChanged(bool on) { _transposed = on; Rebuild(); }
    }
}
