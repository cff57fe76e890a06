using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace StratumWin.Controls;

/// <summary>
/// A popup that registers itself while open, so that <see cref="CloseWithin"/> can close every
/// popup anchored beneath an owner after a restore (undo/redo) cancels gestures — leaving no
/// popup to swallow pointer or key input meant for the window.
/// </summary>
public sealed class OwnedPopup : Popup
{
    // Popups currently open in THIS process; Closed removes the entry.
    private static readonly HashSet<OwnedPopup> s_open = new();

    public OwnedPopup()
    {
        // Registration follows the real Opened and Closed events, so the set only holds popups
        // that are open right now.
        Opened += (_, _) => s_open.Add(this);
        Closed += (_, _) => s_open.Remove(this);
    }

    /// <summary>
    /// Close every open popup anchored beneath <paramref name="owner"/>. Called after a restore
    /// cancels gestures (document Undo/Redo) so no popup survives to swallow the input that
    /// would have failed its cancellation.
    /// </summary>
    public static int CloseWithin(DependencyObject owner)
    {
        int closed = 0;
        // Closing raises Closed, which removes the popup from s_open while the loop runs, so the
        // loop walks a copy.
        foreach (var popup in s_open.ToArray())   // snapshot: IsOpen=false mutates the source
        {
            if (IsAnchoredWithin(popup, owner))
            {
                popup.IsOpen = false;
                closed++;
            }
        }
        return closed;
    }

    /// <summary>
    /// Whether walking this popup's anchor chain lands under <paramref name="owner"/>. Jumps
    /// through parent popups' placement targets, otherwise follows logical parents, falling
    /// back to visual parents where there is no logical one.
    /// </summary>
    private static bool IsAnchoredWithin(Popup popup, DependencyObject owner)
    {
        DependencyObject? node = popup.PlacementTarget;
        // The hop cap stops the walk if a placement or parent chain loops back on itself; a walk
        // that hits the cap counts as not anchored.
        for (int hops = 0; node != null && hops < 4096; hops++)
        {
            // The walk starts at the placement target, so a popup with no target is never matched.
            if (ReferenceEquals(node, owner)) return true;
            // A popup anchored to a menu item hangs off the menu's popup, not the window tree;
            // jump through that parent popup's own PlacementTarget.
            if (node is Popup parentPopup && parentPopup.PlacementTarget != null)
            {
                node = parentPopup.PlacementTarget;
                continue;
            }
            if (System.Windows.LogicalTreeHelper.GetParent(node) is { } logical)
            {
                node = logical;
            }
            else
            {
                // Only Visual and Visual3D have visual parents; any other node without a logical
                // parent ends the walk.
                node = (node is Visual || node is System.Windows.Media.Media3D.Visual3D)
                    ? VisualTreeHelper.GetParent(node) : null;
            }
        }
        return false;
    }
}
