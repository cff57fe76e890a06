/*
 * Nine series-attribute bits, 0 to 8, combined with OR; e.g. Color | Symbol is 1 + 2 = 3, and each
 * attribute is tested with attrs & SeriesAttr.X.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>Series attribute bits.</summary>
internal static class SeriesAttr
{
    public const int Color = 1 << 0;
    public const int Symbol = 1 << 1;
    public const int LineWidth = 1 << 2;
    public const int LineDash = 1 << 3;
    public const int Visible = 1 << 4;
    public const int Opacity = 1 << 5;
    public const int Filled = 1 << 6;
    public const int SymbolSize = 1 << 7;
    public const int OutlineWidth = 1 << 8;
}
