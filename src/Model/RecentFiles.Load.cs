namespace StratumWin.Model;

public static partial class RecentFiles
{
    /// <summary>The stored list, newest first; empty when the file is absent or unreadable.</summary>
    public static List<string> Load() =>
        Storage.AtomicFile.ReadJson<List<string>>(FilePath).Value ?? new List<string>();
}
