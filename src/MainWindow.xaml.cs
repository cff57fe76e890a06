using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Text.Json;
using System.Windows.Documents;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;
using StratumWin.Charts;
using StratumWin.Licensing;
using StratumWin.Onboarding;
using StratumWin.Controls;

namespace StratumWin
{
    public partial class MainWindow : Window, IMontageHost
    {
        const string CardFilterMenuTag = "cardFilterMenu";
        const string MontageMenuTag = "montageMenu";
        readonly Dictionary<string, Dataset> _paneViews = new();
        // The table key each card's view was computed over, by card id.
        readonly Dictionary<string, long> _paneViewKeys = new();
        DropBandAdorner _canvasBand;

        // One open workbook; each of its tables is its own Work tab.
        Document _document;
        // The active table's Dataset.
        Dataset _dataset;
        // What each table's card box showed when it was left, so its tab comes
        // back to the same card rather than always to the first.
        readonly Dictionary<string, string> _selectedCardByTable = new();
        // Alias tables folded into bars instead of being tabs.
        readonly HashSet<string> _foldedAliasTables = new();
        // Card boxes that belong to a different table than the active one but
        // are open as additional floating windows.
        readonly Dictionary<string, (WorkspaceItem Item, Dataset Ds)> _otherTableCards = new();

        // Column-letter display + update mapping for this table.
        readonly ColumnIdentityWatch _columns;

        // The open workbook. The window title's dirty dot reads the engine's own
        // modified flag on every refresh.
        string _filePath;
        string _datasetName;

        // The Gate subscription: not-entitled arrives once, while workspace restore
        // is suppressed. The fact is recorded here and played when the restore ends.
        LicenseGate.GateKind? _gateSeen;

        // Cards whose computations this licence withholds; replaced at each restore.
        HashSet<WorkspaceItem> _lockedCards = new();

        // The free tier's banner sequence.
        readonly TrialBanners.BannerState _trialBanner = new();
        // While a trial is live its banner also changes with the clock.
        System.Windows.Threading.DispatcherTimer _trialBannerClock;
        string _trialBannerShown;
        // The file the last import came from, so the banner can say what landed where.
        string _importReviewPath;

        // Dirty-dot refresh coalesced over 350 ms, so a burst of changes does not
        // hammer the engine per tick.
        readonly SettleCoalescer _unsavedIndicator = new(350);

        // True while an editing undo/redo batch is being reverted; see the removal
        // handler, which must not reinstall the card it is retracting.
        bool _replayingUndo;

        // The right-click "Export As" submenu needs to remember which entry was
        // clicked so the top-level Export handler knows what to do.
        string _exportAsFormat;

        // Image grabs are rendered at this pixel scale.
        const float CopyImageScale = 2f;

        // Transient "add analysis" popup, opened by the strip's Add button.
        Popup _addPopup;
        private AskPanel _askPanel;        // inline pane in the Ask dock after the first question; null until the first Q&A
        // Whether the placed cards are getting watched for manual moves during the walk-through.
        private bool _tourWatchesCards;
        // The walk-through owns modality for its lifetime (set in StartWalkThrough,
        // cleared at EndTour).
        private bool _walkThroughActive;
        private TourSpotlightAdorner _tourSpotlight;
        private Rect? _appPlacedFrame;
        private bool _userPositionedWindow;
        // Whether the window has grown to make room for the docked rail.
        private bool _grewForDockedRail;
        private OrganizePanel _organizePanel;
        private AnalysisPanel _toolbarInspectorPanel;   // the current card in whichever panel is showing it; null when nothing is shown
        private WorkflowPanel _workflowPanel;
        private HintsAdorner _hintsAdorner;    // draws the walk-through's rings; null outside the guide
        private FrameworkElement _hintsPanel;  // null outside the guide
        private HintsAdorner _organizeHintsAdorner;
        // The panel whose deferred one-time rebuild waits for the tour.
        private AnalysisPanel _panelAwaitingRebuild;
        // Thumbnail runs launched per comparison card, so a fresh generation can retire
        // any run still in flight for the previous one, and only that run.
        private readonly Dictionary<WorkspaceItem, int> _comparisonThumbnailRuns = new();
        // Rapid model changes funnel through one coalescer so the thumbnails behind
        // a burst recompute once and re-render only what went stale.
        SettleCoalescer _thumbnailCoalescer;
        readonly CardThumbnailStaleness<WorkspaceItem> _staleThumbnails = new();
        // Drag data format for a sidebar card's id.
        const string CardDragFormat = "StratumCardId";
        // Reorder drag: the latched press point and the card it picked up,
        // and the glyph marking the spot the drop would land at (null until drawn).
        Point _sidebarDragStart;
        WorkspaceItem _sidebarDragItem;
        bool _syncingSidebarOrder;
        InsertionAdorner _sidebarIndicator;
        // A card about to be selected but not yet in the list; the selection is
        // granted to the row the moment it appears.
        WorkspaceItem _sidebarPendingSelect;

