using System.Windows;
using System.Windows.Controls;
using StratumWin.Theme;

namespace StratumWin.Onboarding;

/// <summary>
/// The welcome window's import guide: the steps from a file to a first analysis, where the user
/// stands (no data yet, or data open), and a way to hide the guide.
/// </summary>
public sealed class ImportGuideView : Border
{
    private readonly TextBlock _status;

    /// <param name="dismiss">Hides the guide for good (the welcome window's link brings it back).</param>
    /// <param name="hasUserDataset">Whether a window already shows the user's own data.</param>
    public ImportGuideView(Action dismiss, bool hasUserDataset)
    {
        Padding = new Thickness(20, 16, 20, 16);
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock
        {
            Text = Loc.T("Bring in your data"), FontSize = StratumTheme.Title2Size,
            FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 12),
        });
        foreach (var step in new[]
        {
            Loc.T("1. Choose Load data…, or drop a file on this window."),
            Loc.T("2. For a text file, check how its columns were split."),
            Loc.T("3. Pick an analysis for your table with +."),
        })
            panel.Children.Add(new TextBlock { Text = step, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
        _status = StratumTheme.Explanation("");
        _status.Margin = new Thickness(0, 10, 0, 14);
        panel.Children.Add(_status);
        var hide = new Button { Content = Loc.T("Hide the guide"), Padding = new Thickness(10, 3, 10, 3), HorizontalAlignment = HorizontalAlignment.Left };
        hide.Click += (_, _) => dismiss();
        panel.Children.Add(hide);
        Child = panel;
        Refresh(hasUserDataset);
    }

    /// <summary>Shows where the user stands now.</summary>
    public void Refresh(bool hasUserDataset)
    {
        _status.Text = hasUserDataset
            ? Loc.T("Your data is open in its own window. Load more at any time.")
            : Loc.T("No data loaded yet.");
    }
}
