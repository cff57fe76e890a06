using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// The live chips, the column picker and the popover rows the bar's builders and the panels share.
/// </summary>
public sealed partial class StratumControlBar : Border
{
    // ------------------ Live chips ------------------

    /// <summary>
    /// A chip whose face shows a live summary and whose popover holds the label and the rows
    /// <paramref name="build"/> adds, rebuilt on every open. Closing commits every draft in the popover.
    /// </summary>
    public static LiveChipHandle LiveChip(string label, Func<string> summary, Action<StackPanel> build,
        LiveChipFace face)
    {
        var line = ControlBarFace.ValueLine(summary(), 160);
        var toggle = ControlBarPill.Apply(new ToggleButton
        {
            Content = face switch
            {
                LiveChipFace.PlainSummary => ControlBarFace.ValueOnly(line),
                LiveChipFace.ValueUpDown => ControlBarFace.ValueOnly(line, upDown: true),
                _ => ControlBarFace.Options(label, line),
            },
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        });
        var list = new StackPanel { Margin = new Thickness(10, 8, 10, 8), MinWidth = 220 };
        var popup = new OwnedPopup
        {
            PlacementTarget = toggle,
            Placement = PlacementMode.Bottom,
            StaysOpen = false,
            AllowsTransparency = true,
            Child = PopoverHost(list),
        };

        var s = new PopupMenuState { toggle = toggle, summary = summary, list = list, label = label, build = build, popup = popup };
        var shown = new PopupMenuLineState { line = line, owner = s };
        toggle.Checked += s.OnChecked;
        toggle.Unchecked += s.OnUnchecked;
        popup.Closed += s.OnClosed;
        popup.Closed += (_, _) => shown.RefreshLine();
        return new LiveChipHandle { Button = toggle, RefreshSummary = shown.RefreshLine, Rebuild = s.RebuildLater };
    }

    /// <summary>An options chip on the bar whose rows get an action that refreshes the chip's summary.</summary>
    public ToggleButton AddOptionsChip(string label, Func<string> summary, Action<StackPanel, Action> build)
    {
        LiveChipHandle? handle = null;
        handle = AddLiveOptionsChip(label, summary, list => build(list, () => handle?.RefreshSummary()));
        return handle.Button;
    }

    /// <summary>
    /// The Point Labels picker: the columns whose values label the drawn points, in the order they
    /// were ticked. Committing stores them through <see cref="PointLabelsChip.Apply"/>; the face shows
    /// <see cref="PointLabelsChip.Summary"/>.
    /// </summary>
    public ColumnPickerHandle AddPointLabelsPicker(Dataset ds, string analysisId, Action changed)
    {
        var state = ds.GetPointLabels(analysisId) ?? new PointLabelsState();
        var chip = new PointLabelsChip
        {
            names = ds.ColumnNames, ds = ds, analysisId = analysisId, state = state,
            selection = new List<string>(state.ColumnNames), onChanged = changed,
        };
        var s = new OrderedColumnPickerState
        {
            owner = this, columns = chip.names, selection = chip.selection, staged = new List<string>(chip.selection),
            summaryOverride = chip.Summary, onCommitted = chip.Apply, allowNone = true,
        };
        s.showResolver2 = ColumnPickerLabels.Resolver(s.columns, s.LabelFor);
        (s.summary, s.toggle, s.search, s.variablesHost, s.listPanel, s.countText, s.selectAll, var done, s.popup) =
            PickerParts("Point Labels", s.SummaryFor(s.selection), true);
        s.search.TextChanged += s.OnSearchChanged;
        s.selectAll.Click += s.OnSelectAllClick;
        done.Click += s.OnApplyClick;
        s.popup.KeyDown += s.OnPopupKeyDown;
        s.popup.Closed += s.OnPopupClosed;
        s.toggle.Checked += s.OnToggleChecked;
        s.toggle.Unchecked += s.OnCloseClick;
        AddItem(s.toggle);
        return new ColumnPickerHandle(s.toggle, s.RefreshSummary);
    }

