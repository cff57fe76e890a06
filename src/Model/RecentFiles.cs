using System;
using System.IO;
using System.Linq;
using StratumWin.Native;

namespace StratumWin.Model;

/// <summary>Most-recently-opened list: duplicates removed,
/// capped at <see cref="Cap"/>, persisted under APPDATA.</summary>
public static partial class RecentFiles
{
    /// <summary>The cap travels through the engine, which is
    /// the registry owner (D-01/S-009) — the value
    /// <see cref="EngineConstants.RecentDocuments"/> declares, read where used.</summary>
    internal static int Cap => EngineConstants.RecentDocuments;

    /// <summary>
    /// Seam for fixtures, matching Preferences.DirectoryOverride.
    /// </summary>
    internal static string? DirectoryOverride { get; set; } = null;
    private static string Dir => DirectoryOverride
        ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Stratum");
    internal static string FilePath => Path.Combine(Dir, "recents.json");

    /// <summary>Puts <paramref name="path"/> at the top of the list, dropping
    /// any earlier entry for it (case-insensitively) and trimming to
    /// <see cref="Cap"/>. False when the list could not be written.</summary>
    public static bool Add(string path)
    {
        // Each call reloads the list from disk, so an add always works from the latest saved list.
        var list = Load();
        // The match ignores case, so two spellings of one path collapse into a single entry that
        // keeps the newest spelling.
        list.RemoveAll(p => string.Equals(p, path, System.StringComparison.OrdinalIgnoreCase));
        list.Insert(0, path);
        // With a cap of 10, an eleventh distinct path pushes the oldest one off the end.
        if (list.Count > Cap) list = list.Take(Cap).ToList();
        try
        {
            Storage.AtomicFile.WriteJson(FilePath, list);
            return true;
        }
        catch (Storage.StratumFileWriteException)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns false if the file cannot be deleted; a missing file is not an error for File.Delete.
    /// </summary>
    public static bool Clear()
    {
        try
        {
            File.Delete(FilePath);
        }
        catch (Exception)
        {
            return false;
        }
        // Quarantine is cleared only after a successful delete.
        Storage.AtomicFile.ClearQuarantine(FilePath);
        return true;
    }
}
