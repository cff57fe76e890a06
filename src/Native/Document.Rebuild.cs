using static StratumWin.Native.StratumNative;

namespace StratumWin.Native;

public sealed partial class Document
{
    /// <summary>
    /// Rebuilds the table under <paramref name="key"/> from its recipe, over the source's current
    /// filter or the recipe's own; on success the files the rebuild writes come back with it (the
    /// caller writes them).
    /// </summary>
    public (bool Ok, string? Error, List<WorkflowRunResult.File> Files) Rebuild(string key, bool useCurrentFilter)
    {
        string? json = TakeString(DocumentRebuildTable(_handle, key, useCurrentFilter ? 1 : 0));
        var (ok, error) = OpResult(json);
        return (ok, error, ok ? RebuildFiles(json) : []);
    }
}
