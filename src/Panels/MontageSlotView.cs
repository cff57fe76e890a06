/*
 * Shows one empty Montage slot and fills it in one of three ways: picking a card from a menu of
 * candidates, dropping a dragged card, or moving a pane from the same montage into it. Each path
 * calls MontageLayoutApi with the panel's handle, id and prefs. On success it asks the panel to
 * rebuild through TreeChanged. Perform reuses the checks in Can, so a drop is held to the same
 * rules as the hover highlight.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/// <summary>One unfilled Montage slot: a dashed affordance with an
/// accessible name, click‑to‑choose, plus the highlighted drop target
/// that fills the slot with a dragged card.</summary>
internal sealed class MontageSlotView : Grid
{
	private readonly MontagePanel _m;
	/// <summary>
	/// Tinted overlay that is visible only while an accepted drag hovers over the slot. DragLeave
	/// and Drop collapse it again.
	/// </summary>
	private readonly Border _band;
	public string Slot
	{
		get;
	}

	public MontageSlotView(MontagePanel m, string slot)
	{
		_m = m;
		Slot = slot;
		Background = Brushes.Transparent;
		AllowDrop = true;
		Children.Add(new Rectangle
		{
			Stroke = new SolidColorBrush(Color.FromRgb(136, 136, 136))
			{
				Opacity = 0.5
			},
			StrokeDashArray = new DoubleCollection { 4, 2.6666666666666666 },
			StrokeThickness = 1.5,
			RadiusX = 8.0,
			RadiusY = 8.0,
			IsHitTestVisible = false
		});
		_band = new Border
		{
			Background = new SolidColorBrush(StratumTheme.SelectionOutline) { Opacity = 0.25 },
			CornerRadius = new CornerRadius(8.0),
			IsHitTestVisible = false,
			Visibility = Visibility.Collapsed
		};
		Children.Add(_band);
		StackPanel prompt = new StackPanel
		{
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center
		};
		prompt.Children.Add(new TextBlock
		{
			Text = Loc.T("Drop a card here"),
			FontSize = StratumTheme.CalloutSize,
			Foreground = StratumTheme.SecondaryText,
			HorizontalAlignment = HorizontalAlignment.Center,
			Margin = new Thickness(0.0, 0.0, 0.0, 8.0)
		});
		prompt.Children.Add(ChooseButton());
		Children.Add(prompt);

		// Right-click menu that removes this slot from the layout. The panel rebuilds only if the
		// removal succeeds.
		ContextMenu = new ContextMenu();
		MenuItem remove = new MenuItem { Header = Loc.T("Remove Slot") };
		remove.Click += delegate
		{
			if (MontageLayoutApi.RemoveSlot(_m.Handle, _m.Id, Slot))
			{
				_m.TreeChanged();
			}
		};
		ContextMenu.Items.Add(remove);
		AutomationProperties.SetName(this, Loc.T("Empty slot"));
		// Can runs again on every DragOver event, so the highlight and the offered effect follow
		// whatever is being dragged at that moment.
		DragOver += delegate(object _, DragEventArgs e)
		{
			e.Handled = true;
			bool num = Can();
			_band.Visibility = ((!num) ? Visibility.Collapsed : Visibility.Visible);
			e.Effects = (num ? DragDropEffects.Move : DragDropEffects.None);
		};
		DragLeave += delegate
		{
			_band.Visibility = Visibility.Collapsed;
		};
		Drop += delegate(object _, DragEventArgs e)
		{
			e.Handled = true;
			_band.Visibility = Visibility.Collapsed;
			if (!Perform())
			{
				e.Effects = DragDropEffects.None;
			}
			else
			{
				e.Effects = DragDropEffects.Move;
				// The rebuild is queued on the dispatcher, so it runs after this Drop handler
				// returns rather than while this view is still handling the event.
				_ = Dispatcher.BeginInvoke(_m.TreeChanged);
			}
		};
	}

	private Button ChooseButton()
	{
		Button choose = new Button
		{
			Content = Loc.T("Choose…"),
			Background = Brushes.Transparent,
			BorderThickness = new Thickness(0.0),
			Padding = new Thickness(8.0, 2.0, 8.0, 2.0),
			HorizontalAlignment = HorizontalAlignment.Center,
			Foreground = new SolidColorBrush(StratumTheme.SelectionOutline),
			Cursor = Cursors.Hand
		};
		// The enabled state is set once from the candidates at construction. The click handler
		// queries the candidates again, so the menu lists them as they are when clicked.
		choose.IsEnabled = Candidates().Count > 0;
		choose.Click += delegate
		{
			ContextMenu contextMenu = new ContextMenu
			{
				PlacementTarget = choose,
				Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom
			};
			foreach (string candidate in Candidates())
			{
				MenuItem menuItem = new MenuItem
				{
					Header = _m.HostWindow.CardTitle(candidate)
				};
				// Each menu item's click handler captures its own card id.
				string chosen = candidate;
				menuItem.Click += delegate
				{
					if (MontageLayoutApi.FillSlot(_m.Handle, _m.Id, chosen, Slot, _m.Prefs))
					{
						_m.TreeChanged();
					}
				};
				contextMenu.Items.Add(menuItem);
			}
			// If the candidates have run out since construction, the menu is not opened at all.
			if (contextMenu.Items.Count > 0)
			{
				contextMenu.IsOpen = true;
			}
		};
		return choose;
	}

	private List<string> Candidates()
	{
		return MontageLayoutApi.SlotCandidates(_m.Handle, _m.Id, Slot, _m.Prefs);
	}

	private bool Can()
	{
		string text = CardDrag.CardId;
		if (text == null)
		{
			return false;
		}
		// A drag that does not come from a pane is treated as a card to place into the slot.
		if (!(CardDrag.Source is CardDrag.FromPane fromPane))
		{
			return MontageLayoutApi.CanFillSlot(_m.Handle, _m.Id, text, Slot, _m.Prefs);
		}
		// Pane drags are only accepted from this same montage. A pane from another montage is
		// rejected.
		if (fromPane.Montage != _m.Id)
		{
			return false;
		}
		return MontageLayoutApi.CanMovePaneIntoSlot(_m.Handle, _m.Id, fromPane.Pane, Slot, _m.Prefs);
	}

	private bool Perform()
	{
		string cardId;
		// The checks and the card id are read again at drop time, so a drop whose drag state no
		// longer passes returns false and Drop reports no effect.
		if (!Can() || (cardId = CardDrag.CardId) == null)
		{
			return false;
		}
		if (!(CardDrag.Source is CardDrag.FromPane fromPane))
		{
			return MontageLayoutApi.FillSlot(_m.Handle, _m.Id, cardId, Slot, _m.Prefs);
		}
		return MontageLayoutApi.MovePaneIntoSlot(_m.Handle, _m.Id, fromPane.Pane, Slot, _m.Prefs);
	}
}
