/*
 * Builds the EULA consent form and a separate read-only window showing the bundled EULA, and
 * handles closing the gate. Window_Closing cancels any close of a non-dismissible gate until
 * DismissGateWindow has set _allowClose. Window_Closed commits trial consent state and
 * unsubscribes Render from StateChanged, so manager updates stop reaching a closed window.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Web.WebView2.Wpf;
using StratumWin.Theme;

namespace StratumWin.Licensing;

/// <summary>Single-purpose gate-local forms.</summary>
public sealed partial class LicenseGateWindow
{
    /// <summary>
    /// The local eulaOptIn is captured by the checkbox handlers and by the agree handler.
    /// AgreeToCurrentEulaAsync therefore receives whatever marketingOptOut last held, starting from
    /// the regional default.
    /// </summary>
    private FrameworkElement eulaConsentForm()
    {
        var document = _m.PendingEula;
        bool eulaBusy = false;
        bool eulaOptIn = MarketingConsent.DefaultOptInForCurrentRegion;
        var panel = new StackPanel { Margin = new Thickness(24) };
        panel.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = Loc.T("eula.consent.heading"), FontSize = 20 * StratumTheme.InterfaceScale,
            FontWeight = FontWeights.Bold
        });
        // The null-conditional covers a missing pending EULA; the version line appears only when a
        // non-empty version exists.
        if (!string.IsNullOrEmpty(document?.Document.Version))
            panel.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = Loc.T("eula.version", document.Document.Version), FontSize = 11 * StratumTheme.InterfaceScale,
                Foreground = Theming.MediumLight, Margin = new Thickness(0, 2, 0, 0)
            });
        var view = new WebView2 { Height = 320, Margin = new Thickness(0, 12, 0, 0) };
        panel.Children.Add(new Border
        {
            Child = view, BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xD0, 0xD0, 0xD0)),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
            Margin = new Thickness(0, 12, 0, 0)
        });
        // With no pending document, an empty string is rendered.
        showDocument(view, MarkdownToHtml.StyledDocument(document?.Document.Text ?? ""));
        var optIn = new CheckBox { Content = Loc.T("eula.marketing-optin"), FontSize = 13 * StratumTheme.InterfaceScale, Margin = new Thickness(0, 12, 0, 0) };
        var marketingOptOut = new CheckBox
        {
            Content = Loc.T("eula.marketing-opt-out"),
            FontSize = 13 * StratumTheme.InterfaceScale, Foreground = Theming.MediumLight,
            IsChecked = eulaOptIn, Margin = new Thickness(0, 6, 0, 0),
        };
        // The chained assignment runs right to left, so the field and the local always get the
        // same value.
        marketingOptOut.Checked += (_, _) => eulaOptIn = _eulaConsent = true;
        marketingOptOut.Unchecked += (_, _) => eulaOptIn = _eulaConsent = false;
        // IsChecked was set in the initializer before these handlers were attached, so that
        // initial state raised no handled Checked event. The field is synced here instead.
        _eulaConsent = eulaOptIn;
        panel.Children.Add(optIn);
        panel.Children.Add(marketingOptOut);
        var eulaErrorText = Theming.Label("", 13);
        eulaErrorText.Foreground = Theming.ErrorText;
        eulaErrorText.TextAlignment = TextAlignment.Left;
        eulaErrorText.Visibility = Visibility.Collapsed;
        eulaErrorText.Margin = new Thickness(0, 8, 0, 0);
        panel.Children.Add(eulaErrorText);
        var footer = new Grid { Margin = new Thickness(0, 14, 0, 0) };
        footer.ColumnDefinitions.Add(new ColumnDefinition());
        footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var quit = Theming.Link("eula.quit");
        quit.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        quit.Click += quitClicked;
        System.Windows.Controls.Grid.SetColumn(quit, 0);
        var save = Theming.Primary("eula.agree");
        save.Margin = new Thickness(0, 0, 8, 0);
        // On a false result with a Block present, the block's status text and the support email
        // are shown. A false result with no Block leaves the error hidden, and success changes
        // nothing on screen here.
        save.Click += async (_, _) =>
        {
            bool r = await _m.AgreeToCurrentEulaAsync(eulaOptIn);
            if (!r && _m.Gate.Block != null)
            {
                eulaErrorText.Text = EulaToDisplay.StatusText(_m.Gate.Block, _m.SupportEmail);
                eulaErrorText.Visibility = Visibility.Visible;
            }
        };
        System.Windows.Controls.Grid.SetColumn(save, 1);
        var proceed = Theming.Secondary("eula.continue");
        // Continue starts disabled and follows the first checkbox: checking it enables Continue
        // unless eulaBusy is true, and unchecking disables it again.
        proceed.IsEnabled = false;
        System.Windows.Controls.Grid.SetColumn(proceed, 2);
        optIn.Checked += (_, _) => proceed.IsEnabled = !eulaBusy;
        optIn.Unchecked += (_, _) => proceed.IsEnabled = false;
        proceed.Click += eulaContinueClicked;
        footer.Children.Add(quit);
        footer.Children.Add(save);
        footer.Children.Add(proceed);
        panel.Children.Add(footer);
        return panel;
    }

    /// <summary>
    /// Opens a modal window owned by the gate; ShowDialog blocks until Done closes it. A null
    /// document shows empty text and no version line.
    /// </summary>
    private void showEulaText()
    {
        // Always shows the bundled document of this build's version with no substitutions, not the
        // pending server copy used by the consent form.
        var document = EulaDocument.BestBundled(LicensingConfig.BundledEulaVersion, new Dictionary<string, string>());
        var window = new Window
        {
            Title = Loc.T("eula.consent.heading"), Owner = this, Width = 560, Height = 600,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize,
            Background = System.Windows.Media.Brushes.White,
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI Variable Text, Segoe UI, Arial"),
        };
        var stack = new StackPanel { Margin = new Thickness(24) };
        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = Loc.T("eula.consent.heading"), FontSize = 20 * StratumTheme.InterfaceScale,
            FontWeight = FontWeights.Bold
        });
        if (!string.IsNullOrEmpty(document?.Version))
            stack.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = Loc.T("eula.version", document.Version), FontSize = 11 * StratumTheme.InterfaceScale,
                Foreground = Theming.MediumLight, Margin = new Thickness(0, 2, 0, 0)
            });
        var view = new WebView2 { Height = 460, Margin = new Thickness(0, 12, 0, 0) };
        stack.Children.Add(new Border
        {
            Child = view, BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xD0, 0xD0, 0xD0)),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
            Margin = new Thickness(0, 12, 0, 0)
        });
        showDocument(view, MarkdownToHtml.StyledDocument(document?.Text ?? ""));
        var close = Theming.Secondary("help.about.legal.done");
        close.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
        close.Margin = new Thickness(0, 14, 0, 0);
        close.Click += (_, _) => window.Close();
        stack.Children.Add(close);
        window.Content = stack;
        window.ShowDialog();
    }

    /// <summary>
    /// Muted, wrapping 13-point text scaled by the interface scale.
    /// </summary>
    private static System.Windows.Controls.TextBlock note(string s) => new()
    {
        Text = s, FontSize = 13 * StratumTheme.InterfaceScale, Foreground = Theming.MediumLight, TextWrapping = TextWrapping.Wrap
    };

    /// <summary>
    /// An entering gate can always close. Otherwise a close, such as the title-bar X while the EULA
    /// form shows, is cancelled until DismissGateWindow sets _allowClose.
    /// </summary>
    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        if (!_dismissible && !_allowClose) e.Cancel = true;
    }

    private void Window_Closed(object? sender, EventArgs e)
    {
        // Commits first; this is skipped when _licenseActivated is set. Render is then detached so
        // later state changes cannot set content on a closed window.
        commitTrialConsentState();
        _m.StateChanged -= Render;
    }

    /// <summary>
    /// True only for a visible window that is not this gate.
    /// </summary>
    private bool ownerWindowIsVisible(Window window)
        => window.IsVisible && !ReferenceEquals(window, this);
}
