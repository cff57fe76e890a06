/*
 * Builds the aggregate dialog in code: two check lists for measures and grouping columns side by
 * side, a statistic picker filled from the dataset's catalog, an outlier rule row, a name field
 * and a repeat option. Changes to any check, the statistic, N or the name all run Refresh, which
 * shows the outlier row and gates the Aggregate button. The catalog is read once, when the dialog
 * is built.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;

namespace StratumWin.Controls;

public sealed partial class AggregateDataDialog
{
    /// <summary>Measures on the left (with <paramref name="seed"/> checked), grouping columns on the
    /// right, then the statistic, its outlier rule, the new parameter's name and whether each group's
    /// result repeats on all its rows.</summary>
    public AggregateDataDialog(Dataset ds, IEnumerable<int> seed)
    {
        _ds = ds;
        _catalog = ds.AggregateCatalog();
        DataDialogUi.Dress(this, "Aggregate Data", 520);

        // The measures list starts with the seed columns checked, while the grouping list starts
        // with none. Both lists accept every column.
        _params = new ColumnCheckList(ds, _ => true, seed, 200);
        _groups = new ColumnCheckList(ds, _ => true, null, 200);
        var lists = new Grid();
        // Two equal star columns with a 12-pixel gap between them split the width evenly between
        // measures and grouping columns.
        lists.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        lists.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
        lists.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        lists.Children.Add(LabeledColumn("Measures", _params, 0));
        lists.Children.Add(LabeledColumn("Group by", _groups, 2));

        _stat = new ComboBox { MinWidth = 220 };
        foreach (var group in _catalog.Groups)
        {
            // Group headings are disabled and carry no Tag, so they cannot be chosen as a
            // statistic, and the fallback below skips them.
            if (group.Label.Length > 0)
                _stat.Items.Add(new ComboBoxItem { Content = group.Label, IsEnabled = false, FontWeight = FontWeights.SemiBold });
            foreach (var e in group.Stats) _stat.Items.Add(new ComboBoxItem { Content = e.Label, Tag = e });
        }
        _outlierRule = new ComboBox { MinWidth = 180 };
        foreach (var m in _catalog.OutlierMethods) _outlierRule.Items.Add(new ComboBoxItem { Content = m.Label, Tag = m });
        // The first outlier method is the default, if the catalog offers any.
        if (_outlierRule.Items.Count > 0) _outlierRule.SelectedIndex = 0;
        _outlierN = new TextBox { Width = 60, Margin = new Thickness(6, 0, 0, 0),
            Text = StatsFormat.FieldTextExact(AggregateOutlierRule.DefaultN) };
        _outlierRow = new StackPanel { Orientation = Orientation.Horizontal };
        _outlierRow.Children.Add(_outlierRule);
        _outlierRow.Children.Add(new TextBlock { Text = "N", Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
        _outlierRow.Children.Add(_outlierN);
        _name = new TextBox { Width = 220 };
        _nameHint = DataDialogUi.Readout(Loc.T("The name of the new column of parameters."));
        _repeat = new CheckBox { Content = Loc.T("Repeat each group's result on all of its rows"), IsChecked = true, Margin = new Thickness(0, 8, 0, 0) };

        var body = DataDialogUi.Body();
        body.Children.Add(DataDialogUi.Header("Aggregate Data"));
        body.Children.Add(lists);
        body.Children.Add(Row("Statistic:", _stat));
        body.Children.Add(Row("Outlier rule:", _outlierRow));
        body.Children.Add(Row("Parameter name:", _name));
        body.Children.Add(_nameHint);
        body.Children.Add(_repeat);
        body.Children.Add(DataDialogUi.Buttons(this, "Aggregate", Apply, out var add));
        _add = add;
        Content = body;

        _stat.SelectionChanged += OnSelectionChanged;
        _outlierN.TextChanged += OnTextChanged;
        _name.TextChanged += OnTextChanged;
        // Checking or unchecking any column in either list reruns Refresh.
        DataDialogUi.OnChecks(lists, Refresh);
        SelectStatByKey("Mean");
        // If the catalog has no "Mean", the first real statistic is chosen, skipping the headings.
        if (_stat.SelectedItem == null) _stat.SelectedItem = _stat.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag is AggStatEntry);
        // Sets the initial visibility and button state for the defaults chosen above.
        Refresh();
    }

    /// <summary>Shows the outlier rule only for the outlier statistic, and enables Aggregate once a
    /// statistic, a measure and a grouping column are chosen.</summary>
    private void Refresh()
    {
        var s = SelectedStat;
        bool outlier = s?.Key == "Outlier";
        // Hides the whole labelled row, the parent built by Row, rather than just the controls
        // inside it.
        if (_outlierRow.Parent is UIElement row) row.Visibility = outlier ? Visibility.Visible : Visibility.Collapsed;
        // The name and N fields do not gate the button here. _add is null until the buttons have
        // been built.
        if (_add != null) _add.IsEnabled = s != null && _params.Any && _groups.Any;
    }
}
