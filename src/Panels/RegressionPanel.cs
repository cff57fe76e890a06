using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/// <summary>One document's regression analysis: its live design (response, numeric predictors, discrete factors,
/// formula and polynomial terms, Intercept), the model and fit settings, and the rendered report.</summary>
public sealed partial class RegressionPanel : AnalysisPanel
{
    // The dataset's numeric and discrete columns, resolved once at open.
    private readonly List<(string Name, int Index)> _numeric;
    private readonly List<(string Name, int Index)> _categorical;
    // The live design: setting a response drops it from the predictor picks.
    private string _response = "";
    private readonly HashSet<string> _numericPreds = new();
    private readonly HashSet<string> _categoricalPreds = new();
    // Per-factor reference level (column name → level); a missing entry is the default level.
    private readonly Dictionary<string, string> _referenceLevels = new();
    // Special terms (formulas and polynomials).
    private readonly List<(string Expression, string Name)> _formulas = new();
    private readonly List<(string Column, int Degree, string Basis)> _polynomials = new();
    private bool _intercept = true;
    private int _operation;       // 0 Fit Model,1 Subsets,2 Stepwise
    // The model family with its response level, offset and classification cutoff.
    private string _model = "Linear";
    private string _responseLevel = "";
    private string _offset = "";
    private double _cutoff = 0.5;
    private string _contrasts = "Indicator";     // Contrasts
    private string _scaling = "As Is";           // Numeric Predictors
    private string _standardErrors = "Classical"; // Standard Errors
    private string _stepCriterion = "AIC";
    private double _enterP = 0.05;
    private double _removeP = 0.1;
    private int _criterion;
    private int _subsetCap = 12;
    private double _ciAlpha = 0.05;               // Confidence Level (1 − alpha)
    internal readonly HeldOutRowsControls.State HeldOut = new();
    private Action _refreshHeldOut = () => { };
    private string _validationSummary = "";
    private FrameworkElement? _validationChip;
    private RegressionDisplay _display = new();
    private StratumControlBar.LiveChipHandle? _tablesChip;
    private readonly string _analysisId;
    // The Confidence Level presets, as alphas.
    private static readonly double[] CiPresetAlphas;
    // Bumped on every rebuild so a stale subsets search drops its result.
    private int _rebuildToken;
    private MenuPickerHandle? _modePicker;
    private StratumControlBar.LiveChipHandle? _optionsChip;
    private ControlBarSummaries _summaries = new(null);
    private int _logisticLevelCount;                       // the current response's level count (for the option rows)
    private FrameworkElement? _responsePicker, _criterionPicker;
    private readonly List<string> _predictorColumns = new(); // the predictor pickers' columns
    private Dictionary<string, Dataset.RegressionPredictorOption> _predictorOptions = new(); // name → kind choices
    // The predictor kind menu's rows.
    private static readonly string[] PredictorKinds;
    private StratumWin.Controls.StratumControlBar? _termsBar;
    private bool _predictAvailable;
    private Action? _refreshPredictMenu;
    /// <summary>A drill menu item was picked: its kind and the predictor index (-1 for none).</summary>
    public event Action<string, int>? PlotDrillRequested;
    /// <summary>The Predict menu item was picked.</summary>
    public event Action? PredictRequested;
    public override string AnalysisId => _analysisId;
    // The report's scroll host.
    private readonly ScrollViewer _scroll;
    private ReportTable? _currentReport;
    private List<(string Label, ReportTable Table)>? _currentSections;
    private string? _currentBanner;
    private bool _built;
    protected override void OnReleased() => _rebuildToken++;
    public override ReportTable? CurrentReport => _currentReport;
    public override IReadOnlyList<(string, ReportTable)>? CurrentReportSections => _currentSections;
    public override string? CurrentReportSubtitle => _currentBanner;
    public string? FitFailure { get; private set; }
    // One view per report section, rebuilt on every render.
    private readonly List<ReportView> _sectionViews = new();
    private RegressionReport? _lastRep;
    private bool _searching;

