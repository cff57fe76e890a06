using System.Windows;
using System.Windows.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// Formula column; a blank formula adds an empty column.
public sealed class AddColumnDialog : Window
{
    private static readonly (string Title, string Tag)[] Types =
    [
        (Loc.T("Double (64-bit)"), ColumnTypeKeys.Float),
        (Loc.T("Integer"), ColumnTypeKeys.Integer),
        (Loc.T("String"), ColumnTypeKeys.String),
        (Loc.T("Boolean"), ColumnTypeKeys.Boolean),
        (Loc.T("Nominal"), ColumnTypeKeys.Nominal),
        (Loc.T("Date"), ColumnTypeKeys.Date),
        (Loc.T("Time"), ColumnTypeKeys.Time),
    ];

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

    /// <summary>A name, a storage type, an optional formula and whether the column is an identifier.
    /// <paramref name="then"/> is an Ask plan to run once the column exists, with
    /// <paramref name="plannedName"/> the name it planned; its line goes to
    /// <paramref name="reportFollowUp"/>. <paramref name="formula"/> fills the formula box (an Ask
    /// derive's expression).</summary>
    public AddColumnDialog(Dataset ds, string? then = null, string? plannedName = null, Action<AskFollowUpMade>? reportFollowUp = null, string? formula = null)
    {
        _ds = ds;
        _then = then ?? "";
        _plannedName = plannedName ?? "";
        _reportFollowUp = reportFollowUp ?? (_ => { });
        DataDialogUi.Dress(this, "Add Column", 460);
        _name = new TextBox { Text = _plannedName.Length > 0 ? _plannedName : ds.UniqueColumnName(Loc.T("Column")) };
        _type = new ComboBox { HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 180 };
        foreach (var (title, tag) in Types) _type.Items.Add(new ComboBoxItem { Content = title, Tag = tag });
        _type.SelectedIndex = 0;
        _formula = new TextBox { Text = formula ?? "", AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 64,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        _identifier = new CheckBox { Content = Loc.T("Column identifier"), Margin = new Thickness(0, 4, 0, 0) };
        _status = new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        _statusInfo = InfoButton.Make(Loc.T("A formula computes each row from other columns. Reference columns as [Name]."), null, false);
        _statusInfo.Margin = new Thickness(4, 0, 0, 0);
        var statusRow = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
        DockPanel.SetDock(_statusInfo, Dock.Right);
        statusRow.Children.Add(_statusInfo);
        statusRow.Children.Add(_status);

        var body = DataDialogUi.Body();
        body.Children.Add(DataDialogUi.Header("Add Column"));
        body.Children.Add(LabeledRow("Name:", _name));
        body.Children.Add(LabeledRow("Type:", _type));
        body.Children.Add(LabeledRow("Formula:", _formula, top: true));
        body.Children.Add(_identifier);
        body.Children.Add(statusRow);
        body.Children.Add(DataDialogUi.Buttons(this, "Add", Apply, out var add));
        _add = add;
        Content = body;
        _name.TextChanged += (_, _) => Validate();
        _formula.TextChanged += (_, _) => Validate();
        Validate();
        Loaded += (_, _) => { _name.Focus(); _name.SelectAll(); };
    }

    /// <summary>Adds the column; a refusal is shown and keeps the dialog open. A waiting plan then
    /// runs on the new column.</summary>
    private void Apply()
    {
        string name = _name.Text.Trim();
        var (ok, message) = _ds.AddColumn(name, TypeKey, _formula.Text.Trim(), _identifier.IsChecked == true);
        if (!ok)
        {
            _statusInfo.Visibility = Visibility.Collapsed;
            _status.Text = message;
            _status.Foreground = DataDialogUi.Orange;
            return;
        }
        if (_then.Length > 0)
        {
            var run = _ds.RunThen(_then, _plannedName, name);
            if (run.Line.Length > 0) _reportFollowUp(new(run.Line, _ds, run.Cards.FirstOrDefault() ?? ""));
        }
        DialogResult = true;
    }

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
