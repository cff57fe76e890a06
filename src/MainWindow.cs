/*
 * Partial MainWindow that builds the menus, keeps the licence-driven banners and card locks in
 * step with the licence verdict, and carries every route that opens or imports a dataset. A
 * licence change goes through OnLicenceStateChanged. That claims the sample, re-renders the
 * explore and trial banners (which end by refreshing the import summary) and diffs each card's
 * lock against _lockedCards to regenerate thumbnails. Opening runs menu click, then the Unlock
 * gate, then a picker or importer, then OpenLoaded. OpenLoaded records the output event, then
 * defers to a window already showing the path, fills this window if it has no dataset, or else
 * opens a new MainWindow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin;

/// <summary>Menu population (AnalyzeMenu, ChartsMenu), the licence and banner surfaces, and opening files.</summary>
public partial class MainWindow
{
    private void BuildMenus()
    {
        AddCatalog(AnalyzeMenu, ChartsMenu);
        BuildLayoutMenu();
        BuildDataMenu();
    }

    /// <summary>
    /// Family names not listed here fall back to the distribution glyph instead of failing.
    /// </summary>
    private static string FamilyGlyphKey(string family) => family switch
    {
        "Comparison" => "familyComparison",
        "Distribution" => "familyDistribution",
        "Relationship" => "familyRelationship",
        "Counts & Composition" => "familyComposition",
        "Multivariate" => "familyMultivariate",
        "Control Charts" => "familyControlChart",
        _ => "familyDistribution",
    };

    private MenuItem LeafItem(AnalysisMode mode)
    {
        var item = new MenuItem { Header = mode.DisplayName, Tag = mode, Icon = Theme.AnalysisGlyphs.Icon(mode.Key, 16) };
        // The handler reads the mode back from the clicked item's Tag rather than capturing the
        // mode variable, so the Tag decides what gets added.
        item.Click += (s, _) => AddAnalysis((AnalysisMode)((MenuItem)s).Tag);
        return item;
    }

    /// <summary>
    /// With no licence manager the gate answers true, so every gated action goes ahead.
    /// </summary>
    private bool Unlock(LicenseManager.UnlockReason reason, LicenseManager.UnlockOrigin origin) =>
        App.License?.RequireUnlock(reason, origin) ?? true;

    /// <summary>A licence decision landed.</summary>
    private void OnLicenceStateChanged()
    {
        ClaimSampleIfLicensed();
        UpdateExploreBanner();
        // Cached thumbnails and visible panes were answered under the old verdict; the cards notice.
        ReevaluateCardLicences();
    }

    /// <summary>Recomputes each card's cached thumbnail against the verdict now standing, and refreshes the
    /// selected card's pane when its lock state changed. The diff is against <see cref="_lockedCards"/>.</summary>
    private void ReevaluateCardLicences()
    {
        // A card counts as locked when LockingLicence returns a non-null licence for it.
        var nowLocked = new HashSet<WorkspaceItem>(SidebarList.Items.OfType<WorkspaceItem>().Where(wi => this.LockingLicence(wi) is not null));
        var wasLocked = _lockedCards;
        _lockedCards = nowLocked;
        // The new set is stored before this return, so the first call only seeds the baseline, and
        // with no dataset open nothing is regenerated.
        if (wasLocked is null || _dataset is null) return;      // the first verdict of the window — nothing changed yet
        bool showing = false;
        foreach (var item in SidebarList.Items.OfType<WorkspaceItem>())
        {
            // The before/after lock pair picks a step: ShowSecond drops the cached thumbnail
            // before regenerating, RetestQuiet regenerates over it, and any other step leaves the
            // card untouched.
            switch (CardLicenceRefresh.For(wasLocked.Contains(item), nowLocked.Contains(item)))
            {
                case CardLicenceStep.ShowSecond:
                    item.Thumbnail = null;
                    GenerateThumbnail(item);
                    showing |= item == SidebarList.SelectedItem;
                    break;
                case CardLicenceStep.RetestQuiet:
                    GenerateThumbnail(item);
                    showing |= item == SidebarList.SelectedItem;
                    break;
            }
        }
        // The pane is re-shown only when the selected card was among those refreshed; a card now
        // locked has its panel released before ShowItem runs again.
        if (showing && SidebarList.SelectedItem is WorkspaceItem card)
        {
            if (this.LockingLicence(card) is not null) ReleasePanel(card);
            ShowItem(card);
        }
    }

    private void UpdateExploreBanner()
    {
        var license = App.License;
        bool sample = _dataset?.IsSample == true;
        // Exploring needs both the sample dataset and an Exploring gate; with no licence manager
        // it is false.
        bool exploring = sample && license?.Gate.Kind == LicenseGate.GateKind.Exploring;

        // Once the trial or subscription has ended, or the licence server is unreachable, the
        // explore banner hides and the after-trial mark takes its place.
        bool afterTrial = exploring && license is { } register
            && (register.TrialEnded || register.LicenseServerUnreachable || register.SubscriptionEnded);
        bool showBanner = exploring && !afterTrial;
        ExploreBanner.Visibility = showBanner ? Visibility.Visible : Visibility.Collapsed;
        // The sentence is built once; later calls find the inlines already there and leave them.
        if (showBanner && ExploreBannerText.Inlines.Count == 0)
            FillExploreBannerSentence();

        // The trial mark: none on the Explore sample. Signature-gated — a state nothing has
        // changed keeps the mark on screen.
        string? trialSignature = license is not null && !afterTrial && !exploring
            ? TrialBanners.RunningSignature(license, _trialBanner) : null;
        // An unchanged signature with a mark already hosted returns here, which also skips the
        // import summary refresh at the end of this method.
        if (trialSignature is not null && trialSignature == _trialBannerShown && TrialStatusHost.Content is not null) return;
        _trialBannerShown = trialSignature;
        // No licence gives no mark, after-trial gives the after-trial mark, exploring gives none,
        // otherwise the running mark, which is handed this method as its refresh callback.
        FrameworkElement? mark = license is null ? null
            : afterTrial ? TrialBanners.AfterTrial(license, this)
            : exploring ? null
            : TrialBanners.Running(license, this, _trialBanner, UpdateExploreBanner);
        // An hourly clock re-renders the mark.
        if (_trialBannerClock is null)
        {
            // The timer is created once per window and stopped when the window closes; each tick
            // reruns this method, and the signature check decides whether the mark is rebuilt.
            _trialBannerClock = new System.Windows.Threading.DispatcherTimer(
                TimeSpan.FromHours(1), System.Windows.Threading.DispatcherPriority.Background,
                (_, _) => UpdateExploreBanner(), Dispatcher);
            Closed += (_, _) => _trialBannerClock.Stop();
        }
        TrialStatusHost.Content = mark;
        TrialStatusBanner.Visibility = mark is null ? Visibility.Collapsed : Visibility.Visible;
        UpdateImportSummaryBanner();
    }

    /// <summary>Summarises the readout the open just produced; the review link opens the import
    /// wizard over the file.</summary>
    private void UpdateImportSummaryBanner()
    {
        // Sample datasets never carry an import summary.
        var readout = _dataset is { IsSample: false } ds ? ds.ImportReadout : null;
        // True when nothing is selected, the selection is not a WorkspaceItem, or it is a data
        // sheet.
        bool showsImport = SidebarList.SelectedItem is not WorkspaceItem { IsDataSheet: false };  // the import concerns its own table
        if (readout is null || !showsImport)
        {
            ImportSummaryBanner.Visibility = Visibility.Collapsed;
            return;
        }
        ImportSummaryText.Text = readout.Render(Loc.T);
        _importReviewPath = readout.SourcePath;
        // Review is offered only with a source path, a dataset with no unsaved changes, and at
        // most one card in the sidebar.
        bool reviewable = !string.IsNullOrEmpty(_importReviewPath) && _dataset?.HasUnsavedChanges == false
            && SidebarList.Items.OfType<WorkspaceItem>().Count() <= 1;
        ImportSummaryReview.Visibility = reviewable ? Visibility.Visible : Visibility.Collapsed;
        ImportSummaryBanner.Visibility = Visibility.Visible;
    }

    private void ImportSummaryDismiss_Click(object sender, RoutedEventArgs e)
    {
        _dataset?.DismissImportReadout();
        UpdateImportSummaryBanner();
    }

    private void ImportSummaryReview_Click(object sender, RoutedEventArgs e)
    {
        // The path comes from the last UpdateImportSummaryBanner that showed a readout.
        if (_importReviewPath is not { } path) return;
        var wizard = new ImportWizardWindow(path) { Owner = this };
        // A cancelled wizard and a wizard closed without a result are both logged as abandonment.
        if (wizard.ShowDialog() is not true || wizard.Result is not { } imported)
        {
            App.License?.NoteImportAbandoned("wizard", "cancel");   // reviewed, then closed unopened — abandonment counts too
            return;
        }
        // The guided open's own event, then the open itself.
        App.License?.NoteOutputProduced(LicenseManager.UnlockReason.ImportOwnData, Path.GetExtension(path),
            new LicenseManager.DataShape(imported.RowCount, imported.ColumnCount));
        // The reviewed dataset opens here directly, not through OpenLoaded, so no duplicate-window
        // check or second output event happens.
        OpenDataset(imported, path);
    }

    private void FillExploreBannerSentence()
    {
        // The sentence with its one inline link; the trailing clause in the banner's dim colour.
        var sentence = EngineConstants.ExploreBannerSentence();
        ExploreBannerText.Inlines.Add(new Run(sentence.Before));
        var link = new Hyperlink(new Run(sentence.Link)) { FontWeight = FontWeights.Medium };
        link.Click += ExploreTrial_Click;
        ExploreBannerText.Inlines.Add(link);
        ExploreBannerText.Inlines.Add(new Run(sentence.After) { Foreground = new SolidColorBrush(Color.FromRgb(0x66, 0x66, 0x66)) });
    }

    private void ExploreTrial_Click(object sender, RoutedEventArgs e)
        => App.License?.PresentTrialInvitation();

    private void Open_Click(object sender, RoutedEventArgs e)
    {
        // The licence gate is asked before the file picker appears.
        if (!Unlock(LicenseManager.UnlockReason.ImportOwnData, LicenseManager.UnlockOrigin.Menu)) return;
        PickAndOpen(DatasetIO.StratumFilter, DatasetIO.OpenDialogTitle);
    }

    private void Import_Click(object sender, RoutedEventArgs e)
    {
        if (!Unlock(LicenseManager.UnlockReason.ImportOwnData, LicenseManager.UnlockOrigin.Menu)) return;
        var dialog = DatasetIO.ImportDialog(DatasetIO.ImportFilter, Loc.T("Import a dataset"));
        App.License?.NoteOnboarding(ExploreEvent.ImportPickerOpened, null);
        if (dialog.ShowDialog(this) != true)
        {
            App.License?.NoteImportPickerCancelled();
            return;
        }
        string path = dialog.FileName;
        App.License?.NoteImportFileChosen(Path.GetExtension(path));
        // Files reported unreadable are rejected with a warning before any importer runs.
        string? unreadable = ImportFormatSupport.UnreadableMessage(path, Loc.T);
        if (unreadable is not null)
        {
            App.License?.NoteImportFileUnreadable(Path.GetExtension(path));
            MessageBox.Show(this, unreadable, Loc.T("Import Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Dispatch order is labelled importer, then Excel, then the text route; a null result from
        // any of them opens nothing.
        if (LabelledImporter.Handles(path))
        {
            var labelled = ImportProgressWindow.Import(this, path,
                progress => LabelledImporter.Import(path, Path.GetFileNameWithoutExtension(path), progress),
                "labelled", "Could not import SPSS file");
            if (labelled is not null) OpenLoaded(labelled, path);
            return;
        }
        if (ExcelImporter.IsExcel(path))
        {
            var workbook = ImportProgressWindow.Import(this, path,
                progress => ExcelImporter.Import(path, Path.GetFileNameWithoutExtension(path), progress),
                "excel", "Could not import Excel file");
            if (workbook is not null) OpenLoaded(workbook, path);
            return;
        }
        var text = TextImportRoute.Import(this, path, "button", "Could not import");
        if (text is not null) OpenLoaded(text, path);
    }

    private void PickAndOpen(string filter, string title)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog { Filter = filter, Title = title };
        if (dialog.ShowDialog(this) != true) return;
        OpenPath(dialog.FileName);
    }

    private void OpenPath(string path)
    {
        // A path already open in some window is just brought forward, before the licence gate is
        // asked.
        if (ActivateWindowShowing(path)) return;
        if (!Unlock(LicenseManager.UnlockReason.ImportOwnData, LicenseManager.UnlockOrigin.Menu)) return;
        try
        {
            // Any exception from loading or opening lands in the catch, where its message goes
            // through Loc.T and the attempt is logged as a picker abandonment.
            OpenLoaded(DatasetIO.Open(path, null), path);
        }
        catch (Exception ex)
        {
            App.License?.NoteImportAbandoned("picker", "error");
            MessageBox.Show(this, Loc.T(ex.Message), Loc.T("Could not open dataset"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>Brings forward the window already showing the file, if any.</summary>
    internal static bool ActivateWindowShowing(string path)
    {
        if (Application.Current is null || string.IsNullOrEmpty(path)) return false;
        // Matching uses DocumentPath.Same against each MainWindow's _filePath.
        var showing = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault(w => DocumentPath.Same(w._filePath, path));
        if (showing is null) return false;
        if (showing.WindowState == WindowState.Minimized) showing.WindowState = WindowState.Normal;
        showing.Activate();
        return true;
    }

    private void OpenLoaded(Native.Dataset ds, string path)
    {
        // The output event is recorded before the duplicate check, so it counts even when the
        // loaded dataset is then released.
        App.License?.NoteOutputProduced(LicenseManager.UnlockReason.ImportOwnData, Path.GetExtension(path),
            new LicenseManager.DataShape(ds.RowCount, ds.ColumnCount));
        // If a window already shows this path, the freshly loaded copy is released instead of
        // being opened twice.
        if (ActivateWindowShowing(path))
        {
            ds.Release();
            return;
        }
        // A window with no dataset takes the file itself; otherwise a new window opens it.
        if (_dataset is null)
        {
            OpenDataset(ds, path, false);
            return;
        }
        var window = new MainWindow();
        window.OpenDataset(ds, path, false);
        window.Show();
    }

    private void OpenRecent_Opened(object sender, RoutedEventArgs e)
        => AppMenuCommands.FillOpenRecent((MenuItem)sender, OpenPath);
}
