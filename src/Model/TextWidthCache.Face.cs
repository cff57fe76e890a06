using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace StratumWin.Model;

public sealed partial class TextWidthCache
{
    /// <summary>Measures at <paramref name="size"/> device-independent units and
    /// <paramref name="pixelsPerDip"/> (1 at 96 DPI).</summary>
    public TextWidthCache(double size = 12, double pixelsPerDip = 1)
    {
        _size = size;
        _dpi = pixelsPerDip;
    }

    /// <summary>The typeface for a family and weight, built once per pair.</summary>
    public Typeface Face(string family, bool bold)
    {
        if (!_faces.TryGetValue((family, bold), out var face))
        {
            face = new Typeface(new FontFamily(family), FontStyles.Normal,
                bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
            _faces[(family, bold)] = face;
        }
        return face;
    }

    /// <summary>The width of <paramref name="text"/>, trailing spaces included, measured once per
    /// (family, bold, text).</summary>
    public double Width(string text, string family, bool bold)
    {
        if (!_widths.TryGetValue((family, bold, text), out var width))
        {
            width = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                Face(family, bold), _size, Brushes.Black, _dpi).WidthIncludingTrailingWhitespace;
            _widths[(family, bold, text)] = width;
        }
        return width;
    }
}
