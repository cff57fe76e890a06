using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

public sealed partial class MontagePanel
{
    private const double HeaderHeight = 22;

    /// <summary>One pane on the canvas: its frame, header title and letter, and the card's
    /// body.</summary>
    private sealed record PaneFrame(Border Frame, TextBlock Letter, TextBlock Title, ContentControl Body, Border Band)
    {
        public string Pane { get; set; } = "";
        public string Card { get; set; } = "";
        /// <summary>Stops following the card's title.</summary>
        public Action? Unwatch { get; set; }
    }

    /// <summary>The shown panes, by card.</summary>
    private readonly Dictionary<string, PaneFrame> _frames = new();
    /// <summary>The pane cards whose inspector this montage watches.</summary>
    private readonly HashSet<AnalysisPanel> _watched = new();

    /// <summary>A shown card's view, when it is an analysis.</summary>
    private AnalysisPanel? PanelOf(string cardId) =>
        _frames.TryGetValue(cardId, out var frame) ? frame.Body.Content as AnalysisPanel : null;

    /// <summary>Takes every pane's body from the host again and lays the shown tab out.</summary>
    public void RebuildPanes()
    {
        foreach (var frame in _frames.Values) Release(frame);
        _frames.Clear();
        LayPanes();
    }

    /// <summary>Lays the shown tab out on the canvas: a frame per pane (kept where its card was
    /// already shown), a drop slot per empty slot, or the layout button for an empty montage.</summary>
    private void LayPanes()
    {
        double w = _canvas.ActualWidth, h = _canvas.ActualHeight;
        _canvas.Children.Clear();
        // Until the canvas has a size there is nothing to lay out; SizeChanged comes back here.
        if (w <= 0 || h <= 0) return;
        _layout = MontageApi.Layout(Handle, Id, 0, 0, w, h);
        double tableScale = MontageApi.TableScaleIn(Handle, Id, w, h);
        var shown = new HashSet<string>();
        foreach (var pane in _layout.Panes)
        {
            shown.Add(pane.Card);
            if (!_frames.TryGetValue(pane.Card, out var frame))
                _frames[pane.Card] = frame = NewFrame(pane.Card);
            frame.Pane = pane.Pane;
            frame.Letter.Text = _layout.Letters ? pane.Letter : "";
            frame.Letter.Visibility = frame.Letter.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            if (frame.Body.Content is AnalysisPanel p) p.SetMontageTableScale(tableScale);
            Place(frame.Frame, pane.X, pane.Y, pane.Width, pane.Height);
        }
        foreach (var gone in _frames.Keys.Where(c => !shown.Contains(c)).ToList())
        {
            Release(_frames[gone]);
            _frames.Remove(gone);
        }
        foreach (var slot in _layout.Slots)
            Place(new MontageSlotView(this, slot.Slot), slot.X, slot.Y, slot.Width, slot.Height);
        if (_layout.IsEmpty) Place(EmptyPrompt(), 0, 0, w, h);
        ShowSelection();
    }

    private void Place(FrameworkElement element, double x, double y, double w, double h)
    {
        element.Width = Math.Max(0, w);
        element.Height = Math.Max(0, h);
        Canvas.SetLeft(element, x);
        Canvas.SetTop(element, y);
        _canvas.Children.Add(element);
    }

    /// <summary>What an empty montage shows: a line and the Choose a Layout… button.</summary>
    private FrameworkElement EmptyPrompt()
    {
        var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        stack.Children.Add(new TextBlock
        {
            Text = Loc.T("Drag cards here from the sidebar, or start from a layout."),
            Foreground = StratumTheme.SecondaryText,
            HorizontalAlignment = HorizontalAlignment.Center,
        });
        stack.Children.Add(MontageEmptyLayoutButton.Build(this));
        var prompt = new Grid { Background = Brushes.Transparent, AllowDrop = true, Children = { stack } };
        // A card dragged from the sidebar is added to the empty montage; a pane of another montage is not.
        bool Can() => CardDrag.CardId is { } card && CardDrag.Source is not CardDrag.FromPane
            && MontageApi.CanAdd(Handle, Id, card, Prefs);
        prompt.DragOver += (_, e) =>
        {
            e.Handled = true;
            e.Effects = Can() ? DragDropEffects.Move : DragDropEffects.None;
        };
        prompt.Drop += (_, e) =>
        {
            e.Handled = true;
            bool done = Can() && MontageApi.Add(Handle, Id, CardDrag.CardId!, Prefs);
            e.Effects = done ? DragDropEffects.Move : DragDropEffects.None;
            // The panes are laid out after the drop returns, while the drag source may still be finishing.
            if (done) _ = Dispatcher.BeginInvoke(TreeChanged);
        };
        return prompt;
    }

