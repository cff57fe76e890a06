/*
 * Lists third-party components and shows the licence text of the selected one, starting on the
 * first.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Model;
using StratumWin.Theme;

namespace StratumWin;

/// <summary>
/// Third-party components and their licence texts.
/// </summary>
public partial class AcknowledgmentsWindow : Window
{
    public AcknowledgmentsWindow()
    {
        InitializeComponent();
        ComponentList.ItemsSource = ThirdPartyLicenses.All;
        if (ComponentList.Items.Count > 0)
            ComponentList.SelectedIndex = 0;
    }

    private void ComponentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clears the text when nothing, or no licence entry, is selected.
        LicenseText.Text = ComponentList.SelectedItem is ThirdPartyLicense license
            ? license.Text : string.Empty;
        // Each newly shown licence starts at its top rather than at the previous scroll position.
        LicenseText.ScrollToHome();
    }
}
