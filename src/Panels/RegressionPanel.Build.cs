using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The regression panel's restored state, control bar, term list and drill menus.</summary>
public sealed partial class RegressionPanel
{
    static RegressionPanel()
    {
        // 90, 95 and 99 percent.
        CiPresetAlphas = new[] { 0.10, 0.05, 0.01 };
        // A picked predictor enters the model as one of these; the engine's kinds use the same names.
        PredictorKinds = new[] { "Numeric", "Categorical" };
    }

    /// <summary>Add Predicted Values was picked; MainWindow adds the columns.</summary>
    public event Action? AddPredictedColumnRequested;

    // The Validation chip's rows, moved into the chip's popover on each open.
    private readonly StackPanel _heldOutBox = new();

    /// <summary>The special terms as the engine's JSON array: formulas, then polynomials.</summary>
    public string FormulasJson => JsonSerializer.Serialize(
        _formulas.Select(f => new RegressionFormulaTerm { Expression = f.Expression, Label = f.Name }.ToPayload())
            .Concat(_polynomials.Select(p => new RegressionFormulaTerm
            {
                Kind = "poly", Column = p.Column, Degree = p.Degree, Basis = p.Basis,
                Label = "Poly(" + p.Column + ", " + p.Degree + ")",
            }.ToPayload()))
            .ToArray());

    /// <summary>The exported sections: the shown ones, an empty list for a failed fit, null when
    /// nothing was fitted.</summary>
    public List<(string Title, ReportTable Table)>? PrintSections() =>
        _currentSections != null ? new List<(string, ReportTable)>(_currentSections)
        : FitFailure != null ? new List<(string, ReportTable)>() : null;

    /// <summary>Reads the stored design, or the engine's defaults for a new analysis.</summary>
    private void RestoreState()
    {
        var st = _analysisId.Length > 0 ? Ds.GetRegression(_analysisId) : null;
        if (st is { HasModel: true })
        {
            _response = SavedName(st.ResponseIdx);
            foreach (var i in st.Numeric) if (SavedName(i) is { Length: > 0 } n) _numericPreds.Add(n);
            foreach (var i in st.Categorical) if (SavedName(i) is { Length: > 0 } n) _categoricalPreds.Add(n);
            foreach (var f in st.Formulas)
            {
                if (f.IsPolynomial) _polynomials.Add((f.Column ?? "", f.Degree ?? 2, f.Basis ?? "Centered"));
                else _formulas.Add((f.Expression, f.Label));
            }
            _intercept = st.Intercept;
            _operation = st.Operation;
            _criterion = st.Criterion;
            _subsetCap = st.SubsetCap;
            _ciAlpha = st.CiAlpha;
            foreach (var kv in st.References) if (kv.Value.Length > 0) _referenceLevels[kv.Key] = kv.Value;
            HeldOut.Column = st.ValidationColumn;
            HeldOut.Validation = st.ValidationFraction;
            HeldOut.Test = st.TestFraction;
            _validationSummary = st.ValidationSummary;
            _model = st.Model;
            _responseLevel = st.ResponseLevel;
            _offset = st.Offset;
            _cutoff = st.Cutoff;
            _contrasts = st.Contrasts;
            _scaling = st.Scaling;
            _standardErrors = st.StandardErrors;
            _stepCriterion = st.StepCriterion;
            _enterP = st.EnterP;
            _removeP = st.RemoveP;
            _display = st.Display ?? new RegressionDisplay();
        }
        else
        {
            var d = Ds.RegressionDefaultsState();
            _response = d.Response;
            _numericPreds.UnionWith(d.Numeric);
            _categoricalPreds.UnionWith(d.Categorical);
            _intercept = d.Intercept;
            _operation = d.Operation;
            _criterion = d.Criterion;
            _subsetCap = d.SubsetCap;
            _ciAlpha = d.CiAlpha;
        }
        if (_analysisId.Length > 0) _summaries = Ds.GetControlBarSummaries(_analysisId);
    }

