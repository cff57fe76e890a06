using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Controls;

/// <summary>Header text for menu items.</summary>
public static class ItemText
{
    /// <summary>Shows <paramref name="text"/> as the header of <paramref name="item"/>, cut with an
    /// ellipsis when the item is too narrow.</summary>
    public static void SetTruncating(HeaderedItemsControl item, string text)
        => item.Header = new TextBlock { Text = text, TextTrimming = TextTrimming.CharacterEllipsis };
}
