using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

// The filter pane's scope switch, and the refinements a filter rule cannot state: duplicates and a sample.
public sealed partial class OrganizePanel
{
    /// <summary>The Organize/Canvas toggle: the table's filter for every card, or this card's own.</summary>
    private UIElement ScopeSwitch()
    {
        var segments = DataDialogUi.Segmented("", new[] { "All Cards", "This Card" }, _thisCard ? 1 : 0, i =>
        {
            _thisCard = i == 1;
            // Choosing every card in the card-only pane opens the whole panel there.
            if (!_thisCard) _cardOnly = false;
            RebuildKeepingTab();
        });
        segments.Margin = new Thickness(0, 0, 0, 10);
        // Without a card that has a filter pane there is only the table's filter.
        segments.IsEnabled = _card.IsAvailable;
        return segments;
    }

    /// <summary>Drop duplicate rows and take a random sample of what the filter keeps.</summary>
    private UIElement RefineSection()
    {
        var stack = new StackPanel();
        var dedup = _state.dedup;
        stack.Children.Add(Toggle(Loc.T("Remove Duplicate Rows"), dedup.enabled, on => { dedup.enabled = on; CommitAndRebuild(); }));
        if (dedup.enabled)
        {
            stack.Children.Add(Caption(Loc.T("Rows are duplicates when they match in the checked columns, or in every column when none is checked.")));
            foreach (var column in _allColumns)
            {
                var name = column;
                var key = Toggle(name, dedup.keyColumns.Contains(name), on =>
                {
                    dedup.keyColumns.Remove(name);
                    if (on) dedup.keyColumns.Add(name);
                    Commit();
                });
                key.Margin = new Thickness(12, 1, 0, 1);
                stack.Children.Add(key);
            }
            stack.Children.Add(Toggle(Loc.T("Keep the Last Copy"), dedup.keepLast, on => { dedup.keepLast = on; Commit(); }));
        }

        var sample = _state.sample;
        var take = Toggle(Loc.T("Take a Random Sample"), sample.enabled, on => { sample.enabled = on; CommitAndRebuild(); });
        take.Margin = new Thickness(0, 10, 0, 4);
        stack.Children.Add(take);
        if (!sample.enabled) return stack;

        bool percent = sample.mode == "fraction";
        var size = new TextBox { Text = StatsFormat.FieldText(percent ? sample.value * 100 : sample.value), Width = 70, Margin = new Thickness(0, 0, 6, 0) };
        var said = Caption(SampleValueText());
        // A percentage is stored as a fraction of the rows.
        void ApplySize()
        {
            if (_loading || !StatsFormat.FieldIsValid(size.Text)) return;
            var typed = StatsFormat.FieldValue(size.Text, 0);
            sample.value = percent ? typed / 100 : typed;
            Commit();
            said.Text = SampleValueText();
        }
        size.LostFocus += (_, _) => ApplySize();
        size.KeyDown += (_, e) => { if (e.Key == Key.Enter) ApplySize(); };
        var mode = new ComboBox { MinWidth = 92 };
        mode.Items.Add(new ComboBoxItem { Content = Loc.T("Percent"), Tag = "fraction" });
        mode.Items.Add(new ComboBoxItem { Content = Loc.T("Rows"), Tag = "count" });
        mode.SelectedIndex = percent ? 0 : 1;
        mode.SelectionChanged += (_, _) =>
        {
            if (_loading) return;
            if (mode.SelectedItem is ComboBoxItem item) { sample.mode = (string)item.Tag!; CommitAndRebuild(); }
        };
        var sizeRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
        sizeRow.Children.Add(size);
        sizeRow.Children.Add(mode);
        stack.Children.Add(sizeRow);
        stack.Children.Add(said);

        // Stratified sampling takes the share from each level of the chosen column.
        var strata = new ComboBox { MinWidth = 140, HorizontalAlignment = HorizontalAlignment.Left };
        strata.Items.Add(new ComboBoxItem { Content = Loc.T("None"), Tag = null });
        foreach (var column in _allColumns) strata.Items.Add(new ComboBoxItem { Content = column, Tag = column });
        strata.SelectedIndex = Math.Max(0, _allColumns.IndexOf(sample.stratify ?? "") + 1);
        strata.SelectionChanged += (_, _) =>
        {
            if (_loading) return;
            if (strata.SelectedItem is ComboBoxItem item) { sample.stratify = item.Tag as string; Commit(); }
        };
        stack.Children.Add(new TextBlock { Text = Loc.T("Within each level of:"), Margin = new Thickness(0, 6, 0, 2) });
        stack.Children.Add(strata);

        // A new seed draws another sample of the same size.
        var again = SmallButton(Loc.T("Draw Again"));
        again.HorizontalAlignment = HorizontalAlignment.Left;
        again.Margin = new Thickness(0, 8, 0, 0);
        again.Click += (_, _) => { sample.seed++; Commit(); };
        stack.Children.Add(again);
        return stack;
    }

    /// <summary>A check box that reports its new state, silent while the panel loads.</summary>
    private CheckBox Toggle(string text, bool on, Action<bool> changed)
    {
        var box = new CheckBox { Content = text, IsChecked = on, Margin = new Thickness(0, 2, 0, 2) };
        box.Checked += (_, _) => { if (!_loading) changed(true); };
        box.Unchecked += (_, _) => { if (!_loading) changed(false); };
        return box;
    }
}
