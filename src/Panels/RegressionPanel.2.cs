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
    internal sealed class RegressionPolynomialDialog : Window
    {
        private readonly ComboBox _column;
        private CountStepper _degree;
        private readonly ComboBox _basis;
        private readonly StackPanel _basisRow;
        private readonly IReadOnlyList<PolynomialBasisOption> _bases;

        public string Column { get; private set; } = "";
        public int Degree { get; private set; }
        public string Basis { get; private set; } = "Centered";

        private static StackPanel LabelledRow(string label, UIElement control) =>
            new()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, EngineConstants.Spacing.Standard, 0, 0),
                Children = { StratumControlBar.FormLabel(label), control },
            };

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
            Degree = _degree.Take();
            int bi = _basis.SelectedIndex;
            // An out-of-range selection falls back to the centered basis.
            Basis = bi >= 0 && bi < _bases.Count ? _bases[bi].Value : "Centered";
            DialogResult = true;
            Close();
        }
    }

    internal sealed class RegressionFormulaDialog : Window
    {
        private readonly TextBox _expr;
        private readonly TextBox _label;
        private readonly TextBlock _error;
        private readonly Dataset _ds;

        public string Expression { get; private set; } = "";
        public string Label { get; private set; } = "";

        private void TryAdd()
        {
            string e = _expr.Text.Trim();
            // Validation errors stay in the dialog; it closes only once the engine preview accepts
            // the formula.
            if (e.Length == 0) { _error.Text = Loc.T("Enter an expression."); return; }
            var preview = _ds.FormulaPreview(e);
            if (!preview.Ok) { _error.Text = preview.Error.Length > 0 ? preview.Error : Loc.T("Invalid formula."); return; }
            Expression = e;
            // A blank label defaults to the expression text itself.
            Label = _label.Text.Trim().Length == 0 ? e : _label.Text.Trim();
            DialogResult = true;
            Close();
        }
    }

    internal sealed class RegressionPredictDialog : Window
    {
        private readonly RegressionPanel _panel;
        private readonly List<string> _numeric;
        private readonly List<(string Column, IReadOnlyList<string> Levels)> _categorical;
        private readonly Dictionary<string, TextBox> _numFields = new();
        private readonly Dictionary<string, ComboBox> _catFields = new();
        private readonly StackPanel _resultPanel;
        private readonly ComboBox _level = new() { Width = EngineConstants.Metrics.AdjacentFieldWidth };
        private bool _seedingLevel;

        private void RefreshLevel()
        {
            // The flag marks the selection change as programmatic so handlers can ignore it while
            // the items are reseeded.
            _seedingLevel = true;
            _level.ItemsSource = _panel.CiLevelItems(out int idx);
            _level.SelectedIndex = idx;
            _seedingLevel = false;
        }

        private void Row(string label, string value)
        {
            _resultPanel.Children.Add(new TextBlock
            {
                Text = label + ":  " + value,
                Margin = new Thickness(0, EngineConstants.Spacing.XTight, 0, 0),
            });
        }
    }

    public sealed class AddRegressionPredictionDialog : Window
    {
        private readonly TextBox _fitted = new() { Width = AppTheme.Metrics.DisplayValueWidth };
        private readonly CheckBox _addResidual = new() { Margin = new Thickness(0, AppTheme.Spacing.Standard, 0, 0) };
        private readonly TextBox _residual = new() { Width = AppTheme.Metrics.DisplayValueWidth };
        private readonly StackPanel _residualRow = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, AppTheme.Spacing.Tight, 0, 0) };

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
            DialogResult = true;
            Close();
        }
    }
}
