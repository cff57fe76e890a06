using System.Windows;
using System.Windows.Controls;
using StratumWin.Cards;
using StratumWin.Cards.Results.Trend;
using StratumWin.Commands;
using StratumWin.Entitlements;
using StratumWin.Graphing;
using StratumWin.Menus;
using StratumWin.Names;
using StratumWin.Native;
using StratumWin.Panes;
using StratumWin.Records;
using StratumWin.Services;
using StratumWin.Services.Dialogs;
using StratumWin.Services.Flow;
using StratumWin.Services.Financial;

namespace StratumWin.Panels;

/// <summary>Series attribute bits.</summary>
internal static class SeriesAttr
{
    /// <summary>
    /// Nine attribute bits, 1 through 256; a set of them says which attributes apply.
    /// </summary>
    public const int Color = 1 << 0;
    public const int Symbol = 1 << 1;
    public const int LineWidth = 1 << 2;
    public const int LineDash = 1 << 3;
    public const int Visible = 1 << 4;
    public const int Opacity = 1 << 5;
    public const int Filled = 1 << 6;
    public const int SymbolSize = 1 << 7;
    /// <summary>
    /// OutlineWidth is the highest bit, 256.
    /// </summary>
    public const int OutlineWidth = 1 << 8;
}
