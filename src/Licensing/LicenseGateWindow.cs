using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using StratumWin.Theme;

namespace StratumWin.Licensing;

/// <summary>
/// The signed-out experience: enter a key, buy first, or agree to the EULA
/// before the app opens.
/// </summary>
public sealed partial class LicenseGateWindow : Window
{
    /// <summary>
    /// Every form reads its state from this manager; Render is subscribed to its StateChanged and
    /// unsubscribed in Window_Closed.
    /// </summary>
    private readonly LicenseManager _m;
    private bool _closing;
    private bool _licenseActivated;
    private bool _trialUsedHere;
    private bool _trialStillRunning;
    /// <summary>
    /// Fixed at construction. When false, Window_Closing cancels every close until
    /// DismissGateWindow sets _allowClose.
    /// </summary>
    private readonly bool _dismissible; // when false, closing is refused until the gate allows it
    private bool _allowClose;
    private bool _userMovedWindow;
    private Point? _appliedOrigin;
    private Size _lastSize;
    private string _trialEmail = "";

    /// <summary>
    /// <paramref name="entering"/>: the gate before any session, which may be closed (the app then
    /// quits unless the licence opened). A gate over an open session refuses to close until the
    /// licence lets the session show again.
    /// </summary>
    public LicenseGateWindow(LicenseManager manager, bool entering = true)
    {
        _m = manager;
        _dismissible = entering;
        Title = "Stratum";
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ResizeMode = ResizeMode.NoResize;
        Background = System.Windows.Media.Brushes.White;
        FontFamily = new System.Windows.Media.FontFamily("Segoe UI Variable Text, Segoe UI, Arial");
        Width = 460; Height = 420;
        // Subscribing before the first Render means a gate change during construction still
        // redraws; Window_Closed removes the handler so a closed window is never re-rendered.
        _m.StateChanged += Render;
        Closing += Window_Closing;
        Closed += Window_Closed;
        // Positioning waits for Loaded so the window has a real size before it is placed.
        Loaded += (_, _) =>
        {
            SetDialogPosition();
            // The constructor's Render could not dismiss a window that was not loaded yet.
            if (LicensedRootRule.ShowsAppContent(_m.Gate.Kind)) DismissGateWindow();
        };
        wireOwnWindowMoveSuppression();
        // The first Render runs in the constructor, before Loaded, so a Licensed or Exploring gate
        // reaches DismissGateWindow while IsLoaded is false; the Loaded handler dismisses it then.
        Render();
    }

    private void wireOwnWindowMoveSuppression()
    {
        LocationChanged += notifyMovedIfUserInitiated;
    }

    /// <summary>
    /// Rebuilds the whole window for the current gate kind. It runs on every StateChanged, so each
    /// branch must be safe to repeat.
    /// </summary>
    private void Render()
    {
        // Any kind other than NeedsActivation records that the trial form is no longer on screen,
        // so that flag always follows what the user sees.
        if (_m.Gate.Kind != LicenseGate.GateKind.NeedsActivation)
        {
            _m.NoteChoiceTrialFormPresented(false);
        }
        switch (_m.Gate.Kind)
        {
            case LicenseGate.GateKind.Checking:
                setSize(460, 360);
                Content = checkingPanel();
                break;

            case LicenseGate.GateKind.NeedsActivation:
                renderTrialForm();
                Content = trialForm();
                break;

            case LicenseGate.GateKind.Exploring:
                DismissGateWindow();
                break;

            case LicenseGate.GateKind.NeedsEula:
                setSize(560, 600);
                Content = eulaConsentForm();
                break;

            case LicenseGate.GateKind.Blocked:
                // Block is assumed non-null whenever the kind is Blocked; a null here throws on
                // the cast.
                Content = blockedPanel((LicenseBlock)_m.Gate.Block!);
                // Content is set before the resize, so the deferred placement measures the blocked
                // panel and not the previous form.
                setSize(460);
                break;

            case LicenseGate.GateKind.Licensed:
                DismissGateWindow();
                break;
        }
    }

    private void SetDialogPosition()
    {
        // Once the user has dragged the window, later resizes keep their position instead of
        // re-centring it.
        if (_userMovedWindow) return;
        // Defer to current layout so ActualWidth/Height reflect what's rendered
        // after `Content` is set.
        Dispatcher.BeginInvoke(new Action(applyOwnWindowPlacement), System.Windows.Threading.DispatcherPriority.Loaded);
    }

