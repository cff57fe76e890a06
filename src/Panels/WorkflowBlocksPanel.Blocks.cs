using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Native;

namespace StratumWin.Panels;

// The block view's drawn parts (palette tiles, blocks, the variables shelf) and its edits.
public sealed partial class WorkflowBlocksPanel
{
    /// <summary>Lays the palette and the chart out with the palette on the given side.</summary>
    private void Arrange(string side)
    {
        Children.Clear();
        RowDefinitions.Clear();
        ColumnDefinitions.Clear();
        _tileHost.Content = Tiles();
        var across = side is "left" or "right";
        UIElement[] parts = side is "left" or "top"
            ? new UIElement[] { _palette, _splitter, _chartArea }
            : new UIElement[] { _chartArea, _splitter, _palette };
        _splitter.Width = across ? 5 : double.NaN;
        _splitter.Height = across ? double.NaN : 5;
        _splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
        _splitter.VerticalAlignment = VerticalAlignment.Stretch;
        for (var i = 0; i < parts.Length; i++)
        {
            var part = parts[i];
            var size = ReferenceEquals(part, _splitter) ? GridLength.Auto
                : ReferenceEquals(part, _palette) ? new GridLength(EngineConstants.WorkflowPaletteWidth)
                : new GridLength(1, GridUnitType.Star);
            if (across) { ColumnDefinitions.Add(new ColumnDefinition { Width = size }); Grid.SetColumn(part, i); Grid.SetRow(part, 0); }
            else { RowDefinitions.Add(new RowDefinition { Height = size }); Grid.SetRow(part, i); Grid.SetColumn(part, 0); }
            Children.Add(part);
        }
    }

