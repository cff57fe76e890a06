using System.Globalization;
using System.Windows.Media;
using StratumWin.Theme;

namespace StratumWin;

/// <summary>The look of a section heading in the window's lists: small, semibold, grey capitals.</summary>
internal static class SectionHeading
{
    private static readonly Brush HeadingBrush = Freeze(new SolidColorBrush(Color.FromRgb(0x80, 0x80, 0x80)));

    /// <summary>The heading's text: the title in capitals of the interface's culture.</summary>
    public static string Text(string title) => (title ?? "").ToUpper(CultureInfo.CurrentUICulture);

    public static double FontSize => StratumTheme.SubheadlineSize;

    public static Brush Brush => HeadingBrush;

    private static Brush Freeze(Brush b)
    {
        b.Freeze();
        return b;
    }
}
