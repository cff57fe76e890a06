/*
 * Holds the decision-tree settings in fields and pushes them to the engine. Each control callback
 * updates its field and calls Rebuild. Rebuild sends the whole configuration through
 * Ds.SetDecisionTree, then reads back summaries and metadata, updates the controls and renders the
 * current view. The options popover is built from the metadata of the last Rebuild, so which
 * sections it shows depends on the engine's latest fit. Pruning rules and display toggles are
 * packed as bits in _flags, and predictions can be written to the data sheet through a modal
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

public sealed partial class DecisionTreePanel : AnalysisPanel
{
    /// <summary>
    /// Bit masks for _flags. The pruning section appears only while Flag_PruneTree is set.
    /// Flag_MinError and Flag_ManualSize pick the tree-size rule, and with neither set the rule is
    /// "oneSE".
    /// </summary>
    private const int Flag_PruneTree = 1;
    private const int Flag_MinError = 128;
    /// <summary>
    /// This bit is never toggled from a control. Rebuild derives it from _heldOut.Stratify,
    /// clearing it when stratifying and setting it otherwise.
    /// </summary>
    private const int Flag_LimitValidationSources = 256;
    private const int Flag_ManualSize = 512;

    private readonly string _analysisId;
    /// <summary>
    /// Response and predictors reach the engine as indices into this list, not as names.
    /// </summary>
    private readonly List<string> _allColumns;

    private bool _built;
    /// <summary>
    /// A value of -1, or any out-of-range value, means no response is chosen, and ResponseName then
    /// yields "".
    /// </summary>
    private int _responseIdx;
    private readonly HashSet<string> _predictors;
    private int _responseKind;
    private int _criterion;
    /// <summary>
    /// View 0 renders the tree, and only view 2 shows the diagnostic picker.
    /// </summary>
    private int _view;
    private int _diagnostic;
    private int _minNodeSize;
    private int _maxDepth;
    private int _maxBranches;
    private double _preferSimple;
    private double _minPurity;
    private readonly HeldOutRowsControls.State _heldOut;
    private ControlBarSummaries _summaries;
    private System.Action? _refreshOptionsCaption, _repopulateOptions;
    private StratumControlBar.LiveChipHandle? _validationChip;
    private int _flags;
    private double _cp, _cpMin, _cpMax;
    private int _cpDigits;
    /// <summary>
    /// An empty string means no focus class; the picker shows this as "None".
    /// </summary>
    private string _focusClass;
    private int _selectedNodeId;  // the tree-diagram display's selected node
    /// <summary>
    /// Replaced on every Rebuild and never left null, because a missing result falls back to a
    /// default instance.
    /// </summary>
    private DecisionTreeMeta _meta;
    private DecisionTreePageSource? _treePageSource;

    private ColumnPickerHandle? _predictorsHandle;
    private readonly HashSet<string> _responseSel;
    private MenuPickerHandle? _diagPicker;
    /// <summary>
    /// Picker positions map to diagnostic entries here; the engine's own id is each entry's Index,
    /// which can differ from its position.
    /// </summary>
    private List<DecisionTreeDiagOpt> _diagOptions;
    private Button? _addButton;

    public override bool UsesReportFont => true;

    public override string AnalysisId => _analysisId;

    /// <summary>
    /// For the tree view, a page source is created on first use and then reused; every other view
    /// returns _chart.
    /// </summary>
    public override StratumWin.Charts.IChartImageSource Chart =>
        _view == 0
            ? (_treePageSource ??= new DecisionTreePageSource(Ds, _analysisId))
            : _chart;

    private string ResponseName =>
        _responseIdx >= 0 && _responseIdx < _allColumns.Count
            ? _allColumns[_responseIdx]
            : "";

    private bool IsClassification =>
        _meta.Kind == 0;

    private ContextMenu BuildChartContextMenu()
    {
        var menu = new ContextMenu();
        CardMenu.AddCardActions(menu, this);
        return menu;
    }

    private UIElement BuildTreeOptions()
    {
        var panel = new StackPanel { Margin = new Thickness(14), MinWidth = 260 };

        // Growth settings.
        panel.Children.Add(SectionHeader(Loc.T("Growth")));
        // The tree-type picker is offered only when the response column is numeric.
        if (_meta.ResponseIsNumeric)
        {
            var kinds = EngineConstants.PickerLabels("cartResponseKind");
            panel.Children.Add(RowPicker("Tree Type", kinds, _responseKind, i =>
            {
                _responseKind = i;
                Rebuild();
            }));
        }
        // Stepper ranges, all with step 1: node size 1–500, depth 1–12, branches 2–8.
        panel.Children.Add(StratumControlBar.ChipStepper("Min Node Size", _minNodeSize, 1, 500, 1, v =>
        {
            _minNodeSize = v;
            Rebuild();
        }));
        panel.Children.Add(StratumControlBar.ChipStepper("Max Depth", _maxDepth, 1, 12, 1, v =>
        {
            _maxDepth = v;
            Rebuild();
        }));
        panel.Children.Add(StratumControlBar.ChipStepper("Max Branches", _maxBranches, 2, 8, 1, v =>
        {
            _maxBranches = v;
            Rebuild();
        }));
        panel.Children.Add(RowSlider("Prefer Simple", _preferSimple, 0, 1, v =>
        {
            _preferSimple = v;
            Rebuild();
        }));

        // Classification-only: splitting and prior options.
        if (IsClassification)
        {
            panel.Children.Add(new Separator { Margin = new Thickness(0, 8, 0, 8) });
            panel.Children.Add(SectionHeader(Loc.T("Splitting")));

            var criteria = EngineConstants.PickerLabels("classificationCriterion");
            panel.Children.Add(RowPicker(Loc.T("Criterion"), criteria, _criterion, i =>
            {
                _criterion = i;
                Rebuild();
            }));

            var choices = _meta.FocusClassChoices;
            var focusOpts = new List<string> { Loc.T("None") };
            focusOpts.AddRange(choices.Select(c => c.Label));
            // "None" sits at position 0, so each engine choice is shifted by one. If _focusClass
            // matches choices[2], the choice is 3. If it no longer matches any choice, FindIndex
            // gives -1 and +1 lands on 0, which is "None".
            int focusChoice = _focusClass.Length == 0 ? 0 : choices.FindIndex(c => c.Value == _focusClass) + 1;
            panel.Children.Add(RowPicker("Focus Class", focusOpts.ToArray(), focusChoice, i =>
            {
                // This is the inverse of the shift above: position 0 clears the focus class, and
                // position i selects choices[i - 1].
                _focusClass = i <= 0 ? "" : choices[i - 1].Value;
                Rebuild();
            }));

            panel.Children.Add(RowSlider("Min Purity", _minPurity, 0, 1, v =>
            {
                _minPurity = v;
                Rebuild();
            }));

            panel.Children.Add(new Separator { Margin = new Thickness(0, 8, 0, 8) });
            ClassWeightsControls.Build(panel, Ds, _analysisId, Rebuild);
        }

        // Pruning settings.
        panel.Children.Add(new Separator { Margin = new Thickness(0, 8, 0, 8) });
        panel.Children.Add(SectionHeader(Loc.T("Pruning")));
        // The popover's content is fixed when it is built, so _repopulateOptions is called to make
        // the rule picker appear or disappear with this toggle.
        panel.Children.Add(RowToggle(Loc.T("Prune"), (_flags & Flag_PruneTree) != 0, on =>
        {
            SetFlag(Flag_PruneTree, on);
            Rebuild();
            _repopulateOptions?.Invoke();
        }));
        if ((_flags & Flag_PruneTree) != 0)
        {
            var rules = EngineConstants.PickerChoices("treeComplexityRule");
            // If both bits are set, Flag_ManualSize wins over Flag_MinError.
            string current = (_flags & Flag_ManualSize) != 0 ? "manual" : (_flags & Flag_MinError) != 0 ? "minError" : "oneSE";
            // An unknown raw value gives -1 from FindIndex, which is clamped to the first entry.
            int ruleChoice = Math.Max(0, rules.ToList().FindIndex(c => c.Raw == current));
            panel.Children.Add(RowPicker(Loc.T("Tree Size"), rules.Select(c => c.Label).ToList(), ruleChoice, i =>
            {
                // Both bits are rewritten together, so at most one of them stays set. An
                // out-of-range index clears both, which means "oneSE".
                string rule = i >= 0 && i < rules.Count ? rules[i].Raw : "oneSE";
                SetFlag(Flag_MinError, rule == "minError");
                SetFlag(Flag_ManualSize, rule == "manual");
                Rebuild();
                _repopulateOptions?.Invoke();
            }));
            // The cp field is shown only under the manual rule, and its range and digits come from
            // _cp, _cpMin, _cpMax and _cpDigits.
            if (current == "manual")
            {
                panel.Children.Add(StratumControlBar.ChipDoubleField("cp", _cp, _cpMin, _cpMax, v =>
                {
                    _cp = v;
                    // SetDecisionTree takes no cp argument, so cp is stored through its own call
                    // before the Rebuild.
                    Ds.SetDecisionTreeCp(_analysisId, v);
                    Rebuild();
                }, null, _cpDigits));
            }
        }

        return panel;
    }

    private void SetFlag(int bit, bool on)
    {
        if (on) _flags |= bit; else _flags &= ~bit;
    }

    // Cosmetic toggles reuse Rebuild.
    private void RerenderCosmetic() => Rebuild();

    private string DecisionTreeZoomGeometry(double w, double h)
        => Ds.DecisionTreeZoomGeometry(_analysisId, w, h);

    private void OnResponseChanged()
    {
        // Only the first selected name counts. An empty selection, or a name missing from
        // _allColumns, gives -1.
        _responseIdx = _responseSel.Count > 0 ? _allColumns.IndexOf(_responseSel.First()) : -1;
        // Removing the new response from the predictors stops one column from being both response
        // and predictor.
        _predictors.Remove(ResponseName);
        _predictorsHandle?.Refresh();
        // Focus classes depend on the response, so any earlier choice is cleared.
        _focusClass = "";
        Rebuild();
    }

    private ISet<string> ExcludedPredictors() => new HashSet<string> { ResponseName };

    private string OptionsSummary() => _summaries.Get("options");

    private FrameworkElement BuildOptionsPopover() => (FrameworkElement)BuildTreeOptions();

    private string ValidationSummary() => _summaries.Get("validation");

    private void BuildValidationSection(StackPanel list)
    {
        HeldOutRowsControls.Build(list, Ds, _analysisId, _heldOut, () => IsClassification,
            "Hold out this fraction of rows as a validation set: the tree is grown on the training rows and pruned to the size that scores best on the validation rows, in place of cross-validation. Because it chose the tree, its error is optimistic. 0% = no validation set.",
            Rebuild, RaiseDataColumnsAdded);
    }

    private void OnViewChanged(int idx)
    {
        _view = idx;
        // Node ids belong to a drawn tree, so a view switch drops the selection.
        _selectedNodeId = -1;
        UpdateControlVisibility();
        Rebuild();
    }

    private void OnDiagnosticChanged(int i)
    {
        // Positions outside the current option list are ignored and trigger no rebuild.
        if (i >= 0 && i < _diagOptions.Count)
        {
            _diagnostic = _diagOptions[i].Index;
            Rebuild();
        }
    }

    private List<DrawOp> TreeDisplayListNoSelection(double w, double h)
        => Ds.DecisionTreeDisplayList(w, h, _analysisId, 0, -1);

    private List<TooltipRow> TreeHitTest(double px, double py, double w, double h)
        => Ds.DecisionTreeHitTest(w, h, px, py, _analysisId, 0);

    private UIElement BuildDisplayTab() =>
        TreeDisplayTab.Build(_flags, IsClassification, (bit, on) =>
        {
            SetFlag(bit, on);
            RerenderCosmetic();
        });

    protected override void ReloadContent()
    {
        // Held-out settings are reloaded first so the Rebuild below sends the reloaded values.
        HeldOutRowsControls.Reload(_heldOut, Ds, _analysisId);
        Rebuild();
    }

    private void Rebuild()
    {
        // Names become sorted indices, and names missing from _allColumns are dropped. With
        // columns [A, B, C] and predictors {B, A, X}, the indices 1, 0 and -1 become "0,1".
        string predStr = string.Join(",", _predictors
            .Select(n => _allColumns.IndexOf(n))
            .Where(i => i >= 0).OrderBy(i => i));

        Ds.SetDecisionTree(_analysisId,
            _responseIdx, predStr, _responseKind,
            _criterion, _view, _diagnostic,
            _minNodeSize, _maxDepth, _maxBranches,
            _preferSimple, _minPurity,
            _heldOut.Validation, _heldOut.Test,
            _heldOut.Stratify ? _flags & ~Flag_LimitValidationSources : _flags | Flag_LimitValidationSources,
            _focusClass,
            _heldOut.Column);
        // Summaries are read after SetDecisionTree so the captions and validation chip show the
        // new settings.
        _summaries = Ds.GetControlBarSummaries(_analysisId);
        _refreshOptionsCaption?.Invoke();
        _validationChip?.RefreshSummary();

        _meta = Ds.GetDecisionTreeMeta(_analysisId) ?? new DecisionTreeMeta();
        UpdateControlVisibility();
        // _built keeps RaiseChanged from firing for rebuilds made before the panel is built.
        if (_built) RaiseChanged();

        RenderView();
        if (InspectorVisible) ConfigureInspector();
    }

    /// <summary>Shows the controls that apply to the current view and mode
    /// and sets their contents from the engine's metadata.</summary>
    private void UpdateControlVisibility()
    {
        if (_diagPicker != null)
        {
            // The picker's visibility follows the view, but its items are reset on every call from
            // the latest metadata.
            _diagPicker.Button.Visibility = _view == 2
                ? Visibility.Visible
                : Visibility.Collapsed;
            _diagOptions = _meta.Diagnostics;
            var captions = _diagOptions.Select(d => d.Label).ToList();
            int sel = _diagOptions.FindIndex(d => d.Index == _diagnostic);
            // If the current diagnostic is no longer listed, the picker falls back to the first
            // item.
            _diagPicker.SetItems(captions, sel >= 0 ? sel : 0);
        }

        if (_addButton != null)
        {
            // The Add button's state is decided by PredictionColumnRules from the response, the
            // predictor count and the fitted node count.
            _addButton.IsEnabled = PredictionColumnRules.DecisionTreeAddPredictionsEnabled(
                ResponseName.Length > 0,
                _predictors.Count,
                _meta.NodeCount);
        }
    }

    private void RenderView()
    {
        // Checks run in order, so the first missing input or a fit failure replaces the chart with
        // a message.
        if (ResponseName.Length == 0)
        {
            _contentHost.Content = Placeholder(Loc.T("Choose a Response column to grow a tree."));
            return;
        }
        if (_predictors.Count == 0)
        {
            _contentHost.Content = Placeholder(Loc.T("Choose one or more Predictor columns."));
            return;
        }
        if (_meta.FitFailure.Length > 0)
        {
            _contentHost.Content = Placeholder(_meta.FitFailure);
            return;
        }
        if (_view == 0)
            RenderTree();
        else
            RenderFitChart();
    }

    protected override void OnInMontagePaneChanged()
    {
        // Only the tree view rerenders when montage membership changes.
        if (_view == 0) RenderTree();
    }

    private UIElement WithFitWarnings(UIElement diagram)
    {
        // Without warnings, the diagram is returned as is. Otherwise a banner is docked on top and
        // the diagram fills the rest.
        if (_meta.Warnings.Count == 0) return diagram;
        var dock = new DockPanel { LastChildFill = true };
        var banner = new StackPanel { Margin = new Thickness(8, 6, 8, 0) };
        foreach (string w in _meta.Warnings)
            banner.Children.Add(new TextBlock
            {
                Text = "⚠ " + w,
                TextWrapping = TextWrapping.Wrap,
                Foreground = Brushes.Gray,
                FontSize = StratumTheme.CaptionSize,
                Margin = new Thickness(0, 0, 0, 4)
            });
        DockPanel.SetDock(banner, Dock.Top);
        dock.Children.Add(banner);
        dock.Children.Add(diagram);
        return dock;
    }

    public override bool InspectorVisible => _inspectorVisible;

    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    private void ToggleInspector(bool on)
    {
        // Repeated calls with the same state do nothing, so no visibility event is raised twice.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // The inspector is created once and later only shown or hidden. Because it is inserted
            // first, DockPanel gives it the right edge before the other children are laid out.
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId) { DisplayOptions = InspectorDisplayOptions };
                _inspector.CloseRequested += () => SetInspectorVisible(false);
                _inspector.Changed += OnInspectorChanged;
                DockPanel.SetDock(_inspector, Dock.Right);
                _chartArea.Children.Insert(0, _inspector);
            }
            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            _inspector.Visibility = Visibility.Collapsed;
        }
        RaiseInspectorVisibility(on);
    }

    private void OnInspectorChanged()
    {
        // The chart view is looked up either directly or one level inside a ScrollViewer; other
        // content is not redrawn.
        FindChartView(_contentHost.Content)?.InvalidateVisual();
        if (_built) RaiseChanged();
    }

    private static DisplayListChartView? FindChartView(object? content) => content switch
    {
        DisplayListChartView c => c,
        System.Windows.Controls.ScrollViewer sv => sv.Content as DisplayListChartView,
        _ => null
    };

    private void ShowAddPredictions()
    {
        // This applies the same preconditions as RenderView, so the dialog never opens without a
        // response and predictors.
        if (ResponseName.Length == 0 || _predictors.Count == 0) return;
        var dlg = new Window
        {
            Title = Loc.T("Add Predictions Column"),
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ResizeMode = ResizeMode.NoResize,
            Owner = Window.GetWindow(this)
        };
        // The suggested name comes from Ds.UniqueColumnName, seeded with "Tree Prediction".
        var name = new TextBox { Text = Ds.UniqueColumnName("Tree Prediction"), MinWidth = 260 };
        var asFormula = new CheckBox
        {
            Content = Loc.T("Live formula column (recomputes with the data)"),
            IsChecked = true,
            Margin = new Thickness(0, 8, 0, 0)
        };
        var error = new TextBlock
        {
            Foreground = Brushes.OrangeRed,
            Margin = new Thickness(0, 6, 0, 0),
            FontSize = StratumTheme.CaptionSize,
            Visibility = Visibility.Collapsed
        };
        var body = new StackPanel { Margin = new Thickness(16), MinWidth = 300 };
        body.Children.Add(new TextBlock
        {
            Text = Loc.T("Add Predictions Column to Data Sheet"),
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 10)
        });
        body.Children.Add(new TextBlock
        {
            Text = Loc.T("Column name"),
            FontSize = StratumTheme.CaptionSize,
            Foreground = Brushes.Gray
        });
        body.Children.Add(name);
        body.Children.Add(asFormula);
        body.Children.Add(error);

        var cancel = new Button { Content = Loc.T("Cancel"), IsCancel = true, Padding = new Thickness(14, 4, 14, 4) };
        var ok = new Button
        {
            Content = Loc.T("Add"),
            IsDefault = true,
            Padding = new Thickness(14, 4, 14, 4),
            Margin = new Thickness(8, 0, 0, 0)
        };
        cancel.Click += (_, _) => dlg.Close();
        ok.Click += (_, _) =>
        {
            // The name is trimmed before it is sent. On failure the dialog stays open and shows
            // the error, so the user can try another name.
            bool added = Ds.DecisionTreeAddPredictionColumn(_analysisId, name.Text.Trim(), asFormula.IsChecked == true);
            if (added)
            {
                dlg.Close();
                RaiseDataColumnsAdded();
            }
            else
            {
                error.Text = Loc.T("Couldn’t add the column — choose a name that isn’t already used.");
                error.Visibility = Visibility.Visible;
            }
        };
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(16, 0, 16, 16)
        };
        buttons.Children.Add(cancel);
        buttons.Children.Add(ok);
        var root = new StackPanel();
        root.Children.Add(body);
        root.Children.Add(buttons);
        dlg.Content = root;
        // ShowDialog blocks until Cancel, the close box or a successful Add closes the window.
        dlg.ShowDialog();
    }

    private static UIElement SectionHeader(string text) => StratumControlBar.SectionHeader(text);

    private static UIElement LabeledRow(string label, UIElement control) => StratumControlBar.PopoverRow(label, control);

    private static UIElement RowPicker(string label, IList<string> items, int selected, System.Action<int> onChange) =>
        StratumControlBar.PopoverRowPicker(label, items, selected, onChange);

    private static UIElement RowSlider(string label, double value, double min, double max, System.Action<double> onChange) =>
        StratumControlBar.ChipSlider(label, value, min, max, onChange);

    private static UIElement RowToggle(string label, bool isChecked, System.Action<bool> onChange)
    {
        // IsChecked is set in the initializer, before the handlers are attached, so building the
        // box fires no callback.
        var cb = new CheckBox { Content = label, IsChecked = isChecked, Margin = new Thickness(0, 3, 0, 3), FontSize = StratumTheme.BodySize };
        cb.Checked += (_, _) => onChange(true);
        cb.Unchecked += (_, _) => onChange(false);
        return cb;
    }
}
