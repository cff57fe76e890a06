/*
 * Builds a WPF style inspector in which each control reads one key of a JsonObject and writes it
 * back on edit. The JsonObject is either the chart style (_style) or the gallery settings
 * (_gallery). After an edit, a commit routine diffs the edited object against the copy loaded at
 * the start and hands the serialized result to the dataset under the current Scope, then raises
 * StyleChanged. Configure and ConfigurePanels record what the current chart supports and drop a
 * Scope that no longer exists before reloading; SetScope and the two scope bars also end in a
 * reload. While _loading is true, Commit, CommitGallery, SetPanelLetters and the montage scope
 * radios do nothing. Montage tab rows and the Even Out button call montage command objects and
 * report success through MontageTabsChanged and LayoutChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.Json.Nodes;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/* A chart's style inspector: a dockable side panel for chart styling,
 * covering title, footer, axes, series, annotations, notes and legend.
 * In montage mode with several panes, a scope bar switches between the
 * whole chart and a single pane. The inspector is a view over the
 * selection, never the owner of it. */

/// <summary>A dockable chart or montage style inspector.</summary>
public sealed partial class ChartInspectorPanel : Border
{
    /// <summary>Called after a style change is committed, so the caller
    /// redraws its preview.</summary>
    public event Action? StyleChanged;

    /// <summary>Called when the header's ✕ asks to hide the inspector.</summary>
    public event Action? CloseRequested;

    public Action<StackPanel>? DisplayOptions { get; set; }
    /// <summary>The montage tab list changed under the inspector — a tab
    /// show, rename, move, or delete — so whoever hosts it refreshes the
    /// tab control. The Boolean marks a structural change that must
    /// rebuild the inspector; a pure show only moves the marker.</summary>
    public event Action<bool>? MontageTabsChanged;
    /// <summary>Called after the montage panes were evened out.</summary>
    public event Action? LayoutChanged;
    /// <summary>Called after the user picked another scope.</summary>
    public event Action? ScopeChanged;
    /// <summary>A control row to float at the head of the tab strip — the
    /// hosting card's own ⚙ popover, which belongs with the tabs rather
    /// than in the inspector below.</summary>
    public (string Header, Func<UIElement> Build)? LeadingTab { get; set; }
    /// <summary>Two-way with a card's 🎛 control popover: when set, the
    /// Montage Mode checkbox lives on that popover and flips through here
    /// instead of owning the work inside this tab. The Action refreshes
    /// the button state.</summary>
    public (bool IsOn, Action<bool> Set)? MontageScope { get; set; }

    /// <summary>
    /// Set once at construction; BuildHeader uses it to choose between the Montage and Chart
    /// headings.
    /// </summary>
    public bool MontageMode { get; init; }
    /// <summary>
    /// The dataset and chart id passed to every dataset and montage call below.
    /// </summary>
    readonly Dataset _ds;
    readonly string _id;
    /// <summary>
    /// Supplies the default font sizes for axis titles, tick labels and legend text.
    /// </summary>
    Preferences _prefs;
    /// <summary>
    /// Gallery panel keys and titles; a non-empty list makes IsGallery true, and Configure and
    /// SetScope accept a gallery Scope only if it matches one of these keys.
    /// </summary>
    IReadOnlyList<(string Key, string Title)> _galleryPanels = [];
    /// <summary>
    /// Configure stores at least 1 here, so a column count of 0 or less becomes 1.
    /// </summary>
    int _galleryColumns = 1;
    /// <summary>
    /// These lists and flags decide which tabs BuildPanelTabs adds: Series only with rows,
    /// Annotations only with kinds, Legend only when _hasLegend is set.
    /// </summary>
    IReadOnlyList<InspectorSeriesRow> _seriesKeys = [];
    IReadOnlyList<string> _annotationKinds = [];
    /// <summary>
    /// When _legendColorScale is true, LegendTab shows color-scale controls in place of the
    /// background and border rows.
    /// </summary>
    bool _hasLegend, _legendColorScale;
    /* Pending series and annotation styles: an item is stamped with its
     * style only when edited in this session (see Commit). */
    readonly List<SeriesStyleSeed.Pending> _pendingSeries = [], _pendingAnnotations = [];
    /// <summary>
    /// Per-axis capabilities; its StorageKey maps an editor key such as "xAxis" to the style key
    /// the axis lives under.
    /// </summary>
    InspectorAxisKinds _axes = new();
    /// <summary>
    /// When true, the Y axis editor shrinks to a row-label color and font.
    /// </summary>
    bool _yAxisRowLabels;
    /// <summary>
    /// Set only by Configure; ConfigurePanels leaves these and the other Configure-only fields at
    /// their previous values.
    /// </summary>
    bool _drawsValueLabels, _labelFontOnly;
    /* The per-kind annotation defaults the pickers seed from, read once
     * from the engine and cached. */
    IReadOnlyDictionary<string, System.Windows.Media.Color?>? _annotationDefaultsCache;
    IReadOnlyDictionary<string, string>? _annotationDashDefaultsCache;
    IReadOnlyDictionary<string, double>? _annotationWidthDefaultsCache;
    /// <summary>
    /// Converts each engine default from 0–1 float components to bytes, rounding by adding 0.5
    /// before truncating: 0.5 gives 128 and 1.0 gives 255. The map is built on first read and kept,
    /// and ToDictionary throws if a kind appears twice.
    /// </summary>
    IReadOnlyDictionary<string, System.Windows.Media.Color?> AnnotationDefaults =>
        _annotationDefaultsCache ??= _ds.AnnotationDefaults(_id)
            .ToDictionary(d => d.Kind,
                d => (System.Windows.Media.Color?)System.Windows.Media.Color.FromArgb(
                    (byte)(d.A * 255 + 0.5), (byte)(d.R * 255 + 0.5),
                    (byte)(d.G * 255 + 0.5), (byte)(d.B * 255 + 0.5)));
    /// <summary>
    /// Same once-only caching as AnnotationDefaults, keyed by annotation kind.
    /// </summary>
    IReadOnlyDictionary<string, string> AnnotationDashDefaults =>
        _annotationDashDefaultsCache ??= _ds.AnnotationDashDefaults(_id).ToDictionary(d => d.Kind, d => d.Dash);
    IReadOnlyDictionary<string, double> AnnotationWidthDefaults =>
        _annotationWidthDefaultsCache ??= _ds.AnnotationWidthDefaults(_id).ToDictionary(d => d.Kind, d => d.Width);
    bool _supportsSecondaryY;
    string? _autoTitle;
    bool _allowsAnnotationStamps = true;
    bool _panelMode;
    /// <summary>
    /// Null means the whole chart; otherwise it holds a gallery panel key or, in panel mode, a pane
    /// title.
    /// </summary>
    public string? Scope { get; private set; }
    IReadOnlyList<string> _panelTitles = [];
    bool IsGallery => _galleryPanels.Count > 0;
    /// <summary>
    /// The working style that rows edit in place; Commit serializes it.
    /// </summary>
    JsonObject _style = [];
    /// <summary>
    /// The baseline that InspectorEditRules.Outgoing compares with _style when building what Commit
    /// sends.
    /// </summary>
    JsonObject? _loadedStyle;
    JsonObject? _loadedGallery;
    /// <summary>
    /// The gallery-wide counterpart of _style, written by GalleryToggle and committed by
    /// CommitGallery.
    /// </summary>
    JsonObject _gallery = [];
    /// <summary>
    /// When set, rows call this in place of Commit. Each row reads the field once when it is built,
    /// so changing the field later does not affect rows already on screen.
    /// </summary>
    Action? _commit;
    /// <summary>
    /// While true, Commit and CommitGallery return at once.
    /// </summary>
    bool _loading;

