/*
 * Builds the ribbon's flat command buttons. Make stacks an icon-font glyph over a localized
 * caption inside a transparent, borderless button, and sizes both through Scale. The two text
 * blocks are handed back so the caller can call Scale again when the interface scale changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// The ribbon's command button: a Segoe MDL2 glyph over a word, both of them ordinary text the scale reaches.
/// </summary>
internal static class IconCaptionButton
{
    /// <summary>
    /// Code points in the Segoe MDL2 Assets font, passed as Make's glyph argument; they show as
    /// icons only in that font.
    /// </summary>
    internal static class Glyph
    {
        public const string Open = "\uE838";
        public const string Save = "\uE74E";
        public const string SaveAs = "\uE792";
        public const string Record = "\uE7C8";
        public const string Check = "\uE73E";
        public const string Run = "\uE768";
        public const string Favorite = "\uE734";
        public const string FavoriteOn = "\uE735";
        public const string Table = "\uE80A";
        public const string Settings = "\uE713";
        public const string Remove = "\uE738";
        public const string Warning = "\uE7BA";
    }

    /// <summary>
    /// The two text blocks are returned so the caller can re-scale them with Scale when the interface scale
    /// changes.
    /// </summary>
    public static Button Make(string glyph, string caption, string tip,
        out TextBlock glyphText, out TextBlock captionText)
    {
        // The icon font is set on the glyph alone; the caption keeps the inherited font.
        glyphText = new TextBlock
        {
            Text = glyph,
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        captionText = new TextBlock
        {
            Text = Loc.T(caption),
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 2, 0, 0),
        };
        // Sizing here, before the button is returned, means a new button already matches the
        // current scale.
        Scale(glyphText, captionText);
        var content = new StackPanel();
        content.Children.Add(glyphText);
        content.Children.Add(captionText);
        return new Button
        {
            Content = content,
            ToolTip = Loc.T(tip),
            MinWidth = 44,
            Padding = new Thickness(4, 3, 4, 3),
            Margin = new Thickness(0, 0, 2, 0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Bottom,
        };
    }

    public static void Scale(TextBlock glyph, TextBlock caption)
    {
        // The glyph scales from a 15 base, so an interface scale of 1.5 gives 22.5; the caption
        // takes the theme's CaptionSize as it is.
        glyph.FontSize = 15 * StratumTheme.InterfaceScale;
        caption.FontSize = StratumTheme.CaptionSize;
    }
}
