/*
 * Paths compare equal after GetFullPath, ignoring case; null, empty or unresolvable paths compare
 * unequal, even to themselves.
 */
using System;

namespace StratumWin.Model;

internal static class DocumentPath
{
    // Full-path compare.
    internal static bool Same(string? a, string? b)
    {
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return false;
        try
        {
            return string.Equals(
                System.IO.Path.GetFullPath(a), System.IO.Path.GetFullPath(b),
                StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }
}
