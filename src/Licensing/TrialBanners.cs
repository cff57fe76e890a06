/*
 * Builds parts of the trial banners: the sentence saying when the trial ends, a purchase button
 * that opens the purchase dialog, a caption, and a two-column row of message text and actions.
 * BannerState keeps one banner's flags: which kind is pinned, which kinds were closed, and whether
 * the after-save banner has been shown. NoteSaved sets that last flag only when the manager offers
 * email after the first save.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using App.Strings;
using StratumWin.Theme;

namespace StratumWin.Licensing;

public static partial class TrialBanners
{
    /// <summary>
    /// When days is positive, 1 picks the singular text and any other count fills a template. For
    /// example, 3 fills in "3" using invariant digits. Zero or negative days give the text for a
    /// trial that has ended.
    /// </summary>
    public static string EndsSentence(int days) => days > 0 ? days == 1 ? Loc.T(StringTable.GetString705()) : Loc.Fill(StringTable.GetString706(), days.ToString(System.Globalization.CultureInfo.InvariantCulture)) : Loc.T(StringTable.GetString704());
    static Button PurchaseButton(LicenseManager m, Window w, string text = "Buy Stratum…", PurchaseBilling billing = default, CheckoutIntent[]? intents = null)
    {
        Button button = Theming.Secondary(text);
        button.Margin = new Thickness(8, 0, 0, 0);
        // When no intents are passed, the dialog offers the new standard and new pro choices.
        CheckoutIntent[] actual = intents ?? [CheckoutIntent.NewStandard, CheckoutIntent.NewPro];
        button.Click += (_, _) =>
        {
            // Setting Owner ties the modal dialog to the window that shows the banner.
            var dialog = new PurchaseOptionsDialog(m, m.AccountEmail, actual, billing) { Owner = w };
            dialog.ShowDialog();
            // The purchase dialog can send the user to key entry, which opens only after it has closed.
            if (dialog.RequestedEnterKey) new EnterKeyDialog(m) { Owner = w }.ShowDialog();
        };
        return button;
    }
    static TextBlock Caption() => new() { Text = Loc.T(StringTable.Text718()), Foreground = Theming.MediumLight, VerticalAlignment = System.Windows.VerticalAlignment.Center };
    public sealed class BannerState
    {
        public Kind? Pinned;
        public int PinnedDays;
        public bool Sent, AfterSaveShown;
        /// <summary>
        /// Holds the banner kinds the user has closed. Because it is a set, closing the same kind
        /// twice still leaves one entry.
        /// </summary>
        public readonly HashSet<Kind> Closed = [];
    }
    public enum Kind
    {
        Unreachable,
        ProvisionalEnding,
        AddressInUse,
        AddressNotAccepted,
        EndingSoon,
        AfterSave
    }
    public static void NoteSaved(LicenseManager m, BannerState state)
    {
        // Takes effect at most once per state. After AfterSaveShown is true, later calls return
        // early.
        if (state.AfterSaveShown || !m.OffersEmailAfterFirstSave) return;
        state.AfterSaveShown = true;
    }

    /// <summary>
    /// The first column has no set width, so it takes the remaining space; it holds the wrapping
    /// text with a 12-unit gap on its right. The second column sizes to fit the action buttons. The
    /// font size is 13 scaled by InterfaceScale, so 1.5 gives 19.5.
    /// </summary>
    static System.Windows.Controls.Grid BannerRow(out System.Windows.Controls.TextBlock text, out System.Windows.Controls.StackPanel actions){System.Windows.Controls.Grid grid=new();grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition{Width=System.Windows.GridLength.Auto});text=new System.Windows.Controls.TextBlock{FontSize=13*StratumTheme.InterfaceScale,TextWrapping=System.Windows.TextWrapping.Wrap,VerticalAlignment=System.Windows.VerticalAlignment.Center,Margin=new System.Windows.Thickness(0,0,12,0)};actions=new System.Windows.Controls.StackPanel{Orientation=System.Windows.Controls.Orientation.Horizontal,VerticalAlignment=System.Windows.VerticalAlignment.Center};System.Windows.Controls.Grid.SetColumn(text,0);System.Windows.Controls.Grid.SetColumn(actions,1);grid.Children.Add(text);grid.Children.Add(actions);return grid;}
}
