/*
 * Holds the small state objects behind the control bar's chips. Each object keeps the widgets and
 * callbacks it was wired with, and its handlers turn clicks, keystrokes and popup opening or
 * closing into calls to those callbacks. Most handlers compare the new value with the last one
 * they reported and stay silent when it has not changed. Several states set an inPopup flag on
 * Loaded and skip immediate commits while hosted in a popup. The popup states' Closed handlers
 * pass the popup content to CommitDrafts. The stepper and spin used in the bar itself report
 * through a SettleCoalescer instead of calling back directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls
{
    public sealed partial class StratumControlBar : Border
    {
        // ------------------ Model-driven chip rows (shared by every bar) ------------------

        /// Rows of the summary-format chip: which dimensions ride as row or
        /// column identifiers. A toggle that would leave no dimension in the
        /// columns is disabled and says why.
        private sealed partial class FormatRowsState
        {
            /// <summary>
            /// The model whose three flags the toggles read and write; BuildRows reads it afresh
            /// each time the rows are built.
            /// </summary>
            public SummaryFormatModel model;
            /// <summary>
            /// Queried once per build, so all three rows agree on whether sub-groups exist.
            /// </summary>
            public Func<bool> hasSubgroups;
            /// <summary>
            /// May be null; ModelCheck null-checks it before refreshing and rebuilding the chip.
            /// </summary>
            public LiveChipHandle handle;
            /// <summary>
            /// Not null-checked, so it must be assigned before any toggle is clicked.
            /// </summary>
            public Action onChanged;

            /// <summary>
            /// Each toggle passes its own dimension's "in the columns" flag first to Balanced and
            /// the other two after it. When Balanced reports true, the toggle is disabled and its
            /// tooltip asks the user to flip another toggle first.
            /// </summary>
            internal void BuildRows(StackPanel list)
            {
                bool subs = hasSubgroups();
                // The parameter dimension counts as a column dimension exactly when it is not a
                // row identifier.
                bool includingParameters = !model.ParamRow;
                // The sub-group dimension only counts toward the columns when sub-groups exist.
                // Without them it is never in the columns, whatever SubgroupRow says.
                bool includingError = subs && !model.SubgroupRow;
                // The statistic flag has the opposite sense to the other two: when checked, the
                // dimension is in the columns.
                bool includingStatistics = model.StatCol;
                list.Children.Add(ModelCheck("Parameter as Row Identifier",
                    model.ParamRow, !Balanced(includingParameters, includingError, includingStatistics),
                    Balanced(includingParameters, includingError, includingStatistics)
                        ? "At least one dimension must remain in the columns — flip another toggle first."
                        : "Use the parameter dimension as a row identifier.",
                    v => model.ParamRow = v));
                // Disabled whenever there are no sub-groups, whatever Balanced says. The tooltip
                // checks the no-sub-groups case first, so that reason wins over the balance
                // message.
                list.Children.Add(ModelCheck("Sub-Group as Row Identifier",
                    model.SubgroupRow, subs && !Balanced(includingError, includingParameters, includingStatistics),
                    !subs ? "Pick at least one Sub-Group column to enable."
                        : Balanced(includingError, includingParameters, includingStatistics)
                            ? "At least one dimension must remain in the columns — flip another toggle first."
                            : "Use the sub-group dimension as a row identifier.",
                    v => model.SubgroupRow = v));
                list.Children.Add(ModelCheck("Statistics as Column Identifier",
                    model.StatCol, !Balanced(includingStatistics, includingParameters, includingError),
                    Balanced(includingStatistics, includingParameters, includingError)
                        ? "At least one dimension must remain in the columns — flip another toggle first."
                        : "Use the statistic dimension as a column identifier.",
                    v => model.StatCol = v));
            }

            /// <summary>
            /// The click callback writes the model, refreshes the chip's summary, rebuilds its rows
            /// and then calls onChanged. The rebuild recomputes every row's enabled state from the
            /// new flags.
            /// </summary>
            internal CheckBox ModelCheck(string text, bool isOn, bool enabled, string tip, Action<bool> set)
            {
                CheckBox box = ChipCheck(text, isOn, v =>
                {
                    set(v);
                    handle?.RefreshSummary();
                    handle?.Rebuild();
                    onChanged();
                });
                box.IsEnabled = enabled;
                box.ToolTip = Loc.T(tip);
                // Without this, a disabled toggle would show no tooltip, and the reason it is
                // disabled would never be seen.
                ToolTipService.SetShowOnDisabled(box, true);
                return box;
            }
        }

        /// <summary>
        /// Maps a toggle button's Checked and Unchecked events to onToggle(true) and
        /// onToggle(false).
        /// </summary>
        private sealed class ToggleState
        {
            public Action<bool> onToggle;

            internal void OnChecked(object sender, RoutedEventArgs e)
            {
                onToggle(true);
            }

            internal void OnUnchecked(object sender, RoutedEventArgs e)
            {
                onToggle(false);
            }
        }

        /// <summary>
        /// Turns a two-entry picker into a bool.
        /// </summary>
        private sealed class YesNoChoiceState
        {
            public Action<bool> onChange;

            internal void OnPicked(int index)
            {
                // Index 0 means true and every other index means false. For example, picking index
                // 1 reports false.
                onChange(index == 0);
            }
        }

        private sealed partial class SegmentState
        {
            /// <summary>
            /// Each segment button paired with the index it stands for; the index is what onChange
            /// receives.
            /// </summary>
            public List<(Button, int)> buttons;
            public int current;
            public Action<int> onChange;

            /// <summary>
            /// Gives the selected look only to the button whose index equals current. If no index
            /// matches, no button looks selected.
            /// </summary>
            internal void Refresh()
            {
                foreach (var (b, idx) in buttons) SegmentedLook.Apply(b, idx == current);
            }
        }

        private sealed class SegmentButtonState
        {
            public int idx;
            public SegmentState owner;

            internal void OnClick(object sender, RoutedEventArgs e)
            {
                // Clicking the segment that is already selected changes nothing and fires no
                // callback.
                if (owner.current == idx) return;
                // current is updated before Refresh, so the looks reflect the new choice by the
                // time onChange runs.
                owner.current = idx;
                owner.Refresh();
                owner.onChange(idx);
            }
        }

        /// <summary>
        /// A number box that commits on Enter or when it loses focus. Rejected input reverts to the
        /// last accepted value.
        /// </summary>
        private sealed class NumberFieldState
        {
            public TextBox box;
            public Func<double, bool> accepts;
            public double current;
            public Action<double> onChange;

            internal void Commit()
            {
                // NaN is passed as the fallback value for text that cannot be read.
                double value = StatsFormat.FieldValue(box.Text, double.NaN);
                // With no accepts predicate, only values above zero are accepted. NaN fails that
                // test, as do "0" and "-2", and current stays unchanged.
                if (accepts?.Invoke(value) ?? value > 0d)
                {
                    current = value;
                    onChange(current);
                }
                // The text is rewritten even after a rejection, so the box always ends up showing
                // current with three fraction digits.
                box.Text = StatsFormat.FieldText(current, 3);
            }

            internal void OnLostFocus(object sender, RoutedEventArgs e)
            {
                Commit();
            }

            internal void OnKeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Enter) Commit();
            }
        }

        private sealed partial class OptionalNumberFieldState
        {
            public TextBox box;
            public double? current;
            public Action<double?> onChange;

            /// <summary>
            /// Blank text means no value. Other text is parsed with the invariant culture, so "1,5"
            /// fails to parse, because NumberStyles.Float does not allow group separators, and the
            /// field keeps current.
            /// </summary>
            internal void Commit()
            {
                double? parsed = box.Text.Trim().Length == 0
                    ? null
                    : double.TryParse(box.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var p)
                        ? p
                        // Unparseable text reverts rather than silently clearing a value the user typed by mistake.
                        : current;
                // Blank input with no previous value clears the box and reports nothing.
                if (!parsed.HasValue && !current.HasValue)
                {
                    box.Text = "";
                    return;
                }
                // An equal value, for example typing "2.0" when current is 2, only reformats the
                // text and sends no callback.
                if (parsed == current)
                {
                    box.Text = current is { } c ? StatsFormat.FieldText(c, 3) : "";
                    return;
                }
                // A real change, including clearing a value to null, updates current and the text
                // first and then calls onChange once.
                current = parsed;
                box.Text = current is { } v2 ? StatsFormat.FieldText(v2, 3) : "";
                onChange(current);
            }

            internal void OnLostFocus(object sender, RoutedEventArgs e)
            {
                Commit();
            }

            internal void OnKeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Enter) Commit();
            }
        }

        /// <summary>
        /// A count stepper for the bar. It only forwards values that differ from the last one it
        /// sent.
        /// </summary>
        private sealed class StepperState
        {
            public int max;
            public CountStepper count;
            public int sent;
            public SettleCoalescer settle;
            public Action<int> onChange;

            internal int Max()
            {
                return max;
            }

            internal void Step()
            {
                // count.Take() supplies the stepper's chosen count, which is compared with the
                // last value sent.
                int chosen = count.Take();
                if (chosen == sent) return;
                sent = chosen;
                // The value is captured in a local, so the deferred callback reports this step's
                // count and not a later one.
                settle.Incidental(() => onChange(chosen));
            }
        }

        /// <summary>
        /// A numeric spinner shown as text with minus and plus buttons. Its changes are reported
        /// through the settle coalescer.
        /// </summary>
        private sealed class SpinState
        {
            public double current;
            public int fractionDigits;
            public double step;
            public double min;
            public double max;
            public TextBlock valueText;
            public SettleCoalescer settle;
            public Action<double> onChange;

            internal string Text()
            {
                return StatsFormat.Fixed(current, fractionDigits);
            }

            internal void Nudge(double delta)
            {
                // Snaps to the step grid first and clamps after. With step 0.25, current 0.3 and
                // delta +0.25, 0.55 / 0.25 = 2.2 rounds to 2, which gives 0.5. Math.Round rounds
                // midpoints to even, so 0.375 + 0.25 gives 2.5, which becomes 2 and yields 0.5.
                // Math.Clamp throws if min is greater than max.
                double next = Math.Clamp(Math.Round((current + delta) / step) * step, min, max);
                // A nudge that the bounds or rounding leave unchanged, such as pressing plus at
                // max, updates nothing and reports nothing.
                if (Math.Abs(next - current) < 1e-09) return;
                current = next;
                valueText.Text = Text();
                // Captured so the deferred callback reports the value from this nudge.
                double chosen = current;
                settle.Incidental(() => onChange(chosen));
            }

            internal void OnMinus(object sender, RoutedEventArgs e)
            {
                Nudge(-step);
            }

            internal void OnPlus(object sender, RoutedEventArgs e)
            {
                Nudge(step);
            }
        }

        /// <summary>
        /// A chip that opens a popup and shows a one-line summary of its setting.
        /// </summary>
        private sealed class PopupChipState
        {
            public TextBlock summaryLine;
            public Func<string> summary;
            public int lastClosed;
            public ToggleButton toggle;
            public OwnedPopup popup;

            internal void RefreshSummary()
            {
                summaryLine.Text = summary();
            }

            // A click that lands right after the popup closed itself only re-closes it.
            internal void OnChecked(object sender, RoutedEventArgs e)
            {
                // The cast to uint keeps the elapsed-time test correct when Environment.TickCount
                // wraps around to negative values.
                if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds)
                {
                    // Unchecking here fires OnUnchecked, which only sets IsOpen to false again.
                    toggle.IsChecked = false;
                    return;
                }
                popup.IsOpen = true;
            }

            internal void OnUnchecked(object sender, RoutedEventArgs e)
            {
                popup.IsOpen = false;
            }

            internal void OnClosed(object sender, EventArgs e)
            {
                // The close time is recorded before the toggle is unchecked, so the guard in
                // OnChecked sees it on the next click.
                lastClosed = Environment.TickCount;
                toggle.IsChecked = false;
                CommitDrafts(popup.Child);
            }
        }

        /// <summary>
        /// A drop-down chip whose rows are rebuilt from scratch through the build delegate, under a
        /// heading made from label.
        /// </summary>
        private sealed class PopupMenuState
        {
            public ToggleButton toggle;
            public Func<string> summary;
            public StackPanel list;
            public string label;
            public Action<StackPanel> build;
            public int lastClosed;
            public OwnedPopup popup;

            internal void RefreshSummary()
            {
                // The toggle itself shows the summary, followed by a down-arrow marker.
                toggle.Content = summary() + "  ▾";
            }

            internal void Rebuild()
            {
                // Edits still pending in the old rows go to CommitDrafts before the rows are
                // thrown away.
                CommitDrafts(list);
                list.Children.Clear();
                list.Children.Add(new TextBlock
                {
                    Text = Loc.T(label),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = StratumTheme.BodySize,
                    Margin = new Thickness(0, 0, 0, 4),
                });
                build(list);
            }

            internal void RebuildLater()
            {
                // Posted at Background priority, so the rebuild runs after the current input
                // handling. That way the rows are not cleared while the handler that asked for the
                // rebuild is still running.
                list.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Rebuild));
            }

            internal void OnChecked(object sender, RoutedEventArgs e)
            {
                if ((uint)(Environment.TickCount - lastClosed) < InfoDisclosure.ReopenGuardMilliseconds)
                {
                    toggle.IsChecked = false;
                    return;
                }
                // Rebuilt right before opening, so the rows show the current state and not the
                // state from the last time the menu opened.
                Rebuild();
                popup.IsOpen = true;
            }

            internal void OnUnchecked(object sender, RoutedEventArgs e)
            {
                popup.IsOpen = false;
            }

            internal void OnClosed(object sender, EventArgs e)
            {
                lastClosed = Environment.TickCount;
                toggle.IsChecked = false;
                CommitDrafts(popup.Child);
            }
        }

        /// <summary>
        /// Shows the owning menu's summary in a separate text line; RefreshLine must be called to
        /// update it.
        /// </summary>
        private sealed class PopupMenuLineState
        {
            public TextBlock line;
            public PopupMenuState owner;

            internal void RefreshLine()
            {
                line.Text = owner.summary();
            }
        }

        /// <summary>
        /// A toggle button used as a plain action button: it never stays pressed.
        /// </summary>
        private sealed class ActionChipState
        {
            public TextBlock summaryLine;
            public Func<string> summary;
            public ToggleButton toggle;
            public Action onClick;

            internal void RefreshSummary()
            {
                summaryLine.Text = summary();
            }

            internal void OnChecked(object sender, RoutedEventArgs e)
            {
                // Unchecked first, so the button looks released even while onClick runs. The
                // summary is refreshed afterward to show the action's effect.
                toggle.IsChecked = false;
                onClick();
                RefreshSummary();
            }
        }

        private sealed class BinRuleState
        {
            public FrameworkElement binsStepper;
            public FrameworkElement widthField;
            public Action<int> setRule;

            // Only the knob that belongs to the picked bin rule is shown.
            internal void ShowRuleFields(int rule)
            {
                // Either control may be null, and a null control is skipped. A rule that matches
                // neither constant hides both controls.
                if (binsStepper != null)
                {
                    binsStepper.Visibility = rule == EngineConstants.HistBinRuleUserCount
                        ? Visibility.Visible : Visibility.Collapsed;
                }
                if (widthField != null)
                {
                    widthField.Visibility = rule == EngineConstants.HistBinRuleUserWidth
                        ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            internal void OnRulePicked(int index)
            {
                // The picker index is used directly as the rule code. The controls are shown or
                // hidden before setRule runs.
                ShowRuleFields(index);
                setRule(index);
            }
        }

        private sealed class FitChoiceState
        {
            public Action<int> onFit;
            public IReadOnlyList<ScatterFitInfo> fits;

            internal void OnFitPicked(int index)
            {
                // Reports the fit's Code and not its position in the list. The index must be
                // within fits.
                onFit(fits[index].Code);
            }
        }

        private sealed class ReferenceLinesState
        {
            public Func<string> text;
            public Action<string> onText;

            /// <summary>
            /// Builds an explanation line and a text box. The box's text goes to onText only when
            /// it differs from the text last reported.
            /// </summary>
            internal void BuildRows(StackPanel list)
            {
                list.Children.Add(ChipExplanation("Horizontal lines at these Y values, separated by ; or ,"));
                // Captured once per build and updated after every reported change, so committing
                // the same text twice reports it once.
                string original = text();
                var tb = new TextBox
                {
                    Text = original,
                    MinWidth = 220,
                    Margin = new Thickness(0, 2, 0, 2),
                };
                SetDraftCommit(tb, () =>
                {
                    if (tb.Text != original)
                    {
                        original = tb.Text;
                        onText(tb.Text);
                    }
                });
                list.Children.Add(tb);
            }
        }

        private sealed partial class ToggledNumberState
        {
            /// <summary>
            /// Text typed since the last commit, or null when nothing was typed. A null draft
            /// leaves the value alone.
            /// </summary>
            public string draft;
            public TextBox box;
            /// <summary>
            /// Null means the toggle has not been touched since the last commit.
            /// </summary>
            public bool? draftOn;
            public bool inPopup;
            public double current;
            public Action<double> onValue;
            public bool currentOn;
            public Action<bool> onToggle;
            public StackPanel row;

            internal void Commit()
            {
                // The value is settled before the toggle, so a toggle's listeners read the new value.
                if (draft != null && StatsFormat.CommittedDraft(draft, current, double.MinValue, double.MaxValue) is { } typed)
                {
                    // Only a value that differs from current is reported. The box is still
                    // reformatted from current, so odd spellings of the same number are
                    // normalized.
                    if (typed != current)
                    {
                        current = typed;
                        onValue(typed);
                    }
                    box.Text = StatsFormat.FieldText(current, 3);
                }
                // Both drafts are cleared, so a second Commit in a row reports nothing new.
                draft = null;
                // A toggle that was checked and then unchecked before the commit ends equal to
                // currentOn and reports nothing.
                if (draftOn is { } nowOn && nowOn != currentOn)
                {
                    currentOn = nowOn;
                    onToggle(nowOn);
                }
                draftOn = null;
            }

            internal void OnTextChanged(object sender, TextChangedEventArgs e)
            {
                draft = box.Text;
            }

            internal void OnChecked(object sender, RoutedEventArgs e)
            {
                // Inside a popup, the toggle only records its draft and enables or disables the
                // box; the change is applied on a later Commit.
                box.IsEnabled = true;
                draftOn = true;
                if (!inPopup) Commit();
            }

            internal void OnUnchecked(object sender, RoutedEventArgs e)
            {
                box.IsEnabled = false;
                draftOn = false;
                if (!inPopup) Commit();
            }

            internal void OnLoaded(object sender, RoutedEventArgs e)
            {
                // Worked out when the row is loaded, because it depends on where the row sits in
                // the visual tree.
                inPopup = InPopup(row);
            }

            internal void OnLostFocus(object sender, RoutedEventArgs e)
            {
                if (!inPopup) Commit();
            }

            internal void OnKeyDown(object sender, KeyEventArgs e)
            {
                if (!inPopup && e.Key == Key.Enter) Commit();
            }
        }

        /// <summary>
        /// Caps a scroller's height at PanelCeiling() each time the wired event fires.
        /// </summary>
        private sealed class ScrollerCeilingState
        {
            public ScrollViewer scroller;

            internal void ApplyCeiling(object sender, RoutedEventArgs e)
            {
                scroller.MaxHeight = PanelCeiling();
            }
        }

        private sealed class SharedSizeScopeState
        {
            public Grid cell;

            // Makes the topmost ancestor a shared-size scope unless one already exists.
            internal void OnLoaded(object sender, RoutedEventArgs e)
            {
                // Walks from the cell's parent upward. The first ancestor that is already a
                // shared-size scope ends the walk with no change.
                DependencyObject child = cell;
                DependencyObject parent = VisualTreeHelper.GetParent(child);
                while (parent != null)
                {
                    if ((bool)parent.GetValue(Grid.IsSharedSizeScopeProperty)) return;
                    child = parent;
                    parent = VisualTreeHelper.GetParent(child);
                }
                // child is now the topmost ancestor. If the cell has no parent, child is still the
                // cell and nothing is set.
                if (child != cell) child.SetValue(Grid.IsSharedSizeScopeProperty, true);
            }
        }

        /// <summary>
        /// Maps a check box's Checked and Unchecked events to onChange(true) and onChange(false).
        /// </summary>
        private sealed class CheckState
        {
            public Action<bool> onChange;

            internal void OnChecked(object sender, RoutedEventArgs e)
            {
                onChange(true);
            }

            internal void OnUnchecked(object sender, RoutedEventArgs e)
            {
                onChange(false);
            }
        }

        /// <summary>
        /// Like StepperState, but it reports directly and not through a coalescer. Inside a popup
        /// it waits for an explicit Commit.
        /// </summary>
        private sealed class PopupStepperState
        {
            public int max;
            public CountStepper count;
            public int committed;
            public Action<int> onChange;
            public bool inPopup;
            public StackPanel row;

            internal int Max()
            {
                return max;
            }

            internal void Commit()
            {
                int chosen = count.Take();
                // A commit that leaves the count unchanged reports nothing, so steps that return
                // to the same value stay silent.
                if (chosen == committed) return;
                committed = chosen;
                onChange(chosen);
            }

            internal void OnStepped()
            {
                // Stepping and pressing Enter both commit at once outside a popup; inside a popup,
                // both only change the stepper.
                if (!inPopup) Commit();
            }

            internal void OnEntered()
            {
                if (!inPopup) Commit();
            }

            internal void OnLoaded(object sender, RoutedEventArgs e)
            {
                inPopup = InPopup(row);
            }
        }

        private sealed class PopupSpinState
        {
            public string prefix;
            public double current;
            public int fractionDigits;
            public string suffix;
            public double min;
            public double max;
            public TextBlock valueText;
            public bool inPopup;
            public double committed;
            public Action<double> onChange;
            public double step;
            public StackPanel row;

            internal string Text()
            {
                return prefix + StatsFormat.Fixed(current, fractionDigits) + suffix;
            }

            internal void Nudge(double delta)
            {
                // Clamps first and then rounds to fractionDigits, not to the step grid. With
                // current 1.0, step 0.3 and one fraction digit, plus gives 1.3.
                double next = Math.Round(Math.Clamp(current + delta, min, max), fractionDigits);
                if (Math.Abs(next - current) < 1e-09) return;
                current = next;
                valueText.Text = Text();
                // Outside a popup, each nudge commits at once. Inside one, only the displayed text
                // changes until Commit runs.
                if (!inPopup) Commit();
            }

            internal void Commit()
            {
                // Compared with the last committed value, so nudging away and back before a commit
                // reports nothing.
                if (Math.Abs(current - committed) < 1e-12) return;
                committed = current;
                onChange(current);
            }

            internal void OnMinus(object sender, RoutedEventArgs e)
            {
                Nudge(-step);
            }

            internal void OnPlus(object sender, RoutedEventArgs e)
            {
                Nudge(step);
            }

            internal void OnLoaded(object sender, RoutedEventArgs e)
            {
                inPopup = InPopup(row);
            }
        }

        /// Column gallery picker working on a proxy set that also carries the
        /// "each parameter" entry next to the real column names.
        private sealed class GalleryPickerState
        {
            public HashSet<string> proxy;
            public ISet<string> gallery;
            public Func<bool> offersParameters;
            public Func<bool> paramGallery;
            public Action<bool> setParamGallery;
            public Action onCommitted;
            public Func<ISet<string>> excluded;
            public StratumControlBar bar;
            public ColumnPickerHandle inner;

            internal void LoadProxy()
            {
                proxy.Clear();
                proxy.UnionWith(gallery);
                // The token is added only when parameters are offered and the parameter gallery is
                // on.
                if (offersParameters() && paramGallery()) proxy.Add(ParameterGalleryToken);
            }

            internal void CommitProxy()
            {
                // The parameter flag is written only when parameters are offered; otherwise it
                // keeps its old value.
                if (offersParameters()) setParamGallery(proxy.Contains(ParameterGalleryToken));
                gallery.Clear();
                foreach (string name in proxy)
                {
                    // Every proxy entry except the token is copied back. onCommitted runs only
                    // after the real set is complete.
                    if (name != ParameterGalleryToken) gallery.Add(name);
                }
                onCommitted();
            }

            internal ISet<string> Excluded()
            {
                // Works on a copy, so adding the token never changes the set returned by excluded.
                // A null delegate counts as an empty set.
                var set = new HashSet<string>(excluded?.Invoke() ?? new HashSet<string>());
                // Excluding the token when parameters are not offered keeps the "each parameter"
                // entry out of the picker.
                if (!offersParameters()) set.Add(ParameterGalleryToken);
                return set;
            }

            internal string Label(string name)
            {
                if (name == ParameterGalleryToken) return Loc.T("Each Parameter");
                // Uses the bar's resolver when one is set and it returns non-null; otherwise the
                // raw column name is shown.
                return bar.ColumnLabelResolver?.Invoke(name) ?? name;
            }

            internal void Refresh()
            {
                // The proxy is reloaded before the inner picker refreshes, so the picker reads
                // current values.
                LoadProxy();
                inner.Refresh();
            }
        }

        private sealed class ScaleOptionsState
        {
            public Func<bool> shown;
            public Action<bool> setShown;
            public Func<int> mask;
            public Action<int> setMask;
            public LiveChipHandle handle;
            public IReadOnlyList<(string, int)> normality;
            public Func<int> normalityCode;
            public Action<int> setNormality;

            internal void SetShown(bool on)
            {
                setShown(on);
            }

            internal void OnDefaults(object sender, RoutedEventArgs e)
            {
                // Resets the option mask to a fixed default value and then rebuilds the chip, so
                // every bit's check box redraws.
                setMask(519);
                handle?.Rebuild();
            }
        }

        private sealed class ScaleBitState
        {
            public int bit;
            public ScaleOptionsState owner;

            internal void OnBitToggled(bool on)
            {
                // Sets or clears this one bit and keeps the others. For example, mask 5 with bit 2
                // switched on becomes 7, and mask 7 with bit 4 switched off becomes 3.
                owner.setMask(on ? owner.mask() | bit : owner.mask() & ~bit);
                owner.handle?.Rebuild();
            }
        }

        private sealed class NormalityState
        {
            public int code;
            public ScaleOptionsState owner;

            internal void OnNormalityToggled(bool on)
            {
                // Checking an option makes it the normality choice.
                if (on)
                {
                    owner.setNormality(code);
                }
                else if (owner.normalityCode() == code)
                {
                    owner.setNormality(0);
                }
                owner.handle?.Rebuild();
            }
        }

        private sealed class GroupSmallState
        {
            public Func<bool> useOther;
            public Action<bool> setUseOther;
            public LiveChipHandle handle;
            public Func<double> percent;
            public Action<double> setPercent;

            internal void BuildRows(StackPanel list)
            {
                list.Children.Add(ChipCheck("Group Small", useOther(), SetUseOther));
                List<double> percents = EngineConstants.GroupSmallPercents;
                // IndexOf matches the stored percent exactly. A value not in the list falls back
                // to entry 2.
                int index = percents.IndexOf(percent());
                if (index < 0) index = 2;
                FrameworkElement picker = ChipPicker("Below", EngineConstants.PickerLabels("groupSmallThreshold"), index, i =>
                {
                    // Out-of-range indices are ignored, so the percent only ever takes a value
                    // from the list.
                    if (i >= 0 && i < percents.Count) setPercent(percents[i]);
                });
                // When grouping is off, the threshold picker is disabled and dimmed. SetUseOther
                // rebuilds the chip, so this follows the toggle.
                picker.IsEnabled = useOther();
                picker.Opacity = useOther() ? 1 : 0.45;
                list.Children.Add(picker);
            }

            internal void SetUseOther(bool on)
            {
                setUseOther(on);
                handle?.Rebuild();
            }
        }

        private sealed class StatisticState
        {
            public IReadOnlyList<BarStatInfo> stats;
            public Func<int> statCode;
            public Action<int> setStatCode;
            public LiveChipHandle handle;
            public Func<double> qPercent;
            public Action<double> setQPercent;
            public Func<double> confidencePercent;
            public Action<double> setConfidencePercent;

            internal void BuildRows(StackPanel list)
            {
                // The grid gets the current codes and percents and reports a stat choice through
                // SetStat, which also rebuilds the chip.
                StatisticChoiceGrid(list, stats, statCode(), SetStat,
                    qPercent(), setQPercent, confidencePercent(), setConfidencePercent);
            }

            internal void SetStat(int code)
            {
                setStatCode(code);
                handle?.Rebuild();
            }
        }

        private sealed class StatGridState
        {
            public int statCode;
            public Action<int> onStat;
        }

        private sealed class StatButtonState
        {
            public int code;
            public StatGridState owner;

            internal void OnClick(object sender, RoutedEventArgs e)
            {
                // Clicking the stat that is already selected fires no callback.
                if (code != owner.statCode) owner.onStat(code);
            }
        }

        /// <summary>
        /// A bounded number box. Typing only records a draft, and the value is applied on Commit.
        /// </summary>
        private sealed class DraftNumberState
        {
            public string draft;
            public TextBox box;
            public double current;
            public double min;
            public double max;
            public Func<double, bool> accepts;
            public Action<double> onChange;
            public int fractionDigits;
            public bool inPopup;
            public StackPanel row;

            internal void OnTextChanged(object sender, TextChangedEventArgs e)
            {
                draft = box.Text;
            }

            internal void Commit()
            {
                // The draft is passed to StatsFormat.CommittedDraft together with current and the
                // min..max bounds. When the result is null, the box text is left as typed.
                double? parsed = StatsFormat.CommittedDraft(draft, current, min, max);
                if (parsed.HasValue)
                {
                    double value = parsed.GetValueOrDefault();
                    // With no accepts predicate, any value CommittedDraft returns is accepted.
                    if (accepts?.Invoke(value) ?? true)
                    {
                        current = value;
                        onChange(value);
                    }
                    // Reformatted from current even after a rejection, so rejected input reverts
                    // to the accepted value.
                    box.Text = StatsFormat.FieldText(current, fractionDigits);
                }
                // Cleared after every commit, so only text typed since the last commit takes part
                // in the next one.
                draft = null;
            }

            internal void OnLoaded(object sender, RoutedEventArgs e)
            {
                inPopup = InPopup(row);
            }

            internal void OnLostFocus(object sender, RoutedEventArgs e)
            {
                if (!inPopup) Commit();
            }

            internal void OnKeyDown(object sender, KeyEventArgs e)
            {
                if (!inPopup && e.Key == Key.Enter) Commit();
            }
        }

        /// A percentage slider with a typed field: every keystroke shows the
        /// typed number live, without committing it.
        private sealed partial class PercentSliderState
        {
            public bool showing;
            public TextBox field;
            public string typed;
            public Action<double> onShown;
            public Slider slider;
            public bool inPopup;
            public double committed;
            public Action<double> onChange;
            public StackPanel row;

            internal void ShowValue(double value)
            {
                // The flag is raised around the programmatic text write. The TextChanged it
                // triggers then returns early and does not count as typing.
                showing = true;
                field.Text = StatsFormat.PercentFieldText(value, 0);
                showing = false;
                // A shown value replaces any typed draft.
                typed = null;
            }

            internal void OnTextChanged(object sender, TextChangedEventArgs e)
            {
                if (showing) return;
                typed = field.Text;
                Action<double> shown = onShown;
                if (shown == null) return;
                // Parsed against the slider's range with no fraction digits. Text that cannot be
                // read falls back to the slider's current value for the preview.
                double? parsed = StatsFormat.CommittedPercentDraft(typed, slider.Value, slider.Minimum, slider.Maximum, 0);
                shown(parsed ?? slider.Value);
            }
        }
    }
}
