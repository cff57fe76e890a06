/*
 * Builds a side inspector panel: a header with a title and a close button sits above a scrolling
 * stack of rows. A settings getter and an edit callback are stored so that row builders can read
 * the current settings object and send each change back as a mutation of it. Helpers pair a label
 * with a control, commit numeric text on focus loss or Enter, and show or hide a color value under
 * a key. The close button does nothing until `_onClose` is assigned.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/// <summary>The Inspector for a selected in-canvas TEXT card: font, size, bold,
/// italic, alignment and color rule (comparison, threshold), each change applied
/// through the shared edit callback.</summary>
internal sealed partial class TextCardInspector : Border
{
    /// <summary>
    /// Returns the current settings object, which may be null.
    /// </summary>
    private readonly Func<JsonObject?> _settings;
    /// <summary>
    /// Edit callback whose first argument mutates the settings object; every call shown here passes
    /// false for the flag.
    /// </summary>
    private readonly Action<Action<JsonObject>, bool> _edit;
    /// <summary>
    /// Row container placed inside the ScrollViewer, so long row lists scroll while the header
    /// stays fixed.
    /// </summary>
    private readonly StackPanel _rows = new() { Margin = new Thickness(12, 4, 12, 12) };

    /// <summary>
    /// Invoked through `?.`, so a click on the close button is a no-op while this is null.
    /// </summary>
    private Action? _onClose;

    public TextCardInspector(Func<JsonObject?> settings, Action<Action<JsonObject>, bool> edit)
    {
        _settings = settings; _edit = edit;
        Width = EngineConstants.ChartInspectorDock.Min;
        Background = new SolidColorBrush(StratumTheme.WindowBackground);
        BorderBrush = new SolidColorBrush(StratumTheme.Separator);
        // Only the left edge gets a border line, separating the panel from the content beside it.
        BorderThickness = new Thickness(1, 0, 0, 0);

        var root = new DockPanel();
        var header = new DockPanel { Margin = new Thickness(12, 8, 8, 8) };
        var close = new Button { Content = "✕", FontSize = StratumTheme.SubheadlineSize,
            Padding = new Thickness(6, 2, 6, 2), Background = Brushes.Transparent,
            BorderThickness = new Thickness(0), ToolTip = Loc.T("Hide Inspector") };
        close.Click += (_, _) => _onClose?.Invoke();
        // The close button is added first and docked right, so the title added after it takes the
        // remaining header width.
        DockPanel.SetDock(close, Dock.Right);
        header.Children.Add(close);
        header.Children.Add(new TextBlock { Text = Loc.T("Format"), FontSize = StratumTheme.HeadlineSize,
            FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center });
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);
        // Added last and undocked, so the ScrollViewer fills all space below the top-docked
        // header.
        root.Children.Add(new ScrollViewer { Content = _rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

        Child = root;
    }

    private static FrameworkElement Row(string label, UIElement control)
    {
        var row = new DockPanel { Margin = new Thickness(0, 4, 0, 4) };
        // The label docks left and the control, added last, fills the rest of the row.
        var l = StratumControlBar.FormLabel(Loc.T(label)); DockPanel.SetDock(l, Dock.Left);
        row.Children.Add(l);
        row.Children.Add(control);
        return row;
    }

    private static TextBox NumberBox(double value, double lower, double upper, Action<double> write)
    {
        var box = new TextBox { Text = StatsFormat.FieldTextExact(value), Width = 72,
            TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
        // The captured `value` is overwritten on each successful commit, so later commits pass the
        // latest committed number as the previous value.
        void Commit()
        {
            // A null result writes nothing and leaves the stored value unchanged.
            var n = StatsFormat.CommittedDraft(box.Text, value, lower, upper);
            if (n.HasValue) { value = n.Value; write(n.Value); }
        }
        box.LostKeyboardFocus += (_, _) => Commit();
        // Enter commits without waiting for focus to leave; losing focus also commits.
        box.KeyDown += (_, e) => { if (e.Key == Key.Enter) Commit(); };
        return box;
    }

    // MARK: Optional color

    private static Color ColorOf(JsonObject? c, Color fallback) => c == null ? fallback : Color.FromArgb(
        (byte)Math.Round((c["a"]?.GetValue<double>() ?? 1) * 255),
        (byte)Math.Round((c["r"]?.GetValue<double>() ?? 0) * 255),
        (byte)Math.Round((c["g"]?.GetValue<double>() ?? 0) * 255),
        (byte)Math.Round((c["b"]?.GetValue<double>() ?? 0) * 255));

    private static Button ColorButton(Color current, Action<Color> pick)
    {
        var b = new Button
        {
            Content = new Border { Width = 28, Height = 16, Background = new SolidColorBrush(current),
                BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) },
            Padding = new Thickness(3), HorizontalAlignment = HorizontalAlignment.Left
        };
        b.Click += (_, _) =>
        {
            // With StaysOpen false, a click outside the popup closes it.
            var pop = new OwnedPopup { PlacementTarget = b, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom, StaysOpen = false, AllowsTransparency = true };
            pop.Child = new Border
            {
                Background = Brushes.White, BorderBrush = new SolidColorBrush(StratumTheme.Separator),
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6), Padding = new Thickness(6),
                Child = ColorChooser.Build(c => { pop.IsOpen = false; pick(c); })
            };
            pop.IsOpen = true;
        };
        return b;
    }

    private UIElement OptionalColor(JsonObject s, string key, string toggleLabel, Func<JsonObject, JsonNode?> start)
    {
        var existing = s[key] as JsonObject;
        var box = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        // The chip is checked when the key is absent: turning it on removes the key, and turning
        // it off writes `start(x)` as the initial value.
        box.Children.Add(StratumControlBar.ChipCheck(toggleLabel, existing == null, on =>
            _edit(x => { if (on) x.Remove(key); else x[key] = start(x); }, false)));
        if (existing != null)
        {
            // Channels missing from the stored object default to 0 and alpha to 1, so {"r":1}
            // reads as opaque red (255, 255, 0, 0 in ARGB).
            var pick = ColorButton(ColorOf(existing, Drawn(255)), c =>
                _edit(x => x[key] = Rgba(c), false));
            pick.Margin = new Thickness(8, 0, 0, 0);
            box.Children.Add(pick);
        }
        return box;
    }
}
