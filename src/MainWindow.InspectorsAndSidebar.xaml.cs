using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Licensing;
using StratumWin.Panels;
using StratumWin.Native;
using Microsoft.Win32;
using StratumWin.Model;

namespace StratumWin;

public partial class MainWindow : Window, IMontageHost {
    private void OrganizeButton_Click(object sender, RoutedEventArgs e)
    {
        if (_dataset == null) { OrganizeButton.IsChecked = false; return; }
        if (OrganizeButton.IsChecked == true)
        {
            // The pane is built once and kept while toggled off; only RebuildOrganizePanel
            // replaces it.
            _organizePanel ??= NewOrganizePanel(_dataset);
            OrganizeDockHost.Content = _organizePanel;
            OrganizeDockHost.Visibility = Visibility.Visible;
            // Deferred to Loaded priority because the adorner layer for a pane just placed in the
            // dock is not available until layout has run; called at once, RefreshOrganizeHints
            // would find no layer and add nothing.
            Dispatcher.BeginInvoke(RefreshOrganizeHints, DispatcherPriority.Loaded);
        }
        else
        {
            OrganizeDockHost.Visibility = Visibility.Collapsed;
            // Hiding the pane still calls this so the existing hint adorner is removed; with the
            // dock collapsed it returns before adding a new one.
            RefreshOrganizeHints();
        }
        UpdateWalkThroughDockVisibility();
    }

    private void ShowFilterInspector()
    {
        if (_dataset == null) return;
        if (OrganizeButton.IsChecked != true)
        {
            // Setting IsChecked in code does not raise Click, so the handler is invoked by hand to
            // build and dock the pane before its filter tab is shown.
            OrganizeButton.IsChecked = true;
            OrganizeButton_Click(OrganizeButton, new RoutedEventArgs());
        }
        _organizePanel?.ShowFilterTab();
    }

    private OrganizePanel NewOrganizePanel(Dataset ds)
    {
        var p = new OrganizePanel(ds);
        p.Changed += OnOrganizeChanged;
        p.SelectCardRequested += id => SelectCard(id);
        p.SetCard(InspectorCardId(), true);
        p.CloseRequested += CloseOrganizeDock;
        return p;
    }

    // The card pages decide which controls exist for this analysis, so
    // opening one under another analysis means building the pane afresh.
    // Called after a Discard restores, which keeps that analysis.
    private void RebuildOrganizePanel()
    {
        if (_organizePanel == null || _dataset == null) return;
        if (_organizeHintsAdorner != null)
        {
            // The old adorner is removed while its panel is still the one it decorates; once the
            // panel is replaced, the layer lookup would go through the new panel instead.
            AdornerLayer.GetAdornerLayer(_organizePanel)?.Remove(_organizeHintsAdorner);
            _organizeHintsAdorner.Detach();
            _organizeHintsAdorner = null;
        }
        // Read before the replacement, since afterwards the dock still holds the old panel and the
        // comparison would always be false.
        bool wasShowing = OrganizeDockHost.Content == _organizePanel;
        // Popups owned by the old panel are closed here because nothing would close them once it
        // is dropped.
        OwnedPopup.CloseWithin(_organizePanel);
        _organizePanel = NewOrganizePanel(_dataset);
        // A pane that was not docked is only replaced; the next toggle docks the new one.
        if (!wasShowing) return;
        OrganizeDockHost.Content = _organizePanel;
        Dispatcher.BeginInvoke(RefreshOrganizeHints, DispatcherPriority.Loaded);
    }

    #region Inspector

