using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/// <summary>
/// The sidebar Organize — a derived-dataset recipe (Filter / Sort / Duplicates / Sample), live-applied,
/// non-destructive, table-wide, global filter AND per-card filter.
/// </summary>
public sealed partial class OrganizePanel : Border
{
    /// <summary>Fired after every commit so the canvas refreshes its screen product.</summary>
    public event Action? Changed;
    /// <summary>Close requested by the header ✕ (pin/change live in the chrome).</summary>
    public event Action? CloseRequested;
    /// <summary>"Show its parent" — select the parent card that a child's filter reads.</summary>
    public event Action<string>? SelectCardRequested;

    private readonly Dataset _ds;
    private OrganizeState _state = new();
    private string _cardId = "";
    // In "card only" mode the card's Filter tab is the whole panel, so it opens on it.
    private bool _thisCard;
    private StratumWin.Native.CardFilterPanelState _card = new();
    private string? _lastCommittedCardJson;

    private string? _lastCommittedJson;
    private bool _loading;
    private readonly TabControl _tabs = new();
    private readonly DockPanel _root = new();
    private DockPanel _header;
    private readonly List<string> _allColumns;
    private readonly List<string> _numericColumns;

    /// <summary>One Organize rule's editor — shared by the global Filter tab and the per-card tab.</summary>
    private readonly FilterRuleEditor _rules;

    /// <summary>The per-card editor — identical shape, but its edits move this card's own rules.</summary>
    private readonly FilterRuleEditor _cardRules;
    private bool _cardOnly;
    private bool _resizing;
    private double _resizeStartX;
    private double _resizeStartWidth;

    public OrganizePanel(Dataset ds, string? onlyCard) : this(ds)
    {
        // Set before ShowThisCard so BuildTabs takes the single-tab card-only path. The base
        // constructor has already built the normal two tabs, and ShowThisCard replaces them.
        _cardOnly = true;
        // The dock's own title already names it — drop the in-panel header.
        _header.Visibility = Visibility.Collapsed;
        ShowThisCard(onlyCard);
    }

    public OrganizePanel(Dataset ds)
    {
        InteractionTargets.SetArea(this, Model.InteractionArea.Organize);
        _ds = ds;
        _allColumns = ds.ColumnNames.ToList();
        _numericColumns = Enumerable.Range(0, ds.ColumnCount)
            .Where(c => ds.ColumnTypes[c] == StratumColumnType.Double)
            .Select(c => ds.ColumnNames[c]).ToList();

        // The editor pushes every keystroke into the live state — a commit that can't steal what's
        // focused is what lets a live edit save while you're typing.
        _rules = new FilterRuleEditor(ds, _numericColumns,
            onEdit: () => Commit(),
            onStructureChange: () => CommitAndRebuild(),
            commitIfChanged: CommitIfChanged,
            isLoading: () => _loading);
        _cardRules = new FilterRuleEditor(ds, _numericColumns,
            onEdit: () => CommitCard(),
            onStructureChange: () => CommitCardAndRebuild(),
            commitIfChanged: CommitCardIfChanged,
            isLoading: () => _loading);
        // A stored width outside the engine's dock bounds, such as one from a different dock
        // range, is pulled back into range rather than trusted.
        Width = Math.Clamp(Preferences.Load().OrganizeWidth, MinWidthPx, MaxWidthPx);
        Background = new SolidColorBrush(StratumTheme.WindowBackground);
        BorderBrush = new SolidColorBrush(StratumTheme.Separator);
        BorderThickness = new Thickness(1, 0, 0, 0);

        _header = BuildHeader();
        DockPanel.SetDock(_header, Dock.Top);
        _root.Children.Add(_header);
        _root.Children.Add(new Separator { Margin = new Thickness(0) });
        // ^1 is the separator just added; it must be docked Top or it would fill the panel ahead
        // of the tabs.
        var dockedSeparator = _root.Children[^1];
        DockPanel.SetDock(dockedSeparator, Dock.Top);
        _tabs.Margin = new Thickness(0);
        // Added last with no dock set, so the tab control fills whatever the top-docked header and
        // separator leave.
        _root.Children.Add(_tabs);

        var grip = new Border { Width = 6, Background = Brushes.Transparent, Cursor = Cursors.SizeWE };
        WireResizeGrip(grip);
        var outer = new DockPanel();
        DockPanel.SetDock(grip, Dock.Left);
        outer.Children.Add(grip);
        // Added after the left-docked grip so _root takes the remaining width.
        outer.Children.Add(_root);
        Child = outer;

        Reload();
    }

