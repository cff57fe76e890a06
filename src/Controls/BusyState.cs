/*
 * Builds a centred loading placeholder: a 160-wide indeterminate progress bar above a gray
 * caption. Each call returns a new element.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Theme;

namespace StratumWin.Controls;

public static class BusyState
{
    private static readonly System.Windows.Media.Brush TextBrush =
        System.Windows.Media.Brushes.Gray;

    /// <summary>Indeterminate progress + a caption, for long-running loads.</summary>
    public static UIElement Make(string message) => new StackPanel
    {
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center,
        Children =
        {
            new System.Windows.Controls.ProgressBar
            {
                // An indeterminate bar animates without needing a value. The 8-unit bottom margin
                // keeps it clear of the caption.
                IsIndeterminate = true, Width = 160,
                Height = 4, Margin = new Thickness(0, 0, 0, 8),
            },
            new TextBlock
            {
                Text = message, Foreground = TextBrush, HorizontalAlignment = HorizontalAlignment.Center,
            },
        },
    };
}
