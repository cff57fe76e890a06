using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using StratumWin.Controls;
using StratumWin.Licensing;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>
/// A pro-gate for the covariates drop zone. Analysis of Covariance covariates are a Pro feature, so while the license
/// locks them the zone is disabled and its title reads "Covariates (Pro)", flipping back the moment the user is Pro.
/// The control stays present (disabled) rather than hidden so the feature stays visible.
///
/// <para/>A change that still lands a locked covariate in the zone is reverted by <see cref="Commit"/> to the last
/// committed contents. Re-derived on entitlement change; a no-op (always unlocked) when no
/// <see cref="LicenseManager"/> is available.
/// </summary>
internal sealed class CovariatesProLock
{
    private readonly ToggleButton _button;
    private readonly ISet<string> _covariates;
    private HashSet<string> _committed;

    private static LicenseManager? License => App.License ?? LicenseManager.Shared;

    /// <summary>
    /// Only an explicit true counts as locked. With no licence manager the null result falls
    /// through to unlocked, so the zone stays usable.
    /// </summary>
    private static bool Locked(System.Collections.Generic.ICollection<string> current) => License?.LocksNewCovariates(current) == true;

    public CovariatesProLock(ToggleButton button, ISet<string> covariates)
    {
        _button = button;
        _covariates = covariates;
        _committed = new HashSet<string>(covariates);
        // Sets the enabled state and title right away, before any Loaded event, so the button
        // never shows unlocked when it should be locked.
        Sync();

        var license = License;
        // Without a licence manager there is no entitlement change to follow, so nothing is
        // subscribed.
        if (license == null)
            return;
        button.Loaded += (_, _) =>
        {
            // Remove first: Loaded fires again after a detach/reattach, and `+=` alone would register Sync twice.
            license.StateChanged -= Sync;
            license.StateChanged += Sync;
            Sync();
        };
        // Drops the subscription while the button is off-screen, so a licence that outlives the
        // panel doesn't keep calling into a detached button.
        button.Unloaded += (_, _) => license.StateChanged -= Sync;
    }

    /// <summary>
    /// Reverts a locked change, if any. Returns true when the zone's contents may stand as the panel's
    /// selection — the change was *not* reverted — so the caller recomputes only on an actual change.
    /// A revert rebuilds the zone in place, so the caller's set reference stays stable across the call.
    /// </summary>
    public bool Commit()
    {
        // Tests the previously committed set, not the new contents. A licence that locks new
        // covariates reverts the zone to what was committed last. An empty zone is never reverted,
        // so clearing covariates always goes through.
        bool locked = _covariates.Count > 0 && Locked(_committed);
        if (locked)
        {
            // Clear and UnionWith rebuild the set the caller passed in, in place, so the panel's
            // own reference stays valid after a revert.
            _covariates.Clear();
            _covariates.UnionWith(_committed);
        }
        // Takes a copy of the accepted contents, or of the restored ones after a revert. Later
        // edits to the zone then can't alter the baseline the next Commit checks against.
        _committed = [.. _covariates];
        Sync();
        // True means the edit stands. False means the zone was restored, so the caller can skip
        // the recompute.
        return !locked;
    }

    public void Sync()
    {
        // Checks the zone's current contents, unlike Commit, which checks the last committed set.
        bool locked = Locked(_covariates);
        _button.IsEnabled = !locked;
        // The title is only relabelled when the content is a panel whose first child is a
        // TextBlock. Any other content layout keeps its text and only the enabled state changes.
        if (_button.Content is Panel content && content.Children.Count > 0
            && content.Children[0] is TextBlock title)
        {
            // Public terms only: "(Pro)" suffix tells the user why it's
            // disabled without exposing what's actually gated.
            title.Text = locked ? Loc.T("{0} (Pro)", Loc.T("Covariates")) : Loc.T("Covariates");
        }
    }
}

