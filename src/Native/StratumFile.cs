/*
 * Load returns the Current dataset of a loaded Document; Save delegates to SaveStratum.
 */
using StratumWin.Native;

namespace StratumWin.Native;

public static class StratumFile
{
    public static Dataset Load(string path) => Document.Load(path).Current;

    public static void Save(Dataset dataset, string path) => dataset.SaveStratum(path);
}