    public int ResponseIdx => PickIndex(_response);
    public string NumericCsv => PickCsv(_numeric, _numericPreds);
    public string CategoricalCsv => PickCsv(_categorical, _categoricalPreds);
    // Only the reference levels of factors still in the design go to the engine.
    public string ReferencesJson => System.Text.Json.JsonSerializer.Serialize(
        _referenceLevels.Where(kv => _categoricalPreds.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value));
    public bool Intercept => _intercept;
    public string ModelJson => RegressionModelSettings.Json(_model, _responseLevel, _offset, _cutoff, _contrasts, _scaling,
        _standardErrors, _stepCriterion, _enterP, _removeP);
    public int Operation => _operation;
    public bool IsGeneralized => _model != "Linear";
    private bool IsLinear => _model == "Linear";
    private bool RunsSubsets => IsLinear && _operation == 1;
    private bool SelectsTerms => IsLinear && _operation >= 2;

    public RegressionPanel(Dataset ds, string analysisId) : base(ds)
    {
        _analysisId = analysisId;
        _numeric = ds.NumericColumnsWithIdentifiers();
        _categorical = ds.DiscreteColumns();
        RestoreState();
        BuildBar();

        _scroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new Thickness(16) };
        Hints.WithPlotHints(_scroll, Hints.PlotHintSet("regression.interpret", false, false, "universal.zoom", false, false));
        Host.Content = _scroll;
        Rebuild();
        _built = true;
    }

    // Reads the stored table switches and summaries back from the document.
    protected override void ReadTableSwitches()
    {
        if (_analysisId.Length == 0 || Ds.GetRegression(_analysisId)?.Display is not { } disp) return;
        _display = disp;
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _tablesChip?.RefreshSummary();
    }

    protected override void ReloadContent()
    {
        // The held-out designation lives on the report: reload it so the control bar mirrors it.
        if (_analysisId.Length > 0)
        {
            HeldOutRowsControls.Reload(HeldOut, Ds, _analysisId);
            _refreshHeldOut();
        }
        BuildBar();
        Rebuild();
    }

    // The model family's response controls: the event or baseline level for Logistic, the offset column for Poisson.
    private void AddModelResponseControls(List<string> numNames)
    {
        if (_model == "Logistic")
        {
            var resp = ResponseIdx;
            var levels = resp < 0 ? new() : Ds.RegressionResponseLevels(resp, NumericCsv, CategoricalCsv, FormulasJson, _intercept, ReferencesJson, ModelJson).ToList();
            if (levels.Count >= 2)
            {
                var sel = levels.IndexOf(_responseLevel);
                // With an unknown or empty stored level, two levels default to the second as the
                // event (e.g. "No","Yes" picks "Yes"); more levels default to the first as the
                // baseline.
                if (sel < 0) sel = levels.Count == 2 ? 1 : 0; // two levels: the second is the event; otherwise the first is the baseline
                Hints.WithHint(Bar.AddMenuPicker(levels.Count == 2 ? "Event" : "Baseline Level",
                    levels, sel, i => { _responseLevel = levels[i]; Rebuild(); }), "regression.event");
            }
            // The count is kept even when under 2, which hides the Cutoff row in the Options
            // popover.
            _logisticLevelCount = levels.Count;
        }
        else if (_model == "Poisson")
        {
            // The picker allows at most one column, so the set holds zero or one offset name.
            var offSel = new HashSet<string> { };
            if (_offset.Length > 0) offSel.Add(_offset);
            // The response is left out of the offset choices.
            var picker = Bar.AddColumnPicker("Offset", numNames.Where(n => n != _response).ToList(), offSel,
                () => { _offset = offSel.Count > 0 ? offSel.First() : ""; Rebuild(); },
                true, 1);
            Hints.WithHint(picker.Button, "regression.offset");
        }
    }

    private void SetCriterionVisible(bool on)
    {
        if (_criterionPicker != null)
            _criterionPicker.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
    }

    private void SetCiVisible(bool on)
    {
        if (_validationChip != null) _validationChip.Visibility = on && IsLinear && !SelectsTerms ? Visibility.Visible : Visibility.Collapsed;
        if (_tablesChip?.Button.Parent is FrameworkElement chip)
            chip.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
    }

    // "95" for 0.05.
    private static string CiLevelLabel(double alpha) => StatsFormat.CiLevelLabel(alpha);

    // The Confidence Level rows' items: the preset levels as percentages, the current custom level when it is not
    // a preset, then Custom…. `selected` is the current alpha's index.
    private List<string> CiPickerItems(out int selected)
    {
        var items = new List<string>();
        foreach (var a in CiPresetAlphas) items.Add(CiLevelLabel(a) + "%");
        // Alphas are matched with a tolerance so a value rebuilt from a typed percent still
        // selects its preset.
        var i = Array.FindIndex(CiPresetAlphas, a => Math.Abs(a - _ciAlpha) < 1e-9);
        if (i >= 0) selected = i;
        else { items.Add(CiLevelLabel(_ciAlpha) + "%"); selected = items.Count - 1; }
        items.Add(Loc.T("Custom…"));
        return items;
    }

    // A Confidence Level row was clicked: presets set directly, the Custom row prompts for a percent and ignores
    // out-of-range answers.
    private void OnCiPicked(int i)
    {
        var items = CiPickerItems(out _);
        if (i < 0 || i >= items.Count) return;
        // Custom is found by its localized label, not by index, because the custom-level row can
        // shift its position.
        if (items[i] == Loc.T("Custom…"))
        {
            // The prompt works in percent: alpha 0.05 shows as 95; an answer of 90 gives alpha
            // 0.1.
            var current = 100 * (1 - _ciAlpha);
            // Answers of 0, 100 or beyond, or a cancelled prompt, leave the alpha unchanged.
            if (PromptCustomLevel(current) is { } v && v > 0 && v < 100) _ciAlpha = 1 - v / 100;
        }
        else if (i < CiPresetAlphas.Length)
            _ciAlpha = CiPresetAlphas[i];
        // The Options popover is rebuilt so the selected row follows the new level.
        Rebuild();
        _optionsChip?.Rebuild();
    }

    // The control bar's Options popover.
    private void BuildOptionsRows(StackPanel list)
    {
        // Intercept changes the bar's contents, so the bar is rebuilt after the current click
        // handler finishes rather than inside it.
        list.Children.Add(StratumControlBar.ChipCheck("Intercept", _intercept, on => { _intercept = on; Rebuild(); Dispatcher.BeginInvoke((Action)BuildBar); }));
        // Best Subsets has no confidence level or standard errors option, so those groups are
        // hidden.
        if (!RunsSubsets)
        {
            list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
            list.Children.Add(StratumControlBar.ChipCaption("Confidence Level"));
            var citems = CiPickerItems(out var csel);
            for (var i = 0; i < citems.Count; i++)
            {
                var k = i;
                list.Children.Add(StratumControlBar.PickRow(citems[i], i == csel, () => OnCiPicked(k)));
            }
        }
        if (!RunsSubsets)
        {
            list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
            AddOptionGroup(list, "Standard Errors", "regressionStandardErrors", () => _standardErrors, v => _standardErrors = v);
        }
        if (_categoricalPreds.Count > 0)
        {
            list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
            AddOptionGroup(list, "Contrasts", "regressionContrasts", () => _contrasts, v => _contrasts = v, rebuildBar: true);
        }
        if (_numericPreds.Count > 0)
        {
            list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
            AddOptionGroup(list, "Numeric Predictors", "predictorScaling", () => _scaling, v => _scaling = v);
        }
        // The cutoff only applies to a two-level Logistic response; it is bounded to 0.01–0.99
        // with three decimals.
        if (_model == "Logistic" && _logisticLevelCount == 2)
        {
            list.Children.Add(StratumControlBar.ChipCaption("Cutoff"));
            var cutoffLabel = new TextBlock { Text = Loc.T("Classify a row as the Event at a fitted probability of at least"), TextWrapping = TextWrapping.Wrap, Width = 220, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
            var row = StratumControlBar.ChipDoubleField("Cutoff", _cutoff, 0.01, 0.99, v => { _cutoff = v; Rebuild(); }, null, 3, cutoffLabel);
            list.Children.Add(row);
        }
    }

    // One settings group in the popover: a caption plus the engine's vocabulary rows.
    private void AddOptionGroup(StackPanel list, string caption, string vocabulary, Func<string> current, Action<string> set, bool rebuildBar = false)
    {
        list.Children.Add(StratumControlBar.ChipCaption(caption));
        foreach (var choice in EngineConstants.PickerChoices(vocabulary))
            list.Children.Add(StratumControlBar.PickRow(choice.Label, choice.Raw == current(), () => { set(choice.Raw); Rebuild(); if (rebuildBar) Dispatcher.BeginInvoke((Action)BuildBar); _optionsChip?.Rebuild(); }));
    }

    // Stepwise's entry and removal thresholds.
    private void BuildThresholdRows(StackPanel list, Action update)
    {
        void Row(string label, Func<double> get, Action<double> set)
        {
            // Both thresholds are bounded to 1e-6–0.999.
            list.Children.Add(StratumControlBar.ChipDoubleField(label, get(), 1e-6, 0.999, v => { set(v); Rebuild(); update(); }, null, 3));
        }
        Row("p to Enter", () => _enterP, v => _enterP = v);
        Row("p to Remove", () => _removeP, v => _removeP = v);
    }

    // Response changes never retain a stale predictor assignment.
    private void SetResponse(string name)
    {
        // An empty pick leaves the current response unchanged.
        if (name.Length == 0) return;
        _response = name;
        // A column cannot be both the response and a predictor, so it leaves both predictor sets.
        _numericPreds.Remove(_response);
        _categoricalPreds.Remove(_response);
        BuildBar();
        Rebuild();
    }

    private void OnPredictorsCommitted()
    {
        BuildBar();
        Rebuild();
    }

    // Refreshes the predictor pickers' columns and their kind choices.
    private void RefreshPredictorOptions()
    {
        var opts = Ds.RegressionPredictorOptions(ResponseIdx, NumericCsv, CategoricalCsv, FormulasJson);
        _predictorColumns.Clear();
        _predictorColumns.AddRange(opts.Select(o => o.Name));
        // Duplicate names keep their first option so the dictionary build cannot throw.
        _predictorOptions = opts.GroupBy(o => o.Name).ToDictionary(g => g.Key, g => g.First());
    }

    // The stored reference level for a column in picker space (0 = Default, levels from 1).
    private int ReferenceSelectedIndex(string colName, IReadOnlyList<string> levels)
    {
        // A stored level no longer among the factor's levels falls back to Default (0).
        if (_referenceLevels.TryGetValue(colName, out var stored))
            for (var l = 0; l < levels.Count; l++)
                if (levels[l] == stored) return l + 1;
        return 0;
    }
    // 0 clears the stored level (Default); out-of-range rows are ignored.
    private void SetReference(string colName, int itemIndex, IReadOnlyList<string> levels)
    {
        // Picker row 1 is levels[0]; row 0 or below removes the entry so the engine uses its
        // default level.
        if (itemIndex <= 0) _referenceLevels.Remove(colName);
        else if (itemIndex - 1 < levels.Count) _referenceLevels[colName] = levels[itemIndex - 1];
    }

    // A removable term chip: its label and a ✕ that removes the term and re-fits.
    private FrameworkElement MakeTermChip(string label, Action onRemove)
    {
        var content = new StackPanel { Orientation = Orientation.Horizontal };
        content.Children.Add(new TextBlock { Text = label, FontSize = StratumTheme.CaptionSize, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 3, 0) });
        var remove = new Button
        {
            Content = "✕",
            FontSize = StratumTheme.CaptionSize,
            Padding = new Thickness(0),
            Margin = new Thickness(0),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 136)),
            Cursor = Cursors.Hand,
            ToolTip = Loc.T("Remove this term"),
        };
        remove.Click += (_, _) =>
        {
            onRemove();
            // Removing a term updates the formula count before re-fitting.
            UpdateFormulaCount();
            Rebuild();
        };
        content.Children.Add(remove);
        return new Border
        {
            CornerRadius = new CornerRadius(9),
            Background = new SolidColorBrush(Color.FromArgb(38, 136, 136, 136)),
            Padding = new Thickness(7, 3, 5, 3),
            Margin = new Thickness(4, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = content,
        };
    }

    // Stores the live design on the document and re-fits. Best Subsets runs off the UI thread behind a
    // Searching placeholder; everything else fits synchronously.
    private void Rebuild()
    {
        // The first Rebuild runs from the constructor before _built is set, so opening the panel
        // does not raise a change.
        if (_built) RaiseChanged();
        if (_analysisId.Length > 0)
        {
            // The design is stored on the document before fitting so the validation summary and
            // control bar summaries read back below reflect it.
            Ds.SetRegression(_analysisId, ResponseIdx, NumericCsv, CategoricalCsv, FormulasJson, _intercept,
                _operation, _criterion, _subsetCap, _ciAlpha, ReferencesJson, HeldOut, _display, ModelJson);
            _validationSummary = Ds.GetRegression(_analysisId)?.ValidationSummary ?? "";
            _summaries = Ds.GetControlBarSummaries(_analysisId);
            _optionsChip?.RefreshSummary();
            _tablesChip?.RefreshSummary();
        }
        if (RunsSubsets)
        {
            // The token is taken before the search starts; the continuation compares it to the
            // current value to tell whether this search is still the latest.
            var token = ++_rebuildToken;
            _currentReport = null;
            _currentBanner = null;
            _predictAvailable = false;
            _refreshPredictMenu?.Invoke();
            _scroll.Content = SearchingPlaceholder();
            Host.Content = _scroll;
            var job = Ds.PrepareSubsets(ResponseIdx, NumericCsv, CategoricalCsv, FormulasJson, _intercept,
                _criterion, _subsetCap, ReferencesJson, ModelJson);
            // No job means the design cannot be searched; the placeholder replaces the Searching
            // view right away.
            if (job == null) { ApplyReport(null); return; }
            _searching = true;
            Task.Run(() => { job.Run(); return job.Report(); }).ContinueWith(t =>
            {
                // The job is disposed whether its report is applied, dropped as stale, or skipped
                // because the dataset was disposed.
                using (job)
                {
                    // The search completes on the UI thread; a later rebuild or OnReleased bumps
                    // _rebuildToken, so an older search's report is dropped here and never
                    // overwrites a newer fit or a cleared panel.
                    if (token != _rebuildToken) return;
                    // A document closed while the search ran must not be touched; the result is
                    // discarded.
                    if (Ds.IsDisposed) return;
                    _searching = false;
                    // A faulted or cancelled search lands on the same placeholder path as a fit
                    // that produced nothing.
                    ApplyReport(t.Status == TaskStatus.RanToCompletion ? t.Result : null);
                    ContentSettled();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
            return;
        }
        // Every non-subsets fit must invalidate a pending search, or switching from Best Subsets
        // to Fit Model could later be overwritten by the search's report.
        _rebuildToken++; // invalidate any in-flight subsets search
        _searching = false;
        ApplyReport(Ds.Regression(ResponseIdx, NumericCsv, CategoricalCsv, FormulasJson, _intercept,
            _operation, _criterion, _subsetCap, _ciAlpha, ReferencesJson, HeldOut, _display, ModelJson));
    }

    protected override bool AsyncContentPending => _searching;

    // The shared tail of a fit and a subsets run: a placeholder when nothing was fitted, the report otherwise.
    private void ApplyReport(RegressionReport? rep)
    {
        // A failure message is exposed only when nothing was fitted; a report with sections clears
        // FitFailure even if it also carries a failure text.
        FitFailure = rep is { Sections.Count: > 0 } || string.IsNullOrEmpty(rep?.Failure) ? null : rep!.Failure;
        // Prediction needs a single fitted model, so a subsets table never enables Predict even
        // though it has sections.
        _predictAvailable = rep is { Sections.Count: > 0 } && !RunsSubsets;
        _refreshPredictMenu?.Invoke();
        if (rep == null || rep.Sections.Count == 0)
        {
            _currentReport = null;
            _currentSections = null;
            _currentBanner = null;
            // Without a response the hint asks for one; with a response the fit must have failed
            // for lack of terms, rows or because of collinearity.
            var complete = ResponseIdx >= 0;
            _scroll.Content = Placeholder(!string.IsNullOrEmpty(rep?.Failure) ? rep!.Failure!
                : complete ? Loc.T("Add at least one predictor term. Check for enough complete (non-missing) rows and no perfectly collinear predictors.")
                : Loc.T("Pick a numeric response (Y) and one or more predictors to fit a linear regression."));
            Host.Content = _scroll;
            return;
        }
        _currentReport = rep.Sections[0].Table;
        // The per-observation table is kept out of the exported sections; section 0 still serves
        // as the current report.
        _currentSections = rep.Sections.Where(s => s.Key != "obs").Select(s => (s.Label, s.Table)).ToList();
        _currentBanner = rep.Banner;
        _lastRep = rep;
        RenderReport(rep);
    }

    // Each section's table key: its own key, else one derived from its label; "" for subsets reports.
    private static string SectionKeyFor(RegressionReport rep, int s)
    {
        // Subsets reports carry no per-section keys, so their tables share the empty key.
        if (rep.Mode == 1) return "";
        if (s < 0 || s >= rep.Sections.Count) return "";
        // Sections without a key fall back on known labels; any other label gets "".
        return rep.Sections[s].Key.Length > 0 ? rep.Sections[s].Key : rep.Sections[s].Label switch
        {
            "Coefficients" => "coeff",
            "Effect Tests" => "effects",
            "Analysis of Variance" => "anova",
            "Fit Summary" => "fit",
            _ => "",
        };
    }

    private static UIElement SearchingPlaceholder() => BusyState.Make(Loc.T("Searching subsets…"));

    // The report: banner, note, then one headed view per section with its row menus.
    private void RenderReport(RegressionReport rep)
    {
        var panel = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left };
        if (!string.IsNullOrEmpty(rep.Banner))
            panel.Children.Add(new TextBlock { Text = rep.Banner, FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize), FontWeight = FontWeights.SemiBold, Foreground = Brushes.Black, Margin = new Thickness(0, 0, 0, 12) });
        // The engine's warning note, in orange.
        if (!string.IsNullOrEmpty(rep.Note))
            panel.Children.Add(new TextBlock { Text = rep.Note, FontSize = 11, TextWrapping = TextWrapping.Wrap, Foreground = DataDialogUi.Orange, Margin = new Thickness(0, 0, 0, 10) });
        var isSubsetsMode = rep.Mode == 1;
        _sectionViews.Clear();
        // Keys are computed once per section for the card notes lookup.
        var sectionKeys = rep.Sections.Select((section, s) => (section, key: SectionKeyFor(rep, s)))
            .ToDictionary(x => x.section, x => x.key);
        ApplyCardNotes(rep.Sections, section => sectionKeys[section], section => section.Table);
        for (var s = 0; s < rep.Sections.Count; s++)
        {
            var section = rep.Sections[s];
            if (section.Label.Length > 0)
                panel.Children.Add(new TextBlock { Text = section.Label, FontSize = ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize), FontWeight = FontWeights.SemiBold, Foreground = Brushes.Black, Margin = new Thickness(0, s == 0 ? 0 : 18, 0, 6) });
            var view = new ReportView { Embedded = true, SectionKey = SectionKeyFor(rep, s), SectionLabel = section.Label };
            // Hiding rows re-renders from the last applied report, not a fresh fit.
            SeedReportHidden(view, () => { if (_lastRep != null) RenderReport(_lastRep); });
            _sectionViews.Add(view);
            if (isSubsetsMode)
            {
                // Each subset row offers "Use This Model"; the report's sort opens the table.
                var picks = rep.Picks;
                // The picks list is captured per render so a menu opened later uses the report it
                // was built from.
                view.RowContextMenu = row => BuildUseModelMenu(row, picks);
                if (rep.SortColumnKey.Length > 0)
                    view.SetInitialSort(rep.SortColumnKey, rep.SortAscending);
            }
            else if (rep.CanDrill && section.Key == "coeff")
            {
                view.RowContextMenu = row => BuildDrillMenu(row);
            }
            else if (section.Key == "obs")
            {
                view.RowContextMenu = row => BuildObservationRowMenu(row, section.DatasetRows);
                view.HeaderMenuExtra = BuildDataColumnsMenu;
            }
            view.Load(section.Table);
            panel.Children.Add(view);
        }
        PutReportHeading(panel);
        _scroll.Content = panel;
        Host.Content = _scroll;
    }

    // An observation row's menu: Reveal in Datasheet for its source dataset row.
    private ContextMenu? BuildObservationRowMenu(int row, List<int> datasetRows)
    {
        // Rows without a source dataset row (negative index) get no menu.
        if (datasetRows == null || row < 0 || row >= datasetRows.Count || datasetRows[row] < 0) return null;
        var datasetRow = datasetRows[row];
        var menu = new ContextMenu();
        var reveal = new MenuItem { Header = Loc.T("Reveal in Datasheet") };
        reveal.Click += (_, _) => DisplayListChartView.RevealInDatasheet(this, (datasetRow, null));
        menu.Items.Add(reveal);
        return menu;
    }

    // The observation table's Data Columns checklist.
    private MenuItem? BuildDataColumnsMenu()
    {
        // With no observation columns at all, the header shows no Data Columns entry.
        if (_analysisId.Length == 0 || Ds.RegressionObservationColumns(_analysisId, "").Count == 0) return null;
        return SearchableChecklistMenu.Build(Loc.T("Data Columns"),
            query => Ds.RegressionObservationColumns(_analysisId, query)
                .Select(c => new SearchableChecklist.Row(c.Name, c.Label, c.IsOn)).ToList(),
            (names, on) =>
            {
                // A null result keeps the current display settings.
                _display = Ds.SetRegressionObservationColumns(_analysisId, names, on) ?? _display;
                Rebuild();
            });
    }

    // A subsets row's menu: Use This Model.
    private ContextMenu? BuildUseModelMenu(int row, List<RegressionSubsetPick> picks)
    {
        if (picks == null || row < 0 || row >= picks.Count) return null;
        var menu = new ContextMenu();
        var use = new MenuItem { Header = Loc.T("Use This Model") };
        use.Click += (_, _) => ApplyPick(picks[row]);
        menu.Items.Add(use);
        return menu;
    }

    // Parse a column-index CSV list into an index set.
    private static IEnumerable<int> ParseCsv(string csv) =>
        csv.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(t => int.TryParse(t, out var v) ? v : -1).Where(v => v >= 0);

    public string ExportText(int fmt) => Ds.ExportRegressionText(ResponseIdx, NumericCsv, CategoricalCsv, FormulasJson, _intercept, _operation, _criterion, _subsetCap, _ciAlpha, fmt, ReferencesJson, AnalysisId, HeldOut, _display, ModelJson);

    // The Create Formula sheet: an accepted formula becomes a new special term.
    private void OpenFormulaSheet()
    {
        var sheet = new RegressionFormulaDialog(Ds) { Owner = Window.GetWindow(this) };
        if (sheet.ShowDialog() != true) return;
        _formulas.Add((sheet.Expression, sheet.Label));
        UpdateFormulaCount();
        Rebuild();
    }

    // Columns already expanded into polynomials stay out of the polynomial sheet's choices.
    private HashSet<string> PolynomialColumns =>
        _polynomials.Select(p => p.Column).ToHashSet();

    private List<string> PolynomialChoices() =>
        _numeric.Where(c => PolynomialColumns.Contains(c.Name) == false).Select(c => c.Name).ToList();

    private void OpenPolynomialSheet()
    {
        var choices = PolynomialChoices();
        // With every numeric column already expanded, the sheet does not open.
        if (choices.Count == 0) return;
        var sheet = new RegressionPolynomialDialog(Ds, choices) { Owner = Window.GetWindow(this) };
        if (sheet.ShowDialog() != true) return;
        // The expanded column leaves the plain numeric predictors.
        _numericPreds.Remove(sheet.Column);
        _polynomials.Add((sheet.Column, sheet.Degree, sheet.Basis));
        BuildBar();
        Rebuild();
    }

    // The Predict sheet: the fitted design's input columns, with each factor's fitted levels.
    private void OpenPredictSheet()
    {
        // With no fitted design to predict from, the sheet does not open.
        if (Ds.RegressionPredictColumns(ResponseIdx, NumericCsv, CategoricalCsv, FormulasJson, _intercept,
                ReferencesJson, HeldOut, _operation, ModelJson) is not { } inputs) return;
        var row = inputs.Values;
        var fittedLevels = Ds.RegressionPredictLevels(ResponseIdx, NumericCsv, CategoricalCsv, FormulasJson,
            _intercept, ReferencesJson, HeldOut, _operation, ModelJson);
        // A factor with no fitted levels gets an empty list rather than being dropped.
        var factors = inputs.Factors.Select(name => (name, (IReadOnlyList<string>)(fittedLevels.TryGetValue(name, out var ls) ? ls : new List<string>()))).ToList();
        new RegressionPredictDialog(this, _response, row, factors, inputs.HasFormula) { Owner = Window.GetWindow(this) }.ShowDialog();
    }

    // The Predict dialog's Predict: the engine predicts the response for the entered values.
    internal RegressionPrediction Predict(Dictionary<string, string> values, Dictionary<string, string> levels) =>
        Ds.RegressionPredict(ResponseIdx, NumericCsv, CategoricalCsv, FormulasJson, _intercept,
            System.Text.Json.JsonSerializer.Serialize(values), System.Text.Json.JsonSerializer.Serialize(levels),
            _ciAlpha, ReferencesJson, HeldOut, _operation, ModelJson);

    internal List<string> CiLevelItems(out int selected) => CiPickerItems(out selected);
    internal void PickCiLevel(int i) => OnCiPicked(i);
}
