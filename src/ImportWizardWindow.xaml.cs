/*
 * A three-step wizard (Format, Headers, Columns) that reads a file through a native ImportSession,
 * lets the user adjust how it is parsed, and hands back the built Dataset as Result. Window_Loaded
 * opens the session on a worker, reads its encoding, runs the first analysis and then shows step
 * 0. After that, every settings control writes into _config and calls Changed, which starts
 * RefreshAsync. RefreshAsync serializes _config, re-analyses on a worker, stores the answer in
 * _analysis and _columns, and rebuilds the body. On the last step Next calls FinishImport, which
 * builds the table the same way. The fields _busy, _closed and _abandoned are shared by every
 * awaited call: they decide who disposes the session and whether a late result is dropped.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin;

public partial class ImportWizardWindow : Window {
    /// <summary>
    /// Index order matches _step (0 Format, 1 Headers, 2 Columns) as used by BuildBody and
    /// Next_Click. The array length drives the breadcrumb and decides on which step Next reads
    /// Import.
    /// </summary>
    private static readonly string[] StepNames = [Loc.T("Format"), Loc.T("Headers"), Loc.T("Columns")];

    // The standard date layouts, in their English reference form -- the stored value is always this
    // canonical string; only the label is localized.
    private static readonly string[] DateFormats = ["mm/dd/yy", "mm/dd/yyyy", "dd/mm/yy", "dd/mm/yyyy", "dd.mm.yyyy",
        "yyyy/mm/dd", "yyyy-mm-dd", "yyyymmdd (compact)", "ddMONyy (SAS date7)", "mm/dd/yyyy HH:mm:ss",
        "yyyy-mm-dd HH:mm:ss", "dd/mm/yyyy HH:mm:ss", "dd-MON-yyyy", "Month d, yyyy", "ISO 8601"];

    /// <summary>
    /// Each choice pairs a raw format string with its localized label. The combos select by Raw, so
    /// _config.DateFormat only ever receives one of the DateFormats strings.
    /// </summary>
    private static readonly LocalizedChoice[] DateFormatChoices =
        LocalizedChoice.For(DateFormats, Loc.DateFormatName);

    // Type dropdown choices, fixed strings. Only the labels are view-language.
    private static readonly string[] TypeOptions = ["Float", "Integer", "Boolean", "Date/Time", "Text"];
    /// <summary>
    /// Bound by the Type column in BuildColumnsBody through SelectedValuePath Raw, so a column's
    /// Type holds one of the TypeOptions strings, never a translated label.
    /// </summary>
    private static readonly LocalizedChoice[] TypeChoices =
        LocalizedChoice.For(TypeOptions, Loc.ImportColumnType);

    /// <summary>
    /// These raw strings are what LabeledCombo writes into _config.TextQualifier; only their labels
    /// are translated.
    /// </summary>
    private static readonly string[] QualifierOptions = ["None", "Double Quote", "Single Quote"];
    private static readonly LocalizedChoice[] QualifierChoices =
        LocalizedChoice.For(QualifierOptions, Loc.TextQualifierName);

    /// <summary>
    /// Static brushes shared by every rebuild of the body. The tints are partly transparent (alpha
    /// 32, 13 and 31 of 255), so the text in a preview cell or grid row still shows through.
    /// </summary>
    private static readonly Brush Gray = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
    private static readonly Brush DarkGray = new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33));
    private static readonly Brush Line = new SolidColorBrush(Color.FromRgb(0xD1, 0xD1, 0xD6));
    private static readonly Brush HeaderTint = new SolidColorBrush(Color.FromArgb(32, 94, 92, 230));
    private static readonly Brush Purple = new SolidColorBrush(Color.FromRgb(0xAF, 0x52, 0xDE));
    private static readonly Brush PurpleTint = new SolidColorBrush(Color.FromArgb(13, 175, 82, 222));
    private static readonly Brush IdentifierColTint = new SolidColorBrush(Color.FromArgb(31, 175, 82, 222));

    /// <summary>
    /// Minimum height of each preview row, so rows with empty fields keep the same height as filled
    /// ones.
    /// </summary>
    private const double MinRowHeight = 22;

    private readonly string _path;
    private ImportSession? _session;
    /// <summary>
    /// Incremented and decremented only on the UI thread around each awaited worker call. While it
    /// is above zero, the session handle is never disposed.
    /// </summary>
    private int _busy;          // native calls in flight on a worker
    private bool _closed;       // the window has closed
    /// <summary>
    /// True while FinishImport is building the table. It blocks a second build and stops
    /// RefreshAsync from rebuilding the body in the meantime.
    /// </summary>
    private bool _building;
    /// <summary>
    /// Current step index, 0 to 2. BuildBody reads it to choose which body to build, and SplitBody
    /// reads it to choose header styling and the ruler.
    /// </summary>
    private int _step;

    /// <summary>
    /// Set only when a build succeeds and the wizard was not abandoned; otherwise it stays null.
    /// </summary>
    public Dataset? Result { get; private set; }

    /// <summary>
    /// Holds every user setting. It is serialized to JSON afresh for each analysis and for the
    /// final build, so the engine always sees the settings as they were at the moment of the call.
    /// </summary>
    private ImportConfig _config = new ImportConfig();
    /// <summary>
    /// Bound as the ItemsSource of the Columns grid. RefreshAsync refills this same collection
    /// instead of replacing it, so a grid that already exists picks up the new rows.
    /// </summary>
    private readonly ObservableCollection<ImportColumnConfig> _columns = new ObservableCollection<ImportColumnConfig>();
    /// <summary>
    /// Id of the chosen text encoding. It stays empty if reading the session's encoding fails.
    /// </summary>
    private string _encoding = "";
    /// <summary>
    /// The last analysis that was applied. It starts empty so the panel builders can read it safely
    /// before the first answer arrives.
    /// </summary>
    private ImportAnalysis _analysis = new ImportAnalysis();

    // The file is still being read when the wizard opens, so a placeholder fills the body until then.
    public ImportWizardWindow(string path) {
        InitializeComponent();
        _path = path;
        FileNameText.Text = Path.GetFileName(path);
        BodyHost.Content = new TextBlock {
            Text = Loc.T("Reading file…"), Foreground = Gray,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            FontSize = 13 * StratumTheme.InterfaceScale
        };
        // Next stays disabled until Window_Loaded has an analysis to show. Back is hidden because
        // the wizard starts on step 0.
        NextButton.IsEnabled = false;
        BackButton.Visibility = Visibility.Collapsed;
        Loaded += Window_Loaded;
    }

    // Every engine call here is a synchronous P/Invoke that can take seconds (reading, analysing or
    // assembling a whole file), so it runs on a worker. The session's handle is only disposed once
    // no worker call is still using it.
    private int _analyzeSeq;
    /// <summary>
    /// Each flag is passed to ImportAnalysisSeeding.Seed along with the current value, and the
    /// returned Seeded is stored back. Seed decides from the flag whether an analysis value may
    /// still replace the setting.
    /// </summary>
    private bool _dateFormatSeeded;
    private bool _decimalSeparatorSeeded;
    private bool _layoutSeeded;
    /// <summary>
    /// Set by the Detect button and consumed by the next analysis answer that is applied. It is
    /// cleared there before the re-analysis, so a detection is applied only once.
    /// </summary>
    private bool _detectRequested;
    /// <summary>
    /// Records that the last requested detection found neither skip lines nor header rows. The
    /// Format panel shows a note while it is true.
    /// </summary>
    private bool _detectFoundNothing;

    /// <summary>
    /// The continuation after the await resumes on the UI thread, so _busy is only ever changed
    /// there. Example: two calls are in flight when the window closes. The first to return leaves
    /// _busy at 1 and disposes nothing; the second brings it to 0 and disposes the session. An
    /// exception thrown by work reaches the caller only after the count has been lowered.
    /// </summary>
    private async Task<T> OnWorker<T>(Func<T> work) {
        _busy++;
        try {
            return await Task.Run(work);
        } finally {
            _busy--;
            if (_closed && _busy == 0) {  // the window closed while this was running; its handle is free now
                _session?.Dispose();
                _session = null;
            }
        }
    }

    /// <summary>
    /// Setting _abandoned here, as well as in Cancel_Click, makes every pending RefreshAsync or
    /// FinishImport drop its result however the window was closed.
    /// </summary>
    protected override void OnClosed(EventArgs e) {
        _closed = true;
        _abandoned = true;
        if (_busy == 0) {
            _session?.Dispose();
            _session = null;
        }
        // else the in-flight worker disposes it when it returns (OnWorker's continuation)
        base.OnClosed(e);
    }

    /// <summary>
    /// Opens the file on a worker, reads its encoding and runs the first analysis, then shows the
    /// Format step. A file that cannot be opened leaves the placeholder up with the error.
    /// </summary>
    private async void Window_Loaded(object sender, RoutedEventArgs e) {
        // Unsubscribed at once, so the file is opened only on the first Loaded.
        Loaded -= Window_Loaded;
        ImportSession session;
        try {
            // A null from Open is turned into an IOException carrying the native error text, or a
            // fallback message, so one catch handles both kinds of failure.
            session = await OnWorker(() => ImportSession.Open(_path)
                ?? throw new IOException(StratumNative.LastError() ?? Loc.T("This file could not be read.")));
        } catch (Exception ex) {
            // The window is already loaded here, so the message shows at once. Next stays disabled
            // and the placeholder stays up.
            ShowImportError(Loc.T(ex.Message));
            return;
        }
        // Closed while the file was opening: the new session is nobody's yet, so it is released here.
        if (_closed) {
            session.Dispose();
            return;
        }
        _session = session;
        try {
            // A failure to read the encoding is reported but not fatal: analysis still runs, and
            // _encoding stays empty, so the encoding combo shows no selection.
            _encoding = await OnWorker(() => session.Encoding);
        } catch (Exception ex) {
            ShowImportError(Loc.T(ex.Message));
        }
        await RefreshAsync();
        // The window was closed or cancelled during the first analysis, so its controls are left
        // untouched.
        if (_abandoned) {
            return;
        }
        NextButton.IsEnabled = true;
        // RefreshAsync has already built the step 0 body. ShowStep builds it again, this time with
        // the breadcrumb and buttons.
        ShowStep(0);
    }

    /// <summary>Moves to <paramref name="step"/>: the breadcrumb marks it, Back shows after the first
    /// step and Next reads Import on the last.</summary>
    private void ShowStep(int step) {
        _step = step;
        // The breadcrumb is rebuilt from scratch each time. For step 1 it reads Format › Headers ›
        // Columns, with Headers in dark semibold and the others in gray.
        Breadcrumb.Children.Clear();
        for (int i = 0; i < StepNames.Length; i++) {
            if (i > 0) {
                Breadcrumb.Children.Add(new TextBlock { Text = "›", Foreground = Gray, Margin = new Thickness(6, 0, 6, 0) });
            }
            Breadcrumb.Children.Add(new TextBlock {
                Text = StepNames[i],
                Foreground = i == step ? DarkGray : Gray,
                FontWeight = i == step ? FontWeights.SemiBold : FontWeights.Normal
            });
        }
        BackButton.Visibility = step > 0 ? Visibility.Visible : Visibility.Collapsed;
        // With three steps, only step 2 (the last index) shows Import, which matches the point at
        // which Next_Click switches to FinishImport.
        NextButton.Content = step < StepNames.Length - 1 ? Loc.T("Next") : Loc.T("Import");
        BuildBody();
    }

    /// <summary>
    /// Re-analyses the file with the current settings on a worker. Only the latest request is
    /// applied; the first answer seeds the date format, decimal separator and layout once, and a
    /// requested detection applies the skipped and header lines found.
    /// </summary>
    private async Task RefreshAsync() {
        // Nothing is done before the session opens or after it has been disposed.
        if (_session is not { } session) {
            return;
        }
        // Each call takes a new sequence number, and only the answer whose number still equals
        // _analyzeSeq is applied. Example: requests 3 and 4 are in flight; when 3 answers after 4
        // was issued, 3 != 4, so its result is dropped.
        int seq = ++_analyzeSeq;
        // The settings are serialized on the UI thread before the worker starts, so the worker
        // reads this string and never reads _config while it is being edited.
        var json = ImportSession.Serialize(_config);
        ImportAnalysis analysis;
        try {
            analysis = await OnWorker(() => session.AnalyzeJson(json));
        } catch (Exception ex) {
            // Only the latest request reports an error, so a superseded failure never pops up a
            // message.
            if (seq == _analyzeSeq && !_abandoned) {
                ShowImportError(Loc.T(ex.Message));
            }
            return;
        }
        // A newer request supersedes this answer, and a closed window takes none.
        if (seq != _analyzeSeq || _abandoned) {
            return;
        }
        _analysis = analysis;
        _config.AdoptColumns(analysis);

        // Seed returns the value to keep, the updated flag and whether the value changed. A
        // missing date format or separator from the analysis is passed on as an empty string.
        var date = ImportAnalysisSeeding.Seed(_dateFormatSeeded, _config.DateFormat, analysis.DateFormat ?? "");
        _dateFormatSeeded = date.Seeded;
        _config.DateFormat = date.Value;
        var separator = ImportAnalysisSeeding.Seed(_decimalSeparatorSeeded, _config.DecimalSeparator, analysis.DecimalSeparator ?? "");
        _decimalSeparatorSeeded = separator.Seeded;
        _config.DecimalSeparator = separator.Value;
        var layout = ImportAnalysisSeeding.Seed(_layoutSeeded, _config.FieldLayout, analysis.FieldLayout);
        _layoutSeeded = layout.Seeded;
        _config.FieldLayout = layout.Value;
        // Any seeded change means this answer was computed with outdated settings, so it triggers
        // the extra analysis at the end.
        bool again = date.Changed || separator.Changed || layout.Changed;

        if (_detectRequested) {
            _detectRequested = false;
            // Nothing counts as found only when both detected values are null. A detected value
            // equal to the current setting still counts as found, even though it changes nothing.
            _detectFoundNothing = analysis.DetectedSkipLines is null && analysis.DetectedHeaderRows is null;
            if (analysis.DetectedSkipLines is { } skip && skip != _config.SkipLines) {
                _config.SkipLines = skip;
                again = true;
            }
            if (analysis.DetectedHeaderRows is { } headers && headers != _config.HeaderRows) {
                _config.HeaderRows = headers;
                again = true;
            }
        }
        // A fixed-width file starts from the breaks the engine proposes.
        if (IsFixedWidth && _config.ColumnBreaks.Count == 0 && analysis.ColumnBreaks.Count > 0) {
            // A new list is made, so later edits to _config.ColumnBreaks, for example from the
            // ruler, do not change _analysis.ColumnBreaks. Since this runs only while the config's
            // breaks are empty, it cannot loop.
            _config.ColumnBreaks = new List<int>(analysis.ColumnBreaks);
            again = true;
        }

        // The same bound collection is refilled, so an open Columns grid shows the new column
        // configs.
        _columns.Clear();
        foreach (var column in analysis.ColumnConfigs) {
            _columns.Add(column);
        }
        // While FinishImport is running, the body is not replaced under the disabled Next button.
        if (!_building) {
            BuildBody();
        }
        // A seeded or detected setting changes what the file reads as, so it is analysed once more.
        if (again) {
            // The recursion ends because detection was cleared above, breaks are adopted only
            // while empty, and Seed reports a change only when it replaces a value. Each nested
            // call takes a new sequence number like any other request.
            await RefreshAsync();
        }
    }

    /// <summary>
    /// The raw value is the delimiter character itself. The fallback label can only be reached by
    /// "|", the one remaining choice.
    /// </summary>
    private static readonly LocalizedChoice[] DelimiterChoices = LocalizedChoice.For([",", "\t", ";", " ", "|"], d => d switch {
        "," => Loc.T("Comma"),
        "\t" => Loc.T("Tab"),
        ";" => Loc.T("Semicolon"),
        " " => Loc.T("Space"),
        _ => Loc.T("Vertical bar")
    });

    /// <summary>
    /// Raw values are the separator characters "." and ","; the labels show an example of each
    /// reading.
    /// </summary>
    private static readonly LocalizedChoice[] DecimalChoices = LocalizedChoice.For([".", ","], d => d == "."
        ? Loc.T("Point (1.5)")
        : Loc.T("Comma (1,5)"));

    /// <summary>
    /// The Format step's settings: encoding, delimited or fixed-width layout with its delimiter or
    /// typed breaks, the lines to skip and read, detection of leading lines, and how numbers and
    /// dates read.
    /// </summary>
    private UIElement BuildFormatPanel() {
        // The whole panel is rebuilt on every BuildBody, and each control takes its initial value
        // from _config or _analysis. The controls therefore hold no state of their own, and a
        // rebuild loses nothing.
        var panel = Panel();

        panel.Children.Add(Header(Loc.T("Encoding")));
        var encodings = ImportSession.TextEncodings;
        // The combo is filled from the session's encoding list and selected by Id against
        // _encoding.
        var encoding = new ComboBox {
            ItemsSource = encodings, DisplayMemberPath = "Name", SelectedValuePath = "Id",
            SelectedValue = _encoding, FontSize = 13 * StratumTheme.InterfaceScale, Margin = new Thickness(0, 2, 0, 0)
        };
        // The handler is attached after SelectedValue is set, so the initial selection does not
        // run it. The id check also ignores picking the encoding that is already current.
        encoding.SelectionChanged += async (_, _) => {
            if (encoding.SelectedValue is not string id || id == _encoding || _session is not { } session) {
                return;
            }
            _encoding = id;
            try {
                // SetEncoding is a native call, so it runs on a worker. Changed re-analyses only
                // after it succeeds.
                await OnWorker(() => { session.SetEncoding(id); return true; });
            } catch (Exception ex) {
                ShowImportError(Loc.T(ex.Message));
                return;
            }
            Changed();
        };
        panel.Children.Add(encoding);

        panel.Children.Add(Header(Loc.T("Field Layout")));
        // The layout strings stored here are exactly what IsFixedWidth compares against. BuildBody
        // swaps the delimiter and breaks controls at once, while the re-analysis arrives later.
        panel.Children.Add(Radio(Loc.T("Delimited"), "layout", !IsFixedWidth, () => {
            _config.FieldLayout = "Delimited";
            BuildBody();
            Changed();
        }));
        panel.Children.Add(Radio(Loc.T("Fixed width"), "layout", IsFixedWidth, () => {
            _config.FieldLayout = "Fixed Width";
            BuildBody();
            Changed();
        }));

        if (IsFixedWidth) {
            panel.Children.Add(SubLabel(Loc.T("Click the ruler to add a break, drag one to move it, or type the positions:")));
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 0) };
            // The box shows the current breaks as text. They are committed only on Enter or Apply,
            // through ApplyTypedBreaks.
            var breaks = new TextBox {
                Text = ImportFixedWidthRules.Format(_config.ColumnBreaks), Width = 220,
                FontSize = 12 * StratumTheme.InterfaceScale, VerticalContentAlignment = VerticalAlignment.Center
            };
            breaks.KeyDown += (_, e) => {
                if (e.Key == System.Windows.Input.Key.Enter) {
                    ApplyTypedBreaks(breaks);
                    e.Handled = true;
                }
            };
            var apply = new Button { Content = Loc.T("Apply"), Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(8, 1, 8, 1) };
            apply.Click += (_, _) => ApplyTypedBreaks(breaks);
            row.Children.Add(breaks);
            row.Children.Add(apply);
            panel.Children.Add(row);
        } else {
            // The config's delimiter is shown when set; otherwise the delimiter the analysis
            // found. Choosing one rebuilds the body and writes it into _config.
            var delimiter = _config.Delimiter.Length > 0 ? _config.Delimiter : _analysis.Delimiter;
            panel.Children.Add(LabeledCombo(Loc.T("Delimiter:"), DelimiterChoices, delimiter, v => {
                _config.Delimiter = v;
                BuildBody();
                Changed();
            }));
            panel.Children.Add(Check(Loc.T("Treat consecutive delimiters as one"), _config.ConsecutiveDelimiters, v => {
                _config.ConsecutiveDelimiters = v;
                Changed();
            }));
            panel.Children.Add(LabeledCombo(Loc.T("Text qualifier:"), QualifierChoices, _config.TextQualifier, v => {
                _config.TextQualifier = v;
                Changed();
            }));
        }

        panel.Children.Add(Sep());
        panel.Children.Add(Header(Loc.T("Lines")));
        // Skip lines accepts 0 to 10000, with 0 shown and typed as None.
        panel.Children.Add(Stepper(Loc.T("Skip lines:"), _config.SkipLines, 0, 10000, v => { _config.SkipLines = v; Changed(); }, zeroLabel: Loc.T("None")));
        // Toggling the box rebuilds the body to show or hide the lines-to-read stepper.
        panel.Children.Add(Check(Loc.T("Read at most a number of lines"), _config.MaxLinesEnabled, v => {
            _config.MaxLinesEnabled = v;
            BuildBody();
            Changed();
        }));
        if (_config.MaxLinesEnabled) {
            // Lines to read starts at 1, has no upper limit below int.MaxValue, and steps by 1000.
            panel.Children.Add(Stepper(Loc.T("Lines to read:"), _config.MaxLinesValue, 1, int.MaxValue, v => { _config.MaxLinesValue = v; Changed(); }, step: 1000));
        }
        var detect = new Button {
            Content = Loc.T("Detect Leading Lines"), HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 8, 0, 0), Padding = new Thickness(10, 2, 10, 2)
        };
        // The request flag is read by the RefreshAsync that Changed starts. Clearing the old note
        // first means it shows only if this detection also finds nothing.
        detect.Click += (_, _) => {
            _detectRequested = true;
            _detectFoundNothing = false;
            Changed();
        };
        panel.Children.Add(InfoButton.Beside(detect, Loc.T("Finds the lines before the data and the header rows, and sets Skip lines and Header rows to match.")));
        if (_detectFoundNothing) {
            panel.Children.Add(SubLabel(Loc.T("Nothing to skip was found: the file starts with its data.")));
        }

        panel.Children.Add(Sep());
        panel.Children.Add(Header(Loc.T("Numbers and Dates")));
        panel.Children.Add(LabeledCombo(Loc.T("Decimal separator:"), DecimalChoices, _config.DecimalSeparator, v => {
            _config.DecimalSeparator = v;
            Changed();
        }));
        // The example line appears only when the analysis supplied both the raw text and its
        // parsed value.
        if (_analysis.DecimalExampleRaw is { } raw && _analysis.DecimalExampleParsed is { } parsed) {
            panel.Children.Add(SubLabel(Loc.T("“{0}” reads as {1}", raw, parsed)));
        }
        panel.Children.Add(LabeledCombo(Loc.T("Date format:"), DateFormatChoices, _config.DateFormat, v => {
            _config.DateFormat = v;
            Changed();
        }));

        return panel;
    }

    /// <summary>
    /// The file as the current settings read it, one cell per field. With header styling, header
    /// rows carry the header tint and identifier columns the identifier tint.
    /// </summary>
    private FrameworkElement BuildPreview(bool headerStyling) {
        var grid = new Grid { Margin = new Thickness(8) };
        var rows = _analysis.PreviewRows;
        // The column count is the widest row, and shorter rows are padded with empty cells.
        // Example: rows of 3 and 5 fields give 5 field columns plus the number column, 6
        // definitions in all.
        int columns = rows.Count == 0 ? 0 : rows.Max(r => r.Count);
        // Column 0 numbers the rows; the fields follow.
        for (int c = 0; c <= columns; c++) {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }
        for (int r = 0; r < rows.Count; r++) {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = MinRowHeight });
            // A row is a header row when its index is below HeaderRows. Example: HeaderRows 2
            // tints rows 0 and 1, numbered 1 and 2 on screen.
            bool headerRow = headerStyling && r < _config.HeaderRows;
            var number = Cell((r + 1).ToString(CultureInfo.CurrentCulture), Gray, Brushes.Transparent, false, true);
            Grid.SetRow(number, r);
            grid.Children.Add(number);
            for (int c = 0; c < columns; c++) {
                var text = c < rows[r].Count ? rows[r][c] : "";
                // The header tint wins over the identifier tint where a header row crosses an
                // identifier column.
                var background = headerRow ? HeaderTint
                    : headerStyling && c < _config.RowDescrCols ? IdentifierColTint
                    : Brushes.Transparent;
                // Fixed-width files use a monospaced font, so the characters line up.
                var cell = Cell(text, DarkGray, background, IsFixedWidth, false);
                Grid.SetRow(cell, r);
                Grid.SetColumn(cell, c + 1);
                grid.Children.Add(cell);
            }
        }
        return new ScrollViewer {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = grid
        };
    }

    /// <summary>Builds the table from the settings on a worker and closes with it; a failure is
    /// shown and the wizard stays open.</summary>
    private async void FinishImport() {
        // Returns early when there is no session, or when a build is already running, so a double
        // click on Import cannot start two builds.
        if (_session is not { } session || _building) {
            return;
        }
        _building = true;
        NextButton.IsEnabled = false;
        // The build uses the settings exactly as they stand now, serialized before the worker
        // starts.
        var json = ImportSession.Serialize(_config);
        try {
            var built = await OnWorker(() => session.BuildJson(json));
            // Cancelled while building: the table is not wanted.
            if (_abandoned) {
                built.Dispose();
                return;
            }
            // Setting DialogResult to true closes the dialog, and ShowDialog returns true with
            // Result set.
            Result = built;
            DialogResult = true;
        } catch (Exception ex) {
            ShowImportError(Loc.T(ex.Message));
        } finally {
            // Next is re-enabled after a failure so the user can adjust settings and try again,
            // but not once the window has closed.
            _building = false;
            if (!_closed) {
                NextButton.IsEnabled = true;
            }
        }
    }

    private void Back_Click(object sender, RoutedEventArgs e) {
        if (_step > 0) {
            ShowStep(_step - 1);
        }
    }

    private void Next_Click(object sender, RoutedEventArgs e) {
        // 2 is the last index of StepNames, so on the last step Next builds the table instead of
        // moving on.
        if (_step < 2) {
            ShowStep(_step + 1);
        } else {
            FinishImport();
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) {
        // A worker may still be running a native call on the session. Don't Dispose it out from under it:
        // flag the wizard as abandoned and leave the session to OnClosed.
        _abandoned = true;
        // DialogResult (not Close()) so the caller's ShowDialog() returns a clean "cancelled".
        DialogResult = false;
    }

    /// <summary>
    /// Set by Cancel_Click and OnClosed, and checked after each awaited native call so a late
    /// result is discarded.
    /// </summary>
    private bool _abandoned;

    // Show an import failure once the window is loaded, so the message box has this window as its owner.
    private void ShowImportError(string message) {
        // When the window is not loaded yet, a one-shot Loaded handler removes itself and then
        // shows the message, so it appears exactly once.
        if (IsLoaded) {
            MessageBox.Show(this, message, Loc.T("Could not import"), MessageBoxButton.OK, MessageBoxImage.Warning);
        } else {
            void Once(object _, RoutedEventArgs _a) { Loaded -= Once; MessageBox.Show(this, message, Loc.T("Could not import"), MessageBoxButton.OK, MessageBoxImage.Warning); }
            Loaded += Once;
        }
    }

    private void Changed() {
        // The task is not awaited; RefreshAsync catches worker failures itself and reports them.
        _ = RefreshAsync();
    }

    private void BuildBody() {
        // The body is recreated from scratch for the current step. Any step other than 1 or 2
        // falls back to the Format panel.
        BodyHost.Content = _step switch {
            1 => SplitBody(BuildHeadersPanel()),
            2 => BuildColumnsBody(),
            _ => SplitBody(BuildFormatPanel())
        };
    }

    // Settings on the left, preview on the right.
    private UIElement SplitBody(UIElement settings) {
        var grid = new Grid();
        // Three columns: 360 pixels of settings, a 1-pixel divider, and the preview filling the
        // rest.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(360) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var left = new ScrollViewer {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = settings
        };
        Grid.SetColumn(left, 0);

        var divider = new Border { Background = Line };
        Grid.SetColumn(divider, 1);

        // Header and identifier tints are applied only on the Headers step.
        var preview = BuildPreview(_step == 1);
        UIElement previewRow = preview;
        // On the Format step of a fixed-width file, the ruler sits above the preview in a 2:3
        // split, with both parts at least 110 pixels tall.
        if (_step == 0 && IsFixedWidth) {
            var crowded = new Grid();
            crowded.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star), MinHeight = 110 });
            crowded.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            crowded.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star), MinHeight = 110 });

            var ruler = new FixedWidthRuler();
            ruler.SetContent(_analysis.RulerLines, _config.ColumnBreaks);
            // Dragging updates the breaks live without re-analysing. Only a commit rebuilds the
            // body and runs an analysis.
            ruler.BreaksChanged = breaks => _config.ColumnBreaks = breaks;   // live
            ruler.BreaksCommitted = () => { BuildBody(); Changed(); };
            Grid.SetRow(ruler, 0);

            var divider2 = new Border { Background = Line };
            Grid.SetRow(divider2, 1);

            Grid.SetRow(preview, 2);
            (crowded.Children as UIElementCollection)?.Add(ruler);
            (crowded.Children as UIElementCollection)?.Add(divider2);
            (crowded.Children as UIElementCollection)?.Add(preview);
            previewRow = crowded;
        }
        Grid.SetColumn(previewRow, 2);

        (grid.Children as UIElementCollection)?.Add(left);
        (grid.Children as UIElementCollection)?.Add(divider);
        (grid.Children as UIElementCollection)?.Add(previewRow);
        return grid;
    }

    /// <summary>
    /// An exact string match, so only the value written by the Fixed width radio selects the
    /// fixed-width layout.
    /// </summary>
    private bool IsFixedWidth => _config.FieldLayout == "Fixed Width";

    // Breaks are committed from the text box on Enter / button press, rather than key-by-key.
    private void ApplyTypedBreaks(TextBox box) {
        // The widest ruler line is passed to Parse as the width. The normalized list is written
        // back into the box even when it matches the current breaks.
        var breaks = ImportFixedWidthRules.Parse(box.Text, RulerLineWidth);
        box.Text = ImportFixedWidthRules.Format(breaks);   // normalize into a cleaned-up list
        // Unchanged breaks cost neither a rebuild nor an analysis.
        if (breaks.SequenceEqual(_config.ColumnBreaks)) {
            return;
        }
        _config.ColumnBreaks = breaks;
        BuildBody();
        Changed();
    }

    // The widest ruler line, at least 1.
    private int RulerLineWidth => _analysis.RulerLines.Count == 0
        ? 1
        : Math.Max(1, _analysis.RulerLines.Max(l => l.Length));

    private UIElement BuildHeadersPanel() {
        var panel = Panel();

        panel.Children.Add(InfoButton.Beside(Header(Loc.T("Header Rows")), Loc.T("Rows at the top of the file (after any skipped lines) that contain column information rather than data.")));
        // Header rows range from 0 to 50, with 0 shown as None.
        panel.Children.Add(Stepper(Loc.T("Header rows:"), _config.HeaderRows, 0, 50, v => { _config.HeaderRows = v; Changed(); }, zeroLabel: Loc.T("None")));
        if (_config.HeaderRows > 0) {
            // The name row ranges from 0 to HeaderRows, where 0 means index-based names. It is
            // offered only when there is at least one header row.
            panel.Children.Add(Stepper(Loc.T("Column name in row:"), _config.NameRow, 0, _config.HeaderRows, v => { _config.NameRow = v; Changed(); }, zeroLabel: Loc.T("Use column indices")));
        }

        panel.Children.Add(Sep());
        panel.Children.Add(InfoButton.Beside(Header(Loc.T("Row Identifier Columns")), Loc.T("Leftmost N columns treated as row identifiers (e.g. Column 1 = ID, Column 2 = Name). They are imported and visible in the data grid, but excluded from analysis views.")));
        panel.Children.Add(Caption(Loc.T("Imported, but left out of analyses.")));
        // Changing the count rebuilds the body so the preview's identifier tint moves straight
        // away.
        panel.Children.Add(Stepper(Loc.T("Identifier columns:"), _config.RowDescrCols, 0, 20, v => { _config.RowDescrCols = v; BuildBody(); Changed(); }, zeroLabel: Loc.T("None")));

        panel.Children.Add(Sep());
        panel.Children.Add(Header(Loc.T("Summary")));
        panel.Children.Add(SummaryRow(Loc.T("Header rows:"), _config.HeaderRows == 0 ? Loc.T("None") : $"{_config.HeaderRows}"));
        if (_config.HeaderRows > 0) {
            panel.Children.Add(SummaryRow(Loc.T("Column name:"), _config.NameRow == 0 ? Loc.T("Auto (Column1, Column2…)") : Loc.T("Row {0}", _config.NameRow.ToString(CultureInfo.CurrentCulture))));
        }
        // Data starts one row after the header rows, counted after any skipped lines. Example:
        // HeaderRows 2 reads Row 3.
        panel.Children.Add(SummaryRow(Loc.T("Data starts at:"), Loc.T("Row {0}", (_config.HeaderRows + 1).ToString(CultureInfo.CurrentCulture))));
        panel.Children.Add(SummaryRow(Loc.T("Identifier cols:"), _config.RowDescrCols == 0 ? Loc.T("None") : $"{_config.RowDescrCols}"));

        return panel;
    }

    private UIElement BuildColumnsBody() {
        // Rows bind to the ImportColumnConfig objects in _columns, so edits to Include, Name and
        // Type are written straight into those objects.
        var grid = new DataGrid {
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            ItemsSource = _columns,
            Margin = new Thickness(8), GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            FontSize = 13 * StratumTheme.InterfaceScale
        };

        // Checkbox column for "include".
        grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("#"), Binding = new Binding("Number"), IsReadOnly = true, Width = new DataGridLength(40) });
        grid.Columns.Add(new DataGridCheckBoxColumn { Header = Loc.T("Include"), Binding = new Binding("Include"), Width = new DataGridLength(64) });
        grid.Columns.Add(new DataGridTextColumn { Header = Loc.T("Column Name"), Binding = new Binding("Name"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        // A small role badge -- the whole row is tinted purple too (below).
        grid.Columns.Add(new DataGridTextColumn {
            Header = "",
            Binding = new Binding("RoleBadge"),
            IsReadOnly = true,
            Width = new DataGridLength(56),
            ElementStyle = RoleBadgeStyle()
        });

        // Selecting by Raw stores the untranslated type string in each column's Type.
        var typeColumn = new DataGridComboBoxColumn {
            Header = Loc.T("Type"),
            ItemsSource = TypeChoices,
            SelectedValueBinding = new Binding("Type"),
            SelectedValuePath = "Raw",
            DisplayMemberPath = "Label",
            Width = new DataGridLength(120)
        };
        grid.Columns.Add(typeColumn);

        // Tints the whole row purple for identifier columns (engine-owned IsIdentifier).
        grid.RowStyle = IdentifierRowStyle();

        // Only mark the type as overridden when the user actually changed the dropdown's value.
        grid.CellEditEnding += (_, e) => {
            // CellEditEnding fires before the edit is committed to the binding, so config.Type
            // still holds the old type and can be compared with the pick.
            if (!ReferenceEquals(e.Column, typeColumn)) {
                return;
            }
            if (e.Row.Item is not ImportColumnConfig config) {
                return;
            }
            if (e.EditingElement is not ComboBox combo) {
                return;
            }

            // The flag is only ever set here, never cleared, and only when the picked value
            // differs from the current type.
            if (combo.SelectedValue is string picked && picked != config.Type) {
                config.IsTypeOverridden = true;
            }
        };

        return grid;
    }

    // --- Small styling helpers ---

    private static Border Cell(string text, Brush fg, Brush bg, bool mono, bool right) {
        // Each cell draws only its right and bottom borders, so neighbouring cells share single
        // grid lines.
        return new Border {
            Background = bg,
            BorderBrush = new SolidColorBrush(Color.FromArgb(48, 200, 200, 200)),
            BorderThickness = new Thickness(0, 0, 1, 1),
            Padding = new Thickness(6, 2, 6, 2),
            Child = new TextBlock {
                Text = text,
                Foreground = fg,
                FontSize = 12 * StratumTheme.InterfaceScale,
                FontFamily = mono ? new FontFamily("Consolas") : new FontFamily("Segoe UI"),
                TextAlignment = right ? TextAlignment.Right : TextAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
    }

    // The role badge is dim for a data column and purple for an identifier one -- keyed off the
    // engine's IsIdentifier.
    private static Style RoleBadgeStyle() {
        var style = new Style(typeof(TextBlock));
        style.Setters.Add(new Setter(TextBlock.FontSizeProperty, StratumTheme.SubheadlineSize));
        style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.SemiBold));
        style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center));
        style.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
        style.Setters.Add(new Setter(TextBlock.ForegroundProperty, Gray));

        // The foreground turns purple whenever the bound item's IsIdentifier is true; otherwise
        // the gray set above applies.
        var trigger = new DataTrigger { Binding = new Binding("IsIdentifier"), Value = true };
        trigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, Purple));
        style.Triggers.Add(trigger);

        return style;
    }

    // Purple body tint for an identifier column's whole row -- a DataTrigger on the bound column
    // item's IsIdentifier.
    private static Style IdentifierRowStyle() {
        var style = new Style(typeof(DataGridRow));
        var trigger = new DataTrigger { Binding = new Binding("IsIdentifier"), Value = true };
        // BackgroundProperty is Control's Background, which DataGridRow inherits, so the setter
        // tints the row.
        trigger.Setters.Add(new Setter(BackgroundProperty, PurpleTint));
        style.Triggers.Add(trigger);
        return style;
    }

    private static StackPanel Panel() =>
        new() { Margin = new Thickness(20, 16, 16, 24) };

    private static TextBlock Header(string t) => new() {
        Text = t, FontSize = 13 * StratumTheme.InterfaceScale, FontWeight = FontWeights.SemiBold,
        Margin = new Thickness(0, 16, 0, 6)
    };

    private static Border Sep() => new() {
        Height = 1,
        Background = new SolidColorBrush(Color.FromRgb(0xD1, 0xD1, 0xD6)),
        Margin = new Thickness(0, 10, 0, 0)
    };

    private static TextBlock Caption(string t) {
        var explanation = StratumTheme.Explanation(t);
        explanation.Margin = new Thickness(0, 4, 0, 4);
        return explanation;
    }

    private static TextBlock SubLabel(string t) => new() {
        Text = t, FontSize = StratumTheme.SubheadlineSize,
        Foreground = Gray, TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 4, 0, 4)
    };

    /// <summary>
    /// The handlers are attached after IsChecked is set, so creating the box does not call
    /// onChange.
    /// </summary>
    private static CheckBox Check(string label, bool isOn, Action<bool> onChange) {
        var box = new CheckBox { Content = label, IsChecked = isOn, FontSize = 13 * StratumTheme.InterfaceScale, Margin = new Thickness(0, 4, 0, 0) };
        box.Checked += (_, _) => onChange(true);
        box.Unchecked += (_, _) => onChange(false);
        return box;
    }

    private static RadioButton Radio(string label, string group, bool isOn, Action onSelect) {
        var radio = new RadioButton {
            Content = label, GroupName = group, IsChecked = isOn,
            FontSize = 13 * StratumTheme.InterfaceScale, Margin = new Thickness(0, 3, 0, 0)
        };
        // Only Checked is handled: in a radio group, one button is unchecked only when another is
        // checked, and that one reports the change.
        radio.Checked += (_, _) => onSelect();
        return radio;
    }

    // A `LocalizedChoice` display: the control always holds the raw value, only the shown label is translated.
    private static ComboBox Combo(LocalizedChoice[] choices, string selectedRaw, Action<string> onChange) {
        var combo = new ComboBox {
            ItemsSource = choices, DisplayMemberPath = "Label", SelectedValuePath = "Raw",
            SelectedValue = selectedRaw, FontSize = 13 * StratumTheme.InterfaceScale, Margin = new Thickness(0, 2, 0, 0)
        };
        // The handler is attached after the initial selection, so only user changes reach
        // onChange.
        combo.SelectionChanged += (_, _) => {
            if (combo.SelectedValue is string raw) {
                onChange(raw);
            }
        };
        return combo;
    }

    private static StackPanel LabeledCombo(string label, LocalizedChoice[] choices, string selectedRaw, Action<string> onChange) {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
        row.Children.Add(new TextBlock { Text = label, FontSize = 13 * StratumTheme.InterfaceScale, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) });
        var combo = Combo(choices, selectedRaw, onChange);
        combo.MinWidth = 130;
        row.Children.Add(combo);
        return row;
    }

    private static StackPanel SummaryRow(string label, string value) => new() {
        Orientation = Orientation.Horizontal,
        Margin = new Thickness(0, 2, 0, 0),
        Children = {
            new TextBlock { Text = label, FontSize = 11 * StratumTheme.InterfaceScale, Foreground = Gray },
            new TextBlock { Text = $"  {value}", FontSize = 11 * StratumTheme.InterfaceScale, FontWeight = FontWeights.Medium }
        }
    };

    // A labelled count field. `zeroLabel` is shown when the value is 0 ("None") and accepted back when
    // it's typed. A new value is passed on only when it differs from the last one sent.
    private StackPanel Stepper(string label, int value, int min, int max, Action<int> onChange,
        int step = 1, string? zeroLabel = null) {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
        row.Children.Add(new TextBlock {
            Text = label, FontSize = 13 * StratumTheme.InterfaceScale, VerticalAlignment = VerticalAlignment.Center,
            Width = 150, TextTrimming = TextTrimming.CharacterEllipsis
        });

        var box = new TextBox {
            Width = 70, Margin = new Thickness(4, 0, 4, 0), TextAlignment = TextAlignment.Right,
            VerticalContentAlignment = VerticalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12 * StratumTheme.InterfaceScale
        };

        // The display function shows zeroLabel for 0 when one is given. The parser maps typed
        // zeroLabel back to 0 and otherwise parses within min and max.
        var count = new CountStepper(value, min, () => max, step, box,
            n => n == 0 && zeroLabel != null ? zeroLabel : StatsFormat.FieldTextWhole(n),
            t => zeroLabel != null && t.Trim() == zeroLabel
                ? 0
                : StatsFormat.CommittedIntegerDraft(t, int.MinValue, min, max));

        // sent starts at the initial value. Example: starting at 3, stepping up and back down
        // again sends 4 and then 3, but submitting an unchanged 3 sends nothing.
        int sent = count.Current;
        count.Stepped += () => { int now = count.Take(); if (now != sent) { sent = now; onChange(now); } };
        count.Submitted += () => { int now = count.Take(); if (now != sent) { sent = now; onChange(now); } };
        count.AddTo(row);
        return row;
    }
}
