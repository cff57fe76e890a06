namespace StratumWin.Model;

/// <summary>
/// How an external file should be routed BEFORE touching the window.
///
/// Pure, so the ordering can be pinned by a test.
/// </summary>
public static class ExternalFileRouting
{
    public static ExternalFileRoute For(
        string path,
        System.Func<string, bool> isLabelled,
        System.Func<string, bool> isExcel)
    {
        // The bundle check is a plain suffix test, so it wins before either predicate is called.
        if (path.EndsWith(".stratum", System.StringComparison.OrdinalIgnoreCase))
            return ExternalFileRoute.StratumBundle;

        // Labeled first, then Excel, then CSV.
        if (isLabelled(path)) return ExternalFileRoute.LabelledCsv;
        if (isExcel(path)) return ExternalFileRoute.Excel;
        return ExternalFileRoute.OrdinaryCsv;
    }
}
