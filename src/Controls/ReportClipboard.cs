using System.Windows;
using StratumWin.Export;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;
using SkiaSharp;

namespace StratumWin.Controls;

public static class ReportClipboard
{
    /// <summary>Whether report copy/export is allowed under the current license (window
    /// origin); true when no license manager is present.</summary>
    internal static bool AllowedOut() =>
        App.License?.RequireUnlock(LicenseManager.UnlockReason.Copy,
                                   LicenseManager.UnlockOrigin.Window) ?? true;
}
