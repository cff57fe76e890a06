using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin;

/// <summary>
/// A sidebar row of an alias table (a table that names this one's cards): either the group's
/// header, which folds the group or opens the table, or one of its cards, which opens the card in
/// its own table and can be dragged like a card. A row is its own list item and is never selected.
/// </summary>
internal sealed class AliasRow : ListBoxItem
{
    private readonly Action _open;
    private readonly Action<DependencyObject>? _drag;
    private Point? _pressedAt;

    /// <summary>The card row's thumbnail; null on a header.</summary>
    public Image? Picture { get; private init; }

    private AliasRow(Action open, Action<DependencyObject>? drag)
    {
        _open = open;
        _drag = drag;
        // A local style keeps the list's card-row style (bound to card properties) off this row.
        Style = new Style(typeof(ListBoxItem));
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        Focusable = false;
    }

    /// <summary>The group's header: a fold glyph, then the table's name, which opens it.</summary>
    public static AliasRow Header(AliasGroup group, bool folded, Action toggleFold, Action openTable)
    {
        var row = new AliasRow(openTable, null);
        var glyph = new TextBlock { Text = folded ? "▸" : "▾", Width = 14, Cursor = Cursors.Hand };
        glyph.MouseLeftButtonDown += (_, e) =>
        {
            e.Handled = true;
            toggleFold();
        };
        row.Content = new DockPanel
        {
            Margin = new Thickness(2, 8, 2, 2),
            Children =
            {
                glyph,
                new TextBlock
                {
                    Text = SectionHeading.Text(group.Name),
                    FontSize = SectionHeading.FontSize,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = SectionHeading.Brush,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Cursor = Cursors.Hand,
                },
            },
        };
        return row;
    }

    /// <summary>One card of the group: its title and thumbnail; a click opens it, a drag drags it.</summary>
    public static AliasRow Card(AliasCard card, AliasGroup group, Action openCard, Action<DependencyObject> drag)
    {
        var picture = new Image { Height = 96 * StratumTheme.InterfaceScale, Stretch = Stretch.Uniform, Margin = new Thickness(0, 2, 0, 0) };
        var row = new AliasRow(openCard, drag) { Picture = picture };
        row.ToolTip = group.Name;
        row.Content = new StackPanel
        {
            Margin = new Thickness(16, 2, 2, 4),
            Children =
            {
                new TextBlock
                {
                    Text = card.Title,
                    FontSize = 13 * StratumTheme.InterfaceScale,
                    FontStyle = FontStyles.Italic,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                },
                picture,
            },
        };
        return row;
    }

    // The press is taken here, so the list never selects an alias row.
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        _pressedAt = e.GetPosition(this);
        e.Handled = true;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (_drag is null || _pressedAt is not { } at || e.LeftButton != MouseButtonState.Pressed) return;
        var now = e.GetPosition(this);
        if (Math.Abs(now.X - at.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(now.Y - at.Y) < SystemParameters.MinimumVerticalDragDistance) return;
        _pressedAt = null;
        _drag(this);
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        bool clicked = _pressedAt is not null;
        _pressedAt = null;
        e.Handled = true;
        if (clicked) _open();
    }
}
