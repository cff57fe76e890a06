/*
 * Builds the per-tool options bar. The bar is a Border whose only child is a wrapping panel, and
 * the Add* methods append labelled widgets to it: pickers, segmented buttons, toggles, text and
 * number fields, steppers and chips. Each widget reports user edits only through the callback the
 * caller passes in. Number fields validate and revert bad text, and steppers batch rapid clicks
 * through a settle coalescer that is flushed when the widget unloads. The bar records the
 * interface scale its widgets were built at, so ApplyInterfaceScale can rescale by a ratio, and
 * Clear resets that record. Static helpers build trend-fit popup rows, detect whether an element
 * sits in a popup, and commit pending text drafts by walking the logical tree.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// Options bar above the output — one instance per tool. One flowing, wrapping row of labelled controls.
/// </summary>
public sealed partial class StratumControlBar : Border
{
    /// <summary>
    /// Holds every added widget. Clear empties this panel rather than replacing it, so the Border's
    /// child never changes after construction.
    /// </summary>
    private readonly ControlBarWrapPanel _bar;
    /// <summary>
    /// Records the scale the current widgets were built at. ApplyInterfaceScale divides the new
    /// scale by this value, so the ratio is always relative to what is on screen and repeated calls
    /// do not compound.
    /// </summary>
    private double _appliedScale;

    private const string FormLabelGroup = "FormLabel";
    public const string ParameterGalleryToken = "\u0001parameters";

    public Func<string, string>? ColumnTypeResolver { get; set; }

    public Func<string, string>? ColumnLevelResolver { get; set; }

    public Func<string, IEnumerable<string>>? ColumnMarkerResolver { get; set; }

    public Func<string, string>? ColumnLabelResolver { get; set; }

    public StratumControlBar()
    {
        // Recording the scale here makes a later ApplyInterfaceScale at the same scale a no-op.
        _appliedScale = StratumTheme.InterfaceScale;
        InteractionTargets.SetArea(this, InteractionArea.OptionsBar);
        var layout = EngineConstants.ControlBar;
        Background = new SolidColorBrush(StratumTheme.ControlBackground);
        BorderThickness = new Thickness(0);
        Padding = new Thickness(layout.BandPaddingHorizontal, layout.BandPaddingVertical,
            layout.BandPaddingHorizontal, layout.BandPaddingVertical);
        Margin = new Thickness(0, 0, 0, layout.BandGap);
        // Sets an inherited font size on the bar itself, so any text inside that does not set its
        // own size follows the theme body size.
        TextElement.SetFontSize(this, StratumTheme.BodySize);
        // Only RowSpacing is changed after construction, by SetHintRowSpacing; the other two
        // spacings keep these layout values.
        _bar = new ControlBarWrapPanel
        {
            ControlSpacing = layout.ControlSpacing,
            RowSpacing = layout.RowSpacing,
            GroupSpacing = layout.GroupSpacing
        };
        Child = _bar;
    }

    /// <summary>
    /// Re-sizes the widgets built at the previous interface scale.
    /// </summary>
    public void ApplyInterfaceScale()
    {
        double scale = StratumTheme.InterfaceScale;
        // Example: widgets built at 1.0 and the scale now 1.25 give a ratio of 1.25. If no
        // positive scale was recorded, the ratio falls back to 1 and the method returns early.
        double ratio = _appliedScale > 0 ? scale / _appliedScale : 1;
        // A ratio within 0.001 of 1 skips the rescale entirely, so near-identical scales do not
        // trigger a pass over the widgets.
        if (Math.Abs(ratio - 1) < 0.001)
        {
            return;
        }
        StratumTheme.ScaleFontSizes(this, ratio);
        ControlBarFace.RescaleChips(this);
        // The new scale is recorded only after the fonts and chips are rescaled, so the next ratio
        // is measured from the size the widgets now have.
        _appliedScale = scale;
    }

    public void Clear()
    {
        _bar.Children.Clear();
        // Once the widgets are removed, nothing remains at the old scale, so the record resets to
        // the current scale. The bar's font size is restored because ScaleFontSizes may have
        // changed it on the bar itself.
        _appliedScale = StratumTheme.InterfaceScale;
        TextElement.SetFontSize(this, StratumTheme.BodySize);
    }

    /// <summary>
    /// Localizes the label text and leaves a 6-pixel gap before the control to its right.
    /// </summary>
    private static TextBlock Label(string text) => new()
    {
        Text = Loc.T(text),
        VerticalAlignment = VerticalAlignment.Center,
        FontSize = StratumTheme.BodySize,
        Margin = new Thickness(0, 0, 6, 0)
    };

    /// <summary>
    /// Widens the row pitch by the hint row extra while contextual hints are shown.
    /// </summary>
    public void SetHintRowSpacing(bool on)
    {
        var layout = EngineConstants.ControlBar;
        // Example: with hints on, the pitch is RowSpacing + HintRowExtra; turning hints off
        // restores the base RowSpacing. The measure is invalidated so the panel re-wraps its rows
        // with the new pitch.
        _bar.RowSpacing = layout.RowSpacing + (on ? layout.HintRowExtra : 0);
        _bar.InvalidateMeasure();
    }

    private void AddItem(FrameworkElement e)
    {
        // The margin is zeroed because the wrap panel supplies all spacing between items; a
        // leftover margin would add to that spacing.
        e.Margin = new Thickness(0);
        e.VerticalAlignment = VerticalAlignment.Center;
        _bar.Children.Add(e);
    }

    public ComboBox AddPicker(string label, IList<string> items, int selected, Action<int> onChange)
    {
        // SelectedIndex is set before the handler is attached, so building the picker never calls
        // onChange.
        var combo = new ComboBox
        {
            ItemsSource = items,
            SelectedIndex = selected,
            MinWidth = 90,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = StratumTheme.BodySize
        };
        combo.SelectionChanged += (_, _) =>
        {
            // When the selection is cleared, SelectedIndex becomes -1, and that case is not
            // reported to onChange.
            if (combo.SelectedIndex >= 0)
            {
                onChange(combo.SelectedIndex);
            }
        };
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(Label(label));
        panel.Children.Add(combo);
        AddItem(panel);
        // Returns the combo box rather than the labelled panel, so the caller can change its items
        // or selection later.
        return combo;
    }

    /// <summary>Labelled segmented control.</summary>
    public StackPanel AddSegmented(string label, IList<string> items, int selected, Action<int> onChange)
    {
        var seg = SegmentedButtons(items, selected, onChange);
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(Label(label));
        panel.Children.Add(seg);
        AddItem(panel);
        // Returns the host of the segment buttons, not the panel that also holds the label.
        return seg;
    }

    public FrameworkElement AddMatrixPicker(bool standardise, Action<bool> onChange)
    {
        var panel = new StackPanel { Orientation = Orientation.Vertical };
        panel.Children.Add(new TextBlock
        {
            Text = Loc.T("Matrix"), FontSize = StratumTheme.BodySize,
            Margin = new Thickness(0, 0, 0, 1)
        });
        // Index 0 is Correlation, so it maps to standardise = true, and Covariance maps to false.
        // The lambda turns the clicked index back into that bool.
        panel.Children.Add(SegmentedButtons(["Correlation", "Covariance"], standardise ? 0 : 1,
            i => onChange(i == 0)));
        AddItem(panel);
        return panel;
    }

    /// <summary>Rows and Columns pickers for a correspondence table, followed by the Frequency picker and the
    /// Include Missing toggle.</summary>
    public void AddCorrespondenceColumnControls(IReadOnlyList<string> discrete,
        IReadOnlyList<string> frequencyColumns,
        Func<string> rowVar, Action<string> setRowVar,
        Func<string> colVar, Action<string> setColVar,
        Func<string> frequency, Action<string> setFrequency,
        bool inclMissing, Action<bool> setInclMissing, Action onChanged)
    {
        // Each picker gets a one-element set seeded from the current value. An empty string means
        // nothing is chosen, so the set starts empty.
        var rowSel = new HashSet<string>();
        if (rowVar().Length > 0)
        {
            rowSel.Add(rowVar());
        }
        var colSel = new HashSet<string>();
        if (colVar().Length > 0)
        {
            colSel.Add(colVar());
        }

        AddColumnPicker("Rows", discrete, rowSel, () =>
        {
            // If the selection is cleared, the previous row variable is kept, but onChanged still
            // runs.
            if (rowSel.Count > 0)
            {
                setRowVar(rowSel.First());
            }
            onChanged();
        },
            false, 1, false, null,
            excluded: () => new HashSet<string> { colVar(), frequency() })
            .Button.WithHint("correspondence.row");

        AddColumnPicker("Columns", discrete, colSel, () =>
        {
            if (colSel.Count > 0)
            {
                setColVar(colSel.First());
            }
            onChanged();
        },
            false, 1, false, null,
            excluded: () => new HashSet<string> { rowVar(), frequency() })
            .Button.WithHint("correspondence.column");

        // The frequency picker shares the same onChanged callback, so a change to any of the three
        // pickers triggers the same refresh.
        AddCorrespondenceFrequencyPicker(frequencyColumns, frequency, setFrequency, rowVar, colVar, onChanged,
            "correspondence.frequency");
        AddDivider();
        var includeMissing = AddToggle("Include Missing", inclMissing, on =>
        {
            setInclMissing(on);
            onChanged();
        });
        includeMissing.WithHint("correspondence.includeMissing");
        includeMissing.ToolTip = Loc.T(
            "Fold blank cells into a shared [Missing] category instead of dropping them.");
    }

    public void AddCorrespondenceFrequencyPicker(IReadOnlyList<string> frequencyColumns,
        Func<string> frequency, Action<string> setFrequency,
        Func<string> rowVar, Func<string> colVar, Action onChanged, string hint)
    {
        var sel = new HashSet<string>();
        if (frequency().Length > 0)
        {
            sel.Add(frequency());
        }
        AddColumnPicker("Frequency", frequencyColumns, sel, () =>
        {
            // Unlike Rows and Columns, clearing the frequency selection stores an empty string
            // rather than keeping the old value.
            setFrequency(sel.Count > 0 ? sel.First() : "");
            onChanged();
        },
            true, 1, false, null,
            excluded: () => new HashSet<string> { rowVar(), colVar() })
            .Button.WithHint(hint);
    }

    private static StackPanel SegmentedButtons(IList<string> items, int selected, Action<int> onChange)
    {
        var edge = SegmentedLook.Edge;
        var host = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        var buttons = new List<(Button, int)>();
        // The selected index is shared by every button's click handler and by Refresh. One local
        // variable therefore tracks the selection for the whole group.
        int current = selected;
        void Refresh()
        {
            foreach (var (b, idx) in buttons)
            {
                SegmentedLook.Apply(b, idx == current);
            }
        }
        for (int i = 0; i < items.Count; i++)
        {
            int idx = i;
            var b = new Button
            {
                Content = Loc.T(items[i]),
                FontSize = StratumTheme.BodySize,
                Padding = new Thickness(12, 3, 12, 3),
                BorderBrush = edge,
                BorderThickness = new Thickness(i == 0 ? 1 : 0, 1, 1, 1)
            };
            b.Click += (_, _) =>
            {
                // Clicking the segment that is already selected does nothing and calls no
                // callback.
                if (current == idx)
                {
                    return;
                }
                current = idx;
                Refresh();
                onChange(idx);
            };
            buttons.Add((b, idx));
            host.Children.Add(b);
        }
        // Styles the initial selection. If selected matches no index, no segment is highlighted.
        Refresh();
        return host;
    }

    public CheckBox AddToggle(string label, bool isChecked, Action<bool> onChange)
    {
        var box = new CheckBox
        {
            Content = Loc.T(label),
            IsChecked = isChecked,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = StratumTheme.BodySize
        };
        // IsChecked is set before these handlers are attached, so building the toggle never fires
        // onChange.
        box.Checked += (_, _) => onChange(true);
        box.Unchecked += (_, _) => onChange(false);
        AddItem(box);
        return box;
    }

    public TextBox AddTextField(string label, string text, string placeholder, Action<string> onChange)
    {
        var box = new TextBox
        {
            Text = text,
            MinWidth = 90,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = StratumTheme.BodySize,
            ToolTip = placeholder
        };
        // Commits on focus loss and on Enter. Pressing Enter and then leaving the field reports
        // the same text twice, because nothing compares it with the last value sent.
        box.LostFocus += (_, _) => onChange(box.Text);
        box.KeyDown += (_, e) => { if (e.Key == Key.Enter) onChange(box.Text); };
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(Label(label));
        panel.Children.Add(box);
        AddItem(panel);
        return box;
    }

    public FrameworkElement AddDoubleField(string label, double value, Action<double> onChange,
        Func<double, bool>? accepts = null)
    {
        // Holds the last committed value. Rejected text reverts to this value, and text equal to
        // it is not reported again.
        double current = value;
        var box = new TextBox
        {
            Text = StatsFormat.FieldText(current, 3),
            MinWidth = 70,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = StratumTheme.BodySize
        };
        void Commit()
        {
            // Parsing uses the invariant culture with Float style and no thousands separators.
            // "1.5" parses, but "1,5" fails and the field reverts.
            bool valid = double.TryParse(box.Text, NumberStyles.Float,
                CultureInfo.InvariantCulture, out var v);
            // An unchanged value returns early, so Enter followed by focus loss reports only once.
            if (valid && v == current)
            {
                return;
            }
            // A value the predicate rejects is refused here, at the field, and the text reverts. Fields with
            // no fixed domain pass no predicate and accept anything.
            if (!valid || (accepts is not null && !accepts(v)))
            {
                // Reverts the text to the last accepted value, formatted to 3 places, and skips
                // the callback.
                box.Text = StatsFormat.FieldText(current, 3);
                return;
            }
            current = v;
            onChange(v);
        }
        box.LostFocus += (_, _) => Commit();
        box.KeyDown += (_, e) => { if (e.Key == Key.Enter) Commit(); };
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(Label(label));
        panel.Children.Add(box);
        AddItem(panel);
        return panel;
    }

    /// <summary>
    /// A field for an optional number — blank means "Auto". Empty text maps to null. Used for the
    /// Histogram's Anchor.
    /// </summary>
    public FrameworkElement AddOptionalDoubleField(string label, double? value, Action<double?> onChange)
    {
        double? current = value;
        var box = new TextBox
        {
            Text = current is { } v ? StatsFormat.FieldText(v, 3) : "",
            MinWidth = 70,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = StratumTheme.BodySize,
            ToolTip = Loc.T("Auto")
        };
        // The field's state and its event handlers are held in a separate object, which is wired
        // to the box here.
        var s = new OptionalNumberFieldState { box = box, current = current, onChange = onChange };
        box.LostFocus += s.OnLostFocus;
        box.KeyDown += s.OnKeyDown;
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(Label(label));
        panel.Children.Add(box);
        AddItem(panel);
        return panel;
    }

    /// <summary>
    /// A coalescer that batches rapid stepper clicks into one deferred engine update.
    /// </summary>
    /// <remarks>
    /// A "−"/"+" nudge updates its own numeral immediately, then coalesces the expensive outputs. The
    /// pending update is flushed when the owner unloads, so the UI and the outputs do not disagree.
    /// </remarks>
    public static SettleCoalescer SettlingStepper(FrameworkElement owner)
    {
        // Uses Background dispatcher priority, so queued updates run after higher-priority input
        // and rendering work. The InputSettle constant sets the settle period.
        var coalescer = new SettleCoalescer(
            new DispatcherSettleScheduler(System.Windows.Threading.DispatcherPriority.Background),
            EngineConstants.InputSettle);
        // Flushing on Unloaded makes a queued batch still reach its callback when the widget
        // leaves the tree, rather than being lost.
        owner.Unloaded += (_, _) => coalescer.Flush();
        return coalescer;
    }

    public FrameworkElement AddStepper(string label, int value, int min, int max, Action<int> onChange)
    {
        // The maximum is passed as a function returning the fixed max.
        var count = new CountStepper(value, min, () => max);
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        var settle = SettlingStepper(panel);
        // Holds the last value reported. It starts at the initial count, so a batch that lands
        // back on the starting value reports nothing.
        int sent = count.Current;
        void Changed() => settle.Incidental(() =>
        {
            // Reads the count when the batch runs, not when it was queued, so only the latest
            // value is reported; a typed draft is committed first.
            int v = count.Take();
            if (v != sent)
            {
                sent = v;
                onChange(v);
            }
        });
        // Button steps and typed submissions both go through the same coalesced batch.
        count.Stepped += Changed;
        count.Submitted += Changed;
        panel.Children.Add(Label(label));
        count.AddTo(panel);
        AddItem(panel);
        return panel;
    }

    public FrameworkElement AddDoubleStepper(string label, double value, double min, double max,
        double step, Action<double> onChange, int fractionDigits = 2)
    {
        // The starting value is clamped but not reported. Example: value 12 with a range of 0–10
        // displays 10, and onChange is not called.
        double current = Math.Clamp(value, min, max);
        // A negative digit count is treated as 0. With 2 digits, 0.25 displays as "0.25".
        string Format() => current.ToString("F" + Math.Max(0, fractionDigits), CultureInfo.InvariantCulture);
        var valueText = new TextBlock
        {
            Text = Format(),
            MinWidth = 36,
            TextAlignment = TextAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = StratumTheme.BodySize
        };
        var minus = PopupButton("\u2212");
        var plus = PopupButton("+");
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        var settle = SettlingStepper(panel);
        void Apply(double v)
        {
            double clamped = Math.Clamp(v, min, max);
            // At a bound, a further click clamps back to the same value and is ignored. Example:
            // max 1, current 1, step 0.1 gives 1.1, which clamps to 1, so nothing changes.
            if (Math.Abs(clamped - current) < 1e-12)
            {
                return;
            }
            current = clamped;
            valueText.Text = Format();
            // The numeral updates at once, while onChange is deferred. The lambda captures the
            // variable rather than a copy, so when the batch runs it reports the latest value.
            settle.Incidental(() => onChange(current));
        }
        minus.Click += (_, _) => Apply(current - step);
        plus.Click += (_, _) => Apply(current + step);
        panel.Children.Add(Label(label));
        panel.Children.Add(minus);
        panel.Children.Add(valueText);
        panel.Children.Add(plus);
        AddItem(panel);
        return panel;
    }

    public FrameworkElement AddContent(FrameworkElement content)
    {
        AddItem(content);
        return content;
    }

    public LiveChipHandle AddLiveOptionsChip(string label, Func<string> summary,
        Action<StackPanel> build)
    {
        var handle = LiveChip(label, summary, build, LiveChipFace.TitleOverSummary);
        AddItem(handle.Button);
        return handle;
    }

    /// <summary>Bin Rule picker plus either the count stepper (Specify) or the width field (Width) — the
    /// shared bar for Histogram and Assumptions. <paramref name="setAnchor"/> optionally adds the Anchor
    /// field.</summary>
    public void AddBinControls(int rule, int bins, double width,
        Action<int> setRule, Action<int> setBins, Action<double> setWidth,
        double? anchor = null, Action<double?>? setAnchor = null)
    {
        FrameworkElement? binsStepper = null, widthField = null;
        AddMenuPicker("Bin Rule", EngineConstants.PickerLabels("histBinRule"), rule, i =>
        {
            setRule(i);
            BinControlVisibility.SpecifyCount.Apply(binsStepper, widthField, i);
        }).WithHint("histogram.binRule");
        var limits = EngineConstants.Limits.HistogramBinCount;
        binsStepper = AddStepper("Bins", bins, limits.Lo, limits.Hi, setBins).WithHint("histogram.binCount");
        // The field shows the resolved bin width rather than the raw value passed in, and rejects
        // any value HistogramAcceptsBinWidth refuses.
        widthField = AddDoubleField("Bin Width", EngineConstants.HistogramResolvedBinWidth(width), setWidth,
            EngineConstants.HistogramAcceptsBinWidth).WithHint("histogram.binWidth");
        BinControlVisibility.SpecifyCount.Apply(binsStepper, widthField, rule);
        if (setAnchor is not null)
        {
            // The Anchor field is added only when a setter is supplied; otherwise the anchor value
            // is ignored.
            AddOptionalDoubleField("Anchor", anchor, setAnchor).WithHint("histogram.binAnchor");
        }
    }

    /// <summary>
    /// Popup rows for a Trend overlay: the Fit choice, then its window, smoothing and per-group options.
    /// <paramref name="fitCode"/> is the current choice's stable code.
    /// </summary>
    public static void TrendFitRows(StackPanel list, IReadOnlyList<ScatterFitInfo> fits, int fitCode,
        Action<int> onFit,
        double smooth, Action<double> onSmooth,
        bool perGroup = false, Action<bool>? onPerGroup = null, bool hasGroups = false,
        int window = 0, Action<int>? onWindow = null, bool centered = false, Action<bool>? onCentered = null,
        bool showOverall = false, Action<bool>? onShowOverall = null)
    {
        if (fits.Count == 0)
        {
            return; // an entry with no fits at all draws no Fit row at all
        }
        // Locate the current fit by its stable code, never by list position. A code with no matching entry
        // in the list falls back to the first row.
        int current = 0;
        // The loop does not break, so if several entries share the code, the last match wins.
        for (int i = 0; i < fits.Count; i++)
        {
            if (fits[i].Code == fitCode)
            {
                current = i;
            }
        }
        var info = fits[current];
        ChipChoiceRows(list, "Fit",
            LocalizedChoice.For(fits.Select(f => f.Label).ToList(), Loc.ScatterFitName).Select(c => c.Label).ToList(),
            current, i => onFit(fits[i].Code));
        // Because && binds tighter than ||, this reads as IsSmoother or (per-group callback
        // present, fit not "None", and groups exist). The separator appears whenever either block
        // of rows below will follow.
        if (info.IsSmoother || (onPerGroup is not null && info.Label != "None") && hasGroups)
        {
            list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
        }
        // Moving Average is matched by its label and needs both callbacks. Without them, it falls
        // through to the slider branch if it counts as a smoother.
        if (info.Label == "Moving Average" && onWindow is not null && onCentered is not null)
        {
            // The window steps by 1, from 2 to 500.
            list.Children.Add(ChipStepper("Window", window, 2, 500, 1, onWindow));
            var cen = ChipCheck("Centered", centered, onCentered);
            cen.ToolTip = Loc.T("Centered averages around each point; off = trailing (current + preceding values).");
            list.Children.Add(cen);
        }
        else if (info.IsSmoother)
        {
            // The smoothing slider ranges from 0.05 to 1.
            list.Children.Add(ChipSlider("Smooth", smooth, 0.05, 1, onSmooth));
        }
        if ((onPerGroup is not null && info.Label != "None") && hasGroups)
        {
            list.Children.Add(ChipCheck("Each Sub-Group", perGroup, onPerGroup));
            // Show Overall is offered only while per-group fitting is on and its callback is
            // supplied.
            if (perGroup && onShowOverall is not null)
            {
                var overall = ChipCheck("Show Overall", showOverall, onShowOverall);
                overall.ToolTip = Loc.T(
                    "Also draws the fit over every point, dashed in neutral ink, beside each group's fit — the standard picture of Simpson's paradox.");
                list.Children.Add(overall);
            }
        }
    }

    public LiveChipHandle AddReferenceLinesChip(Func<string> text, Action<string> onText,
        Func<string> summary)
    {
        return AddLiveOptionsChip("Reference Lines", summary, panel =>
            SyncTextRow(panel, "Reference Lines", text, onText));
    }

    /// <summary>
    /// A popup row that runs a command rather than setting a value — "Restore Defaults".
    /// </summary>
    public static Button ChipActionRow(string label, Action onClick) =>
        PickRow(Loc.T(label), false, onClick);

    /// <summary>Whether the element sits inside a popup.</summary>
    public static bool InPopup(DependencyObject element)
    {
        // Walks logical parents only. Content placed in a popup is found through the Popup that
        // owns it, even though the content is not in the main window's visual tree.
        for (var parent = LogicalTreeHelper.GetParent(element);
                 parent is not null;
                 parent = LogicalTreeHelper.GetParent(parent))
        {
            if (parent is Popup)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Registers the commit action an option row's text field needs for <see cref="CommitDrafts"/>.
    /// </summary>
    public static void SetDraftCommit(DependencyObject row, Action commit) =>
        row.SetValue(DraftCommitProperty, commit);

    /// <summary>
    /// Commits every option row's in-progress text entry found in the logical tree below the root.
    /// </summary>
    public static void CommitDrafts(DependencyObject? root)
    {
        if (root is null)
        {
            return;
        }
        // The root's own commit runs before its children's, giving a depth-first, parent-first
        // order.
        if (root.GetValue(DraftCommitProperty) is Action commit)
        {
            commit();
        }
        // OfType skips logical children that are not dependency objects, such as plain string
        // content, since those cannot carry a commit action.
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
        {
            CommitDrafts(child);
        }
    }
}
