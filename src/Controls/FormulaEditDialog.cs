/*
 * Three modal dialogs that edit a Dataset: the formula of a computed column, the expression that
 * builds each parameter's label together with the option to show those labels in column pickers,
 * and a new column identifier (descriptor row). Each builds its layout through DataDialogUi and
 * checks its input against the Dataset as the user types or on accept. On success it writes to the
 * Dataset and sets DialogResult to true. A refusal leaves the dialog open with the reason shown.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// Edit the formula of an existing computed column, with live validation against the current
/// engine state (a preview of the results, or the engine's complaint).
/// </summary>
public sealed class FormulaEditDialog : Window
{
    private readonly Dataset _ds;
    private readonly int _col;
    private readonly TextBox _formula;
    private readonly TextBlock _status;
    /// <summary>
    /// Assigned through the out parameter of DataDialogUi.Buttons in the constructor; Validate
    /// reads it, so it must not run before that call.
    /// </summary>
    private Button _save = null!;

    /// <summary>Edits the formula of column <paramref name="col"/>.</summary>
    public FormulaEditDialog(Dataset ds, int col)
    {
        _ds = ds;
        _col = col;
        DataDialogUi.Dress(this, "Edit Formula", 460);
        // The current formula is loaded before TextChanged is subscribed, so the first validation
        // is the explicit call below.
        _formula = new TextBox { Text = ds.ColumnFormula(col), AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
            Height = 80, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        _status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0), FontSize = StratumTheme.SubheadlineSize };
        var body = DataDialogUi.Body();
        body.Children.Add(DataDialogUi.Header("Edit Formula"));
        body.Children.Add(DataDialogUi.Caption(ds.ColumnNames[col]));
        body.Children.Add(_formula);
        // Columns and functions to insert at the caret.
        var functions = new Button { Content = Loc.T("Columns and Functions…"), HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 6, 0, 0), Padding = new Thickness(8, 1, 8, 1) };
        // The popup inserts into _formula at its caret, which is why the text box is passed along
        // with the dataset.
        functions.Click += (_, _) => FormulaReferencePopup.Show(functions, ds, _formula);
        body.Children.Add(functions);
        body.Children.Add(_status);
        body.Children.Add(DataDialogUi.Buttons(this, "Save", Save, out _save));
        Content = body;
        // Subscribed only after the Save button exists; the explicit call then sets the initial
        // status and Save state.
        _formula.TextChanged += (_, _) => Validate();
        Validate();
        // After layout, focus moves to the text and the caret goes to the end so typing appends to
        // the existing formula.
        Loaded += (_, _) => { _formula.Focus(); _formula.CaretIndex = _formula.Text.Length; };
    }

    /// <summary>Writes the formula; the engine's refusal is shown and keeps the dialog open.</summary>
    private void Save()
    {
        // The trimmed text is what the engine stores, matching what Validate previewed.
        var (ok, error) = _ds.UpdateFormula(_col, _formula.Text.Trim());
        if (!ok)
        {
            // A refusal with no message shows an empty status but still keeps the dialog open.
            _status.Text = error ?? "";
            _status.Foreground = DataDialogUi.Orange;
            return;
        }
        DialogResult = true;
    }

    /// <summary>
    /// Shows the engine's preview or complaint under the text and enables Save only for a non-empty
    /// expression that FormulaPreview accepts.
    /// </summary>
    private void Validate()
    {
        var expr = _formula.Text.Trim();
        if (expr.Length == 0)
        {
            // An empty or whitespace-only formula is not sent to the engine; the hint is gray
            // rather than orange.
            _status.Text = Loc.T("The formula can't be empty. Reference columns as [Name].");
            _status.Foreground = DataDialogUi.Gray;
            _save.IsEnabled = false;
            return;
        }
        var r = _ds.FormulaPreview(expr);
        if (!r.Ok)
        {
            _status.Text = r.Error;
            _status.Foreground = DataDialogUi.Orange;
            _save.IsEnabled = false;
        }
        else
        {
            // Preview values are joined with commas, e.g. a preview of 3 and 5 reads "Preview: 3,
            // 5"; an empty preview clears the status.
            _status.Text = r.Preview.Count > 0
                ? Loc.T("Preview: ") + string.Join(", ", r.Preview)
                : "";
            _status.Foreground = DataDialogUi.Gray;
            _save.IsEnabled = true;
        }
    }
}

/// <summary>
/// Edit the descriptor-label expression of an existing parameter, live-validated against the
/// current data, with a menu of column identifiers and label functions to insert.
/// </summary>
public sealed partial class SetParameterLabelingDialog : Window
{
    private readonly Dataset _ds;
    private readonly TextBox _formula;
    private readonly StackPanel _preview;
    /// <summary>
    /// Assigned by DataDialogUi.Buttons; RefreshPreview reads it, so the first refresh runs after
    /// that call.
    /// </summary>
    private Button _apply = null!;
    private readonly CheckBox _usePickers;
    private readonly TextBlock _usePickersHint;

    /// <summary>The labeling expression as it stands, the option to show the labels in pickers, and
    /// a reference menu of identifiers and label functions.</summary>
    public SetParameterLabelingDialog(Dataset ds)
    {
        _ds = ds;
        DataDialogUi.Dress(this, "Set Parameter Labeling", 480);
        _formula = new TextBox { Text = ds.GetParameterLabelFormula(), Width = 300 };
        var reference = new Button { Content = Loc.T("Insert…"), Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(8, 1, 8, 1) };
        reference.Click += (_, _) => ShowReference(reference);
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        row.Children.Add(_formula);
        row.Children.Add(reference);
        _preview = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
        _usePickers = new CheckBox { Content = Loc.T("Show labels in column pickers"), IsChecked = ds.UseLabelsInPickers, Margin = new Thickness(0, 8, 0, 0) };
        _usePickersHint = DataDialogUi.Readout(Loc.T("Pickers then list each column by its label instead of its name."));
        var body = DataDialogUi.Body();
        body.Children.Add(DataDialogUi.Header("Set Parameter Labeling"));
        body.Children.Add(DataDialogUi.Caption(Loc.T("Builds each column's label from its column identifiers.")));
        body.Children.Add(row);
        body.Children.Add(_preview);
        body.Children.Add(_usePickers);
        body.Children.Add(_usePickersHint);
        // Clear is a second button that bypasses the text and resets both settings.
        body.Children.Add(DataDialogUi.Buttons(this, "Apply", Apply, out _apply, "Clear", Clear));
        Content = body;
        _formula.TextChanged += (_, _) => RefreshPreview();
        RefreshPreview();
    }

    /// <summary>Shows the labels the expression gives, or the engine's complaint, and enables Apply
    /// only for an expression the engine accepts (or an empty one).</summary>
    private void RefreshPreview()
    {
        _preview.Children.Clear();
        var expr = _formula.Text.Trim();
        // An empty expression is valid here: applying it stores an empty label formula.
        if (expr.Length == 0) { _apply.IsEnabled = true; return; }
        var r = _ds.LabelFormulaPreview(expr);
        // Only a non-empty error counts as a refusal; a null or empty Error falls through to the
        // previews.
        if (r.Error is { Length: > 0 } error)
        {
            _preview.Children.Add(new TextBlock { Text = error, Foreground = DataDialogUi.Orange, TextWrapping = TextWrapping.Wrap });
            _apply.IsEnabled = false;
            return;
        }
        // At most five sample rows are listed, each as column name, arrow, label.
        foreach (var row in r.Previews.Take(5))
            _preview.Children.Add(new TextBlock { Text = row.Name + "  →  " + row.Label, Foreground = DataDialogUi.Gray, TextTrimming = TextTrimming.CharacterEllipsis });
        _apply.IsEnabled = true;
    }

    /// <summary>
    /// Runs the main constructor first, so setting Text fires TextChanged and refreshes the preview
    /// for the given formula; null becomes an empty expression.
    /// </summary>
    public SetParameterLabelingDialog(Dataset ds, string initialFormula) : this(ds)
    {
        _formula.Text = initialFormula ?? "";
    }

    /// <summary>
    /// The menu is rebuilt on every click, so it lists the descriptor rows and label functions as
    /// they are at that moment.
    /// </summary>
    private void ShowReference(UIElement anchor)
    {
        var menu = new ContextMenu
        {
            PlacementTarget = anchor,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
        };
        // Disabled items serve as unclickable section headings and hints.
        var cols = new MenuItem { Header = Loc.T("Column Identifiers"), IsEnabled = false };
        menu.Items.Add(cols);
        menu.Items.Add(new MenuItem { Header = Loc.T("Click to insert. [Parameter] is an alias for [Name]."), IsEnabled = false });
        // Each token is inserted with the caret left just after it, since the selection length
        // passed is zero.
        void add(string token)
        {
            var t = token;
            var mi = new MenuItem { Header = t };
            mi.Click += (_, _) => Insert(t, t.Length, 0);
            menu.Items.Add(mi);
        }
        // [Name] is always offered first, followed by one bracketed entry per descriptor row name.
        add("[Name]");
        foreach (var n in _ds.DescriptorRowNames()) add("[" + n + "]");
        menu.Items.Add(new Separator());
        var fns = new MenuItem { Header = Loc.T("Functions"), IsEnabled = false };
        menu.Items.Add(fns);
        foreach (var f in WindowsParityNative.LabelFunctions())
        {
            var snip = f.Snippet;
            var mi = new MenuItem { Header = f.Signature + "  —  " + f.Summary };
            // Inserts the function's snippet, not its signature shown in the header.
            mi.Click += (_, _) => Insert(snip, snip.Length, 0);
            menu.Items.Add(mi);
        }
        menu.IsOpen = true;
    }

    /// <summary>
    /// Inserts s at the selection start without replacing any selected text; with selLen above zero
    /// it would select selLen characters starting selStart into the inserted text, otherwise the
    /// caret goes to its end.
    /// </summary>
    private void Insert(string s, int selStart, int selLen)
    {
        // Read before Text is replaced, because assigning Text resets the caret and selection.
        int pos = _formula.SelectionStart;
        _formula.Text = _formula.Text.Insert(pos, s);
        _formula.Focus();
        if (selLen > 0)
        {
            _formula.SelectionStart = pos + selStart;
            _formula.SelectionLength = selLen;
        }
        else _formula.CaretIndex = pos + s.Length;
    }

    private void Apply()
    {
        _ds.SetParameterLabelFormula(_formula.Text.Trim());
        // An indeterminate check box counts as off.
        _ds.UseLabelsInPickers = _usePickers.IsChecked ?? false;
        DialogResult = true;
    }

    /// <summary>
    /// Removes labeling entirely: an empty formula and picker labels off, regardless of what is
    /// typed.
    /// </summary>
    private void Clear()
    {
        _ds.SetParameterLabelFormula("");
        _ds.UseLabelsInPickers = false;
        DialogResult = true;
    }
}

/// <summary>
/// Add a Column Identifier to the parameter-descriptor table.
/// </summary>
public sealed class AddColumnIdentifierDialog : Window
{
    private readonly Dataset _ds;
    private readonly TextBox _name;

    /// <summary>Asks the name of the new identifier.</summary>
    public AddColumnIdentifierDialog(Dataset ds)
    {
        _ds = ds;
        DataDialogUi.Dress(this, "Add Column Identifier", 380);
        _name = new TextBox { Width = 220, HorizontalAlignment = HorizontalAlignment.Left };
        var body = DataDialogUi.Body();
        body.Children.Add(DataDialogUi.Header("Add Column Identifier"));
        body.Children.Add(DataDialogUi.Caption(Loc.T("Each column gets its own value for the identifier, such as a unit or a source.")));
        body.Children.Add(_name);
        // The Add button reference isn't kept, since it stays enabled and validation happens only
        // on click.
        body.Children.Add(DataDialogUi.Buttons(this, "Add", Apply, out _));
        Content = body;
        Loaded += (_, _) => _name.Focus();
    }

    private void Apply()
    {
        var name = _name.Text.Trim();
        // A blank name beeps and keeps the dialog open without contacting the dataset.
        if (name.Length == 0) { System.Media.SystemSounds.Beep.Play(); return; }
        // AddDescriptorRow returns false for a name already in use; the warning names it and the
        // dialog stays open for another try.
        if (!_ds.AddDescriptorRow(name))
        {
            MessageBox.Show(this, Loc.T("A column identifier named “{0}” already exists.", name),
                Loc.T("Add Column Identifier"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        DialogResult = true;
    }
}
