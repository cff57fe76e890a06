using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StratumWin.Panels;

/// <summary>
/// The card's shared commands at the head of its context menus. Each item raises a routed command
/// from the card's own element, so it reaches the window, which binds the commands to its card
/// actions (copy, export, explain); where nothing binds them the items stay disabled.
/// </summary>
public static class CardMenu
{
    /// <summary>Copy the card.</summary>
    public static readonly RoutedCommand Copy = new(nameof(Copy), typeof(CardMenu));

    /// <summary>Export the card.</summary>
    public static readonly RoutedCommand Export = new(nameof(Export), typeof(CardMenu));

    /// <summary>Explain the card's analysis.</summary>
    public static readonly RoutedCommand Explain = new(nameof(Explain), typeof(CardMenu));

    /// <summary>Add the card's commands to the menu, routed from <paramref name="source"/>.</summary>
    public static void AddCardActions(ContextMenu menu, FrameworkElement source)
    {
        menu.Items.Add(new MenuItem { Header = Loc.T("Copy"), Command = Copy, CommandTarget = source });
        menu.Items.Add(new MenuItem { Header = Loc.T("Export…"), Command = Export, CommandTarget = source });
        menu.Items.Add(new MenuItem { Header = Loc.T("Explain This Card"), Command = Explain, CommandTarget = source });
    }
}
