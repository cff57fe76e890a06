using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Charts;

/// <summary>
/// A section heading that occupies a whole grid row by itself.
/// </summary>
public sealed class GalleryHeading
{
    public bool Italic;
    private const double PadTop = 10, PadSide = 16, PadBottom = 4;

    /// <summary>A new, collapsed heading bar with centred text.</summary>
    public static TextBlock NewBar() => new()
    {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        TextAlignment = TextAlignment.Center,
        Margin = new Thickness(PadSide, PadTop, PadSide, PadBottom),
        Visibility = Visibility.Collapsed,
    };

    /// <summary>The bar's text span when the full bar width is available:
    /// inset by the side padding. Width is the only input.</summary>
    public static (double Target, double Width) FullWidthSpan(double width)
        => (PadSide, width - PadSide);

    /// <summary>The bar's height: none without text, otherwise the top
    /// padding, the font size and 4 more.</summary>
    public float Height => Text.Length == 0 ? 0
        : (float)(PadTop + FontSize + 4);

    public string Text = "";
    public double FontSize = 18;
    public string Weight = "bold";
    public System.Windows.Media.Color Color = System.Windows.Media.Colors.Black;
    public string Align = "center";
}