/// <summary>
/// Analysis of Variance and Analysis of Covariance (Analysis menu). <b>Analysis of Variance</b> compares group means per
/// <em>Response</em> against each <em>Group Variable</em>, optionally within each level of a By Variable, with switchable
/// group means, Levene's test, Welch, Tukey, Games–Howell and Dunn comparisons and selectable effect sizes.
/// <b>Analysis of Covariance</b> runs the same comparison adjusted for the columns in the <em>Covariates</em> zone, with a
/// choice of multiple-comparison adjustment for the adjusted means.
/// Each row's context menu offers a box-whisker drill-down and the Standard ANOVA Table for that
/// Response × Group Variable (× By Variable) combination.
/// Menu items: Show means; minimum group size; Levene's test and its center; robust (Brown-Forsythe) standard error;
/// comparisons; adjusted comparisons; confidence level; transposed view.
/// </summary>
public sealed class AnovaPanel : AnalysisPanel
{
    private readonly ReportView _report = new();
    private readonly string _analysisId;
    private readonly List<(string Name, int Index)> _numeric;
    private readonly List<(string Name, int Index)> _discrete;
    private readonly HashSet<string> _responses;
    private readonly HashSet<string> _subGroups;
    private int _byVarIdx;            // a Discrete column index, or -1 for "None"
    private int _minGroupSize;
    private bool _robust;             // Brown-Forsythe Std Error
    private bool _transposed;
    private bool _showMeans;          // Show means
    private bool _showLevene;         // Levene's test rows
    private bool _showDunn;           // Dunn nonparametric comparison rows
    private string _leveneCenter;     // Levene center choice (engine key)
    private bool _showTukey;          // Tukey comparison rows
    private bool _showWelch;          // Welch's F rows
    private bool _showGamesHowell;    // Games-Howell comparison rows
    private double _postHocConfidence; // confidence level for the comparison intervals
    private readonly HashSet<string> _effectSizeSymbols;  // selected effect-size symbols (keys of EffectSizeDefs)

    // ===== Covariates ========================================================
    private readonly HashSet<string> _covariates;   // numeric columns driving Analysis of Covariance
    private string _lsMeansAdjustment; // multiple-comparison adjustment of the adjusted means (covariance analysis only; ignored otherwise)
    private Action? _repopulateSections; // re-syncs the open sections list after a config load (null when none is open)

    private static readonly (string Key, string Raw, string Name)[] AnovaSections =
    [
        ("stepView",  "wide",    "Step View: Analysis of Variance"),
        ("tabular",   "narrow",  "Tabular View: Comparisons"),
        ("covStats",  "covwide", "Step View: Covariate Inference"),
        ("covStatsT", "covnrw",  "Tabular View: Covariate Inference"),
    ];

    private static System.Collections.Generic.IReadOnlyList<LocalizedChoice> LsMeansAdjustments =>
        EngineConstants.PickerChoices("lsMeansAdjustment");

    /// <summary>
    /// Robust standard errors switch off the covariate adjustment even with covariates present.
    /// Every control tied to adjusted comparisons keys off this, not off the covariate count alone.
    /// </summary>
    private bool IsAdjusted => _covariates.Count > 0 && !_robust;

    public override string AnalysisId => _analysisId;
    private static readonly (string Key, string Raw, string Name)[] EffectSizeDefs =
    [
        ("\u03c9\u00b2",  "omega2",    "ω²"),   // ω²
        ("\u03b7\u00b2",  "eta2",      "η²"),   // η²
        ("\u03b7\u00b3",  "eta3",      "η³"),   // η³
        ("\u03b7\u00b2\u209a", "partialEta2",   "η²ₚ"),   // η²ₚ
        ("\u03b5\u00b2",  "epsilon2",  "ε²"),   // ε²
        ("\u03b5\u00b2p", "epsilon2p", "ε²p"),  // ε²p
    ];

    private static System.Collections.Generic.IReadOnlyList<LocalizedChoice> LeveneCenters =>
        EngineConstants.PickerChoices("leveneCenter");

