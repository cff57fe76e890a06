using System.Collections.Generic;

namespace StratumWin.Native;

/// <summary>
/// The column picker's state (lat-008b): whether the caret is inside a `#` mention, the rows the
/// engine offered, and which is highlighted. Held apart from the window so the navigation is
/// testable on a machine with no display. This module leaves the key's meaning to the menu
/// (lat-008c); it only moves the highlight within the offered rows.
/// </summary>
public sealed class AskColumnPickerModel
{
    // Null while no `#` mention is open.
    public AskColumnPickerNative.MentionResult? Mention { get; private set; }

    public List<AskColumnPickerNative.Entry> Rows { get; private set; } = new();

    public int Highlighted { get; private set; }

    /// <summary>
    /// An open mention with no offered rows counts as closed, so navigation stays inert until the
    /// engine offers something.
    /// </summary>
    public bool IsOpen => Mention is not null && Rows.Count > 0;

    private int? _dismissedAt;

    public void Move(int step)
    {
        if (!IsOpen) return;
        // Clamps rather than wraps: from row 0 a step of -1 stays at 0, and with 3 rows a step of
        // +5 from row 1 lands on 2.
        Highlighted = System.Math.Min(System.Math.Max(0, Highlighted + step), Rows.Count - 1);
    }
}
