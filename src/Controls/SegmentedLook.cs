using System.Windows;
using System.Windows.Media;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>Shared colours for the segmented selector.</summary>
public static class SegmentedLook
{
    /// <summary>
    /// The segment border: the system text colour in high contrast, otherwise a light grey.
    /// </summary>
    public static Brush Edge
        => SystemParameters.HighContrast ? SystemColors.ControlTextBrush : EdgeStandard;

    /// <summary>
    /// Paints one segment: the accent fill and on-accent text when selected, the unselected fill
    /// (the system control colour in high contrast) otherwise.
    /// </summary>
    public static void Apply(System.Windows.Controls.Button segment, bool selected)
    {
        bool highContrast = SystemParameters.HighContrast;
        if (selected)
        {
            segment.Background = StratumTheme.AccentFillFor(highContrast);
            segment.Foreground = StratumTheme.OnAccentTextFor(highContrast);
        }
        else
        {
            segment.Background = highContrast ? SystemColors.ControlBrush : UnselectedStandard;
            segment.Foreground = SystemColors.ControlTextBrush;
        }
    }

    /// <summary>
    /// Frozen brushes are read-only and can be shared across threads and controls without change
    /// tracking.
    /// </summary>
    private static Brush Frozen(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }

    /// <summary>
    /// Used only when high contrast is off.
    /// </summary>
    private static readonly Brush UnselectedStandard = Frozen(Color.FromRgb(236, 236, 236));
    private static readonly Brush EdgeStandard = Frozen(Color.FromRgb(203, 203, 203));
}