    /// <summary>The response and model, the predictors and their reference levels, the special
    /// terms, the operation, and the Options, Validation, Tables and Model chips.</summary>
    private void BuildBar()
    {
        Bar.Clear();
        var numNames = _numeric.ConvertAll(c => c.Name);
        var catNames = _categorical.ConvertAll(c => c.Name);
        // A linear model needs a numeric response; the other families also take a discrete one.
        var responsePool = IsLinear ? numNames : numNames.Concat(catNames).Distinct().ToList();
        var responseSel = new HashSet<string>();
        if (_response.Length > 0) responseSel.Add(_response);
        _responsePicker = Hints.WithHint(Bar.AddColumnPicker("Response", responsePool, responseSel,
            () => SetResponse(responseSel.FirstOrDefault() ?? ""), false, 1).Button, "regression.response");
        var models = EngineConstants.PickerChoices("regressionModel");
        Hints.WithHint(Bar.AddMenuPicker("Model", models.Select(m => m.Label).ToList(),
            Math.Max(0, models.ToList().FindIndex(m => m.Raw == _model)),
            i => { _model = models[i].Raw; BuildBar(); Rebuild(); }), "regression.model");
        AddModelResponseControls(numNames);
        Bar.AddDivider();

        RefreshPredictorOptions();
        Hints.WithHint(Bar.AddColumnPicker("Predictors", _predictorColumns, new HashSet<string>(_numericPreds.Concat(_categoricalPreds)),
            OnPredictorsCommitted, excluded: () => new HashSet<string>(PolynomialColumns.Append(_response)),
            rowChoice: new ColumnPickerRowChoice(PredictorKinds, PredictorKindRow, SetPredictors)).Button, "regression.predictors");
        if (_categoricalPreds.Count > 0)
            Hints.WithHint(Bar.AddOptionsChip("Reference Levels", ReferenceSummary, BuildReferenceRows), "regression.references");
        Hints.WithHint(Bar.AddButton("＋ Formula…", OpenFormulaSheet), "regression.formula");
        Hints.WithHint(Bar.AddButton("＋ Polynomial…", OpenPolynomialSheet), "regression.polynomial");
        // One removable chip per special term.
        foreach (var f in _formulas.ToList())
            Bar.AddContent(MakeTermChip(f.Name, () => _formulas.Remove(f)));
        foreach (var p in _polynomials.ToList())
            Bar.AddContent(MakeTermChip(Loc.T("{0}, degree {1}", p.Column, p.Degree), () => { _polynomials.Remove(p); }));
        Bar.AddDivider();

        if (IsLinear)
        {
            _modePicker = Bar.AddMenuPickerH("Operation", EngineConstants.PickerLabels("regressionOperation"), _operation,
                i => { _operation = i; BuildBar(); Rebuild(); });
            Hints.WithHint(_modePicker.Button, "regression.operation");
            _criterionPicker = Hints.WithHint(Bar.AddMenuPicker("Criterion", EngineConstants.PickerLabels("subsetCriterion"), _criterion,
                i => { _criterion = i; Rebuild(); }), "regression.criterion");
            SetCriterionVisible(RunsSubsets);
            if (RunsSubsets)
                Hints.WithHint(Bar.AddStepper("Max Terms", _subsetCap, 1, 30, v => { _subsetCap = v; Rebuild(); }), "regression.subsetCap");
            if (SelectsTerms)
            {
                var steps = EngineConstants.PickerChoices("stepCriterion");
                Hints.WithHint(Bar.AddMenuPicker("Step Criterion", steps.Select(c => c.Label).ToList(),
                    Math.Max(0, steps.ToList().FindIndex(c => c.Raw == _stepCriterion)),
                    i => { _stepCriterion = steps[i].Raw; Rebuild(); }), "regression.stepCriterion");
                Hints.WithHint(Bar.AddOptionsChip("Thresholds",
                    () => StatsFormat.Number(_enterP) + " · " + StatsFormat.Number(_removeP), BuildThresholdRows), "regression.thresholds");
            }
        }
        else
        {
            _modePicker = null;
            _criterionPicker = null;
        }

        _optionsChip = Bar.AddLiveOptionsChip("Options", () => _summaries.Get("options"), BuildOptionsRows);
        Hints.WithHint(_optionsChip.Button, "regression.options");
        _heldOutBox.Children.Clear();
        _refreshHeldOut = HeldOutRowsControls.Build(_heldOutBox, Ds, _analysisId, HeldOut, () => _model == "Logistic",
            "Hold out this fraction of rows as a validation set: the model is fit on the training rows and scored on the validation rows. 0% = no validation set.",
            Rebuild, RaiseDataColumnsAdded);
        _validationChip = Hints.WithHint(Bar.AddLiveOptionsChip("Validation", () => _validationSummary, list =>
        {
            (_heldOutBox.Parent as Panel)?.Children.Remove(_heldOutBox);
            list.Children.Add(_heldOutBox);
        }).Button, "regression.validation");
        // The Tables chip sits in its own holder, which SetCiVisible shows or hides.
        _tablesChip = StratumControlBar.LiveChip("Tables", () => _summaries.Get("tables"), BuildTablesRows, StratumControlBar.LiveChipFace.TitleOverSummary);
        Hints.WithHint(_tablesChip.Button, "regression.tables");
        Bar.AddContent(new Border { Child = _tablesChip.Button });
        SetCiVisible(!RunsSubsets);
        Bar.AddDivider();

        var actions = Bar.AddActionMenu("Model", new List<StratumControlBar.MenuAction>
        {
            new(Loc.T("Predict…"), () => _predictAvailable, OpenPredictSheet),
            new(Loc.T("Add Predicted Values…"), () => _predictAvailable, () => AddPredictedColumnRequested?.Invoke()),
        });
        Hints.WithHint(actions.Button, "regression.actions");
        _refreshPredictMenu = actions.RefreshSummary;
    }

