using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using StratumWin.Native;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Theme;

namespace StratumWin.Panels
{
    /// Base for a Dataset-bound analysis panel with the shared control bar and result table.
    /// Subclasses implement a per-analysis UI and publish their changes through ChartChanged;
    /// the report pane and the montage table read the panel's report.
    public abstract partial class AnalysisPanel : UserControl, IReportPresentationSource
    {
        // The presentation-time column filter a live report renders with.
        private ReportView? _presentationReport;
        private readonly PanelChangeGate _gate;
        private bool _initialRebuildPending;
        private TextBlock? _stackHeading;
        private CardRowsLineLabel? _stackRowsLine;
        private ReportPanePanel? _reportPane;
        private bool _reportPaneVisible;
        private (System.Windows.Controls.Panel, int)? _inspectorHome;

        protected readonly Dataset Ds;
        protected readonly StratumControlBar Bar;
        protected readonly ContentControl Host;
        protected readonly DockPanel _chartArea;
        protected readonly DisplayListChartView _chart;
        protected readonly Grid _plotGrid;
        protected readonly Canvas _noteOverlay;
        protected readonly ContentControl _contentHost;
        protected readonly GalleryChartView _galleryView;
        protected readonly Border _galleryRing;
        protected List<(string scope, string label)> _galleryPanelDisplay;
        protected string _gallerySkippedNotice;
        protected ChartInspectorPanel? _inspector;
        protected bool _inspectorVisible;

        public event Action? ChartChanged;
        public event Action? DataColumnsAdded;
        public event Action? PreviewChanged;

        public IReadOnlySet<string>? LiveHiddenColumns => _presentationReport?.HiddenColumnKeys;
        public IReadOnlyList<string>? LiveColumnOrder => _presentationReport?.ColumnOrderKeys;
        /// Reveal for a display-list chart: maps a point on the cell to the column it reveals,
        /// through the strip hit areas of the chart.
        protected static Func<System.Windows.Point, (int, string)?>? CellReveal(DisplayListChartView cell,
            Func<double, double, double, double, (int, string)?> hitReveal) =>
            p => cell.TryHit(p, out var hit)
                ? hit switch
                {
                    DisplayListChartView.ColumnStripDisplayHit strip => hitReveal(strip.Left, strip.Top, strip.Right, strip.Bottom),
                    DisplayListChartView.ColumnStripColumnHit chip => chip.Column,
                    DisplayListChartView.RowStripDisplayHit strip => hitReveal(strip.Left, strip.Top, strip.Right, strip.Bottom),
                    DisplayListChartView.RowStripColumnHit chip => chip.Column,
                    _ => ((int, string)?)null,
                }
                : null;

        /// The single source for "this panel's model just changed". Raises ChartChanged only when
        /// the change gate allows it. Use for every user manipulation so subclasses don't call
        /// the event directly and miss the guard.
        protected void RaiseChanged()
        {
            // The montage table refreshes even when the gate blocks ChartChanged, so a figure
            // montage stays current during suppressed changes.
            RefreshMontageTable();
            if (_gate.ShouldRaise()) ChartChanged?.Invoke();
            // The report pane reloads after listeners have run, so it reads the state they may
            // have updated.
            RefreshReportPane();
        }
        /// Signals that a model change appended result columns to the dataset.
        protected void RaiseDataColumnsAdded() => DataColumnsAdded?.Invoke();

        /// The preview channel: refreshes the montage table and raises PreviewChanged only.
        protected void RaisePreviewChanged()
        {
            RefreshMontageTable();
            PreviewChanged?.Invoke();
        }

        /// A released panel is inert: it raises nothing. Set by Release.
        protected bool IsReleased { get; private set; }

