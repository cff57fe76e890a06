using System.IO;
using System.Text.Json;
using System.Windows;
using StratumWin.Native;

namespace StratumWin;

/// <summary>File ▸ Favorite Workflows. The preferences hold the absolute paths; the native library
/// decides the menu, the membership and the edits.</summary>
internal static class WorkflowFavoritesMenu
{
    /// <summary>
    /// Favorites are read fresh from the preferences on each call, so edits made elsewhere are
    /// seen.
    /// </summary>
    private static string ListJson() =>
        JsonSerializer.Serialize(Model.Preferences.Load().FavoriteWorkflows);

    public static List<Item> Menu()
    {
        var list = Native.StratumNative.TakeString(Native.StratumNative.WorkflowFavoritesMenuPtr(ListJson()));
        try
        {
            // An empty or unparsable reply gives an empty menu rather than an error.
            return string.IsNullOrEmpty(list) ? new List<Item>() : JsonSerializer.Deserialize<List<Item>>(list, Opts) ?? new();
        }
        catch { return new List<Item>(); }
    }

    /// <summary>
    /// The native library answers 1 for a member; any other value counts as not a favorite.
    /// </summary>
    public static bool Contains(string path) => Native.StratumNative.WorkflowFavoritesContains(ListJson(), path) == 1;

    /// <summary>
    /// Op 0 toggles and op 1 removes; the native library applies the edit to the current list.
    /// </summary>
    public static void Toggle(string path) => Edit(path, 0);

    public static void Remove(string path) => Edit(path, 1);

    /// <summary>The sentence to show when a favorite's file is gone.</summary>
    public static string MissingText(string path) => BridgeError.RenderOpMessage(
        Native.StratumNative.TakeString(Native.StratumNative.WorkflowFavoriteMissingPtr(path)), Loc.T) ?? "";

    private static void Edit(string path, int op)
    {
        var list = Native.StratumNative.TakeString(Native.StratumNative.WorkflowFavoritesEditPtr(ListJson(), path, op));
        // An empty reply leaves the stored list unchanged.
        if (string.IsNullOrEmpty(list)) { return; }
        var prefs = Model.Preferences.Load();
        // A reply that parses to null keeps the old list.
        prefs.FavoriteWorkflows = JsonSerializer.Deserialize<List<string>>(list) ?? prefs.FavoriteWorkflows;
        prefs.Save();
    }

    private static readonly JsonSerializerOptions Opts = new() { PropertyNameCaseInsensitive = true };

    internal sealed class Item
    {
        public string Path { get; set; } = "";
        public string Title { get; set; } = "";
        public bool Exists { get; set; }
        public int? Shortcut { get; set; }
    }
}

/// <summary>Whether a workflow that runs R or Python code may run: a file from elsewhere whose code
/// is not yet trusted is asked about first.</summary>
public static class WorkflowCodeTrustQuestion
{
    /// <summary>Whether the file carries a Zone.Identifier mark, i.e. it came from elsewhere.</summary>
    public static bool IsFromElsewhere(string? path)
    {
        if (string.IsNullOrEmpty(path)) { return false; }
        try
        {
            // The mark is an alternate data stream, so the name is the path with
            // ":Zone.Identifier" appended.
            return new FileInfo(path + ":Zone.Identifier").Exists;
        }
        catch { return false; }       // unreadable: treated as not marked
    }

    /// <summary>The file identity the column-type store's file key is made of; empty without a path.</summary>
    public static string IdentityOf(string? path)
    {
        if (string.IsNullOrEmpty(path)) { return ""; }
        // A null reply from the native library becomes empty, the same as no path.
        return Native.StratumNative.TakeString(Native.StratumNative.WorkflowFileIdentityPtr(path)) ?? "";
    }

    public static bool Allows(Window owner, string? file, string id, bool callsCode)
    {
        // Workflows without R or Python code never ask.
        if (!callsCode) { return true; }
        var prefs = Model.Preferences.Load();
        // The native library decides from the mark, the identity and the trusted list; 0 means run
        // without asking.
        if (Native.StratumNative.WorkflowCodeAsks(
                IsFromElsewhere(file) ? 1 : 0, id,
                JsonSerializer.Serialize(prefs.TrustedWorkflowCode)) == 0) { return true; }
        if (MessageBox.Show(owner, Loc.T("Run it only if you trust where it came from."),
                Loc.T("This workflow runs R or Python code on this computer."),
                MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) { return false; }
        // an unsaved workflow has no identity to remember
        if (id.Length > 0 && !prefs.TrustedWorkflowCode.Contains(id))
        {
            prefs.TrustedWorkflowCode.Add(id);
            prefs.Save();
        }
        return true;
    }
}
