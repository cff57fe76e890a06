using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>
/// A montage card: the cards of its shown tab laid out in panes the way the engine lays them
/// out, under the montage's filter bar, its tab strip and the selected pane's control bar, with
/// the montage inspector (or the selected pane's own, hoisted) docked on the right.
/// </summary>
public sealed partial class MontagePanel : AnalysisPanel
{
    private readonly IMontageHost _host;
    private readonly MontageFilterBar _filterBar;
    private readonly MontageTabStrip _tabs;
    private readonly TextBlock _heading = GalleryHeading.NewBar();
    private readonly ContentControl _paneBar = new();
    private readonly Canvas _canvas = new() { ClipToBounds = true, Background = Brushes.White };
    private readonly ContentControl _inspectorHost = new();
    private MontageLayoutInfo _layout = MontageLayoutInfo.Empty;

    public MontagePanel(Dataset ds, string id, IMontageHost host) : base(ds)
    {
        Id = id;
        _host = host;
        _tabs = new MontageTabStrip(this);
        _filterBar = new MontageFilterBar(() => Handle, id, FilterChanged, () => Ds,
            host.WorkflowAnswered, host.ExportMontage,
            (function, label, values) => host.RunMontageFunction(id, function, label, values),
            () => host.WorkflowPaneOpen);
        _inspector = new ChartInspectorPanel(ds, id) { MontageMode = true };
        _inspector.CloseRequested += () => SetInspectorVisible(false);
        _inspector.StyleChanged += StyleChanged;
        _inspector.MontageTabsChanged += structural => TabsChanged(structural);
        _inspector.LayoutChanged += TreeChanged;

        // The montage keeps no bar of its own: the selected pane's bar takes its place.
        Bar.Visibility = Visibility.Collapsed;
        var root = new DockPanel();
        foreach (var top in new FrameworkElement[] { _filterBar, _tabs, _paneBar, _heading })
        {
            DockPanel.SetDock(top, Dock.Top);
            root.Children.Add(top);
        }
        DockPanel.SetDock(_inspectorHost, Dock.Right);
        root.Children.Add(_inspectorHost);
        root.Children.Add(_canvas);
        Host.Content = root;
        _canvas.SizeChanged += (_, _) => LayPanes();
        ReadHeading();
        _tabs.Refresh();
    }

    /// <summary>The engine handle of the montage's table.</summary>
    public nint Handle => Ds.Handle;

    /// <summary>The montage's card id.</summary>
    public string Id { get; }

    public override string AnalysisId => Id;

    /// <summary>The preferred export aspect the layout calls take.</summary>
    public string Prefs => _host.PrefAspect;

    /// <summary>Whatever shows the montage: the window, or a table's setup host.</summary>
    public IMontageHost HostWindow => _host;

    /// <summary>The selected pane, if any.</summary>
    public string? SelectedPane => MontageApi.SelectedPane(Handle, Id);

    /// <summary>The card in the selected pane of the shown tab.</summary>
    public string? SelectedPaneCard =>
        SelectedPane is { } pane ? _layout.Panes.FirstOrDefault(p => p.Pane == pane)?.Card : null;

    /// <summary>The selected pane's card view, when it is an analysis.</summary>
    public AnalysisPanel? SelectedPanePanel => SelectedPaneCard is { } card ? PanelOf(card) : null;

    /// <summary>The pane the inspector speaks to; null while it speaks to the montage.</summary>
    public string? InspectorPane => MontageApi.InspectorPane(Handle, Id);

    /// <summary>Raised when another pane is selected, or the inspector changes what it speaks
    /// to.</summary>
    public event Action? SelectionChanged;

    /// <summary>The whole montage as a picture: each pane drawn as its card draws it.</summary>
    public override IChartImageSource? Chart =>
        new MontageImageSource(Ds, Id, PaneChart, Heading(), Prefs);

    public override bool InspectorVisible => _inspectorVisible;

    public override void SetInspectorVisible(bool on)
    {
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        RefreshInspector();
        RaiseInspectorVisibility(on);
    }

    /// <summary>The montage's panes, slots or tabs changed: everything is laid out again and the
    /// host hears of the new membership.</summary>
    public void TreeChanged()
    {
        _tabs.Refresh();
        RebuildPanes();
        _host.MembershipChanged(Id);
        RaiseChanged();
    }

    /// <summary>The tabs changed. A structural change also rebuilds the inspector; either that
    /// or <paramref name="refreshMembership"/> tells the host the membership may have moved.</summary>
    public void TabsChanged(bool structural = false, bool refreshMembership = false)
    {
        _tabs.Refresh();
        RebuildPanes();
        if (structural) _inspector?.Refresh();
        if (structural || refreshMembership) _host.MembershipChanged(Id);
        RaiseChanged();
        SelectionChanged?.Invoke();
    }

