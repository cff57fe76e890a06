using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;
using Native = StratumWin.Native;

namespace StratumWin.Panels
{
    /// <summary>
    /// Dataset Summary panel — parameters, subgroups and statistics, with an optional weight column.
    /// </summary>
    public sealed class SummaryPanel : AnalysisPanel
    {
        private readonly ReportView _report;
        private readonly List<(string name, int col)> _paramCols;
        private readonly List<(string name, int col)> _discreteCols;
        private readonly HashSet<string> _selectedParams;
        private readonly HashSet<string> _selectedSubgroups;
        private readonly List<Native.SummaryPick> _selectedPicks;
        private readonly List<(string name, int col)> _numericCols;
        private readonly HashSet<string> _weight;
        private readonly HashSet<string> _weightedStats;
        private readonly FrameworkElement _weightPicker;
        private readonly SummaryFormatModel _format;
        private readonly ColumnPickerHandle _formatHandle;
        private readonly Button _createButton;
        private readonly string _analysisId;
        private Action<Native.Dataset, string> CreateDatasetRequested;
        private ReportTable _currentReport;

        public override string AnalysisId => _analysisId;

        /// <summary>Create Dataset was clicked: the dataset and the analysis whose summary becomes a table.</summary>
        public event Action<Native.Dataset, string> DatasetRequested
        {
            add => CreateDatasetRequested += value;
            remove => CreateDatasetRequested -= value;
        }

        public SummaryPanel(Native.Dataset ds, string analysisId) : base(ds)
        {
            _analysisId = analysisId;
            _report = new ReportView();
            _paramCols = ds.MeasurementColumns();
            _discreteCols = ds.DiscreteColumns();
            _numericCols = ds.NumericColumns();
            var defaults = ds.SummaryDefaults();
            var d = (analysisId.Length > 0 ? ds.SummaryConfig(analysisId) : null) ?? defaults;
            _selectedParams = new HashSet<string>(d.Params);
            _selectedSubgroups = new HashSet<string>(d.Subgroups);
            _selectedPicks = new List<Native.SummaryPick>(d.Picks);
            _weight = new HashSet<string>();
            if (d.Weight.Length > 0) _weight.Add(d.Weight);
            var catalog = d.Catalog.Count > 0 ? d.Catalog : defaults.Catalog;
            _weightedStats = new HashSet<string>(catalog.SelectMany(g => g.Leaves).Where(l => l.Weighted).Select(l => l.Raw));
            _format = new SummaryFormatModel { ParamRow = d.FormatParamRow, SubgroupRow = d.FormatSubgroupRow, StatCol = d.FormatStatCol };

            Hints.WithHint(Bar.AddColumnPicker("Parameters", _paramCols.ConvertAll(c => c.name), _selectedParams, Rebuild).Button, "summary.parameters");
            Hints.WithHint(Bar.AddColumnPicker("Subgroups", _discreteCols.ConvertAll(c => c.name), _selectedSubgroups, OnHeadingsChanged).Button, "summary.subgroups");
            Hints.WithHint(Bar.AddOptionsChip("Statistics", StatisticsSummary, (list, update) => BuildStatisticRows(list, update, catalog)), "summary.statistics");
            _weightPicker = Hints.WithHint(Bar.AddColumnPicker("Weight", _numericCols.ConvertAll(c => c.name), _weight, Rebuild, true, 1).Button, "summary.weight");
            Bar.AddDivider();
            _formatHandle = Bar.AddSummaryFormatChip(_format, SubgroupExists, OnHeadingsChanged);
            _createButton = Hints.WithHint(Bar.AddButton("Create Dataset", CreateDataset), "summary.createDataset");
            AddColumnVisibility(_report, Rebuild);
            ScheduleInitialRebuild(Rebuild);
        }

        /// <summary>The chosen statistics' names, or None.</summary>
        private string StatisticsSummary() =>
            _selectedPicks.Count == 0 ? Loc.T("None") : string.Join(" · ", _selectedPicks.Select(p => p.DisplayName));

