/*
 * Gathers measure and grouping column choices, a statistic and outlier settings in a window. Apply
 * packs them into an AggregateRequest and closes the dialog with a true result only when the
 * dataset's Aggregate call returns a positive value. Static builders lay out a titled column and a
 * label/field row. The selection and text handlers both route to Refresh. AggregatePreset holds
 * the same choices, defaulting to Mean, an empty name and RepeatDuplicates on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>
/// Lets the user choose measure columns, grouping columns and a statistic,
/// and aggregates them into a new dataset.
/// </summary>
public sealed partial class AggregateDataDialog : Window
{
    private readonly Dataset _ds;
    private readonly AggregateCatalog _catalog;
    private readonly ColumnCheckList _params, _groups;
    private readonly ComboBox _stat;
    private readonly ComboBox _outlierRule;
    private readonly TextBox _outlierN;
    private readonly StackPanel _outlierRow;
    private readonly TextBox _name;
    private readonly TextBlock _nameHint;
    private readonly CheckBox _repeat;
    private Button? _add;
    private Action<string>? _setNamePrompt;

    /// <summary>
    /// Matches on the AggStatEntry stored in each item's Tag, not on the shown text; if no item has
    /// the key, the current selection is left as it is.
    /// </summary>
    private void SelectStatByKey(string key)
    {
        foreach (object o in _stat.Items)
            if (o is ComboBoxItem { Tag: AggStatEntry e } && e.Key == key)
            { _stat.SelectedItem = o; return; }
    }

    /// <summary>
    /// Null when nothing is selected or when the selected item's Tag is not an AggStatEntry, so
    /// callers must handle a missing statistic.
    /// </summary>
    private AggStatEntry? SelectedStat =>
        (_stat.SelectedItem as ComboBoxItem)?.Tag as AggStatEntry;

    private void Apply()
    {
        // Does nothing unless a statistic, at least one measure column and at least one group
        // column are chosen.
        if (SelectedStat is not { } s || !_params.Any || !_groups.Any)
            return;
        // The flag tells Resolve whether the Outlier statistic is in use; a null result returns
        // early and the dialog stays open.
        double? n = AggregateOutlierRule.Resolve(s.Key == "Outlier",
                                                 _outlierN.Text);
        if (n == null) { return; }
        // The name is trimmed, and when no OutlierMethodEntry is selected the method falls back to
        // the fixed mean-plus-N-standard-deviations key.
        var req = new AggregateRequest
        {
            Measures = _params.Selected,
            Groups = _groups.Selected,
            Statistic = s.Key,
            ParameterName = _name.Text.Trim(),
            RepeatDuplicates = _repeat.IsChecked == true,
            OutlierMethod = ((_outlierRule.SelectedItem as ComboBoxItem)?.Tag as OutlierMethodEntry)?.Key
                ?? "Mean ± N·Std. Dev.",
            OutlierN = n.Value
        };
        // Only a positive return closes the dialog with true; zero or a negative value keeps it
        // open.
        if (_ds.Aggregate(req) > 0)
        { DialogResult = true; }
    }

    // -- builders --

    private static UIElement LabeledColumn(string title, UIElement content, int col)
    {
        // The title is localized and sits above the content with a 4 px gap.
        var panel = new StackPanel()
        {
            Children = {
                new TextBlock { Text = Loc.T(title), FontWeight = FontWeights.SemiBold,
                                Margin = new Thickness(0, 0, 0, 4) },
                content
            }
        };
        // The column is set on the wrapping panel because the panel, not the content, becomes the
        // Grid child.
        Grid.SetColumn(panel, col);
        return panel;
    }

    private static UIElement Row(string label, UIElement field)
    {
        // The label column sizes to its text and the field takes the remaining star width; left
        // alignment stops the field stretching across that width.
        var grid = new Grid { Margin = new Thickness(0, 5, 0, 0) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var lbl = StratumControlBar.FormLabel(Loc.T(label));
        if (field is FrameworkElement fe) { fe.HorizontalAlignment = HorizontalAlignment.Left; }
        Grid.SetColumn(lbl, 0);
        Grid.SetColumn(field, 1);
        grid.Children.Add(lbl);
        grid.Children.Add(field);
        return grid;
    }

    /// <summary>
    /// Both change handlers funnel into Refresh, so any edit re-evaluates the dialog state.
    /// </summary>
    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    { Refresh(); }

    private void OnTextChanged(object sender, TextChangedEventArgs e)
    { Refresh(); }

    private string ColumnName(int i)
    { return _ds.ColumnNames[i]; }
}

/// <summary>
/// Saved aggregate settings: chosen columns, statistic, name, duplicate
/// handling and outlier rule.
/// </summary>
public sealed class AggregatePreset
{
    /// <summary>
    /// Both lists start empty rather than null, so a preset with no saved columns can be read
    /// without null checks.
    /// </summary>
    public List<int> Measures { get; set; } = new();
    public List<int> Groups { get; set; } = new();
    public string Statistic { get; set; } = "Mean";
    public string Name { get; set; } = "";
    public bool RepeatDuplicates { get; set; } = true;
    public string? OutlierMethod { get; set; }
    /// <summary>
    /// Null lets a preset carry no outlier count at all.
    /// </summary>
    public double? OutlierN { get; set; }
}
