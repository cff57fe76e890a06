/*
 * Saves the dataset, applies preference changes to this window, routes the File ▸ Workflow
 * commands and dispatches Export for the selected sidebar card. Save and Export first commit any
 * pending datasheet edit and then pass the licence Unlock check; if either step fails, nothing is
 * written. Workflow commands go through ShowWorkflowPane when the window has both a dataset and a
 * document, and fall back to a WorkflowEditorWindow otherwise. After each pane operation the
 * workflow panel is polled. Export switches on the card's mode key, and each panel type gets its
 * own report or chart exporter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;
using StratumWin.Theme;
using SkiaSharp;

namespace StratumWin;

public partial class MainWindow
{
    /// <summary>
    /// Only the first grid card whose content is a built DatasheetView is asked to commit, and its
    /// answer is returned. With no such card the result is true. Callers abort the save or export
    /// on false.
    /// </summary>
    private bool CommitPendingCellEdit()
    {
        foreach (var workspaceItem in SidebarList.Items.OfType<WorkspaceItem>())
            if (workspaceItem.Mode.Key == "grid" && workspaceItem.Content is DatasheetView view)
                return view.CommitPendingEdit();
        return true;
    }

    /// <summary>
    /// The guards run in order: a dataset must exist, then the pending cell edit must commit, then
    /// the Save unlock must succeed.
    /// </summary>
    private void Save_Click(object sender, RoutedEventArgs e)
    {
        if (_dataset == null) return;
        if (!CommitPendingCellEdit()) return;
        if (!Unlock(LicenseManager.UnlockReason.Save, LicenseManager.UnlockOrigin.Window)) return;

        // An open .stratum file is saved in place, and only when it has changes.
        if (_filePath is string savePath && savePath.EndsWith(".stratum", StringComparison.OrdinalIgnoreCase))
        {
            // A null document or one with no unsaved changes returns without writing, so repeated
            // saves of an unchanged file are no-ops.
            if (_document?.HasUnsavedChanges != true) return;
            SaveTo(savePath);
            return;
        }

        // With no path, or a path that isn't .stratum, the save goes through the Save As dialog so
        // the result is written as a .stratum file.
        SaveAs_Click(sender, e);
    }

    private void SaveAs_Click(object sender, RoutedEventArgs e)
    {
        if (_dataset == null) return;
        if (!CommitPendingCellEdit()) return;
        if (!Unlock(LicenseManager.UnlockReason.Save, LicenseManager.UnlockOrigin.Window)) return;
        // The filter limits the dialog to the Stratum format, and the suggested name is derived
        // from the dataset name.
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = DatasetIO.StratumFilter,
            Title = Loc.T("Save dataset"),
            FileName = ExportNamingNative.DocumentDefaultFileName(_datasetName)
        };
        // ShowDialog returns a nullable bool, so only an explicit true (not cancel or null) saves.
        if (dlg.ShowDialog(this) == true)
            SaveTo(dlg.FileName);
    }

    /// <summary>
    /// The dataset is flagged first, so the deferred title refresh sees the new edited state.
    /// </summary>
    private void MarkDatasetEdited()
    {
        _dataset?.MarkEdited();
        NoteUnsavedStateMayHaveChanged();
    }

    /// <summary>The state *might* differ; the titlebar refresh is coalesced.</summary>
    private void NoteUnsavedStateMayHaveChanged()
    {
        // The refresh is handed to the coalescing helper rather than run now, so bursts of edits
        // update the title once.
        _unsavedIndicator.Incidental(RefreshUnsavedIndicator);
    }

    private void RefreshUnsavedIndicator()
    {
        // Sample datasets never show the asterisk. A null document also counts as saved. For
        // example, an edited dataset named Survey gives "Stratum — *Survey".
        bool unsaved = _dataset is { IsSample: false } && _document?.HasUnsavedChanges == true;
        Title = unsaved ? "Stratum — *" + _datasetName : "Stratum — " + _datasetName;
    }

    private void Preferences_Click(object sender, RoutedEventArgs e)
        => AppMenuCommands.ShowPreferences(this, null);

    /// <summary>Chart fonts applied app-wide:
    ///   title, axis title, tick labels, each with its weight and style.</summary>
    private static void ApplyChartFonts(Preferences p)
    {
        // The three sizes come first, then the weight and italic pairs in title, axis title, tick
        // order.
        StratumTheme.SetChartFonts(
            p.ChartTitleFontSize, p.ChartAxisTitleFontSize, p.ChartAxisFontSize,
            p.ChartTitleWeight, p.ChartTitleItalic,
            p.AxisTitleWeight, p.AxisTitleItalic,
            p.AxisTickWeight, p.AxisTickItalic);
    }
    private void ApplySidebarScale()
    {
        // The add button scales from a base of 15, so an interface scale of 1.2 gives 18.
        AddButton.FontSize = 15 * StratumTheme.InterfaceScale;
        foreach (var wi in SidebarList.Items.OfType<WorkspaceItem>())
            wi.RefreshScaledSizes();
    }

    // Scope-filtered: interface and chart font changes are applied for the
    // given scope, then only the cards whose content the scope affects are
    // refreshed.
    internal void ApplyPreferencesToThisWindow(PreferenceScope scope)
    {
        // None returns before preferences are even loaded.
        if (scope == PreferenceScope.None) return;
        // Preferences are read fresh from storage on every call.
        var p = Preferences.Load();
        if ((scope & PreferenceScope.Interface) != 0)
        {
            // The scale is set before FontSize reads BodySize and before the sidebar and side
            // panels reapply, so they all see the new scale.
            StratumTheme.SetInterfaceScale(p.InterfaceTextSize);
            FontSize = StratumTheme.BodySize;
            ApplySidebarScale();
            _organizePanel?.ReapplyPreferences();
            _workflowPanel?.ReapplyPreferences();
            _askPanel?.ReapplyPreferences();
        }
        // Chart fonts are set before any card is refreshed or rebuilt, so the new cards draw with
        // them.
        if ((scope & PreferenceScope.Chart) != 0)
            ApplyChartFonts(p);

        bool any = false;
        foreach (var wi in SidebarList.Items.OfType<WorkspaceItem>())
        {
            // Cards that were never built are skipped; they read current preferences when first
            // shown.
            if (wi.Content == null) continue;
            // Whether a card needs refreshing depends on its mode kind plus its live chart and
            // report state, as computed by CardContentOf.
            if (!PreferenceRefresh.Affects(scope, CardContentOf(wi))) continue;
            any = true;
            // Analysis panels reapply preferences in place and keep their state; any other content
            // is dropped and rebuilt later.
            if (wi.Content is AnalysisPanel analysis)
                analysis.ReapplyPreferences();
            else
                wi.Content = null;  // built fresh on next show, reading current prefs
        }
        // Only the current stale card rebuilds — the rest stay parked
        // until you click them.
        if (SidebarList.SelectedItem is WorkspaceItem cur && cur.Content == null)
            ShowItem(cur);
        // Thumbnails are rescheduled only when at least one card was affected.
        if (any) ScheduleThumbnailRefresh(interfaceChanged: true, chartChanged: true, growthSafe: false);
    }

    /// <summary>
    /// Starts from the content kinds fixed by the mode kind, then adds flags from the live panel.
    /// For example, a panel with a chart and one report section gets both Chart and Report.
    /// </summary>
    private static CardContent CardContentOf(WorkspaceItem wi)
    {
        var content = PreferenceRefresh.ContentOf(wi.Mode.Kind);
        if (wi.Content is AnalysisPanel p)
        {
            if (p.Chart != null) content |= CardContent.Chart;
            if (p.CurrentReport != null || p.CurrentReportSections is { Count: > 0 } || p.UsesReportFont)
                content |= CardContent.Report;
        }
        return content;
    }

    /// <summary>
    /// Show the Workflow pane; false when this window has no dataset or document.
    /// </summary>
    private bool ShowWorkflowPane()
    {
        // False here lets callers fall back to the standalone editor window or simply stop.
        if (_dataset == null || _document == null) return false;
        // The button is checked before its click handler is invoked directly, because no real
        // click toggles it here.
        WorkflowButton.IsChecked = true;
        WorkflowButton_Click(WorkflowButton, new RoutedEventArgs());
        return true;
    }

    /// <summary>Gate File ▸ Workflow items while locked, checked as the menu opens.</summary>
    private void FileMenu_SubmenuOpened(object sender, RoutedEventArgs e)
    {
        // SubmenuOpened also bubbles up from nested submenus such as Recent Workflows, so only the
        // File menu's own opening rebuilds and gates the items.
        if (!ReferenceEquals(e.OriginalSource, FileMenu)) return;
        RebuildExportAsMenu();
        // All seven workflow items share the single unlocked state.
        bool unlocked = WorkflowSaving.IsUnlocked;
        foreach (var item in new System.Windows.Controls.MenuItem[]
                 { NewWorkflowItem, OpenWorkflowItem, RecentWorkflowsMenu, SaveWorkflowItem, SaveWorkflowAsItem, RunWorkflowItem, FavoriteWorkflowsMenu })
            item.IsEnabled = unlocked;
    }

    private void SaveWorkflow_Click(object sender, RoutedEventArgs e)
    {
        // The pane is shown first so the save acts on its context; Poll then refreshes the panel
        // with the result.
        if (!ShowWorkflowPane()) return;
        WorkflowSaving.Save(this, _document, _dataset);
        _workflowPanel?.Poll();
    }

    private void SaveWorkflowAs_Click(object sender, RoutedEventArgs e)
    {
        if (!ShowWorkflowPane()) return;
        WorkflowSaving.Save(this, _document, _dataset, saveAs: true);
        _workflowPanel?.Poll();
    }

    private void RunWorkflow_Click(object sender, RoutedEventArgs e)
    {
        if (_dataset == null) return;
        // While LockingWorkflows returns a value, the pane is shown instead of a file dialog and
        // nothing runs.
        if (LockedFeaturePanel.LockingWorkflows() != null) { ShowWorkflowPane(); return; }
        var dlg = new Microsoft.Win32.OpenFileDialog { Filter = DatasetIO.WorkflowFilter };
        if (dlg.ShowDialog(this) != true) return;
        RunWorkflowFile(dlg.FileName);
    }

    /// <summary>
    /// File ▸ Recent Workflows — rebuilt on open from WorkflowRecentsMenu —
    /// and the row's missing-file dialog.
    /// </summary>
    private void RecentWorkflows_Opened(object sender, RoutedEventArgs e)
    {
        // The same bubbling guard as the File menu, keyed to this submenu.
        if (!ReferenceEquals(e.OriginalSource, RecentWorkflowsMenu)) return;
        // The list is rebuilt on every open, so it reflects the current recents.
        RecentWorkflowsMenu.Items.Clear();
        var recents = WorkflowRecentsMenu.Menu();
        if (recents.Count == 0)
            RecentWorkflowsMenu.Items.Add(
                new System.Windows.Controls.MenuItem { Header = Loc.T("No recent workflows"), IsEnabled = false });
        foreach (var recent in recents)
        {
            // Path and existence are copied into locals so each click handler captures its own
            // row. Existence is the value from menu build time and is not rechecked on click.
            var path = recent.Path;
            var exists = recent.Exists;
            var item = new System.Windows.Controls.MenuItem { Header = recent.Title };
            item.Click += (_, _) => OpenRecentWorkflow(path, exists);
            RecentWorkflowsMenu.Items.Add(item);
        }
        RecentWorkflowsMenu.Items.Add(new System.Windows.Controls.Separator());
        // The separator and Clear Menu are always added; Clear is disabled when the list is empty.
        var clear = new System.Windows.Controls.MenuItem { Header = Loc.T("Clear Menu"), IsEnabled = recents.Count > 0 };
        clear.Click += (_, _) => WorkflowRecentsMenu.Clear();
        RecentWorkflowsMenu.Items.Add(clear);
    }

    private void OpenRecentWorkflow(string path, bool exists)
    {
        // For a missing file, Yes removes it from the recents; either answer ends here.
        if (!exists)
        {
            if (MessageBox.Show(this, WorkflowFavoritesMenu.MissingText(path),
                    Loc.T("Recent Workflows"), MessageBoxButton.YesNo, MessageBoxImage.Warning)
                    == MessageBoxResult.Yes)
                WorkflowRecentsMenu.Remove(path);
            return;
        }
        // Without a dataset or document, the path opens in the editor window instead of the pane.
        if (!ShowWorkflowPane()) { WorkflowEditorWindow.Open(this, path); return; }
        WorkflowSaving.OpenFile(this, _document, _dataset, path);
        _workflowPanel?.Poll();
    }

    /// <summary>
    /// Run the favorite workflow bound to shortcut number n.
    /// </summary>
    private void RunFavoriteNumber(int n)
    {
        // Find returns the first favorite with that shortcut, or null, in which case nothing runs.
        var item = WorkflowFavoritesMenu.Menu().Find(i => i.Shortcut == n);
        if (item != null) RunFavorite(item.Path);
    }

    private void RunFavorite(string path)
    {
        if (_dataset == null) return;
        // The file's existence is checked when the favorite runs; a missing file offers removal
        // from Favorites.
        if (!File.Exists(path))
        {
            if (MessageBox.Show(this, WorkflowFavoritesMenu.MissingText(path),
                    Loc.T("Remove from Favorites"), MessageBoxButton.YesNo, MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                WorkflowFavoritesMenu.Remove(path);
            return;
        }
        RunWorkflowFile(path);
    }

    /// <summary>
    /// Show a workflow run's cards: an existing card refreshes its thumbnail,
    /// a new one gets its own row. The last new card is brought into view.
    /// </summary>
    internal void ApplyWorkflowRun(IReadOnlyList<WorkflowRunResult.Card> cards)
    {
        WorkspaceItem? latest = null;
        foreach (var card in cards)
        {
            // Cards whose mode name is unknown are skipped.
            var mode = Analyses.ByName(card.Mode);
            if (mode == null) continue;
            // A card already in the sidebar only gets a new thumbnail and does not count as
            // latest.
            if (CardById(card.Id) is { } existing)
            {
                GenerateThumbnail(existing);
                continue;
            }
            var wi = CardItem(mode, card.Id);
            AddCardRow(wi);
            GenerateThumbnail(wi);
            latest = wi;
        }
        // Sidebar order is synced once, after all new rows are added.
        SyncSidebarToEngineOrder();
        // A latest card that is already shown is selected; otherwise it is brought into view
        // through the montage.
        if (latest is { IsShown: true } shown) SidebarList.SelectedItem = shown;
        else if (latest != null) ShowInMontage(latest);
        RebuildOrganizePanel();
        OnDataChanged(true);
    }

    /// <summary>Open a workflow's produced dataset in its own window, then draw
    /// the workflow's charts into it.</summary>
    internal static void OpenWorkflowDataset(Dataset opened, IReadOnlyList<WorkflowRunResult.Chart>? charts = null)
    {
        // Each call opens a new window. Charts are drawn only after it has the dataset and is
        // shown, and only when the list is non-empty.
        var window = new MainWindow();
        window.OpenDataset(opened, opened.Name, false);
        window.Show();
        if (charts is { Count: > 0 }) window.DrawWorkflowCharts(charts);
    }

    /// <summary>New/Open go to the pane when it can show, else to the editor window.</summary>
    private void NewWorkflow_Click(object sender, RoutedEventArgs e)
    {
        // The editor window fallback starts with an empty first argument and nulls.
        if (ShowWorkflowPane()) { WorkflowSaving.StartNew(this, _document, _dataset); _workflowPanel?.Poll(); }
        else new WorkflowEditorWindow("", null, null, null).Show();
    }

    private void OpenWorkflow_Click(object sender, RoutedEventArgs e)
    {
        if (ShowWorkflowPane()) { WorkflowSaving.Open(this, _document, _dataset); _workflowPanel?.Poll(); }
        else WorkflowEditorWindow.OpenChoosingFile(this);
    }

    private void Export_Click(object sender, RoutedEventArgs e)
    {
        // A missing dataset or no selected card gives an information message instead of an export.
        if (_dataset == null || SidebarList.SelectedItem is not WorkspaceItem item)
        {
            MessageBox.Show(this, Loc.T("Select a chart, report, or the datasheet to export."), Loc.T("Export"),
                            MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // Cards locked by a licence return silently.
        if (LockingLicence(item) != null) return;
        // Without an Export As format the unlock origin is Button; with one it is Window.
        var unlockOrigin = _exportAsFormat == null ? LicenseManager.UnlockOrigin.Button : LicenseManager.UnlockOrigin.Window;
        if (!Unlock(LicenseManager.UnlockReason.Export, unlockOrigin)) return;
        string key = item.Mode.Key;
        switch (key)
        {
            case "grid":
                ExportDatasheet();
                break;
            // Each case's when-guard needs the built panel type. When the key matches but the
            // guard fails, control reaches the grouped no-op cases below.
            case "summary" when item.Content is SummaryPanel sum:
                ExportReport(item, sum.CurrentReport, i => sum.ExportText(i));
                break;
            case "correlation" when item.Content is CorrelationPanel corr:
                ExportReport(item, corr.CurrentReport, i => corr.ExportText(i), corr.ReportAutoTitle);
                break;
            case "frequencies" when item.Content is FrequenciesPanel freq:
                ExportSectionedReport(item, freq, i => freq.ExportText(i));
                break;
            case "missingData" when item.Content is MissingDataPanel md:
                ExportSectionedReport(item, md, i => md.ExportText(i));
                break;
            case "reliability" when item.Content is ReliabilityPanel rel:
                ExportSectionedReport(item, rel, i => rel.ExportText(i));
                break;
            case "differences" when item.Content is DifferencesPanel diff:
                ExportReport(item, diff.CurrentReport, i => diff.ExportText(i), null, diff.CurrentReportSubtitle);
                break;
            case "modelComparison" when item.Content is ModelComparisonPanel mc:
                ExportReport(item, mc.CurrentReport, i => mc.ExportText(i));
                break;
            case "results" when item.Content is ResultsPanel res:
                ExportSectionedReport(item, res, i => res.ExportText(i), stacked: true);
                break;
            case "contingencyTable" when item.Content is ContingencyPanel cont:
                // More than one table exports as sections, one table as a plain report.
                if (((AnalysisPanel)cont).CurrentReportSections is { Count: > 1 })
                    ExportSectionedReport(item, cont, i => cont.ExportText(i));
                else
                    ExportReport(item, cont.CurrentReport, i => cont.ExportText(i), null, cont.CurrentReportSubtitle);
                break;
            case "twoSample" when item.Content is TwoSamplePanel t2:
                ExportReport(item, t2.CurrentReport, i => t2.ExportText(i), null, t2.CurrentReportSubtitle);
                break;
            case "pca" when item.Content is PCAPanel pca:
                ExportSectionedReport(item, pca, i => pca.ExportText(i), false);
                break;
            case "correspondence" when item.Content is CorrespondencePanel cor:
                ExportSectionedReport(item, cor, i => cor.ExportText(i), false);
                break;
            case "clusterCenters" when item.Content is ClusterCentersPanel cc:
                ExportReport(item, cc.CurrentReport, i => cc.ExportText(i));
                break;
            // This case must stay above the panel case: with an Export As format and a chart
            // export kind, it builds the chart from ProcessCapabilityImageSource without needing
            // the panel to be loaded.
            case "processCapability" when _exportAsFormat is { } pcFormat
                                          && ExportAsKindFor(item) == WindowsParityNative.ExportAsKind.Chart:
                var pcSheet = new ChartExportSheet(_dataset, item.AnalysisId, new ProcessCapabilityImageSource(_dataset, item.AnalysisId),
                                                   _dataset.ExportFileName(item.AnalysisId, 0), printMode: false) { Owner = this };
                // RunUnshown performs the export without showing the sheet.
                RunUnshown(pcSheet, () => pcSheet.ExportAs(pcFormat, this));
                break;
            case "processCapability" when item.Content is ProcessCapabilityPanel pc:
                ExportProcessCapabilityReport(item, pc, printMode: false);
                break;
            case "regression" when item.Content is RegressionPanel reg:
                ExportRegressionReport(item, reg, printMode: false);
                break;
            case "anova" when item.Content is AnovaPanel anova:
                ExportAnovaReport(item, anova, printMode: false);
                break;
            case "anova2" when item.Content is Anova2Panel anova2:
                ExportAnova2Report(item, anova2, printMode: false);
                break;
            case "manova" when item.Content is ManovaPanel man:
                ExportReport(item, man.CurrentReport, i => man.ExportText(i));
                break;
            case "repeatedMeasures" when item.Content is RepeatedMeasuresPanel rm:
                ExportSectionedReport(item, rm, i => rm.ExportText(i));
                break;
            // Known keys whose panel wasn't built end here and do nothing, rather than reaching
            // the default chart export or the "can't be exported" message.
            case "summary": case "correlation": case "frequencies": case "missingData":
            case "reliability": case "differences": case "modelComparison": case "results":
            case "contingencyTable": case "twoSample": case "pca": case "correspondence":
            case "clusterCenters": case "processCapability": case "regression": case "anova":
            case "anova2": case "manova": case "repeatedMeasures":
                break;
            default:
                // Any other mode exports its chart if its analysis panel has one; otherwise the
                // user is told it can't be exported.
                if (item.Content is AnalysisPanel ap && ap.Chart is { } img)
                {
                    // Export As ▸ a format skips the preview: the sheet is
                    // built but never shown.
                    var ga = GalleryGridOf(ap);
                    var sheet = new ChartExportSheet(_dataset, ap.AnalysisId, img, _dataset.ExportFileName(ap.AnalysisId, 0), printMode: false) { Owner = this };
                    if (_exportAsFormat is { } afmt) RunUnshown(sheet, () => sheet.ExportAs(afmt, this));
                    else sheet.ShowDialog();
                    // The relayout check runs after both the unshown and the dialog paths.
                    RelayOutIfGridMoved(ap, ga);
                }
                else
                    MessageBox.Show(this, Loc.T("{0} can’t be exported yet.", item.Mode.DisplayName),
                                    Loc.T("Export"), MessageBoxButton.OK, MessageBoxImage.Information);
                break;
        }
    }
}
