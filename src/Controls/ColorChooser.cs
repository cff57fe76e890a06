using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

// The swatch colours: the engine palette followed by five grayscale swatches.
public static partial class ColorChooser
{
    public static IEnumerable<Color> SwatchColors()
    {
        foreach (EngineConstants.Rgba c in EngineConstants.Palette)
        {
            // Palette channels are fractions scaled to bytes and rounded, so 0.5 becomes 128
            // rather than truncating to 127.
            yield return Color.FromArgb(
                (byte)System.Math.Round(c.A * 255),
                (byte)System.Math.Round(c.R * 255),
                (byte)System.Math.Round(c.G * 255),
                (byte)System.Math.Round(c.B * 255));
        }
        for (int i = 0; i <= 4; i++)                    // five grayscale swatches
        {
            // Integer division spreads the five steps evenly: i = 0..4 gives 0, 63, 127, 191, 255.
            byte v = (byte)(i * 255 / 4);
            yield return Color.FromRgb(v, v, v);
        }
    }

    /// <summary>The colour as "#RRGGBB", the form <see cref="TryParseHex"/> reads.</summary>
    public static string Hex(Color c) => $"#{c.R:X2}{c.G:X2}{c.B:X2}";

    /// <summary>Reads "#RRGGBB" (the "#" optional, surrounding spaces allowed) as an opaque colour.</summary>
    public static bool TryParseHex(string text, out Color color)
    {
        color = default;
        var hex = (text ?? "").Trim().TrimStart('#');
        if (hex.Length != 6
            || !int.TryParse(hex, System.Globalization.NumberStyles.AllowHexSpecifier,
                System.Globalization.CultureInfo.InvariantCulture, out int rgb))
            return false;
        color = Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        return true;
    }

    // A complete picker: the swatch grid, then an inline hex field. Enter with a valid hex
    // applies it. Callers own the placement — this returns plain content for a popup or a
    // dialog to host.
    public static StackPanel Build(System.Action<Color> pick)
    {
        // The fixed width wraps the grid at eight swatches per row: each takes 22px plus 2px
        // margin on both sides, 26px, and 8 x 26 = 208 fits in 210.
        var grid = new WrapPanel { Width = 210 };   // 8 x (22px + 2 margin * 2) swatches
        foreach (Color color in SwatchColors())
        {
            var btn = new Button
            {
                Width = 22, Height = 18, Margin = new Thickness(2),
                Background = new SolidColorBrush(color),
                BorderBrush = new SolidColorBrush(StratumTheme.Separator),
                BorderThickness = new Thickness(1),
                Cursor = System.Windows.Input.Cursors.Hand,
            };
            // The colour is copied into a local so each button's handler keeps its own swatch.
            var captured = color;
            btn.Click += (_, _) => pick(captured);
            grid.Children.Add(btn);
        }

        var hex = new TextBox
        {
            Width = 90, Margin = new Thickness(2, 6, 2, 2),
            ToolTip = "#RRGGBB", HorizontalAlignment = HorizontalAlignment.Left,
        };
        hex.KeyDown += (_, e) =>
        {
            // Only Enter with text that parses commits; invalid text is left in the field and
            // nothing is picked.
            if (e.Key == System.Windows.Input.Key.Enter && TryParseHex(hex.Text, out Color c))
            {
                pick(c);
            }
        };

        // Slightly wider than the grid so the hex field and the swatches line up inside the popup
        // padding.
        return new StackPanel { Width = 214, Children = { grid, hex } };
    }

    // A "color well": a small swatch button that opens the picker in a styled popup (white
    // card, hairline border, 6px rounding). When `startsAuto` is set and `automatic` is given,
    // the chip starts in the automatic colour with the white "A" mark. Choosing any colour
    // clears the mark and calls `changed`; the "Auto" button (shown when both `automatic` and
    // `onAuto` are given) restores it and calls `onAuto`.
    public static Button Well(Color initial, System.Action<Color> changed,
        Color? automatic = null, System.Action? onAuto = null, bool startsAuto = false)
    {
        // The chip shows the automatic colour only when both startsAuto and automatic are given;
        // otherwise it shows initial.
        var chip = new Border
        {
            Width = 28, Height = 16, CornerRadius = new CornerRadius(3),
            BorderBrush = new SolidColorBrush(StratumTheme.Separator), BorderThickness = new Thickness(1),
            Background = new SolidColorBrush(startsAuto && automatic is Color a ? a : initial),
        };
        // The mark's visibility follows startsAuto alone, so with startsAuto set and no automatic
        // the "A" sits over initial.
        var autoMark = new TextBlock
        {
            Text = "A", FontSize = 9, Foreground = Brushes.White, FontWeight = FontWeights.Bold,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            Visibility = startsAuto ? Visibility.Visible : Visibility.Collapsed,
        };
        chip.Child = autoMark;
        var btn = new Button { Content = chip, Padding = new Thickness(3), Cursor = System.Windows.Input.Cursors.Hand,
            HorizontalAlignment = HorizontalAlignment.Left };
        btn.Click += (_, _) =>
        {
            // A fresh popup and picker are built on every click; StaysOpen false closes it when
            // focus leaves.
            var pop = new OwnedPopup
            {
                PlacementTarget = btn, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                StaysOpen = false, AllowsTransparency = true,
            };
            var panel = new StackPanel();
            if (automatic is Color auto)
            {
                // Without onAuto there is nothing to notify, so no Auto button is offered even
                // when automatic is set.
                if (onAuto is not null)
                {
                    var autoBtn = new Button
                    {
                        Content = Loc.T("Auto"),
                        Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2),
                        HorizontalAlignment = HorizontalAlignment.Left,
                    };
                    autoBtn.Click += (_, _) =>
                    {
                        // The chip and mark are updated before onAuto runs, and the popup closes
                        // last.
                        chip.Background = new SolidColorBrush(auto);
                        autoMark.Visibility = Visibility.Visible;
                        onAuto();
                        pop.IsOpen = false;
                    };
                    panel.Children.Add(autoBtn);
                }
            }

            // Any pick clears the automatic mark before changed is called, then closes the popup.
            panel.Children.Add(Build(c =>
            {
                chip.Background = new SolidColorBrush(c);
                autoMark.Visibility = Visibility.Collapsed;
                changed(c);
                pop.IsOpen = false;
            }));
            pop.Child = new Border
            {
                Background = Brushes.White, BorderBrush = new SolidColorBrush(StratumTheme.Separator),
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
                Padding = new Thickness(6), Child = panel,
            };
            // AllowsTransparency lets the rounded white card's corners show without a square
            // backing.
            pop.IsOpen = true;
        };
        return btn;
    }
}