    readonly StackPanel _scopeHost;
    readonly TabControl _tabs;
    readonly DockPanel _headerHost;
    /// <summary>
    /// Drag state for the resize grip, valid only between mouse-down and EndResize.
    /// </summary>
    bool _resizing;
    double _resizeStartX, _resizeStartWidth;
    /// <summary>
    /// Bounds that every resize is clamped to.
    /// </summary>
    static double MinInspectorWidth => EngineConstants.ChartInspectorDock.Min;
    static double MaxInspectorWidth => EngineConstants.ChartInspectorDock.Max;

    /// <summary>
    /// Icon glyphs for the tab-row buttons, drawn in the icon font that IconButton sets.
    /// </summary>
    const string ShowTabGlyph = "\uE890";
    const string TabUpGlyph = "\uE70E";
    const string TabDownGlyph = "\uE70D";
    const string DeleteTabGlyph = "\uE74D";
    /// <summary>
    /// The data format name that AnnotationChip puts on a drag; a drop target must ask for this
    /// same string to get the annotation kind.
    /// </summary>
    public const string AnnotationDragFormat = "StratumAnnotationKind";

    /// <summary>
    /// Resizes the panel from a grip, measuring the pointer against this panel. Moving the pointer
    /// toward smaller X widens the panel: with a start width of 300 and a start X of 10, a pointer
    /// at -40 gives dx 50 and a width of 350, within the min and max clamp.
    /// </summary>
    void WireResizeGrip(Border grip)
    {
        grip.MouseLeftButtonDown += (_, e) =>
        {
            _resizing = true;
            _resizeStartX = e.GetPosition(this).X;
            _resizeStartWidth = Width;
            // Capture keeps MouseMove events coming after the pointer leaves the thin grip.
            grip.CaptureMouse();
            e.Handled = true;
        };
        grip.MouseMove += (_, e) =>
        {
            if (!_resizing) return;
            var dx = _resizeStartX - e.GetPosition(this).X;
            Width = Math.Clamp(
                _resizeStartWidth + dx, MinInspectorWidth, MaxInspectorWidth);
        };
        // Both a button release and a lost capture end the drag.
        grip.MouseLeftButtonUp += (_, e) => EndResize();
        grip.LostMouseCapture += (_, _) => EndResize();

        // Sets _resizing to false before ReleaseMouseCapture. The release raises LostMouseCapture
        // and re-enters this method, and the early return then stops a second save.
        void EndResize()
        {
            if (!_resizing) return;
            _resizing = false;
            grip.ReleaseMouseCapture();
            // Loads preferences fresh and saves with only the width changed; the _prefs field is
            // neither read nor updated here.
            var p = Preferences.Load();
            p.ChartInspectorWidth = Width;
            p.Save();
        }
    }

    /// <summary>
    /// Switches to chart (non-panel) mode and records the chart's capabilities. A Scope that is not
    /// among the new gallery keys falls back to the whole chart, so an empty gallery list always
    /// clears it. Then the panel reloads.
    /// </summary>
    public void Configure(IReadOnlyList<(string Key, string Title)> galleryPanels, int galleryColumns,
        IReadOnlyList<InspectorSeriesRow> seriesKeys, IReadOnlyList<string> annotationKinds,
        bool hasLegend, string autoTitle = "", InspectorAxisKinds? axes = null,
        bool legendColorScale = false, bool yAxisRowLabels = false, bool supportsSecondaryY = false,
        bool drawsValueLabels = false, bool labelFontOnly = false, bool allowsAnnotationStamps = true)
    {
        _panelMode = false;
        _allowsAnnotationStamps = allowsAnnotationStamps;
        _galleryPanels = galleryPanels;
        _galleryColumns = Math.Max(1, galleryColumns);
        _seriesKeys = seriesKeys;
        _annotationKinds = annotationKinds;
        _hasLegend = hasLegend;
        _autoTitle = autoTitle;
        _axes = axes ?? new InspectorAxisKinds();
        _yAxisRowLabels = yAxisRowLabels;
        _legendColorScale = legendColorScale;
        _supportsSecondaryY = supportsSecondaryY;
        _drawsValueLabels = drawsValueLabels;
        _labelFontOnly = labelFontOnly;
        if (Scope is not null && !_galleryPanels.Any(p => p.Key == Scope))
            Scope = null;
        Reload();
    }

    /// <summary>
    /// Switches to panel mode. The gallery list is emptied so IsGallery is false. Scope must name
    /// one of the given pane titles, and with one pane or none it is cleared as well.
    /// </summary>
    public void ConfigurePanels(IReadOnlyList<string> panelTitles,
        IReadOnlyList<InspectorSeriesRow> seriesKeys, IReadOnlyList<string> annotationKinds,
        bool hasLegend, string autoTitle = "", InspectorAxisKinds? axes = null)
    {
        _panelMode = true;
        _panelTitles = panelTitles;
        _galleryPanels = Array.Empty<(string, string)>();
        _seriesKeys = seriesKeys;
        _annotationKinds = annotationKinds;
        _autoTitle = autoTitle;
        _hasLegend = hasLegend;
        _axes = axes ?? new InspectorAxisKinds();
        // A pane title that vanished from the new list would leave Scope pointing at nothing, so
        // it falls back to the whole chart.
        if (Scope is not null && !_panelTitles.Contains(Scope))
            Scope = null;
        if (_panelTitles.Count <= 1)
            Scope = null;
        Reload();
    }

    public void Refresh() => Reload();

    /// <summary>
    /// An unknown or null scope selects the whole chart rather than failing; the panel reloads even
    /// when the scope did not change.
    /// </summary>
    public void SetScope(string? scope)
    {
        var valid = scope is not null && (_panelMode
            ? _panelTitles.Contains(scope)
            : _galleryPanels.Any(p => p.Key == scope));
        Scope = valid ? scope : null;
        Reload();
    }

    /// <summary>
    /// Clears the header first so repeated calls do not stack controls. The close button is docked
    /// right and added before the title. The title, as the DockPanel's last child, then takes the
    /// rest of the width.
    /// </summary>
    void BuildHeader()
    {
        _headerHost.Children.Clear();
        var close = new Button
        {
            Content = "✕",
            FontSize = StratumTheme.SubheadlineSize,
            Padding = new Thickness(6, 2, 6, 2),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Cursor = Cursors.Hand,
            ToolTip = Loc.T("Hide Inspector"),
        };
        close.Click += (_, _) => CloseRequested?.Invoke();
        DockPanel.SetDock(close, Dock.Right);
        _headerHost.Children.Add(close);
        _headerHost.Children.Add(Hints.WithHint(new TextBlock
        {
            Text = Loc.T(MontageMode ? "Montage" : "Chart"),
            FontSize = StratumTheme.HeadlineSize,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
        }, "inspector.tabs"));
    }

