namespace StratumWin.Native;

/// <summary>What a press on a chart does.</summary>
public enum PressKind
{
    /// <summary>
    /// Zero means a press does nothing.
    /// </summary>
    Nothing = 0,
    Select = 1,
    Zoom = 2,
}
