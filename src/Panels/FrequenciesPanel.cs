/*
 * Shows frequency tables for the chosen parameter columns, split by subgroups, as one titled table
 * per section. A toolbar offers the two pickers, an order menu, a goodness-of-fit toggle, and an
 * Expected button that is visible only while that toggle is on. Rebuild saves the settings,
 * fetches the sections, removes the extra headers and views from the last build, and lays the new
 * ones out under the main header and view inside a scroll viewer. Expected proportions are kept in
 * two layers. _expected holds the committed shares, and _expectedDrafts holds raw text typed in
 * the popover. Level rows show expected counts from the drafts as the user types, and
 * CommitExpectedDrafts folds valid drafts into _expected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/// <summary>Ported FrequenciesPanel: banked frequency + proportion tables.</summary>
public sealed partial class FrequenciesPanel : AnalysisPanel
{
    private readonly ReportView _report = new();
    private readonly List<(string Name, int Levels)> _discrete;
    private readonly HashSet<string> _params;
    private readonly HashSet<string> _subgroups;
    /// <summary>
    /// The order menu's index is cast straight to FrequencyOrder, and this value is cast back to
    /// int to preselect the menu.
    /// </summary>
    private FrequencyOrder _order;
    private bool _goodnessOfFit;
    // column -> (level -> proportion), sparse; absent column = equal shares
    private Dictionary<string, Dictionary<string, double>> _expected = new();

    // Popover-draft state: column -> (level -> raw field text).
    private readonly Dictionary<string, Dictionary<string, string>> _expectedDrafts = new();
    /// <summary>
    /// One refresh action per level row in the open popover; a keystroke runs all of them, because
    /// editing one share changes the sum every row divides by.
    /// </summary>
    private readonly List<Action> _expectedSyncs = new();
    /// <summary>
    /// The Expected button, whose visibility follows _goodnessOfFit through SyncExpectedChip.
    /// </summary>
    private FrameworkElement? _expectedChip;

    private readonly string _analysisId;
    private ReportTable? _currentReport;
    private string? _currentBanner;
    /// <summary>
    /// Label and table of every section; the first table is also exposed as CurrentReport.
    /// </summary>
    private List<(string, ReportTable)>? _currentSections;
    /// <summary>
    /// Views and headers added for sections after the first, tracked so the next Rebuild can remove
    /// just these from _stack and leave _mainHeader and _report in place.
    /// </summary>
    private readonly List<ReportView> _sectionViews;
    private readonly List<TextBlock> _sectionHeaders;
    private readonly StackPanel _stack;
    private readonly ScrollViewer _scroll;
    private CheckBox? _goodnessOfFitToggle;

    public override string AnalysisId => _analysisId;
    public override ReportTable? CurrentReport => _currentReport;
    public override IReadOnlyList<(string, ReportTable)>? CurrentReportSections => _currentSections;
    public override string? CurrentReportSubtitle => _currentBanner;

    /// <summary>
    /// The analysis-local expected-proportions popover: "All categories equal"
    /// clears _expected; "Custom proportions" seeds every discrete variable's
    /// categories.
    /// </summary>
    private FrameworkElement BuildExpectedPopover()
    {
        var panel = new StackPanel { Margin = new Thickness(14), MinWidth = 300 };

        // Level lists come from the same order, parameter and subgroup selection as the report,
        // and are read again each time the popover is built.
        var variables = Ds.FrequenciesLevels(_order, ParamsCsv(), PickCsv(_discrete, _subgroups))!;
        // Drafts and row refreshers from an earlier opening are dropped, so old text cannot feed
        // the new rows.
        _expectedDrafts.Clear();
        _expectedSyncs.Clear();

        // The commit callback captures this opening's variables, so only levels shown now can be
        // committed.
        StratumControlBar.SetDraftCommit(panel, () => CommitExpectedDrafts(variables));

        // The starting radio choice follows whether any committed shares exist; an empty _expected
        // means equal shares.
        var equal = new RadioButton
        {
            Content = Loc.T("All categories equal"),
            GroupName = "freqExpected",
            IsChecked = _expected.Count == 0
        };
        equal.FontSize = StratumTheme.BodySize;
        equal.Margin = new Thickness(0, 2, 0, 2);
        var custom = new RadioButton
        {
            Content = Loc.T("Custom proportions"),
            GroupName = "freqExpected",
            IsChecked = _expected.Count > 0
        };
        custom.FontSize = StratumTheme.BodySize;
        custom.Margin = new Thickness(0, 2, 0, 2);

        panel.Children.Add(equal);
        var customRow = new StackPanel { Orientation = Orientation.Horizontal };
        customRow.Children.Add(custom);
        customRow.Children.Add(StratumWin.Controls.InfoButton.Make(Loc.T(
            "Shares are scaled to each variable's valid N, so 1 / 2 / 3 and 10 / 20 / 30 state the same hypothesis.")));
        panel.Children.Add(customRow);

        var rows = new StackPanel();
        panel.Children.Add(rows);

        // Rebuilds the level rows from _expected; with no committed shares the list stays empty,
        // which hides the custom editor.
        void Sync()
        {
            SyncExpectedChip();
            // Custom proportions show one editable row per category, under each variable's name.
            rows.Children.Clear();
            _expectedSyncs.Clear();
            if (_expected.Count == 0) return;
            foreach (var v in variables)
            {
                rows.Children.Add(new TextBlock { Text = v.DisplayName, FontWeight = FontWeights.SemiBold,
                    FontSize = StratumTheme.BodySize, Margin = new Thickness(0, 8, 0, 2) });
                foreach (var lv in v.Levels) rows.Children.Add(LevelRow(v, lv));
            }
        }
        equal.Checked += (_, _) =>
        {
            if (_expected.Count == 0) return; // a reseed's own toggle
            // Choosing equal shares discards drafts and all committed shares, then refreshes both
            // the popover and the report.
            _expectedDrafts.Clear();
            _expected = new();
            Sync();
            Rebuild();
        };
        custom.Checked += (_, _) =>
        {
            if (_expected.Count > 0) return;  // a reseed's own toggle
            _expectedDrafts.Clear();
            // Custom mode starts every level at its variable's equal share; _expected is then
            // non-empty, so the custom radio stays selected.
            _expected = SeededNulls(variables);
            Sync();
            Rebuild();
        };

        Sync();
        return panel;
    }

    private string ExpectedSummary()
    {
        return Dataset.FrequenciesExpectedSummary(_expected);
    }

    private void SyncExpectedChip()
    {
        if (_expectedChip != null)
            _expectedChip.Visibility = _goodnessOfFit ? Visibility.Visible : Visibility.Collapsed;
    }

    private FrameworkElement LevelRow(FrequencyEditableLevels v, FrequencyLevelChoice lv)
    {
        var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2), LastChildFill = true };
        // Eᵢ column: the implied expected count; updates with the shown share.
        var expected = new TextBlock
        {
            FontSize = StratumTheme.CaptionSize,
            Foreground = Brushes.Gray,
            Width = 62,
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0)
        };
        // Both the share and the sum include drafts; with N = 60 and shares 1 / 2 / 3, the middle
        // level shows 60 × 2 / 6 = 20.
        void SyncExpected() => expected.Text = ExpectedText(ShownShare(v, lv.Key), ShownShareSum(v), v.ValidCount);
        SyncExpected();
        // Registered so an edit in any other row also refreshes this row's count.
        _expectedSyncs.Add(SyncExpected);

        // The field starts from the committed share, or the equal share when none is set, and not
        // from any draft.
        var field = new TextBox
        {
            Text = StatsFormat.FieldText(Share(v, lv.Key), 3),
            Width = 64,
            FontSize = StratumTheme.BodySize,
            TextAlignment = TextAlignment.Right,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        // An edit is stored only as draft text (creating the column's draft map on first use);
        // _expected stays unchanged until the commit.
        field.TextChanged += (_, _) =>
        {
            if (!_expectedDrafts.TryGetValue(v.ColumnName, out var column))
                column = _expectedDrafts[v.ColumnName] = new Dictionary<string, string>();
            column[lv.Key] = field.Text;
            foreach (var sync in _expectedSyncs) sync();
        };
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock { Text = lv.Value, FontSize = StratumTheme.BodySize });
        if (lv.Label.Length > 0)
            text.Children.Add(new TextBlock
            {
                Text = lv.Label,
                FontSize = StratumTheme.CaptionSize,
                Foreground = Brushes.Gray,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 140
            });

        // The expected count is docked right first, so it sits at the far edge, with the field to
        // its left; the level text fills the rest through LastChildFill.
        DockPanel.SetDock(expected, Dock.Right);
        DockPanel.SetDock(field, Dock.Right);
        row.Children.Add(expected);
        row.Children.Add(field);
        row.Children.Add(text);
        return row;
    }

    /// <summary>
    /// The shown draft's rate when it is valid, otherwise the committed rate.
    /// </summary>
    private double ShownShare(FrequencyEditableLevels v, string level)
    {
        // A missing or invalid draft falls back to the committed share; a valid negative value is
        // clamped to 0.
        if (_expectedDrafts.TryGetValue(v.ColumnName, out var column)
            && column.TryGetValue(level, out var text)
            && StatsFormat.FieldIsValid(text))
            return Math.Max(0.0, StatsFormat.FieldValue(text, Share(v, level)));
        return Share(v, level);
    }

    /// <summary>
    /// The expected count a share implies, scaled to the variable's valid N;
    /// an em-dash when it is unavailable (all shares zero, N = 0).
    /// </summary>
    private static string ExpectedText(double share, double sum, int total)
    {
        // The negated test also rejects a NaN sum; if every share is 0 the sum is 0, so each row
        // shows the dash.
        if (!(sum > 0) || !Double.IsFinite(share) || share < 0 || total <= 0)
            return "—";
        return StatsFormat.Number(total * share / sum);
    }

    private double Share(FrequencyEditableLevels v, string level)
    {
        // The committed share wins only when both the column and the level are present; a missing
        // column or missing level gives the variable's equal share.
        if (_expected.TryGetValue(v.ColumnName, out var m) && m.TryGetValue(level, out var p)) return p;
        return v.EqualShare;
    }

    public FrequenciesPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _discrete = ds.DiscreteColumns();
        var d = (analysisId.Length > 0 ? ds.FrequenciesConfig(analysisId) : null) ?? ds.FrequenciesDefaults();
        _params = new HashSet<string>(d.Parameters);
        _subgroups = new HashSet<string>(d.Subgroups);
        _order = d.Mode;
        _goodnessOfFit = d.GoodnessOfFit;
        // A null stored Expected becomes an empty map, which the popover reads as all categories
        // equal.
        _expected = d.Expected ?? new();
        _sectionViews = new List<ReportView>();
        _sectionHeaders = new List<TextBlock>();
        _stack = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left };
        _scroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        var names = _discrete.ConvertAll(c => c.Name);
        Hints.WithHint(Bar.AddColumnPicker("Parameters", names, _params, Rebuild).Button, "frequencies.parameters");
        Hints.WithHint(Bar.AddColumnPicker("Subgroups", names, _subgroups, Rebuild).Button, "frequencies.subgroups");
        Hints.WithHint(Bar.AddMenuPicker("Order", EngineConstants.PickerLabels("frequencyOrder"), (int)_order, OnOrderChanged), "frequencies.order");
        Bar.AddDivider();
        // The toggle is kept so ReadTableSwitches can set its checked state from the stored
        // config.
        _goodnessOfFitToggle = Hints.WithHint(Bar.AddToggle("Goodness of Fit", _goodnessOfFit, OnGoodnessOfFitChanged), "frequencies.goodnessOfFit");
        _expectedChip = Hints.WithHint(Bar.AddLiveOptionsButton("Expected", ExpectedSummary, BuildExpectedPopover).Button, "frequencies.expected");
        // Run once the chip exists, since SyncExpectedChip does nothing while _expectedChip is
        // null.
        SyncExpectedChip();

        _report.Embedded = true;
        _mainHeader.FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize);
        _mainHeader.FontWeight = FontWeights.SemiBold;
        _mainHeader.Foreground = Brushes.Black;
        _mainHeader.Margin = new Thickness(0, 0, 0, 6);
        _stack.Children.Add(_mainHeader);
        _stack.Children.Add(_report);
        _scroll.Content = _stack;
        AddColumnVisibility(_report, Rebuild);
        Host.Content = _scroll;
        ScheduleInitialRebuild(Rebuild);
    }

    /// <summary>
    /// A field initializer runs before the constructor body, so the header already exists when the
    /// constructor styles it.
    /// </summary>
    private readonly TextBlock _mainHeader = new();

    /// <summary>Stores the settings, then lays out one titled table per section, the first in
    /// the main view.</summary>
    private void Rebuild()
    {
        RebuildRaise();
        var subgroups = Csv(_subgroups);
        if (_analysisId.Length > 0)
            Ds.SetFrequenciesConfig(_analysisId, _order, _goodnessOfFit, ParamsCsv(), subgroups, _expected);
        // The report view's hidden column keys are passed in with the other settings.
        var rep = Ds.FrequenciesSections(_order, _goodnessOfFit, ParamsCsv(), subgroups, _expected, _report.HiddenColumnKeys);
        // Extra sections are removed before the empty check, so they disappear even when the
        // placeholder is shown.
        foreach (var h in _sectionHeaders) _stack.Children.Remove(h);
        foreach (var v in _sectionViews) _stack.Children.Remove(v);
        _sectionHeaders.Clear();
        _sectionViews.Clear();
        if (rep == null || rep.Sections.Count == 0)
        {
            _currentReport = null;
            _currentBanner = null;
            _currentSections = null;
            // The placeholder replaces the scroll viewer as the host content; a later successful
            // rebuild puts _scroll back.
            Host.Content = Placeholder(Loc.T("Select at least one parameter."));
            return;
        }
        ApplyCardNotes(rep.Sections);
        _currentSections = rep.Sections.Select(s => (s.Label, s.Table)).ToList();
        _currentReport = rep.Sections[0].Table;
        _currentBanner = rep.Banner;
        LayOutSections(_stack, _mainHeader, _report, rep.Sections, rep.Banner, Rebuild,
            (header, view) => { _sectionHeaders.Add(header); _sectionViews.Add(view); });
        Host.Content = _scroll;
    }

    /// <summary>The sum of the shares a variable's rows show, drafts included.</summary>
    private double ShownShareSum(FrequencyEditableLevels v) => v.Levels.Sum(lv => ShownShare(v, lv.Key));

    /// <summary>Every variable's categories at the equal share, the null hypothesis the custom
    /// proportions start from.</summary>
    private static Dictionary<string, Dictionary<string, double>> SeededNulls(List<FrequencyEditableLevels> variables)
    {
        var seeded = new Dictionary<string, Dictionary<string, double>>();
        foreach (var v in variables)
        {
            var shares = new Dictionary<string, double>();
            // Every level of every variable gets the equal share, so the seed covers all rows the
            // popover lists.
            foreach (var lv in v.Levels) shares[lv.Key] = v.EqualShare;
            seeded[v.ColumnName] = shares;
        }
        return seeded;
    }

    /// <summary>Commits the popover's valid drafts into the expected shares (invalid text is
    /// dropped) and rebuilds when a share changed.</summary>
    private void CommitExpectedDrafts(List<FrequencyEditableLevels> variables)
    {
        bool changed = false;
        foreach (var v in variables)
        {
            // Variables with no drafts are skipped; inside a variable, levels with missing or
            // invalid text are skipped, and their drafts are lost by the Clear below.
            if (!_expectedDrafts.TryGetValue(v.ColumnName, out var column)) continue;
            foreach (var lv in v.Levels)
            {
                if (!column.TryGetValue(lv.Key, out var text) || !StatsFormat.FieldIsValid(text)) continue;
                // The current share is the fallback passed to FieldValue, and a negative result is
                // clamped to 0, as in ShownShare.
                double share = Math.Max(0.0, StatsFormat.FieldValue(text, Share(v, lv.Key)));
                if (!_expected.TryGetValue(v.ColumnName, out var shares))
                    shares = _expected[v.ColumnName] = new Dictionary<string, double>();
                // An unchanged value does not count, so a commit that only re-enters the same
                // numbers does not rebuild.
                if (shares.TryGetValue(lv.Key, out var old) && old == share) continue;
                shares[lv.Key] = share;
                changed = true;
            }
        }
        _expectedDrafts.Clear();
        if (changed) Rebuild();
    }

    protected override void ReloadContent() => Rebuild();

    protected override void ReadTableSwitches()
    {
        // Only goodness of fit is re-read, and only for a saved analysis that still has a stored
        // config.
        if (_analysisId.Length == 0) return;
        var cfg = Ds.FrequenciesConfig(_analysisId);
        if (cfg == null) return;
        _goodnessOfFit = cfg.GoodnessOfFit;
        if (_goodnessOfFitToggle != null)
            _goodnessOfFitToggle.IsChecked = _goodnessOfFit;
        SyncExpectedChip();
    }

    private string Csv(ISet<string> sel) => PickCsv(_discrete, sel);

    /// <summary>
    /// Parameter selection as a CSV. The picker HashSet is unordered, so we
    /// echo back the analysis's persisted Parameters order when the set still
    /// matches it — otherwise rebuilding on a sub-group change scrambles the
    /// tables. A fresh pick (no cfg, or the set changed) uses the canonical
    /// order.
    /// </summary>
    private string ParamsCsv()
    {
        if (_analysisId.Length > 0)
        {
            var cfg = Ds.FrequenciesConfig(_analysisId);
            if (cfg != null && _params.SetEquals(cfg.Parameters))
                return PickCsvOrdered(cfg.Parameters);
        }
        return PickCsv(_discrete, _params);
    }

    public string ExportText(int fmt)
    {
        // Export uses the same settings as Rebuild, including the ordered parameter list and the
        // committed shares; drafts are not included.
        return Ds.ExportFrequenciesText(_order, _goodnessOfFit, ParamsCsv(), PickCsv(_discrete, _subgroups), _expected, fmt, AnalysisId);
    }

    /// <summary>Switch calls re-run Rebuild so the model holds the exact view.</summary>
    private void OnOrderChanged(int i) { _order = (FrequencyOrder)i; Rebuild(); }
    /// <summary>
    /// The chip's visibility is updated before the rebuild, so the Expected button shows or hides
    /// together with the goodness-of-fit output.
    /// </summary>
    private void OnGoodnessOfFitChanged(bool on) { _goodnessOfFit = on; SyncExpectedChip(); Rebuild(); }
}
