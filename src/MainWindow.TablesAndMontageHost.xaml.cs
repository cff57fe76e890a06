/*
 * Connects the window's table tabs, sidebar, add popup, docks and workspace item list to the
 * methods that act on them, mostly as short handlers that forward to other window methods. When
 * workspace items are added, it hooks their property changes and records locked ones, and it
 * refreshes section headings on list changes and on "IsShown" changes. SetupMontageHost serves
 * montage panes for a table being set up. It builds each card once from the analysis list of its
 * home table, caches the card and its table by id, and ignores workflow, export and
 * montage-function calls. DropBandAdorner paints the drop zone over a pane during a card drag.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO.Pipes;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


using System.Windows.Threading;
using Microsoft.Win32;
using StratumWin.Controls;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;


namespace StratumWin;

public partial class MainWindow : Window, IMontageHost
{
    private void AddTextCard_Click(object sender, RoutedEventArgs e) => AddAnalysis(Analyses.TextCard);

    private void ShowTableByKey(string key) => ShowTable(key, null);

    // Shows the about popup of a table tab, anchored to the element that asked for it.
    private void ShowTableAbout(string key, FrameworkElement anchor)
    {
        if (_document == null) return;
        // With no matching tab key the popup is simply not shown.
        var tab = _document.Tabs.Tables.FirstOrDefault(t => t.Key == key);
        if (tab != null)
            TableStrip.ShowAbout(anchor, tab.Name, _document.About(key));
    }

    /// <summary>
    /// Keys are compared ignoring case, so a tab keyed "Sales" counts as current when the dataset's
    /// TableKey is "sales".
    /// </summary>
    private bool IsCurrentTable(DocumentTab t) =>
        string.Equals(t.Key, _dataset.TableKey, StringComparison.OrdinalIgnoreCase);

    private Dataset TableForKey(string k) => _document.Table(k);

    private void OnWindowGeometryChanged(object? sender, SizeChangedEventArgs e) => NoteWindowGeometryChanged();
    private void OnWindowGeometryChanged(object? sender, EventArgs e) => NoteWindowGeometryChanged();

    /// <summary>
    /// A card counts as locked whenever LockingLicence returns a licence for it, and unlocked when
    /// it returns null.
    /// </summary>
    private bool IsLocked(WorkspaceItem item) => LockingLicence(item) != null;

    private void OnExploreStateChanged(object? sender, EventArgs e) => UpdateExploreBanner();

    private void StopTrialBannerClock(object? sender, EventArgs e) => _trialBannerClock.Stop();

    private void CopyCard_Click(object sender, RoutedEventArgs e) => CopyCurrentCard(null);

    /// <summary>
    /// The add popup is closed first so it does not stay open over the ask dock that then takes
    /// focus.
    /// </summary>
    private void AskFromAdd_Click(object sender, RoutedEventArgs e)
    {
        if (_addPopup != null) _addPopup.IsOpen = false;
        ShowAskDock();
        _askPanel?.FocusComposer();
    }

    /// <summary>
    /// The sidebar is reordered before the first built card is shown; the list must hold at least
    /// one id, since an empty one throws at built[0].
    /// </summary>
    private void OnTourCardsBuilt(IReadOnlyList<string> built)
    {
        SyncSidebarToEngineOrder();
        TourShowCard(built[0], true);
    }

    private void OpenGuideMeDefault() => OpenGuideMe(null);

    private void OnWorkspaceItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // NewItems is null for removals and resets, so only added items are hooked here, while
        // headings are refreshed for every kind of change.
        if (e.NewItems != null)
            foreach (var item in e.NewItems.OfType<WorkspaceItem>())
            {
                item.PropertyChanged += OnWorkspaceItemPropertyChanged;
                // A locked card is recorded, so an upgrade that unlocks it later refreshes its pane.
                if (IsLocked(item)) _lockedCards?.Add(item);
            }
        RefreshSectionHeadings();
    }

    private void OnWorkspaceItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other property changes leave the headings as they are.
        if (e.PropertyName == "IsShown") RefreshSectionHeadings();
    }

    private void AddAnalysisButton_Click(object sender, RoutedEventArgs e)
    {
        if (_addPopup != null) _addPopup.IsOpen = false;
        // The clicked button's Tag must hold an AnalysisMode; any other Tag makes the cast throw.
        AddAnalysis((AnalysisMode)((Button)sender).Tag);
    }

    private void OnNotebookStateChanged(object? sender, NotifyCollectionChangedEventArgs e) => NotifyTourDataMayHaveChanged();

    private void SelectGridItemInSidebar()
    {
        var item = GridItem();
        // The sidebar selection is left unchanged when there is no grid item.
        if (item != null) SidebarList.SelectedItem = item;
    }

    private void SelectCardInSidebar(string id)
    {
        var item = CardById(id);
        if (item != null) SidebarList.SelectedItem = item;
    }

    /// <summary>
    /// Unchecking the button, collapsing the host and refreshing the hints keep the toggle and the
    /// dock in step.
    /// </summary>
    private void CloseOrganizeDock()
    {
        OrganizeButton.IsChecked = false;
        OrganizeDockHost.Visibility = Visibility.Collapsed;
        RefreshOrganizeHints();
    }

    private string? CurrentFilePath() => _filePath;

    private void CloseWorkflowDock()
    {
        WorkflowButton.IsChecked = false;
        WorkflowDockHost.Visibility = Visibility.Collapsed;
        WorkflowPaneToggled();
    }

    // Montage host used while setting up a table: cards live only in this host and are
    // built against their home tables.
    private sealed partial class SetupMontageHost : IMontageHost
    {
        /// <summary>
        /// _cards and _homeTables cache results per card id for the life of this host, so repeated
        /// pane requests reuse the same card and table.
        /// </summary>
        private readonly MainWindow _w;
        private readonly Dataset _table;
        private readonly Dictionary<string, WorkspaceItem> _cards = new();
        private readonly Dictionary<string, Dataset> _homeTables = new();

        public SetupMontageHost(MainWindow w, Dataset table)
        {
            _w = w;
            _table = table;
        }

        public MontagePanel? Panel { get; set; }

        public string? PrefAspect => _w.PrefAspect;

        public FrameworkElement? PaneContent(string cardId)
        {
            var card = Card(cardId);
            if (card == null) return null;
            // A locked card gets the locked-feature panel in place of its content, and that panel
            // is built anew on each call.
            if (_w.LockingLicence(card) is { } lic) return LockedFeaturePanel.Build(lic, card.Mode, _w);
            var home = HomeTable(cardId);
            // Content is built only on the first request and then kept on the card, using the home
            // table for both table arguments.
            card.Content ??= _w.BuildContent(card, home, false, home);
            if (card.Content is not FrameworkElement fe) return null;
            // A WPF element can have only one parent, so it is taken out of its previous
            // ContentControl before being handed to a new pane.
            if (fe.Parent is ContentControl old) old.Content = null;
            return fe;
        }

        public string CardTitle(string cardId) => Card(cardId)?.Title ?? "";
        /// <summary>
        /// A pane is entitled only when its card exists and no licence locks it.
        /// </summary>
        public bool PaneEntitled(string cardId) => Card(cardId) is { } c && _w.LockingLicence(c) is null;
        public INotifyPropertyChanged? CardTitleSource(string cardId) => Card(cardId);

        public void MembershipChanged(string montageId) { }

        public void RerunWorkflow(WorkflowLastRunRow run) { }

        public void DeleteCard(string cardId)
        {
            // The card is removed from the table being set up and from the cache, then the panes
            // are rebuilt without it.
            _table.RemoveAnalysis(cardId);
            _cards.Remove(cardId);
            Panel?.RebuildPanes();
        }

        public void BeginPaneDrag(string montageId, string paneId, string cardId, DependencyObject source)
        {
            CardDrag.Begin(cardId, new CardDrag.FromPane(montageId, paneId));
            try
            {
                // DoDragDrop blocks until the drop ends; the finally block ends the CardDrag state
                // even if the drag throws.
                DragDrop.DoDragDrop(source, new DataObject(CardDragFormat, cardId), DragDropEffects.Move);
            }
            finally
            {
                CardDrag.End();
            }
        }

        /// <summary>The card row for an id, made once from its home table's analysis list.</summary>
        private WorkspaceItem? Card(string cardId)
        {
            if (_cards.TryGetValue(cardId, out var card)) return card;
            var row = HomeTable(cardId).Analyses().FirstOrDefault(a => a.Id == cardId);
            // A missing row or an unknown mode name gives null, and nothing is cached, so a later
            // call tries again.
            if (row is null || Model.Analyses.ByName(row.Mode) is not { } mode) return null;
            card = new WorkspaceItem(mode, CardBaseTitle(row.Title, mode), cardId) { ParentId = row.ParentID };
            _cards[cardId] = card;
            return card;
        }

        /// <summary>The table a card lives in: the document's answer, else the table being set up.</summary>
        private Dataset HomeTable(string cardId)
        {
            if (_homeTables.TryGetValue(cardId, out var home)) return home;
            // With no document, or no table found for the card, the key is empty.
            string key = _w._document?.TableOfCard(cardId) ?? "";
            // An empty key or a missing table falls back to the table being set up, and that
            // answer is cached for the card.
            home = (key.Length > 0 ? _w._document!.Table(key) : null) ?? _table;
            _homeTables[cardId] = home;
            return home;
        }

        /// <summary>
        /// Workflow answers, export and montage functions belong to the window's own montages, not
        /// to one being set up; no workflow pane shows here.
        /// </summary>
        public void WorkflowAnswered() { }
        public void ExportMontage() { }
        public bool WorkflowPaneOpen => false;
        public void RunMontageFunction(string montageId, string function, string label,
            Dictionary<string, string> values) { }
    }

    // Marks the edge of a pane where a dragged card would land.
    private sealed class DropBandAdorner : Adorner
    {
        /// <summary>
        /// An empty edge means no drop target, and nothing is drawn.
        /// </summary>
        private string _edge = "";

        public DropBandAdorner(UIElement adorned) : base(adorned)
        {
            // Hit testing is off so drag and mouse events pass through to the pane underneath.
            IsHitTestVisible = false;
        }

        public string Edge
        {
            get => _edge;
            set
            {
                // Setting the same edge again skips the redraw.
                if (_edge == value) return;
                _edge = value;
                InvalidateVisual();
            }
        }

        /// <summary>A translucent band over the half of the pane on the drop edge; the whole pane
        /// for any other edge, nothing while no edge is set.</summary>
        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            if (_edge.Length == 0) return;
            // For a 400 by 300 pane, "right" gives a band at x 200 that is 200 wide and 300 high,
            // and "bottom" gives one at y 150 that is 400 wide and 150 high.
            double w = AdornedElement.RenderSize.Width, h = AdornedElement.RenderSize.Height;
            Rect band = _edge switch
            {
                "left" => new Rect(0, 0, w / 2, h),
                "right" => new Rect(w / 2, 0, w / 2, h),
                "top" => new Rect(0, 0, w, h / 2),
                "bottom" => new Rect(0, h / 2, w, h / 2),
                _ => new Rect(0, 0, w, h),
            };
            var accent = System.Windows.SystemColors.HighlightColor;
            // Alpha 0x40 of 0xFF makes the fill about 25% opaque, and the border is drawn in the
            // solid highlight colour 2 units wide.
            var fill = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(0x40, accent.R, accent.G, accent.B));
            dc.DrawRectangle(fill, new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(accent), 2), band);
        }
    }

    private sealed partial record ReportExport
    {
        /// <summary>
        /// Nullable, so a report may carry no leading chart function, and it can be set after the
        /// record is created.
        /// </summary>
        public Func<double, double, List<DrawOp>>? LeadingChart { get; set; }
    }
}
