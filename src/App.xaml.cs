using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;
using StratumWin.Theme;

namespace StratumWin;

/// <summary>The "don't crash on the user" layer.
/// Every unhandled Dispatcher exception is logged, surfaced once
/// in a non-scary way, and the app keeps running - more usable
/// than dying, regardless of how it died. Paired with crash-
/// proofing of the specific known crashers, this is the generic
/// safety net underneath.</summary>
public partial class App : Application
{
    public static LicenseManager License { get; private set; }   // one instance per app
    private bool _presentingGate;

    public static bool ExploreSampleOpened { get; set; }

    /// <summary>A Quick Tour requested the active sample core; the first load
    /// following (the opening tab observes it) turns the tour on.</summary>
    public static bool PendingTourOnNextDataset { get; set; }

    /// <summary>This session's unhandled-exception log, under the user
    /// temp directory (per-user rather than a fixed shared path).</summary>
    public static string CrashLogPath
        => Path.Combine(Path.GetTempPath(), "StratumWin_crash.log");

    /// <summary>
    /// Brings the session forward and opens files delivered from outside
    /// (arguments or another instance), once the licence allows importing
    /// the user's own data.
    /// </summary>
    internal void OpenIncomingFiles(string[] paths)
    {
        // MainWindow can still be null, so any open window is brought forward instead.
        var window = MainWindow
            ?? Windows.OfType<Window>().FirstOrDefault();
        window?.Activate();
        // Blank and nonexistent paths are dropped before the licence check, so an empty or stale
        // argument list never raises the unlock prompt.
        var files = paths.Where(p => !string.IsNullOrWhiteSpace(p) && File.Exists(p)).ToArray();
        if (files.Length == 0) return;
        // A missing licence manager does not block. Only an explicit refusal stops the whole
        // batch.
        if (License?.RequireUnlock(LicenseManager.UnlockReason.ImportOwnData,
            LicenseManager.UnlockOrigin.ExternalFile) == false) return;
        foreach (var path in files) OpenOneFile(path);
    }

    private void OpenOneFile(string path)
    {
        // The cursor is reset in finally on every path, a failed import included, so a busy cursor
        // set while opening is never left behind.
        try
        {
            // A file already open in a window is brought to the front rather than opened a second
            // time.
            if (StratumWin.MainWindow.ActivateWindowShowing(path)) return;
            if (path.EndsWith(".stratumflow", StringComparison.OrdinalIgnoreCase))
            {
                WorkflowEditorWindow.Open(null, path);
                return;
            }
            // A null dataset means the import produced nothing, and no window is opened.
            var dataset = TextImportRoute.Import(null, path, "drop", "Could not open file");
            if (dataset is not null) ShowInWindow(dataset, path);
        }
        finally { Mouse.OverrideCursor = null; }
    }

