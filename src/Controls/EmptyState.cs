using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Theme;

namespace StratumWin.Controls
{
    /// <summary>
    /// The guided "what goes here" empty state, shown in place of an empty list.
    /// Replaces blank panels with an icon, a message and an action. Translatable
    /// via Loc.T.
    /// </summary>
    public static class EmptyState
    {
        private static readonly Brush TextBrush = new SolidColorBrush(Color.FromRgb(128, 128, 128));

        /// <summary>
        /// Freezing makes the shared static brush immutable, so every panel built here can reuse it
        /// from any thread and WPF does no change tracking on it.
        /// </summary>
        static EmptyState() { TextBrush.Freeze(); }

        /// <summary>Builds a centred icon + title + message panel. Returns a UIElement to assign to a list's Content.</summary>
        public static UIElement Make(string message)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(24, 0, 24, 0)
            };
            // The icon is dimmed and spaced 8 units above the title so the text stays the visual
            // focus.
            var glyph = AnalysisGlyphs.Icon("emptyState", 34);
            glyph.HorizontalAlignment = HorizontalAlignment.Center;
            glyph.Margin = new Thickness(0, 0, 0, 8);
            glyph.Opacity = 0.45;
            panel.Children.Add(glyph);
            panel.Children.Add(new TextBlock
            {
                Text = Loc.T("No data"),
                FontSize = StratumTheme.Title2Size,
                FontWeight = FontWeights.Bold,
                Foreground = TextBrush,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 8)
            });
            // A null or empty message adds no second text block, leaving only the icon and the "No
            // data" title.
            if (!string.IsNullOrEmpty(message))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = message,
                    FontSize = StratumTheme.SubheadlineSize,
                    Foreground = TextBrush,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 420
                });
            }
            return panel;
        }

        /// <summary>Builds an empty state with a primary action button beneath the message.</summary>
        public static UIElement Make(string message, string actionLabel, System.Action onAction, string? tooltip = null)
        {
            // This cast holds because the one-argument overload always returns a StackPanel. The
            // button is appended after the title and message, so it always sits last in the
            // column.
            var panel = (StackPanel)Make(message);
            // IsDefault lets Enter activate this button while its window is active.
            var btn = new Button
            {
                Content = actionLabel,
                Padding = new Thickness(14, 5, 14, 5),
                Margin = new Thickness(0, 14, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                IsDefault = true,
            };
            if (!string.IsNullOrEmpty(tooltip)) btn.ToolTip = tooltip;
            // onAction is invoked with no null check, so callers must pass a non-null delegate.
            btn.Click += (_, __) => onAction();
            panel.Children.Add(btn);
            return panel;
        }
    }
}