    // Talks to the pane on the right side of the window. It is the same
    // pane: parked beside an analysis it carries on looking at that
    // analysis, and out beside another one it follows. There is never a
    // second half-built inspector to get out of step with the first.
    private void WorkflowButton_Click(object sender, RoutedEventArgs e)
    {
        if (_dataset == null) { WorkflowButton.IsChecked = false; return; }
        if (WorkflowButton.IsChecked == true)
        {
            // A locked feature opens its unlock card where the Workflows
            // panel would go, for you to read and buy from.
            var lm = LockedFeaturePanel.LockingWorkflows();
            if (lm != null)
            {
                // The unlock card stands in for the panel without creating a WorkflowPanel, so a
                // later toggle after unlocking still builds the real one.
                WorkflowDockHost.Content = LockedFeaturePanel.BuildForWorkflows(lm, this);
                WorkflowDockHost.Visibility = Visibility.Visible;
                return;
            }
            // With no document the dock's content may be null; the dock is still shown.
            if (_workflowPanel == null && _document != null)
            {
                _workflowPanel = new WorkflowPanel(_dataset, _document, this,
                    () => StratumNative.CurrentColumn(_dataset.Handle));
                _workflowPanel.CloseRequested += CloseWorkflowDock;
            }
            WorkflowDockHost.Content = _workflowPanel;
            WorkflowDockHost.Visibility = Visibility.Visible;
            WorkflowPaneToggled();
        }
        else
        {
            WorkflowDockHost.Visibility = Visibility.Collapsed;
            // Closing the pane also drops any card setups the engine was keeping for it.
            StratumNative.WorkflowCardSetupsForget();
            WorkflowPaneToggled();
        }
    }

    private void InspectorButton_Click(object sender, RoutedEventArgs e)
    {
        var target = InspectorTarget();
        // Unchecks the toggle the click just checked, so the button never shows on for a card with
        // nothing to show.
        if (target == null || !target.SupportsInspector)
        {
            InspectorButton.IsChecked = false;
            return;
        }
        target.SetInspectorVisible(InspectorButton.IsChecked == true);
    }

    private AnalysisPanel CurrentPanel() =>
        (SidebarList.SelectedItem as WorkspaceItem)?.Content as AnalysisPanel;

    // The thing wearing the inspector button, read from the card. A
    // presentation still carries its own pane where the inspector lives, so
    // that goes on looking after the deck card that fronts it, as an
    // ordinary frame's does; anywhere else, the button belongs to the card
    // you have in front of you.
    private AnalysisPanel InspectorTarget()
    {
        if (CurrentPanel() is MontagePanel montage && montage.InspectorPane != null)
            return montage.SelectedPanePanel;
        return CurrentPanel();
    }

    private void UpdateInspectorButton()
    {
        // Unsubscribes from the previous target first, so a panel that is no longer current cannot
        // keep setting the button.
        if (_toolbarInspectorPanel != null)
            _toolbarInspectorPanel.InspectorVisibilityChanged -= OnPanelInspectorVisibility;
        _toolbarInspectorPanel = InspectorTarget();
        var target = _toolbarInspectorPanel;
        bool on = target != null && target.SupportsInspector;
        InspectorButton.IsEnabled = on;
        // The null-forgiving operator is sound because on is false whenever target is null.
        InspectorButton.IsChecked = on && target!.InspectorVisible;
        if (on) target!.InspectorVisibilityChanged += OnPanelInspectorVisibility;
    }

    // The button is no one's business but the panel that owns it: a
    // presentation turns its inspector off whenever a pass page is not
    // showing, and that has to set the button as well.
    private void OnPanelInspectorVisibility(bool on)
    {
        InspectorButton.IsChecked = on;
        // The walk-through dock follows the inspector, and the hint pins
        // move with the band it shows or hides.
        UpdateWalkThroughDockVisibility();
        if (HintsButton.IsChecked == true)
            Dispatcher.BeginInvoke(() =>
            {
                _hintsAdorner?.InvalidateVisual();
                _organizeHintsAdorner?.InvalidateVisual();
            }, DispatcherPriority.Loaded);
    }

    #endregion

    #region Hints

    // The hints float over the card a panel draws itself on, anchored to
    // the controls it names, or over the datasheet.
    private FrameworkElement? CurrentHintHost()
    {
        object? content = (SidebarList.SelectedItem as WorkspaceItem)?.Content;
        // The cast gives both branches of ?? one type; any other content, or none, yields null and
        // disables hints.
        return (FrameworkElement?)(content as AnalysisPanel) ?? content as DatasheetView;
    }

    private static void SetHintStrip(FrameworkElement? host, bool on)
    {
        if (host is AnalysisPanel analysis) analysis.SetHintStrip(on);
        else if (host is DatasheetView sheet) sheet.SetHintStrip(on);
    }

    private void HintsButton_Click(object sender, RoutedEventArgs e)
    {
        if (HintsButton.IsChecked == true) AttachHints(CurrentHintHost());
        else DetachHints();
        RefreshOrganizeHints();
    }

