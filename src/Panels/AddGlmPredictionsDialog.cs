/*
 * Shows a fixed-width modal window listing the given column names one per line, and closes it with
 * a true dialog result when its Add button is pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Panels
{
    public sealed class AddGlmPredictionsDialog : Window
    {
        /// <summary>
        /// Lists the columns the fitted model adds, as the engine names them; Add confirms.
        /// </summary>
        public AddGlmPredictionsDialog(System.Collections.Generic.IReadOnlyList<string> names)
        {
            Title = Loc.T("Add Predicted Values");
            Width = 380;
            // Width stays fixed at 380 while the height grows with the number of listed names.
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            var body = Controls.DataDialogUi.Body();
            body.Children.Add(Controls.DataDialogUi.Header("Add Predicted Values"));
            body.Children.Add(Controls.DataDialogUi.Caption(Loc.T("These columns will be added to the table:")));
            foreach (var name in names)
                body.Children.Add(new TextBlock { Text = name, Margin = new Thickness(12, 2, 0, 2) });
            // TryAdd is the Add action; the value Buttons hands back through out is not used here.
            body.Children.Add(Controls.DataDialogUi.Buttons(this, "Add", TryAdd, out _));
            Content = body;
        }

        private void TryAdd()
        {
            // A true DialogResult is what the caller of ShowDialog sees as confirmation.
            DialogResult = true;
            Close();
        }
    }
}
