/*
 * Builds a tab row that is fully rebuilt from MontageApi.Tabs each time Refresh runs. It has one
 * button per tab and a trailing "new tab" button. That last button adds a tab in two ways: a click
 * opens the layout picker, and a card drag dropped on it adds a tab as well. WireDrop gives any
 * target a hover tint and asks can() on each DragOver. On Drop it calls perform() and, if that
 * succeeds, queues _m.TabsChanged through the dispatcher, which leads back to a rebuilt row.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>
/// One montage's tabs, drawn above its page the way a browser draws its tabs above the page they
/// name, since a montage's tabs switch what the whole page below them shows and belong at its own
/// top. Hidden while the montage is not tabbed.
/// </summary>
internal sealed partial class MontageTabStrip : Border
{
    // The add glyph is U+E710.
    private const string AddGlyph = "\uE710";

    private readonly MontagePanel _m;
    /// <summary>
    /// The row sits in a ScrollViewer with both scroll bars off, so a long set of tabs runs past
    /// the edge instead of wrapping.
    /// </summary>
    private readonly StackPanel _row;

    /// <summary>The tab whose name is being edited, where that flow is open.</summary>
    private string? _renaming;

    public MontageTabStrip(MontagePanel m)
    {
        _m   = m;
        _row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(10, 6, 10, 6),
        };
        BorderBrush = new SolidColorBrush(Theme.StratumTheme.Separator);
        BorderThickness = new Thickness(0, 0, 0, 1);
        Child = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
            VerticalScrollBarVisibility   = ScrollBarVisibility.Disabled,
            Content = _row,
        };
        AutomationProperties.SetName(this, Loc.T("Montage tabs"));
        // The strip starts collapsed and stays hidden until Refresh finds the montage tabbed.
        Visibility = Visibility.Collapsed;
    }

    public void Refresh()
    {
        var state = MontageApi.Tabs(_m.Handle, _m.Id);
        Visibility = state.Tabbed ? Visibility.Visible : Visibility.Collapsed;
        // The old buttons are thrown away on every refresh, so the row always matches the tab list
        // and its selected index.
        _row.Children.Clear();
        if (!state.Tabbed)
        {
            // When tabs are turned off, any rename in progress is dropped so it cannot apply to a
            // tab list that no longer shows.
            _renaming = null;
            return;
        }

        for (int index = 0; index < state.Tabs.Count; index++)
            _row.Children.Add(TabButton(state.Tabs[index], index == state.Selected));
        _row.Children.Add(NewTabButton());
    }

    private FrameworkElement NewTabButton()
    {
        var plus = new Button
        {
            Content = new TextBlock
            {
                Text = AddGlyph,
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 12 * Theme.StratumTheme.InterfaceScale,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
            Width = 26, Height = 24,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            ToolTip = Loc.T("New tab. Drop a card or a pane here to give it a tab of its own."),
            AllowDrop = true,
            VerticalAlignment = VerticalAlignment.Center,
        };
        AutomationProperties.SetName(plus, Loc.T("New Tab"));
        // A click adds a tab with the shape picked in the layout picker. TabsChanged is signalled
        // only when AddTab returns non-null.
        plus.Click += (_, _) => MontageLayoutPicker.Show(plus, _m.Prefs, c =>
        {
            if (MontageLayoutApi.AddTab(_m.Handle, _m.Id, c.Shape, _m.Prefs) != null)
                _m.TabsChanged(structural: true);
        });
        // A pane drag is accepted only when the pane comes from this same montage. Every other
        // origin, the sidebar included, is treated as a card to add as a new tab.
        Func<bool> canDrop = () => CardDrag.CardId != null && CardDrag.Source switch
        {
            CardDrag.FromPane p => p.Montage == _m.Id
                                   && MontageApi.CanMovePaneToNewTab(_m.Handle, _m.Id,
                                          p.Pane, _m.Prefs),
            _ => MontageApi.CanAddTab(_m.Handle, _m.Id, CardDrag.CardId!, _m.Prefs),
        };
        // perform calls canDrop again, so a drop is only carried out if it is still allowed when
        // it lands, not just when DragOver last checked.
        WireDrop(plus,
                 can:     canDrop,
                 perform: () => canDrop() && CardDrag.CardId != null
                     && (CardDrag.Source switch
                     {
                         CardDrag.FromPane p => MontageApi.MovePaneToNewTab(_m.Handle, _m.Id, p.Pane,
                                                    _m.Prefs) != null,
                         _ => MontageApi.AddTab(_m.Handle, _m.Id, CardDrag.CardId!, _m.Prefs) != null,
                     }));
        return plus;
    }

    private static MenuItem Item(string label, bool enabled, Action click)
    {
        var item = new MenuItem { Header = label, IsEnabled = enabled };
        item.Click += (_, _) => click();
        return item;
    }

    /// <summary>
    /// Lets a dragged card land on the target when can says so, tinting the target while a drop
    /// would be accepted, and runs perform on the drop.
    /// </summary>
    private void WireDrop(FrameworkElement target, Func<bool> can, Func<bool> perform)
    {
        Brush? rest = null;
        var band = new SolidColorBrush(Theme.StratumTheme.SelectionOutline) { Opacity = 0.25 };
        void SetBand(bool on)
        {
            // `??=` stores the original background only the first time, because DragOver fires
            // over and over. It is restored and forgotten when the tint turns off. Targets that
            // are neither a Border nor a Control get no tint.
            if (target is Border b) { if (on) { rest ??= b.Background; b.Background = band; } else if (rest != null) { b.Background = rest; rest = null; } }
            else if (target is Control c) { if (on) { rest ??= c.Background; c.Background = band; } else if (rest != null) { c.Background = rest; rest = null; } }
        }
        target.DragOver += (_, e) =>
        {
            // Marking the event handled keeps a drop target further up from overriding the effect
            // set here.
            e.Handled = true;
            bool accept = can();
            SetBand(accept);
            e.Effects = accept ? DragDropEffects.Move : DragDropEffects.None;
        };
        target.DragLeave += (_, _) => SetBand(false);
        target.Drop += (_, e) =>
        {
            e.Handled = true;
            SetBand(false);
            // A refused drop reports None, so the drag source does not treat the card as moved.
            if (!perform()) { e.Effects = DragDropEffects.None; return; }
            e.Effects = DragDropEffects.Move;
            // TabsChanged is queued through the dispatcher, so it runs after this drop handler has
            // returned and not from inside it.
            _ = Dispatcher.BeginInvoke(() => _m.TabsChanged(structural: true));
        };
    }
}
