using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Panels
{
    public sealed class AddGlmPredictionsDialog : Window
    {
        /// <summary>
        /// No input is checked here; any values are read after the dialog returns.
        /// </summary>
        private void TryAdd()
        {
            DialogResult = true;
            Close();
        }
    }
}
