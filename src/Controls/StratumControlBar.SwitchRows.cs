using System;
using System.Windows;
using System.Windows.Controls;
using static StratumWin.Theme.StratumTheme;

namespace StratumWin.Controls
{
    public sealed partial class StratumControlBar
    {
        /// <summary>A switch row inside a popover: a check with its label and the help as its tooltip,
        /// and the help written under it when <paramref name="includeDescription"/> is set.</summary>
        public static UIElement PopoverRow(string label, string help, bool isOn,
            Action<bool> onChecked, Action<bool> onUnchecked, bool includeDescription = true)
        {
            var check = new CheckBox
            {
                Content = label,
                IsChecked = isOn,
                FontSize = BodySize,
                Margin = new Thickness(0, 2, 0, 2),
                ToolTip = string.IsNullOrEmpty(help) ? null : help,
            };
            check.Checked += (_, _) => onChecked(true);
            check.Unchecked += (_, _) => onUnchecked(false);
            if (!includeDescription || string.IsNullOrEmpty(help)) return check;
            var row = new StackPanel();
            row.Children.Add(check);
            var blurb = Explanation(help);
            blurb.Margin = new Thickness(20, 0, 0, 4);
            blurb.MaxWidth = 240 * InterfaceScale;
            row.Children.Add(blurb);
            return row;
        }
    }
}
