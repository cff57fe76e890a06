using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SkiaSharp;
using StratumWin.Theme;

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

    /// <summary>Shows <paramref name="model"/> on a heading bar; no model, or one without text,
    /// collapses the bar.</summary>
    public static void Apply(TextBlock bar, GalleryHeading? model)
    {
        if (model is null || model.Text.Length == 0)
        {
            bar.Text = "";
            bar.Visibility = Visibility.Collapsed;
            return;
        }
        bar.Text = model.Text;
        bar.FontSize = model.FontSize;
        bar.FontWeight = StratumTheme.WpfWeightFor(model.Weight);
        bar.FontStyle = model.Italic ? FontStyles.Italic : FontStyles.Normal;
        bar.Foreground = new SolidColorBrush(model.Color);
        bar.TextAlignment = model.Align switch
        {
            "left" => TextAlignment.Left,
            "right" => TextAlignment.Right,
            _ => TextAlignment.Center,
        };
        bar.Visibility = Visibility.Visible;
    }

    /// <summary>Draws the heading across the top of a page <paramref name="width"/> wide and
    /// returns its <see cref="Height"/>.</summary>
    internal float Draw(SKCanvas canvas, float width)
    {
        if (Text.Length == 0) return 0;
        using var paint = new SKPaint
        {
            Color = new SKColor(Color.R, Color.G, Color.B, Color.A),
            IsAntialias = true,
            TextSize = (float)FontSize,
            Typeface = StratumTheme.TypefaceFor(Weight, Italic),
            TextAlign = Align switch { "left" => SKTextAlign.Left, "right" => SKTextAlign.Right, _ => SKTextAlign.Center },
        };
        float x = Align switch { "left" => (float)PadSide, "right" => width - (float)PadSide, _ => width / 2 };
        canvas.DrawText(Text, x, (float)(PadTop + FontSize), paint);
        return Height;
    }
}