    // The same hint companion, over the card the organise pane is editing.
    private void RefreshOrganizeHints()
    {
        if (_organizeHintsAdorner != null)
        {
            if (_organizePanel != null)
                AdornerLayer.GetAdornerLayer(_organizePanel)?.Remove(_organizeHintsAdorner);
            _organizeHintsAdorner.Detach();
            _organizeHintsAdorner = null;
        }
        if (HintsButton.IsChecked != true || OrganizeDockHost.Visibility != Visibility.Visible
            || _organizePanel == null) return;
        var layer = AdornerLayer.GetAdornerLayer(_organizePanel);
        if (layer == null) return;
        _organizeHintsAdorner = new HintsAdorner(_organizePanel);
        // The card's own pins come first; these start after them.
        _organizeHintsAdorner.StartOffset = () => _hintsAdorner?.LivePinCount() ?? 0;
        layer.Add(_organizeHintsAdorner);
    }

    private void UpdateHintsButton()
    {
        var host = CurrentHintHost();
        HintsButton.IsEnabled = host != null;
        if (HintsButton.IsChecked != true) return;
        if (host == null) { HintsButton.IsChecked = false; DetachHints(); return; }
        // Reattaches only when the host changed, so switching back and forth does not rebuild pins
        // needlessly.
        if (host != _hintsPanel) AttachHints(host);
    }

    private void AttachHints(FrameworkElement? panel)
    {
        // Detaching first keeps a single card adorner, even when reattaching to the same host.
        DetachHints();
        if (panel == null) { HintsButton.IsChecked = false; return; }
        var layer = AdornerLayer.GetAdornerLayer(panel);
        // Without an adorner layer the button stays checked, but no strip or adorner is added and
        // _hintsPanel stays null.
        if (layer == null) return;
        SetHintStrip(panel, true);
        _hintsAdorner = new HintsAdorner(panel);
        // When the card's pin count changes, the organise pins are redrawn so their numbering
        // starts after it again.
        _hintsAdorner.CountChanged = () => _organizeHintsAdorner?.InvalidateVisual();
        layer.Add(_hintsAdorner);
        _hintsPanel = panel;
        _organizeHintsAdorner?.InvalidateVisual();
    }

    private void DetachHints()
    {
        if (_hintsAdorner != null && _hintsPanel != null)
        {
            AdornerLayer.GetAdornerLayer(_hintsPanel)?.Remove(_hintsAdorner);
            _hintsAdorner.Detach();
        }
        SetHintStrip(_hintsPanel, false);
        _hintsAdorner = null;
        _hintsPanel = null;
        // The card's pins are gone, so the organise adorner's offset drops to zero and it redraws.
        _organizeHintsAdorner?.InvalidateVisual();  // share the band again
    }

    #endregion

    #region Data changes

    private void OnOrganizeChanged()
    {
        OnDataChanged(deliberate: true);  // a "change" is a deliberate edit
    }

    private void OnDatasheetDataChanged() => OnDataChanged(deliberate: false);

    private void OnRowMarksChanged()
    {
        NotifyTourDataMayHaveChanged();
        // A directive in effect makes marks feed the analyses too, so every
        // result built on the marked rows has to be rebuilt, not just repainted.
        if (_dataset?.RowMarksAffectData == true)
        {
            Datasheet()?.RefreshRowMarks();
            OnDataChanged(deliberate: true);
            return;
        }
        MarkDatasetEdited();
        Datasheet()?.RefreshRowMarks();
        // Display lists colour points inside their own draw; no data changed.
        foreach (var item in SidebarList.Items.OfType<WorkspaceItem>())
            if (!ReferenceEquals(item, SidebarList.SelectedItem)
                && item.Content is AnalysisPanel p && p.Chart != null)
            {
                // A card shown again later then redraws before it is seen.
                item.NeedsDataRefresh = true;
            }
        if (SidebarList.SelectedItem is WorkspaceItem selected
            && selected.Content is AnalysisPanel panel && panel.Chart != null)
            panel.RefreshFromData();
    }