    /// <summary>
    /// The report's switchboard — Means, Levene and its center, the comparisons, the adjusted-comparison method and the
    /// confidence level — as popover rows grouped by section. Bound live: changing anything rebuilds the report immediately.
    /// </summary>
    private System.Windows.FrameworkElement BuildSectionsPopover()
    {
        var box = new StackPanel { Margin = new Thickness(14), MinWidth = 280 };
        box.Children.Add(StratumControlBar.SectionHeader(Loc.T("Descriptive")));
        Toggle("groupMeans",   v => _showMeans = v,   _showMeans);
        box.Children.Add(new Separator { Margin = new Thickness(0, 8, 0, 8) });

        box.Children.Add(StratumControlBar.SectionHeader(Loc.T("Assumptions")));
        Toggle("levene",       v => _showLevene = v,  _showLevene);
        var centers = LeveneCenters;
        var centerLabels = centers.Select(c => c.Label).ToList();
        box.Children.Add(StratumControlBar.PopoverRowPicker(Loc.T("Center On"), centerLabels,
            Math.Max(0, centers.ToList().FindIndex(c => c.Raw == _leveneCenter)),
            i =>
            {
                // The clamp keeps an out-of-range picker index from throwing. It falls back to the
                // first or last center.
                _leveneCenter = centers[Math.Clamp(i, 0, centers.Count - 1)].Raw;
                Rebuild();            }, _showLevene));
        box.Children.Add(new Separator { Margin = new Thickness(0, 8, 0, 8) });

        box.Children.Add(StratumControlBar.SectionHeader(Loc.T("Tests & Comparisons")));
        Toggle("welch",        v => _showWelch = v,   _showWelch);
        Toggle("tukey",        v => _showTukey = v,   _showTukey);
        Toggle("gamesHowell",  v => _showGamesHowell = v, _showGamesHowell);
        Toggle("dunn",         v => _showDunn = v,    _showDunn);
        // The multiple-comparison adjustment is a covariance option. Enabled whenever covariates are present —
        // because it directly applies to "Adjusted Comparisons" — but not under Robust SE.
        var adjustments = LsMeansAdjustments;
        var adjLabels = adjustments.Select(c => c.Label).ToList();
        var adjustRow = StratumControlBar.PopoverRowPicker(
            Loc.T("Adjusted Comparisons"), adjLabels,
            Math.Max(0, adjustments.ToList().FindIndex(c => c.Raw == _lsMeansAdjustment)),
            i =>
            {
                // Clamped for the same reason as the Levene center, so a stray index picks an end
                // of the list instead of throwing.
                _lsMeansAdjustment = adjustments[Math.Clamp(i, 0, adjustments.Count - 1)].Raw;
                Rebuild();            }, IsAdjusted);
        if (adjustRow is FrameworkElement fe)
            fe.ToolTip = Loc.T("With covariates in, how the pairwise comparisons of adjusted means control the family-wise error rate: Bonferroni, Šidák, or none (LSD).");
        box.Children.Add(adjustRow);
        // One level for all the comparisons that can carry an interval.
        box.Children.Add(StratumControlBar.ChipConfidenceLevelField(
            _postHocConfidence, v =>
            {
                _postHocConfidence = v;
                // An interval is only shown for Tukey or Games–Howell without robust SE, or for
                // adjusted means. Because && binds tighter than ||, IsAdjusted alone enables the
                // field.
                Rebuild();            }, (_showTukey || _showGamesHowell) && !_robust || IsAdjusted));
        return box;

        void Toggle(string key, Action<bool> set, bool on)
        {
            box.Children.Add(StratumControlBar.PopoverRow(
                Loc.T(AnalysisItems.NameOf(key) ?? key), AnalysisItems.HelpOf(key), on,
                _ =>
                {
                    set(true);
                    // Rebuild runs before the list re-sync, so the rows that depend on this switch
                    // see the report for the new value.
                    Rebuild();
                    // Re-sync the open list so rows that depend on this switch update without reopening it.
                    _repopulateSections?.Invoke();
                },
                _ =>
                {
                    set(false);
                    Rebuild();
                    _repopulateSections?.Invoke();
                },
                includeDescription: false));
        }
    }

