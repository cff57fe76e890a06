/*
 * Holds one column header's display values: a title, a label, stacked rows, and their size and
 * font settings. Label text breaks into lines at each '\n'.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace StratumWin.Model;

public sealed class ColumnHeaderBand
{
    public Visibility LabelVisibility { get; set; } = Visibility.Collapsed;
    public IReadOnlyList<ColumnHeaderBandRow> Rows { get; set; } = System.Array.Empty<ColumnHeaderBandRow>();
    public double RowHeight { get; init; }
    public double LabelHeight { get; init; }
    public TextAlignment Align { get; set; }
    public FontFamily Family { get; set; } = new("Segoe UI");
    public double FontSize { get; init; }

    public string TitleTip => Tip(Title);
    /// <summary>
    /// Uses LabelFull when it is non-empty, otherwise Label.
    /// </summary>
    public string LabelTip => Tip(LabelFull.Length > 0 ? LabelFull : Label);

    public IReadOnlyList<string> LabelLines => Split(Label);

    /// <summary>
    /// An empty or null string becomes null, so no tooltip is shown.
    /// </summary>
    internal static string? Tip(string s) => string.IsNullOrEmpty(s) ? null : s;
    internal static IReadOnlyList<string> Split(string s) => s.Split('\n');

    public string Title { get; init; } = "";
    public string Label { get; init; } = "";
    public string LabelFull { get; init; } = "";
}