    // A pick changed which rows the cards are showing: only their own
    // drawing reads the pick, so only they repaint, rather than redrawing
    // every card and then this one on top.
    public void OnRowSelectionChanged()
    {
        foreach (var item in SidebarList.Items.OfType<WorkspaceItem>())
            if (item.Content is FrameworkElement host and not DatasheetView)
                DisplayListChartView.RedrawSelection(host);
        Datasheet()?.RepaintRowSelection();
        UpdateSelectionStatusStrip();
        // The selection picture draws in the thumbnail, so it is regenerated.
        ScheduleThumbnailRefresh(selection: true);
    }

    // Stock notes why nothing more is picked when a selection binds: an
    // external variable is longer than the data, or there is no column to
    // match it by.
    private void UpdateSelectionStatusStrip()
    {
        string? note = _dataset?.SelectionStatus;
        SelectionStatusText.Text = note ?? "";
        // The strip is hidden while the datasheet is the detail view, even when there is a note.
        SelectionStatusStrip.Visibility = note is { Length: > 0 } && DetailHost.Content is not DatasheetView
            ? Visibility.Visible : Visibility.Collapsed;
    }

    public void OnRowStylesChanged()
    {
        // Closing the style dialog applies its marks too.
        OnRowMarksChanged();
        Datasheet()?.RefreshRowStyles();
        // includeSelected also refreshes the visible card's thumbnail, which a plain data change
        // leaves out.
        ScheduleThumbnailRefresh(includeSelected: true, deliberate: true);
    }

    public void OnChartRowMarksChanged(bool dataChanged)
    {
        if (dataChanged || _dataset?.RowMarksAffectData == true)
        {
            Datasheet()?.RefreshRowMarks();
            OnDataChanged(deliberate: true);
        }
        else
        {
            OnRowMarksChanged();
        }
    }

    // Called after the data or the organisation changes. Everything downstream
    // is out of date; rebuild what is on-screen and mark the rest.
    private void OnDataChanged(bool deliberate = false, bool formulasChanged = false, bool rebuildGrid = false)
    {
        UpdateSelectionStatusStrip();
        // During undo replay the dataset is not newly marked edited; only the unsaved state is
        // re-checked, since the replay may bring it back to the saved state.
        if (_replayingUndo) NoteUnsavedStateMayHaveChanged();
        else MarkDatasetEdited();
        // Columns and their metadata (name, label, format, mode) drive
        // every analysis, so they advance on every sequence change, but
        // only when the content actually differs: a change that does not
        // edit data sets dirty without building.
        // A formula change counts as content even with the same column identities.
        bool content = _dataset != null && (_columns.Advance(_dataset.ColumnsHashKey) || formulasChanged);
        if (content)
            RebuildPanelsFromCards();
        // A datasheet refreshes in place, so an edit there shows at once;
        // an analysis panel draws once, so it is thrown away and rebuilt.
        // A table whose shape may have changed reloads the grid rather than refreshing it.
        if (rebuildGrid && _dataset != null && GridItem()?.Content is DatasheetView grid)
            grid.Load(_dataset);
        if (SidebarList.SelectedItem is WorkspaceItem current)
        {
            if (current.Content is DatasheetView datasheet)
            {
                if (!rebuildGrid) datasheet.Refresh(rows: deliberate);  // an Organize change may reorder or filter rows
            }
            else if (!content && CardViewMoved(current))
            {
                // Another canvas's change can move this card out from
                // under it; follow it rather than leaving it stranded.
                ReleaseForRebuild(current);
                ShowItem(current);
            }
            // A panel already queued for a rebuild is left to it.
            else if (current.Content is AnalysisPanel p
                     && !content
                     && p != _panelAwaitingRebuild)
                p.RefreshFromData();
        }
        RefreshCardFilterChrome();
        foreach (var item in SidebarList.Items.OfType<WorkspaceItem>())
            if (item != SidebarList.SelectedItem && item.Content is AnalysisPanel or DatasheetView)
                item.NeedsDataRefresh = true;
        ScheduleThumbnailRefresh(deliberate: deliberate);
    }