    public override ReportTable? CurrentReport => _currentReport;
    public override System.Collections.Generic.IReadOnlyList<(string, ReportTable)>? CurrentReportSections =>
        _currentSections;
    public override string CurrentReportSubtitle => _currentBanner;
    private ReportTable? _currentReport;
    private string? _currentBanner;
    private System.Collections.Generic.List<System.Collections.Generic.List<string>>? _rowKeys;
    private System.Collections.Generic.List<(string Title, ReportTable Table)>? _currentSections;
    private readonly System.Collections.Generic.List<ReportView> _sectionViews = new();
    private readonly System.Collections.Generic.List<System.Windows.Controls.TextBlock> _sectionHeaders = new();
    private readonly StackPanel _stack = new() { Orientation = System.Windows.Controls.Orientation.Vertical };
    private readonly System.Windows.Controls.ScrollViewer _scroll = new()
    {
        Content = new StackPanel(),
        HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
    };

    // ===== Drill-down ==============================================
    /// <summary>
    /// Fired when the user clicks <em>Drill Down to Box-Whisker</em>,
    /// carrying the Response column index, the subgroup column index
    /// (as text), the ByVar column index (-1 for none) and the ByVar
    /// value, resolved from the row's key.
    /// </summary>
    public event Action<int, string, int, string>? BoxWhiskerDrillRequested;

    /// <summary>Returns the set of column names that may not be
    /// assigned to the covariates zone because of the ByVar partition:
    /// the ByVar column itself. Returns an empty set when no ByVar is
    /// assigned.</summary>
    private System.Collections.Generic.ISet<string> ByVarExcluded()
    {
        var set = new System.Collections.Generic.HashSet<string>();
        var byName = SavedName(_byVarIdx);
        // A missing or empty name adds nothing, so with no ByVar the set is empty.
        if (byName != null && byName.Length > 0) set.Add(byName);
        return set;
    }

    /// <summary>Names this panel needs to keep out of the covariates zone:
    /// the Response and Group Variables already assigned to the panel.
    /// No variable may serve in two zones.</summary>
    private System.Collections.Generic.ISet<string> CovariatesExcluded()
    {
        // A new set is built on each call, so callers may change it without touching _responses or
        // _subGroups.
        return new System.Collections.Generic.HashSet<string>(_responses.Concat(_subGroups));
    }

    /// <summary>Context menu for a row
    /// in non-transposed view (<see cref="BuildDrillMenu"/>).
    /// </summary>
    private System.Windows.Controls.ContextMenu? BuildRowMenu(int srcRow)
    {
        // In transposed view the rows are report columns, so the row index doesn't map into
        // _rowKeys. That view has its own menu.
        if (_transposed) return null;  // handled by BuildTransposedCellMenu
        if (_rowKeys == null || srcRow < 0 || srcRow >= _rowKeys.Count) return null;
        return BuildDrillMenu(_rowKeys[srcRow]);
    }

    /// <summary>Transposed-mode
    /// cell context menu: the column whose label matches carries a key like "t0"
    /// that identifies the data row in _rowKeys.</summary>
    private System.Windows.Controls.ContextMenu? BuildTransposedCellMenu(string colLabel)
    {
        if (_rowKeys == null || _currentReport == null) return null;
        var col = _currentReport.Columns.Find(c => c.Label == colLabel);
        // Only columns keyed "t" followed by an integer map to data rows. For example, "t3" means
        // _rowKeys[3]. Any other column, such as a label column, gets no menu.
        if (col == null || !col.Key.StartsWith("t")) return null;
        if (!int.TryParse(col.Key.Substring(1), out int src)) return null;
        if (src < 0 || src >= _rowKeys.Count) return null;
        return BuildDrillMenu(_rowKeys[src]);
    }

