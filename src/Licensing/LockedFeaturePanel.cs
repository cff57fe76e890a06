using System;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Model;
using StratumWin.Theme;

namespace StratumWin.Licensing;

/// <summary>
/// What stands in place of a feature the licence does not include: what it is, and how to get it
/// (a purchase, the subscription's upgrade, or a note when neither is open). The analysis forms add
/// a way back to what the licence covers.
/// </summary>
public static class LockedFeaturePanel
{
    /// <summary>The panel for an analysis the licence does not enable.</summary>
    public static FrameworkElement Build(LicenseManager license, AnalysisMode mode, Window owner) =>
        Panel(license, owner, Loc.T("{0} is not included in your license.", mode.DisplayName), null, null);

    /// <summary>The panel for a regression whose model needs generalized regression; it offers the linear model.</summary>
    public static FrameworkElement BuildForGeneralizedRegression(LicenseManager license, Window owner, Action useLinearModel) =>
        Panel(license, owner, Loc.T("Generalized regression models are not included in your license."),
            Loc.T("Use a linear model"), useLinearModel);

    /// <summary>The panel for an analysis with covariates, which need ANCOVA; it offers to remove them.</summary>
    public static FrameworkElement BuildForAncova(LicenseManager license, Window owner, Action removeCovariates) =>
        Panel(license, owner, Loc.T("Covariates (ANCOVA) are not included in your license."),
            Loc.T("Remove the covariates"), removeCovariates);

    /// <summary>The panel in place of the Workflows dock.</summary>
    public static FrameworkElement BuildForWorkflows(LicenseManager license, Window owner) =>
        Panel(license, owner, Loc.T("Workflows are not included in your license."), null, null);

    /// <summary>The licence that locks workflows, else null.</summary>
    public static LicenseManager? LockingWorkflows() => Locking(LicenseFeature.Workflows);

    /// <summary>The licence that locks PDF export, else null.</summary>
    public static LicenseManager? LockingPdf() => Locking(LicenseFeature.ExportPdf);

    /// <summary>The note shown when a PDF export is stopped.</summary>
    public static string PdfLockedNote(LicenseManager license) =>
        license.UpgradeIntents.Length > 0
            ? Loc.T("PDF export is not included in your license. Upgrade to export PDF.")
            : Loc.T("PDF export is not included in your license.");

    private static LicenseManager? Locking(LicenseFeature feature) =>
        LicenseManager.Shared is { } license && !license.IsFeatureEnabled(feature) ? license : null;

    private static FrameworkElement Panel(LicenseManager license, Window owner, string what, string? fallbackLabel, Action? fallback)
    {
        var stack = new StackPanel
        {
            Margin = new Thickness(32),
            MaxWidth = 460,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        stack.Children.Add(new TextBlock
        {
            Text = what,
            FontSize = 17 * StratumTheme.InterfaceScale,
            FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
        });
        var intents = license.UpgradeIntents;
        switch (LicensingRules.LockedFeatureUpgradeFor(intents, license.CanUpgradeSubscription))
        {
            case LockedFeatureUpgrade.Checkout:
                var buy = Theming.Primary("Upgrade");
                buy.HorizontalAlignment = HorizontalAlignment.Center;
                buy.Margin = new Thickness(0, 16, 0, 0);
                buy.Click += (_, _) =>
                {
                    var dialog = new PurchaseOptionsDialog(license, license.AccountEmail, intents) { Owner = owner };
                    dialog.ShowDialog();
                    // The purchase dialog can send the user to key entry, which opens only after it has closed.
                    if (dialog.RequestedEnterKey) new EnterKeyDialog(license) { Owner = owner }.ShowDialog();
                };
                stack.Children.Add(buy);
                break;
            case LockedFeatureUpgrade.SubscriptionUpgrade:
                var upgrade = Theming.Primary("Upgrade your subscription");
                upgrade.HorizontalAlignment = HorizontalAlignment.Center;
                upgrade.Margin = new Thickness(0, 16, 0, 0);
                upgrade.Click += async (_, _) => await license.UpgradeSubscriptionAsync();
                stack.Children.Add(upgrade);
                break;
            default:
                var note = Theming.Label(Loc.T("Ask whoever manages your license about an upgrade."), 13);
                note.Foreground = Theming.MediumLight;
                note.Margin = new Thickness(0, 12, 0, 0);
                stack.Children.Add(note);
                break;
        }
        if (fallbackLabel is not null && fallback is not null)
        {
            var back = Theming.Link(fallbackLabel);
            back.HorizontalAlignment = HorizontalAlignment.Center;
            back.Margin = new Thickness(0, 12, 0, 0);
            back.Click += (_, _) => fallback();
            stack.Children.Add(back);
        }
        return stack;
    }
}
