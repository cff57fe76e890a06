using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>Choose which columns a column tool's setting goes to: a set of picked columns, or, when
/// the caller offers it, the whole file. The column the tool was opened on is always included.</summary>
internal sealed class ColumnApplyTargets : StackPanel
{
    private readonly Dataset _ds;
    private readonly int _pinned;
    private readonly Func<int, bool> _alreadySet;
    private readonly Func<IReadOnlyList<int>, int> _countReplaced;
    private readonly HashSet<int> _targets = new();
    private readonly Button _summary = new() { Padding = new Thickness(8, 1, 8, 1) };
    private readonly TextBlock _warn;
    private readonly System.Windows.Controls.Primitives.ToggleButton _nudge;
    private readonly TextBox _search = new() { Margin = new Thickness(0, 0, 0, 6) };
    private readonly StackPanel _list = new();
    private readonly Action<bool>? _onWholeFileChanged;
    private System.Windows.Controls.Primitives.Popup? _popup;

    /// <summary>True when the setting goes to the whole file rather than to the picked columns.
    /// Only offered when the caller supplies a whole-file callback.</summary>
    public bool WholeFile { get; private set; }
    /// <summary>
    /// A fresh sorted copy each time, so callers get a stable ascending order and cannot change the
    /// set.
    /// </summary>
    public IReadOnlyList<int> Targets => _targets.OrderBy(i => i).ToList();

    public ColumnApplyTargets(Dataset ds, int pinned, IEnumerable<int> seed,
        Func<int, bool> alreadySet, Func<IReadOnlyList<int>, int> countReplaced,
        Action<bool>? onWholeFileChanged = null)
    {
        _ds = ds; _pinned = pinned; _alreadySet = alreadySet; _countReplaced = countReplaced;
        _onWholeFileChanged = onWholeFileChanged;
        // The pinned column is added after the seed, so it is present even when the seed leaves it
        // out or is empty.
        foreach (var i in seed) _targets.Add(i);
        _targets.Add(pinned);

        Orientation = Orientation.Vertical;
        Margin = new Thickness(0, 6, 0, 0);

        // The target row: a label, the summary button that opens the picker, and the nudge.
        var targetRow = new StackPanel { Orientation = Orientation.Horizontal };
        targetRow.Children.Add(new TextBlock { Text = Loc.T("Apply to:"), FontWeight = FontWeights.SemiBold,
            FontSize = StratumTheme.BodySize, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0) });
        _summary.Click += (_, _) => OpenPicker();
        targetRow.Children.Add(_summary);
        _nudge = InfoButton.Make(Loc.T("This writes a separate rule into each column. The entire file states it once, and columns added later follow it."), null, false);
        _nudge.Margin = new Thickness(6, 0, 0, 0);
        targetRow.Children.Add(_nudge);
        Children.Add(targetRow);
        _warn = DataDialogUi.Readout("");
        _warn.Foreground = DataDialogUi.Orange;
        Children.Add(_warn);

        _search.TextChanged += (_, _) => RebuildList();