    /// <summary>The one menu behind both views: the box-whisker drill-down and that row's
    /// Standard ANOVA Table. The key holds the Response and subgroup names, then the ByVar value
    /// when there is one.</summary>
    private System.Windows.Controls.ContextMenu? BuildDrillMenu(System.Collections.Generic.List<string> key)
    {
        // A key needs at least the Response and subgroup names. Anything shorter can't be resolved
        // to columns.
        if (key.Count < 2) return null;
        int responseIdx  = PickIndex(key[0]);
        int subGroupIdx  = PickIndex(key[1]);
        // Either name no longer among the pickable columns (PickIndex below zero) means the row
        // can't be drilled into.
        if (responseIdx < 0 || subGroupIdx < 0) return null;
        string byVarValue = key.Count > 2 ? key[2] : "";
        // The ByVar index is passed only when a ByVar is set and the key carries a value for it.
        // Otherwise both handlers get -1 and treat the row as unsplit.
        int byVarIdx = (_byVarIdx >= 0 && byVarValue.Length > 0) ? _byVarIdx : -1;

        string title = PostHocTitle(key[0], key[1], byVarValue);
        var menu = new System.Windows.Controls.ContextMenu();
        var drillItem = new System.Windows.Controls.MenuItem { Header = Loc.T("Drill Down to Box-Whisker") };
        // The subgroup goes out as text, which is how the event signature declares it. The ByVar
        // value is blanked whenever the index is -1.
        drillItem.Click += (_, _) => BoxWhiskerDrillRequested?.Invoke(responseIdx, subGroupIdx.ToString(), byVarIdx, byVarIdx >= 0 ? byVarValue : "");
        menu.Items.Add(drillItem);
        var standardItem = new System.Windows.Controls.MenuItem { Header = Loc.T("Standard ANOVA Table") };
        standardItem.Click += (_, _) => ShowStandard(responseIdx, subGroupIdx, byVarIdx, byVarValue, title);
        menu.Items.Add(standardItem);
        return menu;
    }

    /// <summary>The Standard ANOVA Table dialog for one Response × subgroup (× ByVar level), shared by both views,
    /// with its export. <see cref="_robust"/> and the selected effect sizes carry through to the table.</summary>
    private void ShowStandard(int responseIdx, int subGroupIdx, int byVarIdx,
        string byVarValue, string title)
    {
        // Robust and the effect sizes are read when the dialog opens and fixed for its table and
        // export. _minGroupSize is read inside the lambdas, so it is taken only when they run.
        bool robust = _robust;
        string sizes = EffectSizesCsv();
        new PostHocReportDialog(Window.GetWindow(this), Ds,
            Loc.T("Standard ANOVA Table"), title,
            () => Ds.AnovaStandardTable(responseIdx, subGroupIdx,
                byVarIdx, byVarValue, _minGroupSize, robust, sizes),
            fmt => Ds.ExportAnovaStandardText(responseIdx, subGroupIdx,
                byVarIdx, byVarValue, _minGroupSize, robust, sizes, fmt)).ShowDialog();
    }

    public AnovaPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _numeric = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();
        var d = (analysisId.Length > 0 ? ds.AnovaConfig(analysisId) : null) ?? ds.AnovaDefaults();
        _responses = new HashSet<string>(d.Responses);
        _subGroups = new HashSet<string>(d.SubGroups);
        _byVarIdx = d.ByVariable.Length > 0 ? PickIndex(d.ByVariable) : -1;
        _minGroupSize = d.MinGroupSize;
        _robust = d.Robust;
        _transposed = d.Transposed;
        _showMeans = d.ShowMeans;
        _showLevene = d.ShowLevene;
        _leveneCenter = d.LeveneCenter;
        _showTukey = d.ShowTukey;
        _showWelch = d.ShowWelch;
        _showGamesHowell = d.ShowGamesHowell;
        _showDunn = d.ShowDunn;
        _postHocConfidence = d.PostHocConfidence;
        // Stored effect sizes are engine keys; the panel holds their symbols.
        _effectSizeSymbols = new HashSet<string>(EffectSizeDefs.Where(e => d.EffectSizes.Contains(e.Raw) || d.EffectSizes.Contains(e.Key)).Select(e => e.Key));
        _covariates = new HashSet<string>(d.Covariates);
        _lsMeansAdjustment = d.LsMeansAdjustment;