    /// <summary>
    /// The Gallery picker: the gallery columns plus, while parameters are offered, an "Each
    /// Parameter" entry that stands for the parameter gallery flag. The picker edits a proxy set;
    /// committing writes the columns back to <paramref name="gallery"/> and the entry to the flag.
    /// The handle's Refresh reloads the proxy.
    /// </summary>
    public ColumnPickerHandle AddGalleryPicker(IReadOnlyList<string> columns, ISet<string> gallery,
        Func<bool> offersParameters, Func<bool> paramGallery, Action<bool> setParamGallery, Action onCommitted,
        Func<ISet<string>>? excluded)
    {
        var s = new GalleryPickerState
        {
            proxy = new HashSet<string>(), gallery = gallery, offersParameters = offersParameters,
            paramGallery = paramGallery, setParamGallery = setParamGallery, onCommitted = onCommitted,
            excluded = excluded, bar = this,
        };
        s.LoadProxy();
        var items = new List<string> { ParameterGalleryToken };
        items.AddRange(columns);
        s.inner = ColumnPicker("Gallery", items, s.proxy, s.CommitProxy, excluded: s.Excluded,
            columnLabelResolver: s.Label, columnTypeResolver: ColumnTypeResolver,
            columnLevelResolver: ColumnLevelResolver, columnMarkerResolver: ColumnMarkerResolver, pill: true);
        AddContent(s.inner.Button);
        return new ColumnPickerHandle(s.inner.Button, s.Refresh);
    }

    /// <summary>Which bin knob a histogram bin rule shows.</summary>
    private sealed class BinControlVisibility
    {
        /// <summary>The count stepper for the user-count rule, the width field for the user-width rule.</summary>
        public static readonly BinControlVisibility SpecifyCount = new();

        /// <summary>Shows only the knob that belongs to <paramref name="rule"/>; a null knob is skipped.</summary>
        public void Apply(FrameworkElement? binsStepper, FrameworkElement? widthField, int rule) =>
            new BinRuleState { binsStepper = binsStepper, widthField = widthField }.ShowRuleFields(rule);
    }

    // ------------------ Summary format chip rows ------------------

    /// <summary>The label of the Format chip: the active layout choices, or the default.</summary>
    private static string FormatChipLabel(SummaryFormatModel model, Func<bool> hasSubgroups)
    {
        var parts = new List<string>();
        // Parts keep a fixed order, so ParamRow and StatCol together read "Param→Row, Stat→Col".
        if (model.ParamRow) parts.Add(Loc.T("Param→Row"));
        // Sub→Row is listed only when subgroups exist, so the label does not name a layout that
        // has no effect.
        if (model.SubgroupRow && hasSubgroups()) parts.Add(Loc.T("Sub→Row"));
        if (model.StatCol) parts.Add(Loc.T("Stat→Col"));
        // With nothing active the chip reads "Default" rather than an empty label.
        if (parts.Count == 0) return Loc.T("Default");
        return string.Join(", ", parts);
    }

    /// <summary>Whether the dimension named first is the only one left in the columns.</summary>
    private static bool Balanced(bool including, bool other, bool third) => including && !other && !third;

    // ------------------ Popover rows ------------------

    /// <summary>A caption, then one row per choice with a checkmark on the current one; picking
    /// another choice calls <paramref name="onPick"/> with its index.</summary>
    public static void ChipChoiceRows(StackPanel list, string label, IList<string> labels, int current,
        Action<int> onPick)
    {
        list.Children.Add(ChipCaption(label));
        for (int i = 0; i < labels.Count; i++)
        {
            int idx = i;
            list.Children.Add(PickRow(labels[i], i == current, () =>
            {
                if (idx != current) onPick(idx);
            }));
        }
    }

