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

namespace StratumWin
{
    public partial class WelcomeWindow : Window
    {
        public WelcomeWindow()
        {
            InitializeComponent();
            CardRoot.Width = EngineConstants.WelcomeCard.Width;
            CardRoot.Height = EngineConstants.WelcomeCard.Height;
            HeroIcon.Source = AppInfo.AppIcon();
            Icon = AppInfo.AppIcon();
            LoadRecents();
            UpdateTourOffer();
            UpdateBackToSampleLink();
            Activated += (_, _) =>
            {
                // Re-read on every activation because other windows can change recents, license
                // state or datasets while this one is inactive.
                LoadRecents();
                UpdateTourOffer();
                UpdateImportGuide();
                UpdateBackToSampleLink();
            };
            // Load can refocus an existing welcome window without firing Activated (the
            // raise only focuses) — this catches the just-opened-the-last-data-window case.
            Loaded += (_, _) => UpdateImportGuide();
            // Two handlers are subscribed on the license, which outlives this window. Both are
            // removed on Closed so a closed window is neither updated nor kept alive by the
            // license.
            if (App.License is { } walkPickup)
                walkPickup.StateChanged += UpdateImportGuide;
            if (App.License is { } licenseToWelcome)
                licenseToWelcome.StateChanged += UpdateBackToSampleLink;
            // Unsubscribe from the license state once the window closes.
            Closed += (_, _) =>
            {
                if (App.License is { } licenseToCleanup)
                {
                    licenseToCleanup.StateChanged -= UpdateImportGuide;
                    licenseToCleanup.StateChanged -= UpdateBackToSampleLink;
                }
            };
            Loaded += (_, _) => BootstrapExploreIfNeeded();
            Loaded += (_, _) => TakePendingStartTour();
            PreviewKeyDown += OnMenuShortcut;
        }

        // One display preference across all welcome cards, kept in the license state.
        private static bool ImportGuideDismissed
        {
            // With no license the guide counts as not dismissed. Writes are dropped, so nothing
            // persists.
            get => App.License?.ImportGuideDismissed ?? false;
            set { if (App.License is { } license) license.ImportGuideDismissed = value; }
        }

        private StratumWin.Onboarding.ImportGuideView? _importGuide;

        private static bool HasUserDataset =>
            System.Windows.Application.Current.Windows.OfType<MainWindow>().Any(w => w.HasUserDataset);

        // Explore users never get the sidebar — they start from the sample and "+" adds
        // media. Licensed users chose the sidebar at onboarding (first run, or back via Help).
        private static bool WantsImportGuide
        {
            get
            {
                var license = App.License;
                // The guide is wanted only for licensed, full-edition users whose first-run choice
                // maps to the import-guide sidebar. An unparseable choice token means no guide.
                if (license == null || license.Gate.Kind != LicenseGate.GateKind.Licensed)
                    return false;
                if (license.Edition is not (LicenseEdition.Standard or LicenseEdition.Pro))
                    return false;
                return FirstRunFlow.ChoiceFromToken(license.FirstRunChoice)
                           is { } choice
                       && FirstRunFlow.SidebarFor(choice) == FirstRunFlow.Sidebar.ImportGuide;
            }
        }

        /// <summary>
        /// Opens the third pane when it should show: licensed, guided import chosen and not
        /// dismissed, and the pane isn't already up. A pane that's open just tracks the live
        /// dataset state.
        /// </summary>
        private void UpdateImportGuide()
        {
            if (WantsImportGuide)
            {
                // An open pane is only refreshed, even if dismissed was set elsewhere, so it is
                // never reopened or stacked.
                if (_importGuide is not null)
                {
                    _importGuide.Refresh(HasUserDataset);
                    return;
                }
                // A dismissed pane stays closed until the link or Help ▸ Guided Tour clears the
                // flag.
                if (ImportGuideDismissed)
                    return;
                PresentImportGuide();
            }
            else if (_importGuide is not null)
            {
                // Paid later (key or Start over) with the pane open: don't leave the
                // wizard up — `+`/Open/Import serve them from here on.
                CloseImportGuide();
            }
            UpdateImportGuideLink();
        }

        /// <summary>Any window adding data refreshes the pane on every welcome window.</summary>
        internal static void NoteDatasetsChanged()
        {
            if (System.Windows.Application.Current == null) return;
            foreach (var w in System.Windows.Application.Current.Windows.OfType<WelcomeWindow>())
                w.UpdateImportGuide();
        }

