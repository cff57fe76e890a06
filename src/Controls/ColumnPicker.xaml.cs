using System;
using System.Windows.Controls.Primitives;

namespace StratumWin.Controls;

/// <summary>
/// A built column picker: its toggle button and the action that refreshes it.
/// </summary>
public sealed class ColumnPickerHandle
{
    public ToggleButton Button { get; }
    public Action Refresh { get; }

    /// <summary>
    /// Takes the button and the refresh action as given.
    /// </summary>
    public ColumnPickerHandle(ToggleButton button, Action refresh)
    {
        Button = button;
        Refresh = refresh;
    }
}
