using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

public static class SearchableChecklist
{
    /// <summary>
    /// The list is capped at this many rows before it scrolls.
    /// </summary>
    public const int MaxVisibleRows = 14;

    // The names of the visible rows that are not ticked, in list order.
    public static List<string> SelectAllNames(IReadOnlyList<Row> visible) =>
        visible.Where(r => !r.IsOn).Select(r => r.Name).ToList();

    // The names of the visible rows that are ticked, in list order.
    public static List<string> ClearNames(IReadOnlyList<Row> visible) =>
        visible.Where(r => r.IsOn).Select(r => r.Name).ToList();

    public sealed record Row(string Name, string Label, bool IsOn);
}
