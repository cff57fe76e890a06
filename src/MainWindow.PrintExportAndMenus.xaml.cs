/*
 * Handles File ▸ Print, report export and copy routing, the Data and Edit menus, undo and redo,
 * and several Help commands of the main window. Print_Click checks the selected sidebar card, its
 * licence lock, whether it has anything to print, and the unlock step, then dispatches by mode key
 * to a report-sheet builder or to a chart export sheet in print mode. Every report builder ends in
 * ShowReportSheet, which shows the sheet, or exports it without showing it while ExportAs has set
 * _exportAsFormat. Copy follows a similar route: CopyCurrentCard picks the datasheet selection,
 * the report text or the chart, and BuildCopyAsMenu rebuilds its submenu each time the Edit menu
 * opens. Undo and Redo replay through the datasheet view under the _replayingUndo flag, and
 * compare the document's swap count before and after to choose between rebinding the table and
 * resyncing it.
 */
#nullable enable
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;

namespace StratumWin;

public partial class MainWindow
{
    // ---- Print -------------------------------------------------------------
    // File ▸ Print: charts and reports of the selected card; the datasheet
    // points to the CSV export instead.
    private void Print_Click(object sender, RoutedEventArgs e)
    {
        // With no dataset, or no WorkspaceItem selected, there is nothing to print, so the user
        // gets a message instead of a silent no-op.
        if (_dataset is null
            || SidebarList.SelectedItem is not WorkspaceItem item)
        {
            MessageBox.Show(this, Loc.T("Select a chart or report to print."),
                Loc.T("Print"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // A card locked by a licence exits quietly, as Export does.
        if (LockingLicence(item) != null) return;
        // "grid" is the datasheet card's mode key; this check follows the licence check, so a
        // locked datasheet also exits without a message.
        if (item.Mode.Key == "grid")
        {
            MessageBox.Show(this,
                Loc.T("To print the datasheet, use File ▸ Export to save it as CSV, then print from your spreadsheet app."),
                Loc.T("Print"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // Gates before the sheet: a card with nothing to report must not
        // unlock and open an empty pane.
        if (ReportExportInputs(item) is null
            && item.Content is not AnalysisPanel { Chart: not null })
        {
            MessageBox.Show(this, Loc.T("{0} can’t be printed yet.", item.Mode.DisplayName),
                Loc.T("Print"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // Unlock is reached only after every gate above has passed, so the licence step never runs
        // for a card that would print nothing; a false return abandons the print.
        if (!Unlock(LicenseManager.UnlockReason.Print, LicenseManager.UnlockOrigin.Window))
        {
            return;
        }

        // Plain single-report cards go to PrintReport, multi-section panels to
        // ExportSectionedReport, and a few analyses have dedicated builders; each one receives
        // printMode true.
        switch (item.Mode.Key)
        {
            // No dedicated export: print the panel's current report.
            case "summary":
            case "correlation":
            case "differences":
            case "twoSample":
            case "modelComparison":
            case "clusterCenters":
            case "manova":
                PrintReport(item);
                break;
            case "results":
                // Each type pattern skips the print without a message when Content is null or is
                // not the expected panel type.
                if (item.Content is ResultsPanel results)
                {
                    // stacked: true makes ExportSectionedReport build its sections with
                    // ReportExportSections.ForStackedReport instead of ForSectionedReport.
                    ExportSectionedReport(item, results, results.ExportText, true, stacked: true);
                }
                break;
            case "contingencyTable":
                // A multi-section table prints every section; a one-section
                // table prints as its single page.
                if (item.Content is ContingencyPanel contingency
                    && contingency.CurrentReportSections is { Count: > 1 })
                {
                    ExportSectionedReport(item, contingency,
                        contingency.ExportText, true);
                }
                else
                {
                    PrintReport(item);
                }
                break;
            case "pca":
                if (item.Content is PCAPanel pca)
                {
                    ExportSectionedReport(item, pca, pca.ExportText, true);
                }
                break;
            case "correspondence":
                if (item.Content is CorrespondencePanel corr)
                {
                    ExportSectionedReport(item, corr, corr.ExportText, true);
                }
                break;
            case "frequencies":
                if (item.Content is FrequenciesPanel freq)
                {
                    ExportSectionedReport(item, freq, freq.ExportText, true);
                }
                break;
            case "missingData":
                if (item.Content is MissingDataPanel md)
                {
                    ExportSectionedReport(item, md, md.ExportText, true);
                }
                break;
            case "reliability":
                if (item.Content is ReliabilityPanel rel)
                {
                    ExportSectionedReport(item, rel, rel.ExportText, true);
                }
                break;
            case "anova2":
                if (item.Content is Anova2Panel anova2)
                {
                    ExportAnova2Report(item, anova2, true);
                }
                break;
            case "repeatedMeasures":
                if (item.Content is RepeatedMeasuresPanel rm)
                {
                    ExportSectionedReport(item, rm, rm.ExportText, true);
                }
                break;
            case "anova":
                if (item.Content is AnovaPanel anova)
                {
                    ExportAnovaReport(item, anova, true);
                }
                break;
            case "processCapability":
                if (item.Content is ProcessCapabilityPanel pcp)
                {
                    ExportProcessCapabilityReport(item, pcp, true);
                }
                break;
            case "regression":
                if (item.Content is RegressionPanel rp)
                {
                    ExportRegressionReport(item, rp, true);
                }
                break;
            default:
                // Any other mode prints the panel's chart, if it has one, through ChartExportSheet
                // in print mode; the suggested file name uses index 0.
                if (item.Content is AnalysisPanel { Chart: { } chart } panel)
                {
                    // The gallery layout JSON is captured before the modal sheet opens, so a
                    // layout change made inside the sheet can be detected once ShowDialog returns.
                    string? gridBefore = GalleryGridOf(panel);
                    new ChartExportSheet(
                        _dataset, panel.AnalysisId, chart,
                        _dataset.ExportFileName(panel.AnalysisId, 0), printMode: true
                    )
                    { Owner = this }.ShowDialog();
                    // When the sheet changed the gallery layout the panel refreshes; an unchanged
                    // or unknown layout leaves the panel as it is.
                    RelayOutIfGridMoved(panel, gridBefore);
                }
                else
                {
                    MessageBox.Show(this, Loc.T("{0} can’t be printed yet.", item.Mode.DisplayName),
                        Loc.T("Print"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
                break;
        }
    }

    /// <summary>
    /// Returns null when there is no dataset or the panel's AnalysisId is empty, which
    /// RelayOutIfGridMoved treats as nothing to compare.
    /// </summary>
    private string? GalleryGridOf(AnalysisPanel p) =>
        _dataset != null && p.AnalysisId.Length > 0 ? _dataset.GetGalleryJson(p.AnalysisId) : null;

    private void RelayOutIfGridMoved(AnalysisPanel p, string? before)
    {
        if (_dataset is null || before is null)
        {
            return;
        }
        // This is a plain string comparison, so any textual difference triggers RefreshFromData,
        // including a layout that became null after being non-null.
        if (_dataset.GetGalleryJson(p.AnalysisId) != before)
        {
            p.RefreshFromData();
        }
    }

    private void PrintReport(WorkspaceItem item)
    {
        if (_dataset is null)
        {
            return;
        }
        // Rich print of the card's current report via ReportExportSheet.
        if (item.Content is AnalysisPanel cur && cur.CurrentReport is { } rt)
        {
            // Correlation cards carry their own auto title.
            string? autoTitle = cur is CorrelationPanel corr ? corr.ReportAutoTitle : null;
            // No exporter is passed (null) because only printing is needed; the panel is passed as
            // the presentation, and its subtitle is preserved.
            new ReportExportSheet(_dataset, item.AnalysisId, rt,
                null, _datasetName, item.Title, printMode: true,
                autoTitle: autoTitle,
                preserveSourceSubtitle: cur.CurrentReportSubtitle,
                invisibleModifierKeys: false, presentation: cur)
            { Owner = this }.ShowDialog();
            return;
        }
        // Reached when Content is not an AnalysisPanel or has no CurrentReport.
        MessageBox.Show(this, Loc.T("Nothing to print."), Loc.T("Print"), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// With no item the kind defaults to Chart; otherwise it comes from the mode's Name, not its
    /// Key.
    /// </summary>
    private static WindowsParityNative.ExportAsKind ExportAsKindFor(WorkspaceItem? item) =>
        item is not null ? WindowsParityNative.ExportAsKindForMode(item.Mode.Name)
                         : WindowsParityNative.ExportAsKind.Chart;

    // Runs Export with a preset format; report sheets then export without
    // being shown.
    private void ExportAs(string token)
    {
        // The field holds the format only while Export_Click runs; the finally clears it even if
        // the export throws, so later Export or Print calls show their sheets normally.
        _exportAsFormat = token;
        try
        {
            // Any ShowReportSheet call made during this Export_Click sees the preset format.
            Export_Click(this, new System.Windows.RoutedEventArgs());
        }
        finally
        {
            _exportAsFormat = null;
        }
    }

    private void ShowReportSheet(ReportExportSheet sheet)
    {
        var format = _exportAsFormat;
        // Print-mode sheets are always shown, even under a preset format; only export sheets run
        // unshown.
        if (format is not null && !sheet.PrintMode)
        {
            // The sheet is never shown in this branch; RunUnshown closes it once the export
            // returns or throws.
            RunUnshown(sheet, () => sheet.ExportAs(format, this));
            return;
        }
        sheet.ShowDialog();
    }

    /// <summary>
    /// Close sits in finally, so an export that throws still closes the sheet before the exception
    /// propagates.
    /// </summary>
    private static void RunUnshown(Window sheet, Action export)
    {
        try
        {
            export();
        }
        finally
        {
            sheet.Close();
        }
    }

    private void ExportReport(WorkspaceItem item, ReportTable? rt, Func<int, string?>? exporter,
                              string? autoTitle = null, string? subtitle = null)
    {
        if (_dataset is null)
        {
            return;
        }
        // A null dataset returns without a word, but a null report table tells the user there is
        // nothing to export.
        if (rt is null)
        {
            MessageBox.Show(this, Loc.T("Nothing to export."), Loc.T("Export"), MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }
        // presentation becomes null when Content is not an AnalysisPanel, because of the as cast.
        ShowReportSheet(new ReportExportSheet(_dataset, item.AnalysisId, rt, exporter,
            _datasetName, item.Title, printMode: false, autoTitle: autoTitle,
            preserveSourceSubtitle: subtitle, invisibleModifierKeys: false,
            presentation: item.Content as AnalysisPanel) { Owner = this });
    }

    // Regression shows its sections (or its fit failure); without sections
    // it falls back to the plain report.
    private void ExportRegressionReport(WorkspaceItem item, RegressionPanel rp, bool printMode)
    {
        if (_dataset is null)
        {
            return;
        }
        // PrintSections may return null or an empty list; an empty list still builds a sheet when
        // FitFailure holds text, so the fit failure itself is shown.
        var sections = rp.PrintSections();
        if (sections is not null && (sections.Count > 0 || rp.FitFailure is { Length: > 0 }))
        {
            // The subtitle falls back to FitFailure when CurrentReportSubtitle is null; for
            // example, with no sections and a failure message, the sheet's subtitle is that
            // message.
            ShowReportSheet(new ReportExportSheet(
                _dataset, item.AnalysisId, sections, rp.ExportText,
                _datasetName, item.Title, printMode,
                preserveSourceSubtitle: rp.CurrentReportSubtitle ?? rp.FitFailure,
                presentation: rp) { Owner = this });
            return;
        }
        // The fallback keeps the print/export split: printing goes to PrintReport, and exporting
        // goes to ExportReport with the panel's single current report.
        if (printMode)
        {
            PrintReport(item);
        }
        else
        {
            ExportReport(item, rp.CurrentReport, rp.ExportText,
                subtitle: rp.CurrentReportSubtitle);
        }
    }

    // Multi-section reports in one sheet, in stacked or sectioned layout.
    private void ExportSectionedReport(WorkspaceItem item, AnalysisPanel panel,
                                       Func<int, string?> exportText, bool printMode = false,
                                       bool stacked = false)
    {
        if (_dataset is null)
        {
            return;
        }
        // Both builders take the panel's section list and its current report; stacked only chooses
        // which layout the sheet receives.
        var sections = stacked
            ? ReportExportSections.ForStackedReport(panel.CurrentReportSections,
                                                    panel.CurrentReport)
            : ReportExportSections.ForSectionedReport(panel.CurrentReportSections,
                                                      panel.CurrentReport);
        // A null result means there is nothing to show; the message text and the title both follow
        // printMode.
        if (sections is null)
        {
            MessageBox.Show(this,
                printMode ? Loc.T("Nothing to print.") : Loc.T("Nothing to export."),
                printMode ? Loc.T("Print") : Loc.T("Export"), MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }
        // The null check above guarantees sections is non-null here.
        ShowReportSheet(new ReportExportSheet(_dataset, item.AnalysisId,
                            sections!, exportText, _datasetName, item.Title, printMode,
                            preserveSourceSubtitle: panel.CurrentReportSubtitle,
                            presentation: panel)
                        { Owner = this });
    }

    // Process capability: its report sections with the histogram as the
    // leading chart.
    private void ExportProcessCapabilityReport(WorkspaceItem item, ProcessCapabilityPanel pcp, bool printMode)
    {
        if (_dataset is null)
        {
            return;
        }
        // ToList copies the sections into a list; a null CurrentReportSections yields null and,
        // like an empty list, drops through to the message.
        var sections = pcp.CurrentReportSections?.ToList();
        if (sections is { Count: > 0 })
        {
            // LeadingChart is set in the object initializer, so the histogram is in place before
            // ShowReportSheet shows or exports the sheet.
            ShowReportSheet(new ReportExportSheet(
                _dataset, item.AnalysisId, sections, pcp.ExportText,
                _datasetName, item.Title, printMode,
                preserveSourceSubtitle: pcp.CurrentReportSubtitle,
                presentation: pcp)
            { Owner = this, LeadingChart = pcp.ExportHistogram });
            return;
        }
        MessageBox.Show(this, printMode ? Loc.T("Nothing to print.") : Loc.T("Nothing to export."),
            printMode ? Loc.T("Print") : Loc.T("Export"), MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        AppMenuCommands.QuitApplication();
    }

/// <summary>
/// The two callbacks run column and row commands from the menu bar; the rows callback checks
/// availability before acting on a non-datasheet card.
/// </summary>
private void BuildDataMenu() =>
        // The Data menu shares its items with the datasheet's context menu.
        DataGridContextMenu.Populate(DataMenu.Items,
            RunColumnsFromMenuBar,
            RunRowsFromMenuBar,
            true);

    private bool CanFilterSelectedCard
    {
        get
        {
            // Filtering is offered only when a dataset exists, the selected card can be modified,
            // and the card-filter command list has an enabled "filterThisCard" entry for that
            // card's AnalysisId.
            return _dataset is not null
                && SidebarList.SelectedItem is WorkspaceItem { CanModify: true } selected
                && CardFilterApi.Commands(_dataset.Handle, selected.AnalysisId)
                    .Any(c => c.id == "filterThisCard" && c.enabled);
        }
    }

    /// <summary>
    /// True only when the selected sidebar entry is the datasheet card.
    /// </summary>
    private bool GridCardSelected =>
        SidebarList.SelectedItem is WorkspaceItem { Mode.Key: "grid" };

    // Data menu row commands run on the datasheet; over another card only
    // while the dataset reports them available.
    private void RunRowsFromMenuBar(string tag)
    {
        if (_dataset is null)
        {
            return;
        }
        // Off the datasheet, availability is queried with no row (-1) and column scope on; a tag
        // missing from the map counts as unavailable, and the command is dropped.
        if (!GridCardSelected)
        {
            var rows = _dataset.RowsMenuAvailability(false, -1, -1, true, null);
            if (!rows.TryGetValue(tag, out var available) || !available)
            {
                return;
            }
        }
        // On the datasheet the command runs with columnsScope false; elsewhere with true.
        // Datasheet() may build the datasheet content first if it does not exist yet.
        Datasheet()?.RunRowsCommand(tag, -1, columnsScope: !GridCardSelected);
    }

    private void DataMenu_SubmenuOpened(object sender, RoutedEventArgs e)
    {
        // SubmenuOpened is a routed event that bubbles up from nested submenus, so syncing only
        // for the root avoids resyncing whenever a child submenu opens.
        if (!ReferenceEquals(e.OriginalSource, DataMenu))
        {
            return; // only the Data root
        }
        // Rows scope on the datasheet's cursor row when the datasheet is
        // selected.
        bool gridSelected = GridCardSelected;
        // The grid view is fetched only when the datasheet is selected and a dataset exists;
        // otherwise the cursor row stays -1 and the column name stays null.
        bool selectedCard = _dataset is not null && gridSelected;
        var grid = selectedCard ? Datasheet() : null;
        // Without a dataset the rows availability is an empty map and styleStates is null; a
        // missing grid counts as not frozen and as showing filtered rows.
        DataGridContextMenu.Sync(DataMenu,
            EngineConstants.DataMenuAvailability(selectedCard,
                _dataset?.ColumnCount ?? 0, _dataset?.HasColumnIdentifiers ?? false,
                _dataset is not null && CanRebuild(_dataset)),
            _dataset?.RowsMenuAvailability(selectedCard, grid?.CursorAbsoluteRow ?? -1, -1,
                !selectedCard, grid?.CursorColumnNameOrNull) ?? new(),
            selectedCard,
            grid?.IsFrozen ?? false,
            grid?.ShowFilteredRows ?? true,
            styleStates: _dataset is null
                ? null
                // The cursor row's style state.
                : RowStyleApi.DatasheetRowStyleStates(_dataset,
                    grid?.CursorAbsoluteRow ?? -1, -1));
        // Filter This Card needs a selected card that can be filtered.
        foreach (var item in DataMenu.Items.OfType<MenuItem>())
        {
            // After Sync, the filterThisCard item takes its enabled state from
            // CanFilterSelectedCard, the card-specific check.
            if (Equals(item.Tag, "filterThisCard"))
            {
                item.IsEnabled = CanFilterSelectedCard;
            }
        }
    }

    // The datasheet card's view, built on first use.
    private DatasheetView? Datasheet()
    {
        // Only the first grid-mode entry in the sidebar is used.
        foreach (var entry in SidebarList.Items)
        {
            if (entry is WorkspaceItem { Mode.Key: "grid" } gridItem)
            {
                // Content is built with BuildContent the first time it is needed; the cast gives
                // null if the content is some other type.
                gridItem.Content ??= BuildContent(gridItem, null, true, null);
                return gridItem.Content as DatasheetView;
            }
        }
        return null;
    }

    // Selects the datasheet and scrolls the given dataset row into view.
    public void RevealDatasheetRow(int datasetRow, string? columnName = null)
    {
        // A negative row means there is nothing to reveal.
        if (datasetRow < 0)
        {
            return;
        }
        var dv = Datasheet();
        if (dv is null)
        {
            return;
        }
        foreach (var entry in SidebarList.Items)
        {
            if (entry is WorkspaceItem { Mode.Key: "grid" } gridItem)
            {
                // Selecting the card brings the datasheet into view; the scroll itself is deferred
                // below.
                SidebarList.SelectedItem = gridItem;
                break;
            }
        }
        // ContextIdle priority runs the reveal after the layout and render work queued by the
        // selection change, so the row scrolls within a laid-out grid.
        Dispatcher.BeginInvoke(() => dv.RevealRow(datasetRow, columnName, false),
            System.Windows.Threading.DispatcherPriority.ContextIdle);
    }

    // ---- Undo / Redo menus ------------------------------------------------
    // Undo and Redo run through the datasheet; a replay that swaps tables
    // rebinds the grid.
    private void Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // With no dataset, Undo and Redo are both disabled.
        e.CanExecute = _dataset?.CanUndo ?? false;
    }

    private void Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = _dataset?.CanRedo ?? false;
    }

    private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // RunSwaps is read before the replay so AfterUndoOrRedo can tell whether the replay
        // swapped tables; with no document the count is 0.
        int swaps = _document?.RunSwaps ?? 0;
        ReplayingUndo(() => { Datasheet()?.Undo(); });
        AfterUndoOrRedo(swaps);
    }

    private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        int swaps = _document?.RunSwaps ?? 0;
        ReplayingUndo(() => { Datasheet()?.Redo(); });
        AfterUndoOrRedo(swaps);
    }

    // A replay that changed the table swaps rebinds and refreshes; otherwise
    // the tables are resynced.
    private void AfterUndoOrRedo(int swapsBefore)
    {
        // For example, 3 swaps before and 4 after rebinds the table and rebuilds the grid; equal
        // counts, or no document, only resync the tables.
        if (_document is not null && _document.RunSwaps != swapsBefore)
        {
            BindCurrentTable();
            OnDataChanged(rebuildGrid: true);
        }
        else
        {
            SyncTablesAfterUndo();
        }
        // Asks WPF to requery CanExecute, so Undo and Redo enablement reflects the new undo and
        // redo stacks.
        CommandManager.InvalidateRequerySuggested();
    }

    // Marks the replay while it runs, then rechecks the unsaved state.
    private void ReplayingUndo(Action replay)
    {
        // The flag is true only while the replay runs, and the finally resets it if the replay
        // throws; the unsaved-state check runs only after a normal return.
        _replayingUndo = true;
        try
        {
            replay();
        }
        finally
        {
            _replayingUndo = false;
        }
        NoteUnsavedStateMayHaveChanged();
    }

    private void EditMenu_Opened(object sender, RoutedEventArgs e)
    {
        // An empty or missing action name gives a bare "Undo" or "Redo"; otherwise the name fills
        // the %@ placeholder.
        string undo = _dataset?.UndoActionName ?? "";
        string redo = _dataset?.RedoActionName ?? "";
        UndoItem.Header = string.IsNullOrEmpty(undo)
            ? Loc.T("Undo")
            : Loc.Fill("Undo %@", undo);
        RedoItem.Header = string.IsNullOrEmpty(redo)
            ? Loc.T("Redo")
            : Loc.Fill("Redo %@", redo);
        // Rebuilt on each open, so the Copy as submenu matches whichever card is selected at that
        // moment.
        BuildCopyAsMenu();
    }

    // ---- Menu actions -----------------------------------------------------
    // Copy: datasheet cell selection, else the selected card's report or chart.
    public void CopySelectedCard() => Copy_Click(this, new RoutedEventArgs());

    // The source card: the selected montage pane, else the selected card.
    private string? NumberCardSource()
    {
        // A montage hands over its selected pane; a null pane or an empty id yields null.
        AnalysisPanel? panel = CurrentPanel() is MontagePanel mp
            ? mp.SelectedPanePanel : CurrentPanel();
        string? id = panel?.AnalysisId;
        return id is { Length: > 0 } ? id : null;
    }

    public bool OffersNumberCard() => _dataset is not null && NumberCardSource() is not null;

    // Cell menu ▸ Show as Large Number.
    public void ShowAsNumberCard(string? sectionKey, int row, string columnKey)
    {
        if (_dataset is null || NumberCardSource() is not { } source)
        {
            return;
        }
        // A null id means the dataset did not add the card, and the system beep is the only
        // feedback.
        string? cardId = _dataset.AddNumberCard(source, sectionKey, row, columnKey);
        if (cardId is null)
        {
            System.Media.SystemSounds.Beep.Play();
            return;
        }
        // The new card enters the sidebar as a TextCard item, is selected, flags the unsaved state
        // for a recheck, and then gets a thumbnail.
        var item = CardItem(StratumWin.Model.Analyses.TextCard, cardId);
        AddCardRow(item);
        SidebarList.SelectedItem = item;
        NoteUnsavedStateMayHaveChanged();
        GenerateThumbnail(item);
    }

    // ---- Ask in Natural English (card at a time) ---------------------------
    public void ExportSelectedCard() => Export_Click(this, new RoutedEventArgs());

    public void ExplainCard(string analysisID, string analysisName)
    {
        if (_dataset is null)
        {
            return;
        }
        ShowAskDock();
        // The reading is shown only if the ask panel exists after ShowAskDock.
        _askPanel?.ShowReading(analysisID, analysisName);
    }
    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        CopyCurrentCard();
    }

    // format null = the preferences decide; Copy as ▸ passes one of the
    // menu's formats. Reports copy as text, charts as images.
    private void CopyCurrentCard(string? format = null)
    {
        if (_dataset is null
            || SidebarList.SelectedItem is not WorkspaceItem item)
        {
            return;
        }
        // A card locked by a licence copies nothing, as Export does.
        if (LockingLicence(item) != null) return;
        // On the datasheet with no format, the cell selection is copied; with a Copy as format the
        // branch ends without copying anything.
        if (item.Mode.Key == "grid")
        {
            if (format is null)
            {
                (item.Content as DatasheetView)?.CopySelection();
                return;
            }
        }
        else if (ReportExportInputs(item) is { TextExporter: { } report } reportInputs)
        {
            // Report output takes precedence over charts: a card with a text exporter copies as a
            // report even if it also has a chart.
            CopyReport(item, reportInputs, report, format);
            return;
        }
        else if (item.Content is AnalysisPanel { Chart: { } card } linePanel)
        {
            // The chart is copied through ChartActions; a null format is passed on unchanged.
            ChartActions.Copy(card, format, _dataset, linePanel.AnalysisId);
            return;
        }
    }

    // Rebuilt each time the Edit menu opens: report formats for a report
    // card, chart formats for a chart card.
    private void BuildCopyAsMenu()
    {
        // Items are cleared first so repeated openings never pile up duplicate entries.
        CopyAsItem.Items.Clear();
        string[] formats = null;
        bool reportFormats = false;
        if (_dataset is not null
            && SidebarList.SelectedItem is WorkspaceItem item)
        {
            // Uses the same precedence as CopyCurrentCard: report formats when the card has a text
            // exporter, chart formats otherwise.
            if (ReportExportInputs(item)?.TextExporter is not null)
            {
                formats = ["CSV", "TSV", "Markdown", "HTML", "RTF"];
                reportFormats = true;
            }
            else if (item.Content is AnalysisPanel { Chart: not null })
            {
                formats = ChartCopyMenu.Formats;
            }
        }
        // Without formats the submenu is disabled and left empty.
        CopyAsItem.IsEnabled = formats is not null;
        if (formats is null)
        {
            return;
        }
        var prefs = Preferences.Load();
        // Reports lead with the default copy (with an image when the
        // preferred report format is PDF).
        if (reportFormats)
        {
            // The leading entry describes the default copy; it mentions an image only when the
            // preferred report format is "PDF", which matches CopyReport's image rule.
            string imageLine = prefs.ReportExportFormat == "PDF"
                ? Loc.T("Image + Formatted + Plain Text")
                : Loc.T("Formatted + Plain Text");
            var imageCopy = new MenuItem { Header = imageLine, InputGestureText = "Ctrl+C" };
            imageCopy.Click += (_, _) => CopyCurrentCard();
            CopyAsItem.Items.Add(imageCopy);
            CopyAsItem.Items.Add(new Separator());
        }
        // Charts mark the format Ctrl+C copies.
        var hintFormat = ChartCopyMenu.HintRow(prefs.ChartExportFormat);
        foreach (string format in formats)
        {
            // Each click handler captures its own format string.
            string fmt = format;
            var menuItem = new MenuItem { Header = format };
            // Only chart menus mark a format row with Ctrl+C; report menus put that hint on the
            // leading default entry instead.
            if (!reportFormats && format == hintFormat)
            {
                menuItem.InputGestureText = "Ctrl+C";
            }
            menuItem.Click += (_, _) => CopyCurrentCard(fmt);
            CopyAsItem.Items.Add(menuItem);
        }
    }

    // An explicit non-PDF format copies that text format; otherwise the
    // report text is copied, with a rendered image when the format is PDF.
    private void CopyReport(WorkspaceItem item, MainWindow.ReportExport report,
                            Func<int, string?> exporter, string? format = null)
    {
        var prefs = Preferences.Load();
        // For example, format "CSV" copies through CopyAs with that format's payload code, while a
        // null format with the "PDF" preference, or an explicit "PDF", copies the text together
        // with an image.
        if (format is not null && format != "PDF")
        {
            ReportClipboard.CopyAs(exporter, ReportClipboardPayload.Code(format));
            return;
        }
        string fmtName = format ?? prefs.ReportExportFormat;
        // The callback supplies the image; it returns null unless the effective format is PDF and
        // a sheet can be built for the card.
        ReportClipboard.Copy(exporter, () =>
        {
            if (fmtName != "PDF" ||
                ReportSheetFor(item, report) is not { } sheet)
            {
                return null;
            }
            // The report is rendered at a scale of 2 for the clipboard image; the sheet is closed
            // after, as RunUnshown closes it, so an unshown sheet never lingers.
            byte[]? png = null;
            RunUnshown(sheet, () => png = sheet.RenderReportPng(2f));
            if (png is null)
            {
                return null;
            }
            try
            {
                // OnLoad caching reads the whole stream during EndInit, so the MemoryStream can be
                // disposed when the try block ends; Freeze makes the bitmap immutable and usable
                // across threads.
                using var mem = new MemoryStream(png);
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmp.StreamSource = mem;
                bmp.EndInit();
                bmp.Freeze();
                return bmp;
            }
            catch
            {
                // A decode failure yields no image, so the copy goes ahead without one.
                return null;
            }
        });
    }

    // Help ▸ Stratum Help opens the bundled manual.
    private void StratumHelp_Click(object sender, RoutedEventArgs e)
    {
        AppMenuCommands.OpenHelp();
    }

    // Help ▸ Stratum Tutorial opens the bundled tutorial.
    private void StratumTutorial_Click(object sender, RoutedEventArgs e)
    {
        AppMenuCommands.OpenTutorial();
    }

    // Help ▸ Sample Datasets.
    private void SampleDatasets_Click(object sender, RoutedEventArgs e)
    {
        AppMenuCommands.OpenSampleDatasets();
    }

    // Help ▸ Housing Satisfaction Dashboards loads the bundled demo dashboard.
    private void HousingDashboard_Click(object sender, RoutedEventArgs e)
    {
        AppMenuCommands.OpenHousingDashboard(this);
    }

    // After a workflow answer the tables may have a new shape: rebuild the
    // panels and the grid.
    internal void AfterWorkflowAnswer()
    {
        // Cards are rebuilt into panels before the grid is rebuilt.
        RebuildPanelsFromCards();
        OnDataChanged(rebuildGrid: true);
    }

    // Starts the example script, polls once, then runs the workflow pane
    // once the window has settled.
    internal void RunExampleWorkflow(string script)
    {
        // Nothing runs without a document or when the workflow pane cannot be shown.
        if (_document is null || !ShowWorkflowPane())
        {
            return;
        }
        _document.StartExampleWorkflow(script);
        _workflowPanel?.Poll();
        // The poll above picks up the started script at once; Run is deferred to Loaded priority,
        // so it runs after the layout work already queued.
        Dispatcher.BeginInvoke(() => _workflowPanel?.Run(), System.Windows.Threading.DispatcherPriority.Loaded);
    }

    // Help ▸ Contact Support.
    private void ContactSupport_Click(object sender, RoutedEventArgs e)
    {
        AppMenuCommands.ContactSupport();
    }
}