        /// <summary>
        /// An empty window: its menus, table strip, canvas drops, rows line and sidebar headings
        /// wired, following the licence and its own geometry. A document comes in through
        /// <see cref="OpenDataset"/>.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            _columns = new ColumnIdentityWatch();
            FontSize = Theme.StratumTheme.BodySize;
            BuildMenus();
            // The card menus' Copy, Export and Explain reach the selected card's actions.
            CommandBindings.Add(new CommandBinding(Panels.CardMenu.Copy, (_, _) => CopySelectedCard()));
            CommandBindings.Add(new CommandBinding(Panels.CardMenu.Export, (_, _) => ExportSelectedCard()));
            CommandBindings.Add(new CommandBinding(Panels.CardMenu.Explain, (_, _) =>
            {
                if (SidebarList.SelectedItem is WorkspaceItem card) ExplainCard(card.AnalysisId, card.Title);
            }));
            SetupTableStrip();
            SetupCanvasDrops();
            WireCanvasRowsLine();
            WatchSectionHeadings();
            ((System.Collections.Specialized.INotifyCollectionChanged)SidebarList.Items).CollectionChanged += OnWorkspaceItemsChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)SidebarList.Items).CollectionChanged += OnNotebookStateChanged;
            if (App.License is { } license)
            {
                license.StateChanged += OnLicenceStateChanged;
                Closed += (_, _) => license.StateChanged -= OnLicenceStateChanged;
            }
            SizeChanged += OnWindowGeometryChanged;
            LocationChanged += OnWindowGeometryChanged;
            PreviewKeyDown += OnMenuShortcut;
            RefreshTableStrip();
        }

        private MontagePanel MontageInFront
        {
            get
            {
                return SidebarList.SelectedItem is WorkspaceItem item &&
                       item.Mode.Key == Analyses.Montage.Key &&
                       item.Content is MontagePanel p
                    ? p
                    : null;
            }
        }

        // The Layout menu is rebuilt each time it is opened.
        void LayoutMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // SubmenuOpened routes up the tree; act only on LayoutMenu's own event,
            // not on opening one of its child submenus.
            if (!ReferenceEquals(e.OriginalSource, LayoutMenu)) return;
            BuildLayoutMenu();
        }

        MenuItem NewMontageLayoutItem(MontageLayoutChoice c)
        {
            var item = new MenuItem { Header = c.Name, Icon = MontageSketch.Icon(c, 32, 20) };
            item.Click += (_, _) => AddMontageFromLayout(c);
            return item;
        }

        /// <summary>
        /// A montage's context-menu commands: tab commands, the layout items,
        /// panel letters, and the selected pane's card commands.
        /// </summary>
        List<FrameworkElement> MontageMenuCommands(MontagePanel montage)
        {
            nint handle = montage.Handle;
            string montageId = montage.Id;
            var items = new List<FrameworkElement>();
            var addTab = new MenuItem { Header = Loc.T("New Tab") };
            addTab.Click += (_, _) => montage.AddEmptyTab();
            items.Add(addTab);
            // A click acts on the tab that was selected when the menu was built.
            var tabs = MontageApi.Tabs(handle, montageId);
            // The selected index is range-checked because the engine may report -1 or an index
            // past the list; with no valid tab, tabId stays null and only the layout, letters and
            // pane items follow.
            string tabId = tabs.Selected >= 0 && tabs.Selected < tabs.Tabs.Count
                ? tabs.Tabs[tabs.Selected].Id
                : null;
            if (tabId is not null)
            {
                // The commands are bound to this tab id at build time, so a click after the tabs
                // change still targets the tab the menu showed.
                var commands = new MontageTabCommands(handle, montageId, tabId);
                var info = tabs.Tabs[tabs.Selected];
                // Every tab command reports membership refresh only when the engine accepted the
                // change, so a cancelled dialog or a refused move leaves the panel untouched.
                items.Add(LayoutItem("Rename Tab…", true, () =>
                {
                    var dialog = new RenameTabDialog(info.Title, info.Name) { Owner = this };
                    if (dialog.ShowDialog() == true && commands.Rename(dialog.TabName))
                    {
                        montage.TabsChanged(refreshMembership: true);
                    }
                }));
                items.Add(LayoutItem("Move Tab Left", commands.CanMoveLeft, () =>
                {
                    if (commands.MoveLeft())
                    {
                        montage.TabsChanged(refreshMembership: true);
                    }
                }));
                items.Add(LayoutItem("Move Tab Right", commands.CanMoveRight, () =>
                {
                    if (commands.MoveRight())
                    {
                        montage.TabsChanged(refreshMembership: true);
                    }
                }));
                items.Add(LayoutItem("Delete Tab", commands.CanDelete, () =>
                {
                    if (commands.Delete())
                    {
                        montage.TabsChanged(refreshMembership: true);
                    }
                }));
            }
            items.Add(new Separator());
            // Pane layout of the montage's active tab, so the layout is reachable
            // without leaving the diagram.
            var layoutCommands = new MontageLayoutCommands(handle, montageId, tabId, PrefAspect);
            items.AddRange(MontageLayoutMenu.Items(
                layoutCommands, () => montage.TabsChanged(refreshMembership: true), () => this));
            // The checked state is read once when the menu is built; the click sends the opposite
            // of that snapshot rather than re-reading the engine.
            bool letters = MontageApi.PanelLetters(handle, montageId);
            var lettersItem = new MenuItem { Header = Loc.T("Panel Letters"), IsCheckable = true, IsChecked = letters };
            lettersItem.Click += (_, _) => montage.SetPanelLetters(!letters);
            items.Add(lettersItem);
            // The selected pane's card commands, the same ones the montage's pane
            // menu carries.
            var pane = montage.SelectedPane;
            // The pane card is asked for only when a pane is selected; with no pane or no card the
            // separator and pane commands are left out.
            var paneCard = pane is null ? null : montage.SelectedPaneCard;
            if (paneCard is not null)
            {
                items.Add(new Separator());
                items.AddRange(montage.PaneMenuItems(pane, paneCard));
            }
            return items;
        }

        /// <summary>
        /// A montage context-menu item: text-only, a plain MenuItem.
        /// </summary>
        static MenuItem LayoutItem(string label, bool enabled, Action click)
        {
            var item = new MenuItem { Header = Loc.T(label), IsEnabled = enabled };
            item.Click += (_, _) => click();
            return item;
        }

        // ----- Card filter -----

        /// <summary>
        /// The card's view has moved off the table it was computed over. Only an
        /// analysis card can have that problem.
        /// </summary>
        bool CardViewMoved(WorkspaceItem item)
        {
            if (_dataset is null || item.Content is not AnalysisPanel) return false;
            // A card that never had a view recorded compares against 0 from GetValueOrDefault, so
            // any nonzero table key counts as moved.
            return CardFilterApi.CardTableKey(_dataset.Handle, item.AnalysisId)
                != _paneViewKeys.GetValueOrDefault(item.AnalysisId);
        }

        /// <summary>
        /// The card the inspector is about to speak to: for a montage its selected
        /// pane's card, for anything else the card itself.
        /// </summary>
        string InspectorCardId()
        {
            // An empty id, not null, means no card is selected; callers pass it straight on to the
            // inspector.
            if (SidebarList.SelectedItem is not WorkspaceItem item) return "";
            if (item.Content is MontagePanel montage &&
                montage.SelectedPaneCard is { Length: > 0 } b) return b;
            return item.AnalysisId;
        }

        /// <summary>
        /// Called on every card show: points the inspector at the shown card and
        /// refreshes the row strip.
        /// </summary>
        void AfterCardShown(WorkspaceItem item)
        {
            _organizePanel?.SetCard(InspectorCardId(), false);
            UpdateCardRowsStrip();
        }

        void UpdateCardRowsStrip()
        {
            string rows = "";
            // Only a modifiable, unlocked, non-montage card has its own rows line.
            if (_dataset is not null &&
                SidebarList.SelectedItem is WorkspaceItem item &&
                item.CanModify &&
                !(item.Content is MontagePanel) &&
                this.LockingLicence(item) is null)
            {
                // The line stays empty for montages, locked or unmodifiable cards, and when no
                // table is bound, which collapses the strip.
                rows = CardFilterApi.Rows(_dataset.Handle, item.AnalysisId).line;
            }
            // When the card's content already shows the rows line itself, the strip
            // stays hidden.
            CardRowsLineLabel.RefreshWithin((SidebarList.SelectedItem as WorkspaceItem)?.Content);
            if (rows.Length > 0 &&
                SidebarList.SelectedItem is WorkspaceItem cur &&
                CardRowsLineLabel.SaidWithin(cur.Content))
            {
                // Blanking the text also collapses the strip below, so the rows line is never
                // shown twice.
                rows = "";
            }
            CardRowsText.Text = rows;
            CardRowsStrip.Visibility = rows.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Hooks the chart views' rows-line events: a change refreshes the strip,
        /// a click opens the card's filter.
        /// </summary>
        void WireCanvasRowsLine()
        {
            AddHandler(DisplayListChartView.RowsLineChangedEvent,
                new RoutedEventHandler((_, _) => UpdateCardRowsStrip()));
            AddHandler(DisplayListChartView.RowsLineClickedEvent,
                new RoutedEventHandler((s, e) =>
                {
                    if (SidebarList.SelectedItem is not WorkspaceItem clicked) return;
                    if (clicked.Content is MontagePanel) // a montage opens on its selected pane's card
                    {
                        // The inspector is opened before it is pointed at a card, so ShowThisCard
                        // has a live panel to act on.
                        ShowFilterInspector();
                        _organizePanel?.ShowThisCard(InspectorCardId());
                        return;
                    }
                    ShowCardFilter(clicked);
                }));
        }

        /// <summary>
        /// Recomputes every row's filter mark and the strip's current-card read.
        /// </summary>
        void RefreshCardFilterChrome()
        {
            if (_dataset is null) return;
            // A card that cannot be modified has no filter to mark; its glyph is always empty.
            foreach (var w in SidebarList.Items.OfType<WorkspaceItem>())
                w.FilterMark = w.CanModify
                    ? CardFilterApi.Rows(_dataset.Handle, w.AnalysisId).mark
                    : "";
            UpdateCardRowsStrip();
        }

        void CardRowsStrip_Click(object sender, MouseButtonEventArgs e)
        {
            if (SidebarList.SelectedItem is WorkspaceItem item) ShowCardFilter(item);
        }

        void ShowCardFilter(WorkspaceItem card)
        {
            // The clicked card becomes the current one first, so the panel that
            // opens describes it.
            if (!ReferenceEquals(SidebarList.SelectedItem, card) && !card.IsPlaceholder)
                SidebarList.SelectedItem = card;
            ShowFilterInspector();
            _organizePanel?.ShowThisCard(card.AnalysisId);
        }

        void RunCardFilterCommand(WorkspaceItem card, string id)
        {
            // Nothing follows when the engine reports the command did not run, so a refused
            // command leaves the inspector and dirty state alone.
            if (_dataset is null || !CardFilterApi.Run(_dataset.Handle, card.AnalysisId, id)) return;
            // Apply Filter opens the inspector on the changed card's own filter;
            // Copy Filter leaves everything as it was.
            if (id == "filterThisCard")
            {
                ShowCardFilter(card);
                return;
            }
            // Copy Filter changes no card's rows, so no data refresh or inspector update is
            // needed.
            if (id == "copyFilter") return;
            // Any other command changed the card's rows: the inspector rereads the current card
            // and the data refresh runs.
            _organizePanel?.SetCard(InspectorCardId(), true);
            OnDataChanged(true);
        }

        /// <summary>Recomputes each row's sidebar visibility and the montage a
        /// placeholder sits in, clears a placeholder's thumbnail, and thumbnails
        /// a card that has just stopped being a placeholder.</summary>
        void RefreshMontageMembership(IReadOnlyList<WorkspaceItem> items)
        {
            if (_dataset is null) return;
            // ToDictionary throws on a duplicate key, so this assumes each non-empty AnalysisId
            // appears once in the list.
            var byId = items.Where(w => w.AnalysisId.Length > 0)
                .ToDictionary(w => w.AnalysisId, w => w.Title);
            foreach (var item in items)
            {
                if (item.AnalysisId.Length == 0) continue;
                // The old placeholder state is captured before the engine is asked, so a card
                // leaving placeholder state can be detected.
                bool wasPlaceholder = item.IsPlaceholder;
                item.InSidebar = MontageApi.IsShownInSidebar(_dataset.Handle, item.AnalysisId);
                string montageId = MontageApi.IsPlaceholder(_dataset.Handle, item.AnalysisId)
                    ? MontageApi.MontageOf(_dataset.Handle, item.AnalysisId) : null;
                item.PlaceholderIn =
                    montageId is null ? null : byId.GetValueOrDefault(montageId, "");
                // A placeholder is never thumbnailed; one that has just come to life
                // as a card gets its thumbnail generated now.
                if (item.IsPlaceholder)
                {
                    item.Thumbnail = null;
                }
                else if (wasPlaceholder)
                {
                    GenerateThumbnail(item);
                }
            }
        }

        WorkspaceItem MontageItem(string id) =>
            SidebarList.Items.OfType<WorkspaceItem>().FirstOrDefault(w =>
                w.AnalysisId == id && w.Mode.Key == Analyses.Montage.Key);

        WorkspaceItem CardById(string id) =>
            SidebarList.Items.OfType<WorkspaceItem>().FirstOrDefault(w => w.AnalysisId == id);

        void AfterMontageMembershipChanged(string montageId, bool rebuildPanel)
        {
            // A card pane removed from its montage releases its own view now.
            ReleaseStalePaneViews();
            SyncSidebarToEngineOrder();
            // Only a drop (`rebuildPanel`) needs the panel's panes rebuilt now; the
            // montage's thumbnail is regenerated either way.
            if (MontageItem(montageId) is { } mon)
            {
                if (rebuildPanel && mon.Content is MontagePanel panel) panel.RebuildPanes();
                GenerateThumbnail(mon);
            }
            NoteUnsavedStateMayHaveChanged();
            UpdateInspectorButton();
        }

        /// <summary>
        /// Workflow events: the live workflow panel takes them itself (NoteLog);
        /// otherwise the document's log holds them for the panel's next open.
        /// </summary>
        internal void NoteWorkflowLog(IReadOnlyList<string> lines)
        {
            if (_workflowPanel is not null) _workflowPanel.NoteLog(lines);
            else if (_document is not null) WorkflowLogPanel.Add(_document.WorkflowLog, lines);
        }

        /// <summary>Removal-only counterpart to AfterMontageMembershipChanged: the
        /// montage the card belonged to gets its picture recomputed now. Looked up
        /// via the card's own AnalysisId, not the panel's tree walk
        /// (the panel may already be disposed).</summary>
        void RegenerateMontagePictureOf(WorkspaceItem card)
        {
            if (_dataset is null || card.AnalysisId.Length == 0) return;
            if (MontageApi.MontageOf(_dataset.Handle, card.AnalysisId) is { } montageId &&
                MontageItem(montageId) is { } mon)
            {
                GenerateThumbnail(mon);
            }
        }

        /// <summary>Surfaces an already-placed card from a montage: reveals it in
        /// that montage and selects the montage.</summary>
        bool ShowInMontage(WorkspaceItem card)
        {
            if (_dataset is null) return false;
            string montageId = MontageApi.MontageOf(_dataset.Handle, card.AnalysisId);
            if (montageId is null || MontageItem(montageId) is not { } montage) return false;

            // With no panel built yet, the engine records the revealed pane as the
            // selected one.
            if (montage.Content is MontagePanel panel) panel.RevealCard(card.AnalysisId);
            else MontageApi.SetSelectedPane(_dataset.Handle, montageId,
                MontageApi.RevealCard(_dataset.Handle, montageId, card.AnalysisId));
            SidebarList.SelectedItem = montage;
            UpdateInspectorButton();
            return true;
        }

        public bool PaneEntitled(string cardId)
        {
            var card = PaneCard(cardId);
            return card is not null && this.LockingLicence(card) is null;
        }

        void AddMontageFromLayout(MontageLayoutChoice layout)
        {
            if (_dataset is null) return;
            string montageId = MontageLayoutApi.AddMontage(_dataset.Handle, layout.Shape, PrefAspect);
            if (montageId is null) return;
            var item = CardItem(Analyses.Montage, montageId);
            AddCardRow(item);
            SidebarList.SelectedItem = item;
            NoteUnsavedStateMayHaveChanged();
            GenerateThumbnail(item);
        }

        // A Last Run row's own Run: re-run what that record holds, on the table it
        // ran over.
        public void RerunWorkflow(WorkflowLastRunRow run) => RerunWorkflow(run.Table, run.Id);

        // A manual Run or Rerun answered.
        public void WorkflowAnswered() => AfterWorkflowAnswer();

        public bool WorkflowPaneOpen => WorkflowButton.IsChecked == true;

        void WorkflowPaneToggled()
        {
            // Every montage's own bar is re-evaluated.
            foreach (var item in SidebarList.Items)
                if (item is WorkspaceItem w && w.Content is MontagePanel montage)
                    montage.RefreshBar();
        }

        public void ExportMontage() => Export_Click(this, new RoutedEventArgs());

        // A montage's function, run through the same button the workflow's
        // Function step uses.
        public void RunMontageFunction(string montageId, string function, string label,
            Dictionary<string, string> values)
        {
            if (LockedFeaturePanel.LockingWorkflows() != null) { ShowWorkflowPane(); return; }
            if (_dataset is { } ds)
                WorkflowFunctionButton.Press(this, this, ds, montageId, function, label, values);
        }

        public string PrefAspect => Preferences.Load().ChartExportAspect;

        public string CardTitle(string cardId) => PaneCard(cardId)?.Title ?? "";

        public System.ComponentModel.INotifyPropertyChanged CardTitleSource(string cardId) =>
            PaneCard(cardId);

        public void MembershipChanged(string montageId) =>
            AfterMontageMembershipChanged(montageId, rebuildPanel: false);

        // A pane's Remove: the card drops out of the workbook entirely.
        public void DeleteCard(string cardId)
        {
            if (CardById(cardId) is { } card) RemoveCard(card);
        }

        // A pane's own drag continues as a card drag; a card from another table
        // goes through the alias drag.
        public void BeginPaneDrag(string montageId, string paneId, string cardId,
            System.Windows.DependencyObject source)
        {
            if (CardById(cardId) is { } card)
                RunCardDrag(card, source, new CardDrag.FromPane(montageId, paneId));
            else if (OtherTableCard(cardId) is not null)
                RunAliasDrag(cardId, source, new CardDrag.FromPane(montageId, paneId));
        }

        void SetupCanvasDrops()
        {
            // The canvas is always a drop surface.
            DetailHost.AllowDrop = true;
            DetailHost.DragOver += DetailHost_DragOver;
            DetailHost.DragLeave += (_, _) => HideCanvasDropBand();
            DetailHost.Drop += DetailHost_Drop;
        }

        void ShowCanvasDropBand(FrameworkElement body, string edge)
        {
            // A band on a different element is removed first; only one drop band exists at a time.
            if (_canvasBand is not null && !ReferenceEquals(_canvasBand.AdornedElement, body))
                HideCanvasDropBand();
            if (_canvasBand is null)
            {
                var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(body);
                // An element with no adorner layer yet shows no band; _canvasBand stays null so
                // the next DragOver tries again.
                if (layer is null) return;
                _canvasBand = new DropBandAdorner(body);
                layer.Add(_canvasBand);
            }
            _canvasBand.Edge = edge;
        }

        void HideCanvasDropBand()
        {
            if (_canvasBand is null) return;
            System.Windows.Documents.AdornerLayer.GetAdornerLayer(_canvasBand.AdornedElement)
                ?.Remove(_canvasBand);
            _canvasBand = null;
        }

        public Native.Document CurrentDocument => _document;

        // ----- Work tabs over one workbook -----

        void SetupTableStrip()
        {
            TableStripHost.TabChosen += ShowTableByKey;
            TableStripHost.RenameCommitted += RenameTable;
            TableStripHost.MoveRequested += MoveTable;
            TableStripHost.RebuildRequested += RebuildTable;
            TableStripHost.AboutRequested += ShowTableAbout;
            TableStripHost.MoveToNewWindowRequested += MoveTableToNewWindow;
            TableStripHost.DeleteRequested += DeleteTable;
        }

        void RefreshTableStrip()
        {
            if (_document is null)
            {
                TableStripHost.Show(Native.DocumentTabs.Empty);
                return;
            }
            TableStripHost.Show(_document.Tabs);
        }

        /// <summary>The window's table strip, reduced to a string descriptor for
        /// verification.</summary>
        internal string TableStripDescriptor() => (_document?.Tabs ?? Native.DocumentTabs.Empty).StripDescriptor();

        /// <summary>Shows an existing table's tab, with optional card selection.</summary>
        internal void ShowTable(string key, string cardId = null)
        {
            if (_document is null || _dataset is null) return;
            // Table keys compare without regard to case; the same table only changes the card
            // selection.
            if (string.Equals(key, _dataset.TableKey, StringComparison.OrdinalIgnoreCase))
            {
                if (cardId is not null) SelectCardById(cardId);
                return;
            }
            // A pending cell edit that fails to commit cancels the switch, leaving the current
            // table bound.
            if (!CommitPendingCellEdit()) return;
            // The card is remembered before SetCurrent changes the current table, since it is
            // keyed by the table being left.
            RememberSelectedCard();
            // If the engine refuses the switch, the remembered card stays and the current binding
            // is kept.
            if (!_document.SetCurrent(key)) return;
            BindCurrentTable(cardId);
        }

        void RememberSelectedCard()
        {
            if (_dataset is null) return;
            if (SidebarList.SelectedItem is WorkspaceItem item && item.AnalysisId.Length > 0)
                _selectedCardByTable[_dataset.TableKey] = item.AnalysisId;
            else
                _selectedCardByTable.Remove(_dataset.TableKey);
        }
    }
}