        /// One-time teardown: closes owned popups, disables the panel and drops every event
        /// subscriber. Calling it again does nothing.
        public void Release()
        {
            // Repeat calls return here, so OnReleased runs at most once per panel.
            if (IsReleased) return;
            // Popups close before the panel is disabled and its subscribers are dropped.
            OwnedPopup.CloseWithin(this);
            IsEnabled = false;            // commands that worked before no longer apply
            IsReleased = true;
            // Clearing the events detaches every subscriber at once; a later RaiseChanged invokes
            // nothing.
            ChartChanged = null;
            DataColumnsAdded = null;
            PreviewChanged = null;
            InspectorVisibilityChanged = null;
            OnReleased();
        }

        /// Subclass hook: drop references into the engine.
        protected virtual void OnReleased() { }

        /// After a deliberate rebuild: raise ChartChanged if the gate allows it, then refresh the report pane.
        protected void RebuildRaise()
        {
            if (_gate.ShouldRaiseOnRebuild()) ChartChanged?.Invoke();
            RefreshReportPane();
        }
        /// Subclass hook: re-seed switch states from the engine state.
        protected virtual void ReadTableSwitches() { }

        /// Rebuild the report pane in place when it is shown.
        private void RefreshReportPane()
        {
            if (_reportPaneVisible) _reportPane?.Reload();
        }

        /// Re-apply the interface scale and reload the panel's content without raising changes.
        public void ReapplyPreferences()
        {
            Bar.ApplyInterfaceScale();
            // Reload runs suppressed, so a preference change never reads as a model change.
            _gate.RunSuppressed(ReloadContent);
        }