    /// <summary>
    /// Switching to Manual first means an earlier SizeToContent value cannot override the explicit
    /// width and height.
    /// </summary>
    private void setSize(double w, double h)
    {
        SizeToContent = SizeToContent.Manual;
        Width = w;
        Height = h;
        SetDialogPosition();
    }

    /// <summary>
    /// Runs on every exit from the trial form and on close. It is skipped after activation so a
    /// licensed user is never recorded as having abandoned the trial.
    /// </summary>
    private void commitTrialConsentState()
    {
        if (_licenseActivated) return;
        // Only whether a non-blank email was typed is passed on, never the address. Whitespace
        // alone counts as empty.
        _m.NoteChoiceTrialFormState(_trialEmail.Trim().Length > 0, false);
        _m.NoteChoiceTrialAbandonedIfNeeded();
    }

    /// <summary>
    /// The _closing guard makes repeat calls harmless when several StateChanged events arrive.
    /// Setting DialogResult closes a window shown with ShowDialog.
    /// </summary>
    private void DismissGateWindow()
    {
        if (_closing || !IsLoaded) return;
        _closing = true;
        // _allowClose must be set before DialogResult, because the close it triggers goes through
        // Window_Closing.
        _allowClose = true;
        DialogResult = true;
    }

    private FrameworkElement checkingPanel()
    {
        var p = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        p.Children.Add(new System.Windows.Controls.ProgressBar
        {
            IsIndeterminate = true, Width = 200, Height = 4,
            Margin = new Thickness(0, 0, 0, 16),
        });
        p.Children.Add(Theming.Label(Loc.T("gate.checking-label"), 13));
        return p;
    }

    private void returnToTrialForm()
    {
        commitTrialConsentState();
        renderTrialForm();
        Content = trialForm();
    }

    // A running trial gets its own heading and blurb; after the trial has
    // ended the panel also offers to keep exploring locally.
    private FrameworkElement trialMessaging()
    {
        var stack = new StackPanel();
        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = Loc.T(_trialStillRunning ? "gate.heading" : "gate.recovery-heading"),
            FontSize = 17 * StratumTheme.InterfaceScale, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap,
        });
        stack.Children.Add(note(Loc.T(_trialStillRunning ? "gate.still-running" : "gate.recovery-blurb")));
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
        var enterKey = Theming.Primary("gate.enter-key");
        enterKey.Click += trialEntryClicked;
        var buy = Theming.Secondary("gate.buy");
        buy.Margin = new Thickness(10, 0, 0, 0);
        buy.Click += buyFirstClicked;
        actions.Children.Add(enterKey);
        actions.Children.Add(buy);
        stack.Children.Add(actions);
        var explore = Theming.Link("gate.explore-locally");
        explore.HorizontalAlignment = HorizontalAlignment.Left;
        explore.Margin = new Thickness(0, 10, 0, 0);
        explore.Click += exploreLocallyClicked;
        if (!_trialStillRunning)
        {
            stack.Children.Add(explore);
        }
        return stack;
    }

    private FrameworkElement eulaLinkText()
    {
        string text = Loc.T("gate.eula-notice");
        var block = new System.Windows.Controls.TextBlock
        {
            FontSize = 13 * StratumTheme.InterfaceScale, TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Splits the localized text into the part before <a>, the link text, and the rest.
        // Example: "Read the <a>EULA</a>." gives "Read the ", "EULA" and ".". Singleline lets a
        // translation span several lines.
        var match = Regex.Match(text, "^(.*?)<a>(.*?)(</a>)(.*)$", RegexOptions.Singleline);
        // A translation without the markers is shown as plain text, and the whole block opens the
        // EULA window so it stays reachable.
        if (!match.Success)
        {
            block.Text = text;
            block.Cursor = Cursors.Hand;
            block.MouseLeftButtonUp += exploreClicked;
            return block;
        }
        // Empty runs are skipped so a link at the very start or end adds no blank inline.
        if (match.Groups[1].Value.Length > 0)
        {
            block.Inlines.Add(new Run(match.Groups[1].Value));
        }
        var link = new Hyperlink(new Run(match.Groups[2].Value))
        {
            Foreground = StratumTheme.AccentText,
        };
        link.Click += viewEulaClicked;
        block.Inlines.Add(link);
        if (match.Groups[4].Value.Length > 0)
        {
            block.Inlines.Add(new Run(match.Groups[4].Value));
        }
        return block;
    }
}
