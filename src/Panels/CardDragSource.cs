using System.Windows;

namespace StratumWin.Panels;

/// <summary>
/// Where the card now being dragged is sitting.
///
/// The sidebar's list already knows its own rows, so a drag of one of its cards carries nothing
/// more than the id. A card sitting in a montage has no row there: where it stands inside its
/// parent lives in the montage file alone. So a montage that owns the card sets its origin for the
/// drag's lifetime, and every drop target that can hold a dragged card asks it about itself.
/// </summary>
public static partial class CardDrag
{
    /// <summary>
    /// The id of the card being dragged, or null when no card drag is under way.
    /// </summary>
    public static string? CardId { get; private set; }

    /// <summary>
    /// Begin and End bracket one drag; drop targets read CardId and Source only between them, so a
    /// montage calls Begin before the drag starts.
    /// </summary>
    public static void Begin(string cardId, Origin source)
    {
        CardId = cardId;
        Source = source;
    }

    /// <summary>
    /// Source goes back to a sidebar origin rather than staying on the last pane, so a later
    /// sidebar drag never inherits a montage's origin.
    /// </summary>
    public static void End()
    {
        CardId = null;
        Source = new FromSidebar();
    }
}