    private static void ShowInWindow(Dataset ds, string path)
    {
        // The note records the extension and the row and column counts before the window appears.
        License?.NoteOutputProduced(LicenseManager.UnlockReason.ImportOwnData,
            Path.GetExtension(path), new LicenseManager.DataShape(ds.RowCount, ds.ColumnCount));
        var window = new StratumWin.MainWindow();
        window.OpenDataset(ds, path, false);
        window.Show();
        window.Activate();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        if (!SingleInstance.TryAcquire())
        {
            // A copy is already open: hand our arguments to it and
            // stand down, so three opens land in one window and
            // three recent-file entries.
            SingleInstance.SendToPrimary(e.Args);
            Shutdown();
            return;
        }
        // Later copies reach this instance through the server started here.
        SingleInstance.StartServer(Dispatcher);
        // Handlers are attached before any window exists, so failures while starting up are logged
        // too.
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        // AppDomain exceptions cannot be marked handled, so they are only logged.
        AppDomain.CurrentDomain.UnhandledException += (_, args) => Log("AppDomain", args.ExceptionObject as Exception);

        // Language before any window exists, so what is first shown
        // is already in the chosen language.
        Loc.Configure(Preferences.Load().UiLanguage);
        // The scale is set before any window loads, so InstallInterfaceTextBase applies the chosen
        // body size.
        StratumTheme.SetInterfaceScale(Preferences.Load().InterfaceTextSize);

        Controls.MontageTableText.Register();

        base.OnStartup(e);
        InstallInteractionHandlers();
        InstallInterfaceTextBase();

        // The resolver is read when needed, so it reflects the locale at that moment.
        EulaDocument.LocaleResolver = () => Loc.Locale;

        License = new LicenseManager();
        LocalAskClient local = LocalAskClient.FromPreferences(Preferences.Load());
        AskPanel.DefaultLocal = AskAnswererNative.LocalShips ? local : null;
        // The saved preferences reach the engine once at start; each later edit applies them again.
        // ApplyToEngine logs a failure and leaves the engine's defaults.
        Preferences.Load().ApplyToEngine();

        // Anything other than Licensed passes through the gate before any session window.
        bool gated = License.Gate.Kind != LicenseGate.GateKind.Licensed;
        if (gated)
        {
            // With no other window open, closing the modal gate would otherwise end the
            // application before the welcome appears.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            new LicenseGateWindow(License, entering: true).ShowDialog();
            // If the gate still calls for the licensing surface after the dialog, the user did not
            // get through, so the app quits.
            if (LicensedRootRule.ShowsLicensingSurface(License.Gate.Kind))
            {
                Shutdown();
                return;
            }
        }

        // Subscribed only after the entry gate, so that gate's own transitions do not present a
        // second one.
        License.StateChanged += OnLicenseGateChanged;

        var welcome = new WelcomeWindow();
        MainWindow = welcome;
        welcome.Show();
        // Back to the normal rule once the welcome is up.
        if (gated) ShutdownMode = ShutdownMode.OnLastWindowClose;

        // Files delivered later by another instance open here.
        SingleInstance.DeliverTo(OpenIncomingFiles);

        // Background priority lets the welcome render before the files open.
        if (e.Args.Length > 0)
            Dispatcher.BeginInvoke(new Action(
                () => OpenIncomingFiles(e.Args)),
                System.Windows.Threading.DispatcherPriority.Background);        // shown after the first surface
        Updater.Initialize();
    }

    /// <summary>
    /// When the gate closes while a session is showing, the licensing
    /// surface appears over the open session.
    /// </summary>
    private void OnLicenseGateChanged()
    {
        // The flag stops a burst of state changes from queueing several gate dialogs.
        if (License is null || _presentingGate) return;
        if (LicensedRootRule.ShowsAppContent(License.Gate.Kind)) return;
        _presentingGate = true;
        // Deferred past the raising transition: presenting synchronously
        // inside the gate's event would pump a nested dialog into a state
        // the raising code has not finished unwinding.
        Dispatcher.BeginInvoke(new Action(PresentGateOverSession), System.Windows.Threading.DispatcherPriority.Normal);
    }

    private void PresentGateOverSession()
    {
        // The flag clears in finally, even if the dialog throws, so later changes can present the
        // gate again.
        try
        {
            // Re-evaluate at presentation time, the gate may have cleared
            // in the gap.
            if (License is null || LicensedRootRule.ShowsAppContent(License.Gate.Kind)) return;
            // Any visible non-gate window becomes the owner, so the gate sits over the session.
            // With none, it opens unowned.
            var owner = Windows.OfType<Window>()
                .FirstOrDefault(w => w.IsVisible && w is not LicenseGateWindow);
            var gate = new LicenseGateWindow(License, entering: false);
            if (owner is not null) gate.Owner = owner;
            gate.ShowDialog();
            if (License.PendingStartTour)
            {
                // A tour requested from the gate needs a welcome window, and one is created if
                // none exists.
                var wc = Windows.OfType<WelcomeWindow>().FirstOrDefault()
                         ?? new WelcomeWindow();
                if (!wc.IsVisible) wc.Show();
                wc.TakePendingStartTour();
            }
        }
        finally { _presentingGate = false; }
    }

    protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
    {
        base.OnSessionEnding(e);
        // The log-off is held only when there is unsaved work. Otherwise it proceeds.
        if (e.Cancel || !AppMenuCommands.AnyUnsavedWork()) return;
        // Hold the log-off and run the normal quit cascade instead.
        e.Cancel = true;
        // Deferred so this handler returns before the quit dialogs run.
        Dispatcher.BeginInvoke(new Action(AppMenuCommands.QuitApplication), System.Windows.Threading.DispatcherPriority.Normal);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        LocalAskRuntime.Shared.Stop();
        // The flush waits at most two seconds and any failure is ignored, so exit never hangs on
        // it.
        try { License?.FlushExploreTelemetry().Wait(TimeSpan.FromSeconds(2)); } catch { }
        // Releasing the hold lets a new copy start as the primary.
        SingleInstance.Release();
        Updater.Shutdown();
        base.OnExit(e);
    }

