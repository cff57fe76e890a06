/*
 * Builds the ensemble panel, whose view menu switches between a tree diagram and fit charts. The
 * constructor creates the selection sets and held-out state, and wires a click handler that picks
 * a tree node. It then loads the saved config, removes the response from the predictors, builds
 * the bar and plot layers, and runs Rebuild. Bar handlers update fields and call Rebuild.
 * RenderTree and RenderFitChart place either the scrollable tree or the shared chart in the
 * content host, and the notes treat only the chart as a single chart.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The ensemble panel's construction, control bar, views and inspector.</summary>
public sealed partial class EnsemblePanel
{
	/// <summary>
	/// No annotation kinds are listed for this panel, and this empty list is what the inspector
	/// receives.
	/// </summary>
	static readonly List<string> EnsembleAnnotationKinds = new();

	/// <summary>The held-out controls, built once so the validation chip and every rebuild share them.</summary>
	readonly StackPanel _heldOutBox = new();

	public EnsemblePanel(Dataset ds, string analysisId, bool is_forest) : base(ds)
	{
		_analysisId = analysisId;
		_isRF = is_forest;
		_allColumns = ds.ColumnNames.ToList();
		_responseSel = new HashSet<string>();
		_predictors = new HashSet<string>();
		_heldOut = new HeldOutRowsControls.State();
		_pdpOptions = new List<string>();
		_pdpSel = new HashSet<string>();
		_treeExport = new DisplayListChartView();
		// -1 means no node is selected. The tree builder passes this value on every draw.
		_selectedNodeId = -1;
		// A click on the tree selects the node under it (or none) and redraws the tree with it.
		_treeExport.MouseLeftButtonUp += (_, e) =>
		{
			// Clicks already handled are left alone. Otherwise the engine's node under the
			// pointer, at the tree's present size, becomes the selection, and invalidation redraws
			// the tree with it.
			if (e.Handled) return;
			var p = e.GetPosition(_treeExport);
			_selectedNodeId = Ds.EnsembleNodeAt(_treeExport.ActualWidth, _treeExport.ActualHeight, p.X, p.Y, _analysisId);
			_treeExport.InvalidateVisual();
		};
		LoadConfig();
		// This runs after LoadConfig, so a restored predictor set never contains the response.
		_predictors.Remove(ResponseName);
		// A missing meta falls back to a default EnsembleMeta, and its display flags seed
		// _displayFlags.
		_meta = Ds.GetEnsembleMeta(_analysisId) ?? new EnsembleMeta();
		_displayFlags = _meta.DisplayFlags;

		BuildBar();
		_plotGrid.Children.Add(_contentHost);
		_plotGrid.Children.Add(_noteOverlay);
		_chartArea.Children.Add(_plotGrid);
		Host.Content = _chartArea;

		// The notes count the view as a single chart only while the content host holds _chart. The
		// style callback raises a change only once construction has finished.
		_notes = new SingleChartNotes(_chart, _noteOverlay, Ds, _analysisId,
			() => _contentHost.Content == _chart, CurrentPlot,
			() => { if (_built) RaiseChanged(); RefreshInspectorStyle(); });
		AttachChartContextMenu(BuildChartContextMenu());
		_chart.EnableMarquee = true;
		_chart.EnableRowMarking(Ds, _analysisId, Ds.EnsembleRowMarker(_analysisId));
		_chart.EnableZoom(Ds, _analysisId, (w, h) => Ds.EnsembleZoomGeometry(_analysisId, w, h), _chart.InvalidateVisual);

		Rebuild();
		_built = true;
	}

	/// <summary>Reads the stored held-out split into the shared state; the flags are the
	/// inverse of <see cref="HeldOutFlags"/>, and only boosted trees carry early stopping.</summary>
	void LoadHeldOut(double validation, double test, int flags, string column, bool boosted)
	{
		_heldOut.Validation = validation;
		_heldOut.Test = test;
		// The stored bits are inverted. A set Unstratified bit clears Stratify. Example: a boosted
		// model with only NoEarlyStopping set gives Stratify true and EarlyStopping false, while a
		// forest leaves EarlyStopping null whatever the bits are.
		_heldOut.Stratify = (flags & BoostedHeldOutFlags.Unstratified) == 0;
		_heldOut.EarlyStopping = boosted ? (flags & BoostedHeldOutFlags.NoEarlyStopping) == 0 : null;
		// A null column is stored as an empty string.
		_heldOut.Column = column ?? "";
	}

	/// <summary>The response and predictor pickers, the view and its per-view controls, the
	/// options and validation chips and the add-predictions button.</summary>
	void BuildBar()
	{
		Bar.Clear();
		Bar.AddColumnPicker("Response", _allColumns, _responseSel, () =>
		{
			// The response index is the picked name's position in _allColumns, or -1 with nothing
			// picked. The response is then dropped from the predictors and that picker refreshed
			// before the rebuild.
			_responseIdx = _responseSel.Count > 0 ? _allColumns.IndexOf(_responseSel.First()) : -1;
			_predictors.Remove(ResponseName);
			_predictorsHandle?.Refresh();
			Rebuild();
		}, allowNone: false, maxSelections: 1);
		_predictorsHandle = Bar.AddColumnPicker("Predictors", _allColumns, _predictors, Rebuild,
			allowNone: false, excluded: () => new HashSet<string> { ResponseName });
		Bar.AddDivider();
		Bar.AddMenuPicker("View", EngineConstants.PickerLabels(EngineConstants.Picker.TreeEnsembleView), _view, i =>
		{
			_view = i;
			// Switching view clears the selected node before the rebuild.
			_selectedNodeId = -1;
			Rebuild();
		});
		// The importance menu is added only for forests, so _importanceChip stays unset for
		// boosted trees.
		if (_isRF)
			_importanceChip = Bar.AddMenuPicker("Importance", EngineConstants.PickerLabels(EngineConstants.Picker.ImportanceMode),
				_importanceMode, i => { _importanceMode = i; Rebuild(); });
		_pdpPicker = Bar.AddColumnPicker("Predictor", _pdpOptions, _pdpSel, () =>
		{
			// Changes while _syncingControls is set, or that leave nothing picked, are ignored.
			if (_syncingControls || _pdpSel.Count == 0) return;
			_pdpPredictorIdx = _allColumns.IndexOf(_pdpSel.First());
			Rebuild();
		}, allowNone: false, maxSelections: 1);
		_diagPicker = Bar.AddMenuPickerH("Diagnostic", new List<string>(), 0, i =>
		{
			// Positions outside _diagOptions are ignored. A valid position maps to that option's
			// Index, which is what _diagnostic holds.
			if (_diagOptions == null || i < 0 || i >= _diagOptions.Count) return;
			_diagnostic = _diagOptions[i].Index;
			Rebuild();
		});
		_treeIndexPanel = Bar.AddContent(BuildTreeIndexStepper());
		Bar.AddDivider();
		var options = Bar.AddLiveOptionsButton("Options", () => _summaries?.Get("options") ?? "",
			() => _isRF ? BuildForestOptions() : BuildBoostedOptions());
		_refreshOptionsCaption = options.Refresh;
		// _heldOutBox lives across rebuilds, so its children are cleared before
		// HeldOutRowsControls.Build fills it again.
		_heldOutBox.Children.Clear();
		_refreshHeldOut = HeldOutRowsControls.Build(_heldOutBox, Ds, _analysisId, _heldOut, () => IsClassification,
			"Hold out this fraction of rows as a validation set: the model is fit on the training rows and scored on the validation rows. 0% = no validation set.",
			Rebuild, RaiseDataColumnsAdded);
		// A WPF element can have only one parent. The chip content therefore removes the shared
		// box from whichever panel held it before adding it to the new list.
		_validationChip = Bar.AddLiveOptionsChip("Validation", () => _summaries?.Get("validation") ?? "", list =>
		{
			(_heldOutBox.Parent as Panel)?.Children.Remove(_heldOutBox);
			list.Children.Add(_heldOutBox);
		});
		Bar.AddDivider();
		_addButton = Bar.AddButton("Add Predictions", ShowAddPredictions);
	}

	/// <summary>One tree of the ensemble at its natural size, in a scroller; the tree view's export source.</summary>
	void RenderTree()
	{
		// With a no-trees message, a placeholder replaces the tree and nothing else is set up.
		if (_meta.NoTreesMessage.Length > 0)
		{
			_contentHost.Content = Placeholder(_meta.NoTreesMessage);
			return;
		}
		// The tree builder passes 0 and the current selected node. The engine's natural size is
		// applied only when both dimensions are positive; otherwise the earlier size is kept.
		_treeExport.Builder = (w, h) => Ds.EnsembleDisplayList(w, h, _analysisId, 0, _selectedNodeId) ?? new();
		_treeExport.HitTester = (px, py, w, h) => Ds.EnsembleHitTest(w, h, px, py, _analysisId);
		var (nw, nh) = Ds.EnsembleNaturalSize(_analysisId);
		if (nw > 0 && nh > 0) { _treeExport.Width = nw; _treeExport.Height = nh; }
		// _treeExport is detached from its previous scroller before a new one wraps it, since it
		// can have only one parent.
		if (_treeExport.Parent is ScrollViewer old) old.Content = null;
		_contentHost.Content = new ScrollViewer
		{
			Content = _treeExport,
			HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
		};
		ContentSettled();
	}

	/// <summary>The chosen view's chart (importance, convergence, dependence or diagnostic).</summary>
	void RenderFitChart()
	{
		_chart.Builder = (w, h) => Ds.EnsembleDisplayList(w, h, _analysisId) ?? new();
		_chart.HitTester = (px, py, w, h) => Ds.EnsembleHitTest(w, h, px, py, _analysisId);
		_contentHost.Content = _chart;
		ContentSettled();
	}

	/// <summary>The engine's plot rect of the chart at its present size.</summary>
	(double x0, double y0, double w, double h)? CurrentPlot() =>
		Ds.EnsemblePlotRect(_chart.ActualWidth, _chart.ActualHeight, _analysisId);

	void ConfigureInspector()
	{
		if (_inspector == null) return;
		// The tree display tab leads the inspector only in the tree view and is cleared for every
		// other view.
		_inspector.LeadingTab = _view == ViewTree
			? (TreeDisplayTab.Title, () => TreeDisplayTab.Build(_displayFlags, IsClassification, SetDisplayFlag))
			: null;
		// The inspector gets no gallery cells and one column. The auto title comes from the tree
		// call in the tree view and from AutoTitle otherwise.
		_inspector.Configure(new List<(string, string)>(), 1, InspectorSeriesKeys(), EnsembleAnnotationKinds,
			Ds.LegendTabShows(_analysisId),
			_view == ViewTree ? Ds.EnsembleTreeAutoTitle(_analysisId) : AutoTitle(),
			Ds.AxisKinds(_analysisId, IsClassification));
	}
}
