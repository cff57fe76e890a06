using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace StratumWin.Native
{
    /// <summary>
    /// What the grid hands back after a row click: which rows are marked, whether every
    /// ordinary row is, how many changed, and the label the click produced or removed.
    /// </summary>
    public sealed record RowMarkReply(
        IReadOnlyList<int> Rows,
        bool AllMarked,
        int Changed,
        [Optional] PlacedLabel Label,
        int Selected = 0)
    {
        /// <summary>
        /// Shared empty reply: no rows, not all marked, nothing changed, no label, and Selected
        /// left at its default of zero.
        /// </summary>
        public static readonly RowMarkReply None = new(System.Array.Empty<int>(), false, 0, null);
    }
}
