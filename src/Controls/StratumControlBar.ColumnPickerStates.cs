/*
 * Holds the state objects behind the control bar's pickers: a percent slider with a typed box,
 * segmented choice rows, the variable list, and two column pickers, one for an unordered set and
 * one for an ordered list. The column pickers edit a staged copy, never the live selection.
 * Opening the toggle copies the selection into staged. Row checkboxes and select-all change staged
 * and call Rebuild to redraw the filtered list. Closing the popup flushes drafts, commits staged
 * back and fires onCommitted. A tick-count guard undoes a toggle check that arrives just after a
 * close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

public sealed partial class StratumControlBar : Border
{
    private sealed partial class PercentSliderState
    {
        /// <summary>
        /// Parses the typed draft against the slider's minimum and maximum through
        /// StatsFormat.CommittedPercentDraft; a null result leaves the slider unchanged.
        /// </summary>
        internal void CommitTyped()
        {
            var draft = StatsFormat.CommittedPercentDraft(typed, slider.Value, slider.Minimum, slider.Maximum);
            if (draft is { } committed)
                slider.Value = committed;
            // Runs even when the draft was rejected, so the box is rewritten to the slider's
            // current value instead of keeping bad text.
            ShowValue(slider.Value);
        }

        /// <summary>
        /// Only shows the value and notifies onShown; committing happens in Commit or
        /// CommitIfStandalone.
        /// </summary>
        internal void OnValueChanged(object a, RoutedPropertyChangedEventArgs<double> e)
        {
            ShowValue(e.NewValue);
            onShown?.Invoke(e.NewValue);
        }

        /// <summary>
        /// Inside a popup the value is not committed here. Outside one, every value is committed at
        /// once and recorded in committed, so a later Commit with the same value does nothing.
        /// </summary>
        internal void CommitIfStandalone(double v)
        {
            if (inPopup)
                return;
            committed = v;
            onChange(v);
        }

        internal void OnKeyDown(object a, KeyEventArgs e)
        {
            // Enter commits the typed text and marks the key handled so it goes no further.
            if (e.Key != Key.Enter)
                return;
            CommitTyped();
            e.Handled = true;
        }

        internal void OnLostFocus(object a, RoutedEventArgs b)
        {
            // Leaving the box commits only outside a popup.
            if (!inPopup)
                CommitTyped();
        }

        internal void OnLoaded(object a, RoutedEventArgs b)
        {
            // inPopup is set only when the row loads, so until then it keeps its earlier value.
            inPopup = InPopup(row);
        }

        /// <summary>
        /// Applies typed text first, then calls onChange only if the slider moved by at least 1e-12
        /// from the last committed value; committed 0.5 and slider 0.5 gives no callback.
        /// </summary>
        internal void Commit()
        {
            CommitTyped();
            if (Math.Abs(slider.Value - committed) < 1e-12)
                return;
            committed = slider.Value;
            onChange(committed);
        }
    }

    /// <summary>
    /// Shared by the buttons of one segmented row: the current index and the callback they report
    /// to.
    /// </summary>
    private sealed class ChoiceRow
    {
        public int selected;

        public Action<int> onPick;
    }

    private sealed class ChoiceButton
    {
        public int idx;

        public ChoiceRow row;

        internal void OnClick(object a, RoutedEventArgs b)
        {
            // Clicking the already-selected index does nothing; the row's selected index is not
            // changed here.
            if (idx != row.selected)
                row.onPick(idx);
        }
    }

    // ---- The variable picker -------------------------------------------------
    private sealed class VariableRows
    {
        /// <summary>
        /// The columns this picker offers; any variable reaching outside them is refused.
        /// </summary>
        public HashSet<string> here;

        public bool single;

        public ISet<string> excluded;

        public int? maxSelections;

        public ColumnVariables vars;

        public Action<WorkflowColumnVariableDto> pick;

        /// <summary>
        /// Returns a localized reason the variable cannot be used, or null when it can. Checks run
        /// in order: stray columns (listed by name), then the one-column rule, then exclusions and
        /// cap. With here {a,b} and columns [a,c] the message lists c.
        /// </summary>
        internal string WhyNot(WorkflowColumnVariableDto v)
        {
            List<string> strays = v.Columns.Where(c => !here.Contains(c)).ToList();
            if (strays.Count > 0)
                return Loc.Fill("Picks columns this picker does not take: %@",
                    string.Join(", ", strays));
            if (single && v.Columns.Count != 1)
                return Loc.T("Picks more than one column");
            // && binds tighter than ||, so either an excluded column or a column count above the
            // cap refuses the variable.
            if (excluded != null && v.Columns.Any(excluded.Contains)
                || maxSelections is { } cap && v.Columns.Count > cap)
                return Loc.T("Picks columns this picker cannot take here");
            return null;
        }
    }

    private sealed class VariableRow
    {
        public WorkflowColumnVariableDto v;

        public string why;

        public VariableRows rows;

        /// <summary>
        /// A variable with a reason set is inert. Otherwise the choice is recorded in vars before
        /// the variable is handed to pick.
        /// </summary>
        internal void Choose()
        {
            if (why != null)
                return;
            rows.vars.Chose(v.Name);
            rows.pick(v);
        }
    }

    private sealed class ClickHandler
    {
        public Action onClick;

        internal void OnClick(object a, RoutedEventArgs b)
        {
            onClick();
        }
    }

    // ---- The column picker ---------------------------------------------------
    private sealed class ColumnPickerState
    {
        /// <summary>
        /// Maps a column key to its display label; LabelFor falls back to the key when this is
        /// null.
        /// </summary>
        public Func<string, string> columnLabelResolver;

        public Func<string, string> showResolver;

        public string noneText;

        public bool summaryShowsCount;

        public TextBlock countText;

        /// <summary>
        /// Working copy edited while the popup is open. It is replaced on each open and copied into
        /// selection only by Commit.
        /// </summary>
        public HashSet<string> staged;

        public int? maxSelections;

        public bool single;

        public Popup popup;

        public bool keysAreIdentifiers;

        public bool requireSelection;

        public ColumnPickerRowChoice rowChoice;

        /// <summary>
        /// Per-column row choices picked in the popup, keyed by column; applied only through
        /// rowChoice.Commit.
        /// </summary>
        public Dictionary<string, int> stagedChoices;

        public IReadOnlyList<string> columns;

        /// <summary>
        /// The committed set. Commit rewrites it in place, so holders of the same instance see the
        /// change.
        /// </summary>
        public ISet<string> selection;

        public TextBox search;

        public Func<string, string> columnTypeResolver;

        public Func<string, string> columnLevelResolver;

        public Func<string, IEnumerable<string>> columnMarkerResolver;

        public Func<ISet<string>> excluded;

        public bool allowNone;

        public PickerList listPanel;

        public Button selectAll;

        public Func<string> requireSelectionDefaultNow;

        public string requireSelectionDefault;

        public TextBlock summary;

        public Action onCommitted;

        /// <summary>
        /// Environment.TickCount at the last popup close, read by the reopen guard.
        /// </summary>
        public int lastClosed;

        public ToggleButton toggle;

        public StackPanel variablesHost;

        /// <summary>
        /// Both callbacks are created on the first open and reused afterwards.
        /// </summary>
        public Func<IReadOnlyList<string>, bool> matchesStaged;

        public Action<WorkflowColumnVariableDto> pickVariable;

        internal string LabelFor(string n)
        {
            return columnLabelResolver?.Invoke(n) ?? n;
        }

        internal string Show(string name)
        {
            return showResolver(name);
        }

        internal string SummaryFor(ISet<string> s)
        {
            // Delegates to ColumnPickerLabels.Summary, passing the count formatter and the
            // "Multiple" text.
            return ColumnPickerLabels.Summary(s.ToList(), noneText, Show, summaryShowsCount,
                n => Loc.Fill("%lld selected", n), Loc.T("Multiple"));
        }

        internal void UpdateCount()
        {
            countText.Text = SelectedCountText(staged.Count, maxSelections);
        }

        internal UIElement BuildNoneRow()
        {
            // In single mode the None row clears staged and closes the popup; the close then
            // commits the empty set through OnPopupClosed.
            if (single)
                return PickRow(noneText, staged.Count == 0, () =>
                {
                    staged.Clear();
                    popup.IsOpen = false;
                });
            var none = new CheckBox { Content = noneText, IsChecked = staged.Count == 0 };
            none.FontSize = StratumTheme.BodySize;
            none.Margin = new Thickness(0, 2, 0, 2);
            // Only checking clears the selection; unchecking None has no handler.
            none.Checked += (_, _) =>
            {
                staged.Clear();
                Rebuild();
                UpdateCount();
            };
            return none;
        }

        internal UIElement BuildColumnRow(string col, bool atCap)
        {
            bool checkedNow = staged.Contains(col);
            string shown = Show(col);
            // The raw key is shown as a second line only when keys are not identifiers and the
            // label differs from the key.
            string underlying = keysAreIdentifiers || shown == col ? null : col;
            if (single)
                return PickRow(shown, checkedNow, () =>
                {
                    staged.Clear();
                    staged.Add(col);
                    popup.IsOpen = false;
                }, underlying);
            object content = shown;
            if (underlying != null)
                content = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    Children =
                    {
                        new TextBlock { Text = shown, FontSize = StratumTheme.BodySize,
                            TextWrapping = TextWrapping.Wrap },
                        new TextBlock { Text = underlying, FontSize = StratumTheme.CaptionSize,
                            Foreground = StratumControlBar.Secondary, TextTrimming = TextTrimming.CharacterEllipsis },
                    },
                };
            var cb = new CheckBox { Content = content, IsChecked = checkedNow };
            cb.FontSize = StratumTheme.BodySize;
            cb.Margin = new Thickness(0, 2, 0, 2);
            // At the cap, unchecked rows are disabled but checked ones stay enabled so they can
            // still be removed.
            cb.IsEnabled = checkedNow || !atCap;
            cb.Checked += (_, _) =>
            {
                // Rechecks the cap at click time and reverts the box if staged is already full.
                if (maxSelections is { } cap && staged.Count >= cap)
                {
                    cb.IsChecked = false;
                    return;
                }
                staged.Add(col);
                Rebuild();
                UpdateCount();
            };
            cb.Unchecked += (_, _) =>
            {
                staged.Remove(col);
                UpdateCount();
                // With requireSelection, unchecking the last column updates the count but leaves
                // the list as drawn.
                if (!requireSelection || staged.Count > 0)
                    Rebuild();
            };
            // A segmented control is added only to checked rows when a rowChoice exists. Its value
            // comes from stagedChoices first, else rowChoice.Value. A null value means no control.
            if (!checkedNow || rowChoice is null)
                return cb;
            var vc = stagedChoices.TryGetValue(col, out int stg) ? stg
                : rowChoice.Value(col);
            if (vc is not { } choice)
                return cb;
            var seg = DataDialogUi.Segmented(null, rowChoice.Labels.ToList(), choice,
                i => stagedChoices[col] = i);
            seg.Margin = new Thickness(8, 0, 4, 0);
            var dock = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(seg, Dock.Right);
            dock.Children.Add(seg);
            dock.Children.Add(cb);
            return dock;
        }

        internal void Rebuild()
        {
            // atCap is computed once per rebuild and passed to every row, so each row's enabled
            // state reflects the count at this moment.
            bool atCap = maxSelections.HasValue && staged.Count >= maxSelections.GetValueOrDefault();
            // Rows are drawn from the offerable pool, then filtered by the search text, then
            // stripped of blocked columns.
            var pool = ColumnFilterQuery.Offerable(columns, selection);
            var filtered = ColumnFilterQuery.Filter(pool, search.Text, columnTypeResolver ?? (_ => null),
                Show, columnLevelResolver, columnMarkerResolver, keysAreIdentifiers == false);
            var blocked = excluded?.Invoke() ?? null;
            var rows = new List<object>();
            // The None row appears in single mode only with allowNone. In multi mode it also
            // appears with requireSelection.
            if (single ? allowNone : allowNone || requireSelection)
                rows.Add(PickerList.NoneRow);
            foreach (var col in filtered)
            {
                if (blocked != null && blocked.Contains(col))
                    continue;
                rows.Add(col);
            }
            listPanel.SetRows(rows, item =>
                item == PickerList.NoneRow ? BuildNoneRow() : BuildColumnRow((string)item, atCap));
            // Select all is enabled only when at least one filtered, unblocked column could still
            // be added under the cap.
            selectAll.IsEnabled = ColumnFilterQuery.SelectAllAdditions(
                filtered, staged, blocked, maxSelections).Count > 0;
        }

        internal void OnSearchChanged(object a, TextChangedEventArgs b)
        {
            Rebuild();
        }

        internal void SelectAllFiltered()
        {
            // Filters the full column list rather than the offerable pool, then adds only the
            // additions SelectAllAdditions allows.
            foreach (var col in ColumnFilterQuery.SelectAllAdditions(ColumnFilterQuery.Filter(
                         columns, search.Text, columnTypeResolver ?? (_ => null), Show,
                         columnLevelResolver, columnMarkerResolver,
                         matchNames: true),
                     staged, excluded?.Invoke(), maxSelections))
                staged.Add(col);
            Rebuild();
            UpdateCount();
        }

        internal void OnSelectAllClick(object a, RoutedEventArgs b)
        {
            SelectAllFiltered();
        }

        internal void OnKeyDown(object a, KeyEventArgs e)
        {
            // Ctrl+A selects all filtered columns unless the search box has focus and text, where
            // it is left to select that text.
            if (e.Key != Key.A || (Keyboard.Modifiers & ModifierKeys.Control) == 0)
                return;
            if (search.IsKeyboardFocusWithin && search.Text.Length > 0)
                return;
            SelectAllFiltered();
            e.Handled = true;
        }

        internal void Commit()
        {
            // When a selection is required and nothing is staged, one column is staged. The live
            // default function wins over the stored default, and is used if present and not
            // excluded. Otherwise the first non-excluded non-date column is staged, then any
            // non-excluded one. With columns [when(date), price] and no default, price is picked.
            if (requireSelection && staged.Count == 0 && columns.Count > 0)
            {
                var exRevert = excluded?.Invoke();
                bool valid(string c) => columns.Contains(c)
                    && (exRevert == null || !exRevert.Contains(c));
                string seed = requireSelectionDefaultNow != null ? requireSelectionDefaultNow()
                    : requireSelectionDefault;
                bool notDate(string c) => (exRevert == null || !exRevert.Contains(c))
                    && columnTypeResolver?.Invoke(c) != "date";
                string pick = seed is { } s && valid(s) ? s : columns.FirstOrDefault(notDate)
                    ?? columns.FirstOrDefault(c => exRevert == null || !exRevert.Contains(c));
                if (pick != null)
                    staged.Add(pick);
            }
            if (rowChoice is not null)
            {
                // Choices for columns that are no longer staged are dropped.
                var afterStaged = stagedChoices
                    .Where(kv => staged.Contains(kv.Key))
                    .ToDictionary(kv => kv.Key, kv => kv.Value);
                // Nothing is committed when the set is unchanged and no row choice was edited.
                if (staged.SetEquals(selection) && afterStaged.Count == 0)
                    return;
                summary.Text = SummaryFor(staged);
                // In this mode rowChoice.Commit applies the result and selection is not written
                // here.
                rowChoice.Commit(staged, afterStaged);
                onCommitted();
                return;
            }
            // The plain path copies staged into selection and notifies only when the two sets
            // differ.
            if (!staged.SetEquals(selection))
            {
                selection.Clear();
                foreach (var col in staged)
                    selection.Add(col);
                summary.Text = SummaryFor(selection);
                onCommitted();
            }
        }

        internal void OnToggleChecked(object a, RoutedEventArgs b)
        {
            // The unsigned difference survives TickCount wraparound: lastClosed int.MaxValue-10
            // and now int.MinValue+5 give 16.
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds)
            {
                toggle.IsChecked = false;
                return;
            }
            // Each open restarts from the committed selection with no choice drafts and an empty
            // search.
            staged = new HashSet<string>(selection);
            stagedChoices.Clear();
            search.Text = "";
            Rebuild();
            UpdateCount();
            StratumControlBar.FillVariableRows(variablesHost, toggle, columns,
                excluded?.Invoke(), single, maxSelections, matchesStaged ??= cols => staged.SetEquals(cols),
                pickVariable ??= v =>
                {
                    // Picking a variable replaces staged outright and closes the popup, which
                    // commits it.
                    staged = new HashSet<string>(v.Columns);
                    popup.IsOpen = false;
                });
            popup.IsOpen = true;
        }

        internal void OnDoneClick(object a, RoutedEventArgs b)
        {
            popup.IsOpen = false;
        }

        internal void OnDismiss(object a, RoutedEventArgs b)
        {
            popup.IsOpen = false;
        }

        internal void OnPopupClosed(object a, EventArgs b)
        {
            // Records the close time for the reopen guard and unchecks the toggle.
            lastClosed = Environment.TickCount;
            toggle.IsChecked = false;
            // Drafts inside the popup are flushed before Commit reads staged.
            StratumControlBar.CommitDrafts(popup.Child);
            Commit();
        }

        internal void RefreshSummary()
        {
            summary.Text = SummaryFor(selection);
        }
    }

    // ---- The column picker ---------------------------------------------------
    private sealed partial class OrderedColumnPickerState
    {
        /// <summary>
        /// Supplies the label, type, level and marker resolvers used by this picker.
        /// </summary>
        public StratumControlBar owner;

        public Func<string, string> showResolver2;

        public Func<string> summaryOverride;

        public TextBlock countText;

        /// <summary>
        /// Order is pick order; a column's index gives its rank badge.
        /// </summary>
        public List<string> staged;

        public int? maxSelections;

        public IReadOnlyList<string> columns;

        public IList<string> selection;

        public TextBox search;

        public Func<ISet<string>> excluded;

        public bool allowNone;

        public bool requireSelection;

        public PickerList listPanel;

        public Button selectAll;

        public string requireSelectionDefault;

        public TextBlock summary;

        public Action onCommitted;

        public int lastClosed;

        public ToggleButton toggle;

        public StackPanel variablesHost;

        public Popup popup;

        public Func<UIElement> accessory;

        public ContentControl accessoryHost;

        public Func<IReadOnlyList<string>, bool> matchesStaged;

        public Action<WorkflowColumnVariableDto> pickVariable;

        internal string LabelFor(string n)
        {
            return owner.ColumnLabelResolver?.Invoke(n) ?? n;
        }

        internal string Show(string name)
        {
            return showResolver2(name);
        }

        internal string SummaryFor(IList<string> s)
        {
            // A summary override, when set, replaces the joined names entirely.
            if (summaryOverride != null)
                return summaryOverride();
            return s.Count > 0 ? string.Join(", ", s.Select(Show)) : Loc.T("None");
        }

        internal void UpdateCount()
        {
            countText.Text = SelectedCountText(staged.Count, maxSelections);
        }

        /// <summary>
        /// There is no single mode here, so the None row is always a checkbox.
        /// </summary>
        internal UIElement BuildNoneRow()
        {
            var none = new CheckBox { Content = Loc.T("None"), IsChecked = staged.Count == 0 };
            none.FontSize = StratumTheme.BodySize;
            none.Margin = new Thickness(0, 2, 0, 2);
            none.Checked += (_, _) =>
            {
                staged.Clear();
                Rebuild();
                UpdateCount();
            };
            return none;
        }

        internal UIElement BuildColumnRow(string col, bool atCap)
        {
            // Rank comes from list position; the third column picked shows a badge of "3".
            int rank = staged.IndexOf(col);
            bool checkedNow = rank >= 0;
            string shown = Show(col);
            string underlying = shown == col ? null : col;
            var content = new DockPanel { LastChildFill = true };
            var badge = new TextBlock
            {
                Text = checkedNow ? (rank + 1).ToString() : "",
                Width = 18,
                TextAlignment = TextAlignment.Right,
                FontSize = StratumTheme.CaptionSize,
                Foreground = StratumControlBar.Secondary,
                VerticalAlignment = VerticalAlignment.Center,
            };
            DockPanel.SetDock(badge, Dock.Right);
            content.Children.Add(badge);
            if (underlying == null)
                content.Children.Add(new TextBlock
                {
                    Text = shown, FontSize = StratumTheme.BodySize,
                    TextWrapping = TextWrapping.Wrap,
                });
            else
            {
                var name = new StackPanel { Orientation = Orientation.Vertical };
                name.Children.Add(new TextBlock
                {
                    Text = shown, FontSize = StratumTheme.BodySize,
                    TextWrapping = TextWrapping.Wrap,
                });
                name.Children.Add(new TextBlock
                {
                    Text = underlying, FontSize = StratumTheme.CaptionSize,
                    Foreground = StratumControlBar.Secondary, TextTrimming = TextTrimming.CharacterEllipsis,
                });
                content.Children.Add(name);
            }
            var cb = new CheckBox { Content = content, IsChecked = checkedNow };
            cb.FontSize = StratumTheme.BodySize;
            cb.Margin = new Thickness(0, 2, 0, 2);
            cb.IsEnabled = checkedNow || !atCap;
            cb.Checked += (_, _) =>
            {
                if (maxSelections is { } cap && staged.Count >= cap)
                {
                    cb.IsChecked = false;
                    return;
                }
                // A List allows duplicates, so the column is added only if absent.
                if (!staged.Contains(col))
                    staged.Add(col);
                Rebuild();
                UpdateCount();
            };
            // Removing a column shifts later ranks down, so the list is always rebuilt to redraw
            // their badges.
            cb.Unchecked += (_, _) =>
            {
                staged.Remove(col);
                UpdateCount();
                Rebuild();
            };
            return cb;
        }

        internal void Rebuild()
        {
            // Same steps as the unordered picker, but name matching is always on and the None row
            // follows allowNone or requireSelection.
            bool atCap = maxSelections.HasValue && staged.Count >= maxSelections.GetValueOrDefault();
            var pool = ColumnFilterQuery.Offerable(columns, selection);
            var filtered = ColumnFilterQuery.Filter(pool, search.Text,
                owner.ColumnTypeResolver ?? (_ => null), Show,
                owner.ColumnLevelResolver, owner.ColumnMarkerResolver, matchNames: true);
            var blocked = excluded?.Invoke() ?? null;
            var rows = new List<object>();
            if (allowNone || requireSelection)
                rows.Add(PickerList.NoneRow);
            foreach (var col in filtered)
            {
                if (blocked != null && blocked.Contains(col))
                    continue;
                rows.Add(col);
            }
            listPanel.SetRows(rows, item =>
                item == PickerList.NoneRow ? BuildNoneRow() : BuildColumnRow((string)item, atCap));
            selectAll.IsEnabled = ColumnFilterQuery.SelectAllAdditions(
                filtered, new HashSet<string>(staged), blocked, maxSelections).Count > 0;
        }

        internal void OnSearchChanged(object a, TextChangedEventArgs b)
        {
            Rebuild();
        }

        internal void SelectAllFiltered()
        {
            // Additions are appended after the existing picks, in the order SelectAllAdditions
            // yields them, so earlier ranks keep their numbers.
            foreach (var col in ColumnFilterQuery.SelectAllAdditions(ColumnFilterQuery.Filter(
                         columns, search.Text, owner.ColumnTypeResolver ?? (_ => null), Show,
                         owner.ColumnLevelResolver, owner.ColumnMarkerResolver,
                         matchNames: true),
                     new HashSet<string>(staged), excluded?.Invoke(), maxSelections))
                staged.Add(col);
            Rebuild();
            UpdateCount();
        }
    }
}
