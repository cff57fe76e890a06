namespace StratumWin.Native;

/// <summary>
/// The pane geometry of one montage tab read from the engine, mirroring getMTGLayout: each live
/// pane's rectangle, the split dividers laid between the tiles, and the pane-letter row's slots.
/// </summary>
public sealed record MontageLayoutInfo(IReadOnlyList<MontagePane> Panes, IReadOnlyList<MontageDivider> Dividers,
    bool Letters)
{
    /// <summary>Nothing to lay out: no cameras, or no shape yet.</summary>
    public static readonly MontageLayoutInfo Empty = new(Array.Empty<MontagePane>(), Array.Empty<MontageDivider>(),
        false);

    /// <summary>The pane-letter row's slots (letterBarLayout_()).</summary>
    public IReadOnlyList<MontageSlot> Slots { get; init; } = Array.Empty<MontageSlot>();

    /// <summary>True when the tab holds no panes or letter slots.</summary>
    public bool IsEmpty => Panes.Count == 0 && Slots.Count == 0;
}

/// <summary>One live pane's rectangle in canvas pixels, with its letter.</summary>
public sealed record MontagePane(string Pane, string Card, double X, double Y, double Width, double Height,
    string Letter);

/// <summary>One split divider: a strip between panes, stretching across the other axis.</summary>
public sealed record MontageDivider(string Split, bool Horizontal, double X, double Y, double Width, double Height);

/// <summary>One letter-row slot: its rectangle and pane designator (or the empty glyph).</summary>
public sealed record MontageSlot(string Slot, double X, double Y, double Width, double Height);
