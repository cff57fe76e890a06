/*
 * Holds the regression panel's modal dialogs: one adds a polynomial term, one adds a formula term,
 * one predicts from entered values, and one names columns for fitted values and residuals. Each
 * dialog builds its body with the DataDialogUi helpers and wires its primary button to a TryAdd or
 * Predict method. That method checks the input and, except for Predict, copies the result into
 * read-only properties. It then sets DialogResult to true and closes. The caller reads those
 * properties once DialogResult is true. The formula and predict dialogs call back into the engine
 * or the panel to validate input and compute results.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using StratumWin.Native;
using StratumWin.Charts;
using StratumWin.Controls;

namespace StratumWin.Panels
{
    /// <summary>
    /// Collects a column, a degree and a basis. Column, Degree and Basis are set only by TryAdd,
    /// just before the dialog closes with DialogResult true.
    /// </summary>
    internal sealed class RegressionPolynomialDialog : Window
    {
        private readonly ComboBox _column;
        private CountStepper _degree;
        private readonly ComboBox _basis;
        private readonly StackPanel _basisRow;
        /// <summary>
        /// Basis options come from the engine. Their order matches the basis combo's items, and
        /// UpdateExplanation and TryAdd rely on that to index by SelectedIndex.
        /// </summary>
        private readonly IReadOnlyList<PolynomialBasisOption> _bases;

        public string Column { get; private set; } = "";
        public int Degree { get; private set; }
        /// <summary>
        /// The default Basis also chooses the basis combo's initial selection in the constructor.
        /// </summary>
        public string Basis { get; private set; } = "Centered";

        /// <summary>Picks one of <paramref name="columns"/>, a degree and a basis family.</summary>
        public RegressionPolynomialDialog(Dataset ds, List<string> columns)
        {
            Title = Loc.T("Add Polynomial");
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            _bases = ds.PolynomialBases();
            // When there are no columns, the selection is −1 and TryAdd keeps the dialog open.
            _column = new ComboBox { ItemsSource = columns, SelectedIndex = columns.Count > 0 ? 0 : -1, MinWidth = 180 };
            var degreeRow = new StackPanel { Orientation = Orientation.Horizontal };
            _degree = new CountStepper(2, 2, () => 10);
            _degree.AddTo(degreeRow);
            _basis = new ComboBox { ItemsSource = _bases.Select(b => b.Label).ToList(), MinWidth = 180 };
            // If the engine offers no "Centered" basis, FindIndex returns −1 and Math.Max selects
            // the first basis instead.
            _basis.SelectedIndex = Math.Max(0, _bases.ToList().FindIndex(b => b.Value == Basis));
            // The handler is attached after the initial selection is set, so that selection
            // doesn't add an info button. The explicit call at the end of the constructor does.
            _basis.SelectionChanged += (_, _) => UpdateExplanation();
            // Child 0 is the labelled row; the basis's info button follows it.
            _basisRow = new StackPanel { Orientation = Orientation.Horizontal, Children = { LabelledRow(Loc.T("Basis"), _basis) } };

            var body = DataDialogUi.Body();
            body.Children.Add(DataDialogUi.Header("Add Polynomial"));
            body.Children.Add(LabelledRow(Loc.T("Column"), _column));
            body.Children.Add(LabelledRow(Loc.T("Degree"), degreeRow));
            body.Children.Add(_basisRow);
            body.Children.Add(DataDialogUi.Buttons(this, "Add", TryAdd, out _));
            Content = body;
            // Adds the info button for the initially selected basis, which the SelectionChanged
            // handler did not see.
            UpdateExplanation();
        }

        private static StackPanel LabelledRow(string label, UIElement control) =>
            new()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, EngineConstants.Spacing.Item, 0, 0),
                Children = { StratumControlBar.FormLabel(label), control },
            };

        /// <summary>
        /// Rebuilds the basis row's info button for the current selection. For example, switching
        /// from a basis with an explanation to one without leaves two children, removes the one at
        /// index 1, and adds none.
        /// </summary>
        private void UpdateExplanation()
        {
            int sel = _basis.SelectedIndex;
            // Child 0 is the label row content; anything after it is the previous info button and
            // is removed before adding a new one.
            while (_basisRow.Children.Count > 1)
                _basisRow.Children.RemoveAt(1);
            // No info button when nothing valid is selected or the basis has no explanation.
            if (sel < 0 || sel >= _bases.Count || _bases[sel].Explanation.Length == 0) return;
            var info = InfoButton.Make(_bases[sel].Explanation, _bases[sel].Label);
            info.Margin = new Thickness(EngineConstants.Spacing.Tight, 0, 0, 0);
            _basisRow.Children.Add(info);
        }

        private void TryAdd()
        {
            string? column = _column.SelectedItem as string;
            // Without a selected, non-empty column the dialog stays open.
            if (column == null || column.Length == 0) return;
            Column = column;
            // The degree is read from the stepper only when the user adds the term.
            Degree = _degree.Take();
            int bi = _basis.SelectedIndex;
            // An out-of-range selection falls back to the centered basis.
            Basis = bi >= 0 && bi < _bases.Count ? _bases[bi].Value : "Centered";
            DialogResult = true;
            Close();
        }
    }

    /// <summary>
    /// Collects a formula and a label. Expression and Label are set only after the engine's preview
    /// accepts the trimmed expression.
    /// </summary>
    internal sealed class RegressionFormulaDialog : Window
    {
        private readonly TextBox _expr;
        private readonly TextBox _label;
        private readonly TextBlock _error;
        /// <summary>
        /// The dataset is kept so TryAdd can ask the engine to preview the expression.
        /// </summary>
        private readonly Dataset _ds;

        public string Expression { get; private set; } = "";
        public string Label { get; private set; } = "";

        /// <summary>An expression over the dataset's columns and an optional label; the engine checks
        /// the expression before the dialog closes.</summary>
        public RegressionFormulaDialog(Dataset ds)
        {
            _ds = ds;
            Title = Loc.T("Create Formula");
            Width = 460;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            _expr = new TextBox { Margin = new Thickness(0, 0, 0, EngineConstants.Spacing.Item) };
            _label = new TextBox { Margin = new Thickness(0, 0, 0, EngineConstants.Spacing.Item) };
            _error = new TextBlock { Foreground = DataDialogUi.Orange, TextWrapping = TextWrapping.Wrap };

            var body = DataDialogUi.Body();
            body.Children.Add(DataDialogUi.Header("Create Formula"));
            body.Children.Add(DataDialogUi.Caption(Loc.T("Expression")));
            body.Children.Add(_expr);
            body.Children.Add(DataDialogUi.Caption(Loc.T("Label (optional)")));
            body.Children.Add(_label);
            body.Children.Add(_error);
            body.Children.Add(DataDialogUi.Buttons(this, "Add", TryAdd, out _));
            Content = body;
            // Focus moves to the expression box once the window has loaded, so typing can start at
            // once.
            Loaded += (_, _) => _expr.Focus();
        }

        private void TryAdd()
        {
            string e = _expr.Text.Trim();
            // Validation errors stay in the dialog; it closes only once the engine preview accepts
            // the formula.
            if (e.Length == 0) { _error.Text = Loc.T("Enter an expression."); return; }
            var preview = _ds.FormulaPreview(e);
            // Falls back to a generic message when the engine rejects the formula without giving
            // an error text.
            if (!preview.Ok) { _error.Text = preview.Error.Length > 0 ? preview.Error : Loc.T("Invalid formula."); return; }
            Expression = e;
            // A blank label defaults to the expression text itself.
            Label = _label.Text.Trim().Length == 0 ? e : _label.Text.Trim();
            DialogResult = true;
            Close();
        }
    }

    /// <summary>
    /// Shows predictions from values typed for each numeric input and levels picked for each
    /// factor. It never closes on Predict, so the user can run repeated predictions.
    /// </summary>
    internal sealed class RegressionPredictDialog : Window
    {
        private readonly RegressionPanel _panel;
        private readonly List<string> _numeric;
        private readonly List<(string Column, IReadOnlyList<string> Levels)> _categorical;
        private readonly Dictionary<string, TextBox> _numFields = new();
        private readonly Dictionary<string, ComboBox> _catFields = new();
        private readonly StackPanel _resultPanel;
        private readonly ComboBox _level = new() { Width = 120 };
        /// <summary>
        /// True while RefreshLevel replaces the level items, so the SelectionChanged handler
        /// ignores changes the code makes itself.
        /// </summary>
        private bool _seedingLevel;

        /// <summary>One field per numeric input of the fitted design and one level menu per factor;
        /// Predict shows the prediction with its intervals at the chosen confidence level.</summary>
        public RegressionPredictDialog(RegressionPanel panel, string response, List<string> numeric,
            List<(string Column, IReadOnlyList<string> Levels)> factors, bool hasFormula)
        {
            _panel = panel;
            _numeric = numeric;
            // A formula model has no factor fields.
            _categorical = hasFormula ? new() : factors;
            Title = Loc.T("Predict");
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;

            var body = DataDialogUi.Body();
            body.Children.Add(DataDialogUi.Header(Loc.T("Predict {0}", response)));
            foreach (var name in _numeric)
            {
                var box = new TextBox { Width = 120 };
                _numFields[name] = box;
                body.Children.Add(FieldRow(name, box));
            }
            foreach (var (column, levels) in _categorical)
            {
                // The first level is preselected. A factor without levels starts at −1, and
                // Predict then sends an empty string for it.
                var combo = new ComboBox { ItemsSource = levels, SelectedIndex = levels.Count > 0 ? 0 : -1, Width = 120 };
                _catFields[column] = combo;
                body.Children.Add(FieldRow(column, combo));
            }
            // Seeds the level menu before the handler below is attached.
            RefreshLevel();
            _level.SelectionChanged += (_, _) =>
            {
                // Replacing ItemsSource can leave the selection at −1. Such changes are ignored,
                // as are the ones made during seeding.
                if (_seedingLevel || _level.SelectedIndex < 0) return;
                // The panel applies the level (Custom… prompts); the items are then reseeded.
                _panel.PickCiLevel(_level.SelectedIndex);
                // Reseeding is deferred through the dispatcher, so ItemsSource isn't replaced
                // inside the SelectionChanged event that triggered it.
                Dispatcher.BeginInvoke(new Action(RefreshLevel));
            };
            body.Children.Add(FieldRow(Loc.T("Confidence Level"), _level));
            _resultPanel = new StackPanel { Margin = new Thickness(0, EngineConstants.Spacing.Item, 0, 0) };
            body.Children.Add(_resultPanel);
            body.Children.Add(DataDialogUi.Buttons(this, "Predict", Predict, out _));
            Content = body;
        }

        private static UIElement FieldRow(string label, FrameworkElement field)
        {
            var row = new DockPanel { Margin = new Thickness(0, EngineConstants.Spacing.Tight, 0, 0) };
            var text = new TextBlock { Text = label, Width = 180, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
            DockPanel.SetDock(text, Dock.Left);
            row.Children.Add(text);
            field.HorizontalAlignment = HorizontalAlignment.Left;
            row.Children.Add(field);
            return row;
        }

        /// <summary>Predicts from the entered values and lists the fit and its intervals.</summary>
        private void Predict()
        {
            // Inputs are passed as trimmed text without parsing here. Conversion and rejection are
            // left to the panel's Predict.
            var values = _numFields.ToDictionary(kv => kv.Key, kv => kv.Value.Text.Trim());
            var levels = _catFields.ToDictionary(kv => kv.Key, kv => kv.Value.SelectedItem as string ?? "");
            // Earlier results are cleared, so each Predict replaces the list instead of appending
            // to it.
            _resultPanel.Children.Clear();
            // A null result from the panel shows a single Unavailable row and no intervals.
            if (_panel.Predict(values, levels) is not { } p)
            {
                Row(Loc.T("Prediction"), Loc.T("Unavailable"));
                return;
            }
            Row(Loc.T("Predicted"), StatsFormat.Number(p.Fit));
            // The interval labels come from the prediction itself, so they follow the confidence
            // level the panel applied.
            Row(p.CiLabel, StatsFormat.Number(p.CiLower) + " – " + StatsFormat.Number(p.CiUpper));
            Row(p.PiLabel, StatsFormat.Number(p.PiLower) + " – " + StatsFormat.Number(p.PiUpper));
        }

        private void RefreshLevel()
        {
            // The flag marks the selection change as programmatic so handlers can ignore it while
            // the items are reseeded.
            _seedingLevel = true;
            // The panel supplies both the items and the index to select, so the menu always
            // matches the panel's current level.
            _level.ItemsSource = _panel.CiLevelItems(out int idx);
            _level.SelectedIndex = idx;
            _seedingLevel = false;
        }

        private void Row(string label, string value)
        {
            _resultPanel.Children.Add(new TextBlock
            {
                Text = label + ":  " + value,
                Margin = new Thickness(0, EngineConstants.Spacing.Tight, 0, 0),
            });
        }
    }

    /// <summary>
    /// Asks for the names of a fitted-values column and an optional residuals column. The names are
    /// read through FittedName and ResidualName after the dialog accepts.
    /// </summary>
    public sealed class AddRegressionPredictionDialog : Window
    {
        private readonly TextBox _fitted = new() { Width = 200 };
        private readonly CheckBox _addResidual = new() { Margin = new Thickness(0, EngineConstants.Spacing.Item, 0, 0) };
        private readonly TextBox _residual = new() { Width = 200 };
        private readonly StackPanel _residualRow = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, EngineConstants.Spacing.Tight, 0, 0) };

        /// <summary>Asks for the fitted column's name and, optionally, the residual column's, seeded
        /// with the suggested names.</summary>
        public AddRegressionPredictionDialog(string fitted, string resid)
        {
            Title = Loc.T("Add Predicted Values");
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            _fitted.Text = fitted;
            _residual.Text = resid;
            _addResidual.Content = Loc.T("Also add the residuals");
            // The box starts checked and the handlers are attached afterwards, so neither fires
            // now. The residual row keeps its default visible state, which matches the checked
            // box.
            _addResidual.IsChecked = true;
            _addResidual.Checked += OnResidualChecked;
            _addResidual.Unchecked += OnResidualUnchecked;
            var fittedRow = new StackPanel { Orientation = Orientation.Horizontal };
            fittedRow.Children.Add(StratumControlBar.FormLabel(Loc.T("Fitted values")));
            fittedRow.Children.Add(_fitted);
            _residualRow.Children.Add(StratumControlBar.FormLabel(Loc.T("Residuals")));
            _residualRow.Children.Add(_residual);

            var body = DataDialogUi.Body();
            body.Children.Add(DataDialogUi.Header("Add Predicted Values"));
            body.Children.Add(fittedRow);
            body.Children.Add(_addResidual);
            body.Children.Add(_residualRow);
            body.Children.Add(DataDialogUi.Buttons(this, "Add", TryAdd, out _));
            Content = body;
            Loaded += (_, _) => { _fitted.Focus(); _fitted.SelectAll(); };
        }

        /// <summary>
        /// Trimmed on every read, so surrounding spaces never reach the caller.
        /// </summary>
        public string FittedName => _fitted.Text.Trim();
        /// <summary>
        /// Empty when the residual box is unchecked, which means no residual column is requested.
        /// </summary>
        public string ResidualName => _addResidual.IsChecked == true ? _residual.Text.Trim() : "";

        private void OnResidualChecked(object s, RoutedEventArgs e) { _residualRow.Visibility = Visibility.Visible; }
        private void OnResidualUnchecked(object s, RoutedEventArgs e) { _residualRow.Visibility = Visibility.Collapsed; }

        private void TryAdd()
        {
            // A blank fitted-column name keeps the dialog open.
            if (FittedName.Length == 0) return;
            // Only the fitted name is required. A checked box with a blank residual name still
            // accepts, and ResidualName is then empty.
            DialogResult = true;
            Close();
        }
    }
}