    /// <summary>Title + close, pinned above the two tabs so switching tabs never scrolls the header away.</summary>
    private DockPanel BuildHeader()
    {
        var bar = new DockPanel { Margin = new Thickness(12, 8, 8, 8) };
        var close = new Button { Content = "✕", FontSize = 11 * StratumTheme.InterfaceScale, Padding = new Thickness(6, 2, 6, 2),
            Background = Brushes.Transparent, BorderThickness = new Thickness(0), Cursor = Cursors.Hand, ToolTip = Loc.T("Hide Organize") };
        close.Click += (_, _) => CloseRequested?.Invoke();
        DockPanel.SetDock(close, Dock.Right);
        bar.Children.Add(close);
        bar.Children.Add(new TextBlock
        {
            Text = Loc.T("Organize"),
            FontSize = StratumTheme.HeadlineSize, FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
        });
        return bar;
    }

    public void ReapplyPreferences()
    {
        // Re-clamped on every preferences change, for the same reason as in the constructor.
        Width = Math.Clamp(Preferences.Load().OrganizeWidth, MinWidthPx, MaxWidthPx);
        Background = new SolidColorBrush(StratumTheme.WindowBackground);
        BorderBrush = new SolidColorBrush(StratumTheme.Separator);
        // The header is replaced in its existing slot. DockPanel docks children in order, so the
        // header must stay ahead of the separator and the tabs to remain on top.
        var index = _root.Children.IndexOf(_header);
        if (index >= 0)
        {
            _root.Children.RemoveAt(index);
            _header = BuildHeader();
            DockPanel.SetDock(_header, Dock.Top);
            _root.Children.Insert(index, _header);
        }
        BuildTabs();
    }

    /// <summary>The drag grip's width bounds — the engine's <see cref="EngineConstants.OrganizeDock"/>,
    /// the same ones Rust's panel-width command clamps to (one source for the grip and that clamp).</summary>
    private static double MinWidthPx => EngineConstants.OrganizeDock.Min;
    private static double MaxWidthPx => EngineConstants.OrganizeDock.Max;

    private void WireResizeGrip(Border grip)
    {
        grip.MouseLeftButtonDown += (_, e) =>
        {
            _resizing = true;
            // Measured against the main window, not the grip, because the grip itself moves as the
            // width changes; grip-relative positions would feed back into the drag.
            _resizeStartX = e.GetPosition(Application.Current.MainWindow).X;
            _resizeStartWidth = Width;
            // Capturing the mouse keeps MouseMove and MouseLeftButtonUp arriving even when the
            // pointer leaves the narrow 6px grip mid-drag.
            grip.CaptureMouse();
            e.Handled = true;
        };
        grip.MouseMove += (_, e) =>
        {
            if (!_resizing) return;
            var x = e.GetPosition(Application.Current.MainWindow).X;
            // The grip sits on the panel's left edge, so dragging left widens it. For example, a
            // start width of 300 at x=500 dragged to x=450 gives 300 + (500 − 450) = 350, then
            // clamped to the dock bounds.
            Width = Math.Clamp(_resizeStartWidth + (_resizeStartX - x), MinWidthPx, MaxWidthPx);
            e.Handled = true;
        };
        void EndResize()
        {
            // ReleaseMouseCapture raises LostMouseCapture, which re-enters EndResize. Clearing
            // _resizing first makes that second call return, so the width is saved once per drag.
            if (!_resizing) return;
            _resizing = false;
            grip.ReleaseMouseCapture();
            var prefs = Preferences.Load();
            prefs.OrganizeWidth = Width;
            prefs.Save();
        }
        grip.MouseLeftButtonUp += (_, _) => EndResize();
        // Capture can be lost without a button-up, for example when the window deactivates. That
        // path must still end the drag and save the width.
        grip.LostMouseCapture += (_, _) => EndResize();
    }

