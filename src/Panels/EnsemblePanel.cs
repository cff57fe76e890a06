/*
 * Drives one ensemble analysis card, either a random forest or boosted trees depending on _isRF.
 * It loads the stored configuration into fields, and the control bar, steppers and dialogs edit
 * those fields. Most edits go through Rebuild, which writes the configuration back to the data
 * store, refetches the model metadata into _meta, syncs the controls and redraws. RenderView shows
 * a placeholder, the tree drawing or the fit chart, depending on the response, the predictors, the
 * fit status and _view. The inspector is created the first time it is shown, and a modal dialog
 * adds a column of predictions to the data sheet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using StratumWin.Controls;
using StratumWin.Charts;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;
using static StratumWin.Loc;

namespace StratumWin.Panels;

/// <summary>
/// <para>Panel shared by random forests and boosted trees.</para>
/// </summary>
public sealed partial class EnsemblePanel : AnalysisPanel
{
	/// <summary>
	/// The report font is used for this panel.
	/// </summary>
	public override bool UsesReportFont => true;

	/// <summary>
	/// Declared non-null with null!, so it must be assigned before BuildChartContextMenu
	/// dereferences it.
	/// </summary>
	SingleChartNotes _notes = null!;

	public override string AnalysisId => _analysisId;

	readonly string _analysisId;

	/// <summary>
	/// Chooses which stored config family LoadConfig and PersistConfig read and write, and which
	/// stepper label and fit-failure text are used.
	/// </summary>
	readonly bool _isRF;

	/// <summary>
	/// Response and predictors are stored as indices into this list, so its order must match the
	/// column indices the data store uses.
	/// </summary>
	readonly List<string> _allColumns;

	/// <summary>
	/// Values of _view: ViewTree goes to RenderTree and every other value goes to RenderFitChart.
	/// </summary>
	const int ViewImportance = 0;
	const int ViewConvergence = 1;
	const int ViewPdp = 2;
	const int ViewDiagnostics = 3;
	const int ViewTree = 4;

	// ------------------------------------------------------------- configuration

	string ResponseName => _responseIdx >= 0 && _responseIdx < _allColumns.Count
		? _allColumns[_responseIdx] : "";
	bool IsClassification => _meta.Kind == 0;

	string AutoTitle() => Ds.AnalysisAutoTitle(_analysisId);

	/// <summary>
	/// Export follows the visible view, so the Tree view exports _treeExport instead of the fit
	/// chart.
	/// </summary>
	public override IChartImageSource Chart => _view == ViewTree ? _treeExport : _chart;

	/// <summary>
	/// Any index outside _allColumns, such as -1, makes ResponseName empty, and RenderView then
	/// shows the pick-a-response placeholder.
	/// </summary>
	int _responseIdx;
	readonly HashSet<string> _responseSel;
	/// <summary>
	/// Held as column names; PersistConfig turns them back into a sorted index list.
	/// </summary>
	readonly HashSet<string> _predictors;
	int _responseKind;  // picker entries: cartResponseKind
	int _view;
	int _diagnostic;
	int _importanceMode;
	int _numTrees;
	int _mtry;
	int _maxDepth;
	int _minNodeSize;
	int _treeIndex;

	// Bootstrap sample fraction — random forest only.
	double _sampleFraction;

	double _learningRate;
	double _subsample;  // boosted only

	int _pdpPredictorIdx;
	readonly HeldOutRowsControls.State _heldOut;
	List<DecisionTreeDiagOpt>? _diagOptions;

	System.Action? _refreshHeldOut;
	ControlBarSummaries? _summaries;
	System.Action? _refreshOptionsCaption;
	ColumnPickerHandle? _predictorsHandle;
	FrameworkElement? _importanceChip;
	StratumControlBar.LiveChipHandle? _validationChip;
	ColumnPickerHandle? _pdpPicker;
	readonly List<string> _pdpOptions;
	readonly HashSet<string> _pdpSel;
	/// <summary>
	/// Set only while UpdateControlVisibility rewrites the PDP picker's options and selection.
	/// </summary>
	bool _syncingControls;  // guards picker callbacks against programmatic sets

	MenuPickerHandle? _diagPicker;
	FrameworkElement? _treeIndexPanel;
	Button? _addButton;

	// ------------------------------------------------------------- state

	int _loss;  // boostedLoss picker — boosted only

	/// <summary>
	/// Refetched on every Rebuild; a default EnsembleMeta stands in when the store returns nothing,
	/// so it is never null.
	/// </summary>
	EnsembleMeta _meta;

	int _selectedNodeId;
	int _displayFlags;
	bool _built;
	readonly DisplayListChartView _treeExport;  // the Tree view's chart/export source

	/// <summary>
	/// Copies the stored config into fields, using a default config object when none is stored.
	/// Only the forest reads importance mode, mtry and sample fraction, and only boosted trees read
	/// learning rate, subsample and loss.
	/// </summary>
	void LoadConfig()
	{
		string predictorsCsv;
		if (_isRF)
		{
			var c = Ds.GetRandomForest(_analysisId) ?? new RandomForestConfig();
			_responseIdx = c.ResponseIdx;
			_responseKind = c.ResponseKind;
			_view = c.View;
			_diagnostic = c.Diagnostic;
			_importanceMode = c.ImportanceMode;
			_numTrees = c.NumTrees;
			_mtry = c.Mtry;
			_maxDepth = c.MaxDepth;
			_minNodeSize = c.MinNodeSize;
			_sampleFraction = c.SampleFraction;
			_pdpPredictorIdx = c.PdpPredictorIdx;
			_treeIndex = c.TreeIndex;
			predictorsCsv = c.PredictorsCsv;
			LoadHeldOut(c.ValidationFraction, c.TestFraction, c.HeldOutFlags, c.ValidationColumn, false);
		}
		else
		{
			var c = Ds.GetBoostedTrees(_analysisId) ?? new BoostedTreesConfig();
			_responseIdx = c.ResponseIdx;
			_responseKind = c.ResponseKind;
			_view = c.View;
			_diagnostic = c.Diagnostic;
			_numTrees = c.NumTrees;
			_learningRate = c.LearningRate;
			_maxDepth = c.MaxDepth;
			_minNodeSize = c.MinNodeSize;
			_subsample = c.Subsample;
			_pdpPredictorIdx = c.PdpPredictorIdx;
			_treeIndex = c.TreeIndex;
			_loss = c.Loss;
			LoadHeldOut(c.ValidationFraction, c.TestFraction, c.HeldOutFlags, c.ValidationColumn, true);
			predictorsCsv = c.PredictorsCsv;
		}
		// Indices that don't parse or fall outside the column list are skipped: with 10 columns,
		// "3,x,12,7" adds only columns 3 and 7.
		foreach (var s in predictorsCsv.Split(',', System.StringSplitOptions.RemoveEmptyEntries))
			if (int.TryParse(s, out var i) && i >= 0 && i < _allColumns.Count)
				_predictors.Add(_allColumns[i]);
		// _responseSel mirrors ResponseName and stays empty when the index is out of range.
		_responseSel.Clear();
		if (ResponseName.Length > 0) _responseSel.Add(ResponseName);
	}

	// ------------------------------------------------------------- persistence + rebuild

	void PersistConfig()
	{
		// Names no longer in the column list map to -1 and are dropped. The rest are written as
		// ascending indices: with columns [a, b, c], predictors {c, a} become "0,2".
		var predictorsCsv = string.Join(",", _predictors
			.Select(n => _allColumns.IndexOf(n))
			.Where(i => i >= 0).OrderBy(i => i));
		if (_isRF)
			Ds.SetRandomForest(_analysisId, _responseIdx, predictorsCsv, _responseKind, _view,
				_diagnostic, _importanceMode, _numTrees, _mtry, _maxDepth, _minNodeSize,
				_sampleFraction, _pdpPredictorIdx, _treeIndex,
				_heldOut.Validation, _heldOut.Test, HeldOutFlags(), _heldOut.Column);
		else
			Ds.SetBoostedTrees(_analysisId, _responseIdx, predictorsCsv, _responseKind,
				_view, _diagnostic, _numTrees, _learningRate, _maxDepth, _minNodeSize,
				_subsample, _pdpPredictorIdx, _treeIndex,
				_heldOut.Validation, _heldOut.Test, HeldOutFlags(), _heldOut.Column);
		// Summaries are refetched after the write so the options caption and validation chip show
		// the new values.
		_summaries = Ds.GetControlBarSummaries(_analysisId);
		// Rebuild persists before every refetch, so one refresh here covers
		// every change path.
		_refreshOptionsCaption?.Invoke();
		_validationChip?.RefreshSummary();
	}

	/// <summary>
	/// Starts at 1 or more. The maximum is read from _meta.TreeCount each time it is needed, so it
	/// follows refits; a TreeCount of 0 still allows 1.
	/// </summary>
	FrameworkElement BuildTreeIndexStepper() => BuildStepperCore(
		_isRF ? "Tree #" : "Stage #",
		System.Math.Max(1, _treeIndex),
		1, () => System.Math.Max(1, _meta.TreeCount),
		1, v => { _treeIndex = v; Rebuild(); });

	/// <summary>
	/// Sets or clears one bit: flags 5 with bit 4 turned off give 1. It persists the mask and
	/// redraws only when the Tree view is showing; it skips Rebuild, so the model metadata isn't
	/// refetched.
	/// </summary>
	void SetDisplayFlag(int bit, bool on)
	{
		if (on) _displayFlags |= bit; else _displayFlags &= ~bit;
		Ds.SetEnsembleDisplay(_analysisId, _displayFlags);
		if (_view == ViewTree) RenderView();
	}

	FrameworkElement BuildStepperCore(
		string label, int value, int min, System.Func<int> maxProvider, int step,
		System.Action<int> onChange)
	{
		// Stepping and submitting share one rule: the value from Take() is compared with the last
		// value passed on, captured in the closure, and onChange runs only when it differs.
		var count = new CountStepper(value, min, maxProvider, step, null, null, null);
		count.Stepped += () =>
		{
			var v = count.Take();
			if (v == value) return;
			value = v;
			onChange(v);
		};
		count.Submitted += () =>
		{
			var v = count.Take();
			if (v == value) return;
			value = v;
			onChange(v);
		};
		var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
		row.Children.Add(new TextBlock
		{
			Text = label, VerticalAlignment = System.Windows.VerticalAlignment.Center,
			Margin = new Thickness(0, 0, 4, 0), FontSize = StratumTheme.BodySize,
		});
		count.AddTo(row);
		return row;
	}

	// ------------------------------------------------------------- control bar

	// Random forest options.
	FrameworkElement BuildForestOptions()
	{
		// Ranges: trees 10–1000 in steps of 10, features 0–64, sample fraction 0.5–1.0, max depth
		// 0–30, min node 1–200.
		var box = new StackPanel { Margin = new Thickness(14), MinWidth = 240 };
		box.Children.Add(StratumControlBar.ChipCaption("Ensemble"));
		box.Children.Add(StratumControlBar.ChipStepper("Trees", _numTrees, 10, 1000, 10,
			v => { _numTrees = v; Rebuild(); }));
		box.Children.Add(StratumControlBar.ChipStepper("Features", _mtry, 0, 64, 1,
			v => { _mtry = v; Rebuild(); }));
		box.Children.Add(StratumControlBar.ChipSlider("Sample", _sampleFraction, 0.5, 1.0,
			v => { _sampleFraction = v; Rebuild(); }));
		box.Children.Add(new Separator { Margin = new Thickness(0, 8, 0, 8) });
		box.Children.Add(StratumControlBar.ChipCaption("Tree Growth"));
		// The tree type picker appears only when the metadata reports a numeric response.
		if (_meta.ResponseIsNumeric)
			box.Children.Add(StratumControlBar.ChipPicker("Tree Type",
				EngineConstants.PickerLabels("cartResponseKind"), _responseKind,
				i => { _responseKind = i; Rebuild(); }));
		box.Children.Add(StratumControlBar.ChipStepper("Max Depth", _maxDepth, 0, 30, 1,
			v => { _maxDepth = v; Rebuild(); }));
		box.Children.Add(StratumControlBar.ChipStepper("Min Node", _minNodeSize, 1, 200, 1,
			v => { _minNodeSize = v; Rebuild(); }));
		AddClassWeights(box);
		return box;
	}

	// Boosted trees options.
	FrameworkElement BuildBoostedOptions()
	{
		// Differs from the forest options: max depth is limited to 1–8, and there is a learning
		// rate slider (0.01–1.0) and a subsample slider (0.5–1.0).
		var box = new StackPanel { Margin = new Thickness(14), MinWidth = 240 };
		if (_meta.ResponseIsNumeric)
			box.Children.Add(StratumControlBar.ChipPicker("Tree Type",
				EngineConstants.PickerLabels("cartResponseKind"), _responseKind,
				i => { _responseKind = i; Rebuild(); }));
		box.Children.Add(StratumControlBar.ChipStepper("Trees", _numTrees, 10, 1000, 10,
			v => { _numTrees = v; Rebuild(); }));
		box.Children.Add(StratumControlBar.ChipSlider("Learn Rate", _learningRate, 0.01, 1.0,
			v => { _learningRate = v; Rebuild(); }));
		box.Children.Add(StratumControlBar.ChipStepper("Max Depth", _maxDepth, 1, 8, 1,
			v => { _maxDepth = v; Rebuild(); }));
		box.Children.Add(StratumControlBar.ChipStepper("Min Node", _minNodeSize, 1, 200, 1,
			v => { _minNodeSize = v; Rebuild(); }));
		box.Children.Add(StratumControlBar.ChipSlider("Subsample", _subsample, 0.5, 1.0,
			v => { _subsample = v; Rebuild(); }));
		// The loss is written straight to the store before Rebuild, which persists the rest of the
		// config afterwards.
		if (_meta.Kind == 1)  // regression only
			box.Children.Add(StratumControlBar.ChipPicker("Loss",
				EngineConstants.PickerLabels("boostedLoss"), _loss,
				i => { _loss = i; Ds.SetBoostedTreesLoss(_analysisId, i); Rebuild(); }));
		AddClassWeights(box);
		return box;
	}

	// Class weights — classification only, after each family's own rows.
	void AddClassWeights(Panel box)
	{
		// Nothing is added for non-classification fits, so no separator is left hanging.
		if (!IsClassification) return;
		box.Children.Add(new Separator { Margin = new Thickness(0, 8, 0, 8) });
		ClassWeightsControls.Build(box, Ds, _analysisId, Rebuild);
	}

	// ------------------------------------------------------------- controls (inspector)

	protected override void ReloadContent()
	{
		// Held-out state is reloaded first; otherwise PersistConfig inside Rebuild would write the
		// old held-out values back over the store.
		HeldOutRowsControls.Reload(_heldOut, Ds, _analysisId);
		Rebuild();
	}

	// ------------------------------------------------------------- the rebuild / render

	void Rebuild()
	{
		// Order matters: persisting first makes GetEnsembleMeta reflect the current settings, and
		// _meta must be fresh before UpdateControlVisibility reads it for the PDP and diagnostic
		// pickers. Change events are raised only once _built is set.
		PersistConfig();
		_meta = Ds.GetEnsembleMeta(_analysisId) ?? new EnsembleMeta();
		UpdateControlVisibility();
		if (_built) RaiseChanged();
		RenderView();
		if (_inspectorVisible) ConfigureInspector();
	}

	/// <summary>
	/// Bit 1 means no stratification and bit 2 means early stopping is off, so no stratification
	/// with early stopping off gives 3.
	/// </summary>
	int HeldOutFlags() => (_heldOut.Stratify ? 0 : 1) | (_heldOut.EarlyStopping == false ? 2 : 0);

	void UpdateControlVisibility()
	{
		// Null-forgiving call: _refreshHeldOut must be assigned before the first Rebuild.
		_refreshHeldOut!.Invoke();
		if (_importanceChip != null)
			_importanceChip.Visibility = _view == ViewImportance
				? Visibility.Visible : Visibility.Collapsed;
		if (_treeIndexPanel != null)
			_treeIndexPanel.Visibility = _view == ViewTree
				? Visibility.Visible : Visibility.Collapsed;
		if (_pdpPicker != null)
		{
			_pdpPicker.Button.Visibility = _view == ViewPdp
				? Visibility.Visible : Visibility.Collapsed;
			// The PDP picker only lists the chosen predictors; it falls back to
			// the first entry when the stored one isn't among them.
			_syncingControls = true;
			// Ordinal sort puts uppercase first: predictors {"b", "A"} give ["A", "b"]. A stored
			// PDP predictor "c" that is not in the list falls back to "A".
			var names = _predictors.OrderBy(n => n, System.StringComparer.Ordinal).ToList();
			_pdpOptions.Clear();
			_pdpOptions.AddRange(names);
			var storedName = _meta.PdpPredictor;
			var pdpName = names.Contains(storedName) ? storedName
				: names.Count > 0 ? names[0] : null;
			_pdpSel.Clear();
			if (pdpName != null) _pdpSel.Add(pdpName);
			_pdpPicker.Refresh();
			_syncingControls = false;
		}
		if (_diagPicker != null)
		{
			_diagPicker.Button.Visibility = _view == ViewDiagnostics
				? Visibility.Visible : Visibility.Collapsed;
			// The stored diagnostic is matched by its Index field, not by its position in the
			// list; if none matches, the first item is selected.
			_diagOptions = _meta.Diagnostics;
			var labels = _diagOptions.Select(d => d.Label).ToList();
			var sel = _diagOptions.FindIndex(d => d.Index == _diagnostic);
			_diagPicker.SetItems(labels, sel >= 0 ? sel : 0);
		}
		// Whether adding predictions is allowed depends on having a response, the number of
		// predictors and whether the model is fitted.
		if (_addButton != null)
			_addButton.IsEnabled = PredictionColumnRules.EnsembleAddPredictionsEnabled(
				ResponseName.Length > 0, _predictors.Count, _meta.Fitted);
	}

	void RenderView()
	{
		// The missing-response and no-predictor checks show the same message; the fit check comes
		// after them, so its failure text appears only when the inputs are set.
		if (ResponseName.Length == 0)
		{
			_contentHost.Content = Placeholder(T("Pick a response and at least one predictor."));
			return;
		}
		if (_predictors.Count == 0)
		{
			_contentHost.Content = Placeholder(T("Pick a response and at least one predictor."));
			return;
		}
		if (!_meta.Fitted)
		{
			// A failure message from the metadata takes priority over the generic text for each
			// model family.
			_contentHost.Content = Placeholder((
				_meta.FitFailure.Length > 0 ? _meta.FitFailure
				: _isRF ? T("The forest could not be fit on the current data.")
				: T("The model could not be fit on the current data.")));
			return;
		}
		if (_view == ViewTree)
		{
			RenderTree();
			return;
		}
		RenderFitChart();
	}

	// ------------------------------------------------------------- inspector

	public override bool InspectorVisible => _inspectorVisible;

	public override void SetInspectorVisible(bool on) => ToggleInspector(on);

	/// <summary>
	/// Does nothing when the state is unchanged. The inspector is built once, inserted first in
	/// _chartArea and docked right; hiding it collapses it without removing it, so its state is
	/// kept.
	/// </summary>
	void ToggleInspector(bool on)
	{
		if (_inspectorVisible == on) return;
		_inspectorVisible = on;
		if (on)
		{
			if (_inspector == null)
			{
				_inspector = new ChartInspectorPanel(Ds, _analysisId)
				{
					DisplayOptions = InspectorDisplayOptions,
				};
				_inspector.CloseRequested += () => SetInspectorVisible(false);
				_inspector.Changed += OnInspectorChanged;
				DockPanel.SetDock(_inspector, Dock.Right);
				_chartArea.Children.Insert(0, _inspector);
			}
			_inspector.Visibility = Visibility.Visible;
			ConfigureInspector();
		}
		else if (_inspector != null)
			_inspector.Visibility = Visibility.Collapsed;
		RaiseInspectorVisibility(on);
	}

	List<InspectorSeriesRow> InspectorSeriesKeys() => SeriesRows(Ds.SeriesTabRows(_analysisId));

	void OnInspectorChanged()
	{
		// The chart can be the content itself or wrapped in a ScrollViewer; any other content,
		// such as a placeholder, isn't invalidated.
		FindChartView(_contentHost.Content)?.InvalidateVisual();
		if (_built) RaiseChanged();
	}

	static DisplayListChartView? FindChartView(object? content) => content switch
	{
		DisplayListChartView view => view,
		ScrollViewer scroll => scroll.Content as DisplayListChartView,
		_ => null,
	};

	// ------------------------------------------------------------- context menu + helpers

	/// <summary>
	/// The chart context menu: the card actions plus the chart notes submenu.
	/// </summary>
	ContextMenu BuildChartContextMenu()
	{
		var menu = new ContextMenu();
		CardMenu.AddCardActions(menu, this);
		menu.Items.Add(new Separator());
		_notes.AttachTo(menu);
		return menu;
	}

	/// <summary>
	/// Clamps to the unit interval: 1.3 gives 1 and -0.2 gives 0.
	/// </summary>
	static double Clamp01(double v) => System.Math.Clamp(v, 0, 1);
	void RefreshInspectorStyle() { if (_inspectorVisible) _inspector?.Refresh(); }

	// --- Add predictions column (Create column in Data Sheet panel after a fit) ---

	void ShowAddPredictions()
	{
		// Same guard as the placeholder checks. The dialog is modal and offers a unique default
		// name based on the model family.
		if (ResponseName.Length == 0 || _predictors.Count == 0) return;
		var name = new TextBox
		{
			Text = Ds.UniqueColumnName(_isRF ? "RF Prediction" : "Boosted Prediction"),
			MinWidth = 260,
		};
		var stack = new StackPanel { Margin = new Thickness(16), MinWidth = 300 };
		stack.Children.Add(new TextBlock
		{
			Text = T("Add Predictions Column to Data Sheet"), FontWeight = FontWeights.SemiBold,
			Margin = new Thickness(0, 0, 0, 10),
		});
		stack.Children.Add(new TextBlock
		{
			Text = T("Column name"), FontSize = StratumTheme.CaptionSize, Foreground = Brushes.Gray,
		});
		stack.Children.Add(name);
		var note = new TextBlock
		{
			Text = IsClassification ? T("Adds the predicted class for each row.")
				: T("Adds the predicted value for each row."),
			FontSize = StratumTheme.ExplanationSize, Foreground = StratumTheme.SecondaryText,
			Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap,
		};
		stack.Children.Add(note);
		var error = new TextBlock
		{
			Foreground = Brushes.OrangeRed, Margin = new Thickness(0, 6, 0, 0),
			FontSize = StratumTheme.CaptionSize, Visibility = Visibility.Collapsed,
		};
		stack.Children.Add(error);

		var win = new Window
		{
			Title = T("Add Predictions Column"), SizeToContent = SizeToContent.WidthAndHeight,
			WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize,
			Owner = Window.GetWindow(this),
		};
		var addBtn = new Button { Content = T("Add"), IsDefault = true,
			Padding = new Thickness(14, 4, 14, 4), Margin = new Thickness(8, 0, 0, 0) };
		var cancelBtn = new Button { Content = T("Cancel"), IsCancel = true,
			Padding = new Thickness(14, 4, 14, 4) };
		var buttons = new StackPanel
		{
			Orientation = System.Windows.Controls.Orientation.Horizontal,
			HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
			Margin = new Thickness(16, 0, 16, 16),
		};
		buttons.Children.Add(cancelBtn);
		buttons.Children.Add(addBtn);
		win.Content = new StackPanel { Children = { stack, buttons } };
		cancelBtn.Click += (_, _) => win.Close();
		addBtn.Click += (_, _) =>
		{
			// The trimmed name goes to the store. On success the dialog closes and column
			// listeners are told; on failure the dialog stays open and shows the error line.
			if (Ds.EnsembleAddPredictionColumn(_analysisId, name.Text.Trim()))
			{
				win.Close();
				RaiseDataColumnsAdded();
			}
			else
			{
				error.Text = T("Couldn’t add the column — choose a name that isn’t already used.");
				error.Visibility = Visibility.Visible;
			}
		};
		win.ShowDialog();
	}
}
