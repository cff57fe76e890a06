using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// The shared grammar of the control bar's chips: what they say and what
/// their pills look like, said once, here.
/// </summary>
public static class ControlBarFace
{
    // Secondary ink; plain control text under high contrast.
    private static Brush Secondary => SystemParameters.HighContrast
        ? SystemColors.ControlTextBrush
        : StratumTheme.SecondaryText;

    /// <summary>The control bar's reference label width, unscaled.</summary>
    public static double MinimumLabelWidth => EngineConstants.ControlBar.LabelMinimumWidth;

    /// <summary>The reference label width multiplied by the interface scale.</summary>
    public static double ChipMinimumLabelWidth => MinimumLabelWidth * StratumTheme.InterfaceScale;

    /// <summary>Records the chip's text pieces, in reading order, as the
    /// source of its screen-reader name. Null pieces are skipped.</summary>
    private static T Speaks<T>(T face, params TextBlock[] lines) where T : FrameworkElement
    {
        // Pieces are kept in the order given, so the screen-reader name reads title before
        // summary. A null summary from Options is dropped here rather than producing an empty
        // binding.
        var spoken = new List<TextBlock>();
        foreach (var line in lines)
        {
            if (line != null) spoken.Add(line);
        }
        face.SetValue(SpokenProperty, spoken.ToArray());
        return face;
    }

    /// <summary>A binding that joins the chip's spoken pieces into its
    /// screen-reader name, or null when the content has none.</summary>
    public static BindingBase? AccessibleName(object content)
    {
        // Content built outside this class has no Spoken value, so the caller gets null and keeps
        // whatever name the content already supplies.
        if (content is not DependencyObject dependency
            || dependency.GetValue(SpokenProperty) is not TextBlock[] lines
            || lines.Length == 0)
        {
            return null;
        }
        // OneWay because JoinWords cannot convert back; a TwoWay binding would reach ConvertBack
        // and throw NotSupportedException.
        var binding = new MultiBinding { Converter = JoinWords.Instance, Mode = BindingMode.OneWay };
        foreach (var line in lines)
        {
            // Each piece is bound through its Text, so a later SetPillTitle or value change
            // updates the spoken name without rebuilding the binding.
            binding.Bindings.Add(new Binding("Text") { Source = line });
        }
        return binding;
    }

    /// <summary>
    /// Walk the logical tree under `root` and re-apply MinWidth only to
    /// chips marked as scaling with text. Other controls are left alone.
    /// </summary>
    public static void RescaleChips(DependencyObject root)
    {
        // Only elements whose ScalesWithText is true are touched. The default is false, so an
        // unmarked chip keeps its MinWidth across scale changes.
        if (root is FrameworkElement chip && (bool)chip.GetValue(ScalesWithTextProperty))
        {
            // For example, a reference width of 60 at a scale of 1.25 gives a MinWidth of 75.
            chip.MinWidth = ChipMinimumLabelWidth;
        }
        // The walk follows the logical tree, so it reaches chips held as Content or panel children
        // but not template parts.
        foreach (var child in LogicalTreeHelper.GetChildren(root))
        {
            if (child is DependencyObject dependency) RescaleChips(dependency);
        }
    }

