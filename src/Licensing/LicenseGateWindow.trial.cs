using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Web.WebView2.Wpf;
using StratumWin.Model;
using StratumWin.Theme;

namespace StratumWin.Licensing;

/// <summary>The choice screen (trial form), the blocked panel, key entry, quitting and placement.</summary>
public sealed partial class LicenseGateWindow
{
    private TextBox? _keyInput;
    private TextBlock? _keyError;
    private bool _eulaConsent;

    /// <summary>Reads the trial's state from the manager and sizes the window for the form.</summary>
    private void renderTrialForm()
    {
        _trialUsedHere = _m.TrialUsedHere;
        _trialStillRunning = _m.TrialStillRunning;
        setSize(480);
        _m.NoteChoiceTrialFormPresented(true);
    }

    /// <summary>
    /// The choice screen. With a trial refused here, the recovery (enter a key, buy, or explore);
    /// otherwise the trial form: an email, the agreement to the EULA, Start (open only when
    /// <see cref="TrialStart.CanStartTrial"/> allows), then key entry, buying, exploring the
    /// sample, and quitting.
    /// </summary>
    private FrameworkElement trialForm()
    {
        var stack = new StackPanel { Margin = new Thickness(24) };
        if (_trialUsedHere)
        {
            stack.Children.Add(trialMessaging());
            stack.Children.Add(quitLink());
            return stack;
        }
        stack.Children.Add(Theming.Heading("Try Stratum free"));
        stack.Children.Add(note(Loc.T("Start your {0}-day trial. Your email is where we send your trial details.",
            TrialStart.DefaultTrialDays)));
        var email = new TextBox
        {
            Text = _trialEmail,
            FontSize = 14 * StratumTheme.InterfaceScale,
            Margin = new Thickness(0, 14, 0, 0),
            Padding = new Thickness(4),
        };
        stack.Children.Add(email);
        var agree = new CheckBox { Margin = new Thickness(0, 12, 0, 0), VerticalContentAlignment = VerticalAlignment.Center };
        agree.Content = eulaLinkText();
        stack.Children.Add(agree);
        var error = Theming.Label("", 13);
        error.Foreground = Theming.ErrorText;
        error.TextAlignment = TextAlignment.Left;
        error.Visibility = Visibility.Collapsed;
        error.Margin = new Thickness(0, 8, 0, 0);
        stack.Children.Add(error);

        bool working = false;
        var start = Theming.Primary("Start free trial");
        start.HorizontalAlignment = HorizontalAlignment.Stretch;
        start.Margin = new Thickness(0, 14, 0, 0);
        void Update() => start.IsEnabled = TrialStart.CanStartTrial(agree.IsChecked == true, _trialEmail, working);
        Update();
        email.TextChanged += (_, _) =>
        {
            _trialEmail = email.Text;
            Update();
        };
        agree.Checked += (_, _) =>
        {
            _m.NoteChoiceTrialFormState(_trialEmail.Trim().Length > 0, true);
            Update();
        };
        agree.Unchecked += (_, _) => Update();
        // A click on the disabled button lands on its host; it is noted, so the form's friction shows.
        var startHost = new Border { Background = Brushes.Transparent, Child = start };
        startHost.PreviewMouseLeftButtonDown += (_, _) =>
        {
            if (!start.IsEnabled) _m.NoteOnboarding(ExploreEvent.StartDisabledClick, null);
        };
        start.Click += async (_, _) =>
        {
            working = true;
            Update();
            error.Visibility = Visibility.Collapsed;
            _m.NoteOnboarding(ExploreEvent.ChoiceTrialClicked, null);
            var failure = await _m.StartTrialAsync(_trialEmail);
            working = false;
            if (failure is null) return;
            if (_m.TrialUsedHere)
            {
                returnToTrialForm();
                return;
            }
            error.Text = failure;
            error.Visibility = Visibility.Visible;
            Update();
        };
        stack.Children.Add(startHost);

        var links = new WrapPanel { Margin = new Thickness(0, 14, 0, 0) };
        var key = Theming.Link("I have a license key");
        key.Margin = new Thickness(0, 0, 14, 0);
        key.Click += trialEntryClicked;
        var buy = Theming.Link("gate.buy");
        buy.Margin = new Thickness(0, 0, 14, 0);
        buy.Click += buyFirstClicked;
        var explore = Theming.Link("Explore the sample");
        explore.Margin = new Thickness(0, 0, 14, 0);
        explore.Click += (_, _) => _m.ChooseExplore();
        links.Children.Add(key);
        links.Children.Add(buy);
        links.Children.Add(explore);
        links.Children.Add(quitLink());
        stack.Children.Add(links);
        return stack;
    }

    private Button quitLink()
    {
        var quit = Theming.Link("Quit Stratum");
        quit.HorizontalAlignment = HorizontalAlignment.Left;
        quit.Margin = new Thickness(0, 10, 0, 0);
        quit.Click += quitClicked;
        return quit;
    }

    /// <summary>
    /// Quits the app: the entry gate closes (and the app quits behind it); a gate over a session
    /// shuts the app down, since the session may not continue.
    /// </summary>
    private void quitClicked(object sender, RoutedEventArgs e)
    {
        _m.NoteOnboarding(_m.Gate.Kind == LicenseGate.GateKind.NeedsActivation ? ExploreEvent.StartQuit : ExploreEvent.ChoiceQuit, null);
        commitTrialConsentState();
        _allowClose = true;
        if (_dismissible) Close();
        else Application.Current.Shutdown();
    }

