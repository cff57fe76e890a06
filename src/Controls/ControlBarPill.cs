using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// What a control-bar button looks like: a faint black wash at rest, a little deeper on hover and
/// deeper again on press, with round ends. Reads Windows' High Contrast instead, so a contrast theme
/// still chooses the colours; the shape stays.
/// </summary>
public static partial class ControlBarPill
{
    private sealed record Palette(Brush Fill, Brush FillHover, Brush FillPressed, Brush Accent, Brush AccentHover, Brush OnText, Brush? Text, Brush? Border, double BorderWidth);

    // the pale grey washes and the theme's accent; no text or border colour of its own
    private static readonly Palette Standard = new(
        Frozen(Color.FromArgb(0x0F, 0, 0, 0)), Frozen(Color.FromArgb(0x17, 0, 0, 0)), Frozen(Color.FromArgb(0x24, 0, 0, 0)),
        StratumTheme.AccentFillFor(false), StratumTheme.AccentPressedFillFor(false), StratumTheme.OnAccentTextFor(false),
        Text: null, Border: null, BorderWidth: 0);

    /// <summary>
    /// Built afresh on each call instead of cached, so system brushes are read at the moment a
    /// button is styled.
    /// </summary>
    private static Palette HighContrast() => new(
        SystemColors.ControlBrush, SystemColors.HighlightBrush, SystemColors.HighlightBrush,
        StratumTheme.AccentFillFor(true), StratumTheme.AccentPressedFillFor(true), StratumTheme.OnAccentTextFor(true),
        SystemColors.ControlTextBrush, SystemColors.ControlTextBrush, 1);

    /// <summary>What the pill reads on right now — the standard washes, or the system's colours in a High Contrast theme.</summary>
    private static Palette Current => SystemParameters.HighContrast ? HighContrast() : Standard;

    /// <summary>Applies the pill to a button. On a <see cref="ToggleButton"/> the checked state also
    /// shows the pressed tint, or the accent when <paramref name="icon"/> is set.</summary>
    public static T Apply<T>(T button, bool icon = false) where T : ButtonBase
    {
        // The palette is read once, when Apply runs; a button styled before a High Contrast switch
        // keeps the old look until Apply runs again.
        Palette pal = Current;
        Type target = button is ToggleButton ? typeof(ToggleButton) : typeof(Button);
        Control control = button;
        // A plain Button target would fail on the IsChecked triggers, so the ToggleButton check
        // picks the template's target type.
        control.Template = TemplateFor(pal, target, icon && button is ToggleButton);
        control.Background = pal.Fill;
        if (pal.Text != null) control.Foreground = pal.Text;
        // Standard sets the border to null with width 0, which clears any border the button had.
        control.BorderBrush = pal.Border;
        control.BorderThickness = new Thickness(pal.BorderWidth);
        control.Padding = Padding;
        control.Cursor = Cursors.Arrow;                                 // the Windows pointing finger would say this is a link; it's a button
        if (ControlBarFace.AccessibleName(button.Content) is { } labelled)
            BindingOperations.SetBinding(button, AutomationProperties.NameProperty, labelled);   // a glyph in the label never spells its name to UIA; the words feed it
        return button;
    }

    /// <summary>Every pill pads alike — the standard 11-by-3 of a control-bar button.</summary>
    public static Thickness Padding { get; } = new(11, 3, 11, 3);

