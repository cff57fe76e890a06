/*
 * Builds the Define Column dialog. The constructor reads every current setting of the column from
 * the Dataset into seeded fields and copies them into draft fields that the tabs edit, so the
 * drafts can later be compared with the seeds or discarded. The targets are created before the
 * tabs, and the event handlers are attached only after the controls exist, so the one-time
 * SeedLevel, ValidateLabels and RebuildCopyMenu calls run last. Static helpers convert value
 * styles between JSON and colour and marker maps, while the other methods build colour rows and
 * date-format controls and start drags in the order list.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Controls;

public sealed partial class ColumnDefinitionDialog
{
    /// <summary>Defines column <paramref name="col"/> and applies the definition to
    /// <paramref name="targets"/> (the column itself always among them), opening on the tab
    /// <paramref name="section"/>.</summary>
    public ColumnDefinitionDialog(Dataset ds, int col, IReadOnlyList<int> targets, string section)
    {
        _ds = ds;
        _col = col;
        DataDialogUi.Dress(this, "Define Column", 580);
        // The seed JSON is kept because the stored level order is parsed from it below.
        _seedJson = ds.ColumnDefinitionSeed(col);

        // Converting this column.
        var (typeKey, _) = ds.ColumnTypeInfo(col);
        // The original type key is remembered so that a later type change can be compared against
        // it.
        _seededTypeKey = typeKey;
        _type = new ComboBox { MinWidth = 180 };
        foreach (var key in new[] { ColumnTypeKeys.String, ColumnTypeKeys.Integer, ColumnTypeKeys.Float, ColumnTypeKeys.Boolean,
                                    ColumnTypeKeys.Nominal, ColumnTypeKeys.Date, ColumnTypeKeys.Time })
            _type.Items.Add(new ComboBoxItem { Content = ColumnTypeLabels.Label(key), Tag = key });
        // If the column's type is not one of the seven keys, no item is selected.
        _type.SelectedItem = _type.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag as string == typeKey);
        _seededIsIdentifier = ds.ColumnIsIdentifier(col);
        _isIdentifier = new CheckBox { Content = Loc.T("Column identifier"), IsChecked = _seededIsIdentifier,
            Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };

        // Level.
        _levelChoices = new StackPanel();
        _levelRadios = new List<RadioButton>();
        // An undeclared level seeds as an empty token, which stays distinct from any detected
        // level.
        _seededLevelToken = ds.ColumnLevelIsDeclared(col) ? ds.ColumnMeasurementLevel(col) : "";
        _draftLevelToken = _seededLevelToken;

        // Order.
        _orderableLevels = ds.OrderableLevelsArranged(col, 0);
        _seededOrder = SeedOrder(_seedJson);
        // The draft order is a copy, so reordering never changes the seeded order.
        _order = [.. _seededOrder];
        _orderList = new ListBox { Height = 200, AllowDrop = true };
        _orderEmpty = DataDialogUi.Caption(Loc.T("This column has no levels to put in order."));
        _resetOrder = new Button { Content = Loc.T("Reset to Data Order"), Margin = new Thickness(0, 6, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 1, 8, 1) };
        // -1 means no drag is in progress; OnOrderMove checks for it before starting a drag.
        _dragIndex = -1;

        // Values.
        _seededLabels = ds.ValueLabels(col);
        _labelRows = new ObservableCollection<LabelRowVM>();
        _labelGrid = BuildLabelGrid();
        _labelNote = DataDialogUi.Readout("");

        // Missing.
        _missing = new MissingValuesEditor(ds, col);

        // Colors and markers.
        _styleLevels = ds.ValueStyleLevels(col);
        _seededColors = new Dictionary<string, Color>();
        _seededMarkers = new Dictionary<string, string>();
        SeedStyles(RowStyleApi.ValueStylesJson(ds, col), _seededColors, _seededMarkers);
        // The draft maps are separate copies, so colour and marker edits leave the seeded maps
        // intact for comparison.
        _draftColors = new Dictionary<string, Color>(_seededColors);
        _draftMarkers = new Dictionary<string, string>(_seededMarkers);
        _colorsList = new StackPanel();

        // Format.
        _seededFormat = ds.ColumnOwnFormat(col);
        // The draft is a clone so format edits never alter the seed; both are null when the column
        // has no format of its own.
        _draftFormat = _seededFormat?.Clone();
        _formatBody = new StackPanel();
        _formatPreview = new TextBlock();
        // The format kind follows the seeded type, and OnTypeChangedForFormat deals with later
        // type changes.
        _formatKind = Dataset.ColumnFormatKindForType(typeKey);

        _copyHost = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        _tabs = new TabControl { Height = 340, Margin = new Thickness(0, 8, 0, 0) };
        // The targets come first: the level tab names the detected level only for a single target.
        _targets = new ColumnApplyTargets(ds, col, targets, CarriesAnyDefinition, CountReplaced);
        BuildTabs(section);
        // The order list is filled once the tabs that host it exist.
        RebuildOrderList();

        var typeRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
        typeRow.Children.Add(StratumControlBar.FormLabel(Loc.T("Type:")));
        typeRow.Children.Add(_type);
        typeRow.Children.Add(_isIdentifier);
        var body = DataDialogUi.Body();
        body.Children.Add(NameRow(ds, col));
        body.Children.Add(typeRow);
        body.Children.Add(_tabs);
        body.Children.Add(_copyHost);
        body.Children.Add(_targets);
        body.Children.Add(DataDialogUi.Buttons(this, "Apply", Apply, out _apply));
        Content = body;

        // A type change rebuilds the level choices and the format controls and queues a warning
        // refresh.
        _type.SelectionChanged += (_, _) => { RebuildLevelChoices(); OnTypeChangedForFormat(); QueueWarningRefresh(); };
        _isIdentifier.Click += (_, _) => QueueWarningRefresh();
        // SelectionChanged bubbles up from combo boxes and lists inside the tabs, so the source
        // check limits copy-menu rebuilds to real tab switches.
        _tabs.SelectionChanged += (_, e) => { if (ReferenceEquals(e.OriginalSource, _tabs)) RebuildCopyMenu(); };
        SeedLevel();
        ValidateLabels();
        RebuildCopyMenu();
    }

    /// <summary>The stored arrangement of the seed (its "order" list); empty when the column has none.</summary>
    static List<string> SeedOrder(string seedJson)
    {
        // A missing or non-array "order" gives an empty list and null entries become empty
        // strings; invalid JSON or a non-string entry also gives an empty list.
        try { return JsonNode.Parse(seedJson)?["order"] is JsonArray a ? [.. a.Select(n => n?.GetValue<string>() ?? "")] : []; }
        catch (System.Text.Json.JsonException) { return []; }
        catch (InvalidOperationException) { return []; }
    }

    /// <summary>One row per level: its title, a colour well (automatic until chosen) and, where the
    /// engine offers shapes, a marker picker.</summary>
    void RebuildColorsList()
    {
        _colorsList.Children.Clear();
        foreach (var level in _styleLevels.Levels)
        {
            var key = level.Key;
            var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            var title = new TextBlock { Text = level.Title, Width = 180, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(title, Dock.Left);
            row.Children.Add(title);
            // The level's automatic colour is shown as the default, and gray is used when it
            // cannot be read.
            var auto = StyleColor.From(level.Auto)?.ToColor() ?? Colors.Gray;
            bool own = _draftColors.TryGetValue(key, out var current);
            // The well opens on the level's own draft colour or the automatic one; choosing a
            // colour stores it, and resetting removes the key so the level goes back to automatic.
            var well = ColorChooser.Well(own ? current : auto, c => _draftColors[key] = c, auto, () => _draftColors.Remove(key), !own);
            DockPanel.SetDock(well, Dock.Left);
            row.Children.Add(well);
            if (_styleLevels.Shapes.Count > 0)
            {
                var shape = new ComboBox { Width = 140, Margin = new Thickness(8, 0, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };
                // The empty tag stands for the automatic marker and is always the first item.
                shape.Items.Add(new ComboBoxItem { Content = Loc.T("Automatic ({0})", ShapeLabel(level.AutoShape)), Tag = "" });
                foreach (var s in _styleLevels.Shapes) shape.Items.Add(new ComboBoxItem { Content = ShapeLabel(s), Tag = s });
                var chosen = _draftMarkers.TryGetValue(key, out var m) ? m : "";
                // A stored marker that is not among the engine's shapes falls back to the
                // automatic item.
                shape.SelectedItem = shape.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag as string == chosen) ?? shape.Items[0];
                shape.SelectionChanged += (_, _) =>
                {
                    var tag = (shape.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
                    // Choosing automatic removes the key rather than storing "", so
                    // DraftStylesJson leaves the shape out.
                    if (tag.Length == 0) _draftMarkers.Remove(key); else _draftMarkers[key] = tag;
                };
                row.Children.Add(shape);
            }
            _colorsList.Children.Add(row);
        }
    }

    /// <summary>The date pattern on screen: the draft's when it is a date format, else the column's
    /// unformatted one.</summary>
    string ShownDatePattern => _draftFormat is { Style: "date" } d ? d.DateFormat : _ds.ColumnUnformattedFormat(_col).DateFormat;

    /// <summary>The engine's date presets and a custom pattern field.</summary>
    void BuildDateFormat()
    {
        // A pattern that matches a preset selects that preset; any other pattern selects Custom
        // and shows the field.
        var shown = ShownDatePattern;
        var combo = new ComboBox { Width = 200 };
        foreach (var (label, value) in DatePresets) combo.Items.Add(new ComboBoxItem { Content = label, Tag = value });
        var customItem = new ComboBoxItem { Content = Loc.T("Custom…"), Tag = CustomDateTag };
        combo.Items.Add(customItem);
        combo.SelectedItem = combo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag as string == shown) ?? customItem;
        var custom = new TextBox { Width = 200, Text = shown,
            Visibility = combo.SelectedItem == customItem ? Visibility.Visible : Visibility.Collapsed };
        void SetPattern(string pattern)
        {
            // Changing the pattern keeps the other settings of an existing date draft; coming from
            // another style, it starts a new date format with 0 decimal places.
            var d = _draftFormat?.Style == "date" ? _draftFormat.Clone() : new ColumnFormatDto { Style = "date", DecimalPlaces = 0 };
            d.DateFormat = pattern;
            _draftFormat = d;
            UpdateFormatPreview();
        }
        combo.SelectionChanged += (_, _) =>
        {
            var tag = (combo.SelectedItem as ComboBoxItem)?.Tag as string ?? CustomDateTag;
            custom.Visibility = tag == CustomDateTag ? Visibility.Visible : Visibility.Collapsed;
            // Switching to Custom applies the text already in the field right away.
            SetPattern(tag == CustomDateTag ? custom.Text : tag);
        };
        // Typing takes effect only while Custom is selected, so hidden edits cannot override a
        // preset.
        custom.TextChanged += (_, _) => { if (combo.SelectedItem == customItem) SetPattern(custom.Text); };
        _formatBody.Children.Add(FormatRow(Loc.T("Date format:"), combo));
        _formatBody.Children.Add(FormatRow(Loc.T("Pattern:"), custom));
        _formatBody.Children.Add(PreviewRow());
        UpdateFormatPreview();
    }

    void OnOrderMove(object sender, MouseEventArgs e)
    {
        // A drag starts only from a row that was pressed with the left button held.
        if (e.LeftButton != MouseButtonState.Pressed || _dragIndex < 0) return;
        var d = e.GetPosition(_orderList) - _dragStart;
        // Only vertical movement is measured, against the system threshold, so a small jitter does
        // not start a drag.
        if (Math.Abs(d.Y) < SystemParameters.MinimumVerticalDragDistance) return;
        // The source row index is the drag payload; DoDragDrop blocks until the drop completes.
        DragDrop.DoDragDrop(_orderList, _dragIndex, DragDropEffects.Move);
    }

    int RowAt(Point pt) => ListBoxRows.IndexAt(_orderList, pt);

    int InsertionGapAt(Point pt) => ListBoxRows.GapAt(_orderList, pt);

    /// <summary>Takes the donor's level as this column's draft.</summary>
    void CopyLevelFrom(int src)
    {
        // The donor's token is kept even when no radio carries it; in that case nothing is
        // checked.
        _draftLevelToken = _ds.ColumnMeasurementLevel(src);
        var radio = _levelRadios.FirstOrDefault(r => r.Tag as string == _draftLevelToken);
        // SetCurrentValue checks the radio without replacing any binding on IsChecked.
        radio?.SetCurrentValue(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, true);
        RefreshLevelNote();
    }

    /// <summary>Reads value styles — an object keyed by level, each with an optional "color" (RGBA in
    /// 0–1) and "shape" — into the colour and marker maps.</summary>
    static void SeedStyles(string json, Dictionary<string, Color> colors, Dictionary<string, string> markers)
    {
        JsonObject? styles;
        // Invalid JSON, or JSON that is not an object, leaves both maps unchanged.
        try { styles = JsonNode.Parse(json) as JsonObject; }
        catch (System.Text.Json.JsonException) { return; }
        if (styles == null) return;
        foreach (var (key, node) in styles)
        {
            if (node is not JsonObject style) continue;
            // Null components read as 0, and when StyleColor.From gives null the level gets no
            // colour.
            if (style["color"] is JsonArray rgba && StyleColor.From([.. rgba.Select(v => v?.GetValue<double>() ?? 0)]) is { } c)
                colors[key] = c.ToColor();
            // Only non-empty string shapes are kept.
            if (style["shape"] is JsonValue shape && shape.TryGetValue<string>(out var s) && s.Length > 0)
                markers[key] = s;
        }
    }

    /// <summary>The draft colours and markers in the shape <see cref="SeedStyles"/> reads.</summary>
    string DraftStylesJson()
    {
        var styles = new JsonObject();
        // Keys from both maps are merged, so a level with only a colour or only a marker still
        // gets one entry holding just that field.
        foreach (var key in _draftColors.Keys.Concat(_draftMarkers.Keys).Distinct())
        {
            var style = new JsonObject();
            if (_draftColors.TryGetValue(key, out var c))
            {
                var s = StyleColor.FromColor(c);
                // The colour is written as a four-element RGBA array, the form SeedStyles reads
                // back.
                style["color"] = new JsonArray(s.R, s.G, s.B, s.A);
            }
            if (_draftMarkers.TryGetValue(key, out var m)) style["shape"] = m;
            styles[key] = style;
        }
        return styles.ToJsonString();
    }

    /// <summary>The format family of column <paramref name="i"/>'s type.</summary>
    string FormatKindOf(int i) => Dataset.ColumnFormatKindForType(_ds.ColumnTypeInfo(i).Key);
}