    /// <summary>Why the app is blocked, with what can be done about it: retry, another key, buy, download, quit.</summary>
    private FrameworkElement blockedPanel(LicenseBlock block)
    {
        var stack = new StackPanel { Margin = new Thickness(24) };
        stack.Children.Add(Theming.Heading("Stratum can't open"));
        stack.Children.Add(note(Loc.T(BlockMessage(block.Kind))));
        if (!string.IsNullOrWhiteSpace(block.Message))
        {
            var detail = note(block.Message);
            detail.Margin = new Thickness(0, 6, 0, 0);
            stack.Children.Add(detail);
        }
        var support = note(Loc.T("Questions? Write to {0}.", _m.SupportEmail));
        support.Margin = new Thickness(0, 10, 0, 0);
        stack.Children.Add(support);

        var actions = new WrapPanel { Margin = new Thickness(0, 16, 0, 0) };
        var retry = Theming.Primary("Try again");
        retry.Margin = new Thickness(0, 0, 10, 6);
        retry.Click += async (_, _) =>
        {
            retry.IsEnabled = false;
            await _m.RetryAsync();
            retry.IsEnabled = true;
        };
        actions.Children.Add(retry);
        if (block.Kind is LicenseBlock.BlockKind.UpdateRequired or LicenseBlock.BlockKind.UpdatesExpired)
        {
            var download = Theming.Secondary("Download Stratum");
            download.Margin = new Thickness(0, 0, 10, 6);
            download.Click += (_, _) => Theming.OpenUrl(LicensingConfig.DownloadUrl);
            actions.Children.Add(download);
        }
        var key = Theming.Secondary("gate.enter-key");
        key.Margin = new Thickness(0, 0, 10, 6);
        key.Click += trialEntryClicked;
        actions.Children.Add(key);
        var buy = Theming.Secondary("gate.buy");
        buy.Margin = new Thickness(0, 0, 10, 6);
        buy.Click += buyFirstClicked;
        actions.Children.Add(buy);
        stack.Children.Add(actions);
        stack.Children.Add(quitLink());
        return stack;
    }

    /// <summary>The key box of the license form, with its own error line.</summary>
    private FrameworkElement licenseCodeInput()
    {
        var panel = new StackPanel();
        _keyInput = new TextBox
        {
            FontSize = 14 * StratumTheme.InterfaceScale,
            Padding = new Thickness(4),
        };
        _keyError = Theming.Label("", 13);
        _keyError.Foreground = Theming.ErrorText;
        _keyError.TextAlignment = TextAlignment.Left;
        _keyError.Visibility = Visibility.Collapsed;
        _keyError.Margin = new Thickness(0, 8, 0, 0);
        panel.Children.Add(_keyInput);
        panel.Children.Add(_keyError);
        // The window is already loaded when the form replaces its content, so the box focuses on its own Loaded.
        _keyInput.Loaded += (_, _) => _keyInput?.Focus();
        return panel;
    }

    /// <summary>
    /// Activates the typed key. Success changes the gate, which dismisses the window; a failure
    /// shows its message under the box.
    /// </summary>
    private async void continueFromGate()
    {
        if (_keyInput is null || _keyError is null) return;
        _keyError.Visibility = Visibility.Collapsed;
        _keyInput.IsEnabled = false;
        _licenseActivated = true;
        var failure = await _m.ActivateKeyAsync(_keyInput.Text);
        _keyInput.IsEnabled = true;
        if (failure is null) return;
        _licenseActivated = false;
        _keyError.Text = failure;
        _keyError.Visibility = Visibility.Visible;
    }

    /// <summary>Continue on the EULA form: accepts the agreement with the marketing choice as ticked.</summary>
    private async void eulaContinueClicked(object sender, RoutedEventArgs e)
    {
        if (sender is UIElement button) button.IsEnabled = false;
        bool accepted = await _m.AgreeToCurrentEulaAsync(_eulaConsent);
        if (!accepted && sender is UIElement again) again.IsEnabled = true;
    }

    /// <summary>Shows the HTML in the view once its engine is ready; without the WebView2 runtime the view stays empty.</summary>
    private static async void showDocument(WebView2 view, string html)
    {
        try
        {
            await view.EnsureCoreWebView2Async();
            view.NavigateToString(html);
        }
        catch (Exception) { }
    }

    /// <summary>A move this window did not make itself is the user's, after which it is no longer re-centred.</summary>
    private void notifyMovedIfUserInitiated(object? sender, EventArgs e)
    {
        if (!IsLoaded) return;
        if (_appliedOrigin is { } origin && Math.Abs(Left - origin.X) < 1 && Math.Abs(Top - origin.Y) < 1) return;
        _userMovedWindow = true;
    }

    /// <summary>Centres the window over its owner when the owner shows, else on the work area.</summary>
    private void applyOwnWindowPlacement()
    {
        if (_userMovedWindow || !IsLoaded) return;
        double width = ActualWidth, height = ActualHeight;
        Rect area = Owner is { } owner && ownerWindowIsVisible(owner)
            ? new Rect(owner.Left, owner.Top, owner.ActualWidth, owner.ActualHeight)
            : SystemParameters.WorkArea;
        var origin = new Point(area.Left + (area.Width - width) / 2, area.Top + (area.Height - height) / 2);
        _appliedOrigin = origin;
        _lastSize = new Size(width, height);
        Left = origin.X;
        Top = origin.Y;
    }

    /// <summary>A fixed width; the height follows the content.</summary>
    private void setSize(double w)
    {
        SizeToContent = SizeToContent.Height;
        Width = w;
        SetDialogPosition();
    }
}