    /// <summary><para>A template for the target type, plus whether its checked state is the accent.</para>
    /// <para>Hover, checked and pressed each set the border's background through a trigger of their own;
    /// a disabled button fades. Where the palette has no text colour, the triggers leave the foreground
    /// alone.</para></summary>
    private static ControlTemplate Template(Palette p, Type target, bool accent)
    {
        var template = new ControlTemplate(target);
        // The name "bd" is what the background setters in the triggers target; renaming it here
        // breaks every state tint.
        var border = new FrameworkElementFactory(typeof(Border), "bd");
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        border.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
        // half the height, whatever it is — a pill either way, off the live height
        border.SetBinding(Border.CornerRadiusProperty, new Binding(nameof(FrameworkElement.ActualHeight)) { RelativeSource = RelativeSource.Self, Converter = HalfHeight.Instance });

        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(ContentPresenter.HorizontalAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
        content.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
        // Access keys are off, so an underscore in a label shows as typed instead of marking a
        // mnemonic.
        content.SetValue(ContentPresenter.RecognizesAccessKeyProperty, false);
        border.AppendChild(content);
        template.VisualTree = border;

        // OnText is only used for hover and press when the palette names a text colour, so the
        // standard palette's triggers never recolour the content.
        Brush? onText = p.Text == null ? null : p.OnText;   // no text colour in the palette: the foreground stays the theme's
        template.Triggers.Add(Set(UIElement.IsMouseOverProperty, true, p.FillHover, onText));
        if (target == typeof(ToggleButton))
            if (accent)
            {
                // The accent foreground setter is added even when the palette has no text colour,
                // so checked accent buttons always switch to the on-accent text.
                template.Triggers.Add(new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true, Setters = { new Setter(Control.BackgroundProperty, p.Accent, "bd"), new Setter(Control.ForegroundProperty, p.OnText) } });
                // The MultiTrigger comes after the plain checked trigger so, on a checked button
                // under the mouse, its AccentHover wins over both Accent and the plain hover fill.
                template.Triggers.Add(new MultiTrigger { Conditions = { new System.Windows.Condition(ToggleButton.IsCheckedProperty, true), new System.Windows.Condition(UIElement.IsMouseOverProperty, true) }, Setters = { new Setter(Control.BackgroundProperty, p.AccentHover, "bd") } });
            }
            else template.Triggers.Add(Set(ToggleButton.IsCheckedProperty, true, p.FillPressed, onText));
        // Press is added after hover and checked so it wins when they overlap; with accent set it
        // uses AccentHover. Only ToggleButtons can reach this with accent set, because Apply
        // passes false otherwise.
        template.Triggers.Add(Set(ButtonBase.IsPressedProperty, true, accent ? p.AccentHover : p.FillPressed, onText));
        // The disabled fade is opacity only and leaves the fill and foreground of whatever other
        // trigger applies.
        var disabled = new Trigger { Property = UIElement.IsEnabledProperty, Value = false, Setters = { new Setter(UIElement.OpacityProperty, 0.45) } };
        template.Triggers.Add(disabled);
        return template;
    }

    private static Trigger Set(DependencyProperty p, object value, Brush fill, Brush? text)
    {
        var trigger = new Trigger { Property = p, Value = value, Setters = { new Setter(Control.BackgroundProperty, fill, "bd") } };
        if (text != null) trigger.Setters.Add(new Setter(Control.ForegroundProperty, text));
        return trigger;
    }

    /// <summary>Templates of the standard palette, one per target type and accent flavour.</summary>
    private static readonly Dictionary<(Type Target, bool Accent), ControlTemplate> StandardTemplates = new();

    /// <summary>The template for a palette: the standard palette's are built once and shared, a High
    /// Contrast palette's are built afresh so they carry the system colours of the moment.</summary>
    private static ControlTemplate TemplateFor(Palette p, Type target, bool accent)
    {
        if (!ReferenceEquals(p, Standard)) return Template(p, target, accent);
        if (!StandardTemplates.TryGetValue((target, accent), out var template))
        {
            template = Template(p, target, accent);
            template.Seal();
            StandardTemplates[(target, accent)] = template;
        }
        return template;
    }

    private static Brush Frozen(Color c)
    {
        var brush = new SolidColorBrush(c);
        brush.Freeze();
        return brush;
    }

    /// <summary>Converts an element's height to half of it, so the ends come out round on a pill. A non-positive height (the template unmeasured) takes no radius.</summary>
    private sealed class HalfHeight : IValueConverter
    {
        /// <summary>
        /// The converter holds no state, so every template shares one instance.
        /// </summary>
        public static readonly HalfHeight Instance = new();
        public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
            => new CornerRadius(value is double h && h > 0 ? h / 2 : 0);
        /// <summary>
        /// Only the one-way height-to-radius binding uses this converter.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }
}