    private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // Marking every exception handled is what keeps the app running.
        e.Handled = true;
        if (DispatcherExceptionFilter.IsBenignContainerGeneratorReentrancy(e.Exception))
        {
            // Cosmetic, swallowed by the rule, but never fully silent: one
            // log entry per session gives the next occurrence something
            // to point at, without per-incident spam.
            if (!_benignLogged)
            {
                _benignLogged = true;
                WriteLogEntry("Dispatcher (benign WPF re-entrancy, swallowed; logged once per session)", e.Exception);
            }
            return;
        }
        Log("Dispatcher", e.Exception);
        // Only the first error shows a dialog. Later ones reach the log only.
        if (_dialogShown) return;     // surface once; never spam
        _dialogShown = true;
        MessageBox.Show(
            Loc.T("An unexpected error occurred and was logged (the app will keep running):\n\n{0}: {1}\n\nDetails: {2}",
                  e.Exception.GetType().Name, e.Exception.Message, CrashLogPath),
            "Stratum", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private static string _lastMessage;
    private static int _logCount;
    private static bool _benignLogged;

    private static void Log(string source, Exception ex)
    {
        if (ex is null) return;
        // A message equal to the previous one is skipped, and once 201 entries are written,
        // nothing more is logged. The benign path above bypasses this cap.
        if (ex.Message == _lastMessage || _logCount > 200) return;   // cap noise
        _lastMessage = ex.Message;
        _logCount++;
        WriteLogEntry(source, ex);
    }

    /// <summary>Appends one timestamped entry to the crash log at <see cref="CrashLogPath"/>.</summary>
    private static void WriteLogEntry(string source, Exception ex) => CrashLog.Append(CrashLogPath, source, ex);

    private bool _dialogShown;

    /// <summary>Whole-app interaction notes for licensing: every gesture
    /// in every window, from one place, handled events included.</summary>
    private static void InstallInteractionHandlers()
    {
        // The final true includes handled events, so gestures consumed by controls still count.
        EventManager.RegisterClassHandler(typeof(Window),
            UIElement.PreviewMouseDownEvent,
            new MouseButtonEventHandler((s, a) => NoteInteraction(s, a, InteractionKind.Click)), true);
        // Keyboard interaction is the keydown, no repeat flag; key text
        // never leaves the element.
        EventManager.RegisterClassHandler(typeof(Window),
            UIElement.PreviewKeyDownEvent,
            new KeyEventHandler((s, a) => { if (!a.IsRepeat) NoteInteraction(s, a, InteractionKind.Keyboard); }), true);
        EventManager.RegisterClassHandler(typeof(Window),
            UIElement.PreviewMouseWheelEvent,
            new MouseWheelEventHandler((s, a) => NoteInteraction(s, a, InteractionKind.Wheel)), true);
    }

    /// <summary>The interface's text base: every window inherits the
    /// body size as its FontSize, set at load only when nothing
    /// explicit won.</summary>
    private static void InstallInterfaceTextBase()
    {
        EventManager.RegisterClassHandler(typeof(Window),
            FrameworkElement.LoadedEvent, new RoutedEventHandler((s, _) =>
        {
            // Only a window with no local FontSize takes the body size. A value set in XAML or
            // code wins.
            if (s is Window w && w.ReadLocalValue(Control.FontSizeProperty)
                == DependencyProperty.UnsetValue)
                w.FontSize = StratumTheme.BodySize;
        }));
    }

    internal static void NoteInteraction(object sender,
        RoutedEventArgs args, InteractionKind kind)
    {
        // Keyboard notes carry no target, so neither the key nor the element is recorded.
        License?.NoteInteraction(kind, kind == InteractionKind.Keyboard
            ? null : InteractionTargets.Of(args.OriginalSource, sender as Window)?.ToString());
    }
}
