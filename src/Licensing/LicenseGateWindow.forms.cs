/*
 * Builds the gate's key-entry form, maps licence block kinds to localization keys, and opens the
 * purchase-options and key-entry dialogs as modal children of the gate. Buy links and buttons all
 * go through NewReservationTrial. That method can hand off to EnterExistingKey, so buying and
 * entering a key end up in the same two dialogs.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Theme;

namespace StratumWin.Licensing;

/// <summary>
/// Gate-local WPF forms. Payment buttons open the purchase options, key
/// buttons the key entry; no parallel purchase branch.
/// </summary>
public sealed partial class LicenseGateWindow
{
    // --- License branch ----------------------------------------------------

    private FrameworkElement licenseForm()
    {
        // Marks the trial form as not presented and clears the stored trial email. A later
        // commitTrialConsentState, run on the back link or on window close, then sees an empty
        // email (Trim().Length is 0) and records no email entered.
        _m.NoteChoiceTrialFormPresented(false);
        _trialEmail = "";
        var stack = new StackPanel { Margin = new Thickness(24), Children = { Theming.Heading("gate.enter-key.heading") } };

        // The input sits inside a ContentControl host. The error label starts collapsed with empty
        // text, so it takes no space in the layout.
        var codeHost = new ContentControl { Margin = new Thickness(0, 12, 0, 0) };
        var codeError = Theming.Label("", 13);
        codeError.Foreground = Theming.ErrorText;
        codeError.Visibility = Visibility.Collapsed;
        codeError.Margin = new Thickness(0, 10, 0, 0);
        codeHost.Content = licenseCodeInput();
        stack.Children.Add(codeHost);
        stack.Children.Add(codeError);

        // Two equal star-sized columns: the back and buy links on the left, and the submit button
        // right-aligned in the second column.
        var footer = new Grid { Margin = new Thickness(0, 18, 0, 0) };
        footer.ColumnDefinitions.Add(new ColumnDefinition());
        footer.ColumnDefinitions.Add(new ColumnDefinition());
        var links = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left };
        var back = Theming.Link("gate.back-to-get-started");
        back.Margin = new Thickness(0, 0, 14, 0);
        // Goes through returnToTrialForm so the trial consent state is committed before the trial
        // form is rebuilt.
        back.Click += (_, _) => returnToTrialForm();
        var buy = Theming.Link("gate.buy");
        // Same purchase path as buyFirstClicked, but without calling NoteStartBuy first.
        buy.Click += (_, _) => NewReservationTrial(null, [CheckoutIntent.NewStandard, CheckoutIntent.NewPro]);
        links.Children.Add(back);
        links.Children.Add(buy);
        Grid.SetColumn(links, 0);
        var submit = Theming.Primary("action.use-key");
        submit.HorizontalAlignment = HorizontalAlignment.Right;
        submit.Click += (_, _) => continueFromGate();
        Grid.SetColumn(submit, 1);
        footer.Children.Add(links);
        footer.Children.Add(submit);
        stack.Children.Add(footer);
        return stack;
    }

    /// <summary>
    /// Unlisted kinds fall back to the invalid message, the same key Invalid itself uses. For
    /// example, ClockSkew gives "gate.blocked.clock-skew".
    /// </summary>
    private static string BlockMessage(LicenseBlock.BlockKind kind) => kind switch
    {
        LicenseBlock.BlockKind.Expired => "gate.blocked.expired",
        LicenseBlock.BlockKind.Suspended => "gate.blocked.suspended",
        LicenseBlock.BlockKind.Revoked => "gate.blocked.revoked",
        LicenseBlock.BlockKind.Superseded => "gate.blocked.superseded",
        LicenseBlock.BlockKind.Invalid => "gate.blocked.invalid",
        LicenseBlock.BlockKind.Offline => "gate.blocked.offline",
        LicenseBlock.BlockKind.UpdateRequired => "gate.blocked.update",
        LicenseBlock.BlockKind.UpdatesExpired => "gate.blocked.updates-expired",
        LicenseBlock.BlockKind.CredentialUnreadable => "gate.blocked.credential-unreadable",
        LicenseBlock.BlockKind.ClockSkew => "gate.blocked.clock-skew",
        LicenseBlock.BlockKind.DamagedInstall => "gate.blocked.damaged-install",
        _ => "gate.blocked.invalid",
    };

    /// <summary>
    /// ShowDialog blocks until the purchase options close. Only then is RequestedEnterKey read; if
    /// it is set, the key-entry dialog opens next over the gate.
    /// </summary>
    private void NewReservationTrial(string? reservationEmail, CheckoutIntent[] intents)
    {
        var window = new PurchaseOptionsDialog(_m, reservationEmail, intents, PurchaseBilling.Default)
        { Owner = this };
        window.ShowDialog();
        if (window.RequestedEnterKey) EnterExistingKey();
    }

    private void EnterExistingKey()
    {
        // Owner is the gate, so the dialog stays above it. The dialog's result is not read here.
        var entry = new EnterKeyDialog(_m) { Owner = this };
        entry.ShowDialog();
    }
}
