namespace StratumWin.Native;

/// <summary>Commands on a montage pane's menu.</summary>
public enum MontagePaneCommandKind
{
    /// <summary>
    /// Separator is a menu entry too, with value 2.
    /// </summary>
    Split = 0,
    MoveToTab = 1,
    Separator = 2,
    TakeOut = 3,
    DeleteCard = 4,
}