    /// <summary>
    /// A caption in secondary ink, ellipsized instead of growing the row.
    /// </summary>
    public static TextBlock ValueLine(string text, double? maxWidth = null)
    {
        var line = new TextBlock
        {
            Text = text,
            FontSize = StratumTheme.CaptionSize,
            Foreground = Secondary,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // Width only; no height bound.
        if (maxWidth.HasValue) line.MaxWidth = maxWidth.Value;
        return line;
    }

    /// <summary>
    /// Swap a chip's caption in place. The content is never replaced.
    /// </summary>
    public static void SetPillTitle(System.Windows.Controls.ContentControl pill, string label)
    {
        // This depends on the Pill layout, where the face is the stacked panel, or the
        // Options-with-summary layout, where the stacked panel is the outer panel's second child,
        // after the glyph; the stacked panel's first child is the title. If a pill's content has
        // any other shape, nothing changes.
        var row = pill.Content is StackPanel { Orientation: Orientation.Vertical } stack ? stack
            : pill.Content is Panel face && face.Children.Count > 1 ? face.Children[1] as Panel : null;
        if (row is { Children.Count: > 0 } && row.Children[0] is TextBlock text)
        {
            // The label goes through Loc.T here, just as it does when the chip is first built, so
            // pass the untranslated key.
            text.Text = Loc.T(label);
        }
    }

    /// <summary>
    /// A value followed by a chevron. <c>upDown</c> shows the up-and-down
    /// pair instead of the single down mark.
    /// </summary>
    public static FrameworkElement ValueOnly(TextBlock value, bool upDown = false)
    {
        var face = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // The up-and-down variant drops the reference minimum so the value takes only its own
        // width. The down variant keeps an unscaled minimum so values line up across chips.
        value.MinWidth = upDown ? 0 : MinimumLabelWidth;
        value.VerticalAlignment = VerticalAlignment.Center;
        face.Children.Add(value);
        // The argument is inverted: upDown true asks Chevron for its stacked pair, false for the
        // single down mark.
        face.Children.Add(Chevron(upDown == false));
        return Speaks(face, value);
    }

    /// <summary>A one-word value followed by a chevron.</summary>
    public static FrameworkElement Word(string label, bool upDown = false)
    {
        var face = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        var text = new TextBlock
        {
            Text = Loc.T(label),
            FontSize = StratumTheme.BodySize,
            VerticalAlignment = VerticalAlignment.Center
        };
        face.Children.Add(text);
        face.Children.Add(Chevron(upDown == false));
        return Speaks(face, text);
    }

    /// <summary>An options face: a glyph, the label (with the summary
    /// stacked under it when there is one), and the up-and-down chevron.</summary>
    public static FrameworkElement Options(string label, TextBlock? summary, string glyph = Glyph.Sliders)
    {
        var face = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        var mark = new TextBlock
        {
            Text = glyph,
            FontSize = StratumTheme.CaptionSize,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 4, 0)
        };
        // Number is a plain "#" and must render in the regular font. Every other glyph is a
        // symbol-font code point.
        if (glyph != Glyph.Number) mark.FontFamily = new FontFamily("Segoe MDL2 Assets");
        face.Children.Add(mark);
        TextBlock title;
        FrameworkElement chevron;
        if (summary == null)
        {
            title = new TextBlock
            {
                Text = Loc.T(label),
                FontSize = StratumTheme.BodySize,
                VerticalAlignment = VerticalAlignment.Center
            };
            face.Children.Add(title);
        }
        else
        {
            var over = TitleOver(label, summary, 0);
            face.Children.Add(over.Face);
            title = over.Title;
        }
        // Options always shows the up-and-down pair.
        chevron = Chevron(false);
        if (chevron != null) chevron.Margin = new Thickness(4, 0, 0, 0);
        face.Children.Add(chevron);
        return Speaks(face, title, summary);
    }

    /// <summary>A picker face: the label with the current value under it.</summary>
    public static FrameworkElement Pill(string label, TextBlock value)
    {
        var over = TitleOver(label, value, 0);
        return Speaks(over.Face, over.Title, value);
    }

    private static (StackPanel Face, TextBlock Title) TitleOver(string label, TextBlock value, double minWidth)
    {
        var stack = new StackPanel
        {
            MinWidth = minWidth,
            VerticalAlignment = VerticalAlignment.Center
        };
        var title = new TextBlock { Text = Loc.T(label), FontSize = StratumTheme.BodySize };
        stack.Children.Add(title);
        // The one-unit top margin separates the summary from the title. The summary TextBlock is
        // reparented here, so it must not already have a parent.
        value.Margin = new Thickness(0, 1, 0, 0);
        stack.Children.Add(value);
        return (stack, title);
    }

