/*
 * Partial MainWindow that decides which table of a multi-table document is bound to the window,
 * and keeps the sidebar cards of that table and its alias tables in step. BindCurrentTable is the
 * central rebind. It releases panes and switches _dataset to the document's current table. It then
 * restarts the per-table Organize and Workflow panels, repopulates the sidebar and restores the
 * card remembered for that table. Last, it refreshes the Ask panel, banners and command state.
 * Moving, deleting, detaching, undo sync and workflow results call it when the bound table is
 * affected and AfterTablesChanged otherwise. Alias rows sit after the window's own cards and are
 * rebuilt wholesale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using StratumWin.Native;
using StratumWin.Panels;

namespace StratumWin;

public partial class MainWindow : Window, IMontageHost
{
    private void BindCurrentTable(string? cardId = null)
    {
        if (_document is null) return;
        // Panels are released while _dataset still names the previous table.
        ReleaseAllPanels();
        _dataset = _document.Current;
        // The column cache restarts under the new table's column hash key.
        _columns.Reset(_dataset.ColumnsHashKey);
        // The Organize panel does not outlive the table it was opened on.
        _organizePanel = null;
        if (OrganizeButton.IsChecked == true)
        {
            _organizePanel = NewOrganizePanel(_dataset);
            OrganizeDockHost.Content = _organizePanel;
        }
        else
        {
            OrganizeDockHost.Content = null;
        }
        // The Workflow panel likewise starts over for the new table.
        _workflowPanel = null;
        WorkflowDockHost.Content = null;
        // If the Workflow toggle is on, its click handler is replayed to build a fresh panel for
        // the new table.
        if (WorkflowButton.IsChecked == true) WorkflowButton_Click(WorkflowButton, new RoutedEventArgs());
        PopulateSidebar();
        // An explicit cardId wins; otherwise the card remembered for this table key is tried.
        bool selected = cardId is not null || _selectedCardByTable.TryGetValue(_dataset.TableKey, out cardId);
        // With no id, or an id matching no card, the first sidebar row is selected.
        if (cardId is null || !SelectCardById(cardId)) SidebarList.SelectedIndex = 0;
        RefreshTableStrip();
        _askPanel?.SwitchTable(_dataset, r => TableNameOf(r), _document.Tabs.ShowsStrip);
        UpdateImportSummaryBanner();
        UpdateExploreBanner();
        RefreshUnsavedIndicator();
        UpdateSelectionStatusStrip();
        // Forces WPF to re-query CanExecute so command states reflect the new table.
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>A table's name from its key — for the Ask panel's sentence holes.</summary>
    private string TableNameOf(string key) => _document?.Tabs.Tables.FirstOrDefault(t => string.Equals(t.Key, key, StringComparison.OrdinalIgnoreCase))?.Name ?? "";

    /// <summary>Selects the card to show.</summary>
    private bool SelectCardById(string cardId)
    {
        WorkspaceItem? card = SidebarList.Items.OfType<WorkspaceItem>().FirstOrDefault(w => w.AnalysisId == cardId);
        if (card is null) return false;
        // A hidden card is revealed through TourShowCard rather than selected directly.
        if (card.IsShown) SidebarList.SelectedItem = card;
        else TourShowCard(cardId, false);
        return true;
    }

    /// <summary>Makes a card in any table the current table, its card selected.</summary>
    /// <returns>True when a table holds the card.</returns>
    internal bool GoToCard(string cardId)
    {
        if (_document is null) return false;
        string tableKey = _document.TableOfCard(cardId);
        // An empty key from TableOfCard means no table holds the card.
        if (tableKey.Length == 0) return false;
        ShowTable(tableKey, cardId);
        return true;
    }

    private void AddCardRow(WorkspaceItem item)
    {
        // Alias groups live in the sidebar after the cards (RefreshAliasRows) — a new card
        // belongs above them.
        int pos = SidebarList.Items.Count;
        // The first AliasRow marks the insert point; with cards at 0 to 2 and a header at 3, the
        // new card goes to 3, and with no alias rows it is appended.
        for (int i = 0; i < SidebarList.Items.Count; i++)
            if (SidebarList.Items[i] is AliasRow) { pos = i; break; }
        SidebarList.Items.Insert(pos, item);
    }

    /// <summary>Rebuilds the alias rows of the sidebar — a header row per alias table, then its
    /// cards unless the group is folded.</summary>
    private void RefreshAliasRows()
    {
        // Walking backward keeps removals from shifting the indices still to be visited.
        for (int i = SidebarList.Items.Count - 1; i >= 0; i--)
            if (SidebarList.Items[i] is AliasRow) SidebarList.Items.RemoveAt(i);
        if (_document is null || _dataset is null) return;
        foreach (var group in _document.AliasGroups(_dataset.TableKey))
        {
            // A folded group shows only its header row.
            bool folded = _foldedAliasTables.Contains(group.Key);
            SidebarList.Items.Add(AliasRow.Header(group, folded, () => ToggleAliasFold(group.Key), () => ShowTable(group.Key, null)));
            if (folded) continue;
            foreach (var card in group.Cards)
            {
                var row = AliasRow.Card(card, group, () => ShowTable(group.Key, card.Id), r => RunAliasDrag(card.Id, r, new CardDrag.FromSidebar()));
                SidebarList.Items.Add(row);
                RenderAliasThumbnail(row, card.Id, group.Key);
            }
        }
    }

    private void RenderAliasThumbnail(AliasRow row, string cardId, string tableKey)
    {
        // Rendering is deferred at Background priority, so the row may already be gone from a
        // later rebuild by the time this runs; hence the checks below.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
        {
            if (!SidebarList.Items.Contains(row)) return;
            var donor = _document?.Table(tableKey);
            if (donor is null) return;
            var item = OtherTableCard(cardId);
            // Locked cards, or cards no longer found, keep no picture.
            if (item is null || this.LockingLicence(item) is not null) return;
            if (item.Mode.Key == "modelComparison")
            {
                // The row-presence check is passed along as a callback; when the background
                // compute is not started, an empty report card is shown at once.
                if (!donor.ComputeModelComparisonInBackground(cardId, () => SidebarList.Items.Contains(row),
                    bundle => row.Picture.Source = Charts.Thumbnails.RenderReportCard(bundle?.Table, 480, 480)))
                    row.Picture.Source = Charts.Thumbnails.RenderReportCard(null, 480, 480);
                return;
            }
            row.Picture.Source = Charts.Thumbnails.Render(donor, item.Mode.Key, cardId, PaneEntitled, 480, 480);
        });
    }

    private void ToggleAliasFold(string tableKey)
    {
        // Fold state lives outside the item, keyed by the alias table.
        if (!_foldedAliasTables.Remove(tableKey)) _foldedAliasTables.Add(tableKey);
        RefreshAliasRows();
    }

    /// <summary>
    /// The bound table's own cards are searched first, then other tables.
    /// </summary>
    private WorkspaceItem? PaneCard(string cardId) => CardById(cardId) ?? OtherTableCard(cardId);

    /// <summary>Runs a card drag from an alias row.</summary>
    private void RunAliasDrag(string cardId, DependencyObject source, CardDrag.Origin origin)
    {
        CardDrag.Begin(cardId, origin);
        var data = new DataObject();
        data.SetData(CardDragFormat, cardId);
        // DoDragDrop runs the whole drag; the finally clears both indicators and ends CardDrag
        // even if it throws.
        try { DragDrop.DoDragDrop(source, data, DragDropEffects.Move); }
        finally { HideSidebarIndicator(); HideCanvasDropBand(); CardDrag.End(); }
    }

    private void MoveTable(string key, int index)
    {
        if (_document is null) return;
        _document.Move(key, index);
        AfterTablesChanged();
    }

    private void DeleteTable(string key)
    {
        // The last remaining table cannot be deleted.
        if (_document is null || _document.Tabs.Tables.Count < 2) return;
        var question = _document.DeleteQuestionFor(key);
        // The dialog appears only when the question asks; any answer but OK cancels.
        if (question.Asks && MessageBox.Show(this, string.Join("\n\n", question.Lines), question.Title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) return;
        // Captured before the delete runs — after it there is no card selection to ask about.
        bool isCurrent = string.Equals(key, _dataset?.TableKey, StringComparison.OrdinalIgnoreCase);
        if (isCurrent) RememberSelectedCard();
        // A refused delete returns without rebinding.
        if (!_document.Delete(key)) return;
        if (isCurrent) BindCurrentTable(); else AfterTablesChanged();
    }

    private void MoveTableToNewWindow(string key)
    {
        if (_document is null) return;
        bool isCurrent = string.Equals(key, _dataset?.TableKey, StringComparison.OrdinalIgnoreCase);
        // Panels bound to the current table are released before it leaves the document.
        if (isCurrent) ReleaseAllPanels();
        var detached = _document.Detach(key);
        // A failed detach still rebinds when panels were released, so the window is not left
        // without panes.
        if (detached is null)
        {
            if (isCurrent) BindCurrentTable();
            return;
        }
        if (isCurrent) BindCurrentTable(); else AfterTablesChanged();
        var window = new MainWindow();
        var table = detached.Current;
        // The detached table opens in a new window, its Name given where OpenLoaded passes a path.
        window.OpenDataset(table, table.Name, true);
        window.Show();
    }

    internal bool CanRebuild(Native.Dataset table)
    {
        var tab = _document?.Tabs.Tables.FirstOrDefault(t => string.Equals(t.Key, table.TableKey, StringComparison.OrdinalIgnoreCase));
        // Rebuilding needs a known tab with a recipe and no refusal; a table not among the tabs
        // cannot be rebuilt.
        return tab is not null && tab.HasRecipe && tab.RebuildRefusal is null;
    }

    private void SyncTablesAfterUndo()
    {
        if (_document is null || _dataset is null) return;
        var tabs = _document.Tabs;
        // A full rebind is needed when undo changed the current table or removed the bound one;
        // otherwise only the tab state refreshes.
        if (!string.Equals(tabs.Current, _dataset.TableKey, StringComparison.OrdinalIgnoreCase)
            || !tabs.Tables.Any(t => string.Equals(t.Key, _dataset.TableKey, StringComparison.OrdinalIgnoreCase)))
        {
            BindCurrentTable();
            return;
        }
        AfterTablesChanged();
    }

    /// <summary>Rebinds the current table and draws the workflow run's charts, if it produced any.</summary>
    internal void ShowWorkflowTables(IReadOnlyList<StratumWin.Native.WorkflowRunResult.Chart> charts)
    {
        if (_document is null) return;
        // Remembered before the rebind, which looks up the card remembered for the table.
        RememberSelectedCard();
        BindCurrentTable();
        if (charts.Count > 0) DrawWorkflowCharts(charts);
    }

    /// <summary>The window in this process holding the given table open.</summary>
    internal static MainWindow? WindowHolding(Native.Dataset table)
    {
        var app = Application.Current;
        // Matched by reference: the table's Owner must be that window's document object itself.
        return app?.Windows.OfType<MainWindow>().FirstOrDefault(w => w._document is not null && ReferenceEquals(table.Owner, w._document));
    }

    public Native.Dataset? CurrentDataset => _dataset;
}