        private void ShowImportGuide_Click(object sender, RoutedEventArgs e)
        {
            // Cleared before presenting so UpdateImportGuideLink hides the link that was just
            // clicked.
            ImportGuideDismissed = false;
            PresentImportGuide();
            UpdateImportGuideLink();
        }

        private void UpdateImportGuideLink()
        {
            // The link shows only when the guide is wanted but was dismissed, so it never shows
            // alongside an open pane.
            ShowImportGuideLink.Visibility = WantsImportGuide && ImportGuideDismissed
                ? Visibility.Visible : Visibility.Collapsed;
        }

        private void PresentImportGuide()
        {
            _importGuide = new StratumWin.Onboarding.ImportGuideView(() =>
                {
                    ImportGuideDismissed = true;
                    CloseImportGuide();
                },
                HasUserDataset);
            ImportGuideHost.Child = _importGuide;
            var sp = EngineConstants.WelcomeWithGuide;
            // The pane takes the width the guide layout adds beyond the plain card; the card keeps
            // its own width and only grows in height.
            ImportGuideHost.Width = sp.Width - EngineConstants.WelcomeCard.Width;
            CardRoot.Height = sp.Height;
            ImportGuideHost.Visibility = Visibility.Visible;
            UpdateImportGuideLink();
            App.License?.NoteOnboarding(
                ExploreEvent.OnboardingShown,
                FirstRunFlow.SidebarToken(FirstRunFlow.Sidebar.ImportGuide));
        }

        private void CloseImportGuide()
        {
            _importGuide = null;
            ImportGuideHost.Child = null;
            ImportGuideHost.Visibility = Visibility.Collapsed;
            // Restores the plain card height, which PresentImportGuide changed.
            CardRoot.Height = EngineConstants.WelcomeCard.Height;
            UpdateImportGuideLink();
        }

        /// <summary>Licensed users who have neither finished nor dismissed onboarding get a
        /// one-time offer of the tour. Explore users never see this.</summary>
        private static bool ShouldOfferTour =>
            App.License is { } license
            && license.Gate.Kind == LicenseGate.GateKind.Licensed
            && license.Edition is not (LicenseEdition.Standard or LicenseEdition.Pro)
            && !license.OnboardingCompleted
            && !license.OnboardingDismissed
            && !license.PaidTourOffered;

        private void UpdateTourOffer()
        {
            TourOffer.Visibility = ShouldOfferTour ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TakeTour_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons mark the offer as made, so it appears at most once whether taken or
            // declined.
            if (App.License is { } license) license.PaidTourOffered = true;
            TourOffer.Visibility = Visibility.Collapsed;
            StartTour();
        }

        private void DismissTour_Click(object sender, RoutedEventArgs e)
        {
            if (App.License is { } license) license.PaidTourOffered = true;   // once
            TourOffer.Visibility = Visibility.Collapsed;
        }

        /// <summary>Starts the tour when one was requested before this window was shown.</summary>
        public void TakePendingStartTour()
        {
            // Consuming clears the request, so a second Loaded or call does not start the tour
            // again.
            if (App.License?.ConsumePendingStartTour() == true)
                StartTour();
        }