    /// <summary>A frame for a card: a header that selects, drags and opens the pane's menu,
    /// and the body the host gives for the card.</summary>
    private PaneFrame NewFrame(string card)
    {
        var letter = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        var title = new TextBlock
        {
            Text = _host.CardTitle(card), Foreground = StratumTheme.SecondaryText, FontSize = StratumTheme.CaptionSize + 1,
            TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center,
        };
        var header = new DockPanel { Height = HeaderHeight, Background = Brushes.Transparent, Margin = new Thickness(6, 0, 6, 0), Cursor = Cursors.SizeAll };
        DockPanel.SetDock(letter, Dock.Left);
        header.Children.Add(letter);
        header.Children.Add(title);
        var body = new ContentControl
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
        };
        var band = new Border
        {
            Background = new SolidColorBrush(StratumTheme.SelectionOutline) { Opacity = 0.25 },
            IsHitTestVisible = false, Visibility = Visibility.Collapsed,
        };
        var dock = new DockPanel();
        DockPanel.SetDock(header, Dock.Top);
        dock.Children.Add(header);
        // A card a workflow made from data that has since changed says so under its header, with Rerun.
        if (Document.MontageStaleRun(Ds, card) is { } stale)
            dock.Children.Add(Controls.WorkflowLastRunPanel.StaleNote(stale, _host.RerunWorkflow).DockTop());
        dock.Children.Add(body);
        var grid = new Grid();
        grid.Children.Add(dock);
        grid.Children.Add(band);
        var border = new Border
        {
            Child = grid, BorderThickness = new Thickness(1.5), CornerRadius = new CornerRadius(4),
            BorderBrush = Brushes.Transparent, Background = Brushes.White, AllowDrop = true,
        };
        var frame = new PaneFrame(border, letter, title, body, band) { Card = card };
        // The header follows the card's title (a new column picked, a rename).
        if (_host.CardTitleSource(card) is { } titles)
        {
            PropertyChangedEventHandler changed = (_, _) => title.Text = _host.CardTitle(card);
            titles.PropertyChanged += changed;
            frame.Unwatch = () => titles.PropertyChanged -= changed;
        }

        var content = _host.PaneContent(card);
        if (content is AnalysisPanel panel)
        {
            panel.InMontagePane = true;
            if (_watched.Add(panel)) panel.InspectorVisibilityChanged += _ => RefreshInspector();
        }
        body.Content = content;

