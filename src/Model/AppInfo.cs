namespace StratumWin.Model;

/// <summary>
/// The running application's name, version, publisher and update feed.
/// </summary>
public static class AppInfo
{
    /// <summary>The app name.</summary>
    public const string Name = "Stratum";

    /// <summary>The marketing version.</summary>
    public const string ShortVersion = "1.6";

    /// <summary>The build number.</summary>
    public const string BuildNumber = "14";

    /// <summary>The company name shown in the about copy.</summary>
    public const string CompanyName = "ZENNOLIO, LLC";

    /// <summary>The founding year used in the about copy.</summary>
    public const int FoundingYear = 2026;

    /// <summary>The copyright line of the about copy.</summary>
    public static string Copyright => "© " + FoundingYear + " " + CompanyName;

    /// <summary>
    /// The update feed the Help pane's update check reads.
    /// </summary>
    public const string AppcastFeedUrl = "https://updates.example/appcast-win.xml";

    /// <summary>
    /// The version as shown to the user: the marketing version with the
    /// build number in parentheses.
    /// </summary>
    public static string VersionNumber => ShortVersion + " (" + BuildNumber + ")";

    /// <summary>The version line the legal copy carries.</summary>
    public static string VersionDisplay => "Version " + VersionNumber;

    /// <summary>
    /// The Ed25519 public key update signatures are checked against.
    /// </summary>
    public const string EdDsaPublicKey = "g9CXVAC0Jle2A4cJSCOpHfr0vvCJUzQTsfmgIAnaWbc=";

    /// <summary>
    /// The release date of this version.
    /// </summary>
    public const string ReleaseDate = "2026-12-01T00:00:00Z";

    /// <summary>
    /// The app icon, loaded from the 256-pixel asset.
    /// </summary>
    public static System.Windows.Media.Imaging.BitmapImage AppIcon() =>
        new(new System.Uri("pack://application:,,,/Assets/AppIcon256.png",
            System.UriKind.Absolute));
}