    // A column's name or come-from, or a variable's value, changed. Every
    // card's picker, presentation catch and layout refresh from the model,
    // and the visited card rebuilds straight after so its head strip names
    // the right column and its span matches the cards beside it. The rest
    // rebuild when shown.
    private void RebuildPanelsFromCards()
    {
        _dataset?.RefreshColumns();
        RebuildOrganizePanel();

        var current = SidebarList.SelectedItem as WorkspaceItem;
        foreach (var item in SidebarList.Items.OfType<WorkspaceItem>())
            if (!ReferenceEquals(item, current) && item.Content is AnalysisPanel)
                ReleaseForRebuild(item);

        // A panel already queued is not queued again, so a burst of changes causes a single
        // rebuild.
        if (current?.Content is not AnalysisPanel stale || ReferenceEquals(stale, _panelAwaitingRebuild))
            return;
        _panelAwaitingRebuild = stale;
        // The rebuild is deferred so it runs once the current change has finished handling.
        Dispatcher.BeginInvoke(() =>
        {
            // The flag is cleared only if no later request has replaced it.
            if (ReferenceEquals(_panelAwaitingRebuild, stale)) _panelAwaitingRebuild = null;
            if (!ReferenceEquals(current.Content, stale)) return;  // already rebuilt, or closed
            ReleaseForRebuild(current);
            // The card is rebuilt either way, but only shown again if it is still selected.
            if (ReferenceEquals(SidebarList.SelectedItem, current)) ShowItem(current);
        });
    }