        border.PreviewMouseDown += (_, _) => { if (frame.Pane != SelectedPane) Select(frame.Pane); };
        WirePaneDrag(header, frame);
        header.ContextMenu = new ContextMenu();
        header.ContextMenuOpening += (_, _) =>
        {
            header.ContextMenu.Items.Clear();
            foreach (var item in PaneMenuItems(frame.Pane, frame.Card)) header.ContextMenu.Items.Add(item);
        };
        WirePaneDrop(frame);
        return frame;
    }

    /// <summary>Gives a pane's body back: its card takes its own bar again.</summary>
    private void Release(PaneFrame frame)
    {
        frame.Unwatch?.Invoke();
        if (frame.Body.Content is AnalysisPanel p && !IsReleased)
        {
            if (ReferenceEquals(_paneBar.Content, p.ControlBar)) _paneBar.Content = null;
            p.InMontagePane = false;
        }
        frame.Body.Content = null;
    }

    /// <summary>Selects a pane: its frame is outlined, its bar shown above the panes, and the
    /// inspector follows it.</summary>
    private void Select(string pane)
    {
        MontageApi.SetSelectedPane(Handle, Id, pane);
        ShowSelection();
        RefreshInspector();
        SelectionChanged?.Invoke();
    }

    private void ShowSelection()
    {
        string? selected = SelectedPane;
        foreach (var frame in _frames.Values)
            frame.Frame.BorderBrush = frame.Pane == selected
                ? new SolidColorBrush(StratumTheme.SelectionOutline)
                : new SolidColorBrush(StratumTheme.Separator);
        _paneBar.Content = SelectedPanePanel?.ControlBar;
    }

    /// <summary>A drag from the pane's header carries the pane out through the host.</summary>
    private void WirePaneDrag(FrameworkElement header, PaneFrame frame)
    {
        Point? press = null;
        header.MouseLeftButtonDown += (_, e) => press = e.GetPosition(header);
        header.MouseLeftButtonUp += (_, _) => press = null;
        header.MouseMove += (_, e) =>
        {
            if (press is not { } start || e.LeftButton != MouseButtonState.Pressed) return;
            var delta = e.GetPosition(header) - start;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            press = null;
            _host.BeginPaneDrag(Id, frame.Pane, frame.Card, header);
        };
    }

    /// <summary>A card or a pane of this montage dropped on a pane goes beside it, on the edge
    /// the drop is nearest.</summary>
    private void WirePaneDrop(PaneFrame frame)
    {
        string? Edge(DragEventArgs e)
        {
            var at = e.GetPosition(frame.Frame);
            return MontageApi.DropEdge(0, 0, frame.Frame.ActualWidth, frame.Frame.ActualHeight, at.X, at.Y);
        }
        bool Can(string? edge) => edge != null && CardDrag.CardId is { } card && CardDrag.Source switch
        {
            CardDrag.FromPane p => p.Montage == Id && p.Pane != frame.Pane
                && MontageApi.CanMovePane(Handle, Id, p.Pane, frame.Pane, edge, Prefs),
            _ => MontageApi.CanInsert(Handle, Id, card, frame.Pane, edge, Prefs),
        };
        void Band(string? edge)
        {
            double w = frame.Frame.ActualWidth, h = frame.Frame.ActualHeight;
            frame.Band.Visibility = edge == null ? Visibility.Collapsed : Visibility.Visible;
            frame.Band.Width = edge is "left" or "right" ? w / 2 : double.NaN;
            frame.Band.Height = edge is "top" or "bottom" ? h / 2 : double.NaN;
            frame.Band.HorizontalAlignment = edge == "right" ? HorizontalAlignment.Right : edge == "left" ? HorizontalAlignment.Left : HorizontalAlignment.Stretch;
            frame.Band.VerticalAlignment = edge == "bottom" ? VerticalAlignment.Bottom : edge == "top" ? VerticalAlignment.Top : VerticalAlignment.Stretch;
        }
        frame.Frame.PreviewDragOver += (_, e) =>
        {
            // Only a card drag is the montage's; anything else goes on to the card's own view.
            if (CardDrag.CardId == null) return;
            e.Handled = true;
            var edge = Edge(e);
            bool ok = Can(edge);
            Band(ok ? edge : null);
            e.Effects = ok ? DragDropEffects.Move : DragDropEffects.None;
        };
        frame.Frame.PreviewDragLeave += (_, _) => Band(null);
        frame.Frame.PreviewDrop += (_, e) =>
        {
            if (CardDrag.CardId is not { } card) return;
            e.Handled = true;
            Band(null);
            var edge = Edge(e);
            bool done = Can(edge) && CardDrag.Source switch
            {
                CardDrag.FromPane p => MontageApi.MovePane(Handle, Id, p.Pane, frame.Pane, edge!, Prefs),
                _ => MontageApi.Insert(Handle, Id, card, frame.Pane, edge!, Prefs),
            };
            e.Effects = done ? DragDropEffects.Move : DragDropEffects.None;
            // The panes are rebuilt after the drop returns, while the drag source may still be
            // finishing.
            if (done) _ = Dispatcher.BeginInvoke(TreeChanged);
        };
    }

    /// <summary>A pane's commands: split it with another card on each side, move it to another
    /// tab, take it out of the montage, or delete its card.</summary>
    public IEnumerable<FrameworkElement> PaneMenuItems(string pane, string card)
    {
        var items = new List<FrameworkElement>();
        foreach (var (label, edge) in MontagePaneCommands.Splits)
        {
            var row = new MontagePaneCommand(MontagePaneCommandKind.Split, Loc.T(label), edge,
                MontageApi.SplitCandidates(Handle, Id, pane, edge, Prefs)
                    .Select(c => (c, _host.CardTitle(c))).ToList());
            var split = new MenuItem { Header = row.Label, IsEnabled = row.Enabled };
            foreach (var (cardId, cardTitle) in row.Cards)
            {
                var item = new MenuItem { Header = cardTitle };
                item.Click += (_, _) => { if (MontagePaneCommands.Pick(Handle, Id, pane, row, cardId, Prefs)) TreeChanged(); };
                split.Items.Add(item);
            }
            items.Add(split);
        }
        var move = new MenuItem { Header = Loc.T("Move to Tab") };
        foreach (var target in MontageApi.PaneTabTargets(Handle, Id, pane, Prefs))
        {
            var item = new MenuItem { Header = target.Name, IsEnabled = target.Enabled };
            string tab = target.Tab;
            item.Click += (_, _) =>
            {
                if (MontageApi.MovePaneToTab(Handle, Id, pane, tab, Prefs)) TabsChanged(structural: true, refreshMembership: true);
            };
            move.Items.Add(item);
        }
        if (move.Items.Count > 0) move.Items.Add(new Separator());
        var newTab = new MenuItem { Header = Loc.T("New Tab"), IsEnabled = MontageApi.CanMovePaneToNewTab(Handle, Id, pane, Prefs) };
        newTab.Click += (_, _) =>
        {
            if (MontageApi.MovePaneToNewTab(Handle, Id, pane, Prefs) != null) TabsChanged(structural: true, refreshMembership: true);
        };
        move.Items.Add(newTab);
        items.Add(move);
        items.Add(new Separator());
        var takeOut = new MenuItem { Header = Loc.T("Take Out of Montage"), IsEnabled = MontageApi.CanTakeOut(Handle, Id, pane, null, true) };
        takeOut.Click += (_, _) => { if (MontageApi.TakeOut(Handle, Id, pane, null, true) != null) TreeChanged(); };
        items.Add(takeOut);
        var delete = new MenuItem { Header = Loc.T("Delete Card") };
        delete.Click += (_, _) => _host.DeleteCard(card);
        items.Add(delete);
        return items;
    }
}
