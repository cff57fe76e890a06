/*
 * Click handlers for the trial messaging panel and the EULA notice. Key entry and buy first note
 * the choice on the manager, then swap the content or open the purchase dialogs.
 */
using System.Windows;
using System.Windows.Input;

namespace StratumWin.Licensing;

public sealed partial class LicenseGateWindow
{
    private void trialEntryClicked(object sender, RoutedEventArgs e)
    {
        _m.NoteStartKeyEntry();
        Content = licenseForm();
        setSize(500);
    }
    private void buyFirstClicked(object sender, RoutedEventArgs e)
    {
        _m.NoteStartBuy();
        NewReservationTrial(null,
        [CheckoutIntent.NewStandard, CheckoutIntent.NewPro]);
    }

    private void exploreLocallyClicked(object sender, RoutedEventArgs e) => _m.ExploreAfterEndedTrial();
    /// <summary>
    /// Both EULA handlers open the same bundled-EULA window.
    /// </summary>
    private void exploreClicked(object sender, MouseButtonEventArgs e) => showEulaText();
    private void viewEulaClicked(object sender, RoutedEventArgs e) => showEulaText();
}
