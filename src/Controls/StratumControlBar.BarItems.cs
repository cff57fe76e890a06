/*
 * Builds the controls a StratumControlBar offers: column pickers, single-select menus, live
 * options chips, action menus, plain buttons and toggle pills. Most pickers pair a pill-styled
 * ToggleButton with an OwnedPopup placed below it and wire them the same way: Checked rebuilds or
 * refills the popover and opens it, Unchecked closes it, and Closed records the close time and
 * unchecks the toggle. That close time feeds a reopen guard, so the click that dismisses a popup
 * by landing on its own button does not reopen it at once. The Add* methods put their element on
 * the bar through AddItem, while AppendColumnPicker and MenuPicker only build and return theirs,
 * and AddDivider writes straight into the bar's children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// The control bar that sits above a tool's chart area.
/// Controls are added in order; <see cref="AddDivider"/> separates them
/// into groups.
/// </summary>
public sealed partial class StratumControlBar : Border
{
    /// <summary>
    /// A button that shows its current column selection and opens the
    /// column picker. The picker is added to the bar and its handle returned.
    /// </summary>
    public ColumnPickerHandle AddColumnPicker(
        string label,
        IReadOnlyList<string> columns,
        ISet<string> selection,
        Action onCommitted,
        bool allowNone = true,
        int? maxSelections = null,
        bool requireSelection = false,
        string? noneLabel = null,
        Func<ISet<string>>? excluded = null,
        string? requireSelectionDefault = null,
        bool keysAreIdentifiers = false,
        bool summaryShowsCount = false,
        ColumnPickerRowChoice rowChoice = default,
        Func<string>? requireSelectionDefaultNow = null)
    {
        // Hands the caller's options to ColumnPicker together with this bar's four column
        // resolvers, so the picker labels and describes columns the way the bar does.
        var handle = ColumnPicker(label, columns, selection, onCommitted, allowNone, maxSelections,
            requireSelection, noneLabel, excluded, requireSelectionDefault,
            ColumnLabelResolver, ColumnTypeResolver, ColumnLevelResolver, ColumnMarkerResolver,
            keysAreIdentifiers, summaryShowsCount, rowChoice, true, requireSelectionDefaultNow);
        // Only the button goes on the bar; the returned handle keeps it so the caller can still
        // reach the picker afterward.
        AddItem(handle.Button);
        return handle;
    }

    /// <summary>
    /// A "＋" button that opens a searchable list of columns; picking one
    /// hands it to <paramref name="onAdd"/>. The button is returned for the
    /// caller to place; it is not added to the bar.
    /// </summary>
    public FrameworkElement AppendColumnPicker(string buttonLabel, string popoverTitle,
        Func<IReadOnlyList<string>> columns, Action<string> onAdd)
    {
        var toggle = ControlBarPill.Apply(new ToggleButton
        {
            Content = "＋ " + Loc.T(buttonLabel),
            FontSize = StratumTheme.BodySize,
            Margin = new Thickness(0, 3, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        }, icon: false);

        var search = new TextBox { Margin = new Thickness(0, 0, 0, 6) };
        var listPanel = new PickerList(280);
        OwnedPopup? popup = null;
        // Identity for now, but both the row text and the search filter go through show, so
        // filtering always matches the text a row displays.
        Func<string, string> show = n => n;

        // Refill replaces this list, and RowText and the pick callback read the captured variable,
        // so they index the latest filtered list. With columns A, B, Ab and filter "b", shown
        // becomes [B, Ab] and picking row 1 hands "Ab" to onAdd.
        var shown = new List<string>();
        listPanel.RowText = i => show(shown[i]);
        void Refill()
        {
            // Trimmed, so a filter of only spaces counts as empty and keeps every column;
            // otherwise it is a case-insensitive substring match.
            string filter = search.Text.Trim();
            shown = columns().Where(c => filter.Length == 0
                || show(c).Contains(filter, StringComparison.OrdinalIgnoreCase)).ToList();
            // The menu pickers pass the current index and an equality test here; this list passes
            // -1 and a constant false because an add list has no current choice.
            listPanel.Reset(shown.Count, -1, _ => false, null, (i, _) =>
            {
                // The popup is closed before onAdd runs, so the callback sees the picker already
                // dismissed.
                if (popup != null) popup.IsOpen = false;
                onAdd(shown[i]);
            });
        }
        // Each keystroke refilters from columns(), so the list narrows while the user types.
        search.TextChanged += (_, _) => Refill();

        var content = new StackPanel { Margin = new Thickness(8), MinWidth = 220 };
        content.Children.Add(new TextBlock { Text = Loc.T(popoverTitle), FontWeight = FontWeights.SemiBold,
            FontSize = StratumTheme.BodySize, Margin = new Thickness(0, 0, 0, 6) });
        content.Children.Add(search);
        content.Children.Add(listPanel);
        popup = new OwnedPopup
        {
            PlacementTarget  = toggle,
            Placement        = PlacementMode.Bottom,
            StaysOpen        = false,
            AllowsTransparency = true,
            Child = new Border
            {
                Background      = new SolidColorBrush(StratumTheme.WindowBackground),
                BorderBrush     = new SolidColorBrush(StratumTheme.Separator),
                BorderThickness = new Thickness(1),
                Child = content,
            },
        };
        FocusFilterOnOpen(popup, search);

        int lastClosed = 0;
        toggle.Checked += (_, _) =>
        {
            // A StaysOpen=false popup closes on the click that lands on its own button, and that
            // same click then checks the toggle. A Checked that arrives within
            // ReopenGuardMilliseconds of the last close is treated as that click and undone. The
            // uint cast keeps the elapsed time right when TickCount wraps: lastClosed =
            // int.MaxValue - 10 and now = int.MinValue + 20 give 31 in unchecked arithmetic.
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds) { toggle.IsChecked = false; return; }
            // Refilling on every open rereads columns(), so columns added since the last open
            // appear.
            Refill();
            popup.IsOpen = true;
        };
        toggle.Unchecked += (_, _) => popup.IsOpen = false;
        // The popup also closes by itself on an outside click or a pick, so the toggle is reset
        // here; otherwise the next click would only uncheck it and the popup would not open.
        popup.Closed += (_, _) => { lastClosed = Environment.TickCount; toggle.IsChecked = false; };
        return toggle;
    }

    // Inherited attached property carrying the column variables offered to
    // the pickers beneath the element it is set on.
    public static readonly DependencyProperty PickerVariablesProperty =
        DependencyProperty.RegisterAttached(
            "PickerVariables", typeof(ColumnVariables), typeof(StratumControlBar),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>The variables a column offers, and what to do when one is chosen.</summary>
    public sealed record ColumnVariables(
        IReadOnlyList<StratumWin.Native.WorkflowColumnVariableDto> Variables,
        Action<string> Chose);

    /// <summary>
    /// A button that shows its current selection and opens a single-select
    /// list. Returns the toggle.
    /// </summary>
    public ToggleButton AddMenuPicker(string label, IList<string> items, int selected,
        Action<int> onChange, Func<int, bool>? isDisabled = null)
    {
        var picker = MenuPicker(label, items, selected, onChange, isDisabled);
        // Same menu as MenuPicker, but placed on the bar through AddItem.
        AddItem(picker);
        return picker;
    }

    /// <summary>Builds a menu picker — the toggle plus its popover list — without putting it on the bar.</summary>
    public static ToggleButton MenuPicker(string label, IList<string> items, int selected,
        Action<int> onChange, Func<int, bool>? isDisabled = null)
    {
        // Keeps the start index in range: 7 with three items gives 2, -4 gives 0, and an empty
        // list gives -1 with a blank value line.
        int current = items.Count == 0 ? -1 : Math.Clamp(selected, 0, items.Count - 1);
        var value = new TextBlock { Text = current >= 0 ? items[current] : "",
            FontSize = StratumTheme.CaptionSize,
            Foreground = (Brush)Secondary, TextTrimming = TextTrimming.CharacterEllipsis,
        };
        var toggle = ControlBarPill.Apply(new ToggleButton
        {
            Content = ControlBarFace.Pill(label, value),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        }, icon: false);

        var listPanel = new PickerList(maxHeight: 320);
        // Rows index the caller's list directly, and the row count is read at each open, so the
        // list is read as it stands when the menu opens.
        listPanel.RowText = i => items[i];

        var content = new StackPanel { Margin = new Thickness(8), MinWidth = 160 };
        content.Children.Add(new TextBlock { Text = Loc.T(label), FontWeight = FontWeights.SemiBold,
            FontSize = StratumTheme.BodySize, Margin = new Thickness(0, 0, 0, 6) });
        content.Children.Add(listPanel);
        var popup = new OwnedPopup
        {
            PlacementTarget  = toggle,
            Placement        = PlacementMode.Bottom,
            StaysOpen        = false,
            AllowsTransparency = true,
            Child = new Border
            {
                Background      = new SolidColorBrush(StratumTheme.WindowBackground),
                BorderBrush     = new SolidColorBrush(StratumTheme.Separator),
                BorderThickness = new Thickness(1),
                Child = content,
            },
        };

        // Click toggles the menu; a click while it is open lands on the
        // button (outside it), closes it, and the stale toggled state is
        // reset on close.
        int lastClosed = 0;
        toggle.Checked += (_, _) =>
        {
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds) { toggle.IsChecked = false; return; }
            // The highlight test reads current, which the pick callback updates, so reopening
            // marks the last pick. A pick stores the index, updates the pill text and then calls
            // onChange; with no isDisabled every row is enabled.
            listPanel.Reset(items.Count, selected, i => i == current,
                (i, sel) => isDisabled?.Invoke(i) ?? false,
                (i, b) => { current = i; value.Text = items[i]; onChange(i); });
            popup.IsOpen = true;
        };
        toggle.Unchecked += (_, _) => popup.IsOpen = false;
        popup.Closed += (_, _) => { lastClosed = Environment.TickCount; toggle.IsChecked = false; };
        return toggle;
    }

    /// <summary>
    /// A live-preview options chip: the pill shows a summary of its current
    /// values and the popover holds the options. Closing commits any open
    /// draft, then the summary refreshes. Returns the toggle, an immediate
    /// summary refresh, and a deferred refresh that also rebuilds an open popover.
    /// </summary>
    public (ToggleButton Button, Action Refresh, Action RefreshLater) AddLiveOptionsButton(
        string label, Func<string> summary, Func<FrameworkElement> buildContent, string glyph = "\uE9E9")
    {
        var value = ControlBarFace.ValueLine(summary(), 160);
        var toggle = ControlBarPill.Apply(new ToggleButton
        {
            Content = ControlBarFace.Options(label, value, glyph),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        }, icon: false);

        var popup = new OwnedPopup
        {
            PlacementTarget = toggle, Placement = PlacementMode.Bottom,
            StaysOpen = false, AllowsTransparency = true,
        };

        int lastClosed = 0;
        toggle.Checked += (_, _) =>
        {
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds) { toggle.IsChecked = false; return; }
            // The content is rebuilt from buildContent on each open, so the popover always starts
            // from the current option state, and the summary is refreshed with it.
            popup.Child = PopoverHost(buildContent());
            value.Text = summary();
            popup.IsOpen = true;
        };
        toggle.Unchecked += (_, _) => popup.IsOpen = false;
        popup.Closed += (_, _) =>
        {
            lastClosed = Environment.TickCount;
            toggle.IsChecked = false;
            // Pending drafts in the popover are committed before summary() is reread, so the pill
            // shows the committed values rather than the ones from before the edit.
            CommitDrafts(popup.Child);
            value.Text = summary();
        };

        AddItem(toggle);
        // Returned as Refresh; it only rereads summary() and leaves an open popover as it is.
        void Rebuild()
        {
            value.Text = summary();
        }
        // The third action defers its work with BeginInvoke at Background priority, so it runs
        // after pending higher-priority dispatcher work. Drafts are committed before the content
        // is rebuilt; the other way round, edits still open in the old content would be discarded.
        return (toggle,
            new Action(Rebuild),
            new Action(() => toggle.Dispatcher.BeginInvoke(new Action(() =>
            {   // after an open popover commits
                if (popup.IsOpen)
                {
                    CommitDrafts(popup.Child);
                    popup.Child = PopoverHost(buildContent());
                }
                value.Text = summary();
            }), System.Windows.Threading.DispatcherPriority.Background)));
    }

    /// <summary>One item of a bar-level action menu: its label, whether it
    /// is enabled, and what it does.</summary>
    public sealed partial record MenuAction(string Label, Func<bool> IsEnabled, Action OnClick);

    /// <summary>Lists bar actions under one popover.</summary>
    public (ToggleButton Button, Action RefreshSummary) AddActionMenu(
        string label, IReadOnlyList<MenuAction> actions)
    {
        var toggle = ControlBarPill.Apply(new ToggleButton
        {
            Content = ControlBarFace.Word(label, false),
            VerticalAlignment = VerticalAlignment.Center,
        }, icon: false);

        var popup = new OwnedPopup
        {
            PlacementTarget = toggle, Placement = PlacementMode.Bottom,
            StaysOpen = false, AllowsTransparency = true,
        };

        // Built fresh on each open, so every action's IsEnabled is evaluated then and reflects the
        // current state rather than the state when the bar was made.
        void Open()
        {
            var panel = new StackPanel { Margin = new Thickness(6) };
            void Add(string text, bool enabled, Action onClick)
            {
                var item = new MenuItem { Padding = new Thickness(12, 6, 12, 6) };
                ItemText.SetTruncating(item, text);
                item.IsEnabled = enabled;
                // The popup closes before the action runs, so an action that opens another window
                // or popover does not compete with this one.
                item.Click += (_, _) => { popup.IsOpen = false; onClick(); };
                panel.Children.Add(item);
            }
            foreach (var a in actions) Add(a.Label, a.IsEnabled(), a.OnClick);
            var content = new Border
            {
                Background = new SolidColorBrush(StratumTheme.WindowBackground),
                BorderBrush = new SolidColorBrush(StratumTheme.Separator),
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4),
                ClipToBounds = true, Padding = new Thickness(4), Child = panel,
            };
            popup.Child = PopoverHost(content);
            popup.IsOpen = true;
        }

        int lastClosed = 0;
        toggle.Checked += (_, _) =>
        {
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds) { toggle.IsChecked = false; return; }
            Open();
        };
        toggle.Unchecked += (_, _) => popup.IsOpen = false;
        popup.Closed += (_, _) => { lastClosed = Environment.TickCount; toggle.IsChecked = false; };

        void Rebuild() { }

        Rebuild();
        AddItem(toggle);
        return (toggle, Rebuild);
    }

    /// <summary>
    /// A menu picker on the bar that returns a handle for reading and
    /// changing its selection from code.
    /// </summary>
    public MenuPickerHandle AddMenuPickerH(string label, IList<string> items,
        int selected, Action<int> onChange)
    {
        // The picker works from this copy, so later changes to the caller's items list do not
        // reach it.
        var list = new List<string>(items);
        // Clamped like MenuPicker: an out-of-range index lands on the nearest end, and an empty
        // list gives -1.
        int current = list.Count == 0 ? -1
            : Math.Clamp(selected, 0, list.Count - 1);
        var value = new TextBlock
        {
            Text = current >= 0 ? list[current] : "",
            FontSize = StratumTheme.CaptionSize,
            Foreground = (Brush)Secondary,
        };
        var toggle = ControlBarPill.Apply(new ToggleButton
        {
            Content = ControlBarFace.Pill(label, value),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        }, icon: false);

        var handle = new MenuPickerHandle(toggle, value, list, current);

        var listPanel = new PickerList(maxHeight: 320);
        listPanel.RowText = i => list[i];

        var content = new StackPanel { Margin = new Thickness(8), MinWidth = 160 };
        content.Children.Add(new TextBlock { Text = Loc.T(label), FontWeight = FontWeights.SemiBold,
            FontSize = StratumTheme.BodySize, Margin = new Thickness(0, 0, 0, 6) });
        content.Children.Add(listPanel);
        var popup = new OwnedPopup
        {
            PlacementTarget  = toggle,
            Placement        = PlacementMode.Bottom,
            StaysOpen        = false,
            AllowsTransparency = true,
            Child = new Border
            {
                Background      = new SolidColorBrush(StratumTheme.WindowBackground),
                BorderBrush     = new SolidColorBrush(StratumTheme.Separator),
                BorderThickness = new Thickness(1),
                Child = content,
            },
        };

        int lastClosed = 0;
        toggle.Checked += (_, _) =>
        {
            if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds) { toggle.IsChecked = false; return; }
            // Both the start row and the highlight come from handle.SelectedIndex, so a selection
            // changed in code through the handle shows the next time the menu opens. A pick is
            // recorded on the handle before onChange is called.
            listPanel.Reset(list.Count, handle.SelectedIndex, i => i == handle.SelectedIndex, null,
                (i, b) => { handle.SetSelected(i); onChange(i); });
            popup.IsOpen = true;
        };
        toggle.Unchecked += (_, _) => popup.IsOpen = false;
        popup.Closed += (_, _) => { lastClosed = Environment.TickCount; toggle.IsChecked = false; };

        AddItem(toggle);
        return handle;
    }

    public ColumnPickerHandle AddSummaryFormatChip(
        SummaryFormatModel model, Func<bool> hasSubgroups, Action onChanged)
    {
        LiveChipHandle? handle = null;
        // The rows state is made before the chip so that its BuildRows can serve as the popover
        // builder.
        var rows = new FormatRowsState { model = model, hasSubgroups = hasSubgroups, onChanged = onChanged };
        handle = AddLiveOptionsChip("Format",
            () => FormatChipLabel(model, hasSubgroups),
            rows.BuildRows);
        // Until this assignment rows.handle is null, so BuildRows can reach the chip handle only
        // after AddLiveOptionsChip has returned.
        rows.handle = handle;
        // Wraps the chip's button and summary refresh in a ColumnPickerHandle.
        return new ColumnPickerHandle(handle.Button, handle.RefreshSummary);
    }

    /// <summary>
    /// Starts with no-op actions, so RefreshSummary and Rebuild can be called safely before they
    /// are assigned; Button starts as null! and has to be set before it is read.
    /// </summary>
    public sealed class LiveChipHandle
    {
        public ToggleButton Button { get; internal set; } = null!;
        public Action RefreshSummary { get; internal set; } = () => { };
        public Action Rebuild { get; internal set; } = () => { };
    }

    public Button AddButton(string label, Action onClick)
    {
        var button = ControlBarPill.Apply(new Button { Content = Loc.T(label),
            FontSize = StratumTheme.BodySize,
            VerticalAlignment = VerticalAlignment.Center }, icon: false);
        button.Click += (_, _) => onClick();
        AddItem(button);
        return button;
    }

    /// <summary>
    /// Separates the controls added before it from those added after it.
    /// </summary>
    public FrameworkElement AddDivider()
    {
        // Added straight to _bar.Children rather than through AddItem.
        var divider = new ControlBarGroupBreak();
        _bar.Children.Add(divider);
        return divider;
    }

    public ToggleButton AddToggleButton(string label, bool isChecked, Action<bool> onToggle)
    {
        var toggle = ControlBarPill.Apply(new ToggleButton
        {
            Content = Loc.T(label),
            IsChecked = isChecked,
            FontSize = StratumTheme.BodySize,
        }, icon: true);
        // The handlers are attached after IsChecked is set in the initializer, so building the
        // toggle never calls onToggle; only later user or code changes do.
        toggle.Checked += (_, _) => onToggle(true);
        toggle.Unchecked += (_, _) => onToggle(false);
        AddItem(toggle);
        return toggle;
    }

    /// <summary>The chart view options (Zoom, Tooltips) as one cluster of
    /// toggle pills. Zoom is shown only on tools whose chart supports
    /// zoom/pan (showsZoom); Tooltips only when showsTooltips is set.</summary>
    public void AddViewToggles(bool showsZoom, bool zoomOn, bool tooltipsOn,
        Action<bool> onZoom, Action<bool> onTooltips, bool showsTooltips = true)
    {
        var cluster = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // With both flags false, an empty cluster is still added to the bar.
        if (showsZoom)
        {
            cluster.Children.Add(EmoToggle("Zoom", "\uE8A3", zoomOn,
                "Zoom: drag a rectangle on the chart to zoom in; double-click or press Esc to reset. Turn off to leave the plot fixed.",
                onZoom));
        }
        if (showsTooltips)
        {
            cluster.Children.Add(EmoToggle("Tooltips", "\uE90A", tooltipsOn,
                "Tooltips: show a point's values when you hover over it.",
                onTooltips));
        }
        Hints.WithHint(cluster, "universal.interaction");
        AddItem(cluster);
    }

    internal static Button EmoButton(string glyph) => new()
    {
        Content = glyph, Width = 22, Padding = new Thickness(0),
        VerticalAlignment = VerticalAlignment.Center,
    };

    /// <summary>
    /// A private, non-inherited attached property whose value is an Action.
    /// </summary>
    private static readonly DependencyProperty DraftCommitProperty =
        DependencyProperty.RegisterAttached(
            "DraftCommit", typeof(Action), typeof(StratumControlBar));

    /// <summary>
    /// A single gray brush shared by the value lines of every menu picker.
    /// </summary>
    private static readonly Brush Secondary = new SolidColorBrush(
        Color.FromRgb(0x88, 0x88, 0x88));

    /// <summary>A small glyph button.</summary>
    internal static Button IconButton(string glyph) => new()
    {
        Content = glyph, Width = 20, Padding = new Thickness(0),
        VerticalAlignment = VerticalAlignment.Center,
        FontWeight = FontWeights.Bold,
    };

    /// <summary>
    /// True only when the marker is the caller's own and neither vetoed nor suppressed; mine=true
    /// with suppressed=true gives false.
    /// </summary>
    internal static bool ShowsMarker(bool mine, bool vetoed, bool suppressed) => mine && !vetoed && !suppressed;

    internal static ToggleButton EmoToggle(string label, string glyph, bool isOn, string tip, Action<bool> onToggle)
    {
        var toggle = ControlBarPill.Apply(new ToggleButton
        {
            Content = new TextBlock
            {
                Text = glyph,
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 14 * StratumTheme.InterfaceScale,
                VerticalAlignment = VerticalAlignment.Center,
            },
            IsChecked = isOn,
            ToolTip = Loc.T(tip),
            Margin = new Thickness(0, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Center,
        }, icon: true);
        // Assigned after Apply returns, so this padding replaces any padding Apply gave the
        // toggle.
        toggle.Padding = new Thickness(10, 4, 10, 4);
        // The content is only a glyph, so the localized label is set as the automation name to
        // give screen readers a name for the toggle.
        AutomationProperties.SetName(toggle, Loc.T(label));
        // As in AddToggleButton, these handlers come after IsChecked is set, so the starting state
        // does not call onToggle.
        toggle.Checked += (_, _) => onToggle(true);
        toggle.Unchecked += (_, _) => onToggle(false);
        return toggle;
    }
}