    /// <summary>
    /// Merges pending series and annotation styles into _style first, so the diff against
    /// _loadedStyle includes them. It then sends the result for the current scope, with an empty
    /// string for the whole chart, and raises StyleChanged last so the caller redraws from saved
    /// state.
    /// </summary>
    void Commit()
    {
        if (_loading) return;
        if (_pendingSeries.Count > 0)
            SeriesStyleSeed.AttachEdited(Obj(_style, "seriesStyles"), _pendingSeries);
        if (_pendingAnnotations.Count > 0)
            SeriesStyleSeed.AttachEdited(Obj(_style, "annotations"), _pendingAnnotations);
        _ds.SetStyleJson(_id, Scope ?? "",
            InspectorEditRules.Outgoing(_style, _loadedStyle).ToJsonString());
        StyleChanged?.Invoke();
    }

    /// <summary>
    /// Whole-gallery counterpart of Commit: no scope and no pending items.
    /// </summary>
    void CommitGallery()
    {
        if (_loading) return;
        _ds.SetGalleryJson(_id, InspectorEditRules.Outgoing(_gallery, _loadedGallery).ToJsonString());
        StyleChanged?.Invoke();
    }

    // A labeled integer stepper row, backed by one integer node.
    FrameworkElement IntStepperRow(string label, JsonObject obj, string key, int min, int max, int def)
    {
        var commit = _commit ?? Commit;
        var stepper = new CountStepper(
            Read(), min, () => max, 1);
        stepper.Stepped += Apply;
        stepper.Submitted += Apply;
        var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        stepper.AddTo(row);
        return Row(label, row);
        // A missing or non-integer node gives def. A stored 25 with max 20 reads as 20.
        int Read()
        {
            return obj[key] is JsonValue v && v.TryGetValue<int>(out var num)
                ? Math.Clamp(num, min, max) : def;
        }
        void Apply()
        {
            var step = stepper.Take();
            // Compares with the clamped stored value. If 30 is stored and max is 20, taking 20
            // writes nothing, so an out-of-range value stays in the JSON until a different number
            // is chosen.
            if (step == Read()) return;
            obj[key] = step;
            commit();
        }
    }

    // ── Small helpers ──

    static TextBlock Caption(string text)
    {
        var caption = StratumTheme.Explanation(text);
        caption.Margin = new Thickness(0, 2, 0, 8);
        return caption;
    }