    /// <summary>A predictor's row in the kind menu: the engine's kind for it, or none when the engine
    /// offers it as one kind only.</summary>
    private int? PredictorKindRow(string name) =>
        _predictorOptions.TryGetValue(name, out var o) && o.Kinds.Count > 1 ? Array.IndexOf(PredictorKinds, o.Kind) : null;

    /// <summary>The picked predictors, each put in the numeric or categorical set by its chosen kind,
    /// else by the engine's kind for it.</summary>
    private void SetPredictors(ISet<string> picked, IReadOnlyDictionary<string, int> chosen)
    {
        _numericPreds.Clear();
        _categoricalPreds.Clear();
        foreach (var name in picked)
        {
            var kind = chosen.TryGetValue(name, out var i) ? PredictorKinds[i]
                : _predictorOptions.TryGetValue(name, out var o) ? o.Kind : PredictorKinds[0];
            (kind == PredictorKinds[1] ? _categoricalPreds : _numericPreds).Add(name);
        }
    }

    /// <summary>The factors whose reference level is set, or Default.</summary>
    private string ReferenceSummary()
    {
        var set = _categoricalPreds.Where(_referenceLevels.ContainsKey).Select(c => c + " = " + _referenceLevels[c]).ToList();
        return set.Count == 0 ? Loc.T("Default") : string.Join(" · ", set);
    }

    /// <summary>One level menu per factor: Default, then the factor's levels.</summary>
    private void BuildReferenceRows(StackPanel list, Action update)
    {
        foreach (var name in _categoricalPreds.OrderBy(PickIndex))
        {
            int col = PickIndex(name);
            if (col < 0) continue;
            var levels = Ds.RegressionFactorLevels(col);
            var items = new List<string> { Loc.T("Default") };
            items.AddRange(levels);
            var column = name;
            list.Children.Add(StratumControlBar.PopoverRowPicker(name, items, ReferenceSelectedIndex(name, levels), i =>
            {
                SetReference(column, i, levels);
                Rebuild();
                update();
            }));
        }
    }

