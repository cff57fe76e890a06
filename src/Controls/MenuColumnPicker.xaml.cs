using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace StratumWin.Controls;

/// <summary>
/// A built menu picker: its toggle button, the list of items it chooses from, and the
/// index of the current choice, whose text is shown on the button.
/// </summary>
public sealed class MenuPickerHandle
{
    private readonly TextBlock _value;
    internal readonly List<string> Items;
    internal int Current;

    public ToggleButton Button { get; }

    internal MenuPickerHandle(ToggleButton button, TextBlock value, List<string> items, int current)
    {
        Button = button;
        _value = value;
        Items = items;
        Current = current;
    }

    public int SelectedIndex => Current;

    /// <summary>Replaces the items and selects <paramref name="selected"/>, clamped to the list; -1 when empty.</summary>
    public void SetItems(IList<string> items, int selected)
    {
        // Items is cleared and refilled in place rather than replaced, since other code may hold
        // the same list.
        Items.Clear();
        Items.AddRange(items);
        // Clamping keeps Current a valid index, for example 7 on a three-item list becomes 2; -1
        // marks an empty list.
        Current = Items.Count == 0 ? -1 : Math.Clamp(selected, 0, Items.Count - 1);
        // The button text must always match Current, so both are set together here and in
        // SetSelected.
        _value.Text = Current >= 0 ? Items[Current] : "";
    }

    /// <summary>Selects <paramref name="selected"/>, clamped to the list; -1 when empty.</summary>
    public void SetSelected(int selected)
    {
        Current = Items.Count == 0 ? -1 : Math.Clamp(selected, 0, Items.Count - 1);
        _value.Text = Current >= 0 ? Items[Current] : "";
    }
}