        /// Schedule the first build of a panel at Loaded priority. The build runs suppressed so the
        /// initial pass raises no ChartChanged; a panel released in the meantime is not built.
        protected void ScheduleInitialRebuild(Action rebuild)
        {
            // Set before the dispatch and cleared when the callback runs, so the flag spans only
            // the window between scheduling and the first build.
            _initialRebuildPending = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _initialRebuildPending = false;
                if (IsReleased) return;      // released before the build: nothing to build
                // Suppressed so the first build's own model writes don't reach ChartChanged
                // listeners as a user change.
                _gate.RunSuppressed(rebuild);
                // A RestoreViewState that ran before the first build has its scroll restore
                // scheduled here, once content exists.
                ContentSettled();
            }), DispatcherPriority.Loaded);
        }
        /// Run deferred work once; if the panel is released first, the work is skipped.
        protected void DeferWhileLive(Action work)
            => Dispatcher.BeginInvoke(new Action(() => { if (!IsReleased) work(); }));

        /// Subclass hook: re-read the engine's state into the result panes, without touching controls.
        protected virtual void ReloadContent() { }

        /// Refresh the panel's visible result from its current source data.
        public void RefreshFromData()
        {
            ReloadContent();
            RefreshMontageTable();
        }
        /// The panel's current chart, if it has one. Default null.
        public virtual StratumWin.Charts.IChartImageSource? Chart => null;

        /// The panel's current report table, for Copy Report. Default null.
        public virtual StratumWin.Native.ReportTable? CurrentReport => null;

        /// Whether this panel's report renders in the report font rather than the sidebar's.
        public virtual bool UsesReportFont => false;

        /// All of the panel's report tables with titles, for Copy Report. Default null;
        /// multi-section panels override it to expose their sections.
        public virtual IReadOnlyList<(string section, StratumWin.Native.ReportTable table)>? CurrentReportSections => null;

        /// The copy subtitle for the current report, or null.
        public virtual string? CurrentReportSubtitle => null;
        /// The Heading card's line for this analysis.
        protected string ReportHeadingLine() => Ds.ReportHeading(AnalysisId);

        /// Title-shaped text showing its label — hidden when the heading line says exactly it.
        protected void TitleSection(TextBlock header, string label, bool shown = true)
        {
            header.Text = label;
            header.Visibility = shown && !StratumNative.HeadingSays(label, ReportHeadingLine())
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// Place the heading line and the rows line at the head of the stack. Rebuilds remove
        /// their own previous copy first.
        protected void PutReportHeading(System.Windows.Controls.Panel stack)
        {
            (_stackHeading?.Parent as System.Windows.Controls.Panel)?.Children.Remove(_stackHeading);
            (_stackRowsLine?.Parent as System.Windows.Controls.Panel)?.Children.Remove(_stackRowsLine);
            // An analysis without a heading line gets no heading element; the rows line then sits
            // first.
            _stackHeading = ReportHeadingLine() is { } headingLine
                ? Controls.ReportView.HeadingLine(headingLine, ReportBodySize, 10)
                : null;
            // The report's rows line, directly under the heading.
            _stackRowsLine = StratumWin.Charts.CardRowsLineLabel.UnderReportHeading(_stackHeading, ReportBodySize, 10);
            _stackRowsLine.Panel = this;
            // Inserted at 0, then the heading also at 0, so the heading ends up above the rows
            // line.
            stack.Children.Insert(0, _stackRowsLine);
            if (_stackHeading != null) stack.Children.Insert(0, _stackHeading);
            _stackRowsLine.Refresh();
        }

        /// Parse a saved comma-separated index list to the set of names it holds.
        protected HashSet<string> SavedNames(string csv)
        {
            var set = new HashSet<string>();
            RestoreSaved(csv, set);
            return set;
        }

        /// Union a saved comma-separated index list into a set as names (e.g. a multi-select).
        protected void RestoreSaved(string csv, ISet<string> into)
        {
            // A null csv reads as empty; fields that don't parse, or indices out of range, are
            // skipped.
            foreach (var field in (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                if (int.TryParse(field, out int i) && SavedName(i) is { Length: > 0 } n)
                    into.Add(n);
        }

        /// The saved index list as names, in the saved order. Duplicates and unresolvable
        /// indices drop.
        protected List<string> SavedNameList(string csv)
        {
            var list = new List<string>();
            foreach (var field in (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                if (int.TryParse(field, out int i) && SavedName(i) is { Length: > 0 } n
                    && !list.Contains(n)) list.Add(n);
            return list;
        }

        /// The engine's name for a saved column index, or "" when out of range.
        protected string SavedName(int index) => index >= 0 && index < Ds.ColumnNames.Count ? Ds.ColumnNames[index] : "";

        /// The engine's index for a column name, or -1 for an empty name.
        protected int PickIndex(string name) => !string.IsNullOrEmpty(name) ? Ds.ColumnIndex(name) : -1;

        /// Encode a name selection as an index list: the pool's levels of selected pool items in
        /// pool order, then the column indices of selected names outside the pool, ascending.
        protected string PickCsv(List<(string name, int level)> pool, ICollection<string> selected)
        {
            // Pool items encode as their level, not their column index, in pool order.
            var picks = pool.Where(p => selected.Contains(p.name)).Select(p => p.level).ToList();
            var inPool = new HashSet<string>(pool.Select(p => p.name));
            // Names outside the pool encode as column indices, ascending, after the pool levels;
            // unknown names drop.
            picks.AddRange(selected.Where(n => !inPool.Contains(n)).Select(PickIndex).Where(i => i >= 0).OrderBy(i => i));
            return string.Join(",", picks);
        }

        /// A restored distribution's (primary, parameters): the parameter set persists, and the
        /// primary reconciles into it (an empty set takes the saved primary alone).
        protected (int primary, HashSet<string> parameters) RestoreDistributionParams(
            List<(string name, int level)> axis, int savedCol, string paramsCsv)
        {
            var parameters = SavedNames(paramsCsv);
            // An out-of-range saved column gives -1.
            int primary = SavedName(savedCol).Length > 0 ? savedCol : -1;
            // An empty saved parameter set takes the saved primary as its one member.
            if (parameters.Count == 0 && primary >= 0) parameters.Add(SavedName(primary));
            // With a non-empty set the primary is resolved against it, so it can change from the
            // saved value.
            if (parameters.Count > 0) primary = PrimaryPick(axis, parameters, primary);
            return (primary, parameters);
        }

        /// Encode an ORDERED selection (names) in the sequence's own order.
        protected string PickCsvOrdered(IEnumerable<string> ordered) =>
            string.Join(",", ordered.Select(PickIndex).Where(i => i >= 0));

        /// The shared analysis instance this panel presents, or "".
        public virtual string AnalysisId => "";

        /// Whether this panel's active mode is the gallery.
        public virtual bool IsGalleryMode => false;

        /// The sidebar title for the active mode: the base title with " Gallery" in gallery mode.
        public virtual string SidebarTitle(string baseTitle) => IsGalleryMode ? Loc.Fill("%@ Gallery", baseTitle) : baseTitle;

        /// Whether this panel's analysis can dock an inspector in the side pane.
        public bool SupportsInspector => Ds.SupportsInspectorDock(AnalysisId);

        /// Whether the right report pane is currently open.
        public virtual bool InspectorVisible => _reportPaneVisible;

        /// Show/hide the report pane. The pane is created on first show, docked to the right of
        /// the panel's content; an analysis without a report pane shows nothing.
        public virtual void SetInspectorVisible(bool on)
        {
            // Returns early for no state change, and for a panel with no analysis id, which never
            // gets a report pane.
            if (_reportPaneVisible == on || AnalysisId.Length == 0) return;
            if (on && _reportPane == null)
            {
                // The engine decides whether this analysis has a pane; if not, nothing is created
                // and the visibility stays off.
                if (CardFilterApi.ReportPane(Ds.Handle, AnalysisId) == null) return;   // this analysis seats no pane
                _reportPane = new ReportPanePanel(Ds, AnalysisId);
                _reportPane.CloseRequested += OnInspectorClosedClick;
                _reportPane.Changed += OnInspectorCardChanged;
                // The existing content is lifted out and placed beside the pane inside a new
                // DockPanel; the pane docks right and the old content fills the rest.
                var previous = Content as UIElement;
                // Content is cleared first so the previous element has no logical parent when it
                // joins the wrap.
                Content = null;
                var wrap = new DockPanel();
                DockPanel.SetDock(_reportPane, Dock.Right);
                wrap.Children.Add(_reportPane);
                if (previous != null) wrap.Children.Add(previous);
                Content = wrap;
            }
            // Reached on hide before any show: there is no pane to collapse, so no visibility
            // event fires.
            if (_reportPane == null) return;
            _reportPaneVisible = on;
            _reportPane.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
            // Reloaded on every show, since RefreshReportPane skips the pane while it is hidden
            // and it may be stale.
            if (on) _reportPane.Reload();
            RaiseInspectorVisibility(on);
        }

        /// Engine-resolved report body size, from the user's report font size preference.
        public double ReportBodySize => CardFilterApi.ReportTextSize(Ds.Handle, AnalysisId, Preferences.Load().ReportFontSize);
        /// Rows band for the report's rows line at the given width.
        public CardFilterApi.RowsBand RowsLineBand(float width) =>
            CardFilterApi.RowsLineBand(Ds.Handle, AnalysisId, width, 0.0, false);
        /// The report's leading rows line.
        public string RowsLineText => !IsReleased && AnalysisId.Length > 0 ? CardFilterApi.Rows(Ds.Handle, AnalysisId).line : "";
        /// Capture this panel's view state: inspector visibility and scope, and scroll offsets.
        public PanelViewState CaptureViewState() =>
            new(InspectorVisible, InspectorVisible ? _inspector?.Scope : null,
                ScrollViews().Select(sv => (sv.VerticalOffset, sv.HorizontalOffset)).ToList());

        /// Restore the panel's captured view state: the inspector's visibility, then its scope
        /// once it is open, then the scroll offsets once content has settled.
        public void RestoreViewState(PanelViewState state)
        {
            // The inspector opens first, because the scope below applies only to an open
            // inspector.
            if (state.InspectorVisible && SupportsInspector && !InspectorVisible) SetInspectorVisible(true);
            if (state.InspectorScope is { } scope && InspectorVisible && _inspector != null)
            { _inspector.SetScope(scope); UpdateGalleryFocusRing(); }
            // Replaces any earlier pending restore, so only the latest captured state is applied.
            _scrollRestore = new PendingScrollRestore(state);
            if (_scrollRestore.IsPending)
            {
                // Hold the content invisible until its scroll offsets are restored; a fallback
                // timer reveals it if the restore never completes.
                Host.Opacity = 0;
                // After 1.5 s the content shows even if the restore has not completed, so the
                // panel is never left blank.
                var fallback = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1500) };
                fallback.Tick += (_, _) => { fallback.Stop(); RevealAfterRestore(); };
                fallback.Start();
            }
            // If content is already built the restore is scheduled now; otherwise the initial
            // rebuild schedules it.
            ContentSettled();
        }

        // Pending scroll-offset restore, applied once content has settled.
        private PendingScrollRestore? _scrollRestore;

        private void RevealAfterRestore() => Host.Opacity = 1;

        /// Panels with asynchronously arriving content report pending until their content paints.
        protected virtual bool AsyncContentPending => false;

        /// Called once the content paints: schedules the pending scroll restore, if any.
        protected void ContentSettled()
        {
            // Loaded priority lets layout run first, so scroll viewers have extents before offsets
            // are set.
            if (_scrollRestore is { IsPending: true })
                Dispatcher.BeginInvoke(new Action(SettleRestore), DispatcherPriority.Loaded);
        }

        /// Every ScrollViewer in this panel's subtree, in the current layout tree.
        private List<ScrollViewer> ScrollViews()
        {
            var found = new List<ScrollViewer>();
            void Walk(DependencyObject d)
            {
                // Walks the visual tree depth-first, children after parent, so the order matches
                // between capture and restore only while the tree shape is the same.
                int n = VisualTreeHelper.GetChildrenCount(d);
                for (int i = 0; i < n; i++) { DependencyObject c = VisualTreeHelper.GetChild(d, i); if (c is ScrollViewer sv) found.Add(sv); Walk(c); }
            }
            Walk(this);
            return found;
        }

        // Figure montage: a table-pane analysis is montaged as a table view.
        private bool _inMontagePane;
        private Controls.MontageTablePaneView? _montageTable;
        private readonly DockPanel _dock;

        /// Connects the panel to the montage pane. True detaches the control bar and shows the
        /// montage table for a table-pane analysis; false returns the control bar and the body.
        public bool InMontagePane
        {
            get => _inMontagePane;
            set
            {
                // Setting the same value again does nothing, so the bar is not detached or
                // returned twice.
                if (_inMontagePane == value) return;
                _inMontagePane = value;
                // The bar moves before the body swaps, so the montage pane can take the bar before
                // the table appears.
                if (value) DetachControlBar(); else ReturnControlBar();
                if (!value) ReturnInspector();
                ShowMontageTable(value);
                OnInMontagePaneChanged();
            }
        }

        /// Swap the body for the montage table view, or back.
        private void ShowMontageTable(bool on)
        {
            // Only a table-pane analysis swaps its body; other analyses keep Host in the dock
            // while in the montage pane.
            if (on && AnalysisId.Length > 0 && MontageApi.IsTablePane(Ds.Handle, AnalysisId))
            {
                // One table view is reused while montaged; it is dropped on leaving, so the next
                // entry builds a fresh one.
                _montageTable = _montageTable ?? new MontageTablePaneView(Ds, AnalysisId);
                _dock.Children.Remove(Host);
                // A parent check avoids adding the same view to the dock twice when shown again.
                if (_montageTable.Parent == null) _dock.Children.Add(_montageTable);
                _montageTable.Refresh();
            }
            else if (_montageTable is { } mt)
            {
                _dock.Children.Remove(mt);
                // Host goes back only if it is detached, since on entry Host was removed only in
                // the table-pane case.
                if (Host.Parent == null) _dock.Children.Add(Host);
                _montageTable = null;
            }
        }

        /// Refresh the montage table view after a report change, dispatched.
        public void RefreshMontageTable()
        {
            // Dispatched so the table reads the report after the current change has finished.
            if (_montageTable is { } mt) Dispatcher.BeginInvoke(mt.Refresh);
        }

        /// The live table image for the figure.
        public StratumWin.Charts.IChartImageSource? MontageTablePicture => _montageTable?.Picture;

        /// The pane's montage scale: the table reflows to it.
        public void SetMontageTableScale(double scale) { if (_montageTable != null) _montageTable.Scale = scale; }

        protected virtual void OnInMontagePaneChanged() { }

        /// Raise InspectorVisibilityChanged with the new state.
        protected void RaiseInspectorVisibility(bool on) => InspectorVisibilityChanged?.Invoke(on);

        /// Detaches the chart inspector from its parent, remembering where it was, and returns it.
        /// Null if this panel has no inspector.
        public System.Windows.FrameworkElement? HoistInspector()
        {
            if (_inspector == null) return null;
            if (_inspector.Parent is System.Windows.Controls.Panel parent)
            {
                // The index is saved along with the parent so the inspector can go back to the
                // same slot.
                _inspectorHome = (parent, parent.Children.IndexOf(_inspector));
                parent.Children.Remove(_inspector);
            }
            return _inspector;
        }

        /// Puts an inspector that HoistInspector took out back in its saved slot.
        private void ReturnInspector()
        {
            if (_inspector == null || _inspectorHome is not { } home) return;
            _inspectorHome = null;
            if (_inspector.Parent is ContentControl host) host.Content = null;
            var (parent, index) = home;
            if (_inspector.Parent == null) parent.Children.Insert(Math.Min(index, parent.Children.Count), _inspector);
        }

        /// The panel's own Display Options content. Null when the panel has none.
        protected virtual Action<System.Windows.Controls.StackPanel>? InspectorDisplayOptions => null;

        // Raised when the panel's inspector visibility changes, with the new state.
        public event Action<bool>? InspectorVisibilityChanged;

        // The panel's control bar and body as addressable parts for the workspace.
        public StratumControlBar ControlBar => Bar;
        public System.Windows.FrameworkElement Body => Host;
        private void DetachControlBar()
        {
            // The bar's parent may be a Panel, a ContentControl or a Decorator.
            switch (Bar.Parent)
            {
                case System.Windows.Controls.Panel p: p.Children.Remove(Bar); break;
                case System.Windows.Controls.ContentControl cc: cc.Content = null; break;
                case System.Windows.Controls.Decorator dec: dec.Child = null; break;
            }
        }
        public void ReturnControlBar()
        {
            // A bar held anywhere but the dock is detached first; a bar already in the dock stays.
            if (Bar.Parent != _dock) DetachControlBar();
            // Index 0 keeps the bar ahead of the body, so it docks top as in the constructor.
            if (!_inMontagePane && Bar.Parent == null) _dock.Children.Insert(0, Bar);
        }

        /// Whether the content host currently shows the gallery view.
        protected bool GalleryActive => _contentHost.Content is GalleryChartView;

        /// Set the context menu of the plot grid.
        protected void AttachChartContextMenu(System.Windows.Controls.ContextMenu menu) =>
            _plotGrid.ContextMenu = menu;

        /// Show the gallery focus ring and select the gallery member matching the inspector scope.
        protected void UpdateGalleryFocusRing()
        {
            string? scope = _inspector?.Scope;
            // The ring shows only for a gallery with the inspector visible and no member scope,
            // meaning the whole gallery is in focus.
            bool show = _inspectorVisible && GalleryActive && scope == null;
            _galleryRing.BorderBrush = show ? new System.Windows.Media.SolidColorBrush(Theme.StratumTheme.SelectionOutline) { Opacity = 0.6 } :
                           System.Windows.Media.Brushes.Transparent;
            _galleryRing.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // An unknown scope gives -1, which clears the selection.
            int idx = scope != null ? _galleryPanelDisplay.FindIndex(p => p.scope == scope) : -1;
            _galleryView.SetSelected(idx);
        }

        protected AnalysisPanel(Dataset ds)
        {
            _gate = new PanelChangeGate();
            Ds = ds;
            Bar = new StratumControlBar();
            Host = new ContentControl
            {
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
            };
            _chartArea = new DockPanel { LastChildFill = true };
            _chart = new DisplayListChartView();
            _plotGrid = new Grid();
            _noteOverlay = new Canvas();
            _contentHost = new ContentControl
            {
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
            };
            _galleryView = new GalleryChartView();
            // The focus ring drawn around the active gallery member.
            _galleryRing = new Border
            {
                BorderThickness = new Thickness(2), BorderBrush = System.Windows.Media.Brushes.Transparent,
                CornerRadius = new CornerRadius(8), IsHitTestVisible = false, Visibility = Visibility.Collapsed,
            };
            _galleryPanelDisplay = new List<(string, string)>();
            _gallerySkippedNotice = "";
            // The control bar's column menus resolve through the dataset.
            Bar.ColumnTypeResolver = ds.ColumnTypeKey;
            Bar.ColumnLevelResolver = ds.ColumnLevelKey;
            Bar.ColumnMarkerResolver = ds.ColumnMarkerKeys;
            Bar.ColumnLabelResolver = ds.ColumnLabelFor;
            var dock = new DockPanel();
            // The bar is added before Host, so Host is the last child and fills the rest of the
            // dock.
            DockPanel.SetDock(Bar, Dock.Top);
            dock.Children.Add(Bar);
            dock.Children.Add(Host);
            Content = dock;
            _dock = dock;
            // Labels moved on the chart count as a model change.
            AddHandler(DisplayListChartView.LabelsMovedEvent, new RoutedEventHandler(OnGenerationChanged));
        }

        /// Wire the column-visibility and column-order filters of a report view, persisted per
        /// analysis when the panel has one.
        protected void AddColumnVisibility(Controls.ReportView report, Action rebuild)
        {
            // Without an analysis id, hidden columns and column order live only in the view and
            // are not saved.
            bool persist = AnalysisId.Length > 0;
            // This view is the one LiveHiddenColumns and LiveColumnOrder report.
            _presentationReport = report;
            report.HiddenColumnKeys = persist ? Ds.GetReportHiddenColumns(AnalysisId) : new HashSet<string>();
            report.SetHiddenColumns = h =>
            {
                // The view is updated before the dataset and before the rebuild, so the rebuild
                // reads the new keys.
                report.HiddenColumnKeys = h;
                if (persist) Ds.SetReportHiddenColumns(AnalysisId, h);
                rebuild();
            };
            report.ColumnOrderKeys = persist ? Ds.GetReportColumnOrder(AnalysisId) : new();
            report.SetColumnOrder = o =>
            {
                report.ColumnOrderKeys = o;
                if (persist) Ds.SetReportColumnOrder(AnalysisId, o);
                rebuild();
            };
        }

        /// Seed a freshly built report view with the saved hidden columns and column order, and
        /// wire their apply paths.
        protected void SeedReportHidden(Controls.ReportView view, Action rebuild)
        {
            bool persist = AnalysisId.Length > 0;
            if (persist)
            {
                view.HiddenColumnKeys = Ds.GetReportHiddenColumns(AnalysisId);
                view.ColumnOrderKeys = Ds.GetReportColumnOrder(AnalysisId);
            }
            view.SetHiddenColumns = h =>
            {
                view.HiddenColumnKeys = h;
                if (persist) Ds.SetReportHiddenColumns(AnalysisId, h);
                rebuild();
            };
            view.SetColumnOrder = o =>
            {
                view.ColumnOrderKeys = o;
                if (persist) Ds.SetReportColumnOrder(AnalysisId, o);
                rebuild();
            };
        }

        /// Reorder freshly built sections to the order the engine reports for their tables.
        protected void ApplyCardNotes<T>(IList<T> sections, Func<T, string> key, Func<T, ReportTable> table)
        {
            // A released panel, no analysis id or no sections leaves the order unchanged.
            if (IsReleased || AnalysisId.Length == 0 || sections.Count == 0) return;
            var present = CardFilterApi.PresentReportTables(
                Ds.Handle, AnalysisId,
                sections.Select(s => (key(s), (ReportTable)table(s))).ToList());
            if (present == null) return;
            // The snapshot is taken first because sections is rewritten in place while the old
            // order is read.
            var snapshot = sections.ToList();
            // present[i] is the old position of the section that goes to slot i; e.g. present
            // [2,0,1] turns A,B,C into C,A,B.
            for (int i = 0; i < snapshot.Count; i++) sections[i] = snapshot[present[i]];
        }

        /// AnovaSection adapter.
        protected void ApplyCardNotes(IList<StratumWin.Native.AnovaSection> sections) =>
            ApplyCardNotes(sections, s => s.SectionKey, s => s.Table);
        // Add a titled report section to the stack.
        protected (TextBlock header, Controls.ReportView view) AddReportSection(
            System.Windows.Controls.Panel stack, string label, string sectionKey, ReportTable table, Action rebuild,
            Func<int, ContextMenu?>? rowMenu = null)
        {
            var header = new TextBlock
            {
                FontSize = Controls.ReportHeadingMetrics.HeadingFontSize((float)ReportBodySize),
                FontWeight = FontWeights.SemiBold, Foreground = Brushes.Black,
                Margin = new Thickness(0, 18, 0, 6),
            };
            TitleSection(header, label);
            var view = new Controls.ReportView { Embedded = true, SectionKey = sectionKey, SectionLabel = label, RowContextMenu = rowMenu };
            SeedReportHidden(view, rebuild);
            view.Load(table);
            stack.Children.Add(header);
            stack.Children.Add(view);
            return (header, view);
        }

        protected void SetChartPlotHints(string interpret, bool annotate = true, bool zoom = true,
            string? zoomId = "universal.zoom", bool loupe = false, bool datasheet = true) =>
            Hints.WithPlotHints(_chart, Hints.PlotHintSet(interpret, annotate, zoom, zoomId, loupe, datasheet));

        /// Show or hide the hint strip space above the control bar.
        public void SetHintStrip(bool on)
        {
            // 26 units reserve room above the bar for the hint strip.
            Bar.Margin = new Thickness(0, on ? 26 : 0, 0, EngineConstants.ControlBar.BandGap);
            Bar.SetHintRowSpacing(on);
        }

        /// Placeholder shown while an analysis has no content yet.
        protected static UIElement Placeholder(string text) => EmptyState.Make(text);

        /// A series key colour from unit RGBA components.
        protected static System.Windows.Media.Color SeriesKeyColor(double r, double g, double b, double a) =>
            System.Windows.Media.Color.FromArgb((byte)(a * 255 + .5), (byte)(r * 255 + .5), (byte)(g * 255 + .5), (byte)(b * 255 + .5));

        /// Inspector series rows from the engine's series tuples.
        protected static List<InspectorSeriesRow> SeriesRows(
            List<(string Key, string Display, double R, double G, double B, double A, int Fields, JsonObject? DefaultStyle)> rows) =>
            rows.ConvertAll(x => new InspectorSeriesRow(x.Key, x.Display, SeriesKeyColor(x.R, x.G, x.B, x.A),
                x.Fields, x.DefaultStyle ?? new JsonObject()));
        /// The report pane's close request hides it.
        private void OnInspectorClosedClick() => SetInspectorVisible(false);
        /// <summary>
        /// Switches are read from the engine before the reload, so the reload shows the card's new
        /// state.
        /// </summary>
        private void OnInspectorCardChanged() { ReadTableSwitches(); ReloadContent(); RaiseChanged(); }
        private void OnGenerationChanged(object? sender, RoutedEventArgs e) => RaiseChanged();
    }
}
