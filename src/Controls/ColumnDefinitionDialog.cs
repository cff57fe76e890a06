using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SkiaSharp;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>
/// Defines a column: its level, order, value labels, missing values, colors and markers, and display
/// format, each on its own tab and applied to every target column at once.
/// </summary>
public sealed partial class ColumnDefinitionDialog : Window
{
    private readonly Dataset _ds;
    private readonly int _col;
    private readonly ColumnApplyTargets _targets;
    private readonly TabControl _tabs;
    private Button _apply = null!;

    static UIElement NameRow(Dataset ds, int col)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        // An index outside the columns gives an empty name. The label still comes from
        // ParameterLabel, and the name line is left out whenever it matches the label.
        var name = col >= 0 && col < ds.ColumnNames.Count ? ds.ColumnNames[col] : "";
        var title = ds.ParameterLabel(col);
        row.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center });
        if (title != name) row.Children.Add(new TextBlock { Text = name, Foreground = DataDialogUi.Gray,
            Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
        return row;
    }

    // CONVERTING THIS COLUMN
    private readonly ComboBox _type;
    private readonly CheckBox _isIdentifier;
    private readonly string _seededTypeKey;
    private readonly bool _seededIsIdentifier;

    // LEVEL
    private readonly StackPanel _levelChoices;
    private readonly List<RadioButton> _levelRadios;
    private readonly string _seededLevelToken;
    private string _draftLevelToken;
    private readonly string _seedJson;

    // ORDER
    private readonly ListBox _orderList;
    private readonly TextBlock _orderEmpty;
    private readonly Button _resetOrder;
    private List<string> _order;
    private readonly List<string> _seededOrder;
    private readonly IReadOnlyList<string> _orderableLevels;
    private Point _dragStart;
    private int _dragIndex;

    // VALUES
    private readonly ObservableCollection<LabelRowVM> _labelRows;
    private readonly DataGrid _labelGrid;
    private readonly TextBlock _labelNote;
    private readonly List<Dataset.ValueLabelDto> _seededLabels;

    // MISSING
    private readonly MissingValuesEditor _missing;

    // COLORS
    private readonly ValueStyleLevels _styleLevels;
    private Dictionary<string, Color> _draftColors;
    private Dictionary<string, string> _draftMarkers;
    private readonly Dictionary<string, Color> _seededColors;
    private readonly Dictionary<string, string> _seededMarkers;
    private readonly StackPanel _colorsList;

    // FORMAT
    private readonly StratumWin.Native.ColumnFormatDto? _seededFormat;
    private StratumWin.Native.ColumnFormatDto? _draftFormat;
    private readonly StackPanel _formatBody;
    private readonly TextBlock _formatPreview;
    private string _formatKind;

    private readonly StackPanel _copyHost;

    internal const string CustomDateTag = "__custom__";
    internal const string FollowPreference = "preference";

    private bool _warningRefreshQueued;

    /// <summary>
    /// If nothing is selected or the tag is not a string, the seeded type is used, so the draft
    /// type is never null.
    /// </summary>
    private string DraftTypeKey => (_type.SelectedItem as ComboBoxItem)?.Tag as string ?? _seededTypeKey;

    void BuildTabs(string initialSection)
    {
        foreach (var section in Dataset.ColumnDefinitionSections())
        {
            var tab = new TabItem { Header = SectionHeader(section), Tag = section,
                Content = SectionBody(section) };
            _tabs.Items.Add(tab);
            if (section == initialSection) _tabs.SelectedItem = tab;
        }
        // If the requested section is not among the sections, the first tab is selected instead.
        if (_tabs.SelectedItem == null && _tabs.Items.Count > 0) _tabs.SelectedIndex = 0;
    }

    static string SectionTitle(string section) => section switch
    {
        "level" => Loc.T("Level"),
        "order" => Loc.T("Order"),
        "values" => Loc.T("Values"),
        "missing" => Loc.T("Missing"),
        "colors" => Loc.T("Colors & Markers"),
        "format" => Loc.T("Format"),
        _ => section,
    };

    static object SectionHeader(string section)
    {
        var info = SectionInfo(section);
        if (info == null) return SectionTitle(section);

        return InfoButton.Beside(new TextBlock { Text = SectionTitle(section) }, Loc.T(info),
            SectionTitle(section), false);
    }

    static string? SectionInfo(string section) => section switch
    {
        "level" => "What the values MEAN, as opposed to how they are stored. A measurement can be averaged; a group code can only be counted and compared. Stratum reads this off the data, and you can say otherwise.",
        "order" => "Drag the levels into the order you want. Charts, ANOVA groups, regression and legends follow this order instead of sorting alphabetically.",
        "values" => "A label shown in place of each code, in charts, reports and the datasheet. The code itself is kept and still exports.",
        "missing" => "Values to set aside from statistics and charts. They stay in the data and still export.",
        "colors" => "The color and marker each level is drawn in, wherever this column colors a chart — as a Partition, as Color by Column, in a gallery and in its legend.",
        "format" => "How the values are written in the datasheet, reports and charts. The values themselves do not change.",
        _ => null,
    };

    UIElement SectionBody(string section) => section switch
    {
        "level" => LevelBody(),
        "order" => OrderBody(),
        "values" => ValuesBody(),
        "missing" => Pad(_missing),
        "colors" => ColorsBody(),
        "format" => FormatBody(),
        _ => Pad(new TextBlock()),
    };

    UIElement ColorsBody()
    {
        var panel = new StackPanel();
        // A column with no levels shows only a note, and the colors list is never built.
        if (_styleLevels.Levels.Count == 0)
        {
            panel.Children.Add(InfoButton.Beside(
                DataDialogUi.Caption(Loc.T("This column is a measurement, so it has no levels to color.")),
                _styleLevels.Note, null, false));
            return Pad(panel);
        }
        panel.Children.Add(_colorsList);
        RebuildColorsList();
        var reset = new Button { Content = Loc.T("Reset to Automatic"), Margin = new Thickness(0, 6, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left };
        // Clearing both drafts returns every level to its automatic color and marker.
        reset.Click += (_, _) => { _draftColors.Clear(); _draftMarkers.Clear(); RebuildColorsList(); };
        panel.Children.Add(reset);
        return Pad(panel);
    }

    static string ShapeLabel(string raw) => Loc.EnumLabel(raw);

    // ------------------------------------------------------------------
    // APPLY
    // ------------------------------------------------------------------

    bool StylesChanged => _draftColors.Count != _seededColors.Count
        || !_draftColors.All(kv => _seededColors.TryGetValue(kv.Key, out var c) && c == kv.Value)
        || _draftMarkers.Count != _seededMarkers.Count
        || !_draftMarkers.All(kv => _seededMarkers.TryGetValue(kv.Key, out var m) && m == kv.Value);

    static UIElement Pad(UIElement inner) => new ScrollViewer
    {
        Content = inner,
        Margin = new Thickness(10),
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
    };

    UIElement FormatBody()
    {
        var panel = new StackPanel();
        panel.Children.Add(_formatBody);
        RebuildFormatBody();
        return Pad(panel);
    }

    void OnTypeChangedForFormat()
    {
        // Within the same family the draft is kept and only redrawn. Only a change of family drops
        // it.
        if (Dataset.ColumnFormatKindForType(DraftTypeKey) == _formatKind) { RebuildFormatBody(); return; }
        // The draft belongs to the family it was shown in — number digits under a boolean,
        // boolean words under a date... — so it falls back to the column's own format.
        _draftFormat = _seededFormat?.Clone();
        RebuildFormatBody();
    }

    void RebuildFormatBody()
    {
        _formatBody.Children.Clear();
        // The one preview text leaves the old preview row before the new body puts it in its own.
        (_formatPreview.Parent as Panel)?.Children.Remove(_formatPreview);
        // The kind is recomputed from the draft type on every rebuild. The preview and the copy
        // menu both read it.
        _formatKind = Dataset.ColumnFormatKindForType(DraftTypeKey);
        switch (_formatKind)
        {
            case "number": BuildNumberFormat(); break;
            case "date": BuildDateFormat(); break;
            case "boolean": BuildBooleanFormat(); break;
            default:
                _formatBody.Children.Add(DataDialogUi.Caption(
                    Loc.T("Text is shown as typed, so it has no format to set.")));
                break;
        }
    }

    // A number has two makes: the free per-column digits/style/grouping, which beat the
    // preference when set, and none of its own, where the column follows Preferences ▸ Numbers.

    static bool IsNumberStyle(string style) =>
        style is "fixed" or "significant" or "scientific";

    // integer folds down to fixed at zero digits, so there are no digits to set.
    // Scientific alone stays available, since it is a style rather than a digit count.
    bool FormatIsInteger => DraftTypeKey == "integer";

    // Editing builds on the shown state: a draft that is not a number style falls back
    // to the column's unformatted format.
    StratumWin.Native.ColumnFormatDto ShownNumberFormat
    {
        get
        {
            var d = _draftFormat;
            return d?.Style is not null && IsNumberStyle(d.Style)
                ? d : _ds.ColumnUnformattedFormat(_col);
        }
    }

    // Scientific needs no zero-digit coercion on an integer column.
    void EditNumberFormat(Action<StratumWin.Native.ColumnFormatDto> change)
    {
        // The edit starts from a clone of what is on screen, so the stored draft and the column's
        // unformatted format are never changed in place.
        var d = ShownNumberFormat.Clone();
        change(d);
        // An integer column keeps only two shapes: fixed at zero digits, or scientific. Every edit
        // is forced into that shape after the change, so an integer column never stores
        // "significant" or a nonzero fixed digit count.
        if (FormatIsInteger && d.Style != "scientific") { d.Style = "fixed"; d.DecimalPlaces = 0; }
        _draftFormat = d;
    }

    void BuildNumberFormat()
    {
        var d = ShownNumberFormat;
        // Significant is not offered on an integer column, so a stored significant style is shown
        // as the Integer entry.
        var shownStyle = FormatIsInteger && d.Style == "significant" ? "fixed" : d.Style;

        var style = new ComboBox { Width = 200 };
        if (FormatIsInteger) style.Items.Add(new ComboBoxItem { Content = Loc.T("Integer"), Tag = "fixed" });
        else
        {
            style.Items.Add(new ComboBoxItem { Content = Loc.T("Fixed"), Tag = "fixed" });
            style.Items.Add(new ComboBoxItem { Content = Loc.T("Significant"), Tag = "significant" });
        }
        style.Items.Add(new ComboBoxItem { Content = Loc.T("Scientific"), Tag = "scientific" });
        style.SelectedItem = style.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag as string == shownStyle)
                             ?? style.Items[0];
        style.SelectionChanged += (_, _) =>
        {
            // Styled against what is shown rather than against what is stored.
            var tag = (style.SelectedItem as ComboBoxItem)?.Tag as string ?? "fixed";
            EditNumberFormat(f => f.Style = tag);
            RebuildFormatBody();
        };
        _formatBody.Children.Add(FormatRow(Loc.T("Style:"), style));

        // On an integer column the digit stepper appears only under scientific, since fixed is
        // pinned at zero digits there.
        if (!FormatIsInteger || shownStyle == "scientific")
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
            row.Children.Add(StratumControlBar.FormLabel(
                $"{Loc.DigitsLabel(shownStyle)}:"));
            // The digit count runs from 0 to 15 in steps of 1 and is read in the invariant
            // culture. Text that does not parse gives null instead of a count.
            var stepper = new CountStepper(d.DecimalPlaces, 0, () => 15, 1, null,
                n => n.ToString(CultureInfo.InvariantCulture),
                s => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null);
            void TakeDigits()
            {
                var n = stepper.Take();
                EditNumberFormat(f => f.DecimalPlaces = n);
                UpdateFormatPreview();
            }
            stepper.Stepped += TakeDigits;
            stepper.Submitted += TakeDigits;
            stepper.AddTo(row);
            _formatBody.Children.Add(row);
        }

        var grouping = new CheckBox { Content = Loc.T("Thousands separator"), IsChecked = d.UseGrouping,
            IsEnabled = shownStyle != "scientific", Margin = new Thickness(0, 8, 0, 0),
            ToolTip = Loc.T("Group the integer part with the locale separator (e.g. 1,000,000). Scientific notation has no integer part to group.") };
        grouping.Checked += (_, _) => { EditNumberFormat(f => f.UseGrouping = true); UpdateFormatPreview(); };
        grouping.Unchecked += (_, _) => { EditNumberFormat(f => f.UseGrouping = false); UpdateFormatPreview(); };
        _formatBody.Children.Add(grouping);

        _formatBody.Children.Add(PreviewRow());

        var pref = new Button { Content = Loc.T("Use Numbers Preference"),
            Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Left,
            IsEnabled = _draftFormat != null,
            ToolTip = Loc.T("Write this column the way Preferences ▸ Numbers writes every column without a format of its own.") };
        // A null draft format means no format of its own, so the column falls back to Preferences
        // ▸ Numbers.
        pref.Click += (_, _) => { _draftFormat = null; RebuildFormatBody(); };
        _formatBody.Children.Add(pref);

        UpdateFormatPreview();
    }

    // ------------------------------- Date -------------------------------

    static IReadOnlyList<(string Label, string Value)> DatePresets =>
        [.. StratumWin.Native.EngineConstants.PickerChoices("dateFormatPreset").Select(c => (c.Label, c.Raw))];

    void BuildBooleanFormat()
    {
        var words = new ComboBox { Width = 200 };
        foreach (var c in StratumWin.Native.EngineConstants.PickerChoicesLive("columnBooleanStyle"))
            words.Items.Add(new ComboBoxItem { Content = c.Label, Tag = c.Raw });
        // A missing draft or a missing word style both show as following the preference.
        var current = _draftFormat?.BooleanStyle ?? FollowPreference;
        words.SelectedItem = words.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag as string == current)
                             ?? words.Items[0];
        words.SelectionChanged += (_, _) =>
        {
            var tag = (words.SelectedItem as ComboBoxItem)?.Tag as string ?? FollowPreference;
            // A draft from another family is not built on. A boolean format starts fresh, so no
            // leftover digits or date pattern come along.
            var d = _draftFormat?.Style == "boolean" ? _draftFormat.Clone()
                : new StratumWin.Native.ColumnFormatDto { Style = "boolean" };
            // The follow-preference tag is stored as null, and null is what makes the column use
            // the preference's boolean words.
            d.BooleanStyle = tag == FollowPreference ? null : tag;
            _draftFormat = d;
            UpdateFormatPreview();
        };
        _formatBody.Children.Add(FormatRow(Loc.T("Display boolean values as:"), words));
        _formatBody.Children.Add(PreviewRow());
        UpdateFormatPreview();
    }

    UIElement PreviewRow() => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        Margin = new Thickness(0, 8, 0, 0),
        Children =
        {
            new TextBlock { Text = Loc.T("Preview:") + " ", Foreground = DataDialogUi.Gray },
            _formatPreview,
        },
    };

    void UpdateFormatPreview()
    {
        // Only the shown format, so a stored value does not contradict what is on screen.
        var d = _formatKind switch
        {
            "number" => ShownNumberFormat,
            "date" => new StratumWin.Native.ColumnFormatDto
            { Style = "date", DecimalPlaces = 0, DateFormat = ShownDatePattern },
            _ => _draftFormat,
        };
        _formatPreview.Text = _ds.ColumnFormatPreview(_col, d);
    }

    static UIElement FormatRow(string label, UIElement field)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
        row.Children.Add(StratumControlBar.FormLabel(label));
        row.Children.Add(field);
        return row;
    }

    /// True when the column carries OWN display instructions — the only ones a copy can
    /// carry, since a plain boolean make-up without its own words is the column's default.
    bool CarriesOwnFormat(int i)
    {
        var f = _ds.ColumnOwnFormat(i);
        // A boolean format without its own words is what the column gets by default. Only a
        // non-boolean style, or a boolean with chosen words, counts as its own.
        return f is not null && ((f.Style != "boolean") || f.BooleanStyle is not null);
    }

    // ------------------------------
    // LEVEL
    // ------------------------------

    UIElement LevelBody()
    {
        var panel = new StackPanel();
        panel.Children.Add(_levelChoices);
        RebuildLevelChoices();
        return Pad(panel);
    }

    /// <summary>Repopulated when the column's type changes, since which levels are offered
    /// follows the type.
    /// </summary>
    void RebuildLevelChoices()
    {
        _levelChoices.Children.Clear();
        _levelRadios.Clear();
        // "Automatic" is its own choice rather than a default the kind comes with: it must
        // REMOVE an override recorded earlier, and there is no other UI element that would
        // mean "undo what I told you" rather than "set it to something", which the three
        // concrete choices already say.
        var tokens = new List<string> { "" };
        tokens.AddRange(LevelOptionsForDraftType());
        foreach (var token in tokens)
        {
            var r = new RadioButton
            {
                Content = token.Length == 0 ? AutomaticLabel() : MeasurementLevelLabels.Label(token),
                Tag = token, GroupName = "measurementLevel", Margin = new Thickness(0, 2, 0, 2),
            };
            r.Checked += (_, _) =>
            {
                _draftLevelToken = r.Tag as string ?? "";
                RefreshLevelNote();
            };
            _levelRadios.Add(r);
            _levelChoices.Children.Add(r);
        }
        // The radio matching the draft token is checked, if one exists. When the new type no
        // longer offers that level, no radio is checked and the draft token keeps its old value.
        _levelRadios.FirstOrDefault(r => r.Tag as string == _draftLevelToken)
            ?.SetCurrentValue(ToggleButton.IsCheckedProperty, true);
        RefreshLevelNote();
    }

    IReadOnlyList<string> LevelOptionsForDraftType() => Dataset.LevelOptionsForType(DraftTypeKey);

    // Kept current by the radio buttons' own Checked events, so Apply needs no walk to find
    // the checked radio — and an empty token means "no override", which is what
    // automatic tells the engine to leave alone.
    string DraftLevelToken => _draftLevelToken;

    /// <summary>
    /// With several targets, each column may detect a different level, so no single detected level
    /// is named.
    /// </summary>
    string AutomaticLabel() => _targets.Targets.Count > 1
        ? Loc.T("Automatic")
        : Loc.T("Automatic ({0})", MeasurementLevelLabels.Label(_ds.ColumnMeasurementLevel(_col)));

    void RefreshLevelNote()
    {
    }

    void SeedLevel()
    {
        _draftLevelToken = _seededLevelToken;
        _levelRadios.FirstOrDefault(r => r.Tag as string == _seededLevelToken)
            ?.SetCurrentValue(ToggleButton.IsCheckedProperty, true);
        RefreshLevelNote();
    }

    UIElement OrderBody()
    {
        var panel = new StackPanel();
        panel.Children.Add(DataDialogUi.Caption(Loc.T("Drag to reorder.")));
        if (_orderableLevels.Count == 0) { panel.Children.Add(_orderEmpty); return Pad(panel); }
        panel.Children.Add(_orderList);
        // Clearing the stored order, rather than filling it with the evidence's levels, is how the
        // column goes back to having no arrangement of its own.
        _resetOrder.Click += (_, _) => { _order = []; RebuildOrderList(); };
        panel.Children.Add(_resetOrder);
        _orderList.PreviewMouseLeftButtonDown += OnOrderDown;
        _orderList.PreviewMouseMove += OnOrderMove;
        _orderList.DragOver += (_, e) => { e.Effects = DragDropEffects.Move; e.Handled = true; };
        _orderList.Drop += OnOrderDrop;
        return Pad(panel);
    }

    /// <summary>What the list currently shows, in order — the stored arrangement if there is
    /// one, otherwise the evidence's own.</summary>
    List<string> ShownOrder => _order.Count > 0 ? _order : [.. _orderableLevels];

    void RebuildOrderList()
    {
        _orderList.Items.Clear();
        foreach (var level in ShownOrder)
        {
            _orderList.Items.Add(new ListBoxItem { Content = level, Foreground = Brushes.Black });
        }
        _resetOrder.IsEnabled = _order.Count > 0;
        QueueWarningRefresh();
    }

    void OnOrderDown(object sender, MouseButtonEventArgs e)
    {
        _dragStart = e.GetPosition(_orderList);
        _dragIndex = RowAt(_dragStart);
    }

    void OnOrderDrop(object sender, DragEventArgs e)
    {
        var from = _dragIndex;
        // The index is cleared before use, so a second drop without a fresh press is ignored.
        _dragIndex = -1;
        // A negative index means no press landed on a row, or this drop has already been taken, so
        // nothing moves.
        if (from < 0) return;
        // The drag edits a copy of the shown order (the stored list or the orderable levels).
        // The edited list is then stored, so a first drag turns the evidence's order into an
        // explicit one.
        var levels = ShownOrder.ToList();
        var moving = levels[from];
        // A drag drops a level into the gap between rows where it was let go: the pointer is
        // mapped through InsertionGapAt, and removing the row first shifts everything below it
        // up one — a target below the drag is therefore reduced by one.
        var gap = InsertionGapAt(e.GetPosition(_orderList));
        levels.RemoveAt(from);
        // Removing the dragged row first shifts every row below it up by one, so a gap below the
        // source is reduced by one. Example: dragging row 1 into gap 4 of five rows lands it at
        // index 3. A gap above the source keeps its value, and the clamp keeps the target inside
        // the shortened list.
        var target = Math.Clamp(from < gap ? gap - 1 : gap, 0, levels.Count);
        // A drop back onto its own place only redraws. It never records an arrangement, so the
        // column keeps following the evidence's own order when nothing moved.
        if (target == from) { RebuildOrderList(); return; }
        levels.Insert(target, moving);
        _order = levels;
        RebuildOrderList();
        _orderList.SelectedIndex = target;
    }

    // ------------------------------
    // VALUES
    // ------------------------------

    DataGrid BuildLabelGrid()
    {
        foreach (var entry in _seededLabels)
        {
            _labelRows.Add(new LabelRowVM
            {
                // The code shown exactly, so it is not rounded on its way into this grid.
                Code = StatsFormat.FieldTextExact(entry.Code),
                Label = entry.Label,
            });
        }
        // The grid always keeps at least one row to type into, because adding rows directly in the
        // grid is turned off.
        if (_labelRows.Count == 0) _labelRows.Add(new LabelRowVM());
        var grid = new DataGrid
        {
            ItemsSource = _labelRows,
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            Height = 180,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            EnableColumnVirtualization = false,
        };
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("Value"), Binding = new System.Windows.Data.Binding("Code"), Width = 90,
        });
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = Loc.T("Label"), Binding = new System.Windows.Data.Binding("Label"),
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
        });
        // Validated once the edit has been committed.
        grid.CellEditEnding += (_, _) => Dispatcher.BeginInvoke(ValidateLabels);
        return grid;
    }

    UIElement ValuesBody()
    {
        var panel = new StackPanel { Children = { _labelGrid } };
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        var add = new Button { Content = "+", Width = 28, Margin = new Thickness(0, 6, 4, 0) };
        add.Click += (_, _) => { _labelRows.Add(new LabelRowVM()); ValidateLabels(); };
        var remove = new Button { Content = "−", Width = 28, Margin = new Thickness(0, 6, 4, 0) };
        remove.Click += (_, _) =>
        {
            foreach (var r in _labelGrid.SelectedItems.OfType<LabelRowVM>().ToList()) _labelRows.Remove(r);
            ValidateLabels();
        };
        var clearAll = new Button { Content = Loc.T("Clear"), Margin = new Thickness(0, 6, 4, 0),
            Padding = new Thickness(8, 1, 8, 1) };
        clearAll.Click += (_, _) => { _labelRows.Clear(); _labelRows.Add(new LabelRowVM()); ValidateLabels(); };
        row.Children.Add(add);
        row.Children.Add(remove);
        row.Children.Add(clearAll);
        panel.Children.Add(row);
        panel.Children.Add(_labelNote);
        return Pad(panel);
    }

    // Every value, but a pair given no label is one the user started and stopped at —
    // empty space, not an empty label.
    List<Dataset.ValueLabelDto> ParsedLabels()
    {
        var result = new List<Dataset.ValueLabelDto>();
        foreach (var row in _labelRows)
        {
            var code = (row.Code ?? "").Trim();
            var label = (row.Label ?? "").Trim();
            // A row is kept only when its code reads as a number and its label is not blank.
            if (StatsFormat.FieldNumber(code) is double n && label.Length != 0)
                result.Add(new Dataset.ValueLabelDto { Code = n, Label = label });
        }
        return result;
    }

    /// <summary>Flags a duplicated code and says how many rows apply discards, with the Apply
    /// button gated on the same check.</summary>
    void ValidateLabels()
    {
        QueueWarningRefresh();
        var parsed = ParsedLabels();
        // Duplicates are found among the rows that will apply. An unfinished row never blocks
        // Apply.
        var duplicated = parsed.GroupBy(p => p.Code).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        var discarded = _labelRows.Count(r =>
        {
            var code = (r.Code ?? "").Trim();
            var label = (r.Label ?? "").Trim();
            // A fully blank row is neither applied nor counted as discarded.
            if (code.Length == 0 && label.Length == 0) return false;
            // A code with no label, or a label with no readable code, is a row the user
            // started and did not finish — nothing applies either way.
            return StatsFormat.FieldNumber(code) == null || label.Length == 0;
        });
        if (duplicated.Count > 0)
        {
            _labelNote.Text = Loc.T("Two rows share a value.");
            _labelNote.Foreground = DataDialogUi.Orange;
            // Apply stays disabled until no two finished rows share a code.
            _apply.IsEnabled = false;
        }
        else
        {
            _labelNote.Text = discarded > 0 ? Loc.T("{0} unfinished rows will be discarded.", discarded) : "";
            _labelNote.Foreground = DataDialogUi.Gray;
            _apply.IsEnabled = true;
        }
    }

    // Which tab is up — the COPY is per tab, since each carries a different part of the
    // definition and the right list is only ever what is on screen.
    string ShowingSection => (_tabs.SelectedItem as TabItem)?.Tag as string ?? "level";

    void RebuildCopyMenu()
    {
        _copyHost.Children.Clear();
        UIElement? menu = ShowingSection switch
        {
            "level" => ColumnMetadataCopyMenu.Make(_ds, _col,
                _ds.ColumnLevelIsDeclared, CopyLevelFrom),
            "order" => ColumnMetadataCopyMenu.Make(_ds, _col,
                i => _ds.ColumnOrderState(i) == "ordered",
                src =>
                {
                // A donor's arrangement is fitted to this column's own levels.
                _order = [.. _ds.OrderableLevelsArranged(_col, src)];
                RebuildOrderList();
                }),
            "values" => ColumnMetadataCopyMenu.Make(_ds, _col,
                i => _ds.ValueLabels(i).Count > 0,
                src =>
                {
                    _labelRows.Clear();
                    foreach (var entry in _ds.ValueLabels(src))
                        _labelRows.Add(new LabelRowVM
                        {
                            Code = StatsFormat.FieldTextExact(entry.Code),
                            Label = entry.Label,
                        });
                    // A donor with no labels still leaves one empty row to type into.
                    if (_labelRows.Count == 0) _labelRows.Add(new LabelRowVM());
                    ValidateLabels();
                }),
            "colors" => ColumnMetadataCopyMenu.Make(_ds, _col,
                i => RowStyleApi.ValueStylesJson(_ds, i) != "{}",
                src =>
                {
                    _draftColors.Clear();
                    _draftMarkers.Clear();
                    SeedStyles(RowStyleApi.ValueStylesJson(_ds, src), _draftColors, _draftMarkers);
                    RebuildColorsList();
                }),
            // Only a column with a format of its own, of the same kind, is a donor: a plain
            // declared make-up is the donor's default and would paint over the recipient's.
            "format" => ColumnMetadataCopyMenu.Make(_ds, _col,
                i => CarriesOwnFormat(i) && FormatKindOf(i) == _formatKind,
                src =>
                {
                    _draftFormat = _ds.ColumnOwnFormat(src);
                    RebuildFormatBody();
                }),
            _ => null,
        };
        if (menu is not null) _copyHost.Children.Add(menu);
    }

    /// <summary>True when the column has any definition at all to give.</summary>
    bool CarriesAnyDefinition(int i) =>
        _ds.ColumnLevelIsDeclared(i)
        || _ds.ColumnOrderState(i) == "ordered"
        || _ds.ValueLabels(i).Count > 0
        || _ds.MissingSpec(i) != null
        || RowStyleApi.ValueStylesJson(_ds, i) != "{}"
        || CarriesOwnFormat(i);

    // ------------------------------
    // APPLY
    // ------------------------------

    void Apply()
    {
        // A cell-edit still being typed into at this moment is committed, so it
        // is not left as a dangling edit the dialog then discards.
        _labelGrid.CommitEdit(DataGridEditingUnit.Row, true);

        var targets = TargetNames(_targets.Targets);
        var draft = DraftJson();
        // One apply for the whole thing — the draft JSON carries every section's changes.
        _ds.ApplyColumnDefinition(_seedJson, draft, targets);
        DialogResult = true;
    }

    /// <summary>
    /// Styles are sent only when they changed. Null leaves each target's own colors and markers
    /// alone instead of overwriting them with this column's.
    /// </summary>
    string DraftJson() => Dataset.ColumnDefinitionDraftJson(
        _seedJson, DraftTypeKey, _isIdentifier.IsChecked == true, DraftLevelToken, _order, ParsedLabels(),
        StylesChanged ? DraftStylesJson() : null, _missing.DefinitionDraft, _draftFormat);

    /// <summary>Names the targets, skipping any that are no longer columns.</summary>
    List<string> TargetNames(IEnumerable<int> targets) =>
        targets.Where(i => i >= 0 && i < _ds.ColumnNames.Count)
               .Select(i => _ds.ColumnNames[i]).ToList();

    int CountReplaced(IReadOnlyList<int> targets) =>
        string.IsNullOrEmpty(_seedJson) || targets.Count == 0 ? 0
            : _ds.ColumnDefinitionReplaces(_seedJson, DraftJson(), TargetNames(targets)).Count;

    void QueueWarningRefresh()
    {
        // At most one refresh waits in the queue at a time. The flag is cleared inside the
        // callback so a later change can queue again.
        if (_warningRefreshQueued || _targets is null) return;
        // Row editors execute their binding updates before or after Loaded,
        // depending on the route into edit mode.
        _warningRefreshQueued = true;
        // Background priority runs the refresh after pending bindings and edits have settled,
        // whichever order they arrive in.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            _warningRefreshQueued = false;
            _targets.Refresh();
        });
    }

    /// <summary>One row's two cells, bound to the label grid.</summary>
    sealed class LabelRowVM
    {
        public string Code { get; set; } = "";
        public string Label { get; set; } = "";
    }
}
