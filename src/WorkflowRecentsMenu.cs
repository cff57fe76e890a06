using System.IO;
using StratumWin.Native;

namespace StratumWin;

/// <summary>File ▸ Recent Workflows: the workflows opened or saved, newest first, kept in the
/// preferences.</summary>
internal static class WorkflowRecentsMenu
{
    /// <summary>One row: the file, its name without the extension, and whether it is still there.</summary>
    internal sealed record Item(string Path, string Title, bool Exists);

    /// <summary>The rows, newest first; existence is read now.</summary>
    public static List<Item> Menu() =>
        Model.Preferences.Load().RecentWorkflows
            .Select(p => new Item(p, System.IO.Path.GetFileNameWithoutExtension(p), File.Exists(p))).ToList();

    /// <summary>Puts a workflow at the top, as many as recent documents are kept.</summary>
    public static void Add(string path) => Store(list => Noted(list, path, EngineConstants.RecentDocuments));

    public static void Remove(string path) =>
        Store(list => list.Where(p => !string.Equals(p, path, StringComparison.OrdinalIgnoreCase)).ToList());

    public static void Clear() => Store(_ => new List<string>());

    /// <summary>The list with <paramref name="path"/> first, any earlier entry for it dropped
    /// (ignoring case), cut to <paramref name="cap"/>.</summary>
    internal static List<string> Noted(IReadOnlyList<string> list, string path, int cap) =>
        list.Where(p => !string.Equals(p, path, StringComparison.OrdinalIgnoreCase))
            .Prepend(path).Take(Math.Max(cap, 0)).ToList();

    private static void Store(Func<List<string>, List<string>> change)
    {
        var prefs = Model.Preferences.Load();
        prefs.RecentWorkflows = change(prefs.RecentWorkflows);
        prefs.Save();
    }
}
