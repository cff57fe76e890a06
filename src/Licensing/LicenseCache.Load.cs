using StratumWin.Storage;

namespace StratumWin.Licensing;

public sealed partial class LicenseCache
{
    /// <summary>
    /// Reads the cache file: an empty cache when it is absent or unreadable, with the state that
    /// says which. An unreadable file is kept (never overwritten this session) by AtomicFile's rule.
    /// </summary>
    public static LoadResult LoadWithState()
    {
        var stored = AtomicFile.ReadJson<LicenseCache>(FilePath, LicensingJson.Options);
        return new LoadResult(stored.Value ?? new LicenseCache(), stored.State);
    }
}