    private void GenerateThumbnail(WorkspaceItem item)
    {
        if (_dataset == null) return;
        // The dataset is captured now so that a delayed render works on the dataset the request
        // was made for.
        var ds = _dataset;
        // After layout rather than at once: showing or hiding a band changes
        // the size a card gets, and a thumbnail captured at the size the card
        // was *about* to have overlaps or overflows.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            StratumNative.FetchShape(ds.Handle, item.AnalysisId);
            // Only suppliers whose data is older than the current DataSeq are recomputed; a
            // supplier already up to date is drawn as a chart.
            if (item.Content is IComparisonSupply supplier && supplier.SupplyReadySeq != ds.DataSeq)
                // Its own thread, computed on demand for this card; the
                // member may have gone by the time it is delivered.
                RenderComparisonThumbnail(item, ds);
            else if (item.Content is AnalysisPanel)
                item.Thumbnail = Thumbnails.RenderChartCard(item.AnalysisId, 480, 480);
            else
                item.Thumbnail = Thumbnails.RenderReportCard(null, 480, 480);
        }));
    }

    // The comparison is computed in the background and its report drawn
    // once it arrives; a later run, or another dataset, stops an earlier
    // one from delivering. Where nothing can be computed, the empty report
    // is what the thumbnail looks like.
    private void RenderComparisonThumbnail(WorkspaceItem item, Dataset ds)
    {
        // Each generation is a new run for the card; an older run still in flight stops delivering.
        int run = _comparisonThumbnailRuns[item] = _comparisonThumbnailRuns.GetValueOrDefault(item) + 1;
        if (!ds.ComputeModelComparisonInBackground(item.AnalysisId,
                () => ReferenceEquals(_dataset, ds)
                      && _comparisonThumbnailRuns.TryGetValue(item, out var current)
                      && current == run,
                bundle => item.Thumbnail = Thumbnails.RenderReportCard(bundle?.Table, 480, 480)))
            item.Thumbnail = Thumbnails.RenderReportCard(null, 480, 480);
    }

    // Everything downstream of an edited model reads it, so each must be
    // recomputed and re-drawn on its own terms.
    private void MarkComparisonsStale(WorkspaceItem model)
    {
        // A card without an id cannot be part of any comparison.
        if (_dataset == null || model.AnalysisId.Length == 0) return;
        var affected = new HashSet<string>(_dataset.ModelComparisonsIncluding(model.AnalysisId));
        if (affected.Count == 0) return;
        foreach (var item in SidebarList.Items.OfType<WorkspaceItem>())
            if (affected.Contains(item.AnalysisId))
            {
                if (item.Content is AnalysisPanel) item.NeedsDataRefresh = true;
                GenerateThumbnail(item);
            }
    }

    // A reader no longer paired with its model has no connection to it; one
    // paired afresh now draws from the model's coordinates. Both must be
    // redrawn rather than trusted, wherever they already are.
    private void MarkDrillChildrenStale(WorkspaceItem parent)
    {
        if (parent.AnalysisId.Length == 0) return;
        // With no dataset no readers are paired, but direct children found by ParentId are still
        // refreshed.
        var paired = _dataset != null
            ? new HashSet<string>(_dataset.PairedReaders(parent.AnalysisId))
            : new HashSet<string>();
        foreach (var item in SidebarList.Items.OfType<WorkspaceItem>())
            if (item.ParentId == parent.AnalysisId || paired.Contains(item.AnalysisId))
            {
                if (item.Content is AnalysisPanel) item.NeedsDataRefresh = true;
                GenerateThumbnail(item);
            }
    }

    // Every card shows its workspace column, so a renumbering invalidates
    // every view at once; a successful undo cannot name the affected analysis.
    private void RegenerateAllThumbnails()
    {
        foreach (var item in SidebarList.Items.OfType<WorkspaceItem>())
            GenerateThumbnail(item);
    }

    private void ScheduleThumbnailRefresh(bool includeSelected = false,
        bool deliberate = false, bool selection = false,
        bool interfaceChanged = false, bool chartChanged = false, bool growthSafe = true)
    {
        // A change of the interface or chart look redraws the card on screen too; one that may
        // change card sizes (not growth-safe) refreshes at once rather than after the settle.
        if (interfaceChanged || chartChanged) includeSelected = true;
        if (!growthSafe) deliberate = true;
        var cards = SidebarList.Items.OfType<WorkspaceItem>().ToList();
        // A selection redraw is the same picture again, only picked out in
        // another colour, so only cards that offer row marking need it.
        if (selection)
        {
            var ds = _dataset;
            _staleThumbnails.SelectionChanged(cards,
                wi => ds != null && wi.AnalysisId.Length > 0
                      && ds.OffersRowMarking(wi.AnalysisId));
        }
        else
            _staleThumbnails.AllChanged(cards,
                includeSelected ? null : SidebarList.SelectedItem as WorkspaceItem);
        // Created on first use and kept, so refreshes requested later are combined with ones
        // already waiting.
        _thumbnailCoalescer ??= new SettleCoalescer(
            new DispatcherSettleScheduler(DispatcherPriority.Background),
            EngineConstants.ThumbnailSettle);
        // A deliberate edit and an incidental change are sent to the coalescer separately; it may
        // settle them differently.
        if (deliberate) _thumbnailCoalescer.Deliberate(RefreshStaleThumbnails);
        else _thumbnailCoalescer.Incidental(RefreshStaleThumbnails);
    }

    #endregion

    #region Card context menu

    // The card's context menu acts on whichever card it was opened from, which
    // need not be the one being displayed.
    private void Card_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // A card you can no longer change has no menu worth showing: what is
        // left in it mutates, so the whole thing goes.
        if (sender is FrameworkElement g && g.DataContext is WorkspaceItem gi && !gi.CanModify)
        {
            e.Handled = true;
            return;
        }
        if (sender is FrameworkElement element
            && element.DataContext is WorkspaceItem item
            && element.ContextMenu is ContextMenu menu)
        {
            // Items are added each time the menu opens, for the card it was opened on.
            AddMontageMenuItems(menu, item);
            AddCardFilterMenuItems(menu, item);
        }
    }

    // Copies a card at its current settings and selects the copy. The copy
    // is directly below the item whose menu it came from, independently of
    // the card on screen.
    private void DuplicateCard_Click(object sender, RoutedEventArgs e)
    {
        if (_dataset == null
            || sender is not FrameworkElement files || files.DataContext is not WorkspaceItem source
            || !source.CanModify) return;

        string newId = _dataset.DuplicateAnalysis(source.AnalysisId);
        // An empty id means the engine made no copy, and nothing is added.
        if (string.IsNullOrEmpty(newId)) return;

        var copy = CardItem(source.Mode, newId);

        int at = SidebarList.Items.IndexOf(source);
        // Placed right after the source, whatever card is selected; selecting the copy then shows
        // it.
        SidebarList.Items.Insert(at + 1, copy);
        SidebarList.SelectedItem = copy;
        NoteUnsavedStateMayHaveChanged();

        GenerateThumbnail(copy);
    }

    // A card that has not run yet still gets a name: its run gives it one and
    // a rename may follow it.
    private WorkspaceItem CardItem(AnalysisMode mode, string id) =>
        new WorkspaceItem(mode, CardBaseTitle(_dataset?.AnalysisTitle(id) ?? "", mode), id);

    private static string CardBaseTitle(string engineTitle, AnalysisMode mode) =>
        engineTitle.Length > 0 ? engineTitle : mode.DisplayName;

    // Only where the name is still the engine's own – a copy carries a name
    // already and keeps it.
    private void FollowCardTitle(WorkspaceItem item)
    {
        string? name = _dataset?.FollowCardTitle(item.AnalysisId);
        // Null means the engine keeps the current name, and the item is left unchanged.
        if (name != null) item.BaseTitle = name;
    }

    private void RenameCard_Click(object sender, RoutedEventArgs e)
    {
        if (_dataset == null
            || sender is not FrameworkElement files || files.DataContext is not WorkspaceItem item
            || !item.CanModify) return;

        var dialog = new RenameAnalysisDialog(item.BaseTitle) { Owner = this };
        if (dialog.ShowDialog() != true) return;

        string name = dialog.NewName;
        _dataset.SetAnalysisTitle(item.AnalysisId, name);
        item.BaseTitle = name;
        // An analysis panel may decorate the sidebar title; the undecorated name is kept in
        // BaseTitle.
        item.Title = item.Content is AnalysisPanel p ? p.SidebarTitle(name) : name;

        // The frame chain carries one name per frame, so renaming a pane's
        // card means a retitled run stage and that stage's frame card.
        string? montageId = MontageApi.MontageOf(_dataset.Handle, item.AnalysisId);
        if (montageId != null
            && MontageItem(montageId)?.Content is MontagePanel mp)
            mp.TableChanged();
        NoteUnsavedStateMayHaveChanged();
    }

    private void RemoveCard_Click(object sender, RoutedEventArgs e)
    {
        if (_dataset == null
            || sender is not FrameworkElement files || files.DataContext is not WorkspaceItem item
            || !item.CanModify) return;
        RemoveCard(item);
    }

    #endregion

    #region Disclosure

    private void Disclosure_Click(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement fe || fe.DataContext is not WorkspaceItem item)
            return;
        item.IsExpanded = !item.IsExpanded;
        foreach (var child in SidebarList.Items.OfType<WorkspaceItem>())
            if (child.ParentId == item.AnalysisId)
                child.IsVisible = item.IsExpanded;
        e.Handled = true;  // do not let the click select the row underneath
    }

    #endregion

    #region Thumbnail drag and drop

    // A press that is not on the already-selected card moves the selection when
    // it is released, rather than when it goes down: the same card is a drag
    // handle that otherwise unmounts the view the instant it is picked up, and
    // a drag that begins on an unselected row would blank the canvas.
    private void Sidebar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _sidebarDragStart = e.GetPosition(SidebarList);
        _sidebarDragItem = SidebarItemAt(_sidebarDragStart);
        _sidebarPendingSelect = null;
        if (_sidebarDragItem is { } pressed && !ReferenceEquals(SidebarList.SelectedItem, pressed)
            && e.OriginalSource is not FrameworkElement { Name: "Disclosure" })
        {
            _sidebarPendingSelect = pressed;
            // Handling the press stops the ListBox from selecting on mouse-down; the selection is
            // made on release instead. A press on the disclosure glyph goes on to Disclosure_Click.
            e.Handled = true;
        }
    }

    private void Sidebar_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // No pending selection means the press was on the selected card or on empty space, so
        // release does nothing.
        if (_sidebarPendingSelect is not { } item) return;
        _sidebarPendingSelect = null;
        SidebarList.SelectedItem = item;
        if (SidebarList.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem container)
            container.Focus();
    }

    private void Sidebar_DragLeave(object sender, DragEventArgs e)
    {
        HideSidebarIndicator();
    }

    // May a thumbnail drag drop here? Another card's own drag over the
    // sidebar is a reorder; the same drag from inside a presentation puts
    // the pane member out beside this card instead.
    private bool SidebarDropAllowed(string dragged, WorkspaceItem target, bool after)
    {
        if (_dataset == null) return false;
        return CardDrag.Source is CardDrag.FromPane pane
            ? target.AnalysisId.Length > 0
              && MontageApi.CanTakeOut(_dataset.Handle, pane.Montage, pane.Pane,
                  target.AnalysisId, after)
            : _dataset.CanReorderAnalyses(dragged, target.AnalysisId, after);
    }

    #endregion
}
