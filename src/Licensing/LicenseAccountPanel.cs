/*
 * Builds the Settings panel that shows the account, validity, update entitlement and license
 * actions, all read from one LicenseManager. Render rebuilds the whole control tree from scratch
 * and swaps it into Content, so anything that must outlive a rebuild (typed email text, status
 * message, busy flag, fetched latest version) lives in fields, not in controls. The panel
 * subscribes to the manager's StateChanged on Loaded and unsubscribes on Unloaded, so every
 * manager change redraws it while it is shown. Buttons either open modal purchase and key dialogs
 * or run async manager calls through RunActionAsync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using StratumWin.Licensing;
using StratumWin.Theme;
using Brushes = System.Windows.Media.Brushes;

namespace StratumWin.Licensing;

/// <summary>
/// "My license" panel for the Settings dialog - account details, validity,
/// machine usage, the license key, update entitlement, license actions and a
/// mailto: link to the support address.
/// </summary>
public sealed partial class LicenseAccountPanel : ScrollViewer
{
    /// <summary>
    /// The manager is read afresh on every Render, so displayed values always reflect its state at
    /// the moment of the rebuild.
    /// </summary>
    private readonly LicenseManager _m;
    /// <summary>
    /// The email field is recreated on each Render, so its text is mirrored here through the
    /// field's change callback and handed back to the next field.
    /// </summary>
    private string _emailDraft = "";
    /// <summary>
    /// Once set by the field's sent callback, this keeps the email row on screen even after
    /// TrialNeedsEmail turns false, so the field can show its sent state instead of vanishing.
    /// </summary>
    private bool _emailSentHere;
    private readonly Window _owner;

    public LicenseAccountPanel(LicenseManager manager, Window owner)
    {
        _m = manager;
        _owner = owner;
        VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
        // Render in the constructor gives the panel content before it is ever loaded; Loaded then
        // re-renders and starts listening for state changes.
        Loaded += Open;
        Unloaded += Close;
        Render();
    }

    /// <summary>
    /// While true, every action button is rendered disabled.
    /// </summary>
    private bool _working;
    /// <summary>
    /// The message persists across rebuilds until ShowMessage replaces it, and _isError picks its
    /// colour.
    /// </summary>
    private string? _message;
    private bool _isError;
    private AppcastEntry? _latest;
    /// <summary>
    /// Starts as a fresh object that can never equal a DateTime or "none", which forces the first
    /// EnsureLatestVersion call to start a lookup.
    /// </summary>
    private object _latestLoadedFor = new object();

    private void Render()
    {
        // Checked on each rebuild but only starts a lookup when the updates date has changed, so
        // _latest below may still hold a value from an earlier lookup.
        EnsureLatestVersion();
        var panel = new StackPanel { Margin = new Thickness(16) };

        var rows = new List<UIElement>
        {
            InfoRow("SettingsAccountEdition", Win32Helper.Esc(_m.AccountEdition)),
        };
        // A null key means this license type gets no row at all.
        var typeKey = LicensingEnumMaps.DisplayKey(_m.AccountLicenseType);
        if (typeKey != null)
            rows.Add(InfoRow("SettingsAccountLicenseType", Loc.T(typeKey)));
        rows.Add(InfoRow("SettingsAccountStatus", AccountStatusText()));
        // showLive gates both the email row and the machine-usage row on the subscription-ended
        // state.
        bool showLive = LicensingEnumMaps.AccountShowsLiveRows(_m.SubscriptionEnded);
        if (showLive && !string.IsNullOrEmpty(_m.AccountEmail))
            rows.Add(InfoRow("SettingsAccountEmail", _m.AccountEmail, copyable: true));
        // Subscriptions show their period end, labelled "renews" when Renews is true and "period
        // ends" otherwise; any other license type shows ExpiresAt only if it has one.
        if (_m.LicenseType == LicenseType.Subscription)
        {
            if (_m.Subscription is { CurrentPeriodEnd: { } end } sub)
                rows.Add(InfoRow(sub.Renews ? "SettingsAccountRenews" : "SettingsAccountPeriodEnds", FormatDate(end)));
        }
        else if (_m.ExpiresAt is { } expires)
        {
            rows.Add(InfoRow("SettingsAccountExpires", FormatDate(expires)));
        }
        // Only a value from TrialDaysLeft adds this row, so non-trial licenses skip it.
        if (_m.TrialDaysLeft(DateTime.UtcNow) is { } days)
        {
            rows.Add(InfoRow("SettingsAccountTrialLeft", TrialBanners.EndsSentence(days)));
        }
        if (_m.TrialNeedsEmail || _emailSentHere)
        {
            var emailRow = new Grid { Margin = new Thickness(0, 6, 0, 6) };
            emailRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
            emailRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var emailLabel = new TextBlock
            {
                Text = Loc.T("TrialEmailLabel"),
                FontSize = 13 * StratumTheme.InterfaceScale,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The sent callback flags _emailSentHere and rebuilds so the row stays visible; the
            // draft callback stores each edit so the rebuilt field starts with the same text.
            var emailField = TrialBanners.EmailField(
                _m, "TrialEmailPlaceholder", _emailSentHere,
                () => { _emailSentHere = true; Render(); },
                _emailDraft, v => _emailDraft = v);
            emailField.HorizontalAlignment = HorizontalAlignment.Right;
            Grid.SetColumn(emailField, 1);
            emailRow.Children.Add(emailLabel);
            emailRow.Children.Add(emailField);
            rows.Add(emailRow);
        }
        // Both the count and the limit must be known; with either missing the row is left out.
        if (showLive && _m.MachineCount is { } used && _m.MachineLimit is { } limit)
            rows.Add(InfoRow("SettingsAccountMachines", Loc.T("SettingsMachineCount", used, limit)));
        if (_m.StoredLicenseKey is { } key)
            rows.Add(InfoRow("SettingsAccountKey", key, copyable: true));

        panel.Children.Add(Section("SettingsAccount", rows.ToArray()));

        // The three branches are exclusive: an ended subscription, a live subscription, or a
        // Standard or Pro license; any other case gets no updates card.
        if (_m.SubscriptionEnded)
        {
            // Access is gone - a card says why and where to go.
            var why = (TextBlock)Note(Loc.T("SubEndedCardBody"));
            why.FontWeight = FontWeights.SemiBold;
            var choose = NavyButtons.Navy("SubEndedCardSeePlans");
            choose.HorizontalAlignment = HorizontalAlignment.Left;
            choose.IsEnabled = !_working;
            choose.Click += (_, _) => ShowPurchase(new PurchaseOptionsDialog(_m, _m.AccountEmail, [CheckoutIntent.NewStandard, CheckoutIntent.NewPro]) { Owner = _owner });

            panel.Children.Add(Section("SettingsUpdatesCardTitle",
                InfoRow("SettingsAccountStatus", BuildStatusText()),
                why,
                Note(Loc.T("SubEndedCardExport")),
                choose));
        }
        else if (_m.LicenseType == LicenseType.Subscription)
        {
            panel.Children.Add(Section("SettingsUpdatesCardTitle",
                InfoRow("SettingsAccountStatus", BuildStatusText()),
                Note(Loc.T("SettingsSubscriptionManageNote"))));
        }
        else if (_m.Edition == LicenseEdition.Standard || _m.Edition == LicenseEdition.Pro)
        {
            var updateRows = new List<UIElement>();
            if (_m.UpdatesUntil is { } until)
            {
                // Here until is set, so current means the updates window still covers today; if
                // until is already past, the branch adds the manual-install note and an install
                // button instead of the hint.
                bool current = UpdatesCurrent();
                updateRows.Add(InfoRow("SettingsLicensedUpdatesRow", current ? Loc.T("SettingsLicensedUpdatesCurrent") : Loc.T("SettingsLicensedUpdatesOn")));
                updateRows.Add(InfoRow(current ? "SettingsRunningRow" : "SettingsActiveManualRow", FormatDate(until)));
                updateRows.Add(InfoRow("SettingsAccountStatus", BuildStatusText()));
                // _latest is shown only once a lookup has filled it, so this row can be missing on
                // the first render.
                if (_latest is { } latest)
                {
                    updateRows.Add(InfoRow(current ? "SettingsLatestRow" : "SettingsLatestAvailableRow",
                        $"{latest.ShortVersion} · {FormatDate(latest.PubDate)}"));
                }
                if (current)
                {
                    updateRows.Add(Note(Loc.T("SettingsUpdatesCurrentHint", FormatDate(until))));
                }
                else
                {
                    updateRows.Add(Note(BuildComparisonText()));
                    var install = NavyButtons.Navy("SettingsInstallLatestVersion");
                    install.HorizontalAlignment = HorizontalAlignment.Left;
                    install.IsEnabled = !_working;
                    // The click goes through RunActionAsync, so the download call shares the busy
                    // flag and the message handling with deactivation.
                    install.Click += async (_, _) => await RunActionAsync(() => _m.OpenLatestWindowsUpdateAsync());
                    updateRows.Add(install);
                }
            }
            else
            {
                updateRows.Add(InfoRow("SettingsLicensedUpdatesRow", Loc.T("SettingsLicensedUpdatesUnknown")));
                updateRows.Add(InfoRow("SettingsAccountStatus", BuildStatusText()));
            }
            panel.Children.Add(Section("SettingsUpdatesCardTitle", updateRows.ToArray()));
        }

        var actions = new List<UIElement>();
        var upgradeIntents = _m.UpgradeIntents;
        // The upgrade button is hidden when the manager offers no upgrade intents, and also after
        // a subscription ends, because the ended card already offers plans.
        if (upgradeIntents.Length > 0 && !_m.SubscriptionEnded)
        {
            // Free users see a "go Pro" label; paid editions see "upgrade to Pro".
            var upgrade = NavyButtons.Navy(_m.Edition == LicenseEdition.Free ? "SettingsGoPro" : "SettingsUpgradeToPro");
            upgrade.HorizontalAlignment = HorizontalAlignment.Left;
            upgrade.IsEnabled = !_working;
            upgrade.Click += (_, _) => ShowPurchase(new PurchaseOptionsDialog(_m, null, upgradeIntents) { Owner = _owner });
            actions.Add(upgrade);
        }
        // Tier upgrade and renewal links appear only for a live subscription, and the tier link
        // also needs CanUpgradeSubscription.
        if (_m.LicenseType == LicenseType.Subscription && !_m.SubscriptionEnded)
        {
            if (_m.CanUpgradeSubscription)
                actions.Add(AccountLink("SettingsUpgradeTier", () => _m.UpgradeSubscriptionAsync()));
            actions.Add(AccountLink("SettingsRenewSubscription", () => _m.RenewSubscriptionAsync()));
        }
        // ShowDialog blocks inside the click, so the returned task completes only after the key
        // dialog closes.
        actions.Add(AccountLink("SettingsRemoveLicenseEntry", async () =>
        {
            var dialog = new EnterKeyDialog(_m) { Owner = _owner };
            dialog.ShowDialog();
        }));
        actions.Add(AccountLink("SettingsBuyNewLicense", async () =>
        {
            var dialog = new PurchaseOptionsDialog(_m, _m.AccountEmail, [CheckoutIntent.NewStandard, CheckoutIntent.NewPro]) { Owner = _owner };
            ShowPurchase(dialog);
        }));

        var deactivate = NavyButtons.Navy("SettingsDeactivateThisComputer");
        deactivate.HorizontalAlignment = HorizontalAlignment.Left;
        deactivate.Foreground = Brushes.Firebrick;
        // Deactivation needs a stored key, so it is disabled on machines with no key as well as
        // while busy.
        deactivate.IsEnabled = !_working && _m.StoredLicenseKey != null;
        deactivate.Click += async (_, _) => await RunActionAsync(() => _m.DeactivateAsync());
        actions.Add(deactivate);

        // The last message from ShowMessage is drawn under the actions, red for errors and green
        // otherwise.
        if (_message is { } msg)
        {
            actions.Add(new TextBlock
            {
                Text = msg,
                Foreground = _isError ? Brushes.Firebrick : Brushes.ForestGreen,
                FontSize = 13 * StratumTheme.InterfaceScale,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 6, 0, 0),
            });
        }

        // An empty title makes Section skip the heading, leaving the actions as an untitled card.
        panel.Children.Add(Section("", actions.ToArray()));
        panel.Children.Add(SupportLine());
        // Replacing Content discards the old tree, including any focus or selection inside it.
        Content = panel;
    }

    // The purchase dialog can send the user to key entry, which opens only after it has closed,
    // as the gate does.
    private void ShowPurchase(PurchaseOptionsDialog dialog)
    {
        dialog.ShowDialog();
        // RequestedEnterKey is read only after the purchase dialog has closed, so the two dialogs
        // are never open together.
        if (dialog.RequestedEnterKey) new EnterKeyDialog(_m) { Owner = _owner }.ShowDialog();
    }

    private void ShowMessage(string message, bool isError)
    {
        // Storing the message before Render makes it part of this and every later rebuild.
        _message = message;
        _isError = isError;
        Render();
    }

    private void ShowSuccess(string message) => ShowMessage(message, false);

    /// <summary>Looks up the latest version once per known update date.</summary>
    private void EnsureLatestVersion()
    {
        // Only Standard and Pro show the updates card, so other editions never fetch.
        if (_m.Edition != LicenseEdition.Standard && _m.Edition != LicenseEdition.Pro)
            return;
        // A set date is boxed and compared by value through Equals, so the same date seen twice
        // skips the fetch; a null date maps to the string "none", which also matches only itself.
        var marker = _m.UpdatesUntil is { } u ? (object)u : "none";
        if (Equals(marker, _latestLoadedFor))
            return;
        _latestLoadedFor = marker;
        // With no known end date the lookup gets DateTime.MaxValue, so no cutoff applies to it.
        var until = _m.UpdatesUntil ?? DateTime.MaxValue;
        LoadLatestVersion(until);
    }

    private string AccountStatusText() => Loc.T(_m.AccountStatusKey);

    private bool UpdatesCurrent()
    {
        // An unknown end date counts as current; otherwise the window is current while it ends now
        // or later, compared in UTC.
        return _m.UpdatesUntil is not { } until || until >= DateTime.UtcNow;
    }

    private string BuildStatusText()
    {
        // Falls back to the bare version string when the build has no release date.
        var running = LicensingConfig.AppVersion;
        if (LicensingConfig.BuildReleaseDate is { } built)
            return Loc.T("SettingsRunningBuild", running, FormatDate(built));
        return running;
    }

    private string BuildComparisonText()
    {
        var running = LicensingConfig.BuildReleaseDate;
        var until = _m.UpdatesUntil;
        // olderThanApp is true when either date is unknown or the build was released on or before
        // the updates end; only a build released after that end gets the extra sentence appended
        // to the title.
        bool olderThanApp = running == null || until == null || running.Value <= until.Value;
        var title = Loc.T("SettingsManualInstallTitle");
        return olderThanApp ? title : title + " " + Loc.T("SettingsNewerThanYourUpdates");
    }

    // ----- small layout helpers -------------------------------------------

    private static string FormatDate(DateTime d) => LicensingDates.Abbreviated(d, CultureInfo.CurrentCulture);

    /// <summary>
    /// Wraps the rows in a rounded card under an optional localized heading.
    /// </summary>
    private static UIElement Section(string title, params UIElement[] rows)
    {
        var stack = new StackPanel { Margin = new Thickness(14, 6, 14, 6) };
        var divider = new SolidColorBrush(Color.FromRgb(236, 236, 236));
        for (int i = 0; i < rows.Length; i++)
        {
            // Each row sits in a Border with a one-pixel top line, except the first (i == 0), so
            // dividers appear only between rows.
            stack.Children.Add(new Border
            {
                Child = rows[i],
                BorderBrush = divider,
                BorderThickness = new Thickness(0, i == 0 ? 0 : 1, 0, 0),
            });
        }
        var card = new Border
        {
            CornerRadius = new CornerRadius(8),
            Background = new SolidColorBrush(Color.FromRgb(250, 250, 250)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(221, 221, 221)),
            BorderThickness = new Thickness(1),
            Child = stack,
            Margin = new Thickness(0, 0, 0, 14),
        };
        var container = new StackPanel();
        if (title.Length > 0)
        {
            container.Children.Add(new TextBlock
            {
                Text = Loc.T(title),
                FontSize = 13 * StratumTheme.InterfaceScale,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(2, 8, 0, 6),
            });
        }
        container.Children.Add(card);
        return container;
    }

    /// <summary>
    /// Lays out a 150-pixel label column and a star column with the value right-aligned.
    /// </summary>
    private static UIElement InfoRow(string label, string value, bool copyable = false)
    {
        var grid = new Grid { Margin = new Thickness(0, 6, 0, 6) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var labelBlock = new TextBlock
        {
            Text = Loc.T(label),
            FontSize = 13 * StratumTheme.InterfaceScale,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(labelBlock, 0);
        grid.Children.Add(labelBlock);

        // Copyable values use a read-only, borderless TextBox so the text can be selected and
        // copied; other values use a wrapping TextBlock.
        FrameworkElement valueElement = copyable
            ? new TextBox
            {
                Text = value,
                IsReadOnly = true,
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                FontSize = 13 * StratumTheme.InterfaceScale,
                Padding = new Thickness(0),
            }
            : new TextBlock { Text = value, FontSize = 13 * StratumTheme.InterfaceScale, TextWrapping = TextWrapping.Wrap };
        valueElement.HorizontalAlignment = HorizontalAlignment.Right;
        valueElement.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(valueElement, 1);
        grid.Children.Add(valueElement);

        return grid;
    }

    /// <summary>
    /// One shared brush for notes and the support line.
    /// </summary>
    private static readonly System.Windows.Media.Brush Gray = new SolidColorBrush(Color.FromRgb(136, 136, 136));

    private static UIElement Note(string text)
    {
        return new TextBlock
        {
            Text = text,
            FontSize = 12 * StratumTheme.InterfaceScale,
            Foreground = Gray,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 6, 0, 6),
        };
    }

    /// <summary>
    /// The button's enabled state is fixed when it is built, so a change in _working shows only
    /// after the next Render.
    /// </summary>
    private Button AccountLink(string label, Func<Task> action)
    {
        var button = NavyButtons.Navy(label);
        button.HorizontalAlignment = HorizontalAlignment.Left;
        button.IsEnabled = !_working;
        button.Click += async (_, _) => await action();
        return button;
    }

    /// <summary>
    /// Builds the question sentence with the support address as a mailto link in the middle.
    /// </summary>
    private UIElement SupportLine()
    {
        var block = new TextBlock
        {
            FontSize = 12 * StratumTheme.InterfaceScale,
            Foreground = Gray,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(2, 0, 2, 8),
        };
        block.Inlines.Add(new Run(Loc.T("SettingsQuestionBefore")));
        var link = new Hyperlink(new Run(_m.SupportEmail))
        {
            NavigateUri = new Uri(@"mailto:" + _m.SupportEmail),
        };
        // A Hyperlink inside a plain TextBlock does not navigate on its own, so the URI is opened
        // here and the event is marked handled.
        link.RequestNavigate += (_, e) =>
        {
            Win32Helper.OpenUrl(e.Uri.ToString());
            e.Handled = true;
        };
        block.Inlines.Add(link);
        block.Inlines.Add(new Run(Loc.T("SettingsQuestionAfter")));
        return block;
    }

    private void Open(object sender, RoutedEventArgs e)
    {
        // Removing before adding keeps one subscription even when Loaded fires more than once, and
        // the Render refreshes anything that changed while the panel was unloaded.
        _m.StateChanged -= Render;
        _m.StateChanged += Render;
        Render();
    }

    /// <summary>
    /// Unsubscribing stops the manager's event from holding the unloaded panel and redrawing it off
    /// screen.
    /// </summary>
    private void Close(object sender, RoutedEventArgs e) => _m.StateChanged -= Render;
}
