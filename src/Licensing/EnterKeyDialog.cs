/*
 * Builds a modal key-entry window in code and hands the typed key to
 * LicenseManager.ActivateKeyAsync, which returns null on success or a message on failure. Activate
 * stays disabled until the box holds non-blank text, and it is disabled again for the length of
 * each attempt. Success sets a true DialogResult, but only if the window is still open. A failure
 * message is shown in the collapsed error line and Activate is re-enabled so the user can retry.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Theme;

namespace StratumWin.Licensing
{
    // The "already purchased" path: a dialog for entering an existing license key.
    public sealed class EnterKeyDialog : Window
    {
        /// <summary>
        /// The manager that performs activation. It is only used from OnActivate.
        /// </summary>
        private readonly LicenseManager _m;
        private readonly TextBox _key;
        private readonly TextBlock _error;
        private readonly Button _activate;
        /// <summary>
        /// Set by the Closed handler. OnActivate checks it after its await because the user can
        /// close the window while activation is still pending.
        /// </summary>
        private bool _closed;       // the window has closed

        /// <summary>
        /// The key box, its error line, and Activate / Cancel. Activate closes the dialog with true
        /// only once the manager has activated and kept the key.
        /// </summary>
        public EnterKeyDialog(LicenseManager manager)
        {
            _m = manager;
            Title = Loc.T("Enter license key");
            Width = 440;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = System.Windows.Media.Brushes.White;
            FontFamily = new System.Windows.Media.FontFamily(FontPick.Ui);

            var root = new StackPanel { Margin = new Thickness(24) };
            root.Children.Add(Theming.Heading("Enter your license key"));
            _key = new TextBox
            {
                FontSize = 14 * StratumTheme.InterfaceScale,
                Margin = new Thickness(0, 14, 0, 0),
                Padding = new Thickness(4),
            };
            // Activate is enabled only when the trimmed text is non-empty, so a box holding "   "
            // keeps it disabled. The lambda reads _activate only when the text changes, after the
            // constructor has assigned it.
            _key.TextChanged += (_, _) => _activate!.IsEnabled = _key.Text.Trim().Length > 0;
            root.Children.Add(_key);
            _error = Theming.Label("", 13);
            _error.Foreground = Theming.ErrorText;
            _error.TextAlignment = TextAlignment.Left;
            _error.Visibility = Visibility.Collapsed;
            _error.Margin = new Thickness(0, 8, 0, 0);
            root.Children.Add(_error);

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 16, 0, 0),
            };
            var cancel = Theming.Secondary("Cancel");
            // IsCancel lets Esc trigger Cancel, and IsDefault below lets Enter trigger Activate,
            // but only while Activate is enabled.
            cancel.IsCancel = true;
            cancel.Click += OnCancel;
            _activate = Theming.Primary("Activate");
            _activate.IsDefault = true;
            _activate.IsEnabled = false;
            _activate.Margin = new Thickness(8, 0, 0, 0);
            _activate.Click += OnActivate;
            buttons.Children.Add(cancel);
            buttons.Children.Add(_activate);
            root.Children.Add(buttons);
            Content = root;
            // Focus is deferred to Loaded so the caret lands in the key box once the window is
            // shown.
            Loaded += (_, _) => _key.Focus();
            Closed += (_, _) => _closed = true;
        }

        private async void OnActivate(object sender, RoutedEventArgs e)
        {
            // Disabling Activate first stops a second click or Enter press from starting an
            // overlapping activation during the await.
            _activate.IsEnabled = false;
            _error.Visibility = Visibility.Collapsed;
            // The text is passed as typed, not trimmed. A null result means the key was activated.
            var failure = await _m.ActivateKeyAsync(_key.Text);
            if (failure is null)
            {
                // The window may have closed during the await, so DialogResult is set only while
                // it is still open.
                if (!_closed) DialogResult = true;
                return;
            }
            _error.Text = failure;
            _error.Visibility = Visibility.Visible;
            _activate.IsEnabled = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on the modal window closes it with false.
            DialogResult = false;
        }
    }
}