        /// <summary>
        /// The paid tour: walk an open data window when one is picked, else open the sample
        /// so the first run is the tour.
        /// </summary>
        private void StartTour()
        {
            var windows = System.Windows.Application.Current.Windows.OfType<MainWindow>().ToList();
            // Each flag is true for a window without user data, meaning it holds the sample. A
            // negative index means no window is picked, and the sample is opened instead.
            int preferred = OnboardingTourTarget.PreferredIndex(windows.ConvertAll(w => !w.HasUserDataset));
            var target = preferred >= 0 ? windows[preferred] : null;
            if (target != null)
            {
                target.Activate();
                target.StartWalkThrough();
                return;
            }
            try
            {
                // Set before the sample opens so the tour starts on that first dataset. Both flags
                // are rolled back in the catch, so a failed load leaves no tour or sample marker
                // pending.
                App.PendingTourOnNextDataset = true;
                // Only Explore users have ExploreSampleOpened set here, so licensed users keep
                // their once-per-launch sample bootstrap untouched.
                if (App.License?.Gate.Kind == LicenseGate.GateKind.Exploring)
                    App.ExploreSampleOpened = true;
                var sample = SampleDataset.Load();
                var main = new MainWindow();
                main.OpenDataset(sample, "Housing Market");
                main.Show();
                // The sample's work runs with the view already up.
                Dispatcher.BeginInvoke(() => main.Activate(),
                    System.Windows.Threading.DispatcherPriority.Loaded);
            }
            catch (Exception ex)
            {
                App.PendingTourOnNextDataset = false;
                if (App.License?.Gate.Kind == LicenseGate.GateKind.Exploring)
                    App.ExploreSampleOpened = false;
                MessageBox.Show(this, Loc.T(ex.Message), Loc.T("Could not start the tour"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // ── Return-to-sample (Explore welcome) ───────────────────────────────

        private static bool Unlock(LicenseManager.UnlockReason reason, LicenseManager.UnlockOrigin origin)
            => App.License?.RequireUnlock(reason, origin) ?? true;

        private void UpdateBackToSampleLink()
        {
            BackToSampleLink.Visibility = App.License?.Gate.Kind == LicenseGate.GateKind.Exploring
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Exploring users who closed the sample land here with the recent-files flow;
        /// this brings the sample back without riding the "+" paywall.
        /// </summary>
        private void BackToSample_Click(object sender, RoutedEventArgs e)
        {
            // Bringing an existing sample window forward avoids a second copy. Bootstrap then
            // opens one only if this launch has not opened it yet.
            if (System.Windows.Application.Current.Windows.OfType<MainWindow>()
                    .FirstOrDefault(w => w.HoldsTheSample) is { } main)
            {
                // A window still holds the sample: bring it forward.
                main.Activate();
            }
            else
            {
                BootstrapExploreIfNeeded();
            }
        }

        /// <summary>
        /// Explore users start from the sample, not "Load data" — once per launch.
        /// </summary>
        private void BootstrapExploreIfNeeded()
        {
            if (App.License?.Gate.Kind != LicenseGate.GateKind.Exploring) return;
            // Set before the load so reentry from Loaded or the back link cannot open a second
            // sample. It is reset on failure so the link can retry.
            if (App.ExploreSampleOpened) return;            // one more open per launch; the link covers re-close
            App.ExploreSampleOpened = true;
            try
            {
                var sample = SampleDataset.Load();
                var main = new MainWindow();
                main.OpenDataset(sample, "Housing Market");
                main.Show();
                // The sample's work runs with the view already up.
                Dispatcher.BeginInvoke(() => main.Activate(),
                    System.Windows.Threading.DispatcherPriority.Loaded);
            }
            catch (Exception ex)
            {
                App.ExploreSampleOpened = false;
                MessageBox.Show(this, Loc.T(ex.Message), Loc.T("Could not load sample data"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void LoadRecents()
        {
            var entries = RecentFiles.Load()
                .Select(p => new RecentEntry(
                    Name: Path.GetFileNameWithoutExtension(p),
                    Folder: Path.GetDirectoryName(p) ?? "",
                    Path: p))
                .ToList();
            RecentsList.ItemsSource = entries;
            // An empty recents list is collapsed rather than shown blank.
            RecentsList.Visibility = entries.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        internal enum MenuPick { Open, Import }

        /// <summary>Load data entry point (welcome button, File menu, or Ctrl+O/Ctrl+I).</summary>
        internal void LoadData(MenuPick? fromMenu = null)
        {
            bool welcomeButton = fromMenu == null;
            // The menu and shortcuts report FileMenu. The welcome button reports ImportGuide only
            // while the pane is visible, otherwise Welcome.
            var origin = !welcomeButton ? LicenseManager.UnlockOrigin.FileMenu
                : ImportGuideHost.Visibility == Visibility.Visible ? LicenseManager.UnlockOrigin.ImportGuide
                : LicenseManager.UnlockOrigin.Welcome;
            // A refused unlock returns before any dialog opens or any pick is noted.
            if (!Unlock(LicenseManager.UnlockReason.ImportOwnData, origin)) return;

            var dlg = fromMenu switch
            {
                MenuPick.Open => new Microsoft.Win32.OpenFileDialog
                    { Filter = DatasetIO.StratumFilter, Title = DatasetIO.OpenDialogTitle },
                MenuPick.Import => DatasetIO.ImportDialog(DatasetIO.ImportFilter, Loc.T("Import a dataset")),
                _ => DatasetIO.ImportDialog(DatasetIO.LoadableFilter, Loc.T("Load data")),
            };

            // Every load attempt is noted; the welcome button with the guide open is tagged too.
            App.License?.NoteOnboarding(ExploreEvent.PickAttempt, null);
            if (welcomeButton && ImportGuideHost.Visibility == Visibility.Visible)
                App.License?.NoteOnboarding(ExploreEvent.PickButton, "importGuide");

            if (dlg.ShowDialog() != true)
            {
                App.License?.NoteImportPickerCancelled();
                return;
            }

            // Native data files open directly; anything else goes through the importers below.
            if (ExternalFileRouting.For(dlg.FileName,
                    LabelledImporter.Handles, ExcelImporter.IsExcel) == ExternalFileRoute.NotExternal)
            {
                App.License?.NoteImportFileChosen("stratum");
                OpenPath(dlg.FileName);
                return;
            }
            App.License?.NoteImportFileChosen(Path.GetExtension(dlg.FileName));
            // Known-unreadable formats stop here with their message, before any importer runs.
            if (ImportFormatSupport.UnreadableMessage(dlg.FileName, Loc.T) is { } stackedWrapped)
            {
                App.License?.NoteImportFileUnreadable(Path.GetExtension(dlg.FileName));
                MessageBox.Show(this, stackedWrapped, Loc.T("Import Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (LabelledImporter.Handles(dlg.FileName))
            {
                string spath = dlg.FileName;
                var ds = ImportProgressWindow.Import(
                    this, spath,
                    progress => LabelledImporter.Import(spath, Path.GetFileNameWithoutExtension(spath), progress),
                    "labelled",
                    "Could not import SPSS file");
                // A null result ends the load silently; the progress window owns the error and
                // cancel reporting.
                if (ds == null) return;
                App.License?.NoteOutputProduced(LicenseManager.UnlockReason.ImportOwnData,
                    Path.GetExtension(spath), new LicenseManager.DataShape(ds.RowCount, ds.ColumnCount));
                var win = new MainWindow();
                win.OpenDataset(ds, spath);
                win.Show();
                return;
            }
            if (ExcelImporter.IsExcel(dlg.FileName))
            {
                string xpath = dlg.FileName;
                var ds = ImportProgressWindow.Import(
                    this, xpath,
                    progress => ExcelImporter.Import(xpath, Path.GetFileNameWithoutExtension(xpath), progress),
                    "excel",
                    "Could not import Excel file");
                if (ds == null) return;
                App.License?.NoteOutputProduced(LicenseManager.UnlockReason.ImportOwnData,
                    Path.GetExtension(xpath), new LicenseManager.DataShape(ds.RowCount, ds.ColumnCount));
                var win = new MainWindow();
                win.OpenDataset(ds, xpath);
                win.Show();
                return;
            }
            // Text-shaped can be import-eligible or save-only; the route centralizes that
            // so button and drop stay symmetric.
            var textDs = TextImportRoute.Import(this, dlg.FileName, "button", "Could not import");
            if (textDs != null)
            {
                App.License?.NoteOutputProduced(LicenseManager.UnlockReason.ImportOwnData,
                    Path.GetExtension(dlg.FileName), new LicenseManager.DataShape(textDs.RowCount, textDs.ColumnCount));
                var win = new MainWindow();
                win.OpenDataset(textDs, dlg.FileName);
                win.Show();
            }
        }

        private void LoadData_Click(object sender, RoutedEventArgs e) => LoadData();

        // Welcome menu:
        private void MenuOpen_Click(object sender, RoutedEventArgs e) => LoadData(MenuPick.Open);
        private void MenuImport_Click(object sender, RoutedEventArgs e) => LoadData(MenuPick.Import);

        // File ▸ Open Recent populates itself from RecentFiles on each open.
        private void MenuOpenRecent_Opened(object sender, RoutedEventArgs e)
            => AppMenuCommands.FillOpenRecent((MenuItem)sender, OpenPath);

        private void MenuExit_Click(object sender, RoutedEventArgs e) => AppMenuCommands.QuitApplication();
        private void MenuPreferences_Click(object sender, RoutedEventArgs e) => AppMenuCommands.ShowPreferences(this);
        private void MenuHelp_Click(object sender, RoutedEventArgs e) => AppMenuCommands.OpenHelp();
        private void MenuTutorial_Click(object sender, RoutedEventArgs e) => AppMenuCommands.OpenTutorial();
        private void MenuSampleDatasets_Click(object sender, RoutedEventArgs e) => AppMenuCommands.OpenSampleDatasets();
        private void MenuHousingDashboard_Click(object sender, RoutedEventArgs e) => AppMenuCommands.OpenHousingDashboard(this);
        private void MenuContactSupport_Click(object sender, RoutedEventArgs e) => AppMenuCommands.ContactSupport();
        private void MenuCheckForUpdates_Click(object sender, RoutedEventArgs e) => AppMenuCommands.CheckForUpdates();
        private void MenuAbout_Click(object sender, RoutedEventArgs e) => AppMenuCommands.ShowAbout(this);

        // Help ▸ Guided tour: the welcome window restarts the import-guide arc when no data
        // window is open; otherwise the tour starts.
        private void MenuGuidedTour_Click(object sender, RoutedEventArgs e)
        {
            // HasDataset counts the sample too, so any open data window sends this to the tour
            // rather than to the guide.
            if (!System.Windows.Application.Current.Windows.OfType<MainWindow>().Any(w => w.HasDataset)
                && WantsImportGuide)
            {
                ImportGuideDismissed = false;
                if (_importGuide == null) PresentImportGuide();
                UpdateImportGuideLink();
            }
            else
            {
                StartTour();
            }
        }

        // Same access keys the menu headers show (so the hints are true on every page).
        private void OnMenuShortcut(object sender, KeyEventArgs e)
        {
            var mods = Keyboard.Modifiers;
            // Exact modifier match, so Ctrl+Shift+O and similar combinations pass through
            // unhandled.
            if (mods == ModifierKeys.Control && e.Key == Key.O)
            {
                LoadData(MenuPick.Open);
                e.Handled = true;
            }
            else if (mods == ModifierKeys.Control && e.Key == Key.I)
            {
                LoadData(MenuPick.Import);
                e.Handled = true;
            }
            else if (mods == ModifierKeys.Control && e.Key == Key.OemComma)
            {
                AppMenuCommands.ShowPreferences(this);
                e.Handled = true;
            }
            else if (mods == ModifierKeys.None && e.Key == Key.F1)
            {
                AppMenuCommands.OpenHelp();
                e.Handled = true;
            }
        }

        public sealed record RecentEntry(string Name, string Folder, string Path);

        private RecentEntry? _pressedRecent;
        private int _pressClickCount;
        private string? _lastRecentOpened;
        private int _dragTicks;

        private RecentEntry? RecentUnder(MouseButtonEventArgs e) =>
            ItemsControl.ContainerFromElement(RecentsList, (System.Windows.DependencyObject)e.OriginalSource)
            is ListBoxItem item ? item.DataContext as RecentEntry : null;

        private void RecentsList_Press(object sender, MouseButtonEventArgs e)
        {
            _pressedRecent = RecentUnder(e);
            _pressClickCount = e.ClickCount;
        }

        private void RecentsList_Release(object sender, MouseButtonEventArgs e)
        {
            var pressed = _pressedRecent;
            _pressedRecent = null;
            // A multi-click release never opens a file. It only re-activates the window opened by
            // the first click, or does nothing if that open did not produce a window.
            if (_pressClickCount > 1)
            {
                // The open click's mouse-up reaches the fresh window's list (an async
                // focus handoff retargets it) as a stray double-click — the window the
                // app just opened is what that gesture means.
                if (_lastRecentOpened is { } path) MainWindow.ActivateWindowShowing(path);
                return;
            }
            // Act on press+release over the same entry (WPF's ListBox acts on selection
            // change instead, which gesture-attributes MouseUp to whatever is under the
            // cursor whenever focus or activation lands on the list mid-press).
            if (pressed == null || !pressed.Equals(RecentUnder(e))) return;
            // Cleared before opening so a failed or refused open leaves no stale path for a later
            // double-click to activate.
            _lastRecentOpened = null;
            OpenPath(pressed.Path);
            // Remember the window now showing the file so a stray double-click goes back to it.
            if (MainWindow.ActivateWindowShowing(pressed.Path))
                _lastRecentOpened = pressed.Path;
        }

        private void RecentsList_Key(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && RecentsList.SelectedItem is RecentEntry entry)
                OpenPath(entry.Path);
        }

        // ── Drag and drop: whole window, light up the whole card when files are over it ──

        /// <summary>File-drop paths off a drag, or none.</summary>
        private static string[] DroppedPaths(System.Windows.IDataObject data)
        {
            // Data that is not a string array yields no paths, the same as no file drop.
            if (!data.GetDataPresent(DataFormats.FileDrop)) return Array.Empty<string>();
            return data.GetData(DataFormats.FileDrop) as string[] ?? Array.Empty<string>();
        }

        private void Window_DragOver(object sender, DragEventArgs e)
        {
            // Counter read by the cleanup poll; only its change matters, not its value.
            _dragTicks++;
            bool canDrop = e.Data.GetDataPresent(DataFormats.FileDrop);
            ShowDropTarget(canDrop);
            // Non-file drags are refused with None but still light the card off, since canDrop is
            // false.
            e.Effects = canDrop ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        // A drag that ends outside the window sends no leave signal. Poll at background
        // priority: every re-check finds no DragOver newer than the one scheduled with it.
        private void ScheduleDropTargetCleanup()
        {
            // Snapshot of the DragOver counter. Each DragOver bumps _dragTicks, so an unchanged
            // value at background priority means no drag event came in since this check was
            // queued.
            int seen = _dragTicks;
            Dispatcher.BeginInvoke(() =>
            {
                if (_dragTicks != seen)
                {
                    // The counter moved, so files are still over the window. Re-arm with the new
                    // snapshot rather than hiding mid-drag.
                    ScheduleDropTargetCleanup();   // a drag is still showing — check again
                    return;
                }
                ShowDropTarget(false);
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        // The whole card highlights while files are over the window; the cleanup poll hides
        // it once the drag is gone.
        private void ShowDropTarget(bool show)
        {
            var want = show ? Visibility.Visible : Visibility.Collapsed;
            // Returning early when nothing changes also keeps repeated DragOver events from
            // starting a second cleanup poll while one is already running.
            if (DropTargetOutline.Visibility == want) return;
            DropTargetOutline.Visibility = want;
            // Invoking an empty action at Render priority flushes layout and render work first, so
            // the outline appears or disappears at once instead of waiting for the drag loop to
            // yield.
            Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Render);
            // Only a show starts the poll, so exactly one cleanup chain exists per visible
            // highlight.
            if (show) ScheduleDropTargetCleanup();
        }

        private void Window_DragLeave(object sender, DragEventArgs e)
        {
            // Moving between the window's own elements raises this too; only a drag that left the
            // window's content turns the highlight off.
            var at = e.GetPosition(WindowRoot);
            if (at.X >= 0 && at.Y >= 0 && at.X < WindowRoot.ActualWidth && at.Y < WindowRoot.ActualHeight) return;
            ShowDropTarget(false);
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            ShowDropTarget(false);
            var paths = DroppedPaths(e.Data);
            // Drops with no paths are left unhandled.
            if (paths.Length == 0) return;
            e.Handled = true;
            // App owns the pending queue and the welcome-close handoff.
            Dispatcher.BeginInvoke(() =>
                (System.Windows.Application.Current as App)?.OpenIncomingFiles(paths),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        // ── Helpers ──────────────────────────────────────────────────────────

        private void ClearRecents_Click(object sender, RoutedEventArgs e)
        {
            RecentFiles.Clear();
            LoadRecents();
        }

        private void OpenPath(string path)
        {
            // Already open: focus that window instead of opening a second one.
            if (MainWindow.ActivateWindowShowing(path)) return;
            if (!Unlock(LicenseManager.UnlockReason.ImportOwnData, LicenseManager.UnlockOrigin.Welcome)) return;
            try
            {
                var ds = DatasetIO.Open(path);
                App.License?.NoteOutputProduced(LicenseManager.UnlockReason.ImportOwnData,
                    Path.GetExtension(path), new LicenseManager.DataShape(ds.RowCount, ds.ColumnCount));
                var win = new MainWindow();
                win.OpenDataset(ds, path);
                win.Show();
            }
            catch (Exception ex)
            {
                // Any open failure, including errors thrown from the window setup, is noted as
                // abandoned and shown as a warning. No window is left shown from a failed dataset
                // load.
                App.License?.NoteImportAbandoned("picker", "error");
                MessageBox.Show(this, Loc.T(ex.Message), Loc.T("Could not open dataset"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
