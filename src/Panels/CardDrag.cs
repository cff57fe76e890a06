namespace StratumWin.Panels;

/// <summary>
/// Describes the source of an in-flight card drag.
/// </summary>
public static partial class CardDrag
{
    /// <summary>
    /// Records who started this in-flight drag.
    /// </summary>
    public abstract record Origin;

    /// <summary>The drag started in the sidebar.</summary>
    public sealed record FromSidebar : Origin;

    /// <summary>
    /// Drag started in pane Pane of layout Montage; as a record, it compares and prints by both
    /// strings.
    /// </summary>
    public sealed record FromPane(string Montage, string Pane) : Origin;

    /// <summary>Where the card being dragged sits; a sidebar origin between drags.</summary>
    public static Origin Source { get; private set; } = new FromSidebar();
}