        var numeric = _numeric.ConvertAll(c => c.Name);
        var discrete = _discrete.ConvertAll(c => c.Name);
        Hints.WithHint(Bar.AddColumnPicker("Responses", numeric, _responses, Rebuild, excluded: () => _covariates).Button, "anova.responses");
        Hints.WithHint(Bar.AddColumnPicker("Group Variables", discrete, _subGroups, Rebuild, excluded: ByVarExcluded).Button, "anova.groups");
        var bySel = new HashSet<string>();
        if (SavedName(_byVarIdx) is { Length: > 0 } byName) bySel.Add(byName);
        Hints.WithHint(Bar.AddColumnPicker("By Variable", discrete, bySel, () =>
        {
            _byVarIdx = bySel.Count > 0 ? PickIndex(bySel.First()) : -1;
            Rebuild();
        }, true, 1, excluded: () => _subGroups).Button, "anova.byVariable");
        // The pick is committed through the Pro lock first; a reverted pick does not refit.
        CovariatesProLock covariatesLock = null;
        var covariates = Bar.AddColumnPicker("Covariates", numeric, _covariates, () => { if (covariatesLock.Commit()) Rebuild(); },
            excluded: () =>
            {
                var set = CovariatesExcluded();
                set.UnionWith(ByVarExcluded());
                return set;
            });
        covariatesLock = new CovariatesProLock(covariates.Button, _covariates);
        Hints.WithHint(covariates.Button, "anova.covariates");
        Bar.AddDivider();
        Hints.WithHint(Bar.AddStepper("Min Group Size", _minGroupSize, 1, 1000, v => { _minGroupSize = v; Rebuild(); }), "anova.minGroupSize");
        Hints.WithHint(Bar.AddToggle("Robust", _robust, on => { _robust = on; Rebuild(); }), "anova.robust");
        Hints.WithHint(Bar.AddPopover("Sections", () =>
        {
            // The open list is rebuilt in place when a switch changes which rows apply.
            var host = new ContentControl { Content = BuildSectionsPopover() };
            _repopulateSections = () => host.Content = BuildSectionsPopover();
            return host;
        }), "anova.sections");
        Hints.WithHint(Bar.AddOptionsChip("Effect Sizes", EffectSizesSummary, (list, update) =>
        {
            foreach (var (key, _, name) in EffectSizeDefs)
                list.Children.Add(StratumControlBar.ChipCheck(name, _effectSizeSymbols.Contains(key), on =>
                {
                    if (on) _effectSizeSymbols.Add(key); else _effectSizeSymbols.Remove(key);
                    Rebuild();
                    update();
                }));
        }), "anova.effectSizes");
        Hints.WithHint(Bar.AddToggle("Transposed", _transposed, on => { _transposed = on; Rebuild(); }), "anova.transposed");

