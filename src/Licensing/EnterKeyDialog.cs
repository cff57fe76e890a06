using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Theme;

namespace StratumWin.Licensing
{
    // The "already purchased" path: a dialog for entering an existing license key.
    public sealed class EnterKeyDialog : Window
    {
        private readonly LicenseManager _m;

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog and reports false to the
        /// caller.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
