/*
 * Builds the row-style link dialog from an engine prompt and keeps its optional rows in step with
 * what is picked. The constructor fills a column list and a scale list. It lays caption and field
 * pairs into a two-column grid through a local helper, and keeps the scale row and the two
 * custom-colour rows as element groups. ShowRows shows or collapses those groups and resets the
 * note whenever either list changes. The colour wells write each pick straight back into _low and
 * _high.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;

namespace StratumWin.Controls;

public sealed partial class RowStyleLinkDialog
{
    /// <summary>Shows the engine's link prompt: the column, and for a graded column the colour scale
    /// or custom low and high colours.</summary>
    public RowStyleLinkDialog(Dataset ds, RowStyleLinkPrompt prompt)
    {
        _ds = ds;
        _prompt = prompt;
        DataDialogUi.Dress(this, "Link Row Style", 420);
        Title = prompt.Title;
        // When the prompt's colour gives no StyleColor, the wells start from white (low) and black
        // (high).
        _low = StyleColor.From(prompt.Low)?.ToColor() ?? Colors.White;
        _high = StyleColor.From(prompt.High)?.ToColor() ?? Colors.Black;

        _column = new ComboBox { MinWidth = 220 };
        // The none entry is added only when the prompt names it, and its Tag is null, unlike the
        // choices, which carry their Name.
        if (prompt.NoneItem.Length > 0) _column.Items.Add(new ComboBoxItem { Content = prompt.NoneItem, Tag = null });
        // DataContext keeps the whole choice so ShowRows can read its Gradient flag.
        foreach (var c in prompt.Choices) _column.Items.Add(new ComboBoxItem { Content = c.Title, Tag = c.Name, DataContext = c });
        _scale = new ComboBox { MinWidth = 220 };
        foreach (var s in prompt.Scales) _scale.Items.Add(new ComboBoxItem { Content = s.Title, Tag = s.Tag });
        // Preselects the scale whose Tag equals prompt.Scale, else the first scale, else nothing
        // when there are no scales.
        _scale.SelectedItem = _scale.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag as string == prompt.Scale)
                              ?? (_scale.Items.Count > 0 ? _scale.Items[0] : null);
        _note = DataDialogUi.Readout("");

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        int row = 0;
        // Each call adds one auto-height row at the captured counter and returns the caption and
        // field, so a row can be hidden as a unit.
        UIElement[] Row(string caption, UIElement field)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var c = Caption(caption);
            Grid.SetRow(c, row); Grid.SetColumn(c, 0);
            Grid.SetRow(field, row); Grid.SetColumn(field, 1);
            if (field is FrameworkElement fe) fe.Margin = new Thickness(0, 3, 0, 3);
            grid.Children.Add(c); grid.Children.Add(field);
            row++;
            return [c, field];
        }
        Row(prompt.ColumnLabel, _column);
        _gradientRows = [.. Row(prompt.ScaleLabel, _scale)];
        _customRows = [.. Row(prompt.LowLabel, ColorChooser.Well(_low, c => _low = c)),
                       .. Row(prompt.HighLabel, ColorChooser.Well(_high, c => _high = c))];

        var body = DataDialogUi.Body();
        if (prompt.Message.Length > 0) body.Children.Add(DataDialogUi.Caption(prompt.Message));
        body.Children.Add(grid);
        body.Children.Add(_note);
        var buttons = DataDialogUi.Buttons(this, "OK", Commit, out var ok);
        if (prompt.Ok.Length > 0) ok.Content = prompt.Ok;
        body.Children.Add(buttons);
        Content = body;

        // Select runs before the handlers attach, so the first selection does not fire ShowRows;
        // the explicit call below sets the initial state once.
        Select(prompt.Current);
        _column.SelectionChanged += (_, _) => ShowRows();
        _scale.SelectionChanged += (_, _) => ShowRows();
        ShowRows();
    }

    /// <summary>The scale rows show for a graded column, the custom colours for the custom scale;
    /// the note says how the chosen column is drawn.</summary>
    private void ShowRows()
    {
        // The none item has no DataContext, so it reads as not graded, the same as having no
        // selection.
        bool gradient = (_column.SelectedItem as ComboBoxItem)?.DataContext is RowStyleLinkPrompt.ChoiceDto { Gradient: true };
        foreach (var e in _gradientRows) e.Visibility = gradient ? Visibility.Visible : Visibility.Collapsed;
        // Because custom needs gradient, the colour wells collapse with the scale row even while
        // the scale is still "custom".
        bool custom = gradient && SelectedScale == "custom";
        foreach (var e in _customRows) e.Visibility = custom ? Visibility.Visible : Visibility.Collapsed;
        _note.Text = SelectedColumn == null ? "" : gradient ? _prompt.GradientNote : _prompt.LevelsNote;
        _note.Visibility = _note.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    }
}
