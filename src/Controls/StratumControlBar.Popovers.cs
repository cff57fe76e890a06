/*
 * Builds the control bar's popover chips and the small form widgets placed inside their panels:
 * labelled rows, pickers, checkboxes, integer and fractional steppers, numeric fields, percent
 * sliders and variable pick rows. Each editable widget keeps its own last-committed value and
 * calls its callback only when that value really changes. Typed text is folded in on Enter or
 * focus loss, and also through SetDraftCommit, because closing a popover runs CommitDrafts over
 * the panel's contents. The live chips hold a handle that is assigned after AddLiveOptionsChip
 * returns, so their toggles call Rebuild through a null-conditional to re-mute the dependent rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;
using static StratumWin.Theme.StratumTheme;

namespace StratumWin.Controls
{
    /// <summary>
    /// The grey pill that sits over every visualisation page: one chip per
    /// analysis decision, each opening a popover of options.
    /// </summary>
    public sealed partial class StratumControlBar : Border
    {
        /// <summary>
        /// Wraps a form in a vertical-only scroll viewer capped at PanelCeiling() inside a
        /// one-pixel framed border, so a tall form scrolls instead of growing past the cap.
        /// </summary>
        private static Border PopoverHost(UIElement form)
        {
            var scroller = new ScrollViewer
            {
                Content = form,
                MaxHeight = PanelCeiling(),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            };
            // The ceiling is evaluated again once the viewer is loaded, so the cap reflects the
            // value at display time rather than only the value at construction.
            scroller.Loaded += (_, _) => scroller.MaxHeight = PanelCeiling();
            return new Border
            {
                Background = new SolidColorBrush(StratumTheme.WindowBackground),
                BorderBrush = new SolidColorBrush(StratumTheme.Separator),
                BorderThickness = new Thickness(1),
                Child = scroller,
            };
        }

        /// <summary>Pill row button: the chip face is the toggle itself, so the
        /// same pill grammar as Mode/Charts/Display applies, checked pressed.</summary>
        public ToggleButton AddPopover(string label, Func<UIElement> buildContents)
        {
            var toggle = ControlBarPill.Apply(new ToggleButton
            {
                Content = ControlBarFace.Word(label, true),
                FontSize = StratumTheme.BodySize,
                VerticalAlignment = VerticalAlignment.Center,
            }, false);

            // StaysOpen = false lets a click outside the panel close it, and that close runs the
            // Closed handler below.
            var popup = new OwnedPopup
            {
                PlacementTarget = toggle,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true,
            };
            // This starts at zero, so the guard below only blocks a first open if the tick count
            // is still within the guard window of zero.
            var lastClosed = 0;   // TickCount the panel last closed — reopen guard
            toggle.Checked += (_, _) =>
            {
                // The unsigned cast keeps the elapsed time right across tick-count wraparound in
                // unchecked arithmetic. For example, a close at int.MaxValue − 10 and a check at
                // int.MinValue + 5 gives 16. A negative difference becomes a huge unsigned value
                // and passes the guard. The guard stops a click that dismissed the panel from
                // immediately checking the pill again.
                if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds) { toggle.IsChecked = false; return; }
                // The contents are built fresh on every open, so the form reads current state, and
                // the previous panel's child is replaced.
                popup.Child = PopoverHost(buildContents());
                popup.IsOpen = true;
            };
            // Unchecking closes the panel, and Closed then sets IsChecked to false again, which is
            // already its value.
            toggle.Unchecked += (_, _) => popup.IsOpen = false;
            popup.Closed += (_, _) =>
            {
                // The close time is recorded before the pill is unchecked, so the reopen guard
                // measures from this moment whether the panel was dismissed by the pill or by an
                // outside click.
                lastClosed = Environment.TickCount;
                toggle.IsChecked = false;
                // The moment the panel closes, every live option draft folds
                // in, so nothing typed is left uncommitted.
                StratumControlBar.CommitDrafts(popup.Child);
            };

            AddItem(toggle);
            return toggle;
        }

        public static UIElement SectionHeader(string text) => new TextBlock
        {
            Text = text,
            FontWeight = FontWeights.SemiBold,
            Foreground = Brushes.Gray,
            FontSize = CaptionSize,
            Margin = new Thickness(0, 0, 0, 4),
        };

        /// <summary>A labelled row inside a popover.</summary>
        public static UIElement PopoverRow(string label, UIElement control) => LabeledChipRow(label, control);

        /// <summary>A labelled row: a fixed-width label followed by its controls.</summary>
        public static StackPanel LabeledChipRow(string label, params UIElement[] controls)
        {
            // The label is used exactly as given, because the Chip* builders localize it before
            // calling. The fixed 84 minimum width keeps the controls of stacked rows in one column
            // when the labels are shorter.
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 2, 0, 2),
            };
            row.Children.Add(FormLabel(new TextBlock { Text = label, MinWidth = 84, FontSize = BodySize }));
            foreach (var control in controls)
                row.Children.Add(control);
            return row;
        }

        /// <summary>
        /// Wraps the text in a TextBlock and defers to the TextBlock overload.
        /// </summary>
        public static FrameworkElement FormLabel(string text) => FormLabel(new TextBlock { Text = text });

        public static UIElement PopoverRowPicker(string label, IList<string> items, int selected, Action<int> onChange, bool enabled = true)
        {
            // An out-of-range index is clamped. For example, 7 with three items selects index 2,
            // and −1 selects 0. Because the index is set before the handler is attached, the
            // initial selection never calls onChange.
            var combo = new ComboBox
            {
                ItemsSource = items,
                SelectedIndex = Math.Clamp(selected, 0, Math.Max(0, items.Count - 1)),
                MinWidth = 130,
                FontSize = BodySize,
                IsEnabled = enabled,
            };
            combo.SelectionChanged += (_, _) =>
            {
                // A cleared selection reports −1, and that is ignored.
                if (combo.SelectedIndex >= 0) onChange(combo.SelectedIndex);
            };
            var row = PopoverRow(label, combo);
            // Only the combo box is disabled; the row is just dimmed to match.
            if (row is FrameworkElement rowElement)
                rowElement.Opacity = enabled ? 1.0 : 0.45;
            return row;
        }

        public static CheckBox ChipCheck(string label, bool isChecked, Action<bool> onChange)
        {
            // IsChecked is set before the handlers are attached, so building the check does not
            // call onChange.
            var check = new CheckBox
            {
                Content = Loc.T(label),
                IsChecked = isChecked,
                FontSize = BodySize,
                Margin = new Thickness(0, 2, 0, 2),
            };
            check.Checked += (_, _) => onChange(true);
            check.Unchecked += (_, _) => onChange(false);
            return check;
        }

        /// <summary>A subsection heading.</summary>
        public static TextBlock ChipCaption(string label) => new()
        {
            Text = Loc.T(label),
            FontSize = CaptionSize,
            Foreground = Secondary,
            Margin = new Thickness(0, 6, 0, 2),
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 240 * InterfaceScale,
            HorizontalAlignment = HorizontalAlignment.Left,
        };

        /// <summary>A subsection blurb.</summary>
        public static TextBlock ChipExplanation(string text)
        {
            // Restyles the shared Explanation block with caption spacing and the same 240-unit
            // scaled width cap as ChipCaption.
            var block = Explanation(Loc.T(text));
            block.Margin = new Thickness(0, 6, 0, 2);
            block.MaxWidth = 240 * InterfaceScale;
            block.HorizontalAlignment = HorizontalAlignment.Left;
            return block;
        }

        /// <summary>A labelled − value + stepper; onChange fires once per
        /// committed value.</summary>
        public static FrameworkElement ChipStepper(string label, int value, int min, int max,
            int step, Action<int> onChange)
        {
            var inPopup = true;
            // The maximum is passed as a function; the stepper starts at the given value.
            var count = new CountStepper(value, min, () => max, step);
            var committed = count.Current;

            // Both a button step and a submitted typed value run the same deduplicating Commit.
            count.Stepped += () => Commit();
            count.Submitted += () => Commit();

            var stepper = new StackPanel { Orientation = Orientation.Horizontal };
            count.AddTo(stepper);
            var row = LabeledChipRow(Loc.T(label), stepper);
            row.Loaded += new RoutedEventHandler((_, _) =>
                inPopup = InPopup(row));
            // Registers Commit so that closing the popover folds in any draft typed into the
            // stepper.
            SetDraftCommit(row, () => Commit());
            return row;

            void Commit()
            {
                // Each value is reported only once, whichever of Stepped, Submitted or the draft
                // commit comes first; a repeat of the same value is dropped. A typed draft is
                // committed first.
                if (count.Take() == committed) return;
                // Current is read after Take, so a draft folded in by Take is the value that is
                // reported.
                committed = count.Current;
                onChange(committed);
            }
        }

        /// <summary>Stepper committing a fractional value — a quiet − value +
        /// cluster, one current value and one onChange per committed step.</summary>
        public static FrameworkElement ChipDoubleStepper(string label, double value,
            double min, double max, double step, Action<double> onChange,
            int fractionDigits = 1, string prefix = "", string suffix = "")
        {
            // The start value is clamped into range, and committed tracks the last value handed to
            // onChange.
            var current = Math.Clamp(value, min, max);
            var committed = current;
            var inPopup = true;
            var valueText = new TextBlock
            {
                Text = Display(),
                MinWidth = 40,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = BodySize,
            };

            void Committed(int direction)
            {
                // The value is clamped and then rounded to six places, so repeated fractional
                // steps do not build up binary error. For example, 0.1 + 0.2 gives
                // 0.30000000000000004, which is stored as 0.3, so later comparisons and the
                // display stay exact.
                var next = Math.Round(Math.Clamp(current + direction * step, min, max), 6);
                if (Math.Abs(next - current) <= 1e-9) return;    // at the limit
                current = next;
                valueText.Text = Display();
                if (Math.Abs(committed - current) <= 1e-9) return;
                committed = current;
                onChange(current);
            }

            // The minus button steps down and the plus button steps up, and each click commits at
            // once through Committed.
            var minus = ArrowStepper("−");
            var plus = ArrowStepper("+");
            minus.Click += (_, _) => Committed(-1);
            plus.Click += (_, _) => Committed(1);
            var row = LabeledChipRow(Loc.T(label), minus, valueText, plus);
            row.Loaded += new RoutedEventHandler((_, _) =>
                inPopup = InPopup(row));
            // Clicks already commit on each step, so this close-time commit only reports when
            // current and committed still differ.
            SetDraftCommit(row, () =>
            {
                if (Math.Abs(committed - current) <= 1e-9) return;
                committed = current;
                onChange(current);
            });
            return row;

            // Formats with the current culture and a fixed number of fraction digits. For example,
            // 2.5 with one digit and suffix " s" gives "2.5 s".
            string Display() => prefix + current.ToString("F" + fractionDigits) + suffix;
        }

        public LiveChipHandle AddDistStatisticsChip(Func<string> summary, Func<bool> shown, Action<bool> setShown,
            Func<int> mask, Action<int> setMask, IReadOnlyList<(string, int)> normality,
            Func<int> normalityCode, Action<int> setNormality)
        {
            // The builder lambdas capture this variable, so they see the handle once it is
            // assigned; during the first build it may still be null, which is why Rebuild is
            // called with ?.
            LiveChipHandle handle = null;
            handle = AddLiveOptionsChip("Statistics", summary, list =>
            {
                // Turning Statistics on or off rebuilds the form, so the picker, the per-statistic
                // checks and Defaults are re-muted to the new state.
                list.Children.Add(ChipCheck("Statistics", shown(), on =>
                {
                    setShown(on);
                    handle?.Rebuild();
                }));
                // Splits the (label, code) pairs into parallel lists, so a picker index maps
                // straight to its code.
                var codes = normality.Select(n => n.Item2).ToList();
                var labels = normality.Select(n => n.Item1).ToList();
                // A current code that is not in the list gives IndexOf −1, which falls back to the
                // first row.
                var selected = Math.Max(0, codes.IndexOf(normalityCode()));
                var picker = ChipPicker("Normality", labels, selected, i =>
                {
                    if (i >= 0 && i < codes.Count) setNormality(codes[i]);
                });
                SetRowEnabled(picker, shown());
                list.Children.Add(picker);
                // One check per statistic and a Defaults row, muted with Normality.
                var state = new ScaleOptionsState { shown = shown, setShown = setShown, mask = mask, setMask = setMask,
                    handle = handle, normality = normality, normalityCode = normalityCode, setNormality = setNormality };
                foreach (var (name, bit) in BoxStatBits.All)
                {
                    // Each check starts from its bit in the mask. For example, a mask of 0b0101
                    // checks the statistic whose bit is 0b0100 and clears the one whose bit is
                    // 0b0010.
                    var check = ChipCheck(name, (mask() & bit) != 0, new ScaleBitState { bit = bit, owner = state }.OnBitToggled);
                    SetRowEnabled(check, shown());
                    list.Children.Add(check);
                }
                // OnDefaults has an event-handler shape, so it is called with null sender and
                // arguments.
                var defaults = ChipActionRow("Defaults", () => state.OnDefaults(null, null));
                SetRowEnabled(defaults, shown());
                list.Children.Add(defaults);
            });
            return handle;
        }

        public LiveChipHandle AddSmallSlicesChip(Func<string> summary, Func<bool> useOther, Action<bool> setUseOther,
            Func<double> percent, Action<double> setPercent)
        {
            LiveChipHandle handle = null;
            handle = AddLiveOptionsChip("Small Slices", summary, list =>
            {
                // Toggling grouping rebuilds the form, so the threshold picker below is re-enabled
                // or muted.
                list.Children.Add(ChipCheck("Group Small", useOther(), on =>
                {
                    setUseOther(on);
                    handle?.Rebuild();
                }));
                var percents = EngineConstants.GroupSmallPercents;
                // The lookup uses exact double equality; a percent not in the list falls back to
                // index 2.
                var selected = percents.IndexOf(percent());
                if (selected < 0) selected = 2;
                var picker = ChipPicker("Below", EngineConstants.PickerLabels("groupSmallThreshold"), selected, i =>
                {
                    // The labels and the percents are separate lists, so the index is checked
                    // against the percent list before it is used.
                    if (i >= 0 && i < percents.Count) setPercent(percents[i]);
                });
                // This mutes the row by hand, just as SetRowEnabled does.
                picker.IsEnabled = useOther();
                picker.Opacity = useOther() ? 1.0 : 0.45;
                list.Children.Add(picker);
            });
            return handle;
        }

        /// <summary>A Statistic chip bound to the bar's live rows; each rebuild
        /// resyncs the form.</summary>
        public LiveChipHandle AddStatisticChip(Func<string> summary, IReadOnlyList<BarStatInfo> stats,
            Func<int> statCode, Action<int> setStatCode,
            Func<double> qPercent, Action<double> setQPercent,
            Func<double> confidencePercent, Action<double> setConfidencePercent)
        {
            LiveChipHandle handle = null;
            // A new statistic code is written and then the form is rebuilt. The q and confidence
            // values are read when the form is built and passed in as starting values.
            handle = AddLiveOptionsChip("Statistic", summary, list =>
                StatisticChoiceGrid(list, stats, statCode(),
                    code => { setStatCode(code); handle?.Rebuild(); },
                    qPercent(), setQPercent,
                    confidencePercent(), setConfidencePercent));
            return handle;
        }

        /// <summary>A numeric field row bound to `accepts` — a value the bounds
        /// reject resets the box to the committed value.</summary>
        public static FrameworkElement ChipDoubleField(string label, double value,
            double min, double max, Action<double> onChange,
            Func<double, bool> accepts = null, int fractionDigits = 3,
            FrameworkElement sentenceLabel = null)
        {
            // The initial text is set before TextChanged is attached, so draft starts as null and
            // a close with nothing typed writes nothing.
            var box = new TextBox
            {
                Text = StatsFormat.FieldText(value, fractionDigits),
                Width = 64,
                FontSize = BodySize,
                VerticalContentAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Right,
            };
            // Null means nothing has been typed since the last resolve; otherwise it holds the raw
            // text.
            string draft = null;
            var current = value;
            box.TextChanged += (_, _) => draft = box.Text;
            FrameworkElement row;
            // With no sentence label, the row uses the standard fixed-width label; otherwise the
            // caller's element leads the field.
            if (sentenceLabel == null)
            {
                row = LabeledChipRow(Loc.T(label), box);
            }
            else
            {
                // Sentence-shaped row: the caller's label, then the field.
                row = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 2, 0, 2),
                };
                ((StackPanel)row).Children.Add(sentenceLabel);
                ((StackPanel)row).Children.Add(box);
            }
            var inPopup = true;
            // Every commit (Enter, focus loss, popover close) resolves the
            // bound — an accepted value writes, a rejected one RESETS the field
            // to the committed value.
            row.Loaded += (_, _) => inPopup = InPopup(row);
            box.LostFocus += (_, _) => Resolve();
            box.KeyDown += (_, e) =>
            {
                if (e.Key != Key.Enter) return;
                // Enter is marked handled after resolving, so the key goes no further.
                Resolve();
                e.Handled = true;
            };
            SetDraftCommit(row, () => Resolve());
            return row;

            void Resolve()
            {
                // With nothing typed, the box is left untouched.
                if (draft == null) return;
                // Text is parsed in the current culture. It must lie in [min, max], pass accepts
                // if one is given, and differ from the current value. For example, with bounds 0
                // to 1, "1.5" or unparsable text changes nothing and the box is reset below. An
                // equal value is reformatted without calling onChange.
                if (double.TryParse(draft, NumberStyles.Float, CultureInfo.CurrentCulture, out var parsed)
                    && parsed >= min && parsed <= max && (accepts == null || accepts(parsed))
                    && parsed != current)
                {
                    current = parsed;
                    onChange(parsed);
                }
                // Writing the text fires TextChanged, which refills draft, so clearing draft must
                // come after this line.
                box.Text = StatsFormat.FieldText(current, fractionDigits);
                draft = null;
            }
        }

        /// <summary>Enable or mute a row.</summary>
        public static void SetRowEnabled(UIElement row, bool enabled)
        {
            // A null row is ignored.
            if (row == null) return;
            row.IsEnabled = enabled;
            if (row is FrameworkElement rowElement)
                rowElement.Opacity = enabled ? 1.0 : 0.45;
        }

        /// <summary>Wire a Slider to commit through one callback: values hold
        /// through a drag and the whole drag commits on release, while a value
        /// set outside a drag (Home, End, a click-to-jump) writes at once.</summary>
        public static void WireSliderCommit(Slider slider, Action<double> commit)
        {
            // Thumb drag events are routed from the thumb inside the slider's template, so they
            // are caught with AddHandler on the slider.
            var dragging = false;      // between DragStarted and DragCompleted
            var held = false;          // a tick arrived and nothing released it yet

            slider.AddHandler(Thumb.DragStartedEvent,
                new DragStartedEventHandler((_, _) => { dragging = true; held = false; }));
            slider.AddHandler(Thumb.DragCompletedEvent,
                new DragCompletedEventHandler((_, _) =>
                {
                    dragging = false;
                    // On release, the policy decides from whether any value arrived during the
                    // drag, and if so the slider's final value is committed once.
                    if (SliderCommitPolicy.CommitsOnRelease(held)) commit(slider.Value);
                    held = false;
                }));
            slider.ValueChanged += (_, e) =>
            {
                // Outside a drag, the policy may write the new value at once; otherwise the change
                // is only marked as held for the release.
                if (SliderCommitPolicy.WritesImmediately(dragging))
                    commit(e.NewValue);
                else
                    held = true;
            };
        }

        /// <summary>A labelled percent slider with an editable percent field.</summary>
        public static FrameworkElement ChipSlider(string label, double value, double min, double max,
            Action<double> onChange, Action<double> onShown = null)
        {
            // The slider works in fractions. The field shows them as percents, and typed percents
            // are divided by 100 in CommitTyped.
            var start = Math.Clamp(value, min, max);
            var slider = new Slider
            {
                Minimum = min,
                Maximum = max,
                Value = start,
                Width = 120,
                VerticalAlignment = VerticalAlignment.Center,
                IsMoveToPointEnabled = true,
            };
            ApplyPercentSteps(slider);
            var field = new TextBox
            {
                Text = StatsFormat.PercentFieldText(start, 0),
                FontSize = CaptionSize,
                TextAlignment = TextAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            // A hidden TextBlock holding the 100% text still takes layout space, so the grid cell
            // is as wide as the widest value and the field fills it.
            var fieldHost = new Grid { Margin = new Thickness(6, 0, 0, 0) };
            // The widest value sizes the field.
            fieldHost.Children.Add(new TextBlock
            {
                Text = StatsFormat.PercentFieldText(1, 0),
                FontSize = CaptionSize,
                Padding = new Thickness(7, 0, 7, 0),
                Visibility = Visibility.Hidden,
            });
            fieldHost.Children.Add(field);
            // The field has no visible label of its own, so it is given the row label for
            // automation.
            AutomationProperties.SetName(field, Loc.T(label));
            string typed = null;
            // Show raises this flag while it writes the text, so programmatic updates are not
            // taken as typing.
            var showing = false;
            field.TextChanged += (_, _) =>
            {
                if (!showing) typed = field.Text;
            };
            // Every value change, including each tick of a drag, refreshes the field, drops any
            // typed text and calls onShown. Only the commit path calls onChange.
            slider.ValueChanged += (_, e) =>
            {
                Show(e.NewValue);
                typed = null;
                onShown?.Invoke(e.NewValue);
            };
            var inPopup = true;
            var committed = start;
            // The commit policy decides when a value arrives here, and values within 1e-9 of the
            // last commit are dropped.
            WireSliderCommit(slider, next =>
            {
                if (Math.Abs(next - committed) <= 1e-9) return;
                committed = next;
                onChange(next);
            });
            field.KeyDown += (_, e) =>
            {
                if (e.Key != Key.Enter) return;
                CommitTyped();
                e.Handled = true;
            };
            field.LostFocus += (_, _) => CommitTyped();
            var row = LabeledChipRow(Loc.T(label), slider, fieldHost);
            row.Loaded += (_, _) => inPopup = InPopup(row);
            SetDraftCommit(row, () => CommitTyped());
            return row;

            void Show(double shownValue)
            {
                showing = true;
                field.Text = StatsFormat.PercentFieldText(shownValue, 0);
                showing = false;
            }

            // Strips spaces and a trailing percent sign, so " 45 % " becomes "45" and then 0.45,
            // clamped to the slider's range. Unparsable text leaves the slider alone, and Show
            // restores the field.
            void CommitTyped()
            {
                if (typed == null) return;
                var text = typed.Trim().TrimEnd('%').Trim();
                typed = null;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var percentValue))
                    slider.Value = Math.Clamp(percentValue / 100.0, slider.Minimum, slider.Maximum);
                // This also restores the field when the value does not change and no ValueChanged
                // fires.
                Show(slider.Value);
            }
        }

        public static FrameworkElement ChipPicker(string label, IList<string> items, int selected, Action<int> onChange)
        {
            // The index is clamped just as in PopoverRowPicker, and onChange is not called for the
            // initial selection.
            var combo = new ComboBox
            {
                ItemsSource = items,
                SelectedIndex = Math.Clamp(selected, 0, Math.Max(0, items.Count - 1)),
                FontSize = BodySize,
                VerticalAlignment = VerticalAlignment.Center,
            };
            combo.SelectionChanged += (_, _) =>
            {
                if (combo.SelectedIndex >= 0) onChange(combo.SelectedIndex);
            };
            return LabeledChipRow(Loc.T(label), combo);
        }

        private static void FocusFilterOnOpen(Popup popup, TextBox search)
        {
            // Focusing is deferred to Input priority so it runs after the popup has finished
            // opening; the existing text is selected, so typing replaces it.
            popup.Opened += (_, _) => search.Dispatcher.BeginInvoke(new Action(() =>
            {
                search.Focus();
                Keyboard.Focus(search);
                search.SelectAll();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Stores the column variables on an element, so FillVariableRows can read them back from
        /// the same object.
        /// </summary>
        public static void SetPickerVariables(DependencyObject d, ColumnVariables value) => d.SetValue(PickerVariablesProperty, value);

        public static ColumnVariables GetPickerVariables(DependencyObject d) => (ColumnVariables)d.GetValue(PickerVariablesProperty);

        /// <summary>The workflow's column variables as popover rows; disabled
        /// rows carry the engine's own refusal as their footer.</summary>
        private static void FillVariableRows(StackPanel host, DependencyObject from,
            IReadOnlyList<string> columns, ISet<string> excluded, bool single, int? maxSelections,
            Func<IReadOnlyList<string>, bool> isOn, Action<WorkflowColumnVariableDto> pick)
        {
            // The host is cleared first, so with no variables it stays empty, without a header or
            // a separator.
            host.Children.Clear();
            var vars = GetPickerVariables(from);
            if (vars == null || vars.Variables.Count == 0) return;
            // The columns available here, used to count how many of a variable's columns this
            // selector can take.
            var here = new HashSet<string>(columns);
            host.Children.Add(new TextBlock { Text = Loc.T("Variables"), FontSize = CaptionSize, Foreground = Secondary,
                                              Margin = new Thickness(0, 0, 0, 2) });
            foreach (var v in vars.Variables)
            {
                // A row this selector cannot take is disabled with the
                // engine's refusal.
                var why = StratumControlBar.VariableRowRefusal(
                    v, excluded, single ? 1 : maxSelections, s => here.Contains(s) ? 1 : 0);
                // The localized count line, then the column names. For example, a variable with
                // Age and Weight lists "Age, Weight" on the second line.
                var footer = StratumWin.Native.LocalizedCount.Render(
                    v.Columns.Count, "%@ column", "%@ columns", Loc.T) + "\n" + string.Join(", ", v.Columns);
                // The checkmark comes from isOn over the variable's columns; a refused row shows
                // its refusal in place of the footer.
                host.Children.Add(PickRow(v.Name, isOn(v.Columns), () => pick(v),
                    why ?? footer, disabled: why != null));
            }
            // Divides the variable rows from whatever the caller adds after them.
            host.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
        }

        /// <summary>A checkmark gutter, the label, and a small secondary line
        /// below it — capped at four lines, with the full text as its tooltip.</summary>
        public static Button PickRow(string text, bool selected, Action onClick,
            string secondary = null, bool disabled = false)
        {
            var face = new StackPanel { Orientation = Orientation.Horizontal };
            // The 16-wide gutter is kept even when empty, so checked and unchecked labels line up.
            face.Children.Add(new TextBlock { Text = selected ? "✓" : "", Width = 16, FontSize = BodySize,
                                              VerticalAlignment = VerticalAlignment.Center });
            var label = new TextBlock { Text = text, FontSize = BodySize,
                                        VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
            if (secondary == null) face.Children.Add(label);
            else
            {
                var lines = new StackPanel { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Center };
                lines.Children.Add(label);
                lines.Children.Add(new TextBlock { Text = secondary, FontSize = CaptionSize, Foreground = Secondary,
                                                   TextWrapping = TextWrapping.Wrap, TextTrimming = TextTrimming.CharacterEllipsis,
                                                   MaxWidth = 320 * InterfaceScale,
                                                   MaxHeight = Math.Ceiling(CaptionSize * 1.33 * 4),
                                                   ToolTip = secondary });
                face.Children.Add(lines);
            }
            var row = new Button { Content = face, HorizontalContentAlignment = HorizontalAlignment.Left,
                                   HorizontalAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(6, 3, 6, 3),
                                   Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
            // Disabled pick rows are dimmed to 0.4, a little more than the 0.45 used for muted
            // form rows.
            if (disabled) { row.IsEnabled = false; row.Opacity = 0.4; }
            row.Click += (_, _) => onClick();
            return row;
        }

        /// <summary>
        /// With a cap, shows "count of cap selected", for example 2 of 5. Without a cap, shows
        /// nothing for zero and a count phrase otherwise.
        /// </summary>
        private static string SelectedCountText(int count, int? cap) => cap.HasValue
            ? Loc.Fill("%lld of %lld selected", count, cap.Value)
            : (count == 0 ? "" : StratumWin.Native.LocalizedCount.Render(count, "1 selected", "%lld selected", Loc.T));
    }
}