    static TextBlock ListCaption(string text) => new()
    {
        Text = text,
        FontSize = StratumTheme.CaptionSize,
        Foreground = Brushes.Gray,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 2, 0, 8),
    };

    /// <summary>
    /// Horizontal scrolling is off, so tab content is laid out to the inspector's width.
    /// </summary>
    static TabItem Tab(string header, UIElement content)
    {
        var scroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Padding = new Thickness(12),
            Content = content,
        };
        return new TabItem { Header = header, Content = scroll };
    }

    /* Value-label backdrop presets, one click each, Card first. Card
       turns on fill, border and leader and drops the custom colors;
       Plain turns fill, border and leader off. */
    FrameworkElement ValueLabelPresets(JsonObject vl)
    {
        // Each preset button applies its changes, commits, then reloads so the other rows in view
        // show the values the preset just wrote.
        Button Preset(string label, Action apply)
        {
            var button = new Button
            {
                Content = label,
                Padding = new Thickness(10, 2, 10, 2),
                Margin = new Thickness(0, 0, 6, 0),
            };
            button.Click += (_, _) =>
            {
                apply();
                Commit();
                Reload();
            };
            return button;
        }
        return new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 6),
            Children =
            {
                Preset(Loc.T("Card"), () =>
                {
                    vl["fill"] = true;
                    vl["border"] = true;
                    vl["borderWidth"] = 0.5;
                    vl["leader"] = true;
                    vl["leaderLength"] = 5.0;
                    // Removing the custom colors lets the defaults apply again; Plain keeps
                    // whatever colors are set.
                    vl.Remove("fillColor");
                    vl.Remove("borderColor");
                    vl.Remove("textColor");
                }),
                Preset(Loc.T("Plain"), () =>
                {
                    vl["fill"] = false;
                    vl["border"] = false;
                    vl["leader"] = false;
                }),
            },
        };
    }

    /// <summary>A text element's group — Show/Text/Color/Alignment and a
    /// nested font. Callers may pass a custom title, a larger default
    /// size, and a concrete default color.</summary>
    FrameworkElement TextElementGroup(string title, JsonObject el, string? autoText = null,
        double defaultSize = 13, Color? colorDefault = null, string? hintId = null)
    {
        autoText ??= Loc.T("Auto-generated");
        var g = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
        var header = SectionHeader(title);
        if (hintId is not null) Hints.WithHint(header, hintId);
        g.Children.Add(header);
        g.Children.Add(BoolRow(Loc.T("Show"), el, "visible", true));
        g.Children.Add(StringRow(Loc.T("Text"), el, "text", autoText));
        g.Children.Add(ColorRow(Loc.T("Color"), el, "color", colorDefault ?? DefPrimary));
        g.Children.Add(AlignmentRow(Loc.T("Alignment"), el, "alignment"));
        g.Children.Add(FontRow(Obj(el, "font"), defaultSize));
        return g;
    }

    // ── Axes ──

    UIElement AxisEditor(string key)
    {
        var axis = Obj(_style, _axes.StorageKey(key));
        var stack = new StackPanel();
        // A Y axis used for row labels returns early with only the label color and font; range,
        // tick and grid controls are left out.
        if (key == "yAxis" && _yAxisRowLabels)
        {
            var rowTitle = Obj(axis, "title");
            stack.Children.Add(SectionHeader(Loc.T("Row Labels")));
            stack.Children.Add(ColorRow(Loc.T("Color"), rowTitle, "color", DefPrimary));
            stack.Children.Add(FontRow(Obj(rowTitle, "font"), _prefs.ChartAxisTitleFontSize));
            return stack;
        }
        var title = Obj(axis, "title");
        stack.Children.Add(Hints.WithHint(SectionHeader(Loc.T("Title")), "inspector.axisTitle"));
        stack.Children.Add(BoolRow(Loc.T("Show"), title, "visible", true));
        stack.Children.Add(StringRow(Loc.T("Text"), title, "text", Loc.T("Auto")));
        stack.Children.Add(ColorRow(Loc.T("Color"), title, "color", DefPrimary));
        stack.Children.Add(FontRow(Obj(title, "font"), _prefs.ChartAxisTitleFontSize));

        var continuous = key == "xAxis" ? _axes.XContinuous : _axes.YContinuous;
        // A bitmask of extra controls, always 0 for a non-continuous axis or a key other than
        // xAxis or yAxis. As Takes is used below, 1 adds Reverse, 2 adds Tick Interval and 4 adds
        // minor gridlines, so 6 shows the last two but not Reverse.
        int scale = !continuous ? 0
            : key == "xAxis" ? _axes.XScaleControls
            : key == "yAxis" ? _axes.YScaleControls : 0;
        bool Takes(int control) => (scale & control) != 0;

        if (continuous)
        {
            stack.Children.Add(Hints.WithHint(SectionHeader(Loc.T("Axis Range")), "inspector.axisRange"));
            stack.Children.Add(OptionalDoubleRow(Loc.T("Min"), axis, "min"));
            stack.Children.Add(OptionalDoubleRow(Loc.T("Max"), axis, "max"));
            // A key other than xAxis or yAxis defaults to supporting log scale.
            var supportsLog = key == "xAxis" ? _axes.XSupportsLog
                : key == "yAxis" ? _axes.YSupportsLog : true;
            if (Takes(2))
            {
                var interval = OptionalDoubleRow(Loc.T("Tick Interval"), axis, "tickInterval");
                // The enabled state is read once when the editor is built. The Log Scale row below
                // has no after callback, so toggling it changes this field's state only when the
                // editor is rebuilt.
                interval.IsEnabled = !supportsLog || !ReadBool(axis, "logScale", false);
                stack.Children.Add(interval);
            }
            if (supportsLog)
                stack.Children.Add(BoolRow(Loc.T("Log Scale"), axis, "logScale", false));
            if (Takes(1))
                stack.Children.Add(OptionalTrueRow(Loc.T("Reverse"), axis, "reversed"));
        }

        stack.Children.Add(Hints.WithHint(SectionHeader(Loc.T("Tick Labels")), "inspector.axisTicks"));
        stack.Children.Add(ColorRow(Loc.T("Color"), axis, "tickColor", DefTick));
        stack.Children.Add(FontRow(Obj(axis, "tickFont"), _prefs.ChartAxisFontSize));
        var rotatable = key == "xAxis" ? _axes.XRotatable
            : key == "yAxis" ? _axes.YRotatable : false;
        if (rotatable)
            stack.Children.Add(DoubleRow(Loc.T("Label Rotation"), axis, "labelRotation", 0));

        var gridded = key == "xAxis" ? _axes.XGridded
            : key == "yAxis" ? _axes.YGridded : false;
        // Gridlines show for any continuous axis, and for a categorical one only when the axis
        // reports gridlines.
        if (continuous || gridded)
        {
            stack.Children.Add(Hints.WithHint(SectionHeader(Loc.T("Gridlines")), "inspector.axisGrid"));
            var grid = Obj(axis, "gridlines");
            stack.Children.Add(BoolRow(Loc.T("Visible"), grid, "visible", true));
            stack.Children.Add(ColorRow(Loc.T("Color"), grid, "color", DefGrid));
            stack.Children.Add(EnumRow(Loc.T("Dash"), grid, "dash", DashOptions, "dotted"));
        }
        if (Takes(4))
        {
            stack.Children.Add(SectionHeader(Loc.T("Minor Gridlines")));
            var minor = Obj(axis, "minorGridlines");
            stack.Children.Add(BoolRow(Loc.T("Visible"), minor, "visible", false));
            stack.Children.Add(ColorRow(Loc.T("Color"), minor, "color", DefMinorGrid));
            stack.Children.Add(EnumRow(Loc.T("Dash"), minor, "dash", DashOptions, "dotted"));
            // Subdivisions range from 2 to 20 with 5 as the default, and the row is disabled under
            // log scale, read at build time like the tick interval.
            var divisions = IntStepperRow(Loc.T("Divisions"), minor, "subdivisions", 2, 20, 5);
            divisions.IsEnabled = !ReadBool(axis, "logScale", false);
            stack.Children.Add(divisions);
        }
        return stack;
    }

    /// <summary>
    /// Unchecking removes the key instead of writing false, so the style carries the key only while
    /// it is on.
    /// </summary>
    FrameworkElement OptionalTrueRow(string label, JsonObject obj, string key)
    {
        var action = _commit ?? Commit;
        var check = new CheckBox { IsChecked = ReadBool(obj, key, false), VerticalAlignment = VerticalAlignment.Center };
        check.Checked += (_, _) =>
        {
            obj[key] = true;
            action();
        };
        check.Unchecked += (_, _) =>
        {
            obj.Remove(key);
            action();
        };
        return Row(label, check);
    }

    // ── Legend tab ──

    UIElement LegendTab()
    {
        var stack = new StackPanel();
        var legend = Obj(_style, "legend");
        // A color-scale legend returns early without the background and border rows.
        if (_legendColorScale)
        {
            stack.Children.Add(Hints.WithHint(
                BoolRow(Loc.T("Show Color Scale"), legend, "visible", true), "inspector.legendShow"));
            stack.Children.Add(Hints.WithHint(InfoButton.Trailing(
                EnumRow(Loc.T("Scale"), legend, "colorScale", ColorScaleOptions, "linear"),
                Loc.T("Logarithmic needs positive values: zero and below take the lowest color. Quantile spreads the colors by rank, not by amount."),
                Loc.T("Scale")), "inspector.legendColorScale"));
            stack.Children.Add(FontRow(Obj(legend, "font"), _prefs.ChartLegendFontSize));
            return stack;
        }
        stack.Children.Add(Hints.WithHint(
            BoolRow(Loc.T("Show Legend"), legend, "visible", true), "inspector.legendShow"));
        stack.Children.Add(ColorRow(Loc.T("Background"), legend, "background", StratumTheme.LegendAutoBackground));
        stack.Children.Add(BoolRow(Loc.T("Border"), legend, "border", true));
        stack.Children.Add(FontRow(Obj(legend, "font"), _prefs.ChartLegendFontSize));
        return stack;
    }

    /// <summary>
    /// Upper-cases only the first character with invariant rules: "line" becomes "Line", and an
    /// empty string is returned unchanged.
    /// </summary>
    static string Cap(string s) =>
        s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);

    // A draggable annotation kind; dropping it on the chart places one.
    Border AnnotationChip(string label, string kind)
    {
        var chip = new Border
        {
            Background = new SolidColorBrush(StratumTheme.ControlBackground),
            BorderBrush = new SolidColorBrush(StratumTheme.Separator),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 3, 8, 3),
            Margin = new Thickness(0, 0, 6, 0),
            Cursor = Cursors.Hand,
            ToolTip = Loc.T("Drag onto the chart to place"),
            Child = new TextBlock { Text = label, FontSize = StratumTheme.BodySize },
        };
        // The drag starts on press rather than after a move threshold. DoDragDrop does not return
        // until the drop or cancel, and the event is marked handled so the chip does not also
        // react as a click.
        chip.PreviewMouseLeftButtonDown += (_, e) =>
        {
            DragDrop.DoDragDrop(chip, new DataObject(AnnotationDragFormat, kind), DragDropEffects.Copy);
            e.Handled = true;
        };
        return chip;
    }

    /// <summary>
    /// Writes an explicit true or false on each change, then commits, then runs after. The initial
    /// IsChecked is set before the handlers are attached, so building the row does not commit.
    /// </summary>
    FrameworkElement BoolRow(string label, JsonObject obj, string key, bool def,
        Action? after = null)
    {
        var action = _commit ?? Commit;
        var cb = new CheckBox
        {
            IsChecked = ReadBool(obj, key, def),
            VerticalAlignment = VerticalAlignment.Center,
        };
        cb.Checked += (_, _) =>
        {
            obj[key] = true;
            action();
            after?.Invoke();
        };
        cb.Unchecked += (_, _) =>
        {
            obj[key] = false;
            action();
            after?.Invoke();
        };
        return Row(label, cb);
    }

    /// <summary>
    /// An empty field shows the placeholder, and the text is written only on Enter, focus loss or
    /// unload, and only when it differs from the last applied text.
    /// </summary>
    FrameworkElement StringRow(string label, JsonObject obj, string key, string placeholder)
    {
        var commit = _commit ?? Commit;
        var tb = new TextBox { Text = obj[key]?.GetValue<string>() ?? "" };
        tb.MinWidth = 150;
        var ph = new TextBlock
        {
            Text = placeholder,
            Foreground = Brushes.Gray,
            IsHitTestVisible = false,
            Margin = new Thickness(5, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = tb.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed,
        };
        // Holds the last text written, so Enter followed by focus loss commits only once.
        var applied = tb.Text;
        void Apply()
        {
            if (tb.Text == applied) return;            // unchanged since last apply
            applied = tb.Text;
            obj[key] = tb.Text;                        // empty string = auto default
            commit();
        }
        tb.TextChanged += (_, _) => ph.Visibility = tb.Text.Length == 0
            ? Visibility.Visible : Visibility.Collapsed;
        tb.LostFocus += (_, _) => Apply();
        tb.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) Apply();
        };
        // Writes text typed but not yet confirmed when the field leaves the visual tree, for
        // example when the tabs are rebuilt.
        tb.Unloaded += (_, _) => Apply();
        var grid = new Grid();
        grid.Children.Add(tb);
        grid.Children.Add(ph);                         // after tb, so it draws over tb's empty space
        return Row(label, grid);
    }

    /// <summary>
    /// A numeric field written on Enter or focus loss after InspectorEditRules and StatsFormat
    /// accept the text.
    /// </summary>
    FrameworkElement DoubleRow(string label, JsonObject obj, string key, double def,
        string? pickedFlag = null, Func<double>? liveDefault = null, Action<Action>? reseed = null)
    {
        var commit = _commit ?? Commit;
        // A display-only default: pickedFlag withholds the value until the
        // user types one; liveDefault, reseed-driven, keeps the field
        // tracking the picture's own number until then.
        double read()
        {
            return obj[key] is JsonValue v && v.TryGetValue<double>(out var num) ? num : def;
        }
        bool picked() =>
            pickedFlag is null || ReadBool(obj, pickedFlag, false);
        // With a pickedFlag that is not yet set, the field shows def instead of any stored value.
        var seed = picked() ? read() : def;
        var tb = new TextBox { Text = StatsFormat.FieldText(seed), Width = 70 };
        var shown = tb.Text;
        // Only runs while no user value was picked. Without a pickedFlag it runs every time reseed
        // calls it, replacing the field with the live default.
        void refreshDefault()
        {
            if (liveDefault is null || (pickedFlag is not null && ReadBool(obj, pickedFlag, false))) return;
            seed = liveDefault();
            tb.Text = shown = StatsFormat.FieldText(seed);
        }
        // Hands refreshDefault to the caller, who decides when the live default changes.
        if (reseed is not null) reseed(refreshDefault);
        void Apply()
        {
            if (!InspectorEditRules.IsTypedChange(shown, tb.Text)) return;
            if (!StatsFormat.FieldIsValid(tb.Text)) return;
            shown = tb.Text;
            var next = StatsFormat.FieldValue(tb.Text, seed);
            // Typing the default back does not mark the value as picked. With def 12 and the flag
            // unset, typing 12 writes nothing, while typing 14 sets the flag, stores 14 and
            // commits.
            if (pickedFlag is not null)
            {
                if (next == seed) return;
                obj[pickedFlag] = true;
                seed = next;
            }
            obj[key] = next;
            commit();
        }
        tb.LostFocus += (_, _) => Apply();
        tb.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) Apply();
        };
        return Row(label, tb);
    }

    /// <summary>
    /// A width of 0 or less is shown as an empty field whose placeholder names the kind's default
    /// width, when one is known.
    /// </summary>
    FrameworkElement AnnotationWidthRow(JsonObject ann, string key, double? defaultWidth)
    {
        var commit = _commit ?? Commit;
        double read() => ann[key] is JsonValue v && v.TryGetValue<double>(out var x) ? x : 0;
        var cur = read();
        var tb = new TextBox { Text = cur > 0 ? StatsFormat.FieldText(cur) : "", Width = 70 };
        var shown = tb.Text;
        void Apply()
        {
            if (!InspectorEditRules.IsTypedChange(shown, tb.Text)) return;
            // Clearing the field stores 0, which this row treats as the kind default. Text that is
            // neither empty nor valid is ignored and leaves shown unchanged.
            if (string.IsNullOrWhiteSpace(tb.Text)) ann[key] = 0.0;   // use the kind default
            else if (StatsFormat.FieldIsValid(tb.Text)) ann[key] = StatsFormat.FieldValue(tb.Text, cur);
            else return;
            shown = tb.Text;
            commit();
        }
        var ph = new TextBlock
        {
            Text = defaultWidth is { } dw
                ? $"{Loc.T("Default")} ({StatsFormat.FieldText(dw)})" : Loc.T("Default"),
            Foreground = Brushes.Gray,
            IsHitTestVisible = false,
            Margin = new Thickness(5, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = tb.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed,
        };
        tb.TextChanged += (_, _) => ph.Visibility = tb.Text.Length == 0
            ? Visibility.Visible : Visibility.Collapsed;
        tb.LostFocus += (_, _) => Apply();
        tb.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) Apply();
        };
        var grid = new Grid();
        grid.Children.Add(tb);
        grid.Children.Add(ph);
        return Row("Width", grid);
    }

    /// <summary>
    /// A combo box over fixed option strings. The stored value is shown only when no pickedFlag is
    /// given or the flag is already set; otherwise def is shown.
    /// </summary>
    FrameworkElement EnumRow(string label, JsonObject obj, string key,
        string[] options, string def, string? pickedFlag = null)
    {
        var action = _commit ?? Commit;
        var combo = new ComboBox { MinWidth = 110 };
        foreach (var opt in options)
            combo.Items.Add(new ComboBoxItem { Content = Loc.EnumLabel(opt), Tag = opt });
        var raw = pickedFlag is null || ReadBool(obj, pickedFlag, false)
            ? obj[key]?.GetValue<string>() : null;
        var current = raw ?? def ?? options[0];
        // A stored value not in options gives an index of -1, so the first option is shown. A
        // stored "wavy" against DashOptions displays "solid" while the JSON keeps "wavy" until the
        // user picks.
        combo.SelectedIndex = Math.Max(0, Array.IndexOf(options, current));
        // Attached after SelectedIndex is set, so building the row does not commit.
        combo.SelectionChanged += (_, _) =>
        {
            if (combo.SelectedItem is ComboBoxItem { Tag: string v })
            {
                if (pickedFlag is not null) obj[pickedFlag] = true;
                obj[key] = v;
                action();
            }
        };
        return Row(label, combo);
    }

    /// <summary>
    /// Stores the three position names, with center as the default.
    /// </summary>
    FrameworkElement AlignmentRow(string label, JsonObject obj, string key) =>
        EnumRow(label, obj, key, ["leading", "center", "trailing"], "center");

    // The shared color chooser in a popup hung off the swatch. `autoColor`
    // is what the Automatic entry resolves to in this context, so the
    // swatch preview matches the drawn color.
    void ShowColorPopup(
        UIElement anchor, JsonObject obj, string key, Border swatch,
        TextBlock caption, Color? autoColor, Action commit)
    {
        // Auto stores the plain string "auto"; a chosen color stores the value from RgbaRef. Each
        // choice updates the swatch and caption, commits and closes the popup.
        var panel = new WrapPanel { Width = 200 };
        var auto = new Button
        {
            Content = Loc.T("Auto"),
            Margin = new Thickness(2),
            Padding = new Thickness(6, 2, 6, 2),
        };
        // StaysOpen false closes the popup on any click outside it without writing anything.
        var pop = new OwnedPopup
        {
            PlacementTarget = anchor,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            StaysOpen = false,
            AllowsTransparency = true,
        };
        auto.Click += (_, _) =>
        {
            obj[key] = "auto";
            // With no known automatic color, the swatch shows the checker brush.
            swatch.Background = autoColor is { } a ? new SolidColorBrush(a) : CheckerBrush();
            pop.IsOpen = false;
            caption.Text = Loc.T("Auto");
            commit();
        };
        var column = new StackPanel { Width = 214 };
        column.Children.Add(auto);
        void apply(Color c)
        {
            obj[key] = RgbaRef(c);
            swatch.Background = new SolidColorBrush(c);
            caption.Text = Hex(c);
            commit();
            pop.IsOpen = false;
        }
        column.Children.Add(ColorChooser.Build(apply));
        pop.Child = new Border
        {
            Background = Brushes.White,
            BorderBrush = new SolidColorBrush(StratumTheme.Separator),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(6),
            Child = column,
        };
        pop.IsOpen = true;
    }

    // ── Generic row widgets ──

    /// <summary>A labeled row: a fixed-width right edge aligns each control.</summary>
    static FrameworkElement Row(string label, UIElement control)
    {
        var grid = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
        var labelView = StratumControlBar.FormLabel(
            new TextBlock { Text = label, MinWidth = 96,
                FontSize = StratumTheme.BodySize, Margin = new Thickness(0, 0, 6, 0) });
        DockPanel.SetDock(labelView, Dock.Left);
        grid.Children.Add(labelView);
        grid.Children.Add(control);
        return grid;
    }

    /* A section header with an info button beside it, so the explanation
       opens on demand instead of sitting as a caption under the row. */
    static TextBlock InfoSectionHeader(string titleKey, string infoKey)
    {
        var t = SectionHeader(Loc.T(titleKey));
        StratumWin.Controls.InfoButton.Beside(t, Loc.T(infoKey), Loc.T(titleKey));
        return t;
    }

    static TextBlock SectionHeader(string text) => new()
    {
        Text = text.ToUpperInvariant(),
        FontSize = StratumTheme.CaptionSize,
        FontWeight = FontWeights.SemiBold,
        Foreground = new SolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xA5)),
        Margin = new Thickness(0, 10, 0, 4),
    };

    /// <summary>
    /// Fallback colors passed to color rows when the style holds no color of its own.
    /// </summary>
    static readonly Color DefPrimary = Colors.Black;
    static readonly Color DefMarkFill = Color.FromRgb(0xFF, 0xFF, 0xD6);
    static readonly Color DefSecondary = Color.FromArgb(0xA6, 0, 0, 0);
    static readonly Color DefTick = Color.FromArgb(0xA6, 0, 0, 0);
    static readonly Color DefGrid = Color.FromArgb(0x59, 0, 0, 0);
    static readonly Color DefMinorGrid = Color.FromArgb(0x2D, 0, 0, 0);
    static readonly Color DefPanelBg = Colors.White;
    static readonly Color DefPlotArea = Colors.White;

    /// <summary>
    /// The order here is the combo order, and the first entry is what an unrecognized stored value
    /// displays as.
    /// </summary>
    static readonly string[] DashOptions = ["solid", "dashed", "dotted", "dashDot"];
    static readonly string[] SymbolOptions =
    [
        "circle", "square", "diamond", "triangle",
        "invertedTriangle", "cross", "plus", "asterisk", "star",
    ];

    // The display names live in EngineConstants.PickerLabel.

    // "quantile" spreads the legend's colors by rank.
    static readonly string[] ColorScaleOptions = ["linear", "log", "quantile"];

    /// <summary>
    /// Falls back to the raw kind string when no picker label exists.
    /// </summary>
    static string AnnotationLabel(string kind) =>
        EngineConstants.PickerLabel("annotationKind", kind) ?? kind;

    /// <summary>
    /// A missing, null or non-boolean node gives def; a string "true" also gives def because
    /// TryGetValue&lt;bool&gt; fails for it.
    /// </summary>
    static bool ReadBool(JsonObject o, string key, bool def) =>
        o[key] is JsonValue v && v.TryGetValue<bool>(out var b) ? b : def;

    static double ReadDouble(JsonObject o, string key, double def) =>
        o[key] is JsonValue v && v.TryGetValue<double>(out var d) ? d : def;

    /// <summary>
    /// A null object, a missing kind or a kind of "auto" counts as automatic. Otherwise the 0–1
    /// components are rounded to bytes with alpha defaulting to 1, so r 1 and g 0.5 give 255 and
    /// 128.
    /// </summary>
    static (bool Auto, Color Rgb) ReadColor(JsonObject? c)
    {
        if (c is null || (c["kind"]?.GetValue<string>() ?? "auto") == "auto")
            return (true, Colors.Black);
        var r = ReadDouble(c, "r", 0);
        var g = ReadDouble(c, "g", 0);
        var b = ReadDouble(c, "b", 0);
        var a = ReadDouble(c, "a", 1);
        return (false, Color.FromArgb((byte)(a * 255 + 0.5), (byte)(r * 255 + 0.5),
                                      (byte)(g * 255 + 0.5), (byte)(b * 255 + 0.5)));
    }

    static string Hex(Color c) => ColorChooser.Hex(c);

    /// <summary>
    /// Fills the whole target with one flat light-gray square; freezing makes the brush read-only
    /// so it can be shared.
    /// </summary>
    static DrawingBrush CheckerBrush()
    {
        var brush = new DrawingBrush(new GeometryDrawing
        {
            Brush = new SolidColorBrush(Color.FromRgb(0xDD, 0xDD, 0xDD)),
            Geometry = new RectangleGeometry(new Rect(0, 0, 1, 1)),
        })
        {
            Stretch = Stretch.Fill,
        };
        brush.Freeze();
        return brush;
    }

    // ── Montage scope bar ──

    void BuildMontageScopeBar(bool isMontage, Action<bool> select)
    {
        var row = new UniformGrid { Rows = 1, Columns = 2, Margin = new Thickness(12, 8, 12, 8) };
        var chartButton = new RadioButton
        {
            Content = Loc.T("Current Chart"),
            IsChecked = !isMontage,
            GroupName = "montageScope"
        };
        var montageButton = new RadioButton
        {
            Content = Loc.T("Montage"),
            IsChecked = isMontage,
            GroupName = "montageScope"
        };
        chartButton.Checked += (_, _) => { if (!_loading && isMontage) select(false); };
        montageButton.Checked += (_, _) => { if (!_loading && !isMontage) select(true); };
        row.Children.Add(chartButton);
        row.Children.Add(montageButton);
        _scopeHost.Children.Add(row);
        _scopeHost.Children.Add(new Separator());
    }

    // ── Panel-mode scope bar ──

    /// <summary>Whole Chart plus one radio per pane, plus Reset Panel for
    /// the current scope when it carries an override.</summary>
    void BuildPanelScopeBar()
    {
        // A chart with one pane or none gets no scope bar at all.
        if (_panelTitles.Count <= 1) return;
        var col = new StackPanel { Margin = new Thickness(12, 8, 12, 8) };
        var row = new WrapPanel();
        row.Children.Add(ScopeRadio(Loc.T("Whole Chart"), null));
        foreach (var title in _panelTitles) row.Children.Add(ScopeRadio(title, title));
        var info = InfoButton.Make(Scope is null
            ? Loc.T("Title, footer, the shared X axis, and notes. Select a panel to style its Y axis, points, and control limits.")
            : Loc.T("Y axis, points, and control limits for the {0} panel.", Scope), null);
        info.VerticalAlignment = VerticalAlignment.Top;
        row.Children.Add(info);
        col.Children.Add(Hints.WithHint(row, "inspector.scope"));
        // Reset Panel appears only when the selected pane has its own override. Its click clears
        // the override, tells the caller to redraw, then reloads so the button goes away.
        if (Scope is not null && _ds.HasPanelOverride(_id, Scope))
        {
            var reset = new Button
            {
                Content = Loc.T("Reset Panel"),
                Padding = new Thickness(8, 2, 8, 2),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new Thickness(0, 6, 0, 0),
                ToolTip = Loc.T("Revert this panel to the chart defaults"),
            };
            reset.Click += (_, _) => { _ds.ResetPanel(_id, Scope); StyleChanged?.Invoke(); Reload(); };
            col.Children.Add(reset);
        }
        _scopeHost.Children.Add(col);
        _scopeHost.Children.Add(new Separator());
        RadioButton ScopeRadio(string label, string? scope)
        {
            var radio = new RadioButton
            {
                Content = label,
                GroupName = "ccscope",
                IsChecked = Scope == scope,
                Margin = new Thickness(0, 0, 10, 2),
            };
            // Checked fires only on selection, and the scope check skips a radio that already
            // matches. SetScope reloads before ScopeChanged is raised, so listeners see the new
            // scope's controls.
            radio.Checked += (_, _) =>
            {
                if (Scope != scope)
                {
                    SetScope(scope);
                    ScopeChanged?.Invoke();
                }
            };
            return radio;
        }
    }

    // ── Panel-mode tab strip — card order, Legend only with rows to key ──

    /// <summary>Montage mode with panes: whole chart → Chart, Axes, Notes,
    /// Legend; one pane → Axes, Series, Annotations.</summary>
    void BuildPanelTabs()
    {
        // Keeps the selected tab's header so the same tab can be chosen again after the tabs are
        // rebuilt.
        string? prev = (_tabs.SelectedItem as TabItem)?.Header as string;
        _tabs.Items.Clear();
        // With one pane or none, all tabs that apply appear together, since there is no scope to
        // split them.
        if (_panelTitles.Count <= 1)
        {
            _tabs.Items.Add(Tab(Loc.T("Chart"), ChartTab()));
            if (_axes.HasAxes) _tabs.Items.Add(Tab(Loc.T("Axes"), AxesTab(showTitles: true, showSymbols: true)));
            if (_seriesKeys.Count > 0) _tabs.Items.Add(Tab(Loc.T("Series"), SeriesTab()));
            if (_annotationKinds.Count > 0) _tabs.Items.Add(Tab(Loc.T("Annotations"), AnnotationsTab()));
            _tabs.Items.Add(Tab(Loc.T("Notes"), NotesTab()));
            if (_hasLegend) _tabs.Items.Add(Tab(Loc.T("Legend"), LegendTab()));
            RestoreSelectedTab(prev);
            return;
        }
        if (Scope is null)
        {
            // Whole chart: Axes carries the titles-only shared X axis.
            _tabs.Items.Add(Tab(Loc.T("Chart"), ChartTab()));
            if (_axes.HasAxes) _tabs.Items.Add(Tab(Loc.T("Axes"), AxesTab(showTitles: true, showSymbols: false)));
            _tabs.Items.Add(Tab(Loc.T("Notes"), NotesTab()));
            if (_hasLegend) _tabs.Items.Add(Tab(Loc.T("Legend"), LegendTab()));
        }
        else
        {
            if (_axes.HasAxes) _tabs.Items.Add(Tab(Loc.T("Axes"), AxesTab(showTitles: false, showSymbols: true)));
            if (_seriesKeys.Count > 0) _tabs.Items.Add(Tab(Loc.T("Series"), SeriesTab()));
            if (_annotationKinds.Count > 0) _tabs.Items.Add(Tab(Loc.T("Annotations"), AnnotationsTab()));
        }
        RestoreSelectedTab(prev);
    }

    /// <summary>
    /// Matches by header text and falls back to the first tab. Moving from a whole-chart Notes tab
    /// to a pane, which has no Notes, selects the pane's first tab.
    /// </summary>
    void RestoreSelectedTab(string? prevHeader)
    {
        if (_tabs.Items.Count == 0) return;
        if (prevHeader is not null)
            foreach (var item in _tabs.Items)
                if (item is TabItem ti && ti.Header as string == prevHeader)
                {
                    _tabs.SelectedItem = ti;
                    return;
                }
        _tabs.SelectedIndex = 0;
    }

    // ── Montage actions ──

    UIElement MontageEvenOutButton()
    {
        // The command object and the button's enabled state are taken when the button is built.
        // LayoutChanged is raised only when EvenOut reports a change.
        var layout = new MontageLayoutCommands(_ds.Handle, _id,
            null, Preferences.Load().ChartExportAspect);
        var button = new Button
        {
            Content = Loc.T("Even Out Panes"),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Padding = new Thickness(10, 3, 10, 3),
            Margin = new Thickness(0, 8, 0, 8),
            IsEnabled = layout.CanEvenOut,
        };
        button.Click += (_, _) => { if (layout.EvenOut()) LayoutChanged?.Invoke(); };
        return button;
    }

    // ── Tabs section ──

    UIElement MontageTabsSection()
    {
        var stack = new StackPanel();
        stack.Children.Add(InfoSectionHeader(
            "Tabs",
            "Each tab is a montage of its own, a single card included. A tabbed montage exports and prints one picture or page per tab; the title heads every tab, and panel letters start again at A on each."));
        // One snapshot gives the tab list and the selected index, and each row gets its own
        // command object bound to its tab id.
        var snapshot = MontageApi.Tabs(_ds.Handle, _id);
        for (int i = 0; i < snapshot.Tabs.Count; i++)
            stack.Children.Add(MontageTabRow(
                new MontageTabCommands(_ds.Handle, _id, snapshot.Tabs[i].Id),
                snapshot.Tabs[i], shown: i == snapshot.Selected));
        var add = new Button
        {
            Content = Loc.T("Add Tab"),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Padding = new Thickness(10, 3, 10, 3),
            Margin = new Thickness(0, 6, 0, 2),
        };
        add.Click += (_, _) =>
        {
            // The new tab counts as a structural change only when AddEmpty returns a tab.
            if (MontageTabCommands.AddEmpty(_ds.Handle, _id,
                    Preferences.Load().ChartExportAspect) is not null)
                MontageTabsChanged?.Invoke(true);
        };
        stack.Children.Add(add);
        return stack;
    }

    /* One tab as a row: show on the left, move and delete on the right,
       and the editable title between them, with the built-in name as an
       empty field's placeholder. Show only raises the tab's marker. */
    UIElement MontageTabRow(MontageTabCommands commands, MontageTabInfo tab, bool shown)
    {
        // Show is docked left, the actions right, and the title grid is added last so it fills the
        // space between them.
        var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2), LastChildFill = true };
        var show = IconButton(ShowTabGlyph, Loc.T("Show this tab"), true, () =>
        {
            // Showing a tab passes false: the tab list keeps its structure and only the marker
            // moves.
            if (commands.Show()) MontageTabsChanged?.Invoke(false);
        }, shown);
        DockPanel.SetDock(show, Dock.Left);
        row.Children.Add(show);
        var actions = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        actions.Children.Add(IconButton(TabUpGlyph, Loc.T("Move Tab Left"), commands.CanMoveLeft, () =>
        {
            if (commands.MoveLeft()) MontageTabsChanged?.Invoke(true);
        }));
        actions.Children.Add(IconButton(TabDownGlyph, Loc.T("Move Tab Right"), commands.CanMoveRight, () =>
        {
            if (commands.MoveRight()) MontageTabsChanged?.Invoke(true);
        }));
        actions.Children.Add(IconButton(DeleteTabGlyph, Loc.T("Delete Tab — its cards go back to the sidebar"), commands.CanDelete, () =>
        {
            if (commands.Delete()) MontageTabsChanged?.Invoke(true);
        }));
        DockPanel.SetDock(actions, Dock.Right);
        row.Children.Add(actions);
        var field = new TextBox
        {
            Text = tab.Title,
            Margin = new Thickness(4, 0, 4, 0),
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        var hint = new TextBlock
        {
            Text = tab.Name,
            Foreground = Brushes.Gray,
            IsHitTestVisible = false,
            Margin = new Thickness(9, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = tab.Title.Length == 0 ? Visibility.Visible : Visibility.Collapsed,
        };
        // Skips the call when the text still equals the title from the snapshot; a successful
        // rename is reported as a structural change.
        void Rename()
        {
            if (field.Text == tab.Title) return;
            if (commands.Rename(field.Text)) MontageTabsChanged?.Invoke(true);
        }
        field.TextChanged += (_, _) => hint.Visibility = field.Text.Length == 0
            ? Visibility.Visible : Visibility.Collapsed;
        field.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                Rename();
                // Marks Enter as handled so it goes no further once the rename has run.
                e.Handled = true;
            }
        };
        field.LostKeyboardFocus += (_, _) => Rename();
        var grid = new Grid();
        grid.Children.Add(field);
        grid.Children.Add(hint);
        row.Children.Add(grid);
        return row;
    }

    // A gallery-wide flag as a checkbox.
    CheckBox GalleryToggle(string text, string key)
    {
        var check = new CheckBox
        {
            Content = text,
            Margin = new Thickness(0, 3, 0, 3),
            IsChecked = ReadBool(_gallery, key, false),
        };
        check.Checked += (_, _) =>
        {
            _gallery[key] = true;
            CommitGallery();
        };
        check.Unchecked += (_, _) =>
        {
            _gallery[key] = false;
            CommitGallery();
        };
        return check;
    }

    /// <summary>
    /// The button's content is a single icon glyph, so the help text also becomes its automation
    /// name and tooltip. Accent colors the glyph with the selection outline color, which marks the
    /// shown tab.
    /// </summary>
    internal static Button IconButton(string glyph, string help, bool enabled,
        Action click, bool accent = false)
    {
        var button = new Button
        {
            Content = new System.Windows.Controls.TextBlock
            {
                Text = glyph,
                FontFamily = new System.Windows.Media.FontFamily("Segoe MDL2 Assets"),
                FontSize = 12 * StratumTheme.InterfaceScale,
            },
            Width = 24,
            Height = 22,
            Margin = new Thickness(2, 0, 0, 0),
            Padding = new Thickness(0),
            Background = System.Windows.Media.Brushes.Transparent,
            BorderThickness = new Thickness(0),
            IsEnabled = enabled,
            Foreground = accent ? new System.Windows.Media.SolidColorBrush(StratumTheme.SelectionOutline) : System.Windows.Media.Brushes.DimGray,
            ToolTip = help,
        };
        System.Windows.Automation.AutomationProperties.SetName(button, help);
        button.Click += (_, _) => click();
        return button;
    }

    /// <summary>
    /// Does nothing when the whole chart is already selected; otherwise it resets the scope, which
    /// reloads, and then raises ScopeChanged.
    /// </summary>
    void OnWholeChart(object? sender, RoutedEventArgs e)
    {
        if (Scope is null) return;
        SetScope(null);
        ScopeChanged?.Invoke();
    }

    /// <summary>
    /// Sends the setting straight to the montage API, with no style diff, and is ignored while
    /// loading.
    /// </summary>
    void SetPanelLetters(bool on)
    {
        if (_loading) return;
        MontageApi.SetPanelLetters(_ds.Handle, _id, on);
        StyleChanged?.Invoke();
    }

    void OnPanelLettersOn(object? sender, RoutedEventArgs e) => SetPanelLetters(true);

    void OnPanelLettersOff(object? sender, RoutedEventArgs e) => SetPanelLetters(false);

    /// <summary>
    /// StyleChanged is raised only when SetUsesRowStyles reports a change.
    /// </summary>
    void OnJointOn(object? sender, RoutedEventArgs e)
    {
        if (RowStyleApi.SetUsesRowStyles(_ds, _id, true)) StyleChanged?.Invoke();
    }

    void OnJointOff(object? sender, RoutedEventArgs e)
    {
        if (RowStyleApi.SetUsesRowStyles(_ds, _id, false)) StyleChanged?.Invoke();
    }
}
