/*
 * Shows pairwise proportion tests for the chosen sub-group and parameter columns, with toolbar
 * switches for missing values and sparse cells. Every picker or toggle change calls Rebuild.
 * Rebuild stores the settings under the analysis id when there is one, asks the dataset for the
 * report, and shows either the table or a placeholder. Rebuild also keeps each row's key list, so
 * the row context menu can turn a clicked row into a sub-group/parameter pair. The menu then
 * raises one of the two drill events with the current toggle values.
 */
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/// <summary>
/// Ported DifferencesPanel: pairwise proportion tests. The context menu hands
/// a sub-group × parameter selection to a mosaic plot or a contingency table.
/// </summary>
public sealed class DifferencesPanel : AnalysisPanel
{
    private readonly ReportView _report = new();
    /// <summary>
    /// Discrete columns read once at construction; both pickers list their names, and PickCsv turns
    /// a picker selection into a CSV string with this list.
    /// </summary>
    private readonly List<(string Name, int Levels)> _discrete;
    private bool _inclMissing;

    /// <summary>
    /// Fires from the context menu's mosaic item with (subGroup, parameter,
    /// includeMissing).
    /// </summary>
    public event Action<string, string, bool>? MosaicDrillRequested;
    /// <summary>
    /// Fires from the context menu with (subGroup, parameter, includeMissing,
    /// showSparse).
    /// </summary>
    public event Action<string, string, bool, bool>? ContingencyDrillRequested;
    private readonly string _analysisId;
    private ReportTable? _currentReport;
    private string? _currentBanner;
    /// <summary>
    /// Key list for each row of the last report shown; it is set to null along with the report when
    /// a rebuild yields nothing, so no row gets a menu then.
    /// </summary>
    private List<List<string>>? _rowKeys;
    private readonly HashSet<string> _subGroups;
    private readonly HashSet<string> _parameters;
    private bool _showSparse;

    private ContextMenu? BuildRowMenu(int srcRow)
    {
        // Out-of-range rows give no menu; with three rows, srcRow 3 returns null.
        if (_rowKeys == null || srcRow < 0 || srcRow >= _rowKeys.Count)
            return null;
        var row = _rowKeys[srcRow];
        // A row needs at least two keys, the first read as the sub-group and the second as the
        // parameter.
        if (row.Count < 2)
            return null;
        var subGroup = row[0];
        var parameter = row[1];
        var menu = new ContextMenu();
        var miMosaic = new MenuItem { Header = Loc.T("Drill Down to Mosaic Plot") };
        // subGroup and parameter are fixed when the menu is built, but _inclMissing is read from
        // the field at click time, so a later toggle change is seen.
        miMosaic.Click += (_, _) => MosaicDrillRequested?.Invoke(subGroup, parameter, _inclMissing);
        var miContingency = new MenuItem { Header = Loc.T("Show Contingency Table") };
        miContingency.Click += (_, _) => ContingencyDrillRequested?.Invoke(subGroup, parameter, _inclMissing, _showSparse);
        menu.Items.Add(miMosaic);
        menu.Items.Add(miContingency);
        return menu;
    }

    public DifferencesPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _discrete = ds.DiscreteColumns();
        // Stored settings are looked up only for a non-empty id; an empty id or a missing config
        // falls back to the dataset defaults.
        var d = (analysisId.Length > 0 ? ds.DifferencesConfig(analysisId) : null) ?? ds.DifferencesDefaults();
        _subGroups = new HashSet<string>(d.SubGroups);
        _parameters = new HashSet<string>(d.Parameters);
        _inclMissing = d.InclMissing;
        _showSparse = d.ShowSparse;
        var names = _discrete.ConvertAll(c => c.Name);
        Hints.WithHint(Bar.AddColumnPicker("Sub-Groups", names, _subGroups, Rebuild).Button, "differences.subGroups");
        Hints.WithHint(Bar.AddColumnPicker("Parameters", names, _parameters, Rebuild).Button, "differences.parameters");
        Bar.AddDivider();
        Hints.WithHint(Bar.AddToggle("Include Missing", _inclMissing, OnIncludeMissingChanged), "differences.includeMissing");
        Hints.WithHint(Bar.AddToggle("Show Sparse Cells", _showSparse, OnShowSparseChanged), "differences.showSparse");
        _report.RowContextMenu = BuildRowMenu;
        AddColumnVisibility(_report, Rebuild);
        ScheduleInitialRebuild(Rebuild);
    }

    /// <summary>Switch calls re-run Rebuild so the model holds the exact view.</summary>
    protected override void ReloadContent() => Rebuild();

    private string Csv(ISet<string> sel) => PickCsv(_discrete, sel);

    public string ExportText(int fmt)
    {
        return Ds.ExportDifferencesText(_inclMissing, _showSparse, PickCsv(_discrete, _subGroups), PickCsv(_discrete, _parameters), fmt, AnalysisId);
    }

    private void Rebuild()
    {
        RebuildRaise();
        // Settings are saved before the query, so the stored config matches what is on screen; a
        // panel with an empty id saves nothing.
        if (_analysisId.Length > 0)
            Ds.SetDifferencesConfig(_analysisId, _inclMissing, _showSparse, PickCsv(_discrete, _subGroups), PickCsv(_discrete, _parameters));
        var r = Ds.Differences(_inclMissing, _showSparse, PickCsv(_discrete, _subGroups), PickCsv(_discrete, _parameters));
        // A null result and a table with no cells both count as nothing to show; clearing the
        // three fields makes CurrentReport and the subtitle null and stops row menus.
        if (r == null || r.Table.CellTexts.Count == 0)
        {
            _currentReport = null;
            _currentBanner = null;
            _rowKeys = null;
            Host.Content = Placeholder(Loc.T("Select at least one sub-group and one parameter. Each pairing needs ≥ 2 levels in both columns."));
            return;
        }
        ApplyCardNotes(r.Table);
        _currentReport = r.Table;
        _currentBanner = r.Banner;
        _rowKeys = r.RowKeys;
        _report.Load(r.Table, r.Banner);
        Host.Content = _report;
    }

    /// <summary>
    /// Each toggle updates its field before rebuilding, so the report, the saved config and later
    /// drill events all use the new value.
    /// </summary>
    private void OnIncludeMissingChanged(bool on) { _inclMissing = on; Rebuild(); }
    private void OnShowSparseChanged(bool on) { _showSparse = on; Rebuild(); }

    public override string AnalysisId => _analysisId;
    public override ReportTable? CurrentReport => _currentReport;
    public override string? CurrentReportSubtitle => _currentBanner;
}
