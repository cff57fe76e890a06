/*
 * Holds one stacked header row, reusing ColumnHeaderBand's helpers: Text breaks at '\n', and the
 * tip shows Full when set, otherwise Text, or nothing when both are empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace StratumWin.Model;

public sealed class ColumnHeaderBandRow
{
    public double RowHeight { get; init; }
    public TextAlignment Align { get; set; }
    public FontFamily Family { get; set; } = new("Segoe UI");
    public double FontSize { get; init; }

    public string Text { get; init; } = "";
    public string Full { get; init; } = "";
    public IReadOnlyList<string> Lines => ColumnHeaderBand.Split(Text);
    public string Tip => ColumnHeaderBand.Tip(Full.Length > 0 ? Full : Text);
}
