using System;
using System.Windows;
using StratumWin.Model;
using StratumWin.Theme;

namespace StratumWin;

/// <summary>
/// v1.5 About — every line built from the parts that actually
/// govern this instance (<see cref="AppInfo"/>), nothing static.
/// </summary>
public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
        IconImage.Source = AppInfo.AppIcon();
        VersionText.Text = Loc.Fill("Version %@", AppInfo.VersionNumber);
        LanguageText.Text = Loc.LocaleLabel;
        // The origin line follows the same setting that picked the locale label above: system
        // language or a choice in Preferences.
        LanguageOriginText.Text = Loc.IsSystemLanguage ? Loc.T("Following the system language")
                                                       : Loc.T("Language chosen in Preferences");
        CopyrightText.Text = AppInfo.Copyright;
    }

    /// <summary>
    /// Owned by this window, so the licence list opens centred over the About box and stays modal
    /// to it.
    /// </summary>
    private void Acknowledgments_Click(object sender, RoutedEventArgs e)
        => new AcknowledgmentsWindow { Owner = this }.ShowDialog();
}
