/*
 * A modal consent window for the cloud reading service, built in code with every visible string
 * fetched from CloudReadingNative.Copy by key. Allow closes it with DialogResult true. Not now is
 * the cancel button, so it, Escape or closing the window leaves the result not true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>First-use consent for the cloud reading service — what is sent and where.
/// Allow sets DialogResult to true; Not now cancels.</summary>
public sealed class CloudReadingConsentDialog : Window
{
    public CloudReadingConsentDialog(Window owner)
    {
        Title = CloudReadingNative.Copy("consentTitle");
        Owner = owner;
        // The width stays at 480, and the height grows to fit the wrapped paragraphs. NoResize
        // keeps that size.
        Width = 480;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        FontFamily = new FontFamily("Segoe UI");
        // Sizes scale with InterfaceScale; for example, a scale of 1.5 turns 13 into 19.5.
        FontSize = 13 * StratumTheme.InterfaceScale;

        var root = new StackPanel { Margin = new Thickness(20) };

        root.Children.Add(new TextBlock
        {
            Text = CloudReadingNative.Copy("consentTitle"),
            FontSize = 14 * StratumTheme.InterfaceScale,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 8)
        });
        // Opacity dims the secondary lines, for example 0.6 for the closing note. The last
        // argument sets the gap below each paragraph.
        root.Children.Add(Paragraph("consentWhat", StratumTheme.SubheadlineSize, 0.75, 12));
        root.Children.Add(Paragraph("consentSentQuestion", StratumTheme.BodySize, 1.0, 8));
        root.Children.Add(Paragraph("consentSent", StratumTheme.BodySize, 1.0, 8));
        root.Children.Add(Paragraph("consentWhere", StratumTheme.BodySize, 1.0, 12));
        root.Children.Add(Paragraph("consentLater", StratumTheme.CaptionSize, 0.6, 12));

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // IsCancel lets Escape trigger this button, which closes the dialog with a non-true
        // result.
        var notNow = new Button { Content = CloudReadingNative.Copy("consentNotNow"), MinWidth = 90, IsCancel = true };
        notNow.Margin = new Thickness(0, 0, 8, 0);
        // IsDefault makes Enter choose Allow.
        var allow = new Button { Content = CloudReadingNative.Copy("consentAllow"), MinWidth = 150, IsDefault = true };
        allow.Click += (_, _) =>
        {
            DialogResult = true;
            Close();
        };
        buttons.Children.Add(notNow);
        buttons.Children.Add(allow);
        root.Children.Add(buttons);

        Content = root;
    }

    /// <summary>
    /// Wrapping lets each paragraph fill the fixed width and push the height taller instead of
    /// being cut off.
    /// </summary>
    private static TextBlock Paragraph(string name, double size, double opacity, double below) => new()
    {
        Text = CloudReadingNative.Copy(name),
        FontSize = size,
        Opacity = opacity,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 0, 0, below)
    };
}