    /// <summary>
    /// The statistics as a grid (one column per <see cref="IStatChoice.Column"/>, in
    /// <see cref="IStatChoice.GridOrder"/>), then a percentile slider when the chosen statistic needs one
    /// and a confidence field when it needs one. <paramref name="q"/> and <paramref name="conf"/> are percents.
    /// </summary>
    public static void StatisticChoiceGrid(StackPanel list, IReadOnlyList<IStatChoice> stats, int code, Action<int> onStat,
        double q, Action<double> setQ, double conf, Action<double> setConf)
    {
        var grid = new Grid();
        var columns = stats.Select(s => s.Column).Distinct().OrderBy(c => c).ToList();
        for (int c = 0; c < columns.Count; c++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var column = new StackPanel { Margin = new Thickness(0, 0, c < columns.Count - 1 ? 8 : 0, 0) };
            string? group = null;
            foreach (var stat in stats.Where(s => s.Column == columns[c]).OrderBy(s => s.GridOrder))
            {
                if (!string.IsNullOrEmpty(stat.Group) && stat.Group != group)
                    column.Children.Add(ChipCaption(stat.Group));
                group = stat.Group;
                int statCode = stat.Code;
                column.Children.Add(PickRow(Loc.T(stat.Label), statCode == code, () =>
                {
                    // Clicking the chosen statistic changes nothing.
                    if (statCode != code) onStat(statCode);
                }));
            }
            Grid.SetColumn(column, c);
            grid.Children.Add(column);
        }
        list.Children.Add(grid);
        var chosen = stats.FirstOrDefault(s => s.Code == code);
        if (chosen is null) return;
        if (chosen.NeedsPercentile)
            list.Children.Add(ChipSlider("Percentile", q / 100.0, 0, 1, v => setQ(v * 100.0)));
        if (chosen.NeedsConfidence)
            list.Children.Add(ChipConfidenceLevelField(conf, setConf));
    }

    /// <summary>
    /// A checkbox naming an optional number beside its field; the field is enabled while the box is
    /// checked. In a popover both commit when it closes, elsewhere at once.
    /// </summary>
    public static FrameworkElement ChipToggledDoubleField(string label, bool on, double value,
        Action<bool> onToggle, Action<double> onValue)
    {
        var check = new CheckBox
        {
            Content = Loc.T(label),
            IsChecked = on,
            MinWidth = 84,
            FontSize = StratumTheme.BodySize,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var box = new TextBox
        {
            Text = StatsFormat.FieldText(value, 3),
            Width = 64,
            IsEnabled = on,
            FontSize = StratumTheme.BodySize,
            TextAlignment = TextAlignment.Right,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
        row.Children.Add(check);
        row.Children.Add(box);
        var s = new ToggledNumberState
        {
            box = box, current = value, onValue = onValue, currentOn = on, onToggle = onToggle, row = row,
        };
        box.TextChanged += s.OnTextChanged;
        check.Checked += s.OnChecked;
        check.Unchecked += s.OnUnchecked;
        row.Loaded += s.OnLoaded;
        box.LostFocus += s.OnLostFocus;
        box.KeyDown += s.OnKeyDown;
        SetDraftCommit(row, s.Commit);
        return row;
    }

    /// <summary>The confidence level field, in percent within the engine's typed range; muted when not
    /// <paramref name="enabled"/>.</summary>
    public static FrameworkElement ChipConfidenceLevelField(double percent, Action<double> onChange, bool enabled = true)
    {
        var (min, max) = EngineConstants.ConfidenceLevelTypedRange;
        var row = ChipDoubleField("Confidence Level", percent, min, max, onChange, fractionDigits: 2);
        SetRowEnabled(row, enabled);
        return row;
    }

    /// <summary>A picker over plain items inside a popover: the column picker without column decoration.</summary>
    public static UIElement ChipMenu(string label, IList<string> items, ISet<string> selection, bool multi, Action changed)
    {
        var handle = ColumnPicker(label, items.ToList(), selection, changed,
            maxSelections: multi ? null : 1, keysAreIdentifiers: true);
        handle.Button.Margin = new Thickness(0, 2, 0, 2);
        handle.Button.HorizontalAlignment = HorizontalAlignment.Left;
        return handle.Button;
    }

    /// <summary>A text field whose edit is handed to <paramref name="onText"/> when the popover closes,
    /// only when it changed.</summary>
    public static void SyncTextRow(StackPanel panel, string label, Func<string> text, Action<string> onText)
    {
        string original = text();
        var box = new TextBox { Text = original, MinWidth = 220, Margin = new Thickness(0, 2, 0, 2) };
        AutomationProperties.SetName(box, Loc.T(label));
        SetDraftCommit(box, () =>
        {
            if (box.Text == original) return;
            original = box.Text;
            onText(box.Text);
        });
        panel.Children.Add(box);
    }

    /// <summary>Small- and large-step sizes for a 0–1 slider: one and ten percent.</summary>
    public static void ApplyPercentSteps(Slider slider)
    {
        slider.SmallChange = 0.01;
        slider.LargeChange = 0.1;
    }

    /// <summary>The tallest a popover grows before it scrolls: most of the screen's work area.</summary>
    public static double PanelCeiling() => SystemParameters.WorkArea.Height * 0.8;

    /// <summary>
    /// A form label in a grid cell of the shared label width, so the labels of one form line up. The
    /// topmost ancestor becomes the size scope once the cell is loaded, unless a scope is already there.
    /// </summary>
    public static FrameworkElement FormLabel(TextBlock text)
    {
        var cell = new Grid { VerticalAlignment = VerticalAlignment.Center };
        cell.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = FormLabelGroup });
        text.VerticalAlignment = VerticalAlignment.Center;
        text.Margin = new Thickness(0, 0, 8, 0);
        cell.Children.Add(text);
        cell.Loaded += new SharedSizeScopeState { cell = cell }.OnLoaded;
        return cell;
    }

