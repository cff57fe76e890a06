namespace StratumWin.Native;

/// <summary>Actions on one montage tab, from the tab's right-click menu; always that tab's own enabled
/// state because a command is made per tab. True when changed.</summary>
public sealed partial class MontageTabCommands(nint h, string montage, string tab) {
    private readonly nint _h = h;
    private readonly string _montage = montage;

    public string Tab { get; } = tab;

    /// <summary>The tab's position in its montage, read afresh; null when it is not there.</summary>
    public int? Index {
        get {
            var tabs = MontageApi.Tabs(_h, _montage).Tabs;
            for (int i = 0; i < tabs.Count; i++) if (tabs[i].Id == Tab) return i;
            return null;
        }
    }

    /// <summary>
    /// Index is null when the tab cannot be located, and then no move is offered.
    /// </summary>
    public bool CanMoveLeft => Index is { } i && MontageApi.CanMoveTab(_h, _montage, Tab, i - 1);
    public bool CanMoveRight => Index is { } i && MontageApi.CanMoveTab(_h, _montage, Tab, i + 1);
    public bool CanDelete => MontageApi.CanDeleteTab(_h, _montage, Tab);

    /// <summary>
    /// Each action goes back to MontageApi with the stored handle and montage name, so the state
    /// read when the menu opened is never trusted.
    /// </summary>
    public bool MoveLeft() => Index is { } i && MontageApi.MoveTab(_h, _montage, Tab, i - 1);
    public bool MoveRight() => Index is { } i && MontageApi.MoveTab(_h, _montage, Tab, i + 1);
    public bool Delete() => MontageApi.DeleteTab(_h, _montage, Tab);
    public bool Show() => MontageApi.SelectTab(_h, _montage, Tab);
    public bool Rename(string title) => MontageApi.RenameTab(_h, _montage, Tab, title);
    /// <summary>
    /// Adds a tab with no source and an empty title; the string the native call returns is passed
    /// straight back to the caller.
    /// </summary>
    public static string AddEmpty(nint h, string montage, string? prefAspect) =>
        MontageApi.AddTab(h, montage, null, prefAspect, "");
}

/// <summary>
/// One right-click menu row for a montage pane, built by <see cref="MontagePaneCommands"/> and
/// acted on by <see cref="MontagePaneCommands.Pick"/>. The
/// native enums travel as strings so this class stays testable without the bridge loaded.
/// </summary>
/// <param name="Kind"><see cref="MontagePaneCommandKind.Split"/> or <see cref="MontagePaneCommandKind.Move"/>.</param>
/// <param name="Label">The row's menu label.</param>
/// <param name="Edge">The edge an insert lands on: `top`, `bottom`, `left`, or `right`.</param>
/// <param name="Cards">
/// Insertable cards in the requested placement order, each id paired with its native title so a menu
/// can show a label without a second lookup.
/// </param>
public sealed record MontagePaneCommand(MontagePaneCommandKind Kind, string? Label, string? Edge, IReadOnlyList<(string Id, string Title)> Cards) {
    /// <summary>False when there is nothing to insert, so an empty submenu never opens.</summary>
    public bool Enabled => Kind != MontagePaneCommandKind.Split || Cards.Count > 0;
    /// <summary>The pane's tabs in order, for moving a whole tab group.</summary>
    public IReadOnlyList<MontageTabTarget> Tabs { get; init; } = [];
    /// <summary>True when an empty tab can be added.</summary>
    public bool NewTabEnabled { get; init; }
}

/// <summary>Native edge and kind names, owned here so every caller speaks one vocabulary.</summary>
public static class MontagePaneCommands {
    /// <summary>Where a split card goes, in reading order, as native (english label, native name) pairs.</summary>
    public static readonly (string Label, string Edge)[] Splits = [
        ("Split above", "top"), ("Split below", "bottom"), ("Split left", "left"), ("Split right", "right"),
    ];

    /// <summary>Applies a picked row; true when the montage changed and needs its host refreshed.</summary>
    public static bool Pick(nint h, string montage, string pane, MontagePaneCommand row, string? card, string? prefAspect) =>
        row.Kind == MontagePaneCommandKind.Split && row.Edge is { } edge && MontageApi.Insert(h, montage, card, pane, edge, prefAspect);
}