    // ---------- state & commit ----------

    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.Never,
    };

    /// <summary>The Rust-owned organize state this panel renders.</summary>
    public sealed class OrganizeState
    {
        public bool enabled { get; set; } = true;
        public List<OrgFilter> filters { get; set; } = new();
        public string compound { get; set; } = "all"; // all | any
        public string action { get; set; } = "exclude"; // keep | exclude
        public List<OrgSort> sort { get; set; } = new();
        public OrgDedup dedup { get; set; } = new();
        public OrgSample sample { get; set; } = new();
    }

    /// <summary>One filter rule — what it reads plus how it's evaluated.</summary>
    public sealed class OrgFilter
    {
        public string id { get; set; } = "";
        public string column { get; set; } = "";
        public bool enabled { get; set; } = true;
        public string op { get; set; } = "in"; // text | regex | in | >= | > | <= | < | between
        public string text { get; set; } = "";
        public List<double> nums { get; set; } = new();
        public string matchMode { get; set; } = "contains"; // contains | startsWith
        public bool caseSensitive { get; set; }
        public bool useRegex { get; set; }
        public List<string> values { get; set; } = new();
        public bool inverted { get; set; }
    }

    public sealed class OrgDedup
    {
        public bool enabled { get; set; }
        public List<string> keyColumns { get; set; } = new();
        public bool keepLast { get; set; }
    }

    public sealed class OrgSample
    {
        public bool enabled { get; set; }
        public string mode { get; set; } = "fraction"; // fraction | count
        public double value { get; set; } = 0.1;
        public ulong seed { get; set; } = 1;
        public string? stratify { get; set; }
    }

    public sealed class OrgSort
    {
        public string column { get; set; } = "";
        public bool ascending { get; set; } = true;
    }

    public void Reload()
    {
        // Every control built during the reload sets its initial value under this flag, so its
        // change handlers do not write back.
        _loading = true;
        try
        {
            // A JSON literal null deserializes to null, so a default state stands in.
            _state = JsonSerializer.Deserialize<OrganizeState>(_ds.GetOrganizeJson(), JsonOpts) ?? new OrganizeState();
            // Each collection can still come back null when the stored JSON carries an explicit
            // null for it. Later code dereferences all four without checks.
            _state.filters ??= new List<OrgFilter>();
            _state.sort ??= new List<OrgSort>();
            _state.dedup ??= new OrgDedup();
            _state.sample ??= new OrgSample();
            // This is the baseline that CommitIfChanged compares against. It is serialized from
            // the normalized state, so a reload alone never counts as a change.
            _lastCommittedJson = JsonSerializer.Serialize(_state, JsonOpts);
            LoadCard();
            BuildTabs();
        }
        catch { /* best-effort */ }
        finally { _loading = false; }
    }

    /// <summary>Write the recipe back and recompute the screen. Saving is enough — opening a panel,
    /// switching its tab, or closing it must never look like an edit and rebuild.</summary>
    private void Commit()
    {
        // Handlers fired while controls are being populated would otherwise write the half-built
        // state to the dataset.
        if (_loading) return;
        try
        {
            var json = JsonSerializer.Serialize(_state, JsonOpts);
            // No-ops when the settled recipe equals what's stored, so it's safe to call over
            // every mid-edit value as well as settled ones.
            _ds.SetOrganize(json);
            // Recorded only after SetOrganize returns. If it throws, the old baseline stays and
            // the next CommitIfChanged retries.
            _lastCommittedJson = json;
        }
        catch { /* best-effort */ }
        RefreshFilterSummary();
        Changed?.Invoke();
    }

    /// <summary>Point the panel at a card and reload its own filter — and, in "card only" mode, open
    /// its Filter tab, which is then the panel's whole body.</summary>
    public void SetCard(string cardId, bool reload = false)
    {
        var newCard = cardId != _cardId;
        // The same card without a reload request is a no-op, so repeated selection events do not
        // rebuild the tabs.
        if (!newCard && !reload) return;
        _cardId = cardId;
        // The previous value is restored rather than cleared, because SetCard can run inside an
        // outer load, and clearing the flag would let that load's remaining control setup commit.
        var wasLoading = _loading;
        _loading = true;
        try
        {
            LoadCard();
            // The panel switches to this card's view only when the selection actually moves to a
            // card that asks for it. A plain reload of the same card keeps whichever view the user
            // chose.
            if (newCard && _card.selectsThisCard) _thisCard = true;
        }
        finally { _loading = wasLoading; }
        RebuildKeepingTab();
    }

    public void ShowThisCard(string cardId)
    {
        _cardId = cardId;
        _thisCard = true;
        LoadCard();
        RebuildKeepingTab();
        ShowFilterTab();
    }

    /// <summary>Rebuild the tabs, restoring whichever tab was open — the panel belongs to ONE card now,
    /// so switching cards must not bounce the user back to the first tab.</summary>
    private void RebuildKeepingTab()
    {
        var tab = _tabs.SelectedIndex;
        BuildTabs();
        if (tab >= 0 && tab < _tabs.Items.Count) _tabs.SelectedIndex = tab;
    }

    private void LoadCard()
    {
        _card = CardFilterApi.Panel(_ds.Handle, _cardId);
        // The "committed" key is the filters' JSON followed by enabled, compound and action as
        // text, for example "[…]Trueallexclude". CommitCardIfChanged must build it the same way or
        // every comparison would differ.
        _lastCommittedCardJson = JsonSerializer.Serialize(_card.filters, JsonOpts)
            + _card.enabled + _card.compound + _card.action;
    }

    /// <summary>Write the SELECTED CARD's own filter. Leaving the fields goes through CommitCardIfChanged,
    /// so opening the tab or switching panes can never look like an edit.</summary>
    private void CommitCard()
    {
        // With no card selected there is nothing to write to.
        if (_loading || _cardId.Length == 0) return;
        CardFilterApi.SetFilter(_ds.Handle, _cardId, _card.enabled, _card.compound, _card.action, _card.filters);
        // Updated after the write so that a later CommitCardIfChanged for the same values is a
        // no-op.
        _lastCommittedCardJson = JsonSerializer.Serialize(_card.filters, JsonOpts)
            + _card.enabled + _card.compound + _card.action;
        // Refresh the card's own filter summary in place too — not only the rows it feeds.
        var panel = CardFilterApi.Panel(_ds.Handle, _cardId);
        // Both targets are null when the tab was built for a card that follows a parent; there is
        // nothing to refresh then.
        if (_cardSummary is not null) _cardSummary.Text = panel.text;
        if (_cardOnTop is not null)
        {
            _cardOnTop.Text = panel.onTop;
            _cardOnTop.Visibility = panel.onTop.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        Changed?.Invoke();
    }
    private TextBlock? _cardSummary;
    private TextBlock? _cardOnTop;

    private void CommitCardIfChanged()
    {
        if (_loading) return;
        var current = JsonSerializer.Serialize(_card.filters, JsonOpts)
            + _card.enabled + _card.compound + _card.action;
        // Leaving a field without changing it produces an identical key, so nothing is written and
        // Changed does not fire.
        if (current == _lastCommittedCardJson) return;
        CommitCard();
    }

    /// <summary>An ADD or REMOVE commits, then reloads, so the tab shows the committed card.</summary>
    private void CommitCardAndRebuild()
    {
        // Committed before the reload, otherwise LoadCard would overwrite the edit with the
        // engine's previous copy.
        CommitCard();
        var wasLoading = _loading;
        _loading = true;
        // The reload runs under _loading because refreshing _card must not look like an edit.
        try { LoadCard(); }
        finally { _loading = wasLoading; }
        RebuildKeepingTab();
    }

    private static TextBlock Note(string text) => new()
    {
        Text = text, TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 0, 0, 6), Foreground = new SolidColorBrush(Color.FromRgb(0x66, 0x66, 0x66)),
    };

    /// <summary>The card-filter tab — the SAME editor as the Filter tab, but its rules are this card's
    /// alone, and it's this card's filter that's enabled, counted, or removed.</summary>
    private UIElement CardFilterTab()
    {
        var stack = new StackPanel { Margin = new Thickness(12, 10, 12, 10) };
        // The Organize/Canvas toggle sits at the top of the card-only pane too — it's the panel's only tab.
        stack.Children.Add(ScopeSwitch());

        // Cleared first so that CommitCard never updates TextBlocks left over from a previous
        // build of this tab.
        _cardSummary = null; _cardOnTop = null;

        stack.Children.Add(new TextBlock { Text = _card.title, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });

        // A WITHOUT card — filterless, or it reads a parent card. Nothing here may act on the chart now.
        if (_card.state == "follows")
        {
            stack.Children.Add(Note(_card.text));
            var show = SmallButton(_card.show);
            show.HorizontalAlignment = HorizontalAlignment.Left;
            // Copied into a local so the click opens the parent that was shown, even if _card is
            // replaced later.
            var parent = _card.parent;
            // In the follows state a parent id is expected; the null-forgiving operator relies on
            // that.
            show.Click += (_, _) => SelectCardRequested?.Invoke(parent!);
            stack.Children.Add(show);
            return stack;
        }

        var filtered = _card.state == "filtered";
        _cardSummary = Note(_card.text);
        stack.Children.Add(_cardSummary);
        _cardOnTop = Note(_card.onTop);
        _cardOnTop.Visibility = _card.onTop.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        stack.Children.Add(_cardOnTop);

        // Enable / Remove belong to a card that HAS a filter. Until its first new rule, this tab IS
        // the affordance that creates one — these would only gray out a panel the user came to use.
        if (filtered)
        {
            var enabled = new CheckBox { Content = Loc.T("Enable Card Filter"), IsChecked = _card.enabled,
                Margin = new Thickness(0, 0, 0, 8), ToolTip = Loc.T("Suspend this card's filter without deleting its rules") };
            enabled.Checked += (_, _) => { if (!_loading) { _card.enabled = true; CommitCardAndRebuild(); } };
            enabled.Unchecked += (_, _) => { if (!_loading) { _card.enabled = false; CommitCardAndRebuild(); } };
            stack.Children.Add(enabled);
        }

        // Rows below are dimmed while this card's filter is off — visible, but non-interactive.
        var body = new StackPanel { Opacity = !filtered || _card.enabled ? 1.0 : 0.5 };
        var head = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
        var add = SmallButton("+");
        add.ToolTip = Loc.T("Add a filter rule to this card");
        add.Click += (_, _) =>
        {
            // A new rule starts on the first column, or on an empty column name when the dataset
            // has none.
            _card.filters.Add(_cardRules.NewRule(_allColumns.FirstOrDefault() ?? ""));
            CommitCardAndRebuild();
        };
        DockPanel.SetDock(add, Dock.Right);
        head.Children.Add(add);

        var action = new ComboBox { MinWidth = 92, Margin = new Thickness(0, 0, 6, 0) };
        action.Items.Add(new ComboBoxItem { Content = Loc.T("Exclude"), Tag = "exclude" });
        action.Items.Add(new ComboBoxItem { Content = Loc.T("Keep"), Tag = "keep" });
        // Any action other than "keep" shows as Exclude, matching the default.
        action.SelectedIndex = _card.action == "keep" ? 1 : 0;
        action.SelectionChanged += (_, _) =>
        {
            if (_loading) return;
            if (action.SelectedItem is ComboBoxItem item) { _card.action = (string)item.Tag!; CommitCard(); }
        };
        DockPanel.SetDock(action, Dock.Left);
        head.Children.Add(action);
        head.Children.Add(new TextBlock { Text = Loc.T("rows matching"), VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 6, 0), Foreground = new SolidColorBrush(Color.FromRgb(0x66, 0x66, 0x66)) });
        DockPanel.SetDock(head.Children[^1], Dock.Left);

        var mode = new ComboBox { MinWidth = 70, Margin = new Thickness(0, 0, 6, 0), HorizontalAlignment = HorizontalAlignment.Left };
        mode.Items.Add(new ComboBoxItem { Content = Loc.T("All"), Tag = "all" });
        mode.Items.Add(new ComboBoxItem { Content = Loc.T("Any"), Tag = "any" });
        mode.SelectedIndex = _card.compound == "any" ? 1 : 0;
        mode.SelectionChanged += (_, _) =>
        {
            if (_loading) return;
            if (mode.SelectedItem is ComboBoxItem item) { _card.compound = (string)item.Tag!; CommitCard(); }
        };
        head.Children.Add(mode);
        body.Children.Add(head);

        if (!filtered)
        {
            body.Children.Add(Caption(Loc.T("No filter on this card")));
            body.Children.Add(Caption(Loc.T("Click + to filter this card only.")));
        }

        for (var i = 0; i < _card.filters.Count; i++)
        {
            // The loop variable is copied so each remove button deletes its own row rather than
            // the final value of i.
            var index = i;
            body.Children.Add(_cardRules.Rule(_card.filters[index], () =>
            {
                _card.filters.RemoveAt(index);
                CommitCardAndRebuild();
            }, showsOperator: true));
        }
        stack.Children.Add(body);

        // Push this card's whole filter up to the dataset — its other copies are exactly what dedup is for.
        // A graph mirrored off another pane is the one card that cannot do either: its rows are that
        // pane's, so the button stays and explains, rather than vanishing with no reason given.
        if (filtered)
        {
            var foot = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
            var copy = SmallButton(Loc.T("Copy to All Cards"));
            // In card-only mode the button is hidden, but it is still wired, so its enabled state
            // and tooltip stay correct if it is shown.
            if (_cardOnly)
            {
                copy.Visibility = Visibility.Collapsed;
            }
            // An empty refusal string means copying is allowed; any text is both the reason and
            // the tooltip.
            copy.IsEnabled = _card.copyRefusal.Length == 0;
            copy.ToolTip = _card.copyRefusal.Length > 0 ? _card.copyRefusal
                : Loc.T("Add this card's rules to the table's filter. The card keeps its own.");
            // Without this, a disabled button would show no tooltip, and the refusal reason would
            // never appear.
            ToolTipService.SetShowOnDisabled(copy, true);
            copy.Click += (_, _) =>
            {
                // A false result means the engine made no change, so nothing is reloaded.
                if (!CardFilterApi.Run(_ds.Handle, _cardId, "copyToAllCards")) return;
                // A full Reload is needed because copying changes the table-wide filter, not only
                // this card.
                Reload();
                Changed?.Invoke();
            };
            DockPanel.SetDock(copy, Dock.Right);
            foot.Children.Add(copy);

            var remove = SmallButton(Loc.T("Remove Filter"));
            remove.HorizontalAlignment = HorizontalAlignment.Left;
            remove.Click += (_, _) =>
            {
                if (!CardFilterApi.Run(_ds.Handle, _cardId, "removeCardFilter")) return;
                // The reload after removal runs under _loading so that resetting controls to the
                // now-empty filter does not commit.
                var was = _loading;
                _loading = true;
                try { LoadCard(); }
                finally { _loading = was; }
                RebuildKeepingTab();
                Changed?.Invoke();
            };
            foot.Children.Add(remove);
            stack.Children.Add(foot);
        }
        return stack;
    }

    /// <summary>Tick the filter row summary — re-read from the engine, never recounted here.</summary>
    private void RefreshFilterSummary()
    {
        if (_filterSummary is null) return;
        // Counts come from the engine after the commit, so the summary reflects the applied recipe
        // rather than the editor's contents.
        _filterSummary.Text = StatsFormat.FilterRowSummary(_ds.FilteredRowCount(), _ds.RowCount, _state.filters.Count);
    }

    private TextBlock? _filterSummary;

    private void CommitIfChanged()
    {
        if (_loading) return;
        // Re-serialize and compare: if the text boxes' typed values already match what we
        // last committed, this Activated came from switching windows, not a real edit.
        var current = JsonSerializer.Serialize(_state, JsonOpts);
        // An identical serialization means nothing was typed since the last commit, so the dataset
        // is not written and Changed does not fire.
        if (current == _lastCommittedJson) return;
        Commit();
    }

    /// <summary>A widget changed — push the state, then rebuild the tab so it reflects the commit.</summary>
    private void CommitAndRebuild()
    {
        Commit();
        // Rebuilding clears the tab items, so the selection is captured first and restored only if
        // that tab still exists.
        var tab = _tabs.SelectedIndex;
        BuildTabs();
        if (tab >= 0 && tab < _tabs.Items.Count) _tabs.SelectedIndex = tab;
    }

    /// <summary>Open on the Filter tab.</summary>
    public void ShowFilterTab()
    {
        for (var i = 0; i < _tabs.Items.Count; i++)
            if (_tabs.Items[i] is TabItem tab && Equals(tab.Header, Loc.T("Filter"))) { _tabs.SelectedIndex = i; return; }
    }

    // ---------- tabs ----------

    private void BuildTabs()
    {
        var wasLoading = _loading;
        // Clearing and repopulating tabs fires SelectionChanged and control events; the flag keeps
        // them from committing.
        _loading = true;
        try
        {
            var prev = _tabs.SelectedIndex;
            _tabs.Items.Clear();
            if (_cardOnly)
            {
                _tabs.Items.Add(new TabItem { Header = Loc.T("Filter"), Content = Scroll(CardFilterTab()) });
                // Card-only mode always has exactly one tab.
                _tabs.SelectedIndex = 0;
                return;
            }
            _tabs.Items.Add(new TabItem { Header = Loc.T("Sort"), Content = Scroll(SortTab()) });
            var filterTab = Hints.WithHint(new TabItem
            {
                Header = Loc.T("Filter"),
                Content = Scroll(_thisCard && _card.IsAvailable ? CardFilterTab() : FilterTab()),
            }, "organize.tabs");
            _tabs.Items.Add(filterTab);
            // Only two tabs exist here, so any earlier index outside 0–1 falls back to Sort.
            _tabs.SelectedIndex = prev is 0 or 1 ? prev : 0;
        }
        finally { _loading = wasLoading; }
    }

    private UIElement SortTab()
    {
        var stack = new StackPanel { Margin = new Thickness(12, 10, 12, 10) };
        var head = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
        // A "+" dropdown of the row keys and the dataset's column NAMES.
        var add = Hints.WithHint(SmallButton(Loc.T("Add Column…")), "organize.sort");
        add.Click += (_, _) => ShowAddSortMenu(add);
        var keys = StratumWin.Native.Dataset.SortRowKeys;
        // Each column and each row key can be a sort level at most once, so once the level count
        // reaches their total the menu would have nothing to offer.
        add.IsEnabled = _state.sort.Count < _allColumns.Count + keys.Count;
        DockPanel.SetDock(add, Dock.Right);
        head.Children.Add(add);
        head.Children.Add(new TextBlock { Text = Loc.T("Sort by:"), FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center });
        stack.Children.Add(head);

        if (_state.sort.Count == 0)
            stack.Children.Add(Caption(Loc.T("No sort applied. Add a column to sort the rows.")));

        for (var i = 0; i < _state.sort.Count; i++)
        {
            // Copied for the same reason as the rule index: each remove button must delete its own
            // level.
            var idx = i;
            var level = _state.sort[idx];
            var row = new DockPanel { Margin = new Thickness(0, 3, 0, 3) };
            var remove = SmallButton("✕");
            remove.ToolTip = Loc.T("Remove this sort level");
            remove.Click += (_, _) => { _state.sort.RemoveAt(idx); CommitAndRebuild(); };
            DockPanel.SetDock(remove, Dock.Right);
            row.Children.Add(remove);

            // Whether this level names a row key, and which titles to use, live on the key.
            var key = keys.FirstOrDefault(k => k.Name == level.column);

            // Order — the key's own titles when the level is a row key.
            var dir = new ComboBox { MinWidth = 110, Margin = new Thickness(6, 0, 6, 0) };
            dir.Items.Add(new ComboBoxItem { Content = key?.Ascending ?? Loc.T("Ascending"), Tag = true });
            dir.Items.Add(new ComboBoxItem { Content = key?.Descending ?? Loc.T("Descending"), Tag = false });
            // Index 0 is ascending and 1 is descending, matching the order the items were added.
            dir.SelectedIndex = level.ascending ? 0 : 1;
            dir.SelectionChanged += (_, _) =>
            {
                if (_loading) return;
                if (dir.SelectedItem is ComboBoxItem item) { level.ascending = (bool)item.Tag!; Commit(); }
            };
            DockPanel.SetDock(dir, Dock.Right);
            row.Children.Add(dir);

            if (key is not null)
            {
                // The key's name is shown, not chosen.
                row.Children.Add(new TextBlock { Text = key.Title, VerticalAlignment = VerticalAlignment.Center });
            }
            else
            {
                var col = ColumnCombo(_allColumns, level.column);
                col.SelectionChanged += (_, _) =>
                {
                    if (_loading) return;
                    if (col.SelectedItem is string s) { level.column = s; Commit(); }
                };
                row.Children.Add(col);
            }
            stack.Children.Add(row);
        }

        return stack;
    }

    /// <summary>The "+" menu: the dataset's column names, minus those already sorted on. Row keys lead.</summary>
    private void ShowAddSortMenu(FrameworkElement anchor)
    {
        // Levels already present are skipped so the same column is never sorted on twice.
        var used = new HashSet<string>(_state.sort.Select(l => l.column));
        var menu = new ContextMenu();
        foreach (var k in StratumWin.Native.Dataset.SortRowKeys.Where(k => !used.Contains(k.Name)))
        {
            var item = new MenuItem { Header = k.Title };
            var n = k.Name;
            item.Click += (_, _) => { _state.sort.Add(new OrgSort { column = n, ascending = true }); CommitAndRebuild(); };
            menu.Items.Add(item);
        }
        var count = menu.Items.Count;
        foreach (var n in _allColumns.Where(n => !used.Contains(n)))
        {
            // A single separator goes in just before the first column, and only when row keys were
            // listed above it.
            if (count > 0 && menu.Items.Count == count) menu.Items.Add(new Separator());
            var item = new MenuItem { Header = n };
            item.Click += (_, _) => { _state.sort.Add(new OrgSort { column = n, ascending = true }); CommitAndRebuild(); };
            menu.Items.Add(item);
        }
        // The menu is never opened empty; a disabled item explains why.
        if (menu.Items.Count == 0)
            menu.Items.Add(new MenuItem { Header = Loc.T("All columns sorted"), IsEnabled = false });
        menu.PlacementTarget = anchor;
        menu.IsOpen = true;
    }

    private UIElement FilterTab()
    {
        var stack = new StackPanel { Margin = new Thickness(12, 10, 12, 10) };
        // The Organize/Canvas toggle at the very top of the filter pane.
        stack.Children.Add(ScopeSwitch());
        var filtered = _ds.FilteredRowCount();

        // Enable row: checkbox on the RIGHT, summary text filling the rest.
        var enableRow = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
        var enable = Hints.WithHint(new CheckBox { Content = Loc.T("Enable Filtering"), IsChecked = _state.enabled,
            VerticalAlignment = VerticalAlignment.Center }, "organize.filterEnable");
        enable.Checked += (_, _) => { if (!_loading) { _state.enabled = true; CommitAndRebuild(); } };
        enable.Unchecked += (_, _) => { if (!_loading) { _state.enabled = false; CommitAndRebuild(); } };
        DockPanel.SetDock(enable, Dock.Right);
        enableRow.Children.Add(enable);
        _filterSummary = new TextBlock
        {
            Text = StatsFormat.FilterRowSummary(filtered, _ds.RowCount, _state.filters.Count),
            Foreground = new SolidColorBrush(Color.FromRgb(0x66, 0x66, 0x66)),
            VerticalAlignment = VerticalAlignment.Center,
        };
        enableRow.Children.Add(_filterSummary);
        stack.Children.Add(enableRow);

        // The boundary Organize shares with the canvas — said once, near the filter it states.
        if (_card.allCardsNote.Length > 0)
            stack.Children.Add(Note(_card.allCardsNote));
        // Its echo on a card that also carries its OWN filter, which that card's tab edits.
        if (_card.ownFilterNote.Length > 0)
            stack.Children.Add(Note(_card.ownFilterNote));

        // Compound picker + "+"
        var body = new StackPanel { Opacity = _state.enabled ? 1.0 : 0.5, IsEnabled = _state.enabled };
        var head = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
        var add = SmallButton("+");
        add.ToolTip = Loc.T("Add a filter rule");
        // New rules start on the first column, or on an empty name when there are no columns.
        add.Click += (_, _) => { _state.filters.Add(_rules.NewRule(_allColumns.FirstOrDefault() ?? "")); CommitAndRebuild(); };
        DockPanel.SetDock(add, Dock.Right);
        head.Children.Add(add);
        // Exclude / Keep select + count: the action is chosen first, all-or-any second,
        // with "rows matching" between them.
        var action = new ComboBox { MinWidth = 92, Margin = new Thickness(0, 0, 6, 0) };
        action.Items.Add(new ComboBoxItem { Content = Loc.T("Exclude"), Tag = "exclude" });
        action.Items.Add(new ComboBoxItem { Content = Loc.T("Keep"), Tag = "keep" });
        // Any stored action other than "keep" is shown as Exclude.
        action.SelectedIndex = _state.action == "keep" ? 1 : 0;
        action.SelectionChanged += (_, _) =>
        {
            if (_loading) return;
            if (action.SelectedItem is ComboBoxItem item) { _state.action = (string)item.Tag!; Commit(); }
        };
        Hints.WithHint(action, "organize.filterAction");
        DockPanel.SetDock(action, Dock.Left);
        head.Children.Add(action);
        head.Children.Add(new TextBlock
        {
            Text = Loc.T("rows matching"), VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 6, 0), Foreground = new SolidColorBrush(Color.FromRgb(0x66, 0x66, 0x66)),
        });
        DockPanel.SetDock(head.Children[^1], Dock.Left);

        var mode = new ComboBox { MinWidth = 70, Margin = new Thickness(0, 0, 6, 0), HorizontalAlignment = HorizontalAlignment.Left };
        mode.Items.Add(new ComboBoxItem { Content = Loc.T("All"), Tag = "all" });
        mode.Items.Add(new ComboBoxItem { Content = Loc.T("Any"), Tag = "any" });
        // Any compound other than "any" is shown as All, the default.
        mode.SelectedIndex = _state.compound == "any" ? 1 : 0;
        mode.SelectionChanged += (_, _) =>
        {
            if (_loading) return;
            if (mode.SelectedItem is ComboBoxItem item) { _state.compound = (string)item.Tag!; Commit(); }
        };
        Hints.WithHint(mode, "organize.compound");
        head.Children.Add(mode);
        body.Children.Add(head);

        if (_state.filters.Count == 0)
        {
            body.Children.Add(Hints.WithHint(Caption(Loc.T("No filters")), "organize.rule"));
            body.Children.Add(Caption(Loc.T("Click + above to add a rule.")));
        }

        for (var i = 0; i < _state.filters.Count; i++)
        {
            var card = FilterRuleCard(i);
            // Rule one carries THE description of a rule — the others would only restate it.
            if (i == 0) Hints.WithHint(card, "organize.rule");
            body.Children.Add(card);
        }

        var clear = SmallButton(Loc.T("Clear All"));
        clear.IsEnabled = _state.filters.Count > 0;
        clear.Margin = new Thickness(0, 6, 0, 0);
        clear.HorizontalAlignment = HorizontalAlignment.Left;
        // Clearing removes every rule but keeps the action, compound and enabled flag.
        clear.Click += (_, _) => { _state.filters.Clear(); CommitAndRebuild(); };
        body.Children.Add(clear);

        stack.Children.Add(body);

        // Part 3 — a SEPARATE control: a hand-picked subset when the stored filter can't say it.
        stack.Children.Add(new Separator { Margin = new Thickness(0, 12, 0, 6) });
        stack.Children.Add(RefineSection());

        return stack;
    }

    private UIElement FilterRuleCard(int index)
    {
        var f = _state.filters[index];
        // The index is fixed when the card is built. That holds because every removal rebuilds the
        // tab.
        return _rules.Rule(f, () => { _state.filters.RemoveAt(index); CommitAndRebuild(); }, showsOperator: true);
    }

    // ---------- helpers ----------

    /// <summary>The sample size as text — a percentage in fraction mode, a row count otherwise.</summary>
    private string SampleValueText()
        => StatsFormat.SampleSizeText(
            _state.sample.mode == "fraction" ? _state.sample.value * 100 : _state.sample.value,
            isPercentMode: _state.sample.mode == "fraction");

    private static ScrollViewer Scroll(UIElement c) => new() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = c };

    internal static TextBlock Caption(string t)
    {
        var tb = StratumTheme.Explanation(t);
        tb.Margin = new Thickness(0, 4, 0, 6);
        return tb;
    }

    internal static Button SmallButton(string text) => new()
    {
        Content = text, FontSize = 12 * Theme.StratumTheme.InterfaceScale, Padding = new Thickness(8, 2, 8, 2), VerticalAlignment = VerticalAlignment.Center,
    };

    internal static ComboBox ColumnCombo(IReadOnlyList<string> columns, string selected)
    {
        var cb = new ComboBox();
        foreach (var c in columns) cb.Items.Add(c);
        // A stored column that no longer exists falls back to the first column, or to no selection
        // when the list is empty. The fallback is only displayed and is not written to the level
        // until the user picks one.
        cb.SelectedItem = columns.Contains(selected) ? selected : (columns.Count > 0 ? columns[0] : null);
        return cb;
    }
}