    /// <summary>
    /// Why a workflow column variable cannot be chosen in a picker, or null when it can: columns the
    /// picker does not offer (<paramref name="here"/> counts a column's presence), more than one column
    /// for a one-column picker, or columns excluded here or beyond the cap.
    /// </summary>
    public static string? VariableRowRefusal(WorkflowColumnVariableDto v, ISet<string>? excluded, int? cap,
        Func<string, int> here)
    {
        var strays = v.Columns.Where(c => here(c) == 0).ToList();
        if (strays.Count > 0)
            return Loc.Fill("Picks columns this picker does not take: %@", string.Join(", ", strays));
        if (cap == 1 && v.Columns.Count != 1)
            return Loc.T("Picks more than one column");
        if (excluded != null && v.Columns.Any(excluded.Contains) || cap is { } max && v.Columns.Count > max)
            return Loc.T("Picks columns this picker cannot take here");
        return null;
    }

    /// <summary>The − and + of a popover stepper.</summary>
    private static Button ArrowStepper(string glyph) => EmoButton(glyph);

    /// <summary>The − and + of a bar stepper.</summary>
    private static Button PopupButton(string glyph) => EmoButton(glyph);

    // ------------------ The column picker ------------------

    /// <summary>
    /// A toggle showing the label over the current selection that opens the column picker: a search
    /// box, the workflow's column variables, the columns (checkboxes, or pick rows for a one-column
    /// picker), Select All with the count, and Done. The selection is edited as a copy and committed
    /// in place when the popover closes. <paramref name="pill"/> styles the toggle as a bar pill.
    /// </summary>
    public static ColumnPickerHandle ColumnPicker(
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
        Func<string, string>? columnLabelResolver = null,
        Func<string, string>? columnTypeResolver = null,
        Func<string, string>? columnLevelResolver = null,
        Func<string, IEnumerable<string>>? columnMarkerResolver = null,
        bool keysAreIdentifiers = false,
        bool summaryShowsCount = false,
        ColumnPickerRowChoice? rowChoice = null,
        bool pill = false,
        Func<string>? requireSelectionDefaultNow = null)
    {
        var s = new ColumnPickerState
        {
            columnLabelResolver = columnLabelResolver,
            noneText = noneLabel ?? Loc.T("None"),
            summaryShowsCount = summaryShowsCount,
            maxSelections = maxSelections,
            single = maxSelections == 1,
            keysAreIdentifiers = keysAreIdentifiers,
            requireSelection = requireSelection,
            rowChoice = rowChoice,
            stagedChoices = new Dictionary<string, int>(),
            columns = columns,
            selection = selection,
            columnTypeResolver = columnTypeResolver,
            columnLevelResolver = columnLevelResolver,
            columnMarkerResolver = columnMarkerResolver,
            excluded = excluded,
            allowNone = allowNone,
            requireSelectionDefaultNow = requireSelectionDefaultNow,
            requireSelectionDefault = requireSelectionDefault,
            onCommitted = onCommitted,
            staged = new HashSet<string>(selection),
        };
        s.showResolver = ColumnPickerLabels.Resolver(columns, columnLabelResolver);
        (s.summary, s.toggle, s.search, s.variablesHost, s.listPanel, s.countText, s.selectAll, var done, s.popup) =
            PickerParts(label, s.SummaryFor(selection), pill);
        if (s.single) s.selectAll.Visibility = Visibility.Collapsed;

        s.search.TextChanged += s.OnSearchChanged;
        s.selectAll.Click += s.OnSelectAllClick;
        done.Click += s.OnDoneClick;
        s.popup.KeyDown += s.OnKeyDown;
        s.popup.Closed += s.OnPopupClosed;
        s.toggle.Checked += s.OnToggleChecked;
        s.toggle.Unchecked += s.OnDismiss;
        return new ColumnPickerHandle(s.toggle, s.RefreshSummary);
    }