    /// <summary>The open/closed mark in secondary ink. Down is a single
    /// chevron; otherwise an up chevron stacked over a down one. A fresh
    /// instance per call.</summary>
    public static FrameworkElement Chevron(bool down = true)
    {
        var symbol = new FontFamily("Segoe MDL2 Assets");
        if (down)
        {
            var glyph = GlyphText("\uE70D", StratumTheme.CaptionSize * 0.9, symbol);
            glyph.VerticalAlignment = VerticalAlignment.Center;
            glyph.Margin = new Thickness(6, 0, 0, 0);
            return glyph;
        }
        return new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0),
            Children =
            {
                GlyphText("\uE70E", StratumTheme.CaptionSize * 0.75, symbol),
                GlyphText("\uE70D", StratumTheme.CaptionSize * 0.75, symbol)
            }
        };
    }

    private static readonly DependencyProperty SpokenProperty =
        DependencyProperty.RegisterAttached(
            "Spoken", typeof(TextBlock[]), typeof(ControlBarFace));

    private static readonly DependencyProperty ScalesWithTextProperty =
        DependencyProperty.RegisterAttached(
            "ScalesWithText", typeof(bool), typeof(ControlBarFace));

    /// <summary>
    /// Secondary is read when the glyph is built, so a high-contrast switch affects only glyphs
    /// made after it.
    /// </summary>
    private static TextBlock GlyphText(string g, double size, FontFamily font) => new()
    {
        Text = g,
        FontFamily = font,
        FontSize = size,
        Foreground = Secondary,
        FontWeight = FontWeights.SemiBold,
        HorizontalAlignment = HorizontalAlignment.Center
    };

    /// <summary>Joins the non-blank pieces with ", " for the chip's
    /// screen-reader name (<see cref="AccessibleName(object)"/>).</summary>
    private sealed class JoinWords : IMultiValueConverter
    {
        public static readonly JoinWords Instance = new();

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var words = new List<string>();
            foreach (var value in values)
            {
                // Null, non-string and whitespace-only pieces are skipped, so an empty summary
                // adds no stray ", ". For example, "Tempo" and "  " become "Tempo".
                if (value is string text && text.Trim().Length > 0) words.Add(text.Trim());
            }
            return string.Join(", ", words);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>The face's glyphs.</summary>
    public static class Glyph
    {
        public const string Sliders = "\uE9E9";
        public const string Table = "\uE80A";
        public const string TextFormat = "\uE8D2";
        public const string AlignLeft = "\uE8E4";
        // Not an MDL2 glyph: drawn in the regular font.
        public const string Number = "#";
    }
}

/// <summary>
/// A hard row break: zero size, affects nothing but wrapping.
/// </summary>
public sealed class ControlBarGroupBreak : FrameworkElement
{
    public ControlBarGroupBreak()
    {
        // The zero size lets the break take up no room in a row. The row layout reads it only as a
        // wrap signal, through the Item flag.
        Width = 0;
        Height = 0;
        // The break is neither focusable nor hit-testable, so keyboard navigation and clicks pass
        // over it.
        Focusable = false;
        IsHitTestVisible = false;
    }
}

/// <summary>
/// Wrapping flow for the control bar, with control, row and group spacing,
/// honoring a <see cref="ControlBarGroupBreak"/>.
/// </summary>
public sealed class ControlBarWrapPanel : Panel
{
    public double ControlSpacing { get; set; } = 16;
    public double RowSpacing { get; set; } = 8;
    public double GroupSpacing { get; set; } = 12;

    private (List<ControlBarRowLayout.Row> Rows, List<UIElement> Children) Rows(double maxWidth, bool measure)
    {
        var children = new List<UIElement>();
        var items = new List<ControlBarRowLayout.Item>();
        foreach (UIElement child in InternalChildren)
        {
            // Collapsed children are left out of both lists, so row indices refer only to visible
            // children. The measure callback's index depends on the two lists staying in step.
            if (child.Visibility == Visibility.Collapsed) continue;
            children.Add(child);
            items.Add(new ControlBarRowLayout.Item(child is ControlBarGroupBreak));
        }
        var rows = ControlBarRowLayout.Rows(items, maxWidth, ControlSpacing, GroupSpacing,
            (index, width) =>
            {
                var child = children[index];
                // When measuring, a child is offered the width the layout gives it. Otherwise the
                // width is unbounded, so the child reports its natural width.
                child.Measure(new Size(measure ? width : double.PositiveInfinity, double.PositiveInfinity));
                return (child.DesiredSize.Width, child.DesiredSize.Height);
            });
        return (rows, children);
    }

    /// <summary>The rows' widest width, and their heights with the row spacing between them.</summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        var (rows, _) = Rows(availableSize.Width, true);
        double width = 0, height = 0;
        foreach (var row in rows)
        {
            width = Math.Max(width, row.Width);
            height += row.Height;
        }
        if (rows.Count > 1) height += RowSpacing * (rows.Count - 1);
        // Breaks and collapsed children take no room, but every child is measured once.
        foreach (UIElement child in InternalChildren)
            if (child is ControlBarGroupBreak) child.Measure(new Size(0, 0));
        return new Size(width, height);
    }

    /// <summary>Places each row's controls at their offsets, each centred in its row's height.</summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        var (rows, children) = Rows(finalSize.Width, true);
        foreach (UIElement child in InternalChildren)
            if (child is ControlBarGroupBreak) child.Arrange(new Rect(0, 0, 0, 0));
        double y = 0;
        foreach (var row in rows)
        {
            foreach (var placed in row.Items)
                children[placed.Index].Arrange(new Rect(placed.X, y, placed.Width, row.Height));
            y += row.Height + RowSpacing;
        }
        return finalSize;
    }
}