        Sync();
    }

    public void Refresh() => Sync();

    /// <summary>The engine decides how the summary reads (whole file, this column only, all columns,
    /// or a count); this only words it.</summary>
    private void Sync()
    {
        var v = _targets.Count;
        _summary.Content = EngineConstants.ColumnApplyScope(v, _ds.ColumnCount, WholeFile) switch
        {
            "wholeFile" => Loc.T("The entire file"),
            "thisColumnOnly" => Loc.T("This column only"),
            "allColumns" => Loc.T("All {0} columns", v),
            _ => Loc.T("{0} columns", v),
        };
        // The pinned column is left out of the replace count, so the warning counts only the other
        // columns Apply would overwrite.
        var replaced = _countReplaced(Targets.Where(i => i != _pinned).OrderBy(i => i).ToList());
        // The warning is hidden in whole-file mode, where no per-column settings are written.
        var show = replaced > 0 && !WholeFile;
        _warn.Text = show ? Loc.T("{0} of these already have a setting, which Apply replaces.", replaced) : "";
        _warn.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        // The whole-file suggestion needs a whole-file callback; without one the nudge stays
        // hidden.
        _nudge.Visibility = EngineConstants.ColumnApplySuggestsWholeFile(v, _ds.ColumnCount, WholeFile, _onWholeFileChanged != null) ? Visibility.Visible : Visibility.Collapsed;
    }

    private IEnumerable<int> Matches()
    {
        var q = (_search.Text ?? "").Trim();
        // A blank or all-space search lists every column in index order without calling the
        // engine.
        if (q.Length == 0) { for (var i = 0; i < _ds.ColumnCount; i++) yield return i; yield break; }
        var names = Enumerable.Range(0, _ds.ColumnCount).Select(c => _ds.ColumnNames[c]).ToList();
        var byName = ColumnFilterQuery.Matches(names, q);
        // A column matches on either its stored name or its label, each checked in one engine call
        // over the same index order.
        var byLabel = ColumnFilterQuery.Matches(names.Select(_ds.ColumnLabelFor).ToList(), q);
        for (var i = 0; i < names.Count; i++) if (byName[i] || byLabel[i]) yield return i;
    }

    /// <summary>The name the student sees for column <paramref name="i"/>.</summary>
    private string PickerName(int i)
        => _ds.ColumnLabelFor(_ds.ColumnNames[i]);

    private void RebuildList()
    {
        _list.Children.Clear();
        foreach (var c in Matches())
        {
            var col = c;
            var isPinned = col == _pinned;
            var cb = new CheckBox
            {
                Content = _alreadySet(col) ? PickerName(col) + "  •" : PickerName(col),
                IsChecked = _targets.Contains(col),
                IsEnabled = !isPinned,
                FontSize = StratumTheme.BodySize,
                Margin = new Thickness(0, 2, 0, 2),
            };
            if (_alreadySet(col)) cb.ToolTip = Loc.T("Already has a setting");
            cb.Checked += (_, _) => { _targets.Add(col); Sync(); };
            // The pinned guard backs up the disabled box, so the pinned column is never removed
            // from the targets.
            cb.Unchecked += (_, _) => { if (!isPinned) _targets.Remove(col); Sync(); };
            _list.Children.Add(cb);
        }
    }

    private void OpenPicker()
    {
        // The list is rebuilt on each open so the boxes reflect the current targets and search
        // text.
        RebuildList();
        var panel = new StackPanel { Margin = new Thickness(10), MinWidth = 260 };
        // With a file option the whole columnArea is disabled rather than hidden while the file is
        // chosen, so the column choice keeps its own targets.
        var columnArea = new StackPanel();
        if (_onWholeFileChanged != null)
        {
            var fileHeading = new RadioButton { Content = Loc.T("These columns"), GroupName = "applyScope", IsChecked = !WholeFile, Margin = new Thickness(0, 2, 0, 2) };
            var fileOption = new RadioButton { Content = Loc.T("The entire file"), GroupName = "applyScope", IsChecked = WholeFile, Margin = new Thickness(0, 2, 0, 6) };
            fileHeading.Checked += (_, _) => SetWholeFile(false, columnArea);
            fileOption.Checked += (_, _) => SetWholeFile(true, columnArea);
            panel.Children.Add(fileHeading);
            panel.Children.Add(fileOption);
            panel.Children.Add(new Separator { Margin = new Thickness(0, 0, 0, 6) });
        }
        // The search box and list come back from the previous popup before this one takes them.
        (_search.Parent as Panel)?.Children.Remove(_search);
        if (_list.Parent is ScrollViewer previous) previous.Content = null;
        columnArea.Children.Add(_search);
        columnArea.Children.Add(new ScrollViewer
        {
            MaxHeight = 260,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = _list,
        });
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
        var all = new Button { Content = Loc.T("Select All"), Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 6, 0) };
        // Only the columns matching the current search are added; the list and summary are then
        // rebuilt.
        all.Click += (_, _) => { foreach (var i in Matches().ToList()) _targets.Add(i); RebuildList(); Sync(); };
        var none = new Button { Content = Loc.T("None"), Padding = new Thickness(8, 2, 8, 2) };
        // None clears only the visible matches and never the pinned column.
        none.Click += (_, _) => { foreach (var i in Matches().ToList()) if (i != _pinned) _targets.Remove(i); RebuildList(); Sync(); };
        row.Children.Add(all); row.Children.Add(none);
        columnArea.Children.Add(row);
        // The area's enabled state follows the current mode each time the popup opens.
        columnArea.IsEnabled = !WholeFile;
        panel.Children.Add(columnArea);
        var done = new Button { Content = Loc.T("Done"), Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 8, 0, 0), IsDefault = false, HorizontalAlignment = HorizontalAlignment.Right };
        done.Click += (_, _) => { if (_popup != null) _popup.IsOpen = false; };
        panel.Children.Add(done);
        _popup = new System.Windows.Controls.Primitives.Popup { PlacementTarget = _summary, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom, StaysOpen = false, AllowsTransparency = true,
            Child = new Border { Background = Brushes.White, BorderBrush = DataDialogUi.Gray, BorderThickness = new Thickness(1), Child = panel } };
        // A popup sits in its own window, so the theme's body size has to reach it explicitly or its text opens at the system size.
        TextElement.SetFontSize(_popup.Child, StratumTheme.BodySize);
        _popup.IsOpen = true;
    }

    private void SetWholeFile(bool on, StackPanel columnArea)
    {
        // Returns early when the mode is unchanged, so the callback fires only on a real change.
        if (WholeFile == on) return;
        WholeFile = on;
        // The column choice stays as it was, so switching back restores it: disabling the controls
        // does not clear them.
        columnArea.IsEnabled = !on;
        Sync();
        _onWholeFileChanged?.Invoke(on);
    }
}
