using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Win32;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;
using StratumWin.Onboarding;

namespace StratumWin {
public partial class MainWindow : Window, IMontageHost {
    /// <summary>The currently-chosen export: the report's text (by index), the content to chart (single
    /// table or named sections), its title, and an optional subtitle line.</summary>
    private sealed partial record ReportExport(Func<int, string> TextExporter, ReportTable? Table,
        List<(string Title, ReportTable Table)>? Sections, string AutoTitle, string? Subtitle = null);
	}
	/// <summary>
	/// Renames a card or montage tab. The caller reads TabName only after ShowDialog returns true;
	/// a cancelled dialog leaves DialogResult false.
	/// </summary>
	sealed class RenameTabDialog : Window {
		private readonly TextBox _name;
		public string TabName => _name.Text;
		/// <summary>The tab's name above a field holding its title (its name while it has none), with
		/// Cancel and OK.</summary>
		public RenameTabDialog(string title, string name) {
			Title = Loc.T("Rename Tab");
			Width = 360;
			SizeToContent = SizeToContent.Height;
			ResizeMode = ResizeMode.NoResize;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			ShowInTaskbar = false;
			_name = new TextBox { Text = title.Length > 0 ? title : name, Margin = new Thickness(0, 4, 0, 0) };
			var cancel = new Button { Content = Loc.T("Cancel"), MinWidth = 80, IsCancel = true, Margin = new Thickness(0, 0, 8, 0) };
			var ok = new Button { Content = Loc.T("OK"), MinWidth = 80, IsDefault = true };
			ok.Click += (_, _) => Ok();
			Content = new StackPanel {
				Margin = new Thickness(16),
				Children = {
					new TextBlock { Text = name },
					_name,
					new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
						Margin = new Thickness(0, 12, 0, 0), Children = { cancel, ok } },
				},
			};
			Loaded += OnLoaded;
		}
		/// <summary>
		/// Setting DialogResult closes the window and makes ShowDialog return true.
		/// </summary>
		private void Ok() { DialogResult = true; }
		/// <summary>
		/// Selecting all the text lets typing replace the current name outright.
		/// </summary>
		private void OnLoaded(object s, RoutedEventArgs e) {
			_name.Focus();
			_name.SelectAll();
		}
	}
}
