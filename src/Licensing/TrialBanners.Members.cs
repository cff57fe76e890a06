using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Licensing;

// The trial mark of a session window, the after-trial mark, and the email field.
public static partial class TrialBanners
{
    /// <summary>
    /// The banner the running licence calls for now, or null: the server out of reach during a
    /// provisional trial, the provisional trial's last hours, the trial's last days, the one-time
    /// ask for an email after the first save. A kind the user closed stays closed for the window.
    /// </summary>
    private static (Kind Kind, int Days)? Current(LicenseManager m, BannerState state)
    {
        if (m.Edition != LicenseEdition.Trial)
            return null;
        var now = DateTime.UtcNow;
        int days = m.TrialDaysLeft(now) ?? 0;
        Kind? kind = null;
        bool provisional = m.StoredLicenseKey is null;
        if (provisional && m.LicenseServerUnreachable) kind = Kind.Unreachable;
        else if (provisional && m.ExpiresAt is { } end && end - now <= TimeSpan.FromHours(TrialStart.ProvisionalWarningHours))
            kind = Kind.ProvisionalEnding;
        else if (state.AfterSaveShown && !state.Sent && m.TrialNeedsEmail) kind = Kind.AfterSave;
        else if (TrialStart.ShowsEndingBanner(days)) kind = Kind.EndingSoon;
        if (kind is not { } k || state.Closed.Contains(k)) return null;
        return (k, days);
    }

    /// <summary>What the running mark shows, so the window redraws only when it changes.</summary>
    public static string RunningSignature(LicenseManager m, BannerState state) =>
        Current(m, state) is { } c ? $"{c.Kind}:{c.Days}:{state.Sent}" : "none";

    /// <summary>The running trial's mark, or null when no banner is called for.</summary>
    public static FrameworkElement? Running(LicenseManager m, Window w, BannerState state, Action refresh)
    {
        if (Current(m, state) is not { } current) return null;
        var row = BannerRow(out var text, out var actions);
        text.Text = current.Kind switch
        {
            Kind.Unreachable => Loc.T("Stratum can't reach its licensing server. Your trial keeps running for now."),
            Kind.ProvisionalEnding => Loc.T("Your trial ends in a few hours unless Stratum can reach its licensing server."),
            Kind.AfterSave => Loc.T("Saved. Add your email to keep your trial details."),
            _ => EndsSentence(current.Days),
        };
        if (current.Kind == Kind.AfterSave)
        {
            m.NoteFirstSaveEmailAsked();
            actions.Children.Add(EmailField(m, "you@example.com", state.Sent, () => { state.Sent = true; refresh(); },
                "", _ => { }));
        }
        else
        {
            actions.Children.Add(PurchaseButton(m, w, intents: m.UpgradeIntents.Length > 0 ? m.UpgradeIntents : null));
        }
        var close = Theming.Link("✕");
        close.Margin = new Thickness(10, 0, 0, 0);
        close.Click += (_, _) =>
        {
            state.Closed.Add(current.Kind);
            refresh();
        };
        actions.Children.Add(close);
        return new Border { Child = row, Padding = new Thickness(12, 6, 12, 6) };
    }

    /// <summary>The mark after the trial (or the subscription) ended: the engine's sentence, its link buying.</summary>
    public static FrameworkElement AfterTrial(LicenseManager m, Window w)
    {
        var row = BannerRow(out var text, out _);
        var sentence = EngineConstants.TrialEndedBannerSentence();
        text.Inlines.Add(new Run(sentence.Before));
        var link = new Hyperlink(new Run(sentence.Link)) { Foreground = StratumTheme.AccentText };
        link.Click += (_, _) =>
        {
            var dialog = new PurchaseOptionsDialog(m, m.AccountEmail, [CheckoutIntent.NewStandard, CheckoutIntent.NewPro]) { Owner = w };
            dialog.ShowDialog();
            // The purchase dialog can send the user to key entry, which opens only after it has closed.
            if (dialog.RequestedEnterKey) new EnterKeyDialog(m) { Owner = w }.ShowDialog();
        };
        text.Inlines.Add(link);
        text.Inlines.Add(new Run(sentence.After));
        return new Border { Child = row, Padding = new Thickness(12, 6, 12, 6) };
    }

    /// <summary>
    /// An email box with a send button; the draft survives redraws through
    /// <paramref name="draft"/>/<paramref name="setDraft"/>. Once sent, it reads as sent.
    /// </summary>
    public static FrameworkElement EmailField(LicenseManager m, string placeholderKey, bool sent, Action onSent,
        string draft, Action<string> setDraft)
    {
        if (sent)
            return new TextBlock
            {
                Text = Loc.T("Thanks. Your email is saved."),
                FontSize = 13 * StratumTheme.InterfaceScale,
                VerticalAlignment = VerticalAlignment.Center,
            };
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        var box = new TextBox
        {
            Text = draft,
            Width = 200,
            FontSize = 13 * StratumTheme.InterfaceScale,
            ToolTip = Loc.T(placeholderKey),
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        var send = Theming.Secondary("Send");
        send.Margin = new Thickness(8, 0, 0, 0);
        send.IsEnabled = TrialStart.EmailIsGivenAndAcceptable(draft);
        var error = new TextBlock
        {
            Foreground = Theming.ErrorText,
            FontSize = 12 * StratumTheme.InterfaceScale,
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        box.TextChanged += (_, _) =>
        {
            setDraft(box.Text);
            send.IsEnabled = TrialStart.EmailIsGivenAndAcceptable(box.Text);
        };
        send.Click += async (_, _) =>
        {
            send.IsEnabled = false;
            var failure = await m.SendTrialEmailAsync(box.Text);
            if (failure is null)
            {
                onSent();
                return;
            }
            error.Text = failure;
            send.IsEnabled = true;
        };
        panel.Children.Add(box);
        panel.Children.Add(send);
        panel.Children.Add(error);
        return panel;
    }
}
