using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// An information button and the explanation it opens, placed beside a label or at the far edge of a row.
/// </summary>
public static partial class InfoButton
{
    /// <summary>The circled i the button shows.</summary>
    public const string Glyph = "\uE946";

    /// <summary>Just the button: substituted as a panel row's whole value cell.</summary>
    public static ToggleButton Make(string text, string? title = null, bool caption = false)
        => Make(new[] { text }, title, caption);

    /// <summary>
    /// The button and the popover it opens: the title, if any, over the paragraphs. A click within the
    /// reopen guard of the last dismissal leaves it shut.
    /// </summary>
    public static ToggleButton Make(string[] texts, string? title = null, bool caption = false)
    {
        var paragraphs = InfoDisclosure.Paragraphs(texts);
        var button = new ToggleButton
        {
            Content = new TextBlock
            {
                Text = Glyph,
                FontFamily = GlyphFont,
                FontSize = caption ? StratumTheme.CaptionSize : StratumTheme.BodySize,
                VerticalAlignment = VerticalAlignment.Center,
            },
            Template = FlatTemplate(),
            Padding = new Thickness(2, 0, 2, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = StratumTheme.SecondaryText,
        };
        System.Windows.Automation.AutomationProperties.SetName(button, InfoDisclosure.AccessibleText(title, paragraphs));

        var body = new StackPanel();
        if (!string.IsNullOrWhiteSpace(title))
            body.Children.Add(new TextBlock
            {
                Text = title!.Trim(),
                FontWeight = FontWeights.SemiBold,
                FontSize = StratumTheme.BodySize,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, StratumSpacingTight),
            });
        for (int i = 0; i < paragraphs.Count; i++)
            body.Children.Add(new TextBlock
            {
                Text = paragraphs[i],
                FontSize = StratumTheme.BodySize,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, i == 0 ? 0 : StratumSpacingItem, 0, 0),
            });
        var popup = new OwnedPopup
        {
            PlacementTarget = button,
            Placement = PlacementMode.Bottom,
            StaysOpen = false,
            AllowsTransparency = true,
            Child = new Border
            {
                Width = InfoDisclosure.PopoverWidth(300, StratumTheme.InterfaceScale),
                Background = new SolidColorBrush(StratumTheme.WindowBackground),
                BorderBrush = new SolidColorBrush(StratumTheme.Separator),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(StratumSpacingInset),
                Child = body,
            },
        };
        int? lastClosed = null;
        button.Checked += (_, _) =>
        {
            if (!InfoDisclosure.ShouldOpen(Environment.TickCount, lastClosed)) { button.IsChecked = false; return; }
            popup.IsOpen = true;
        };
        button.Unchecked += (_, _) => popup.IsOpen = false;
        popup.Closed += (_, _) => { lastClosed = Environment.TickCount; button.IsChecked = false; };
        return button;
    }

    /// <summary>
    /// The label with the button beside it. The wrapper takes over the label's margin, alignment and visibility.
    /// </summary>
    public static UIElement Beside(UIElement label, string text, string? title = null, bool caption = false)
        => Beside(label, new[] { text }, title, caption);

    /// <summary>One button, several paragraphs. Skips the texts that collapsed to nothing.</summary>
    public static UIElement Beside(UIElement label, string[] texts, string? title = null, bool caption = false)
    {
        // With no usable text the label is returned unchanged and no button is made.
        if (!InfoDisclosure.HasText(texts))
            return label;

        var button = Make(texts, title, caption);
        // A text block IS one block: the inline run keeps the button where the word ends and wraps with the rest
        // of the sentence, where a panel beside it would pin it to the first line beneath a long label.
        if (label is TextBlock block)
        {
            // The space keeps the button from touching the last word.
            block.Inlines.Add(new Run(" "));
            block.Inlines.Add(new InlineUIContainer(button) { BaselineAlignment = BaselineAlignment.Center });
            return block;
        }
        var wrapper = new StackPanel { Orientation = Orientation.Horizontal };
        // Adopt runs before the label is added so the label's margin moves to the wrapper instead
        // of being applied twice.
        Adopt(wrapper, label);
        wrapper.Children.Add(label);
        // The button's margin is set here because the inline path above uses a space instead.
        button.Margin = new Thickness(StratumSpacingTight, 0, 0, 0);
        wrapper.Children.Add(button);
        return wrapper;
    }

    /// <summary>
    /// The button at the row's far edge while the row's own content keeps its full share — for a row whose
    /// content is a value cell sized by the content, where a plain sibling would press the button against it.
    /// </summary>
    public static UIElement Trailing(UIElement row, string text, string? title = null)
        => Trailing(row, new[] { text }, title);

    /// <inheritdoc cref="Trailing(UIElement, string, string?)"/>
    public static UIElement Trailing(UIElement row, string[] texts, string? title = null)
    {
        if (!InfoDisclosure.HasText(texts))
            return row;

        var wrapper = new Grid();
        // Star first, so the row takes all the width the button leaves.
        wrapper.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Auto width keeps the button at its natural size at the far edge.
        wrapper.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Adopt(wrapper, row);
        wrapper.Children.Add(row);
        var button = Make(texts, title);
        button.Margin = new Thickness(StratumSpacingTight, 0, 0, 0);
        // The row stays in column 0 by default; only the button is moved.
        Grid.SetColumn(button, 1);
        wrapper.Children.Add(button);
        return wrapper;
    }

    /// <summary>
    /// The wrapper takes over the inner element's margin and alignment, so the indent that makes a label part of
    /// its section survives the wrapper, and it follows the inner element's visibility.
    /// </summary>
    private static void Adopt(FrameworkElement wrapper, UIElement inner)
    {
        if (inner is FrameworkElement fe)
        {
            wrapper.Margin = fe.Margin;
            // The inner margin is cleared so the indent is not applied twice.
            fe.Margin = new Thickness(0);
            wrapper.HorizontalAlignment = fe.HorizontalAlignment;
            wrapper.VerticalAlignment = fe.VerticalAlignment;
        }
        // A one-way binding to the inner element, so hiding the label or row also hides the
        // wrapper and its button.
        wrapper.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = inner });
    }

    private static double StratumSpacingTight => EngineConstants.Spacing.Tight;

    private static double StratumSpacingItem => EngineConstants.Spacing.Item;

    private static double StratumSpacingInset => EngineConstants.Spacing.Inset;

    /// <summary>
    /// The flat toggle face: transparent at rest, the accent when checked or keyboard-focused.
    /// </summary>
    private static ControlTemplate FlatTemplate()
    {
        var template = new ControlTemplate(typeof(ToggleButton));
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        var face = new FrameworkElementFactory(typeof(ContentPresenter));
        face.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        border.AppendChild(face);
        template.VisualTree = border;

        var accent = new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true };
        // Checked and keyboard-focused set the same accent foreground, so when both apply the
        // result is the same.
        accent.Setters.Add(new Setter(Control.ForegroundProperty, new System.Windows.Media.SolidColorBrush(StratumTheme.Accent)));
        template.Triggers.Add(accent);
        var focused = new Trigger { Property = UIElement.IsKeyboardFocusedProperty, Value = true };
        focused.Setters.Add(new Setter(Control.ForegroundProperty, new System.Windows.Media.SolidColorBrush(StratumTheme.Accent)));
        template.Triggers.Add(focused);
        return template;
    }

    private static readonly FontFamily GlyphFont = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets");
}
