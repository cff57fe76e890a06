using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Theme;

namespace StratumWin.Licensing;

/// <summary>The licensing windows' text, buttons and brushes. Labels and keys go through <see cref="Loc.T(string)"/>.</summary>
internal static class Theming
{
    public static readonly Brush MediumLight = StratumTheme.SecondaryText;
    public static readonly Brush ErrorText = Frozen(Color.FromRgb(0xD0, 0x3A, 0x2E));

    internal static Brush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    /// <summary>Centred, wrapping text, already localized.</summary>
    public static TextBlock Label(string text, double size) => new()
    {
        Text = text,
        FontSize = size * StratumTheme.InterfaceScale,
        TextWrapping = TextWrapping.Wrap,
        TextAlignment = TextAlignment.Center,
    };

    public static TextBlock Heading(string key) => new()
    {
        Text = Loc.T(key),
        FontSize = 20 * StratumTheme.InterfaceScale,
        FontWeight = FontWeights.Bold,
        TextWrapping = TextWrapping.Wrap,
    };

    /// <summary>Each call builds a new button, so one instance never sits in two trees.</summary>
    public static Button Primary(string key)
    {
        var b = new Button { Content = Loc.T(key) };
        b.Background = StratumTheme.AccentFill;
        b.Foreground = StratumTheme.OnAccentText;
        b.FontSize = 13 * StratumTheme.InterfaceScale;
        b.FontWeight = FontWeights.SemiBold;
        b.Padding = new Thickness(14, 6, 14, 6);
        b.BorderThickness = new Thickness(0);
        b.Cursor = System.Windows.Input.Cursors.Hand;
        return b;
    }

    public static Button Secondary(string key)
    {
        var b = new Button { Content = Loc.T(key) };
        b.FontSize = 13 * StratumTheme.InterfaceScale;
        b.Padding = new Thickness(12, 5, 12, 5);
        return b;
    }

    /// <summary>A button that reads as a link: accent text, no background, border or padding.</summary>
    public static Button Link(string key)
    {
        var b = new Button { Content = Loc.T(key) };
        b.Foreground = StratumTheme.AccentText;
        b.FontSize = 13 * StratumTheme.InterfaceScale;
        b.Background = Brushes.Transparent;
        b.BorderThickness = new Thickness(0);
        b.Padding = new Thickness(0);
        b.Cursor = System.Windows.Input.Cursors.Hand;
        return b;
    }

    public static void OpenUrl(string url) => LicensingBrowser.Open(url);
}

/// <summary>The purchase dialog's text, buttons, brushes and intent labels.</summary>
internal static class Ui
{
    public static readonly Brush Red = Theming.ErrorText;
    public static readonly Brush Green = Theming.Frozen(Color.FromRgb(0x2A, 0x9A, 0x4A));
    public static readonly Brush Lime = Theming.Frozen(Color.FromRgb(0x7A, 0xB8, 0x2E));

    /// <summary>Centred, wrapping text, already localized.</summary>
    public static TextBlock Text(string text, double size) => Theming.Label(text, size);

    /// <summary>A filled button.</summary>
    public static Button Solid(string key) => Theming.Primary(key);

    /// <summary>A plain button.</summary>
    public static Button Button(string key) => Theming.Secondary(key);

    /// <summary>The purchase button's label for an intent.</summary>
    public static string IntentLabelKey(CheckoutIntent intent) => intent switch
    {
        CheckoutIntent.NewStandard => "Buy Standard",
        CheckoutIntent.NewPro => "Buy Pro",
        CheckoutIntent.TrialToStandard => "Keep Stratum: Standard",
        CheckoutIntent.TrialToPro => "Keep Stratum: Pro",
        CheckoutIntent.StandardToPro => "Upgrade to Pro",
        CheckoutIntent.RenewStandard => "Renew Standard",
        CheckoutIntent.RenewPro => "Renew Pro",
        CheckoutIntent.NewStandardAnnual => "Subscribe to Standard (yearly)",
        CheckoutIntent.NewProAnnual => "Subscribe to Pro (yearly)",
        CheckoutIntent.TrialToStandardAnnual => "Keep Stratum: Standard (yearly)",
        CheckoutIntent.TrialToProAnnual => "Keep Stratum: Pro (yearly)",
        _ => "Buy Stratum…",
    };
}

/// <summary>The account panel's dark-blue action buttons.</summary>
internal static class NavyButtons
{
    private static readonly Brush NavyFill = Theming.Frozen(Color.FromRgb(0x1F, 0x3A, 0x5F));

    public static Button Navy(string key) => new()
    {
        Content = Loc.T(key),
        Background = NavyFill,
        Foreground = Brushes.White,
        FontSize = 13 * StratumTheme.InterfaceScale,
        Padding = new Thickness(12, 5, 12, 5),
        Margin = new Thickness(0, 6, 0, 0),
        BorderThickness = new Thickness(0),
        Cursor = System.Windows.Input.Cursors.Hand,
    };
}

/// <summary>Shell helpers of the account panel.</summary>
internal static class Win32Helper
{
    /// <summary>A value as the panel shows it: null reads as empty.</summary>
    public static string Esc(string? text) => text ?? string.Empty;

    public static void OpenUrl(string url) => LicensingBrowser.Open(url);
}

/// <summary>The interface font of the licensing windows.</summary>
internal static class FontPick
{
    public const string Ui = "Segoe UI Variable Text, Segoe UI, Arial";
}
