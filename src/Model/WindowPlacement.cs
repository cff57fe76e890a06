namespace StratumWin.Model;

/// A window maximized at close would freeze its normal bounds on the full
/// screen, so the next launch would reopen it full-screen.
///
/// Bounds follow the state: a window that is not in its normal state
/// reports its restore bounds, a normal one its own position and size.
public static partial class WindowPlacement
{
    /// <summary>
    /// RestoreBounds covers both maximized and minimized, so a window closed minimized also reopens
    /// at its normal size and place rather than its minimized geometry.
    /// </summary>
    public static System.Windows.Rect Capture(System.Windows.Window w)
        => w.WindowState != System.Windows.WindowState.Normal
            ? w.RestoreBounds
            : new System.Windows.Rect(w.Left, w.Top, w.Width, w.Height);
}
