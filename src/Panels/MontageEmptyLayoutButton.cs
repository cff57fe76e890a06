using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>The "choose a layout" affordance, which opens the
/// <see cref="MontageLayoutPicker"/> and applies the chosen shape.</summary>
internal static class MontageEmptyLayoutButton
{
	public static Button Build(MontagePanel m)
	{
		Button button = new Button
		{
			Content = Loc.T("Choose a Layout…"),
			HorizontalAlignment = HorizontalAlignment.Center,
			Padding = new Thickness(12.0, 4.0, 12.0, 4.0),
			Margin = new Thickness(0.0, 12.0, 0.0, 0.0)
		};
		button.Click += delegate
		{
			MontageLayoutPicker.Show(button, m.Prefs, delegate(MontageLayoutChoice c)
			{
				// Passing null applies the shape to the Montage's empty area; the tree is
				// refreshed only when the layout call reports success.
				if (MontageLayoutApi.ApplyLayout(m.Handle, m.Id, null, c.Shape, m.Prefs))
				{
					m.TreeChanged();
				}
			});
		};
		return button;
	}
}
