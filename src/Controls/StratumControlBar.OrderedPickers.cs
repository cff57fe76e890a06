/*
 * Handlers for the control bar's popup chips. Each chip's toggle opens its popup and rebuilds its
 * rows, unless the toggle fires within the reopen guard after the last close. Closing the popup
 * records the tick, unchecks the toggle and runs CommitDrafts on the popup content. The ordered
 * column picker edits a staged copy of its selection while open and copies it back only on close.
 * The add-column chip and the choice chip act when a row is picked, and the point-labels chip
 * writes the chosen columns to the dataset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace StratumWin.Controls;

public sealed partial class StratumControlBar : Border
{
    public enum LiveChipFace
    {
        PlainSummary,
        TitleOverSummary,
        ValueUpDown,
    }

    private sealed partial class OrderedColumnPickerState
    {
        /// <summary>
        /// The Select All button and Ctrl+A share SelectAllFiltered, so both act the same way.
        /// </summary>
        internal void OnSelectAllClick(object sender, RoutedEventArgs e)
        {
            SelectAllFiltered();
        }

        /// <summary>
        /// Ctrl+A selects all filtered columns, except while the search box has focus and holds
        /// text. In that case the key is left unhandled and goes to the search box.
        /// </summary>
        internal void OnPopupKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.A || (Keyboard.Modifiers & ModifierKeys.Control) == 0) return;
            if (search.IsKeyboardFocusWithin && search.Text.Length > 0) return;
            SelectAllFiltered();
            e.Handled = true;
        }

        /// <summary>
        /// Copies staged into selection. When a selection is required and nothing is staged, one
        /// column is added first. The order of preference is the default column if it is present
        /// and not excluded, then the first non-excluded column whose type is not "date", then the
        /// first non-excluded column. For example, with columns [d (date), x], no default and no
        /// exclusions, x is chosen. If every column is excluded, staged stays empty.
        /// </summary>
        internal void CommitStaged()
        {
            if (requireSelection && staged.Count == 0 && columns.Count > 0)
            {
                ISet<string>? exRevert = excluded?.Invoke();
                string? fallback = requireSelectionDefault != null
                                   && columns.Contains(requireSelectionDefault)
                                   && (exRevert == null || !exRevert.Contains(requireSelectionDefault))
                    ? requireSelectionDefault
                    : columns.FirstOrDefault(c => (exRevert == null || !exRevert.Contains(c))
                                                  && owner.ColumnTypeResolver?.Invoke(c) != "date")
                      ?? columns.FirstOrDefault(c => exRevert == null || !exRevert.Contains(c));
                if (fallback != null) staged.Add(fallback);
            }
            // SequenceEqual is order-sensitive, so reordering the same columns also counts as a
            // change and fires onCommitted.
            if (!staged.SequenceEqual(selection))
            {
                selection.Clear();
                foreach (var column in staged) selection.Add(column);
                summary.Text = SummaryFor(selection);
                onCommitted();
            }
            // With an override set, the summary is refreshed even when the selection did not
            // change.
            if (summaryOverride != null)
                summary.Text = SummaryFor(selection);
        }

        internal void OnToggleChecked(object sender, RoutedEventArgs e)
        {
            // The tick difference is taken in int and then cast to uint, so the elapsed time stays
            // correct when Environment.TickCount wraps. A toggle within the guard period after a
            // close is undone instead of reopening.
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds)
            {
                toggle.IsChecked = false;
                return;
            }
            // Popup edits work on this copy, so selection is untouched until the popup closes and
            // CommitStaged runs.
            staged = new List<string>(selection);
            search.Text = "";
            Rebuild();
            UpdateCount();
            // Variable rows are built against the current exclusions. MatchesStaged marks the
            // variable that equals the staged list, and AdoptVariable installs one.
            FillVariableRows(variablesHost, toggle, columns, excluded?.Invoke(), false, maxSelections,
                MatchesStaged, AdoptVariable);
            if (accessory != null)
            {
                accessoryHost.Content = accessory();
                accessoryHost.Visibility = Visibility.Visible;
            }
            popup.IsOpen = true;
        }

        internal bool MatchesStaged(IReadOnlyList<string> cols) => staged.SequenceEqual(cols);

        /// <summary>
        /// Replaces the staged list with the variable's columns. Closing the popup raises Closed,
        /// so OnPopupClosed commits them.
        /// </summary>
        internal void AdoptVariable(Native.WorkflowColumnVariableDto variable)
        {
            staged = new List<string>(variable.Columns);
            popup.IsOpen = false;
        }

        /// <summary>
        /// Apply and Close both only close the popup, and either way the staged list is committed
        /// in OnPopupClosed.
        /// </summary>
        internal void OnApplyClick(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = false;
        }

        internal void OnCloseClick(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = false;
        }

        /// <summary>
        /// CommitDrafts runs on the popup content before CommitStaged compares staged with
        /// selection.
        /// </summary>
        internal void OnPopupClosed(object? sender, EventArgs e)
        {
            lastClosed = Environment.TickCount;
            toggle.IsChecked = false;
            CommitDrafts(popup.Child);
            CommitStaged();
        }

        internal void RefreshSummary()
        {
            summary.Text = SummaryFor(selection);
        }
    }

    /// <summary>
    /// A checkbox row for one column. The order of checking gives the order of the staged list,
    /// because newly checked columns are appended.
    /// </summary>
    private sealed class OrderedVariableRow
    {
        public CheckBox cb = null!;
        public string col = null!;
        public OrderedColumnPickerState owner = null!;

        internal void OnChecked(object sender, RoutedEventArgs e)
        {
            // At the cap the check is reverted and staged is left unchanged. For example, with cap
            // 2, staged [a, b] and c checked, the result is still [a, b].
            if (owner.maxSelections is int cap && owner.staged.Count >= cap)
            {
                cb.IsChecked = false;
                return;
            }
            if (!owner.staged.Contains(col))
                owner.staged.Add(col);
            owner.Rebuild();
            owner.UpdateCount();
        }

        internal void OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Removing a column that is not staged leaves the list unchanged.
            owner.staged.Remove(col);
            owner.UpdateCount();
            owner.Rebuild();
        }
    }

    /// <summary>
    /// Row builder for a PickerList. The NoneRow sentinel is matched by reference, and every other
    /// item is cast to a column name and built with the current atCap flag.
    /// </summary>
    private sealed class VariableRowFactory
    {
        public bool atCap;
        public OrderedColumnPickerState owner = null!;

        internal UIElement BuildRow(object item)
        {
            if (item != PickerList.NoneRow)
                return owner.BuildColumnRow((string)item, atCap);
            return owner.BuildNoneRow();
        }
    }

    private sealed class PointLabelsChip
    {
        public IReadOnlyList<string> names = null!;
        public Native.Dataset ds = null!;
        public string analysisId = null!;
        public Native.PointLabelsState state = null!;
        public List<string> selection = null!;
        public Action onChanged = null!;

        internal bool IsValidIndex(int i) => i >= 0 && i < names.Count;

        internal string NameAt(int i) => names[i];

        internal int ColumnIndexOf(string name) => ds.ColumnIndex(name);

        /// <summary>
        /// Names with no column index (-1) are dropped before the indices are written for this
        /// analysis, and then onChanged is raised.
        /// </summary>
        internal void Apply()
        {
            ds.SetPointLabels(analysisId,
                selection.Select(n => ds.ColumnIndex(n)).Where(i => i >= 0), "");
            onChanged();
        }

        /// <summary>
        /// Prefers the labels stored in the dataset and falls back to the state field when there
        /// are none.
        /// </summary>
        internal string Summary() => (ds.GetPointLabels(analysisId) ?? state).Summary;
    }

    private sealed class PointLabelsRows
    {
        public bool updating;
        public List<CheckBox> boxes = null!;
        public PointLabelsChip labels = null!;
    }

    private sealed class PointLabelsToken
    {
        public CheckBox cb = null!;
        public string token = null!;
        public PointLabelsRows rows = null!;

        /// <summary>
        /// The box is checked again whenever it is unchecked, except while rows.updating is set, so
        /// only code that sets that flag can clear it.
        /// </summary>
        internal void OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (!rows.updating)
                cb.IsChecked = true;
        }
    }

    private sealed class AddColumnChip
    {
        public Func<string, string> show = null!;
        public Popup popup = null!;
        public Action<string> onAdd = null!;
        public Func<IReadOnlyList<string>> columns = null!;
        public Func<string, string?>? labelResolver;
        public TextBox search = null!;
        public Func<string, string?>? typeResolver;
        public Func<string, string?>? levelResolver;
        public Func<string, IEnumerable<string>>? markerResolver;
        public PickerList listPanel = null!;
        public int lastClosed;
        public ToggleButton toggle = null!;

        internal UIElement BuildRow(string name)
        {
            string label = show(name);
            // The popup closes before onAdd runs. The raw name is passed as a second text only
            // when the shown label differs from it.
            return PickRow(label, false, () =>
            {
                popup.IsOpen = false;
                onAdd(name);
            }, label == name ? null : name, false);
        }

        /// <summary>
        /// Rebuilds the label resolver from the full column list and stores it in show, so rows
        /// built later use the same labels as the filter. A missing type resolver reports no type
        /// for every column, and the query is trimmed before filtering.
        /// </summary>
        internal void Refresh()
        {
            IReadOnlyList<string> all = columns();
            Func<string, string> labels = ColumnPickerLabels.Resolver(all, n => labelResolver?.Invoke(n) ?? n);
            show = labels;
            string query = search.Text?.Trim() ?? "";
            Func<string, string?> types = typeResolver ?? (_ => null);
            List<string> matches = ColumnFilterQuery.Filter(all, query, types, labels, levelResolver, markerResolver, true);
            listPanel.SetRows(matches.Cast<object>().ToList(), item => BuildRow((string)item));
        }

        internal void OnSearchChanged(object sender, TextChangedEventArgs e)
        {
            Refresh();
        }

        internal void OnToggleChecked(object sender, RoutedEventArgs e)
        {
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds)
            {
                toggle.IsChecked = false;
                return;
            }
            // The search is cleared before the refresh, so each opening starts with the full
            // column list.
            search.Text = "";
            Refresh();
            popup.IsOpen = true;
        }

        internal void OnCloseClick(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = false;
        }

        internal void OnPopupClosed(object? sender, EventArgs e)
        {
            lastClosed = Environment.TickCount;
            toggle.IsChecked = false;
            CommitDrafts(popup.Child);
        }
    }

    private sealed class ChoiceChip
    {
        public OwnedPopup popup = null!;
        public IList<string> items = null!;
        public int current;
        public TextBlock value = null!;
        public Action<int> onChange = null!;
        public Func<int, bool>? isDisabled;
        public PickerList listPanel = null!;
        public int lastClosed;
        public ToggleButton toggle = null!;

        /// <summary>
        /// The popup always closes. onChange fires only for an in-range index that differs from
        /// current, so with current 1, Choose(1) just closes.
        /// </summary>
        internal void Choose(int i)
        {
            popup.IsOpen = false;
            if (i < 0 || i >= items.Count || i == current) return;
            current = i;
            value.Text = items[i];
            onChange(i);
        }

        internal UIElement BuildRow(int idx)
        {
            return PickRow(items[idx], idx == current, () => Choose(idx), null,
                isDisabled != null && isDisabled(idx));
        }

        /// <summary>
        /// The rows are the indices 0 to Count − 1. The current index is marked selected, and
        /// isDisabled, when set, greys out individual rows.
        /// </summary>
        internal void Refresh()
        {
            var rows = new List<object>();
            for (int i = 0; i < items.Count; i++)
                rows.Add(i);
            listPanel.SetRows(rows, item => BuildRow((int)item));
        }

        internal void OnToggleChecked(object sender, RoutedEventArgs e)
        {
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds)
            {
                toggle.IsChecked = false;
                return;
            }
            Refresh();
            popup.IsOpen = true;
        }

        internal void OnCloseClick(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = false;
        }

        /// <summary>
        /// Only CommitDrafts runs here, because a choice takes effect at once in Choose.
        /// </summary>
        internal void OnPopupClosed(object? sender, EventArgs e)
        {
            lastClosed = Environment.TickCount;
            toggle.IsChecked = false;
            CommitDrafts(popup.Child);
        }
    }
}