    /// <summary>The report tables the engine offers, each a check that shows or hides it.</summary>
    private void BuildTablesRows(StackPanel list)
    {
        if (_analysisId.Length == 0) return;
        foreach (var row in Ds.RegressionTables(_analysisId))
        {
            var key = row.Key;
            var check = StratumControlBar.ChipCheck(row.Title, row.IsShown, _ =>
            {
                // A null result keeps the current display settings.
                _display = Ds.ToggleRegressionTable(_analysisId, key) ?? _display;
                Rebuild();
                _tablesChip?.Rebuild();
            });
            check.IsEnabled = row.IsEnabled;
            if (!string.IsNullOrEmpty(row.Note)) check.ToolTip = row.Note;
            list.Children.Add(check);
        }
    }

    /// <summary>The term chips are part of the bar, so a changed term list rebuilds it once the
    /// current click has finished.</summary>
    private void UpdateFormulaCount() => Dispatcher.BeginInvoke((Action)BuildBar);

    /// <summary>Asks for a custom confidence level in percent; null when cancelled or not a number.</summary>
    private double? PromptCustomLevel(double current)
    {
        var box = new TextBox { Text = StatsFormat.FieldText(current, 3), Width = 120, HorizontalAlignment = HorizontalAlignment.Left };
        var dlg = DataDialogUi.Shell(Loc.T("Confidence Level"), 320);
        dlg.Owner = Window.GetWindow(this);
        double? result = null;
        var body = DataDialogUi.Body();
        body.Children.Add(DataDialogUi.Header("Confidence Level"));
        body.Children.Add(DataDialogUi.Caption(Loc.T("Confidence level, in percent:")));
        body.Children.Add(box);
        body.Children.Add(DataDialogUi.Buttons(dlg, "OK", () =>
        {
            if (!StatsFormat.FieldIsValid(box.Text)) return;
            result = StatsFormat.FieldValue(box.Text, current);
            dlg.DialogResult = true;
        }, out _));
        dlg.Content = body;
        dlg.Loaded += (_, _) => { box.Focus(); box.SelectAll(); };
        return dlg.ShowDialog() == true ? result : null;
    }

    /// <summary>A coefficient row's menu: one drill per regression plot kind; the predictor plot
    /// needs the row's own column.</summary>
    private ContextMenu? BuildDrillMenu(int row)
    {
        var coeff = _lastRep?.Sections.FirstOrDefault(s => s.Key == "coeff")?.Table;
        int predictor = -1;
        if (coeff != null && row >= 0 && row < coeff.RowLabels.Count)
            predictor = PickIndex(coeff.RowLabels[row].FirstOrDefault(l => l.Length > 0) ?? "");
        var menu = new ContextMenu();
        foreach (var kind in EngineConstants.PickerChoices("regressionPlotKind"))
        {
            bool needsPredictor = kind.Raw == "Residuals vs Predictor";
            if (needsPredictor && predictor < 0) continue;
            var raw = kind.Raw;
            var item = new MenuItem { Header = Loc.T("Drill Down to {0}", kind.Label) };
            item.Click += (_, _) => PlotDrillRequested?.Invoke(raw, needsPredictor ? predictor : -1);
            menu.Items.Add(item);
        }
        return menu.Items.Count > 0 ? menu : null;
    }

    /// <summary>Use This Model: the subset's terms become the design, fitted as one model.</summary>
    private void ApplyPick(RegressionSubsetPick pick)
    {
        _numericPreds.Clear();
        _numericPreds.UnionWith(ParseCsv(pick.NumericCsv).Select(SavedName).Where(n => n.Length > 0));
        _categoricalPreds.Clear();
        _categoricalPreds.UnionWith(ParseCsv(pick.CategoricalCsv).Select(SavedName).Where(n => n.Length > 0));
        _formulas.Clear();
        _polynomials.Clear();
        var terms = string.IsNullOrEmpty(pick.FormulasJson) ? null
            : JsonSerializer.Deserialize<List<RegressionFormulaTerm>>(pick.FormulasJson, Dataset.JsonOpts);
        foreach (var f in terms ?? new List<RegressionFormulaTerm>())
        {
            if (f.IsPolynomial) _polynomials.Add((f.Column ?? "", f.Degree ?? 2, f.Basis ?? "Centered"));
            else _formulas.Add((f.Expression, f.Label));
        }
        _operation = 0;
        BuildBar();
        Rebuild();
    }
}
