/*
 * Builds the dropdown popovers behind the control bar's header chips. Each factory fills a
 * ToggleButton with a value label and a caret, and attaches an OwnedPopup with StaysOpen off. A
 * click opens the popup with freshly built content, and unchecking the toggle closes it. When the
 * popup closes, the factory records the tick count, unchecks the toggle and runs CommitDrafts on
 * the popup's child. A reopen guard compares Environment.TickCount against that close time, so the
 * click that dismissed a popup does not immediately reopen it. The summary-statistics picker also
 * keeps per-opening session state, level-text drafts and the set of expanded groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;
using MediaColors = System.Windows.Media.Colors;

namespace StratumWin.Controls;

/// <summary>The single settings bar at the top of the workspace.</summary>
public sealed partial class StratumControlBar : Border
{
    /// <summary>
    /// An entry for MakeActionPopover: Disabled is called again each time the list is built, and
    /// Perform is queued on the dispatcher only after the popup has closed.
    /// </summary>
    public sealed record MenuAction(string Title, Func<bool> Disabled, Action Perform);

    /// <summary>A transparent bar button with a localized label.</summary>
    private static Button Btn(string label) => new()
    {
        Content = Loc.T(label),
        Background = Brushes.Transparent,
        Padding = new Thickness(12, 8, 12, 9),
    };

    /// <summary>An owned popover anchored under a header button, shown on click
    /// regardless of focus state. <paramref name="buildContent"/> is invoked at open so
    /// the panel (with its live checkboxes) is always current.</summary>
    private static TextBlock MakeChipPopoverPanel(
        ToggleButton toggle,
        Func<FrameworkElement> buildContent,
        Func<string> summary,
        out Action render,
        out Action renderDeferred)
    {
        // The returned label; its text comes from summary() on open, on close and on every render.
        var value = new TextBlock { FontSize = StratumTheme.BodySize, Foreground = Ink, VerticalAlignment = VerticalAlignment.Center };
        DockPanel.SetDock(value, Dock.Left);

        var caret = new TextBlock
        {
            Text = "▾",
            FontSize = StratumTheme.CaptionSize,
            Foreground = Secondary,
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        DockPanel.SetDock(caret, Dock.Right);

        // A fixed 150-wide panel with LastChildFill off keeps the value at the left and the caret
        // pinned at the right, whatever the label length.
        var inner = new DockPanel { LastChildFill = false, Width = 150 };
        inner.Children.Add(value);
        inner.Children.Add(caret);

        toggle.Content = inner;

        var popup = new OwnedPopup
        {
            StaysOpen = false,
        };

        // Close time for this chip only, in Environment.TickCount milliseconds; each factory call
        // captures its own copy.
        int lastClosed = 0;
        toggle.Click += (_, _) =>
        {
            // The unsigned cast keeps the elapsed time right when TickCount wraps. For example,
            // lastClosed = int.MaxValue - 10 and TickCount = int.MinValue + 5 give 16. A click
            // that arrives within the guard window after Closed is taken as the click that
            // dismissed the popup, so the toggle is reset and nothing opens.
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds) { toggle.IsChecked = false; return; }
            // Content is rebuilt on every open, so its checkboxes reflect current data rather than
            // the last opening.
            popup.Child = PopoverHost(buildContent());
            value.Text = summary();
            popup.IsOpen = true;
        };

        // When Closed sets IsChecked to false, this handler runs again but only sets IsOpen to
        // false on an already closed popup.
        toggle.Unchecked += (_, _) =>
        {
            popup.IsOpen = false;
        };

        popup.Closed += (_, _) =>
        {
            lastClosed = Environment.TickCount;
            toggle.IsChecked = false;
            // Drafts are committed before summary() is read, so the label reflects edits made
            // inside the popover.
            CommitDrafts(popup.Child);
            value.Text = summary();
        };

        // Rebuild the open popover from current data, then refresh the label.
        void RenderIfOpen()
        {
            // Drafts in the old child are committed before it is replaced; otherwise edits typed
            // into the open tree would be discarded by the rebuild.
            if (popup.IsOpen)
            {
                CommitDrafts(popup.Child);
                popup.Child = PopoverHost(buildContent());
            }
            value.Text = summary();
        }
        // render only refreshes the label. renderDeferred queues RenderIfOpen at Background
        // priority, so it runs after pending higher-priority dispatcher work.
        render = () => value.Text = summary();
        renderDeferred = () => toggle.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)RenderIfOpen);

        return value;
    }

    /// <summary>An owned popover holding a flat list of dispatchable actions. It closes
    /// on every activation and dispatches only after the popup is closed.</summary>
    private static void MakeActionPopover(
        ToggleButton toggle, IReadOnlyList<MenuAction> actions)
    {
        // Focus-independent reachability: some action in the group can dispatch now.
        toggle.IsEnabled = actions.Any(a => !a.Disabled());

        // Assigned at 141; the row Click handlers capture this variable, and no row can be clicked
        // before the popup exists.
        OwnedPopup popup = null!;

        FrameworkElement Build()
        {
            var column = new StackPanel { Margin = new Thickness(0, 4, 0, 4), MinWidth = 200 };
            foreach (var action in actions)
            {
                // Evaluated per build: a disabled action still gets a row, but that row is
                // disabled and drawn at 0.4 opacity.
                var disabled = action.Disabled();
                var row = new Button
                {
                    Content = Loc.T(action.Title),
                    FontSize = StratumTheme.BodySize,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(12, 6, 12, 6),
                    BorderThickness = new Thickness(0),
                    Background = Brushes.Transparent,
                    IsEnabled = !disabled,
                    Opacity = disabled ? 0.4 : 1,
                };
                // Copied into a local so each row's handler queues its own action.
                var perform = action.Perform;
                row.Click += (_, _) =>
                {
                    // Closing first runs the Closed handler, which unchecks the toggle and commits
                    // drafts, before the queued action executes.
                    popup.IsOpen = false;
                    // Deferred so the popup is fully closed before the handler runs.
                    toggle.Dispatcher.BeginInvoke(perform);
                };
                column.Children.Add(row);
            }
            return column;
        }

        // The child built here is replaced on every open at 151, so Disabled states are read
        // afresh each time.
        popup = new OwnedPopup
        {
            Child = PopoverHost(Build()),
            StaysOpen = false,
        };

        int lastClosed = 0;
        toggle.Click += (_, _) =>
        {
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds) { toggle.IsChecked = false; return; }
            popup.Child = PopoverHost(Build());
            popup.IsOpen = true;
        };

        toggle.Unchecked += (_, _) =>
        {
            popup.IsOpen = false;
        };

        popup.Closed += (_, _) =>
        {
            lastClosed = Environment.TickCount;
            toggle.IsChecked = false;
            // Unlike the chip popover, there is no label to refresh after commit.
            CommitDrafts(popup.Child);
        };
    }

    /// <summary>
    /// A one-line dropdown picker: a button showing the current item; clicking opens
    /// its owned popup list.
    /// </summary>
    private static TextBlock MakePopoverPicker(
        ToggleButton toggle,
        MenuPickerHandle handle,
        Action<int> onChange)
    {
        // The button: current item + a ▾ caret. The whole area opens the popup.
        var value = new TextBlock { Text = handle.Items[handle.Current], FontSize = StratumTheme.BodySize - 1, Foreground = Ink, VerticalAlignment = VerticalAlignment.Center };
        DockPanel.SetDock(value, Dock.Left);
        var caret = new TextBlock
        {
            Text = "▾",
            FontSize = StratumTheme.CaptionSize,
            Foreground = Secondary,
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        DockPanel.SetDock(caret, Dock.Right);
        var inner = new DockPanel { LastChildFill = false, Width = 150 };
        inner.Children.Add(value);
        inner.Children.Add(caret);
        toggle.Content = inner;

        OwnedPopup popup = null!;

        // Always closes the popup. Out-of-range indices and reselecting the current item do
        // nothing more; with three items and Current = 1, Choose(1) only closes, while Choose(2)
        // updates handle, label and calls onChange(2).
        void Choose(int i)
        {
            popup.IsOpen = false;
            if (i < 0 || i >= handle.Items.Count || i == handle.Current) return;
            handle.Current = i;
            value.Text = handle.Items[i];
            onChange(i);
        }

        // The current-item marker is decided when the row is built, so rows must be repopulated
        // after Current changes.
        UIElement RowFor(int idx) =>
            PickRow(handle.Items[idx], idx == handle.Current, () => Choose(idx));

        var listPanel = new PickerList { MaxHeight = 320 };
        // Rows are boxed indices 0..Count-1; the row factory casts each back to int to look up the
        // item text.
        void Populate()
        {
            var rows = new List<object>();
            for (int i = 0; i < handle.Items.Count; i++) rows.Add(i);
            listPanel.SetRows(rows, item => RowFor((int)item));
        }

        // The list panel is set as the child once; later opens only repopulate its rows.
        popup = new OwnedPopup { Child = PopoverHost(listPanel), StaysOpen = false };
        int lastClosed = 0;
        toggle.Click += (_, _) =>
        {
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds) { toggle.IsChecked = false; return; }
            // Repopulated before opening so the marker and item list match handle at that moment.
            Populate();
            popup.IsOpen = true;
        };
        toggle.Unchecked += (_, _) =>
        {
            popup.IsOpen = false;
        };
        popup.Closed += (_, _) =>
        {
            lastClosed = Environment.TickCount;
            toggle.IsChecked = false;
            CommitDrafts(popup.Child);
        };

        return value;
    }

    /// <summary>One-line summary-statistics header chip.</summary>
    #pragma warning disable CA1416
    private static StackPanel MakeSummaryPickerPanel(
        ToggleButton toggle,
        Action onCommitted)
    {
        // The committed selection, read once here; DisplayText, the Clear button and each new
        // session all work from this list.
        var selection = SummaryPickerController.CurrentSelection();
        var catalog = SummaryPickerController.Catalog();
        // Drafts survive RebuildRows, so typed level text is not lost when the rows are recreated;
        // they are cleared on each open.
        var drafts = new Dictionary<int, string>();   // unapplied level-edit drafts per entry id
        // The RestraintModel group starts expanded; this set is not reset on open, so expansion
        // persists between openings.
        var expanded = new HashSet<string> { StatGroup.RestraintModel.WireName() };
        OwnedPopup popup = null!;

        string DisplayText()
        {
            // Zero entries show "None" and one shows its display name; more fill the count into
            // the "%lld selected" template.
            if (selection.Count == 0) return Loc.T("None");
            if (selection.Count == 1) return selection[0].DisplayName;
            return Loc.Fill("%lld selected", selection.Count);
        }

        var summary = new TextBlock { FontSize = StratumTheme.BodySize, Foreground = Ink, VerticalAlignment = VerticalAlignment.Center };
        DockPanel.SetDock(summary, Dock.Left);
        var caret = new TextBlock
        {
            Text = "▾",
            FontSize = StratumTheme.CaptionSize,
            Foreground = Secondary,
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        DockPanel.SetDock(caret, Dock.Right);
        var inner = new DockPanel { LastChildFill = false, Width = 150 };
        inner.Children.Add(summary);
        inner.Children.Add(caret);
        toggle.Content = inner;

        var countText = new TextBlock
        {
            FontSize = StratumTheme.CaptionSize,
            Foreground = Ink,
            VerticalAlignment = VerticalAlignment.Center,
        };
        DockPanel.SetDock(countText, Dock.Left);
        // Session state for the open popover, created at toggle time.
        var state = SummaryPickerState.Open(selection);

        var statsPanel = new StackPanel();

        // Clears and regenerates every row from the catalog, because any toggle or copy can change
        // the order numbers shown on other rows.
        void RebuildRows()
        {
            statsPanel.Children.Clear();
            foreach (var g in catalog)
            {
                bool isOpen = expanded.Contains(g.Group);
                // Collapsible group header with a ▸/▾ caret.
                var header = new Button
                {
                    Content = (isOpen ? "▾  " : "▸  ") + g.Label,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xf0, 0xf0, 0xf0)),
                    BorderThickness = new Thickness(0),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = StratumTheme.BodySize,
                    Padding = new Thickness(6, 3, 6, 3),
                    Margin = new Thickness(0, 2, 0, 0),
                };
                header.Click += (_, _) =>
                {
                    // Remove returns false when the group is absent, so this one line toggles
                    // membership.
                    if (!expanded.Remove(g.Group)) expanded.Add(g.Group);
                    RebuildRows();
                };
                statsPanel.Children.Add(header);
                if (isOpen)
                {
                    foreach (var leaf in g.Leaves)
                    {
                        // A leaf can yield several rows, for example after copies are added with
                        // the plus button; each has its own id.
                        var displays = state.RowsFor(leaf.Raw);
                        foreach (var row in displays)
                        {
                            var id = row.Id;
                            var pos = state.Position(id);
                            // A positive position means the entry is selected; the same number is
                            // shown as its order at the right of the row.
                            bool selected = pos > 0;
                            var rowPanel = new DockPanel
                            {
                                Margin = new Thickness(14, 1, 4, 1),
                                LastChildFill = false,
                            };
                            var check = new CheckBox
                            {
                                IsChecked = selected,
                                VerticalAlignment = VerticalAlignment.Center,
                                FontSize = StratumTheme.BodySize,
                            };
                            // The IsChecked guards keep Toggle from flipping an entry that already
                            // matches the box. The checkbox is recreated by RebuildRows inside its
                            // own handler.
                            check.Checked += (_, _) => { if (!state.IsChecked(id)) state.Toggle(id); RebuildRows(); FooterRefresh(); };
                            check.Unchecked += (_, _) => { if (state.IsChecked(id)) state.Toggle(id); RebuildRows(); FooterRefresh(); };
                            DockPanel.SetDock(check, Dock.Left);
                            rowPanel.Children.Add(check);

                            // Only rows that carry a level, on leaves marked Confidence or
                            // QPercent, get the editable level field; all other rows put the
                            // display label on the checkbox.
                            if (row.Level is double lvl && (leaf.Confidence || leaf.QPercent))
                            {
                                var prefix = new TextBlock
                                {
                                    Text = leaf.Confidence ? leaf.LevelPrefix + "(" : "Q(",
                                    VerticalAlignment = VerticalAlignment.Center,
                                    FontSize = StratumTheme.BodySize,
                                    Margin = new Thickness(2, 0, 0, 0),
                                };
                                // A pending draft wins over the stored level, which is otherwise
                                // formatted by StatsFormat.FieldText with 2.
                                var initial = drafts.TryGetValue(id, out var d)
                                    ? d : StatsFormat.FieldText(lvl, 2);
                                // The field is disabled while its row is unselected, but any draft
                                // it holds is kept.
                                var field = new TextBox
                                {
                                    Text = initial,
                                    Width = 48,
                                    IsEnabled = selected,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    TextAlignment = TextAlignment.Right,
                                    Margin = new Thickness(2, 0, 2, 0),
                                    FontSize = StratumTheme.BodySize,
                                };
                                // Each edit lands only in drafts; nothing is written to state
                                // here.
                                field.TextChanged += (_, _) => { drafts[id] = field.Text; };
                                var suffix = new TextBlock
                                {
                                    Text = leaf.Confidence ? "%)" + leaf.LevelSuffix : "%)",
                                    VerticalAlignment = VerticalAlignment.Center,
                                    FontSize = StratumTheme.BodySize,
                                };
                                DockPanel.SetDock(prefix, Dock.Left);
                                DockPanel.SetDock(field, Dock.Left);
                                DockPanel.SetDock(suffix, Dock.Left);
                                rowPanel.Children.Add(prefix);
                                rowPanel.Children.Add(field);
                                rowPanel.Children.Add(suffix);

                                var plus = new Button
                                {
                                    Content = "+",
                                    Padding = new Thickness(5, 0, 5, 0),
                                    Margin = new Thickness(4, 0, 0, 0),
                                    FontSize = StratumTheme.BodySize,
                                    Foreground = Secondary,
                                    BorderThickness = new Thickness(0),
                                    Background = Brushes.Transparent,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    ToolTip = Loc.T("Add another at a different level"),
                                };
                                AutomationProperties.SetName(plus, Loc.T("Add another at a different level"));
                                plus.Click += (_, _) =>
                                {
                                    // EditLevel runs for this id before AddCopy, then the rows and
                                    // footer are rebuilt to show the new entry.
                                    EditLevel(id);
                                    state.AddCopy(id);
                                    RebuildRows();
                                    FooterRefresh();
                                };
                                DockPanel.SetDock(plus, Dock.Right);
                                rowPanel.Children.Add(plus);
                            }
                            else
                            {
                                check.Content = Loc.T(leaf.Display);
                            }

                            // The order label appears only for selected rows, docked at the right.
                            if (selected)
                            {
                                var order = new TextBlock
                                {
                                    Text = pos.ToString(),
                                    FontSize = StratumTheme.CaptionSize,
                                    Foreground = Secondary,
                                    VerticalAlignment = VerticalAlignment.Center,
                                };
                                DockPanel.SetDock(order, Dock.Right);
                                rowPanel.Children.Add(order);
                            }

                            statsPanel.Children.Add(rowPanel);
                        }
                    }
                    statsPanel.Children.Add(new Separator { Margin = new Thickness(0, 2, 0, 2) });
                }
            }
        }

        void FooterRefresh()
        {
            // The footer count text is rendered from the session's JSON state, with Loc.T supplied
            // for translation.
            countText.Text = StratumWin.Native.SummaryPickerFooter.Render(state.StateJson, Loc.T);
        }

        var clear = Btn("Clear");
        clear.Padding = new Thickness(12, 4, 12, 4);
        clear.HorizontalAlignment = HorizontalAlignment.Stretch;
        clear.Click += (_, _) =>
        {
            state.ClearAll();
            RebuildRows();
            FooterRefresh();
        };

        // Footer buttons (Clear / Cancel / Apply).
        var footerMargin = new Thickness(8, 4, 8, 4);
        var clearBtn = new Button { Content = Loc.T("Clear"), Margin = footerMargin, Padding = new Thickness(12, 6, 12, 6), HorizontalAlignment = HorizontalAlignment.Left };
        var cancel = new Button { Content = Loc.T("Cancel"), Margin = footerMargin, Padding = new Thickness(16, 6, 16, 6) };
        var apply = new Button { Content = Loc.T("Apply"), Margin = footerMargin, Padding = new Thickness(16, 6, 16, 6), IsEnabled = true };

        // Hides the footer Clear button when the committed selection is empty; it runs once after
        // load.
        Action refreshClear = () =>
        {
            clearBtn.Visibility = selection.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        };

        // This clears the committed selection directly, not the session state. It updates the chip
        // label and calls onCommitted, returning early when there is nothing to clear.
        clearBtn.Click += (_, _) =>
        {
            if (selection.Count == 0) return;
            selection.Clear();
            summary.Text = DisplayText();
            onCommitted();
        };
        // Apply and Cancel both only close the popup; all work on close happens in the Closed
        // handler.
        apply.Click += (_, _) => { popup.IsOpen = false; };
        cancel.Click += (_, _) => { popup.IsOpen = false; };

        var draftPanel = new StackPanel
        {
            Margin = new Thickness(8, 16, 8, 8),
        };
        // Long catalogs scroll vertically within 360 units, with horizontal scrolling turned off.
        var scroller = new ScrollViewer
        {
            Content = statsPanel,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            MaxHeight = 360,
        };
        draftPanel.Children.Add(scroller);
        // Docking order puts the count and Clear at the left, Apply at the far right and Cancel
        // just to its left, since right-docked children stack inward from the edge in the order
        // they are added.
        var footer = new DockPanel { LastChildFill = false };
        footer.Children.Add(countText);
        DockPanel.SetDock(clearBtn, Dock.Left);
        footer.Children.Add(clearBtn);
        DockPanel.SetDock(apply, Dock.Right);
        footer.Children.Add(apply);
        DockPanel.SetDock(cancel, Dock.Right);
        footer.Children.Add(cancel);
        draftPanel.Children.Add(footer);

        popup = new OwnedPopup
        {
            Child = PopoverHost(draftPanel),
            StaysOpen = false,
        };

        int lastClosed = 0;
        toggle.Click += (_, _) =>
        {
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds) { toggle.IsChecked = false; return; }
            // Each opening starts a fresh session from the committed selection with no drafts, and
            // the rows and footer are built before the popup is shown.
            state = SummaryPickerState.Open(selection);
            drafts.Clear();
            RebuildRows();
            FooterRefresh();
            popup.IsOpen = true;
        };

        popup.Closed += (_, _) =>
        {
            lastClosed = Environment.TickCount;
            toggle.IsChecked = false;
            CommitDrafts(popup.Child);
            // Runs after CommitDrafts on the child, in that order, on every close, whichever
            // button or outside click closed the popup.
            CommitSummaryDraft();
        };

        // The chip label and Clear visibility are set at Loaded priority, after construction has
        // returned.
        summary.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Loaded,
            new Action(() => { summary.Text = DisplayText(); refreshClear(); }));

        return draftPanel;
    }
    #pragma warning restore CA1416

    // ── Live chips: summary statistics + orientation format ──────────────

    /// <summary>The label of the Format chip: the active layout choices, or the default.</summary>
    private static string FormatChipLabel(SummaryFormatModel model, Func<bool> hasSubgroups)
    {
        // The Sub→Row part appears only when SubgroupRow is set and hasSubgroups() returns true.
        // For example, ParamRow and StatCol set give "Param→Row, Stat→Col" (localized); with no
        // parts set the label is "Default".
        var parts = new List<string>();
        if (model.ParamRow) parts.Add(Loc.T("Param→Row"));
        if (model.SubgroupRow && hasSubgroups()) parts.Add(Loc.T("Sub→Row"));
        if (model.StatCol) parts.Add(Loc.T("Stat→Col"));
        if (parts.Count == 0) return Loc.T("Default");
        return string.Join(", ", parts);
    }

    /// <summary>A rebuildable chip holder: the toggle and its value text.</summary>
    public sealed class LiveChipHandle
    {
        /// <summary>
        /// Init-only, so a handle is filled once at construction and its members are not reassigned
        /// afterwards.
        /// </summary>
        public ToggleButton Chip { get; init; } = null!;
        public TextBlock Value { get; init; } = null!;
    }

}
