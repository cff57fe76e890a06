/*
 * Runs a two-sample comparison and keeps all of its settings as private fields. The fields are
 * seeded from a saved per-analysis config or from the dataset's defaults. A control bar of pickers
 * and option chips writes those fields, and every change funnels into Rebuild. Rebuild saves the
 * config when the panel has an analysis id, asks the dataset for a report, and either loads the
 * report into one shared ReportView or shows a placeholder. Pairing is derived from two fields
 * through PairedNow; it greys the variance choices, the Pair Data check and the Levene row, which
 * SyncLeveneRow keeps in step. Each exclusive checkbox group uses a local updating flag so that
 * its own re-checking loop does not re-enter the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/// <summary>
/// Two Sample Comparison — two-sample t-test, Wilcoxon W, Levene's variance test, an equivalence test and
/// difference/Cohen's d/Hedges' g confidence intervals.
/// </summary>
public sealed partial class TwoSamplePanel : AnalysisPanel
{
    /// <summary>
    /// The single report view, created with its plot hints attached and reused by every Rebuild. It
    /// is taken out of Host only while a placeholder is showing.
    /// </summary>
    private readonly ReportView _report = Hints.WithPlotHints(new ReportView(), Hints.PlotHintSet("twoSample.interpret", false, false, "universal.zoom", false, false));
    /// <summary>The Tests bar's Levene row, kept so the state can keep it in step with pairing
    /// (see <see cref="SyncLeveneRow"/>).</summary>
    private CheckBox? _leveneCb;
    /// <summary>
    /// The explanation under the Levene row, visible only while the comparison is paired. It stays
    /// null until testsPanel first builds the Tests panel.
    /// </summary>
    private TextBlock? _leveneHint;
    /// <summary>
    /// The update callback last handed to testsPanel, kept so SyncLeveneRow can recompute the Tests
    /// chip summary from outside that panel. It is null until the panel is first built.
    /// </summary>
    private Action? _updateTestsSummary;
    /// <summary>
    /// True only while SyncLeveneRow sets the checkbox in code. The checkbox callback then returns
    /// early, so the forced unchecked state never overwrites _showVarianceTest.
    /// </summary>
    private bool _leveneSyncing;

    /// <summary>
    /// Called after Pair Data toggles. The box shows checked only when the stored choice is on and
    /// the data is unpaired, and it is disabled while paired. For example, with _showVarianceTest
    /// true, turning pairing on leaves the box unchecked and disabled; turning it off again
    /// restores the check, because the field itself was never changed.
    /// </summary>
    private void SyncLeveneRow()
    {
        bool paired = PairedNow;
        if (_leveneCb != null) { _leveneSyncing = true; _leveneCb.IsChecked = _showVarianceTest && !paired; _leveneCb.IsEnabled = !paired; _leveneSyncing = false; }
        if (_leveneHint != null) _leveneHint.Visibility = paired ? Visibility.Visible : Visibility.Collapsed;
        // The summary must be recomputed because testsSummary drops Levene whenever the comparison
        // is paired.
        _updateTestsSummary?.Invoke();
    }
    public override string AnalysisId => _analysisId;
    public override ReportTable? CurrentReport => _currentReport;
    public override string? CurrentReportSubtitle => _currentBanner;
    /// <summary>
    /// Both are reset to null whenever Rebuild falls back to a placeholder, so CurrentReport never
    /// describes a report that is not on screen.
    /// </summary>
    private ReportTable? _currentReport; private string? _currentBanner;
    private readonly string _analysisId;
    /// <summary>
    /// Column lists as (Name, Index) pairs, read once from the dataset at construction.
    /// </summary>
    private readonly List<(string Name, int Index)> _numeric, _discrete;
    /// <summary>
    /// Names of the selected parameters; the Parameters picker adds to and removes from this set
    /// directly.
    /// </summary>
    private readonly HashSet<string> _params;
    private int _groupIdx;                       // −1 = None
    private string _levelI, _levelII;            // empty = All
    /// <summary>
    /// _altHyp is 0 for two-sided and 1 for "&lt;", and any other value reads as "&gt;" in
    /// AltString. _normTest and _varianceMode index the label lists below; a variance mode of 0
    /// adds nothing to the summary.
    /// </summary>
    private int _altHyp, _normTest, _varianceMode;
    private bool _pairData, _swapGroups;
    private int _pairIdx = -1;                   // −1 = row order
    /// <summary>
    /// _confidencePercent is in percent. _testValue is the hypothesized Mean I − Mean II, and it is
    /// left out of the summary when it is 0.
    /// </summary>
    private double _confidencePercent, _testValue;
    private FrameworkElement? _testValueField;   // the Hypothesized Difference field — greyed when neither test is on
    private UIElement? _confRow;                 // the Confidence-level field — greyed when nothing consumes it
    private bool _showStudent, _showWilcoxon, _showVarianceTest, _showDifference, _showCohenD, _showHedgesG;
    private bool _showTOST;
    /// <summary>
    /// The equivalence band edges, in the data's own units, passed unchanged to the engine.
    /// </summary>
    private double _equivalenceLower, _equivalenceUpper;
    private FrameworkElement? _lowerRow, _upperRow;   // the two margin fields, greyed with the Equivalence test
    private bool _showCount, _showMean, _showMedian, _showStdDev, _showSEM, _showVariance, _showNorm, _transposed;
    /// <summary>
    /// Each property reads its list from EngineConstants on every access. The integer settings
    /// above are positions in these lists.
    /// </summary>
    private static List<string> AltHypLabels => EngineConstants.PickerLabels("twoSampleAltHyp");
    private static List<string> VarianceModeLabels => EngineConstants.PickerLabels("varianceMode");
    private static List<string> VarianceModeShort => EngineConstants.PickerLabels("varianceModeSummary");
    private static List<string> NormTestLabels => EngineConstants.PickerLabels("twoSampleNormTest");
    private static List<string> NormShortLabels => EngineConstants.PickerLabels("twoSampleNormTestSummary");

    /// <summary>Whether the comparison is paired: with a grouping column a Pair by column makes it paired,
    /// without one the Pair Data check does.</summary>
    private bool PairedNow => _groupIdx >= 0 ? _pairIdx >= 0 : _pairData;

    /// <summary>
    /// An empty analysisId means the panel has no saved config: nothing is looked up and nothing is
    /// saved back.
    /// </summary>
    public TwoSamplePanel(Dataset ds, string analysisId = "") : base(ds)
    {
        _analysisId = analysisId;
        _numeric = ds.NumericColumns();
        _discrete = ds.DiscreteColumns();
        // A saved config wins; if the lookup returns null, or there is no id, the dataset defaults
        // are used instead.
        TwoSampleDefaults d = (analysisId.Length > 0 ? ds.TwoSampleConfig(analysisId) : null) ?? ds.TwoSampleDefaults();
        _params = new HashSet<string>(d.Params);
        _groupIdx = PickIndex(d.GroupColumn);
        _levelI = d.GroupLevelI;
        _levelII = d.GroupLevelII;
        _altHyp = d.AltHyp;
        _normTest = d.NormTest;
        _varianceMode = d.VarianceMode;
        _pairData = d.PairData; _swapGroups = d.SwapGroups;
        // An empty saved pair column skips the lookup and means row order (−1).
        _pairIdx = d.PairColumn.Length > 0 ? PickIndex(d.PairColumn) : -1;
        _confidencePercent = d.ConfidencePercent; _testValue = d.TestValue;
        _showStudent = d.ShowStudent; _showWilcoxon = d.ShowWilcoxon; _showVarianceTest = d.ShowVarianceTest;
        _showDifference = d.ShowDifference; _showCohenD = d.ShowCohenD; _showHedgesG = d.ShowHedgesG;
        _showTOST = d.ShowTOST; _equivalenceLower = d.EquivalenceLower; _equivalenceUpper = d.EquivalenceUpper;
        _showCount = d.ShowCount; _showMean = d.ShowMean; _showMedian = d.ShowMedian;
        _showStdDev = d.ShowStdDev; _showSEM = d.ShowSEM; _showVariance = d.ShowVariance; _showNorm = d.ShowNorm; _transposed = d.Transposed;
        // BuildBar runs before the first Rebuild so the chips exist. Host is pointed at the report
        // before Rebuild, which may replace it with a placeholder. ScheduleInitialRebuild is
        // handed Rebuild as well.
        BuildBar();
        AddColumnVisibility(_report, Rebuild);
        Host.Content = _report;
        Rebuild();
        ScheduleInitialRebuild(Rebuild);
    }
    /// <summary>
    /// Reloading recomputes the report from the current fields; nothing is re-read from the saved
    /// config.
    /// </summary>
    protected override void ReloadContent() => Rebuild();

    /// <summary>The parameters and group pickers, the group's level and pairing chips when a group
    /// is set, the hypothesis, tests and statistics chips, and the orientation toggle.</summary>
    private void BuildBar()
    {
        // Clearing first lets BuildBar run again after a group or pairing change without
        // duplicating chips.
        Bar.Clear();
        Hints.WithHint(Bar.AddColumnPicker("Parameters", _numeric.ConvertAll(c => c.Name), _params, Rebuild).Button, "twoSample.parameters");
        var groupSel = new HashSet<string>();
        // The picker's selection set starts with the saved group name, but only when SavedName
        // returns a non-empty one. GroupChanged reads back this same set.
        if (SavedName(_groupIdx) is { Length: > 0 } group) groupSel.Add(group);
        Hints.WithHint(Bar.AddColumnPicker("Group", _discrete.ConvertAll(c => c.Name), groupSel, () => GroupChanged(groupSel), true, 1).Button, "twoSample.group");
        // The Levels and Pair by chips exist only while a group column is set. Without a group,
        // pairing comes from the Pair Data check in the Hypothesis panel.
        if (_groupIdx >= 0)
        {
            Hints.WithHint(Bar.AddOptionsChip("Levels", LevelsSummary, GroupLevelsPanel), "twoSample.levels");
            // The summary is "Row List Order" for a negative index and otherwise the pair column's
            // saved name.
            Hints.WithHint(Bar.AddOptionsChip("Pair by", () => _pairIdx < 0 ? Loc.T("Row List Order") : SavedName(_pairIdx), PairByPanel), "twoSample.pairBy");
        }
        Bar.AddDivider();
        // Each chip pairs a summary function with a panel builder. The builders call the update
        // action they receive after a change so the summary text is recomputed.
        Hints.WithHint(Bar.AddOptionsChip("Hypothesis", AltString, altTestPanel), "twoSample.hypothesis");
        Hints.WithHint(Bar.AddOptionsChip("Tests", testsSummary, testsPanel), "twoSample.tests");
        Hints.WithHint(Bar.AddOptionsChip("Statistics", statsSummary, statisticsPanel), "twoSample.statistics");
        Hints.WithHint(Bar.AddToggle("Transposed", _transposed, TransposedChanged), "twoSample.transposed");
    }

    /// <summary>Level I and Level II, an empty level reading All.</summary>
    private string LevelsSummary() =>
        (_levelI.Length > 0 ? _levelI : Loc.T("All")) + " · " + (_levelII.Length > 0 ? _levelII : Loc.T("All"));

    /// Whether the Confidence Level applies to anything currently turned on: the difference, Cohen's d and
    /// Hedges's g intervals of Student's t, and the Wilcoxon interval.
    private bool ConfidenceLevelApplies => (_showStudent && (_showDifference || _showCohenD || _showHedgesG)) || _showWilcoxon;

    /// <summary>
    /// _confRow stays null until the Tests panel has been built, and this call passes it along as
    /// it is.
    /// </summary>
    private void SyncConfidenceEnabled() => StratumControlBar.SetRowEnabled(_confRow, ConfidenceLevelApplies);
    /// <summary>
    /// Comma-joined names of the selected parameters, taken from the numeric columns.
    /// </summary>
    private string ParamsCsv() => PickCsv(_numeric, _params);

    /// <summary>
    /// Passes the same settings as Rebuild, but with an output format and the analysis id in place
    /// of the report's hidden column keys.
    /// </summary>
    public string ExportText(int fmt) => Ds.ExportTwoSampleText(ParamsCsv(), _groupIdx, _levelI, _levelII, _altHyp, _normTest, _varianceMode, _pairData, _pairIdx, _swapGroups, _confidencePercent, _testValue, _showStudent, _showWilcoxon, _showVarianceTest, _showDifference, _showCohenD, _showHedgesG, _showTOST, _equivalenceLower, _equivalenceUpper, _showCount, _showMean, _showMedian, _showStdDev, _showSEM, _showVariance, _showNorm, _transposed, fmt, AnalysisId);

    /// <summary>
    /// The steps run in a fixed order: raise, then save the config, then compute. Because of that
    /// order, settings are saved even when the result is empty and a placeholder is shown.
    /// </summary>
    private void Rebuild()
    {
        RebuildRaise();
        if (_analysisId.Length > 0) Ds.SetTwoSampleConfig(_analysisId, ParamsCsv(), _groupIdx, _levelI, _levelII, _altHyp, _normTest, _varianceMode, _pairData, _pairIdx, _swapGroups, _confidencePercent, _testValue, _showStudent, _showWilcoxon, _showVarianceTest, _showDifference, _showCohenD, _showHedgesG, _showTOST, _equivalenceLower, _equivalenceUpper, _showCount, _showMean, _showMedian, _showStdDev, _showSEM, _showVariance, _showNorm, _transposed);
        var b = Ds.TwoSample(ParamsCsv(), _groupIdx, _levelI, _levelII, _altHyp, _normTest, _varianceMode, _pairData, _pairIdx, _swapGroups, _confidencePercent, _testValue, _showStudent, _showWilcoxon, _showVarianceTest, _showDifference, _showCohenD, _showHedgesG, _showTOST, _equivalenceLower, _equivalenceUpper, _showCount, _showMean, _showMedian, _showStdDev, _showSEM, _showVariance, _showNorm, _transposed, _report.HiddenColumnKeys);
        // A null result or a table with no cells shows a placeholder. For example, a dataset with
        // one numeric column gets the message filled with 1; a dataset with five columns but only
        // one selected gets the "select at least two" message.
        if (b == null || b.Table.CellTexts.Count == 0) { _currentReport = null; _currentBanner = null; Host.Content = Placeholder(_numeric.Count < 2 ? Loc.Fill("A two-sample comparison needs at least two numeric columns. This dataset has %lld.", _numeric.Count) : Loc.T("Select at least two numeric parameters to compare.")); return; }
        _currentReport = b.Table; _currentBanner = b.Banner;
        // The engine's preferred sort applies until the user sorts the report themselves.
        if (!_transposed && !_report.UserHasSorted && b.DefaultSortKey is { Length: > 0 } sortKey) _report.SetInitialSort(sortKey, b.DefaultSortAscending ?? true);
        // Card notes are applied to the table before it is loaded into the view.
        ApplyCardNotes(b.Table);
        _report.Load(b.Table, b.Banner);
        // Host is restored here because an earlier Rebuild may have left a placeholder in it.
        Host.Content = _report;
    }

    /// A new grouping column clears both group levels and redraws the bar.
    private void GroupChanged(HashSet<string> groupSel)
    {
        // An emptied picker gives "", which is passed to PickIndex like any other name.
        string picked = groupSel.Count > 0 ? groupSel.First() : "";
        _groupIdx = PickIndex(picked);
        // The old level names belong to the previous column, so both levels reset to empty,
        // meaning All.
        _levelI = "";
        _levelII = "";
        // The bar is redrawn so the Levels and Pair by chips appear or vanish with the group.
        BuildBar();
        Rebuild();
    }

    /// Alternative-hypothesis panel summary: the hypothesis, a non-zero hypothesized difference, pairing,
    /// the variance assumption and a swap of the two samples.
    private string AltString()
    {
        // For example, _altHyp 2 reads "One-sided (>)".
        string hyp = _altHyp == 0 ? Loc.T("Two-sided") : _altHyp == 1 ? Loc.T("One-sided (<)") : Loc.T("One-sided (>)");
        var parts = new List<string> { hyp };
        // For example, a difference of 0.5, paired data and variance mode 1 give "Two-sided · μ₀ =
        // 0.5 · Paired · " followed by VarianceModeShort[1].
        if (_testValue != 0) parts.Add("μ₀ = " + StatsFormat.Number(_testValue));
        if (PairedNow)                          parts.Add(Loc.T("Paired"));
        if (_varianceMode != 0)                 parts.Add(VarianceModeShort[_varianceMode]);
        if (_swapGroups)                        parts.Add(Loc.T("Swapped"));
        return string.Join(" · ", parts);
    }

    /// Alternative-hypothesis panel body: the hypothesis, the hypothesized difference, the variance assumption,
    /// pairing and the direction of the comparison.
    private void altTestPanel(StackPanel list, Action update)
    {
        bool grouped = _groupIdx >= 0;
        list.Children.Add(StratumControlBar.ChipCaption("Alternative Hypothesis"));
        // altUpdating is set while the loop below re-checks the boxes, so the events that loop
        // raises are ignored.
        var altBoxes = new List<CheckBox>(); bool altUpdating = false;
        for (int a = 0; a < AltHypLabels.Count; a++)
        {
            int ai = a; var cb = new CheckBox { Content = AltHypLabels[a], IsChecked = _altHyp == ai, FontSize = StratumTheme.BodySize, Margin = new Thickness(0, 2, 0, 2) };
            altBoxes.Add(cb);
            cb.Checked += (_, __) =>
            {
                // Events raised by the loop, and a re-check of the current choice, neither rebuild
                // nor recurse.
                if (!altUpdating && _altHyp != ai)
                {
                    _altHyp = ai;
                    altUpdating = true;
                    // Unchecking the siblings raises their Unchecked handlers, which return
                    // because altUpdating is true.
                    for (int k = 0; k < altBoxes.Count; k++) altBoxes[k].IsChecked = (k == ai);
                    altUpdating = false;
                    Rebuild(); update();
                }
            };
            cb.Unchecked += (_, __) => { if (!altUpdating && _altHyp == ai) cb.IsChecked = true; }; // one is always selected
            list.Children.Add(cb);
        }
        // The field accepts values from −1e12 to 1e12. Each accepted value rebuilds the report and
        // refreshes the summary.
        _testValueField = StratumControlBar.ChipDoubleField("Hypothesized Difference", _testValue, -1e12, 1e12, v => { _testValue = v; Rebuild(); update(); });
        _testValueField.ToolTip = Loc.T("The hypothesized difference the tests compare against (Mean I − Mean II). Leave at 0 for the usual no-difference null.");
        _testValueField.IsEnabled = _showStudent || _showWilcoxon;           // only the two tests have a null to move
        list.Children.Add(_testValueField);
        list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
        // Pairing is captured once, when the panel opens. The variance boxes below are disabled
        // while paired, but _varianceMode keeps its value.
        bool paired = PairedNow;
        list.Children.Add(StratumControlBar.ChipCaption("Variances"));
        var varBoxes = new List<CheckBox>(); bool varUpdating = false;
        for (int v = 0; v < VarianceModeLabels.Count; v++)
        {
            int vi = v; var cb = new CheckBox { Content = VarianceModeLabels[v], IsChecked = _varianceMode == vi, FontSize = StratumTheme.BodySize, Margin = new Thickness(0, 2, 0, 2) };
            varBoxes.Add(cb);
            cb.Checked += (_, __) =>
            {
                if (!varUpdating && _varianceMode != vi)
                {
                    _varianceMode = vi;
                    varUpdating = true;
                    for (int k = 0; k < varBoxes.Count; k++) varBoxes[k].IsChecked = (k == vi);
                    varUpdating = false;
                    Rebuild(); update();
                }
            };
            // Same single-choice rule as the hypothesis boxes: the current mode cannot be
            // unchecked directly.
            cb.Unchecked += (_, __) => { if (!varUpdating && _varianceMode == vi) cb.IsChecked = true; };
            cb.IsEnabled = !paired;
            list.Children.Add(cb);
        }
        // The box shows PairedNow rather than _pairData, so with a group it reflects the Pair by
        // column. SyncLeveneRow runs last so the Levene row follows the new pairing.
        var pairCb = StratumControlBar.ChipCheck("Pair Data", paired, v => { _pairData = v; Rebuild(); update(); SyncLeveneRow(); });
        // With a group, pairing is chosen through Pair by, so this check is disabled.
        pairCb.IsEnabled = !grouped;
        pairCb.ToolTip = Loc.T("Paired comparison on matched rows (paired t / Wilcoxon signed-rank)");
        list.Children.Add(pairCb);
        if (grouped)
        {
            var hint = StratumControlBar.ChipExplanation("With a Group, the Pair by column names the pairs.");
            hint.TextWrapping = TextWrapping.Wrap; hint.MaxWidth = 220;
            list.Children.Add(hint);
        }
        list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
        list.Children.Add(StratumControlBar.ChipCaption("Direction"));
        // Only the flag is stored; the engine applies the exchange when it computes the report.
        var swapCb = StratumControlBar.ChipCheck("Swap I / II", _swapGroups, v => { _swapGroups = v; Rebuild(); update(); });
        swapCb.ToolTip = Loc.T("Exchange the two samples, reversing the sign of the difference and every statistic derived from it");
        list.Children.Add(swapCb);
    }

    /// Inferential tests panel summary: the checked tests and Student's t outputs, or None.
    private string testsSummary()
    {
        // For example, Student's t, Wilcoxon and Difference on, with Levene chosen while paired,
        // read "t · W · Δ".
        var parts = new List<string>();
        if (_showStudent)      parts.Add("t");
        if (_showWilcoxon)     parts.Add("W");
        // Levene is shown only when it is both chosen and applicable; the stored choice itself is
        // untouched.
        if (_showVarianceTest && !PairedNow) parts.Add(Loc.T("Levene"));   // only where the test applies
        if (_showTOST)         parts.Add(Loc.T("Equiv."));
        if (_showStudent && _showDifference)           parts.Add("Δ");
        if (_showStudent && _showCohenD)               parts.Add("d");
        if (_showStudent && _showHedgesG)              parts.Add("g");
        return parts.Count == 0 ? Loc.T("None") : string.Join(" · ", parts);
    }

    /// Inferential tests panel body: Student's t, Wilcoxon W, Levene's test and the equivalence test with its
    /// margins, then Student's t outputs (difference, Cohen's d, Hedges' g) and the confidence level.
    private void testsPanel(StackPanel list, Action update)
    {
        // These are declared as null first because the Student's t callback refers to them before
        // they are created further down; the null checks cover that gap.
        CheckBox? diffCb = null, cohenCb = null, hedgesCb = null;   // greyed when Student's t is off
        list.Children.Add(StratumControlBar.ChipCheck("Student's t", _showStudent, v =>
        {
            _showStudent = v;
            if (diffCb != null) diffCb.IsEnabled = v; if (cohenCb != null) cohenCb.IsEnabled = v; if (hedgesCb != null) hedgesCb.IsEnabled = v;
            SyncConfidenceEnabled();
            // The hypothesized-difference field stays enabled while either test is on.
            if (_testValueField != null) _testValueField.IsEnabled = v || _showWilcoxon;
            Rebuild(); update();
        }));
        list.Children.Add(StratumControlBar.ChipCheck("Wilcoxon W", _showWilcoxon, v =>
        {
            _showWilcoxon = v;
            if (_testValueField != null) _testValueField.IsEnabled = _showStudent || v;
            SyncConfidenceEnabled();
            Rebuild(); update();
        }));
        // Levene's test does not apply to paired data: the row is disabled and explained then, while the user's choice is kept.
        bool paired = PairedNow;
        // Kept so that a later SyncLeveneRow can refresh this chip's summary.
        _updateTestsSummary = update;
        // While paired, the box starts unchecked whatever the stored choice is. Changes made by
        // SyncLeveneRow are ignored through _leveneSyncing.
        var leveneCb = StratumControlBar.ChipCheck("Equal-Variance Test (Levene)", _showVarianceTest && !paired, v => { if (_leveneSyncing) return; _showVarianceTest = v; Rebuild(); update(); });
        leveneCb.IsEnabled = !paired; leveneCb.ToolTip = Loc.T("Levene's test of equal variances, centered on the median (Brown-Forsythe): W, its two degrees of freedom and its p-value");
        list.Children.Add(leveneCb);
        // Kept so SyncLeveneRow can update this checkbox after the panel is built.
        _leveneCb = leveneCb;
        _leveneHint = StratumControlBar.ChipExplanation("Levene's test assumes independent groups. Paired columns are correlated, so it does not apply.");
        _leveneHint.Visibility = paired ? Visibility.Visible : Visibility.Collapsed;
        list.Children.Add(_leveneHint);
        var tostCb = StratumControlBar.ChipCheck("Equivalence Test", _showTOST, v =>
        {
            _showTOST = v;
            // Both margin rows are enabled and faded to 0.45 opacity together with the test. The
            // null check covers rows that are not yet created.
            foreach (var r in new[] { _lowerRow, _upperRow }) if (r != null) { r.IsEnabled = v; r.Opacity = v ? 1.0 : 0.45; }
            Rebuild(); update();
        });
        tostCb.ToolTip = Loc.T("Two one-sided tests (TOST) for equivalence — evidence that the groups are the SAME to within a stated margin");
        list.Children.Add(tostCb);
        _lowerRow = StratumControlBar.ChipDoubleField("Lower Bound", _equivalenceLower, -1e12, 1e12, v => { _equivalenceLower = v; Rebuild(); update(); });
        _lowerRow.ToolTip = Loc.T("The lower edge of the equivalence band, in the data's own units. Equivalence is concluded only when the whole interval falls inside the band.");
        _upperRow = StratumControlBar.ChipDoubleField("Upper Bound", _equivalenceUpper, -1e12, 1e12, v => { _equivalenceUpper = v; Rebuild(); update(); });
        _upperRow.ToolTip = Loc.T("The upper edge of the equivalence band, in the data's own units. It must be above the lower edge; equal edges are no band, and the test stays silent.");
        // Sets the rows' initial state from _showTOST and adds them to the panel right under the
        // Equivalence test.
        foreach (var r in new[] { _lowerRow, _upperRow }) { r.IsEnabled = _showTOST; r.Opacity = _showTOST ? 1.0 : 0.45; list.Children.Add(r); }
        list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
        list.Children.Add(StratumControlBar.ChipCaption("Student's t outputs"));
        diffCb = StratumControlBar.ChipCheck("Difference", _showDifference, v => { _showDifference = v; SyncConfidenceEnabled(); Rebuild(); update(); });
        cohenCb = StratumControlBar.ChipCheck("Cohen's d", _showCohenD, v => { _showCohenD = v; SyncConfidenceEnabled(); Rebuild(); update(); });
        hedgesCb = StratumControlBar.ChipCheck("Hedges' g", _showHedgesG, v => { _showHedgesG = v; SyncConfidenceEnabled(); Rebuild(); update(); });
        // These outputs only exist with Student's t, so they start greyed when it is off.
        diffCb.IsEnabled = _showStudent; cohenCb.IsEnabled = _showStudent; hedgesCb.IsEnabled = _showStudent;   // greyed with the test that owns them
        diffCb.ToolTip = Loc.T("Mean difference and its confidence interval (in the data's units) for Student's t");
        cohenCb.ToolTip = Loc.T("Standardized mean difference (Cohen's d) and its confidence interval for Student's t");
        hedgesCb.ToolTip = Loc.T("Cohen's d with the small-sample bias correction (Hedges' g) and its confidence interval");
        list.Children.Add(diffCb); list.Children.Add(cohenCb); list.Children.Add(hedgesCb);
        // The third argument sets the row's initial enabled state. Later changes come through
        // SyncConfidenceEnabled.
        _confRow = StratumControlBar.ChipConfidenceLevelField(_confidencePercent, c => { _confidencePercent = c; Rebuild(); }, ConfidenceLevelApplies);
        list.Children.Add(_confRow);
    }

    /// Descriptive-statistics panel summary: Count, Mean, Median, Std. Dev, Std. Error, Variance plus the
    /// normality test's name when one is selected.
    private string statsSummary()
    {
        var parts = new List<string>();
        if (_showCount)    parts.Add("N");
        if (_showMean)     parts.Add(Loc.T("Mean"));
        if (_showMedian)   parts.Add(Loc.T("Median"));
        if (_showStdDev)   parts.Add("SD");
        if (_showSEM)      parts.Add("SEM");
        if (_showVariance) parts.Add(Loc.T("Var"));
        // The clamp keeps the index within the list. For example, a _normTest of 7 with three
        // labels uses index 2.
        if (_showNorm) parts.Add(NormShortLabels[Math.Clamp(_normTest, 0, NormShortLabels.Count - 1)]);
        return parts.Count == 0 ? Loc.T("None") : string.Join(" · ", parts);
    }

    /// Descriptive-statistic toggles, then the normality test.
    private void statisticsPanel(StackPanel list, Action update)
    {
        list.Children.Add(StratumControlBar.ChipCheck("Count", _showCount, v => { _showCount = v; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Mean", _showMean, v => { _showMean = v; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Median", _showMedian, v => { _showMedian = v; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Std. Dev.", _showStdDev, v => { _showStdDev = v; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Std. Error", _showSEM, v => { _showSEM = v; Rebuild(); update(); }));
        list.Children.Add(StratumControlBar.ChipCheck("Variance", _showVariance, v => { _showVariance = v; Rebuild(); update(); }));
        list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
        list.Children.Add(StratumControlBar.ChipCaption("Normality"));
        // Each box is kept with its label index so the exclusive loop can re-check exactly one of
        // them.
        var normBoxes = new List<(CheckBox Box, int Idx)>(); bool normUpdating = false;
        for (int n = 0; n < NormTestLabels.Count; n++)
        {
            int ni = n;
            var cb = new CheckBox { Content = NormTestLabels[n], IsChecked = _showNorm && _normTest == ni, FontSize = StratumTheme.BodySize, Margin = new Thickness(0, 2, 0, 2) };
            normBoxes.Add((cb, n));
            // exclusive: checking a test replaces the current one; unchecking the current one turns normality off
            cb.Checked += (_, __) =>
            {
                // Changes made by the loop below are ignored.
                if (normUpdating) return;
                // Checking any test both selects it and turns normality on.
                _normTest = ni; _showNorm = true;
                normUpdating = true;
                foreach (var (box, idx) in normBoxes) box.IsChecked = idx == ni;
                normUpdating = false;
                Rebuild(); update();
            };
            // Only unchecking the current, active test turns normality off; unchecks raised by the
            // exclusive loop are ignored.
            cb.Unchecked += (_, __) => { if (normUpdating || !_showNorm || _normTest != ni) return; _showNorm = false; Rebuild(); update(); };
            list.Children.Add(cb);
        }
    }

    /// Orientation toggle: flips variables and groups in the report.
    private void TransposedChanged(bool on)
    {
        // The report is rebuilt with the new orientation.
        _transposed = on;
        Rebuild();
    }

    /// <summary>Pair by: "Row List Order" plus the numeric columns; a new choice redraws the bar.</summary>
    private void PairByPanel(StackPanel list, Action update)
    {
        // The first entry stands for row order, and the numeric column names follow it.
        var opts = new List<string> { Loc.T("Row List Order") };
        foreach (var (name, _) in _numeric) opts.Add(name);
        // _pairIdx is a column index; a negative index selects the row-order entry.
        var pairSel = _pairIdx < 0 ? new HashSet<string> { Loc.T("Row List Order") } : new HashSet<string> { SavedName(_pairIdx) };
        list.Children.Add(StratumControlBar.ChipMenu(Loc.T("Column"), opts, pairSel, false, () =>
        {
            // An emptied menu falls back to −1 (row order); otherwise the chosen name goes through
            // PickIndex.
            _pairIdx = pairSel.Count > 0 ? PickIndex(pairSel.First()) : -1;
            BuildBar(); Rebuild();                   // redraw so the bar reflects the pairing
        }));
    }

    /// The two group levels compared as Level I and Level II; an empty choice means All.
    private void GroupLevelsPanel(StackPanel list, Action update)
    {
        // _groupIdx is the group's column index; without a group no level menus appear.
        if (_groupIdx < 0) return;
        // The column index is copied once and used to read the group's levels.
        int idx = _groupIdx;
        // The level labels are copied into a fresh list for both menus.
        var labels = new List<string>(Ds.DiscreteLevels(idx));
        // An empty level starts with no selection, which reads as All.
        var selI = _levelI.Length > 0 ? new HashSet<string> { _levelI } : new HashSet<string>();
        var selII = _levelII.Length > 0 ? new HashSet<string> { _levelII } : new HashSet<string>();
        var chipI = StratumControlBar.ChipMenu(Loc.T("Level I"), labels, selI, false, () =>
        {
            // Clearing the menu stores "", meaning All.
            _levelI = selI.Count > 0 ? selI.First() : "";
            Rebuild();
        });
        var chipII = StratumControlBar.ChipMenu(Loc.T("Level II"), labels, selII, false, () =>
        {
            _levelII = selII.Count > 0 ? selII.First() : "";
            Rebuild();
        });
        list.Children.Add(chipI); list.Children.Add(chipII);
    }
}
