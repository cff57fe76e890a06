using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Native;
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
