/*
 * Builds a code-only purchase window whose middle area, _host, is swapped between the intent list
 * built by Render, a waiting view and a completion view. Render rebuilds the list from scratch
 * each time. When the intents span both annual and one-time plans, a segmented chooser filters
 * them by _billing, and picking a segment stores the choice and renders again. Each intent button
 * runs RunCheckoutAsync for its own intent. Cancel, the enter-key button and the title-bar close
 * all end in Closed, which cancels _cts when one exists.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Theme;

namespace StratumWin.Licensing
{
    // Purchase options: offers the checkout intents the caller passes (revive an ended trial,
    // buy a new key, or upgrade an existing one), with a billing chooser when both annual and
    // one-time plans apply. The enter-key link closes with DialogResult=false and sets
    // RequestedEnterKey.
    public sealed partial class PurchaseOptionsDialog : Window
    {
        private readonly LicenseManager _m;
        private readonly string _email;
        private readonly CheckoutIntent[] _intents;
        /// <summary>
        /// This is the current billing choice. It filters the shown intents only when
        /// OffersBothBillings is true.
        /// </summary>
        private PurchaseBilling _billing;
        /// <summary>
        /// Cancelled from OnCancel and OnClosedCancel. The null-conditional calls do nothing when
        /// no token source exists.
        /// </summary>
        private CancellationTokenSource? _cts;
        private readonly ContentControl _host;
        private readonly TextBlock _error;
        private readonly Button _enterKey;

        /// <summary>
        /// Set only in OnEnterKey, so a caller that sees DialogResult false can tell a request to
        /// enter a key apart from a plain cancel.
        /// </summary>
        public bool RequestedEnterKey { get; private set; }

        public PurchaseOptionsDialog(LicenseManager manager, string email, CheckoutIntent[] intents, PurchaseBilling initialBilling = PurchaseBilling.Annual)
        {
            _host = new ContentControl();
            _m = manager;
            _email = email;
            // An empty intent array falls back to new Standard and new Pro keys, so the list
            // always has at least one button.
            _intents = intents.Length == 0 ? new[] { CheckoutIntent.NewStandard, CheckoutIntent.NewPro } : intents;
            _billing = initialBilling;
            Title = "StratumLicense";
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = System.Windows.Media.Brushes.White;
            FontFamily = new System.Windows.Media.FontFamily(FontPick.Ui);

            var root = new StackPanel { Margin = new Thickness(24) };

            root.Children.Add(new TextBlock
            {
                Text = Loc.T("Purchase"),
                FontSize = 20 * StratumTheme.InterfaceScale,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
            });

            root.Children.Add(_host);
            _host.Margin = new Thickness(0, 14, 0, 0);

            _error = Ui.Text("", 13);
            _error.Foreground = Ui.Red;
            _error.Visibility = Visibility.Collapsed;
            _error.Margin = new Thickness(0, 10, 0, 0);
            root.Children.Add(_error);

            var foot = new Grid { Margin = new Thickness(0, 16, 0, 0) };
            foot.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The unsized middle column takes the remaining width, which pushes the enter-key
            // button to the left edge and Cancel to the right.
            foot.ColumnDefinitions.Add(new ColumnDefinition());
            foot.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _enterKey = Ui.Solid("Enter license key");
            // This stays hidden until ShowDeferred reveals it, and every Render hides it again.
            _enterKey.Visibility = Visibility.Collapsed;
            _enterKey.HorizontalAlignment = HorizontalAlignment.Left;
            _enterKey.Click += OnEnterKey;
            Grid.SetColumn(_enterKey, 0);
            var cancel = Ui.Button("Cancel");
            cancel.HorizontalAlignment = HorizontalAlignment.Right;
            cancel.Click += OnCancel;
            Grid.SetColumn(cancel, 2);
            foot.Children.Add(_enterKey);
            foot.Children.Add(cancel);
            root.Children.Add(foot);

            Content = root;
            // Closing through the title bar skips OnCancel, so this handler cancels any pending
            // checkout on every close.
            Closed += OnClosedCancel;
            // Render runs last because it uses _enterKey and _host, which are both assigned above.
            Render();
        }

        private void ShowError(string msg)
        {
            _error.Text = msg;
            // Passing an empty message collapses the error line instead of leaving a blank gap.
            _error.Visibility = msg.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        // When the intents cover both an annual and a one-time plan, a billing chooser is
        // offered; otherwise the intents are shown as passed.
        private bool OffersBothBillings =>
            PurchaseBillingRules.Intents(_intents, PurchaseBilling.Annual).Length > 0
            && PurchaseBillingRules.Intents(_intents, PurchaseBilling.OneTime).Length > 0;

        /// <summary>
        /// With one annual and one one-time intent and _billing set to Annual, only the annual
        /// intent shows. If every intent is annual, all of them show and no chooser appears.
        /// </summary>
        private CheckoutIntent[] ShownIntents =>
            OffersBothBillings
                ? PurchaseBillingRules.Intents(_intents, _billing)
                : _intents;

        private void Render()
        {
            // Only the completion view offers key entry, so each rebuild of the list hides the
            // button.
            _enterKey.Visibility = Visibility.Collapsed;
            var panel = new StackPanel();

            if (OffersBothBillings)
            {
                var billings = new[] { PurchaseBilling.Annual, PurchaseBilling.OneTime };
                FrameworkElement seg = DataDialogUi.Segmented(
                    null,
                    billings.Select(b => PurchaseBillingRules.LabelKey(b)).ToList(),
                    Array.IndexOf(billings, _billing),
                    idx =>
                    {
                        _billing = billings[idx];
                        // The whole panel is rebuilt, including the chooser, so its selected index
                        // follows the new _billing.
                        Render();
                    });
                seg.HorizontalAlignment = HorizontalAlignment.Center;
                seg.Margin = new Thickness(0, 0, 0, 10);
                panel.Children.Add(seg);
            }

            var intents = ShownIntents;
            foreach (var intent in intents)
            {
                var btn = Ui.Solid(Ui.IntentLabelKey(intent));
                btn.HorizontalAlignment = HorizontalAlignment.Stretch;
                btn.Margin = new Thickness(0, 0, 0, 10);
                var captured = intent;
                btn.Click += async (_, _) => await RunCheckoutAsync(captured);
                panel.Children.Add(btn);
            }

            // The renewal note appears only when at least one currently shown intent is a
            // subscription.
            if (intents.Any(LicensingEnumMaps.IsSubscription))
            {
                var foot = Ui.Text(Loc.T("Annual subscriptions renew on the 14th of April."), 11);
                foot.Margin = new Thickness(0, 0, 0, 6);
                panel.Children.Add(foot);
            }

            var tiny = Ui.Text(Loc.T("Purchases are handled by Stripe. Stratum never sees your card details."), 11);
            panel.Children.Add(tiny);

            _host.Content = panel;
        }

        private void ShowWaiting()
        {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            var bar = new ProgressBar { IsIndeterminate = true, Width = 200, Height = 4, Margin = new Thickness(0, 0, 0, 12) };
            panel.Children.Add(bar);
            panel.Children.Add(Ui.Text(Loc.T("Opening your browser..."), 13));
            var hint = Ui.Text(Loc.T("Finish checkout in the page that just opened. This window updates when your license is ready."), 11);
            hint.Margin = new Thickness(0, 8, 0, 0);
            panel.Children.Add(hint);
            _host.Content = panel;
        }

        /// <summary>
        /// isWebMode picks between a ready message and a waiting-for-activation message. Both
        /// variants reveal the enter-key button.
        /// </summary>
        private void ShowDeferred(bool isWebMode)
        {
            _enterKey.Visibility = Visibility.Visible;
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            var check = new TextBlock
            {
                Text = isWebMode ? "✅" : "⏳",
                FontSize = 36 * StratumTheme.InterfaceScale,
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = isWebMode ? Ui.Green : Ui.Lime,
                Margin = new Thickness(0, 0, 0, 8),
            };
            panel.Children.Add(check);
            panel.Children.Add(Ui.Text(isWebMode
                ? Loc.T("All set! Your license is ready to use.")
                : Loc.T("Your purchase is complete. This window will automatically close once your license activates. You can close it at any time."), 13));
            _host.Content = panel;
        }

        private void OnEnterKey(object sender, RoutedEventArgs e)
        {
            RequestedEnterKey = true;
            // Setting DialogResult closes the window, and the Closed handler then cancels any
            // pending checkout.
            DialogResult = false;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // The token source is cancelled before closing. Closing triggers OnClosedCancel, which
            // cancels again; a repeated Cancel has no further effect.
            _cts?.Cancel();
            DialogResult = false;
        }

        private void OnClosedCancel(object? sender, EventArgs e)
        {
            _cts?.Cancel();
        }
    }
}