        /// <summary>The catalog's statistics under their captions, run through the engine's picker
        /// state: a check per row, a level field and "+" copy on a percentile or confidence row, the
        /// engine's footer and Clear. Closing the chip makes the picker's picks the panel's.</summary>
        private void BuildStatisticRows(StackPanel list, Action update, List<Native.SummaryStatGroupDto> catalog)
        {
            var state = SummaryPickerState.Open(_selectedPicks);
            // Typed level text by row id, applied on "+" and on close; it survives the row rebuilds.
            var drafts = new Dictionary<int, string>();
            var rows = new StackPanel();
            var footer = new TextBlock { FontSize = StratumTheme.CaptionSize, Margin = new Thickness(0, 6, 0, 2) };
            list.Children.Add(rows);
            list.Children.Add(footer);
            list.Children.Add(StratumControlBar.ChipActionRow("Clear", () => { state.ClearAll(); Refresh(); }));
            StratumControlBar.SetDraftCommit(footer, () =>
            {
                foreach (var id in drafts.Keys.ToList()) EditLevel(id);
                var picks = state.Close();
                if (picks.SequenceEqual(_selectedPicks)) return;
                _selectedPicks.Clear();
                _selectedPicks.AddRange(picks);
                Rebuild();
                update();
            });
            Refresh();

            void EditLevel(int id)
            {
                if (drafts.Remove(id, out var text) && StatsFormat.FieldNumber(text) is double level)
                    state.SetLevel(id, level);
            }

            void Refresh()
            {
                rows.Children.Clear();
                foreach (var g in catalog)
                {
                    rows.Children.Add(StratumControlBar.ChipCaption(g.Label));
                    foreach (var leaf in g.Leaves)
                        foreach (var row in state.RowsFor(leaf.Raw))
                            rows.Children.Add(StatisticRow(leaf, row));
                }
                footer.Text = SummaryPickerFooter.Render(state.StateJson, Loc.T);
            }

            FrameworkElement StatisticRow(Native.SummaryStatLeafDto leaf, SummaryPickerState.Row row)
            {
                var id = row.Id;
                bool leveled = row.Level is not null && (leaf.Confidence || leaf.QPercent);
                var line = new DockPanel { LastChildFill = false };
                line.Children.Add(StratumControlBar.ChipCheck(leveled ? "" : leaf.Display, state.IsChecked(id), on =>
                {
                    if (state.IsChecked(id) != on) state.Toggle(id);
                    Refresh();
                }));
                if (leveled)
                {
                    var field = new TextBox
                    {
                        Text = drafts.TryGetValue(id, out var d) ? d : StatsFormat.FieldText(row.Level!.Value, 2),
                        Width = 48,
                        IsEnabled = state.IsChecked(id),
                        VerticalAlignment = VerticalAlignment.Center,
                        TextAlignment = TextAlignment.Right,
                    };
                    field.TextChanged += (_, _) => drafts[id] = field.Text;
                    var plus = new Button { Content = "+", ToolTip = Loc.T("Add another at a different level"), Margin = new Thickness(4, 0, 0, 0) };
                    plus.Click += (_, _) => { EditLevel(id); state.AddCopy(id); Refresh(); };
                    DockPanel.SetDock(plus, Dock.Right);
                    line.Children.Add(new TextBlock { Text = leaf.Confidence ? leaf.LevelPrefix + "(" : "Q(", VerticalAlignment = VerticalAlignment.Center });
                    line.Children.Add(field);
                    line.Children.Add(new TextBlock { Text = leaf.Confidence ? "%)" + leaf.LevelSuffix : "%)", VerticalAlignment = VerticalAlignment.Center });
                    line.Children.Add(plus);
                }
                // A checked row shows its place in the picked order.
                if (state.Position(id) is int pos and > 0)
                {
                    var order = new TextBlock { Text = pos.ToString(), FontSize = StratumTheme.CaptionSize, Foreground = StratumTheme.SecondaryText, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                    DockPanel.SetDock(order, Dock.Right);
                    line.Children.Add(order);
                }
                return line;
            }
        }

        private string ParamsCsv()    => PickCsv(_paramCols, _selectedParams);
        private string SubgroupsCsv() => PickCsv(_discreteCols, _selectedSubgroups);

        private Native.SummaryQuery Query() => new(
            ParamsCsv(),
            SubgroupsCsv(),
            Native.SummaryPick.ToJson(_selectedPicks),
            _format.ParamRow,
            _format.SubgroupRow,
            _format.StatCol,
            PickIndex(_weight.FirstOrDefault()));

        public string ExportText(int fmt) => Ds.ExportSummaryText(Query(), fmt, AnalysisId);

        protected override void ReloadContent() => Rebuild();

        private void Rebuild()
        {
            RebuildRaise();
            // The weight picker appears only when at least one chosen statistic supports
            // weighting.
            _weightPicker.Visibility = _selectedPicks.Any(p => _weightedStats.Contains(p.Stat))
                ? Visibility.Visible
                : Visibility.Collapsed;
            // The config is saved before the report runs, so the stored settings match what is
            // displayed.
            if (_analysisId.Length > 0)
                Ds.SetSummaryConfig(_analysisId, Query());
            var r = Ds.Summary(Query());
            // An empty table counts as no result, which disables Create Dataset and shows the
            // placeholder.
            _currentReport = r is not null && r.CellTexts.Count > 0 ? r : null;
            bool hasContent = _currentReport is not null;
            _createButton.IsEnabled = hasContent;
            if (!hasContent)
            {
                Host.Content = Placeholder(Loc.T("Pick at least one parameter and one statistic."));
                return;
            }
            ApplyCardNotes(r);
            _report.Load(r);
            Host.Content = _report;
        }

        public override ReportTable CurrentReport => _currentReport;

        private void CreateDataset()
        {
            // A dataset can be created only from a saved analysis, because the handler receives
            // the analysis id, not the query.
            if (_analysisId.Length == 0) return;
            CreateDatasetRequested?.Invoke(Ds, _analysisId);
        }

        private void OnHeadingsChanged()
        {
            // The format picker is refreshed before the rebuild so the new heading layout is read
            // by Query.
            _formatHandle.Refresh();
            Rebuild();
        }

        private bool SubgroupExists() => _selectedSubgroups.Count > 0;
        private bool StatIsWeighted(Native.SummaryPick p) => _weightedStats.Contains(p.Stat);

    }
}
