/*
 * Supplies building blocks for trial banners. These are the banner kinds, a per-window state, a
 * sentence stating the days left, a two-column row layout, a purchase button and a muted status
 * label. The state holds a pinned kind with its day count, sent and after-save flags, and the set
 * of closed kinds. NoteSaved marks the after-save banner once the licence manager offers the email
 * step after a first save.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using A;
using StratumWin.Model;
using StratumWin.Storage;
using StratumWin.Theme;

namespace StratumWin.Licensing;

public static class TrialBanners
{
	public enum Kind
	{
		Unreachable,
		ProvisionalEnding,
		AddressInUse,
		AddressNotAccepted,
		EndingSoon,
		AfterSave
	}

	public sealed class BannerState
	{
		public Kind? Pinned;

		public int PinnedDays;

		public bool Sent;

		public bool AfterSaveShown;

		public readonly HashSet<Kind> Closed = new HashSet<Kind>();
	}

	public static void NoteSaved(LicenseManager m, BannerState state)
	{
		// The flag only moves from false to true, so repeated saves leave it set.
		if (!state.AfterSaveShown && m.OffersEmailAfterFirstSave)
		{
			state.AfterSaveShown = true;
		}
	}

	public static string EndsSentence(int days)
	{
		// Zero or negative days use the ending text and one day uses its own singular text. Larger
		// counts are filled in with invariant digits, so 5 becomes "5".
		if (days <= 0)
		{
			return Loc.T(ie.valnenex.gc());
		}
		if (days == 1)
		{
			return Loc.T(ie.valnenex.gD());
		}
		return Loc.Fill(ie.valnenex.gd(), days.ToString(CultureInfo.InvariantCulture));
	}

	private static Grid Row(out TextBlock text, out StackPanel actions)
	{
		Grid grid = new Grid();
		// The first column takes the remaining width and the second sizes to its buttons, so long
		// text wraps instead of squeezing the actions.
		grid.ColumnDefinitions.Add(new ColumnDefinition());
		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = GridLength.Auto
		});
		// Font size follows the interface scale, for example 13 × 1.5 = 19.5 at a scale of 1.5.
		text = new TextBlock
		{
			FontSize = 13.0 * StratumTheme.InterfaceScale,
			TextWrapping = TextWrapping.Wrap,
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness(0.0, 0.0, 12.0, 0.0)
		};
		actions = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			VerticalAlignment = VerticalAlignment.Center
		};
		Grid.SetColumn(text, 0);
		Grid.SetColumn(actions, 1);
		grid.Children.Add(text);
		grid.Children.Add(actions);
		return grid;
	}

	private static Button ActionButton(LicenseManager m, Window owner, string label = "Buy Stratum…", PurchaseBilling billing = PurchaseBilling.Inferred, CheckoutIntent[]? intents = null)
	{
		Button button = global::A.r.B(label);
		button.Margin = new Thickness(8.0, 0.0, 0.0, 0.0);
		// Without explicit intents, the dialog offers both the standard and the pro purchase.
		CheckoutIntent[] chosen = ((intents == null) ? new CheckoutIntent[2]
		{
			CheckoutIntent.NewStandard,
			CheckoutIntent.NewPro
		} : intents);
		button.Click += delegate
		{
			// Each click opens a new modal dialog owned by the given window.
			new PurchaseOptionsDialog(m, m.AccountEmail, chosen, billing)
			{
				Owner = owner
			}.ShowDialog();
		};
		return button;
	}

	private static TextBlock Status()
	{
		return new TextBlock
		{
			Text = Loc.T(ie.valnenex.gj()),
			Foreground = global::A.r.dzb,
			VerticalAlignment = VerticalAlignment.Center
		};
	}
}