        _report.Embedded = true;
        _report.RowContextMenu = BuildRowMenu;
        _report.DataCellContextMenu = (_, key) =>
            _transposed ? BuildTransposedCellMenu(_currentReport?.Columns.Find(c => c.Key == key)?.Label ?? "") : null;
        _mainHeader.FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize);
        _mainHeader.FontWeight = FontWeights.SemiBold;
        _mainHeader.Foreground = System.Windows.Media.Brushes.Black;
        _mainHeader.Margin = new Thickness(0, 0, 0, 6);
        _stack.HorizontalAlignment = HorizontalAlignment.Left;
        _stack.Children.Add(_mainHeader);
        _stack.Children.Add(_report);
        _scroll.Content = _stack;
        AddColumnVisibility(_report, Rebuild);
        Host.Content = _scroll;
        ScheduleInitialRebuild(Rebuild);
    }

    private readonly TextBlock _mainHeader = new();

    /// <summary>The chosen effect sizes, or None.</summary>
    private string EffectSizesSummary()
    {
        var names = EffectSizeDefs.Where(e => _effectSizeSymbols.Contains(e.Key)).Select(e => e.Name).ToList();
        return names.Count == 0 ? Loc.T("None") : string.Join(" · ", names);
    }

    /// <summary>The drill dialog's title: the Response by the group variable, and the By
    /// Variable's level when the row has one.</summary>
    private string PostHocTitle(string response, string subGroup, string byVarValue) =>
        byVarValue.Length > 0
            ? Loc.T("{0} by {1} ({2} = {3})", response, subGroup, SavedName(_byVarIdx), byVarValue)
            : Loc.T("{0} by {1}", response, subGroup);

    /// <summary>Stores the settings, then lays out the sections: the first under the main header
    /// with the drill menus, the rest as titled sections below it.</summary>
    private void Rebuild()
    {
        RebuildRaise();
        if (_analysisId.Length > 0)
            Ds.SetAnovaConfig(_analysisId, ResponsesCsv(), SubGroupsCsv(), _byVarIdx, _minGroupSize, _robust, _transposed,
                _showMeans, _postHocConfidence, EffectSizesCsv(), _showLevene, _leveneCenter, _showTukey, _showWelch,
                _showGamesHowell, _showDunn, CovariatesCsv(), _lsMeansAdjustment);
        var rep = Ds.AnovaSections(ResponsesCsv(), SubGroupsCsv(), _byVarIdx, _minGroupSize, _robust, _transposed,
            EffectSizesCsv(), _showMeans, _showLevene, _leveneCenter, _showTukey, _showWelch, _showGamesHowell, _showDunn,
            _postHocConfidence, CovariatesCsv(), _lsMeansAdjustment, _report.HiddenColumnKeys);
        foreach (var h in _sectionHeaders) _stack.Children.Remove(h);
        foreach (var v in _sectionViews) _stack.Children.Remove(v);
        _sectionHeaders.Clear();
        _sectionViews.Clear();
        if (rep == null || rep.Sections.Count == 0)
        {
            _currentReport = null;
            _currentBanner = null;
            _currentSections = null;
            _rowKeys = null;
            Host.Content = Placeholder(Loc.T("Select at least one numeric response and one group variable with at least two levels."));
            return;
        }
        ApplyCardNotes(rep.Sections);
        _rowKeys = rep.RowKeys;
        _currentSections = rep.Sections.Select(x => (x.Label, x.Table)).ToList();
        _currentReport = rep.Sections[0].Table;
        _currentBanner = rep.Banner;
        LayOutSections(_stack, _mainHeader, _report, rep.Sections, rep.Banner, Rebuild,
            (header, view) => { _sectionHeaders.Add(header); _sectionViews.Add(view); });
        Host.Content = _scroll;
    }

    // ===== Per-panel data + repopulation ==============================

    protected override void ReloadContent()
    {
        Rebuild();
    }

    /// <summary>Comma-joined names of the assigned Responses / Group Variables.</summary>
    private string ResponsesCsv()       => PickCsv(_numeric,  _responses);
    private string SubGroupsCsv()        => PickCsv(_discrete, _subGroups);

    /// <summary>
    /// Comma-joined engine keys of the effect sizes selected for the report, in <see cref="EffectSizeDefs"/> order.
    /// </summary>
    private string EffectSizesCsv()
    {
        // Output follows EffectSizeDefs order, not selection order. A symbol that isn't in the
        // table is dropped silently. With nothing selected the result is an empty string.
        return string.Join(",", EffectSizeDefs.Where(d => _effectSizeSymbols.Contains(d.Key)).Select(d => d.Raw));
    }

    /// <summary>Selected covariates — the columns assigned to the Covariates zone;
    /// empty runs the analysis of variance unchanged.</summary>
    private string CovariatesCsv()       => PickCsv(_numeric,  _covariates);
    protected override void ReadTableSwitches()
    {
        // An empty analysis id has no stored configuration, so the current switches stay as they
        // are.
        if (_analysisId.Length == 0) return;   // no analysis to read a configuration for
        // With no stored configuration the switches keep their values. Only the six show-flags are
        // reloaded. The Levene center, confidence level and other settings are untouched.
        if (Ds.AnovaConfig(_analysisId) is not { } d) return;
        _showMeans       = d.ShowMeans;
        _showLevene      = d.ShowLevene;
        _showTukey       = d.ShowTukey;
        _showWelch       = d.ShowWelch;
        _showGamesHowell = d.ShowGamesHowell;
        _showDunn        = d.ShowDunn;
        // A config load may change which comparison sections exist: sync the open list (no-op when none).
        _repopulateSections?.Invoke();
    }

    /// <summary>Export the current reports as text in the requested format,
    /// with the same switches the on-screen panes use.</summary>
    public string ExportText(int fmt) =>
        Ds.ExportAnovaText(ResponsesCsv(), SubGroupsCsv(), _byVarIdx, _minGroupSize,
            _robust, _transposed, EffectSizesCsv(),
            _showMeans, _showLevene, _leveneCenter, _showTukey, _showWelch, _showGamesHowell, _showDunn, _postHocConfidence,
            CovariatesCsv(), _lsMeansAdjustment, fmt, AnalysisId);
}
