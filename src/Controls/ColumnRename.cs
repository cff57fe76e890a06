using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>Renaming a column, shared by the rename popup and the Navigator's name cell.</summary>
internal static class ColumnRename
{
    /// <summary>Renames column <paramref name="col"/> to <paramref name="name"/>; null when the
    /// dataset took the name, else the reason it was refused. The caller refreshes the columns.</summary>
    public static string? Commit(Dataset ds, int col, string name)
    {
        var (ok, error) = ds.RenameColumn(col, name.Trim());
        return ok ? null : error is { Length: > 0 } ? error : Loc.T("Rename failed.");
    }
}
