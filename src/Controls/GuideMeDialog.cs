/*
 * Walks the user from a question to a created analysis. ShowIntents shows one tile per intent. A
 * tile opens ShowDetail, which seeds the columns from the dataset; ShowAccepted does the same from
 * an accepted card. From then on each picker change, fork answer or rows edit writes into the
 * shared fields (_intent, _seed, _fork and the picks) and calls Rebuild, which asks the dataset
 * for the next step and redraws the whole body. RunIt either hands a preparing command to the main
 * window and closes with a false result, or creates the analyses and records their ids and modes
 * before closing with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>Guide me, explaining what it chose</summary>
/// <remarks>Every step states the analysis it has reached and what it found about the data. Nothing is silent, because the point of the guide is to say why something was suggested.</remarks>
public sealed partial class GuideMeDialog : Window
{
    /// <summary>
    /// The dataset that supplies every option list, pruned seed, step, fork answer and created
    /// analysis this dialog shows or makes.
    /// </summary>
    readonly Dataset _ds;
    /// <summary>
    /// Cleared and refilled by ShowIntents and Rebuild, so anything placed in it lasts only until
    /// the next redraw.
    /// </summary>
    readonly StackPanel _body;
    /// <summary>
    /// Enabled only while the current step reports CanRun, and disabled on the intents page.
    /// </summary>
    readonly Button _run;
    /// <summary>
    /// Visible on the column page and collapsed on the intents page.
    /// </summary>
    readonly Button _back;
    /// <summary>
    /// The picker buttons Stacked registered during the current Rebuild, which EqualisePickerWidths
    /// reads; emptied at the start of each pass so earlier pickers are not kept.
    /// </summary>
    readonly List<FrameworkElement> _pickers = new List<FrameworkElement>();

    /// <summary>
    /// Reads one spacing from the engine's chooser layout on every call and scales it to the
    /// interface. For example, a payload value of 16 at a scale of 1.25 gives 20.
    /// </summary>
    internal static double Gap(Func<EngineConstants.ChooserLayoutPayload, double> pick) => pick(EngineConstants.ChooserLayout()) * StratumTheme.InterfaceScale;

    const double DialogWidth = 640;
    /// <summary>
    /// Tiles per row in the intents grid.
    /// </summary>
    const int IntentColumns = 3;

    /// <summary>
    /// Empty while the intents page shows; otherwise it picks the branch in Pickers, and an intent
    /// no branch matches yields no pickers.
    /// </summary>
    string _intent = "";
    /// <summary>
    /// The column choices being built. It is replaced when an intent is entered, pruned at the
    /// start of each Rebuild, and changed in place by the picker setters.
    /// </summary>
    ChooserSeed _seed = new ChooserSeed();
    /// <summary>
    /// The answer checked in the fork radio group, empty until one is checked and reset whenever an
    /// intent is entered.
    /// </summary>
    string _fork = "";
    /// <summary>The plot the user has chosen, overriding the suggested one</summary>
    string _chart = "";
    /// <summary>
    /// The test picked in the analysis dropdown, honoured by ChosenAnalysis only while the current
    /// step still offers it.
    /// </summary>
    string _analysis = "";
    /// <summary>
    /// Passed to ChooserCreate, and reset to "both" each time an intent is entered.
    /// </summary>
    string _output = "both";

    /// <summary>
    /// Set by RunIt just before a true result; empty if the dialog closes any other way.
    /// </summary>
    public IReadOnlyList<string> CreatedAnalysisIds { get; private set; } = Array.Empty<string>();
    /// <summary>
    /// Parallel to CreatedAnalysisIds, in the same order, with an empty string for an id the
    /// dataset's analyses do not list.
    /// </summary>
    public IReadOnlyList<string> CreatedAnalysisModes { get; private set; } = Array.Empty<string>();

    /// <summary>Opens on the answer an accepted card has already named, or on the intents when it names none</summary>
    void ShowAccepted(AskCard card)
    {
        // A null intent on the card counts as none, which sends the user to the intents page.
        _intent = card.Intent ?? "";
        if (string.IsNullOrEmpty(_intent))
        {
            ShowIntents();
            return;
        }
        // Starts from the card's fork and clears the chart and analysis picks, so the step's
        // suggestions show until the user changes them.
        _fork = card.Fork ?? "";
        _chart = "";
        _analysis = "";
        _output = "both";
        _seed = card.ToSeed();
        _back.Visibility = Visibility.Visible;
        // Rebuild prunes the card's seed against the intent before anything is drawn.
        Rebuild();
    }

    /// <summary>The intents this data can be asked, as large buttons</summary>
    void ShowIntents()
    {
        // Clears the question state, hides Back on this first page and disables Run, since there
        // is no step to run yet.
        _intent = "";
        _fork = "";
        _back.Visibility = Visibility.Collapsed;
        _run.IsEnabled = false;
        _body.Children.Clear();
        Title = Loc.T("What do you want to find out?");
        _body.Children.Add(Header(Loc.T("What do you want to find out?"),
            Loc.T("Pick the question. Stratum picks the analysis and fills in your columns.")));
        // Each tile adds its own TileGap to the right and below, so those edges of the grid take
        // that much less. With Gutter 20 and TileGap 8, the right margin is 12, and 12 + 8 makes
        // the same 20 as the left edge.
        var grid = new UniformGrid
        {
            Columns = IntentColumns,
            // the tiles' own right and bottom gaps make up the rest of the gutter
            Margin = new Thickness(Gap(m => m.Gutter), 0, Gap(m => m.Gutter)  - Gap(m => m.TileGap), Gap(m => m.Gutter) - Gap(m => m.TileGap)),
        };
        // One tile per intent, in the order the dataset returns them.
        foreach (var intent in Dataset.ChooserIntents())
            grid.Children.Add(IntentTile(intent));
        _body.Children.Add(grid);
    }

    /// <summary>
    /// Builds one tile: an icon, a title and a subtitle stacked in a button that opens that
    /// intent's column page.
    /// </summary>
    UIElement IntentTile(string intent)
    {
        var iconSize = 34 * StratumTheme.InterfaceScale;
        var content = new StackPanel { Margin = new Thickness(12) };
        // GlyphKey, TileTitleKey and TileSubtitleKey fall back to the process-monitoring text and
        // icon for any intent they do not name, "monitor" included.
        var icon = AnalysisGlyphs.Icon(GlyphKey(intent), iconSize);
        icon.HorizontalAlignment = HorizontalAlignment.Left;
        icon.Margin = new Thickness(0, 0, 0, 8);
        content.Children.Add(icon);
        content.Children.Add(new TextBlock
        {
            Text = Loc.T(TileTitleKey(intent)),
            FontWeight = FontWeights.SemiBold,
            FontSize = StratumTheme.BodySize,
            TextWrapping = TextWrapping.Wrap,
        });
        content.Children.Add(new TextBlock
        {
            Text = Loc.T(TileSubtitleKey(intent)),
            FontSize = StratumTheme.SubheadlineSize,
            Opacity = 0.65,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 2, 0, 0),
        });
        // Tiles take their gap only on the right and bottom, which the grid's reduced margins rely
        // on.
        var button = new Button
        {
            MinHeight = Gap(m => m.TileMinimumHeight),
            Margin = new Thickness(0, 0, Gap(m => m.TileGap), Gap(m => m.TileGap)),
            Content = content,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Top,
        };
        // Each tile's handler keeps its own intent, so a click opens the intent that tile shows.
        button.Click += (_, _) => ShowDetail(intent);
        return button;
    }

    /// <summary>The columns for one intent, labelled in the question's own words</summary>
    void ShowDetail(string intent)
    {
        // Entering an intent starts afresh: fork, chart and analysis picks are cleared, output
        // returns to "both", and the seed is the dataset's default for this intent.
        _intent = intent;
        _fork = "";
        _chart = "";
        _analysis = "";
        _output = "both";
        _seed = _ds.ChooserSeed(intent);
        _back.Visibility = Visibility.Visible;
        Rebuild();
    }

    /// <summary>
    /// Redraws the column page from the current state. Every control that changes the choice calls
    /// this again, so the page always matches the latest step.
    /// </summary>
    void Rebuild()
    {
        // Pruned first, so a choice the intent no longer allows is dropped before the step is
        // worked out and before the pickers show it.
        _seed = _ds.ChooserPrunedSeed(_intent, _seed);
        // The step says whether to suggest, ask a fork question, or explain why nothing can run.
        var step = _ds.ChooserStep(_intent, _seed, _fork);
        _run.IsEnabled = step.CanRun;

        // The previous controls and their handlers are discarded with the old body.
        _body.Children.Clear();
        Title = Loc.T("Which columns?");
        _body.Children.Add(Header(Loc.T("Which columns?"),
            Loc.T("These are already filled in with Stratum's best guess for this file.")));

        var fields = new StackPanel
        {
            Margin = new Thickness(Gap(m => m.Gutter), 0, Gap(m => m.Gutter), Gap(m => m.Gutter)),
        };
        // Pickers is an iterator, so Picker and Stacked run lazily inside the loop below and
        // register into this list as they go. Clearing it first keeps the widths to this pass.
        _pickers.Clear();
        foreach (var picker in Pickers())
            fields.Children.Add(picker);
        // Called after the loop, once this pass's pickers are all registered.
        EqualisePickerWidths();

        fields.Children.Add(RowsRow(step));

        // a forced analysis among the hypothesis tests keeps the fork, since the columns could satisfy more than one
        var fork = step.Which == ChooserStep.Kind.Ask ? step.Fork
                 : step.Which == ChooserStep.Kind.Suggest ? step.Hinge
                 : "";
        // A question shows for an Ask step's fork or a Suggest step's hinge; a Cannot step shows
        // none.
        if (!string.IsNullOrEmpty(fork))
            fields.Children.Add(ForkControl(fork));

        fields.Children.Add(new Separator { Margin = new Thickness(0, Gap(m => m.Section), 0, Gap(m => m.Section)) });
        fields.Children.Add(Answer(step));
        _body.Children.Add(fields);
    }

    /// <summary>Widens every column picker to the longest label, once laid out</summary>
    void EqualisePickerWidths()
    {
        // A snapshot, so the deferred work measures this pass's pickers even if a later Rebuild
        // clears the list first.
        var pickers = _pickers.ToArray();
        // A single picker or none has nothing to match.
        if (pickers.Length < 2) return;
        // deferred, since the widths are zero before layout
        Dispatcher.BeginInvoke(() => {
            // Runs at Loaded priority, after layout has given real widths. The widest becomes
            // every picker's MinWidth, so widths of 140, 190 and 160 all become at least 190; no
            // picker is narrowed.
            var widest = pickers.Max(p => p.ActualWidth);
            foreach (var p in pickers) p.MinWidth = widest;
        }, System.Windows.Threading.DispatcherPriority.Loaded);
    }

    /// <summary>One control per free slot, in the order the task dialog lists them</summary>
    ///
    /// <remarks>Each picker is given its own line, since two side by side are too narrow to show which column each holds.</remarks>
    /// <remarks>Pickers claim only their own width, and stretching each to fill the dialog would leave them ragged.</remarks>
    /// <remarks>Widths are equalised once <see cref="Rebuild"/> has laid them out, since each opens to its own selection.</remarks>
    IEnumerable<UIElement> Pickers()
    {
        // The intent decides which slots are asked and in what order, and the setters keep
        // mutually exclusive slots apart by clearing the other.
        switch (_intent)
        {
            case "compare":
                yield return Picker(Loc.T("Compare"), _ds.ChooserOptions(_intent, "outcome", _seed),
                    () => _seed.Outcome, v => _seed.Outcome = v);
                // The callback clears Partner whenever Measures holds anything, since extra
                // measurements and a comparison column are alternatives.
                yield return MultiPicker(Loc.T("And measurements (optional)"), _ds.ChooserOptions(_intent, "measures", _seed),
                    () => { if (_seed.Measures.Count > 0) _seed.Partner = ""; });
                // Choosing a partner clears Split, SecondFactor and Measures, so two columns are
                // compared with each other rather than across groups. Choosing none leaves them as
                // they are.
                yield return Picker(Loc.T("Or compare with (optional)"), _ds.ChooserOptions(_intent, "partner", _seed),
                    () => _seed.Partner,
                    v => { _seed.Partner = v; if (!string.IsNullOrEmpty(v)) { _seed.Split = ""; _seed.SecondFactor = ""; _seed.Measures = new List<string>(); } },
                    allowNone: true);
                // Choosing a split clears Partner, the mirror of the rule above.
                yield return Picker(Loc.T("Split by"), _ds.ChooserOptions(_intent, "split", _seed),
                    () => _seed.Split, v => { _seed.Split = v; if (!string.IsNullOrEmpty(v)) _seed.Partner = ""; });
                yield return Picker(Loc.T("And by (optional)"), _ds.ChooserOptions(_intent, "secondFactor", _seed),
                    () => _seed.SecondFactor, v => _seed.SecondFactor = v, allowNone: true);
                break;

            case "relate":
                yield return Picker(Loc.T("First column"), _ds.ChooserOptions(_intent, "outcome", _seed),
                    () => _seed.Outcome, v => _seed.Outcome = v);
                yield return Picker(Loc.T("Second column"), _ds.ChooserOptions(_intent, "partner", _seed),
                    () => _seed.Partner, v => _seed.Partner = v, allowNone: true);
                // The optional size slot is offered only when the dataset returns at least one
                // candidate, and it holds at most one column in Measures.
                var sizes = _ds.ChooserOptions(_intent, "measures", _seed);
                // Matches a non-null list with one or more entries.
                if (sizes is { Count: > 0 })
                    yield return Picker(Loc.T("Size by (optional)"), sizes,
                        () => _seed.Measures.Count > 0 ? _seed.Measures[0] : "",
                        v => _seed.Measures = !string.IsNullOrEmpty(v) ? new List<string> { v } : new List<string>(), allowNone: true);
                break;

            case "predict":
                yield return Picker(Loc.T("Predict"), _ds.ChooserOptions(_intent, "outcome", _seed),
                    () => _seed.Outcome, v => _seed.Outcome = v);
                yield return MultiPicker(Loc.T("From"), _ds.ChooserOptions(_intent, "measures", _seed));
                break;

            case "monitor":
                // Subgroups and sample size exclude each other: either one, once set, clears the
                // other.
                yield return Picker(Loc.T("Measurement"), _ds.ChooserOptions(_intent, "outcome", _seed),
                    () => _seed.Outcome, v => _seed.Outcome = v);
                yield return Picker(Loc.T("Subgroups (optional)"), _ds.ChooserOptions(_intent, "split", _seed),
                    () => _seed.Split, v => { _seed.Split = v; if (!string.IsNullOrEmpty(v)) _seed.Partner = ""; }, allowNone: true);
                // The sample size column is kept in the Partner slot. Its getter shows Partner
                // only when it is one of these candidates, so another value there reads as none.
                var sampleSizes = _ds.ChooserOptions(_intent, "partner", _seed);
                if (sampleSizes is { Count: > 0 })
                    yield return Picker(Loc.T("Sample size (optional)"), sampleSizes,
                        () => sampleSizes.Contains(_seed.Partner) ? _seed.Partner : "",
                        v => { _seed.Partner = v; if (!string.IsNullOrEmpty(v)) _seed.Split = ""; }, allowNone: true);
                break;

            case "describe":
                // Describe asks only for the measurements, chosen several at once.
                yield return MultiPicker(Loc.T("Describe"), _ds.ChooserOptions(_intent, "measures", _seed));
                break;
        }
    }

    /// <summary>
    /// A single-choice picker. The selection set holds at most the current value, and each change
    /// writes back its first entry, or empty when cleared, then redraws the page.
    /// </summary>
    UIElement Picker(string label, IReadOnlyList<string> columns, Func<string> get, Action<string> set, bool allowNone = false)
    {
        var selection = new HashSet<string>();
        if (!string.IsNullOrEmpty(get())) selection.Add(get());
        // The resolvers let the picker show each column's label, type, level and markers as the
        // dataset reports them.
        var handle = StratumControlBar.ColumnPicker(label, columns, selection, () => {
            set(selection.FirstOrDefault() ?? "");
            // Rebuilds the whole page, so later slots, the fork and the answer follow the new
            // choice.
            Rebuild();
        }, allowNone, 1,
            columnLabelResolver: _ds.ColumnLabelFor, columnTypeResolver: _ds.ColumnTypeKey,
            columnLevelResolver: _ds.ColumnLevelKey, columnMarkerResolver: _ds.ColumnMarkerKeys);
        return Stacked(handle.Button);
    }

    /// <summary>Puts the picker on its own line at its own width, so each is its own point of interaction</summary>
    UIElement Stacked(UIElement picker)
    {
        // Only a FrameworkElement can be aligned and spaced, so anything else is returned
        // unchanged and left out of width matching.
        if (picker is FrameworkElement fe)
        {
            fe.HorizontalAlignment = HorizontalAlignment.Left;
            fe.Margin = new Thickness(0, 0, 0, Gap(m => m.Row));
            _pickers.Add(fe);
        }
        return picker;
    }

    UIElement ForkControl(string fork)
    {
        // Builds the fork question with one radio button per answer the dataset allows for the
        // current seed.
        var panel = new StackPanel { Margin = new Thickness(0, Gap(m => m.Line), 0, 0) };
        var prompt = new TextBlock
        {
            Text = Loc.T(ForkPromptKey(fork)),
            FontSize = StratumTheme.CalloutSize,
            FontWeight = FontWeights.Medium,
            TextWrapping = TextWrapping.Wrap,
        };
        // A fork with no hint shows its prompt alone.
        var hint = ForkHintKey(fork);
        panel.Children.Add(hint is not null ? InfoButton.Beside(prompt, Loc.T(hint)) : prompt);
        // The group name is per fork, so these radios exclude only each other.
        var group = "fork_" + fork;
        foreach (var answer in _ds.ChooserForkAnswers(_intent, _seed, fork))
        {
            // IsChecked is set before any handler is attached, so marking the current answer does
            // not start another Rebuild.
            var radio = new RadioButton
            {
                Content = Loc.T(AnswerKey(answer)),
                GroupName = group,
                IsChecked = _fork == answer,
                Margin = new Thickness(0, Gap(m => m.Line), 0, 0),
            };
            var captured = answer;
            // Only Checked is handled: choosing an answer stores it and redraws, and the radio it
            // replaces needs no handler.
            radio.Checked += (_, _) => { _fork = captured; Rebuild(); };
            panel.Children.Add(radio);
        }
        return panel;
    }

    /// <summary>
    /// Shows what the current step comes to: the suggested analysis and its reasons, a prompt to
    /// answer the fork, or why nothing can run.
    /// </summary>
    UIElement Answer(ChooserStep step)
    {
        var panel = new StackPanel();

        switch (step.Which)
        {
            case ChooserStep.Kind.Suggest:
                // A dropdown appears only when other tests could run on these columns; otherwise
                // the one analysis is plain text.
                if (step.AlternateAnalyses.Count > 0)
                    panel.Children.Add(AnalysisRow(step));
                else
                    // a single analysis is named in plain text, since a dropdown would offer no choice
                    panel.Children.Add(new TextBlock
                    {
                        Text = ModeName(step.Analysis),
                        FontSize = 14 * StratumTheme.InterfaceScale,
                        FontWeight = FontWeights.SemiBold,
                    });
                // The chart row shows only when the step suggests a chart.
                if (!string.IsNullOrEmpty(step.Chart))
                    panel.Children.Add(ChartRow(step));
                // Uses the analysis chosen at the time of this Rebuild. Changing the dropdown
                // later does not redraw, so this line stays as it was until something else
                // triggers a Rebuild.
                var compare = _ds.ChooserCompareModelsLine(_intent, _seed, ChosenAnalysis(step));
                if (!string.IsNullOrEmpty(compare))
                    panel.Children.Add(CompareModelsRow(compare));
                // A larger gap below the heading when no chart row sits between them.
                var lines = new StackPanel { Margin = new Thickness(0, string.IsNullOrEmpty(step.Chart) ? Gap(m => m.AfterHeading) : Gap(m => m.AroundControl), 0, 0) };
                // Adds one explanatory sentence; the first has no top margin and each later one is
                // spaced by Line.
                void Sentence(string text, double opacity)
                {
                    lines.Children.Add(new TextBlock
                    {
                        Text = text,
                        FontSize = StratumTheme.SubheadlineSize,
                        Opacity = opacity,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, lines.Children.Count == 0 ? 0 : Gap(m => m.Line), 0, 0),
                    });
                }
                // Null when the column read is not in the table, and then the reading sentence is
                // left out.
                var level = LevelReading(step);
                if (level is not null) Sentence(level, 0.7);
                if (step.Transposed) Sentence(
                    Loc.T("This compares the measurement across the groups, rather than predicting the groups from the measurement."), 0.7);
                // what would change the answer, said in the task's own terms
                if (!string.IsNullOrEmpty(step.Hinge)) Sentence(Loc.T(ChangeClauseKey(step.Hinge, _fork)), 0.55);
                // The sentence block is added only when at least one sentence was written.
                if (lines.Children.Count > 0)
                    panel.Children.Add(lines);
                break;

            case ChooserStep.Kind.Ask:
                // An Ask step names no analysis until the fork question above is answered.
                panel.Children.Add(new TextBlock
                {
                    Text = Loc.T("Answer the question above to see which analysis this comes to."),
                    FontSize = StratumTheme.CalloutSize,
                    Opacity = 0.7,
                    TextWrapping = TextWrapping.Wrap,
                });
                break;

            case ChooserStep.Kind.Cannot:
                // The obstacle text can depend on the intent, as "noX" reads differently for
                // compare.
                panel.Children.Add(new TextBlock
                {
                    Text = Loc.T(ObstacleKey(step.Obstacle, _intent)),
                    FontSize = StratumTheme.CalloutSize,
                    TextWrapping = TextWrapping.Wrap,
                });
                break;
        }

        return panel;
    }

    /// <summary>The plot suggested first, then the ones sensible for the same task</summary>
    List<string> OfferedCharts(ChooserStep step)
    {
        // The suggestion comes first, with its repeats removed from the alternates. A chart "box"
        // with alternates "histogram" and "box" gives "box", "histogram".
        var list = new List<string> { step.Chart };
        list.AddRange(step.Alternates.Where(a => a != step.Chart));
        return list;
    }

    string ChosenChart(ChooserStep step) =>
        OfferedCharts(step).Contains(_chart) ? _chart : step.Chart;

    /// <summary>The analysis suggested first, then the other hypothesis tests this same set of columns can run</summary>
    static List<string> OfferedAnalyses(ChooserStep step)
    {
        // Same ordering as the charts: the suggestion first, its repeats dropped.
        var list = new List<string> { step.Analysis };
        list.AddRange(step.AlternateAnalyses.Where(a => a != step.Analysis));
        return list;
    }

    /// <summary>The test to create: the one picked while it is still offered, else the suggested one</summary>
    string ChosenAnalysis(ChooserStep step) =>
        OfferedAnalyses(step).Contains(_analysis) ? _analysis : step.Analysis;

    /// <summary>The analysis this set of columns can run, when more than one of them can</summary>
    UIElement AnalysisRow(ChooserStep step)
    {
        // Each item's Tag carries the raw mode, while its content is the display name.
        var offered = OfferedAnalyses(step);
        var combo = new ComboBox
        {
            MinWidth = 180 * StratumTheme.InterfaceScale,
            FontSize = 14 * StratumTheme.InterfaceScale,
            FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        foreach (var mode in offered)
            combo.Items.Add(new ComboBoxItem { Content = ModeName(mode), Tag = mode });
        // Selects the chosen test, and Math.Max turns an IndexOf of -1 into 0, the suggestion.
        combo.SelectedIndex = Math.Max(0, offered.IndexOf(ChosenAnalysis(step)));
        // Attached after the initial selection, so opening the dropdown does not store a pick. A
        // change only sets _analysis and does not redraw.
        combo.SelectionChanged += (_, _) => {
            if (combo.SelectedItem is ComboBoxItem { Tag: string mode }) _analysis = mode;
        };
        return combo;
    }

    /// <summary>Labels Rows with its summary, with the picker inline to its right</summary>
    UIElement RowsRow(ChooserStep step)
    {
        // A row with the Rows label on the left, the Choose button on the right and the summary
        // filling the space between.
        var dock = new DockPanel { Margin = new Thickness(0, Gap(m => m.AroundControl), 0, 0) };
        var label = new TextBlock
        {
            Text = Loc.T("Rows"),
            FontSize = StratumTheme.CalloutSize,
            Opacity = 0.7,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, Gap(m => m.LabelToControl), 0),
        };
        var edit = new Button
        {
            Content = Loc.T("Choose…"),
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(10, 3, 10, 3),
            Margin = new Thickness(Gap(m => m.LabelToControl), 0, 0, 0),
            ToolTip = Loc.T("Make this card from some of the rows. No other card is filtered."),
        };
        // The summary comes from the native filter API for the rows recorded in the seed.
        var summary = new TextBlock
        {
            Text = CardFilterApi.ChooserRowsValue(_ds.Handle, _seed.AskedJson),
            FontSize = StratumTheme.CalloutSize,
            Opacity = 0.7,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
        };
        edit.Click += (_, _) => {
            // the analysis the rows are drafted for, when one is suggested
            var taken = step.Which == ChooserStep.Kind.Suggest ? ChosenAnalysis(step) : "";
            // The draft is made for the chosen analysis on a Suggest step, and for none otherwise.
            // An empty draft opens no dialog.
            var draft = CardFilterApi.ChooserRowsDraft(_ds.Handle, taken, _seed.AskedJson);
            if (draft.Length == 0) return;
            // A width of NaN lets the panel fill the space the docked Done button leaves.
            var panel = new OrganizePanel(_ds, draft) { Width = double.NaN, BorderThickness = new Thickness(0) };
            // Done is both default and cancel, so Enter and Escape each close the rows window.
            var done = new Button { Content = Loc.T("Done"), MinWidth = 92, IsDefault = true, IsCancel = true, Margin = new Thickness(12), Padding = new Thickness(0, 5, 0, 5), HorizontalAlignment = HorizontalAlignment.Right };
            var root = new DockPanel();
            // Set before the panel is added, so the panel, as the last child, takes the remaining
            // space.
            DockPanel.SetDock(done, Dock.Bottom);
            root.Children.Add(done);
            root.Children.Add(panel);
            var rowsDialog = new Window
            {
                Title = Loc.T("Rows"),
                Width = 400, Height = 560, MinWidth = 320, MinHeight = 360,
                ResizeMode = ResizeMode.CanResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                ShowInTaskbar = false,
                Background = SystemColors.WindowBrush,
                FontSize = StratumTheme.BodySize,
                Content = root,
            };
            done.Click += (_, _) => rowsDialog.Close();
            // Blocks until the rows window closes by any means. The rows taken are then read back
            // into the seed and the page is redrawn with the new summary.
            rowsDialog.ShowDialog();
            _seed.AskedJson = CardFilterApi.ChooserRowsTaken(_ds.Handle, _seed.AskedJson);
            Rebuild();
        };
        // The summary is added last, so it fills the width left between the label and the button.
        DockPanel.SetDock(label, Dock.Left);
        DockPanel.SetDock(edit, Dock.Right);
        dock.Children.Add(label);
        dock.Children.Add(edit);
        dock.Children.Add(summary);
        return dock;
    }

    /// <summary>The switch to compare models, with the line saying what it compares shown while it is on</summary>
    UIElement CompareModelsRow(string line)
    {
        // Toggling sets the seed flag and shows or hides the caption without redrawing the page.
        var panel = new StackPanel { Margin = new Thickness(0, Gap(m => m.AroundControl), 0, 0) };
        var toggle = new CheckBox
        {
            Content = Loc.T("Compare models"),
            IsChecked = _seed.CompareModels,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var caption = new TextBlock
        {
            Text = line,
            FontSize = StratumTheme.SubheadlineSize,
            Opacity = 0.7,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, Gap(m => m.Line), 0, 0),
            Visibility = _seed.CompareModels ? Visibility.Visible : Visibility.Collapsed,
        };
        toggle.Checked += (_, _) => { _seed.CompareModels = true; caption.Visibility = Visibility.Visible; };
        toggle.Unchecked += (_, _) => { _seed.CompareModels = false; caption.Visibility = Visibility.Collapsed; };
        panel.Children.Add(toggle);
        panel.Children.Add(caption);
        return panel;
    }

    /// <summary>The columns the analysis reads, each with its measurement level</summary>
    /// <remarks>Null when the column read is not in the table</remarks>
    string? LevelReading(ChooserStep step)
    {
        // Without a read column there is no sentence, and the method returns null.
        var yIndex = ColumnIndexOf(step.ReadingY);
        if (yIndex < 0) return null;
        var yName = _ds.ColumnLabelFor(step.ReadingY);
        var yLevel = MeasurementLevelLabels.Label(_ds.ColumnMeasurementLevel(yIndex));

        // The second column is optional: when it is absent or unknown, only the first column and
        // its level are read.
        var xName = step.ReadingX;
        var xIndex = ColumnIndexOf(xName);
        if (xIndex < 0)
            return Loc.Fill("Reading %@ (%@).", yName, yLevel);
        return Loc.Fill("Reading %@ (%@) by %@ (%@).",
            yName, yLevel, _ds.ColumnLabelFor(xName),
            MeasurementLevelLabels.Label(_ds.ColumnMeasurementLevel(xIndex)));
    }

    /// <summary>
    /// Runs the current choice. A preparing step hands its command to the main window; otherwise
    /// the analyses are created and the dialog closes with their ids.
    /// </summary>
    void RunIt()
    {
        // The step is worked out again from the current state rather than taken from the last
        // drawing.
        var step = _ds.ChooserStep(_intent, _seed, _fork);
        if (step.CanRun == false) return;

        // a categorical measurement is coded first, so the original is never asked to be numeric
        if (step.PreparesCommand is { Length: > 0 } prepare)
        {
            // Handed to the main window only when it owns this dialog; either way the dialog
            // closes with a false result, so no ids are returned.
            if (Owner is MainWindow main)
                main.RunPreparingStep(prepare, step.Prepares, _ds.ChooserPreparationColumns(_intent, _seed), step.FollowUp);
            DialogResult = false;
            Close();
            return;
        }

        // Creates with the chart and analysis still offered by this step, falling back to the
        // suggestions.
        var created = _ds.ChooserCreate(_intent, _seed, _fork, ChosenChart(step), _output, ChosenAnalysis(step));
        // When nothing is created, the dialog stays open and records nothing.
        if (created.Count == 0) return;
        CreatedAnalysisIds = created;
        // Maps every existing analysis's id to its mode. ToDictionary throws if two analyses share
        // an id.
        var modeById = _ds.Analyses().ToDictionary(a => a.Id, a => a.Mode);
        // An id missing from the map gets an empty mode, which keeps the two lists aligned.
        CreatedAnalysisModes = created.Select(id => modeById.TryGetValue(id, out var m) ? m : "").ToList();
        DialogResult = true;
        Close();
    }

    /// <summary>The index of the named column by its raw name, or -1</summary>
    int ColumnIndexOf(string name)
    {
        // An empty name returns -1 without searching.
        if (string.IsNullOrEmpty(name)) return -1;
        // Compares names exactly, in column order, and returns the first match.
        for (var i = 0; i < _ds.ColumnNames.Count; i++)
            if (_ds.ColumnNames[i] == name) return i;
        return -1;
    }

    /// <summary>The analysis's display name, since Guide me never shows the raw mode name</summary>
    internal static string ModeName(string rawValue)
    {
        // A raw name the registry does not know is shown as it is.
        var mode = Analyses.ByName(rawValue);
        return mode is null ? rawValue : mode.DisplayName;
    }

    /// <summary>
    /// The page heading and subtitle, spaced by the same gutter as the content below.
    /// </summary>
    static UIElement Header(string title, string subtitle)
    {
        var panel = new StackPanel
        {
            Margin = new Thickness(Gap(m => m.Gutter), Gap(m => m.Section), Gap(m => m.Gutter), Gap(m => m.Section)),
            Children =
            {
                new TextBlock { Text = title, FontSize = 15 * StratumTheme.InterfaceScale, FontWeight = FontWeights.SemiBold },
                new TextBlock
                {
                    Text = subtitle,
                    FontSize = StratumTheme.SubheadlineSize,
                    Opacity = 0.65,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, Gap(m => m.TitleToSubtitle), 0, 0),
                },
            },
        };
        return panel;
    }

    /// <summary>
    /// Any intent not named here takes the control chart glyph.
    /// </summary>
    static string GlyphKey(string intent) => intent switch
    {
        "describe" => "intentDescribe",
        "compare"  => "intentCompare",
        "relate"   => "intentRelate",
        "predict"  => "intentPredict",
        _          => "familyControlChart",
    };

    /// <summary>
    /// The returned text is itself the localisation key passed to Loc.T.
    /// </summary>
    static string TileTitleKey(string intent) => intent switch
    {
        "describe" => "Describe what's in this data",
        "compare"  => "Compare groups",
        "relate"   => "See how two things relate",
        "predict"  => "Predict or explain one column",
        _          => "Watch a process over time",
    };

    static string TileSubtitleKey(string intent) => intent switch
    {
        "describe" => "Averages, spread, shape",
        "compare"  => "Is the difference real?",
        "relate"   => "Do they move together?",
        "predict"  => "From the other columns",
        _          => "Control limits, capability",
    };
    /// <summary>What would change the answer, as said underneath the result instead of inside the radio group the choice is made in</summary>
    /// <param name="fork">The thing that would change</param>
    /// <param name="answer">The answer chosen, which names the other one</param>
    /// <returns>The clause, or an empty string for a fork with nothing to say beside an analysis</returns>
    static string ChangeClauseKey(string fork, string answer) => fork switch
    {
        "matched"        => answer == "paired"
            ? "Separate groups would make this an unpaired test instead."
            : "Matched pairs would make this a paired test instead.",
        "readableModel"  => answer == "counts"
            ? "The other answers treat it as a measurement: a straight-line fit, or the lowest error."
            : answer == "accurate"
                ? "The other answer gives a model with readable coefficients, usually at some cost in accuracy."
                : "The other answer gives a model with lower error and no readable coefficients.",
        "classifier"     => answer == "counts"
            ? "The other answers treat its values as groups: a tree of rules, or an odds ratio for each."
            : answer == "oddsRatios"
                ? "The other answer grows a decision tree of if–then rules instead."
                : "The other answer fits a logistic regression, with an odds ratio for each predictor.",
        "columnGrouping" => "The other answers look for structure across columns or rows instead.",
        "againstSpec"    => "The other answer judges the same data against spec limits instead.",
        "adjustFor"      => answer == "covariates"
            ? "The other answer treats the extra measurements as outcomes in their own right instead."
            : "The other answer adjusts the comparison for the extra measurements instead (analysis of covariance).",
        _                => "",
    };

    /// <summary>
    /// A fork not named here gives an empty prompt.
    /// </summary>
    static string ForkPromptKey(string fork) => fork switch
    {
        "matched" => "Are these two sets of values matched?",
        "readableModel" => "What do you want out of it?",
        "classifier" => "How should the prediction be explained?",
        "columnGrouping" => "One column at a time, or how they group?",
        "againstSpec" => "Watching it move, or checking it against a specification?",
        "adjustFor" => "Are the other measurements outcomes, or things to adjust for?",
        _ => "",
    };

    /// <summary>An explanation of a choice beside its question, where one is worth giving</summary>
    /// <remarks>
    /// Null for a fork whose question names its own two answers. "Adjust for them" does not, since which
    /// of the two things it could mean is the very choice it asks for.
    /// </remarks>
    static string? ForkHintKey(string fork) => fork switch
    {
        // the pairing is a fact the guide cannot see in the data, since a file has no before and after column
        "matched" => "The same subject, item or unit measured twice — before and after, left and right, test and retest. Nothing in the file can tell Stratum this.",
        "adjustFor" => "A baseline score, an age or a size the groups differ on is something to adjust for: the groups are then compared as if they were alike on it.",
        _ => null,
    };

    /// <summary>
    /// Maps each raw fork answer to its English label, used as the localisation key; an unknown
    /// answer gives an empty string.
    /// </summary>
    static string AnswerKey(string answer) => answer switch
    {
        "independent" => "No, they are separate groups",
        "paired" => "Yes, they are pairs",
        "readable" => "A model I can read and quote",
        "accurate" => "The most accurate prediction",
        "rules" => "Rules I can follow, as a tree",
        "oddsRatios" => "An odds ratio for each predictor",
        "perColumn" => "Each column on its own",
        "groupColumns" => "How the columns group together",
        "groupRows" => "How the rows group together",
        "measureOneThing" => "Whether they measure one thing",
        "overTime" => "Watch it move over time",
        "toSpec" => "Check it against a specification",
        "outcomes" => "Outcomes to compare to",
        "covariates" => "Things to adjust for (covariates)",
        "counts" => "How many times it happens (a count model)",
        "whatIsMissing" => "What is missing, and whether it is random",
        _ => "",
    };

    /// <summary>
    /// The last branch covers the monitoring case and any obstacle not named above.
    /// </summary>
    internal static string ObstacleKey(string obstacle, string intent) => obstacle switch
    {
        "noY" => "Pick the column this question is about. Stratum reads its measurement level to decide which analysis fits.",
        "noX" => intent == "compare"
            ? "Pick a column to split by, or a second measurement to compare with."
            : "Pick the second column to read it against.",
        "secondFactorHasOneLevel" => "The column chosen for And by has only one level, so it adds no second factor to compare across.",
        "tooManyFactorLevels" => "These two groupings have too many levels between them to compare a measurement across both at once. Pick groupings with fewer levels.",
        "groupingIsIdentifier" => "The grouping column has a different value on nearly every row, as an ID does, so its groups have nothing to compare. Pick a column that sorts the rows into groups.",
        "xHasOneLevel" => "The column chosen to split by has only one level, so there is nothing to compare it against.",
        "yHasOneLevel" => "The column being explained has only one level, so there is nothing to tell apart.",
        "needsTwoMeasurements" => "This needs two continuous columns, and fewer than two are in play.",
        _ => "There is no order to follow and no subgroup column, so there is no process to watch.",
    };
}
