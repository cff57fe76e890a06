using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;

namespace StratumWin.Controls;

public sealed partial class LabelEditDialog
{
    /// <summary>Shows the engine's prompt: the label text, the column it is written to (or a new
    /// column), and the prompt's own wording.</summary>
    public LabelEditDialog(Dataset ds, LabelEditPrompt prompt, string chartId)
    {
        _ds = ds;
        _prompt = prompt;
        _chartId = chartId;
        DataDialogUi.Dress(this, "Edit Label", 420);
        Title = prompt.Title;
        _text = new TextBox { MinWidth = 240 };
        _column = new ComboBox { MinWidth = 240 };
        foreach (var name in prompt.Columns)
            _column.Items.Add(new ComboBoxItem { Content = ds.ColumnLabelFor(name), Tag = name });
        if (prompt.Columns.Count > 0) _column.Items.Add(new Separator());
        _column.Items.Add(new ComboBoxItem { Content = prompt.NewColumnItem, Tag = null });
        _note = DataDialogUi.Readout("");

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Add(Caption(prompt.FieldLabel), 0, 0, grid);
        Add(_text, 0, 1, grid);
        Add(Caption(prompt.ColumnLabel), 2, 0, grid);
        Add(_column, 2, 1, grid);

        var body = DataDialogUi.Body();
        if (prompt.Message.Length > 0) body.Children.Add(DataDialogUi.Caption(prompt.Message));
        body.Children.Add(grid);
        body.Children.Add(_note);
        var buttons = DataDialogUi.Buttons(this, "Save", Commit, out var save);
        if (prompt.Save.Length > 0) save.Content = prompt.Save;
        body.Children.Add(buttons);
        Content = body;

        Select(prompt.Target);
        _text.Text = prompt.Text;
        UpdateNote();
        _column.SelectionChanged += ColumnSelectionChanged;
        Loaded += FocusText;
    }
}