    /// <summary>Adds an empty tab and shows it.</summary>
    public void AddEmptyTab()
    {
        if (MontageTabCommands.AddEmpty(Handle, Id, Prefs) is not null)
            TabsChanged(structural: true, refreshMembership: true);
    }

    /// <summary>Turns the panel letters on or off.</summary>
    public void SetPanelLetters(bool on)
    {
        MontageApi.SetPanelLetters(Handle, Id, on);
        LayPanes();
        _inspector?.Refresh();
        RaiseChanged();
    }

    /// <summary>Shows the tab holding <paramref name="cardId"/> and selects its pane.</summary>
    public void RevealCard(string cardId)
    {
        if (MontageApi.RevealCard(Handle, Id, cardId) is not { } pane) return;
        _tabs.Refresh();
        RebuildPanes();
        Select(pane);
    }

    /// <summary>Reads the filter bar again (the workflow pane opened or closed, or the filter
    /// changed elsewhere).</summary>
    public void RefreshBar() => _filterBar.Refresh();

    /// <summary>A pane's card or its table changed name: the bar and the pane titles are read
    /// again.</summary>
    public void TableChanged()
    {
        _filterBar.Refresh();
        foreach (var frame in _frames.Values) frame.Title.Text = _host.CardTitle(frame.Card);
        RaiseChanged();
    }

    /// <summary>The filter narrowed every pane: each reads its data again.</summary>
    private void FilterChanged()
    {
        ReloadContent();
        RaiseChanged();
    }

    /// <summary>The data changed: each pane reads its data again.</summary>
    protected override void ReloadContent()
    {
        foreach (var frame in _frames.Values)
            if (frame.Body.Content is AnalysisPanel p) p.RefreshFromData();
    }

    /// <summary>The montage's look changed in the inspector.</summary>
    private void StyleChanged()
    {
        ReadHeading();
        LayPanes();
        RaiseChanged();
    }

    /// <summary>The montage title, as the picture's heading; null when it has none.</summary>
    private GalleryHeading? Heading() =>
        MontageApi.Title(Handle, Id) is { Length: > 0 } title ? new GalleryHeading { Text = title } : null;

    private void ReadHeading() => GalleryHeading.Apply(_heading, Heading());

    /// <summary>A pane card's picture: its montage table, else its chart. A card on a tab not
    /// shown is asked of the host, and a table pane there draws its own table.</summary>
    private IChartImageSource? PaneChart(string cardId) =>
        (_frames.ContainsKey(cardId) ? PanelOf(cardId) : _host.PaneContent(cardId) as AnalysisPanel) is { } p
            ? p.MontageTablePicture ?? (MontageApi.IsTablePane(Handle, cardId) ? new MontageTablePaneView(Ds, cardId).Picture : p.Chart) : null;

    /// <summary>Shows the montage inspector, or the inspected pane's own while the engine points
    /// the inspector at a pane. While a pane is selected either one offers the other.</summary>
    private void RefreshInspector()
    {
        (bool IsOn, Action<bool> Set)? scope = SelectedPane != null ? (InspectorPane == null, InspectOn) : null;
        if (InspectorPane is { } pane
            && _layout.Panes.FirstOrDefault(p => p.Pane == pane)?.Card is { } card
            && PanelOf(card) is { } panel)
        {
            var hoisted = panel.InspectorVisible ? panel.HoistInspector() : null;
            if (hoisted is ChartInspectorPanel paneInspector)
            {
                paneInspector.MontageScope = scope;
                paneInspector.Reload();
            }
            _inspectorHost.Content = hoisted;
            return;
        }
        if (_inspector == null) return;
        _inspector.MontageScope = scope;
        _inspectorHost.Content = _inspectorVisible ? _inspector : null;
        if (_inspectorVisible) _inspector.Refresh();
    }

    /// <summary>Points the inspector at the montage, or at the selected pane (opening that
    /// pane's own inspector).</summary>
    private void InspectOn(bool montage)
    {
        MontageApi.SetInspectorOnMontage(Handle, Id, montage);
        if (montage) _inspectorVisible = true;
        else SelectedPanePanel?.SetInspectorVisible(true);
        // The inspector that asked is rebuilt after its own click has finished.
        Dispatcher.BeginInvoke(() => { RefreshInspector(); SelectionChanged?.Invoke(); });
    }

    protected override void OnReleased()
    {
        // The pane cards live on: each takes its own bar back and leaves its pane body.
        foreach (var frame in _frames.Values)
        {
            if (frame.Body.Content is AnalysisPanel p) p.InMontagePane = false;
            Release(frame);
        }
    }
}
