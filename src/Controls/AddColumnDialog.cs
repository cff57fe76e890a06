using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// Formula column; a blank formula adds an empty column.
public sealed class AddColumnDialog : Window
{
    private static readonly (string Title, string Tag)[] Types;

    private readonly Dataset _ds;
    private readonly TextBox _name, _formula;
    private readonly ComboBox _type;
    private readonly CheckBox _identifier;
    private readonly TextBlock _status;
    private readonly System.Windows.Controls.Primitives.ToggleButton _statusInfo;
    private Button _add = null!;
    private readonly string _then;
    private readonly string _plannedName;
    private readonly Action<AskFollowUpMade> _reportFollowUp;

    private static UIElement LabeledRow(string label, UIElement field, bool top = false)
    {
        var grid = new Grid { Margin = new Thickness(0, 5, 0, 5) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var l = StratumControlBar.FormLabel(Loc.T(label));
        if (top) l.VerticalAlignment = VerticalAlignment.Top;
        Grid.SetColumn(l, 0);
        Grid.SetColumn(field, 1);
        grid.Children.Add(l);
        grid.Children.Add(field);
        return grid;
    }

    /// <summary>
    /// If nothing is selected, or the item has no string tag, the type falls back to "float".
    /// </summary>
    private string TypeKey => (_type.SelectedItem as ComboBoxItem)?.Tag as string ?? "float";

    private void Validate()
    {
        string name = _name.Text.Trim();
        string formula = _formula.Text.Trim();
        // An empty name reports no error here, but it still keeps the Add button disabled.
        string? nameErr = name.Length == 0 || _ds.ColumnNameAvailable(name) ? null
            : Loc.Fill("A column named “%@” already exists.", name);
        string? formulaErr = null;
        var preview = new List<string>();
        // The formula is only previewed once the name is valid; a blank formula gives no preview
        // and falls to the hint branch.
        if (nameErr is null && formula.Length > 0)
        {
            var result = _ds.FormulaPreview(formula);
            if (!result.Ok) formulaErr = result.Error;
            else preview = result.Preview;
        }
        if (nameErr is not null || formulaErr is not null)
        {
            _statusInfo.Visibility = Visibility.Collapsed;
            // When both could apply, only one error is shown; the name error wins because the
            // formula is not checked while it exists.
            _status.Text = nameErr ?? formulaErr!;
            _status.FontSize = StratumTheme.SubheadlineSize;
            _status.Foreground = DataDialogUi.Orange;
        }
        else if (preview.Count > 0)
        {
            _statusInfo.Visibility = Visibility.Collapsed;
            _status.Text = Loc.T("Preview: ") + string.Join(", ", preview);
            _status.FontSize = StratumTheme.SubheadlineSize;
            _status.Foreground = DataDialogUi.Gray;
        }
        else
        {
            // The info toggle is shown only with the blank-formula hint and is hidden on errors
            // and previews.
            _statusInfo.Visibility = Visibility.Visible;
            _status.Text = Loc.T("Leave the formula blank to add an empty column.");
            _status.FontSize = StratumTheme.ExplanationSize;
            _status.Foreground = DataDialogUi.Gray;
        }
        // Adding needs a non-empty, unused name and a formula that previews cleanly or is blank.
        _add.IsEnabled = name.Length > 0 && nameErr is null && formulaErr is null;
    }
}
