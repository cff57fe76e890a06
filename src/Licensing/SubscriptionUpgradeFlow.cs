/*
 * Runs the switch from a trial to a paid subscription and asks the user to confirm it. StartAsync
 * calls the manager's CreatePortalSwitch, then awaits its checkout reset, passing a callback that
 * opens the returned URL in the browser and reports a localized status line. The caller gets back
 * the URL and whether it was opened. Confirm builds a modal WPF dialog in code and returns true
 * only when its confirm button is clicked.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Storage;
using StratumWin.Theme;

namespace StratumWin.Licensing;

internal static class SubscriptionUpgradeFlow
{
    /// <summary>
    /// One shared grey brush for the dialog's secondary body text.
    /// </summary>
    private static readonly Brush MutedBrush = new SolidColorBrush(
        Color.FromRgb(0x88, 0x88, 0x88));

    public static async Task<(string Url, bool Opened)> StartAsync(
        LicenseManager manager,
        Action<string> reportStatus)
    {
        manager.CreatePortalSwitch();
        // The browser launch and status report happen only when the manager invokes this callback
        // with a URL.
        SubscriptionUpgradeOutcome outcome = await manager.ResetTrialCheckoutAndCreateSwitchAsync(url =>
        {
            UiHelpers.OpenInBrowser(url);
            reportStatus(Loc.T(LocKeys.CheckoutOpenedInBrowser));
        });
        return (outcome.Url, outcome.Opened);
    }

    public static bool Confirm(Window owner)
    {
        Window dialog = new Window
        {
            Title = CacheFileHelpers.AppDataFolderName,
            Owner = owner,
            Width = 420,
            SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            Background = Brushes.White,
            FontFamily = new FontFamily(StratumTheme.FontFamilyName),
        };

        StackPanel root = new StackPanel { Margin = new Thickness(24) };
        root.Children.Add(new TextBlock
        {
            Text = Loc.T(LocKeys.SwitchConfirmHeading),
            FontSize = 16 * StratumTheme.InterfaceScale,
            FontWeight = FontWeights.Bold,
            TextWrapping = TextWrapping.Wrap,
        });
        root.Children.Add(new TextBlock
        {
            Text = Loc.T(LocKeys.SwitchConfirmBody),
            FontSize = 13 * StratumTheme.InterfaceScale,
            Foreground = MutedBrush,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 6, 0, 0),
        });

        StackPanel buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 16, 0, 0),
        };
        Button cancel = UiHelpers.SecondaryButton(LocKeys.Cancel);
        // IsCancel lets Escape close the dialog as a cancel, the same as clicking the button.
        cancel.IsCancel = true;
        cancel.Click += (_, _) => dialog.DialogResult = false;
        Button confirm = UiHelpers.PrimaryButton(LocKeys.SwitchConfirmAction);
        confirm.Margin = new Thickness(8, 0, 0, 0);
        // Setting DialogResult closes the modal window and supplies ShowDialog's return value.
        confirm.Click += (_, _) => dialog.DialogResult = true;
        buttons.Children.Add(cancel);
        buttons.Children.Add(confirm);
        root.Children.Add(buttons);

        dialog.Content = root;
        // A null result is treated as declined, so the caller always gets a plain bool.
        return dialog.ShowDialog() ?? false;
    }
}