    /// <summary>
    /// The column pickers' parts: a toggle showing the label over <paramref name="summaryText"/>, and
    /// its popover of the label, a search box, the variables, the list, and a footer of Select All,
    /// the count and Done.
    /// </summary>
    private static (TextBlock, ToggleButton, TextBox, StackPanel, PickerList, TextBlock, Button, Button, OwnedPopup)
        PickerParts(string label, string summaryText, bool pill)
    {
        var summary = new TextBlock
        {
            Text = summaryText,
            FontSize = StratumTheme.CaptionSize,
            Foreground = Secondary,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 200,
        };
        var toggle = new ToggleButton
        {
            Content = ControlBarFace.Pill(label, summary),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        };
        if (pill) ControlBarPill.Apply(toggle);

        var search = new TextBox { Margin = new Thickness(0, 0, 0, 6), FontSize = StratumTheme.BodySize };
        AutomationProperties.SetName(search, Loc.T("Search"));
        var listPanel = new PickerList();
        var variablesHost = new StackPanel();
        var countText = new TextBlock
        {
            FontSize = StratumTheme.CaptionSize,
            Foreground = Secondary,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 8, 0),
        };
        var selectAll = new Button { Content = Loc.T("Select All"), Padding = new Thickness(8, 2, 8, 2) };
        var done = new Button { Content = Loc.T("Done"), Padding = new Thickness(12, 2, 12, 2), IsDefault = true };

        var footer = new DockPanel { Margin = new Thickness(0, 6, 0, 0), LastChildFill = true };
        DockPanel.SetDock(selectAll, Dock.Left);
        DockPanel.SetDock(done, Dock.Right);
        footer.Children.Add(selectAll);
        footer.Children.Add(done);
        footer.Children.Add(countText);

        var content = new StackPanel { Margin = new Thickness(8), MinWidth = 260 };
        content.Children.Add(new TextBlock
        {
            Text = Loc.T(label),
            FontWeight = FontWeights.SemiBold,
            FontSize = StratumTheme.BodySize,
            Margin = new Thickness(0, 0, 0, 6),
        });
        content.Children.Add(search);
        content.Children.Add(variablesHost);
        content.Children.Add(listPanel);
        content.Children.Add(footer);
        var popup = new OwnedPopup
        {
            PlacementTarget = toggle,
            Placement = PlacementMode.Bottom,
            StaysOpen = false,
            AllowsTransparency = true,
            Child = PopoverHost(content),
        };
        FocusFilterOnOpen(popup, search);
        return (summary, toggle, search, variablesHost, listPanel, countText, selectAll, done, popup);
    }
}