    /// <summary>One tile per palette kind: a click adds it after the selection, a drag drops it in a gap.</summary>
    private UIElement Tiles()
    {
        var tiles = new WrapPanel { Margin = new Thickness(6) };
        foreach (var kind in _kinds)
        {
            var face = new StackPanel { Orientation = Orientation.Horizontal };
            face.Children.Add(new TextBlock
            {
                Text = KindGlyph(kind.Kind), FontFamily = new FontFamily("Segoe MDL2 Assets"),
                Foreground = Tint(kind.BlockKind), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0),
            });
            face.Children.Add(new TextBlock { Text = Loc.T(kind.TitleKey), VerticalAlignment = VerticalAlignment.Center });
            var tile = new Button
            {
                Content = face, Padding = new Thickness(8, 4, 8, 4), Margin = new Thickness(2),
                Background = Brushes.Transparent, HorizontalContentAlignment = HorizontalAlignment.Left,
            };
            var k = kind;
            tile.Click += (_, _) => AddKind(k, null);
            WireDrag(tile, () => new DataObject(PaletteFormat, k.Kind), DragDropEffects.Copy);
            tiles.Children.Add(tile);
        }
        return tiles;
    }

    /// <summary>Starts a drag once the pressed mouse has moved past the system's drag distance.</summary>
    private static void WireDrag(UIElement source, Func<DataObject> data, DragDropEffects effects)
    {
        Point? start = null;
        source.PreviewMouseLeftButtonDown += (_, e) => start = e.GetPosition(source);
        source.PreviewMouseMove += (_, e) =>
        {
            if (start is not { } from || e.LeftButton != MouseButtonState.Pressed) return;
            var at = e.GetPosition(source);
            if (Math.Abs(at.X - from.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(at.Y - from.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            start = null;
            DragDrop.DoDragDrop(source, data(), effects);
        };
        source.PreviewMouseLeftButtonUp += (_, _) => start = null;
    }

    /// <summary>One block: glyph, title and detail, outlined when selected, shaded when it uses the
    /// lit variable; its inner lanes are drawn indented below it.</summary>
    private UIElement Block(WorkflowBlockDto block, WorkflowVariableDto? lit)
    {
        var selected = _selected != null && _selected.SequenceEqual(block.Path);
        var used = lit != null && block.Variables.Contains(lit.Name);
        var row = new DockPanel();
        var glyph = new TextBlock
        {
            Text = Glyph(block.Kind), FontFamily = new FontFamily("Segoe MDL2 Assets"), Foreground = Tint(block.Kind),
            FontSize = 16, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0),
        };
        DockPanel.SetDock(glyph, Dock.Left);
        row.Children.Add(glyph);
        var words = new StackPanel();
        words.Children.Add(new TextBlock { Text = block.Title, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        if (block.Detail.Length > 0)
            words.Children.Add(new TextBlock { Text = block.Detail, Foreground = Brushes.Gray, TextWrapping = TextWrapping.Wrap });
        row.Children.Add(words);
        var card = new Border
        {
            Child = row, Padding = new Thickness(8, 6, 8, 6), CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(selected ? 2 : 1),
            BorderBrush = selected ? SystemColors.HighlightBrush : Brushes.LightGray,
            Background = used ? new SolidColorBrush(Color.FromArgb(0x30, 0xFF, 0xA5, 0x00)) : Brushes.White,
        };
        var path = block.Path;
        card.MouseLeftButtonUp += (_, e) =>
        {
            _selected = path;
            Focus();
            Refresh(force: true);
            e.Handled = true;
        };
        // A double click opens the step in its dialog.
        card.MouseLeftButtonDown += (_, e) => { if (e.ClickCount == 2) { EditStep(block); e.Handled = true; } };
        WireDrag(card, () => new DataObject(BlockFormat, path), DragDropEffects.Move);
        if (block.Lanes.Count == 0) return card;
        var whole = new StackPanel();
        whole.Children.Add(card);
        for (var j = 0; j < block.Lanes.Count; j++)
        {
            var lane = Lane(block.Lanes[j], path.Append(j).ToList(), lit);
            whole.Children.Add(new Border
            {
                Child = lane, Margin = new Thickness(18, 0, 0, 0), Padding = new Thickness(8, 0, 0, 0),
                BorderBrush = Tint(block.Kind), BorderThickness = new Thickness(2, 0, 0, 0),
            });
        }
        return whole;
    }

    /// <summary>The variables the script writes, as chips; a click lights the blocks that use one.</summary>
    private void DrawShelf(List<WorkflowVariableDto> variables)
    {
        _shelfBar.Visibility = variables.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        foreach (var variable in variables)
        {
            var name = variable.Name;
            var on = name == _lit;
            var chip = new Button
            {
                Content = new TextBlock { Text = name }, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 6, 4),
                Background = on ? Brushes.DarkOrange : Brushes.Transparent,
                Foreground = on ? Brushes.White : Brushes.DarkOrange,
                BorderBrush = Brushes.DarkOrange,
                ToolTip = Loc.T(on ? "Stop showing where this variable is used" : "Show where this variable is used"),
            };
            chip.Click += (_, _) =>
            {
                _lit = on ? null : name;
                Refresh(force: true);
            };
            _shelf.Children.Add(chip);
        }
    }

    /// <summary>Removes the block at the path.</summary>
    private void Edit(string op, List<int>? path) => Apply(new { op, path });

    /// <summary>Adds an item at the path (null: at the end).</summary>
    private void Edit(string op, string item, List<int>? path) => Apply(new { op, item, path });

    /// <summary>Moves the block at one path to another.</summary>
    private void Edit(string op, List<int> from, List<int> to) => Apply(new { op, from, to });

    /// <summary>Sends an edit to the engine: a rewrite replaces the script and redraws; a refusal
    /// is said under the chart and changes nothing.</summary>
    private void Apply(object op)
    {
        var edit = WorkflowScripts.EditBlocks(_ds, _text() ?? "", op);
        if (!edit.Ok) { Say(edit.Error ?? ""); return; }
        Say("");
        _setText(edit.Text);
        Refresh();
    }

    /// <summary>Sets a card step up at the path (a new one from <paramref name="item"/>, or the
    /// step there with ""): the card is set up in a sheet over a copy of the table, built in its
    /// analysis's mode, and Done writes it into the script; Cancel frees the setup.</summary>
    private void SetUpCard(List<int> path, string item)
    {
        var open = WorkflowScripts.CardSetupOpen(_ds, _text() ?? "", path, item, _file(), null);
        if (!open.Ok) { Say(open.Error ?? ""); return; }
        var card = open.Dataset is { } copy
            ? _cardPanel(copy, copy.Analyses().FirstOrDefault(a => a.Id == open.AnalysisId)?.Mode ?? "", open.AnalysisId) : null;
        // The card's pickers offer the workflow's column variables; a picked one is bound on Done.
        var chosen = new List<string>();
        if (card is DependencyObject d)
            StratumWin.Controls.StratumControlBar.SetPickerVariables(d,
                new(WorkflowScripts.CardSetupVariables(open.Setup), chosen.Add));
        if (!Sheet(Loc.T("Set Up Card"), card, () => WorkflowScripts.CardSetupDone(open.Setup, _text(), chosen), form: false))
            WorkflowScripts.CardSetupFree(open.Setup);
    }

    /// <summary>Where a new block goes when no gap was chosen: after the selected block.</summary>
    private List<int> PlaceAfterSelected() => After(_selected, _topCount);

    /// <summary>The path just after the selected block, in its own lane; with no selection, the end
    /// of the top lane (<paramref name="topCount"/>).</summary>
    internal static List<int> After(List<int>? selected, int topCount)
    {
        if (selected is not { Count: > 0 }) return new List<int> { topCount };
        var after = selected.ToList();
        after[^1]++;
        return after;
    }

    /// <summary>The palette chooser's filter.</summary>
    internal static class Find
    {
        /// <summary>True when every word of the query is in the title or the id, ignoring case; an
        /// empty query matches everything.</summary>
        public static bool Hit(string id, string title, string query) =>
            query.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).All(word =>
                title.Contains(word, StringComparison.OrdinalIgnoreCase) || id.Contains(word, StringComparison.OrdinalIgnoreCase));
    }
}
