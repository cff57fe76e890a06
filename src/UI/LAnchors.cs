/*
 * Builds the shared WPF pieces for the license dialogs: a centered header with icon, app name and
 * localized descriptor, three button styles, a wrapping centered note, and localized labels for
 * license editions and checkout intents. Each factory returns a newly built element on every call,
 * so callers can place it in any visual tree. Every font size is multiplied by
 * StratumTheme.InterfaceScale, so text follows the interface scale. OpenUrl hands a link to the
 * operating system shell.
 */
using StratumWin.Licensing;
using StratumWin.Localization;
using StratumWin.Model;
using StratumWin.Theme;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;

namespace StratumWin.UI;

/// <summary>
/// Shared visual anchors for the license dialogs (logo header, buttons, colors).
/// </summary>
internal static class LAnchors
{
    /// <summary>
    /// These brushes are created once and shared by every element built here and by any caller that
    /// reads them.
    /// </summary>
    public static readonly Brush SecondaryText = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
    public static readonly Brush DangerText = new SolidColorBrush(Color.FromRgb(0xD0, 0x3A, 0x2E));
    public static readonly Brush SuccessText = new SolidColorBrush(Color.FromRgb(0x2A, 0x9A, 0x4A));

    /// <summary>The two-line app logo block (icon, name, descriptor).</summary>
    public static FrameworkElement AppHeader(string descriptorKey = "Statistical Analysis")
    {
        // The panel stacks its children top to bottom: the 72 by 72 icon, the bold app name, then
        // the descriptor.
        var panel = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
        var icon = new System.Windows.Controls.Image
        {
            Source = AppInfo.AppIcon(),
            Width = 72,
            Height = 72,
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                BlurRadius = 10,
                ShadowDepth = 3,
                Opacity = 0.18,
                Direction = 270
            }
        };
        panel.Children.Add(icon);
        // The app name is shown as is, not passed through Loc.T. At an interface scale of 1.25,
        // the 24-point base size becomes 30.
        panel.Children.Add(new TextBlock
        {
            Text = Strings.AppName,
            FontSize = 24 * StratumTheme.InterfaceScale,
            FontWeight = FontWeights.Bold,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new Thickness(0, 8, 0, 0)
        });
        // descriptorKey is a localization key. The default "Statistical Analysis" is also looked
        // up through Loc.T, not shown directly.
        panel.Children.Add(new TextBlock
        {
            Text = Loc.T(descriptorKey),
            FontSize = 13 * StratumTheme.InterfaceScale,
            Foreground = SecondaryText,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new Thickness(0, 2, 0, 0)
        });
        return panel;
    }

    /// <summary>
    /// Accent-filled, borderless button with a hand cursor, meant for the main action. Its label is
    /// Loc.T(labelKey).
    /// </summary>
    public static Button PrimaryButton(string labelKey)
    {
        var b = new Button { Content = Loc.T(labelKey) };
        b.Background = StratumTheme.AccentFill;
        b.Foreground = StratumTheme.OnAccentText;
        b.FontSize = 13 * StratumTheme.InterfaceScale;
        b.FontWeight = FontWeights.SemiBold;
        b.Padding = new Thickness(14, 6, 14, 6);
        b.BorderThickness = new Thickness(0);
        b.Cursor = System.Windows.Input.Cursors.Hand;
        return b;
    }

    /// <summary>
    /// Keeps the default button background and border and sets only font size and padding. The
    /// padding of 12 by 5 is slightly smaller than the primary button's 14 by 6.
    /// </summary>
    public static Button SecondaryButton(string labelKey)
    {
        var b = new Button { Content = Loc.T(labelKey) };
        b.FontSize = 13 * StratumTheme.InterfaceScale;
        b.Padding = new Thickness(12, 5, 12, 5);
        return b;
    }

    /// <summary>
    /// Transparent background, no border and no padding leave only accent-colored text, so the
    /// button reads as a link.
    /// </summary>
    public static Button LinkButton(string labelKey)
    {
        var b = new Button { Content = Loc.T(labelKey) };
        b.Foreground = StratumTheme.AccentText;
        b.FontSize = 13 * StratumTheme.InterfaceScale;
        b.Background = System.Windows.Media.Brushes.Transparent;
        b.BorderThickness = new Thickness(0);
        b.Padding = new Thickness(0);
        b.Cursor = System.Windows.Input.Cursors.Hand;
        return b;
    }

    /// <summary>Small secondary note, centered, consistent with the hint text.</summary>
    public static TextBlock Note(string text, double size = 13)
        => new() { Text = text, FontSize = size * StratumTheme.InterfaceScale, Foreground = SecondaryText, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };

    /// <summary>
    /// Standard, Professional and Premium get their own short labels. Any other value falls to the
    /// free label.
    /// </summary>
    public static string EditionLabel(LicenseEdition e) => e switch
    {
        LicenseEdition.Standard => Loc.T(Strings.LicVariantStdShort),
        LicenseEdition.Professional => Loc.T(Strings.LicVariantProShort),
        LicenseEdition.Premium => Loc.T(Strings.LicVariantPreShort),
        _ => Loc.T(Strings.LicVariantFreeShort)
    };

    /// <summary>Customer-facing label for a coarse checkout intent.</summary>
    public static string IntentLabel(CheckoutIntent intent) => intent switch
    {
        CheckoutIntent.NewStandard => Loc.T(Strings.LicIntentNewStandard),
        CheckoutIntent.RenewStandard => Loc.T(Strings.LicIntentRenewStandard),
        CheckoutIntent.NewPro => Loc.T(Strings.LicIntentNewPro),
        CheckoutIntent.RenewPro => Loc.T(Strings.LicIntentRenewPro),
        CheckoutIntent.UpgradeToPro => Loc.T(Strings.LicIntentRenewPro),
        CheckoutIntent.NewPremium => Loc.T(Strings.LicIntentNewPremium),
        CheckoutIntent.RenewPremium => Loc.T(Strings.LicIntentRenewPremium),
        CheckoutIntent.UpgradeToPremium or CheckoutIntent.UpgradeProToPremium =>
            Loc.T(Strings.LicIntentUpgradePremium),
        CheckoutIntent.ProStandardUpgrade or CheckoutIntent.ProProUpgrade =>
            Loc.T(Strings.LicIntentMigrateUpgradePro),
        _ => Loc.T(Strings.LicIntentMigratePro)
    };

    /// <summary>
    /// Any failure to start the shell is caught and ignored, so the caller gets no signal when the
    /// link cannot be opened.
    /// </summary>
    public static void OpenUrl(string url)
    {
        try
        {
            // UseShellExecute = true lets the shell pick the default handler for the URL, such as
            // the browser. Without it, Process.Start would try to run the URL as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch
        {
        }
    }
}
