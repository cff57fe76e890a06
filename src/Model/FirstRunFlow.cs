namespace StratumWin.Model;

/// <summary>
/// The first-run choice and the sidebar it leads to.
///
/// The token values themselves are pinned: a renamed token would silently re-route every
/// existing install.
/// </summary>
public static class FirstRunFlow
{
    public enum Choice { OwnData, SampleData }

    public enum Sidebar { ImportGuide, Tour }

    /// <summary>
    /// These strings are persisted values; anything other than OwnData maps to "sampleData".
    /// </summary>
    public static string ChoiceToken(Choice c) => c == Choice.OwnData ? "ownData" : "sampleData";

    /// <summary>
    /// The choice a stored token names; null for a missing or unknown token (an unchosen install).
    /// </summary>
    public static Choice? ChoiceFromToken(string? token) => token switch
    {
        "ownData" => Choice.OwnData,
        "sampleData" => Choice.SampleData,
        _ => null,
    };

    /// <summary>
    /// Anything other than ImportGuide maps to "tour".
    /// </summary>
    public static string SidebarToken(Sidebar s) => s == Sidebar.ImportGuide ? "importGuide" : "tour";

    /// <summary>
    /// Only sample data leads to the tour; every other choice gets the import guide.
    /// </summary>
    public static Sidebar SidebarFor(Choice choice) =>
        choice == Choice.SampleData ? Sidebar.Tour : Sidebar.ImportGuide;

    /// <summary>
    /// Whether the sidebar offers a way to leave the sample.
    /// </summary>
    public static bool OffersOwnDataEscape(Sidebar sidebar, bool isSample) =>
        sidebar == Sidebar.Tour && isSample;
}
