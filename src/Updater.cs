using System.Windows;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin;

/// <summary>
/// The automatic updater: WinSparkle reading this build's appcast, with update signatures checked
/// against the EdDSA key. Without WinSparkle.dll beside the program the updater stays off.
/// </summary>
internal static class Updater
{
    private static bool _running;

    /// <summary>Sets the feed, the key and the app's details, turns on the periodic check and
    /// starts the updater; once per session, at start.</summary>
    public static void Initialize()
    {
        if (_running) return;
        try
        {
            WinSparkle.win_sparkle_set_appcast_url(AppInfo.AppcastFeedUrl);
            WinSparkle.win_sparkle_set_eddsa_public_key(AppInfo.EdDsaPublicKey);
            WinSparkle.win_sparkle_set_app_details(AppInfo.CompanyName, AppInfo.Name, AppInfo.ShortVersion);
            WinSparkle.win_sparkle_set_automatic_check_for_updates(1);
            WinSparkle.win_sparkle_init();
            _running = true;
        }
        catch (DllNotFoundException) { }
        catch (EntryPointNotFoundException) { }
    }

    /// <summary>Help ▸ Check for Updates: the check with WinSparkle's own window.</summary>
    public static void CheckForUpdates()
    {
        if (!_running)
        {
            MessageBox.Show(Loc.T("The updater is not installed with this copy of Stratum."),
                Loc.T("Check for Updates"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        WinSparkle.win_sparkle_check_update_with_ui();
    }

    /// <summary>Stops the updater at exit.</summary>
    public static void Shutdown()
    {
        if (!_running) return;
        _running = false;
        WinSparkle.win_sparkle_cleanup();
    }
}
