/*
 * Builds a fixed-width modal dialog in code, with a stepper for how many components to add, a name
 * prefix and a standardized-scores box. Whenever the count or the prefix changes, it recomputes
 * which prefix-and-number names already exist in the table and shows them as a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls
{
    /// <summary>Add-components dialog: how many principal-component score columns to add, their name
    /// prefix and whether the scores are standardized; warns when such names already exist.</summary>
    public sealed partial class AddPrincipalComponentsDialog : Window
    {
        /// <summary>Offers 1 to <paramref name="maxComponents"/>, starting at the count the analysis
        /// extracted.</summary>
        public AddPrincipalComponentsDialog(int maxComponents, int kernelExtracted, Dataset table)
        {
            Title = Loc.T("Add Components");
            Width = 380;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            // The table's column names are copied once when the dialog opens, so the warning
            // checks against that snapshot. HashSet's default comparer is case-sensitive, so "pc1"
            // does not clash with "PC1".
            _existing = new HashSet<string>(table.ColumnNames);

            var countRow = new StackPanel { Orientation = Orientation.Horizontal };
            // The starting count is kept within 1 to max. For example, extracted 7 with max 5
            // starts at 5, and extracted 0 starts at 1. A max of 0 still allows a start of 1.
            _count = new CountStepper(Math.Clamp(kernelExtracted, 1, Math.Max(1, maxComponents)), 1, () => maxComponents);
            // Both stepping and a typed, submitted value refresh the warning.
            _count.Stepped += UpdateWarning;
            _count.Submitted += UpdateWarning;
            _count.AddTo(countRow);
            _prefix = new TextBox { Text = "PC", Width = 120, HorizontalAlignment = HorizontalAlignment.Left };
            _prefix.TextChanged += PrefixChanged;
            _standardized = new CheckBox { Content = Loc.T("Standardized Scores"), Margin = new Thickness(0, 8, 0, 0) };
            _warn = new TextBlock { Foreground = DataDialogUi.Orange, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };

            var body = DataDialogUi.Body();
            body.Children.Add(DataDialogUi.Header("Add Components"));
            body.Children.Add(Row("Components:", countRow));
            body.Children.Add(Row("Name prefix:", _prefix));
            body.Children.Add(_standardized);
            body.Children.Add(_warn);
            body.Children.Add(DataDialogUi.Buttons(this, "Add", Confirm, out _));
            Content = body;
            // Runs once at build time, so a clash with the default prefix and count shows before
            // any edit.
            UpdateWarning();
            // On open, the prefix field gets focus with its text selected, so typing replaces
            // "PC".
            Loaded += (_, _) => { _prefix.Focus(); _prefix.SelectAll(); };
        }

        private static UIElement Row(string label, UIElement field)
        {
            var row = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
            var l = new TextBlock { Text = Loc.T(label), Width = 110, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(l, Dock.Left);
            row.Children.Add(l);
            row.Children.Add(field);
            return row;
        }

        /// <summary>Names the component columns that already exist (prefix and number); those are
        /// skipped when the components are added.</summary>
        private void UpdateWarning()
        {
            // With prefix "PC", count 3 and an existing column "PC2", the list is ["PC2"] and the
            // warning names PC2.
            var taken = Enumerable.Range(1, Count).Select(i => Prefix + i).Where(_existing.Contains).ToList();
            _warn.Text = taken.Count == 0 ? ""
                : Loc.Fill("Columns named %@ already exist and will be skipped.", string.Join(", ", taken));
        }
    }
}
